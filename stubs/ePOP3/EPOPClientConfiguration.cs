// Substitut (stand-in) du client e-PMSI (ePOP3), indisponible : la configuration ne désigne pas
// la plateforme e-PMSI mais un dossier de dépôt local, lu dans <dossier de l'exe>/sys/cfg/ePOP3Client.xml
// (balise <depot>, chemin relatif au dossier de l'exe).
using System;
using System.IO;
using System.Xml;

namespace Quatevia.ePOP3.Interface.Client
{
    public class EPOPClientConfiguration
    {
        public string EpmsiUser { get; set; }
        public string EpmsiPassword { get; set; }

        /// <summary>Dossier où les paniers sont déposés à la place de la plateforme</summary>
        public string RepertoireDepot { get; set; }

        public void LoadFromFile()
        {
            string sBase = AppDomain.CurrentDomain.BaseDirectory;
            string sFichier = Path.Combine(sBase, "sys", "cfg", "ePOP3Client.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(sFichier);
            XmlNode node = doc.SelectSingleNode("/ePOP3Client/depot");
            if (node == null || node.InnerText.Trim() == "")
            {
                throw new Exception("Dossier de dépôt e-PMSI absent de " + sFichier);
            }
            RepertoireDepot = Path.Combine(sBase, node.InnerText.Trim());
        }
    }
}
