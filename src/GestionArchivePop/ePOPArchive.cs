/*
 * Builds a two-level zip. Files added with ajoutFichier go into an inner zip, an XML descriptor
 * holds every property as an element, and both go into the outer zip at ArchiveFilePath.
 * construitArchive needs RepertoireTemporaire, DatafileName and ArchiveFilePath set first. It
 * wipes and recreates an archive subfolder of the temporary folder for its intermediate files.
 * verifieArchive reopens a zip and throws unless the descriptor, the data entry it names and every
 * entry at both levels read back at their declared length. razArchive clears the state so the
 * object can be reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace GestionArchivePop
{
    /// <summary>
    /// Construction d'une archive e-PMSI : un zip contenant le descripteur archive.xml
    /// (une balise par propriété) et les fichiers de données regroupés dans un zip interne
    /// nommé DatafileName.
    /// </summary>
    public class ePOPArchive
    {
        /// <summary>Nom du descripteur dans l'archive</summary>
        public const string NOM_DESCRIPTEUR = "archive.xml";

        /// <summary>
        /// Paths in the order they were added, duplicates kept. Each becomes an inner entry named
        /// by its file name alone, so folder structure is not kept.
        /// </summary>
        private List<string> m_lstFichiers = new List<string>();

        /// <summary>
        /// Each of these properties becomes one descriptor element in the order Proprietes lists
        /// them. A null value is written as an empty element.
        /// </summary>
        public string Annee { get; set; }
        public string ApplicationCible { get; set; }
        public string ApplicationGeneratrice { get; set; }
        public string ChampPMSI { get; set; }
        public string Statut { get; set; }
        public string Finess { get; set; }
        public string NbPartiesArchive { get; set; }
        public string NumeroArchive { get; set; }
        public string Periode { get; set; }
        public string SignatureApplicationGeneratrice { get; set; }
        public string TypeArchive { get; set; }
        public string ArchiveID { get; set; }
        public string DatafileName { get; set; }
        public string Commentaire { get; set; }

        /// <summary>Dossier de travail où l'archive est préparée</summary>
        public string RepertoireTemporaire { get; set; }

        /// <summary>Chemin du zip produit</summary>
        public string ArchiveFilePath { get; set; }

        /// <summary>
        /// Ajoute un fichier de données à l'archive
        /// </summary>
        public void ajoutFichier(string sFichier)
        {
            m_lstFichiers.Add(sFichier);
        }

        /// <summary>
        /// Construit le zip ArchiveFilePath : zip interne des données et descripteur,
        /// préparés dans le répertoire temporaire.
        /// </summary>
        public void construitArchive()
        {
            string sRepTravail = RepTravail();
            // Wiping the folder first means no inner zip or descriptor from an earlier build
            // survives. ZipArchiveMode.Create also refuses a file that already exists, so the
            // inner zip path must be free.
            if (Directory.Exists(sRepTravail))
            {
                Directory.Delete(sRepTravail, true);
            }
            Directory.CreateDirectory(sRepTravail);

            // 1. Zip interne des données
            string sPathData = Path.Combine(sRepTravail, DatafileName);
            // This block must close before step 3 so the inner zip is fully written to disk before
            // it is copied into the outer archive.
            using (ZipArchive zipData = ZipFile.Open(sPathData, ZipArchiveMode.Create))
            {
                foreach (string sFichier in m_lstFichiers)
                {
                    zipData.CreateEntryFromFile(sFichier, Path.GetFileName(sFichier));
                }
            }

            // 2. Descripteur
            string sPathDesc = Path.Combine(sRepTravail, NOM_DESCRIPTEUR);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Produces an archive root with one child per property. For example, DatafileName set
            // to data.zip gives <DatafileName>data.zip</DatafileName>.
            using (XmlWriter xw = XmlWriter.Create(sPathDesc, settings))
            {
                xw.WriteStartElement("archive");
                foreach (KeyValuePair<string, string> kv in Proprietes())
                {
                    xw.WriteElementString(kv.Key, kv.Value ?? "");
                }
                xw.WriteEndElement();
            }

            // 3. Archive finale
            if (File.Exists(ArchiveFilePath))
            {
                // The old output is removed because ZipArchiveMode.Create cannot open an existing
                // file. The descriptor entry is added before the data entry.
                File.Delete(ArchiveFilePath);
            }
            using (ZipArchive zip = ZipFile.Open(ArchiveFilePath, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(sPathDesc, NOM_DESCRIPTEUR);
                zip.CreateEntryFromFile(sPathData, DatafileName);
            }
        }

        /// <summary>
        /// Relit l'archive et lève une exception si elle n'est pas complète ou lisible.
        /// </summary>
        public void verifieArchive(string sPath)
        {
            using (ZipArchive zip = ZipFile.OpenRead(sPath))
            {
                ZipArchiveEntry entDesc = zip.GetEntry(NOM_DESCRIPTEUR);
                if (entDesc == null)
                {
                    throw new Exception("Archive " + sPath + " incomplète : descripteur " + NOM_DESCRIPTEUR + " absent");
                }
                XmlDocument doc = new XmlDocument();
                using (Stream s = entDesc.Open())
                {
                    doc.Load(s);
                }
                // The data entry name is read from the descriptor, not from the DatafileName
                // property. This lets the check run on an archive this object did not build.
                XmlNode nodeData = doc.SelectSingleNode("/archive/DatafileName");
                if (nodeData == null || nodeData.InnerText == "")
                {
                    throw new Exception("Archive " + sPath + " incomplète : nom du fichier de données absent du descripteur");
                }
                ZipArchiveEntry entData = zip.GetEntry(nodeData.InnerText);
                if (entData == null)
                {
                    throw new Exception("Archive " + sPath + " incomplète : fichier de données " + nodeData.InnerText + " absent");
                }
                // Reading each outer entry in full forces decompression, so damage shows up either
                // as a read error or as a length mismatch.
                foreach (ZipArchiveEntry ent in zip.Entries)
                {
                    LitEntree(ent);
                }

                // Le zip interne des données doit être lisible entièrement
                MemoryStream ms = new MemoryStream();
                using (Stream s = entData.Open())
                {
                    s.CopyTo(ms);
                }
                ms.Position = 0;
                using (ZipArchive zipData = new ZipArchive(ms, ZipArchiveMode.Read))
                {
                    if (zipData.Entries.Count == 0)
                    {
                        throw new Exception("Archive " + sPath + " incomplète : " + entData.FullName + " ne contient aucun fichier");
                    }
                    foreach (ZipArchiveEntry ent in zipData.Entries)
                    {
                        LitEntree(ent);
                    }
                }
            }
        }

        /// <summary>
        /// Remet l'objet à zéro : liste des fichiers, propriétés et fichiers temporaires.
        /// </summary>
        public void razArchive()
        {
            // The folder is removed only when a temporary folder is set, because Path.Combine in
            // RepTravail throws on null. This step must come before the properties are cleared,
            // since RepTravail reads RepertoireTemporaire.
            if (RepertoireTemporaire != null && Directory.Exists(RepTravail()))
            {
                Directory.Delete(RepTravail(), true);
            }
            m_lstFichiers.Clear();
            Annee = null;
            ApplicationCible = null;
            ApplicationGeneratrice = null;
            ChampPMSI = null;
            Statut = null;
            Finess = null;
            NbPartiesArchive = null;
            NumeroArchive = null;
            Periode = null;
            SignatureApplicationGeneratrice = null;
            TypeArchive = null;
            ArchiveID = null;
            DatafileName = null;
            Commentaire = null;
            RepertoireTemporaire = null;
            ArchiveFilePath = null;
        }

        /// <summary>
        /// Building and resetting only ever delete this fixed archive subfolder, never the rest of
        /// RepertoireTemporaire.
        /// </summary>
        private string RepTravail()
        {
            return Path.Combine(RepertoireTemporaire, "archive");
        }

        /// <summary>
        /// The list order fixes the element order in the descriptor. verifieArchive reads only the
        /// DatafileName element.
        /// </summary>
        private List<KeyValuePair<string, string>> Proprietes()
        {
            List<KeyValuePair<string, string>> lst = new List<KeyValuePair<string, string>>();
            lst.Add(new KeyValuePair<string, string>("Annee", Annee));
            lst.Add(new KeyValuePair<string, string>("ApplicationCible", ApplicationCible));
            lst.Add(new KeyValuePair<string, string>("ApplicationGeneratrice", ApplicationGeneratrice));
            lst.Add(new KeyValuePair<string, string>("ChampPMSI", ChampPMSI));
            lst.Add(new KeyValuePair<string, string>("Statut", Statut));
            lst.Add(new KeyValuePair<string, string>("Finess", Finess));
            lst.Add(new KeyValuePair<string, string>("NbPartiesArchive", NbPartiesArchive));
            lst.Add(new KeyValuePair<string, string>("NumeroArchive", NumeroArchive));
            lst.Add(new KeyValuePair<string, string>("Periode", Periode));
            lst.Add(new KeyValuePair<string, string>("SignatureApplicationGeneratrice", SignatureApplicationGeneratrice));
            lst.Add(new KeyValuePair<string, string>("TypeArchive", TypeArchive));
            lst.Add(new KeyValuePair<string, string>("ArchiveID", ArchiveID));
            lst.Add(new KeyValuePair<string, string>("DatafileName", DatafileName));
            lst.Add(new KeyValuePair<string, string>("Commentaire", Commentaire));
            return lst;
        }

        /// <summary>
        /// Lit une entrée jusqu'au bout et vérifie sa taille
        /// </summary>
        private static void LitEntree(ZipArchiveEntry ent)
        {
            // Counts the decompressed bytes, read in 8 KB chunks, and compares the total with the
            // entry's declared uncompressed size. For example, an entry declaring 20000 bytes that
            // ends after 16384 throws, with both figures in the message.
            long lTotal = 0;
            byte[] buffer = new byte[8192];
            using (Stream s = ent.Open())
            {
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lTotal += n;
                }
            }
            if (lTotal != ent.Length)
            {
                throw new Exception("Entrée " + ent.FullName + " illisible : " + lTotal + " octets lus sur " + ent.Length);
            }
        }
    }
}
