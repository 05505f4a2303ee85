using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UtilPOP
{
    /// <summary>
    /// Lecture et écriture d'un fichier INI (sections [nom], lignes clé=valeur),
    /// sans appel à l'API Windows. Sections et clés sont comparées sans tenir compte de la casse.
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Écrit la valeur de la clé : crée le fichier, la section ou la clé au besoin,
        /// sinon remplace la valeur ; le reste du fichier est conservé.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lignes = new List<string>();
            if (File.Exists(path))
            {
                lignes.AddRange(File.ReadAllLines(path, Encoding.Default));
            }
            string sLigne = Key + "=" + Value;
            int iSection = ChercheSection(lignes, Section);
            if (iSection < 0)
            {
                if (lignes.Count > 0 && lignes[lignes.Count - 1].Trim() != "")
                {
                    lignes.Add("");
                }
                lignes.Add("[" + Section + "]");
                lignes.Add(sLigne);
            }
            else
            {
                int iFin = FinSection(lignes, iSection);
                int iCle = ChercheCle(lignes, iSection + 1, iFin, Key);
                if (iCle >= 0)
                {
                    lignes[iCle] = sLigne;
                }
                else
                {
                    // Insertion après la dernière ligne non vide de la section
                    int iInsert = iFin;
                    while (iInsert > iSection + 1 && lignes[iInsert - 1].Trim() == "")
                    {
                        iInsert--;
                    }
                    lignes.Insert(iInsert, sLigne);
                }
            }
            File.WriteAllLines(path, lignes.ToArray(), Encoding.Default);
        }

        /// <summary>
        /// Lit la valeur de la clé ; chaîne vide si le fichier, la section ou la clé n'existe pas.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            List<string> lignes = new List<string>(File.ReadAllLines(path, Encoding.Default));
            int iSection = ChercheSection(lignes, Section);
            if (iSection < 0)
            {
                return "";
            }
            int iFin = FinSection(lignes, iSection);
            int iCle = ChercheCle(lignes, iSection + 1, iFin, Key);
            if (iCle < 0)
            {
                return "";
            }
            string sLigne = lignes[iCle];
            return sLigne.Substring(sLigne.IndexOf('=') + 1).Trim();
        }

        private static bool EstSection(string sLigne)
        {
            string s = sLigne.Trim();
            return s.StartsWith("[") && s.EndsWith("]");
        }

        // Fin de la section : section suivante ou fin de fichier
        private static int FinSection(List<string> lignes, int iSection)
        {
            int iFin = iSection + 1;
            while (iFin < lignes.Count && !EstSection(lignes[iFin]))
            {
                iFin++;
            }
            return iFin;
        }

        private static int ChercheSection(List<string> lignes, string Section)
        {
            for (int i = 0; i < lignes.Count; i++)
            {
                string s = lignes[i].Trim();
                if (EstSection(s) && string.Equals(s.Substring(1, s.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int ChercheCle(List<string> lignes, int iDebut, int iFin, string Key)
        {
            for (int i = iDebut; i < iFin; i++)
            {
                int iEgal = lignes[i].IndexOf('=');
                if (iEgal > 0 && string.Equals(lignes[i].Substring(0, iEgal).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
