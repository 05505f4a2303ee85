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
            // Lancé par FICHSUP-PSY sous la forme dossier\e-POP.exe : le '\' sépare aussi le dossier
            string sDossier = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
            IniFile ini = new IniFile(Path.Combine(sDossier, "epop.ini"));
            string sMessage = "Fichier à transmettre : " + ini.IniReadValue("export", "nomfic");
            Console.WriteLine(sMessage);
            MessageBox.Show(sMessage, "e-POP");
        }
    }
}
