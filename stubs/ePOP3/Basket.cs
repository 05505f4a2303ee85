// Substitut (stand-in) du client e-PMSI (ePOP3), indisponible : le panier est un simple zip
// de ses fichiers, écrit dans un dossier sous le nom panier_<aaaaMMjjHHmmss>.zip, et sa
// signature est une somme MD5 des fichiers au lieu de la signature e-PMSI.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Quatevia.ePOP3
{
    public class Basket
    {
        /// <summary>Dernier panier créé, celui que signe CalculateEpopSigning</summary>
        private static Basket s_panierCourant;

        private List<string> m_lstFichiers = new List<string>();

        public Basket(string name)
        {
            s_panierCourant = this;
        }

        /// <summary>Somme MD5 des fichiers, écrite dans le panier exporté (signature.md5)</summary>
        public string Signature { get; private set; }

        public void AddFile(string path)
        {
            m_lstFichiers.Add(path);
        }

        /// <summary>
        /// Écrit le panier (zip de ses fichiers et de sa signature si elle est calculée)
        /// dans le dossier sous le nom panier_aaaaMMjjHHmmss.zip
        /// </summary>
        public void Export(string folder)
        {
            string sPanier = Path.Combine(folder, "panier_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            if (File.Exists(sPanier))
            {
                File.Delete(sPanier);
            }
            using (ZipArchive zip = ZipFile.Open(sPanier, ZipArchiveMode.Create))
            {
                foreach (string sFichier in m_lstFichiers)
                {
                    zip.CreateEntryFromFile(sFichier, Path.GetFileName(sFichier));
                }
                if (Signature != null)
                {
                    using (StreamWriter sw = new StreamWriter(zip.CreateEntry("signature.md5").Open()))
                    {
                        sw.Write(Signature);
                    }
                }
            }
        }

        /// <summary>
        /// Calcule la somme MD5 (hexadécimal) des fichiers du panier en cours, dans l'ordre d'ajout
        /// </summary>
        public static string CalculateEpopSigning()
        {
            s_panierCourant.Signature = UtilPOP.ControlIntegrite.CalculVersion(s_panierCourant.m_lstFichiers.ToArray());
            return s_panierCourant.Signature;
        }
    }
}
