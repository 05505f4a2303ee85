using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace QUATEVIA.API.PP.Commun.Utils
{
    /// <summary>
    /// Compression et décompression de fichiers zip
    /// </summary>
    public class QuateviaZipNetLib
    {
        private List<string> m_lstFichiers = new List<string>();

        /// <summary>Zip à créer ou à décompresser</summary>
        public string ZipFileName { get; set; }

        /// <summary>Dossier de destination de la décompression</summary>
        public string OutputFolder { get; set; }

        /// <summary>
        /// Ajoute un fichier à compresser
        /// </summary>
        public void AddFileToZip(string sFichier)
        {
            m_lstFichiers.Add(sFichier);
        }

        /// <summary>
        /// Écrit les fichiers ajoutés dans ZipFileName, chacun sous son nom ; un zip existant est remplacé.
        /// </summary>
        public void Zip()
        {
            if (File.Exists(ZipFileName))
            {
                File.Delete(ZipFileName);
            }
            using (ZipArchive zip = ZipFile.Open(ZipFileName, ZipArchiveMode.Create))
            {
                foreach (string sFichier in m_lstFichiers)
                {
                    zip.CreateEntryFromFile(sFichier, Path.GetFileName(sFichier));
                }
            }
        }

        /// <summary>
        /// Décompresse ZipFileName dans OutputFolder en écrasant les fichiers existants.
        /// </summary>
        public void Unzip()
        {
            using (ZipArchive zip = ZipFile.OpenRead(ZipFileName))
            {
                foreach (ZipArchiveEntry ent in zip.Entries)
                {
                    string sDest = Path.Combine(OutputFolder, ent.FullName);
                    if (ent.Name == "")
                    {
                        Directory.CreateDirectory(sDest);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(sDest));
                    ent.ExtractToFile(sDest, true);
                }
            }
        }
    }
}
