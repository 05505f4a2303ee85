// Substitut (stand-in) du programme e-POP, indisponible : au lieu de transmettre le fichier,
// il lit le nom inscrit par FICHSUP-PSY dans epop.ini (section [export], clé nomfic) de son
// propre dossier et l'affiche (boîte de message et sortie standard).
using System;
using System.IO;
using System.Windows.Forms;
using UtilPOP;

namespace ePOPSubstitut
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "epop.ini"));
            string sMessage = "Fichier à transmettre : " + ini.IniReadValue("export", "nomfic");
            Console.WriteLine(sMessage);
            MessageBox.Show(sMessage, "e-POP");
        }
    }
}
