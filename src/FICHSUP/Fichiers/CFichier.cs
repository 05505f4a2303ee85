#region Using Directives

using System;
using System.IO;
using QUATEVIA.API.PP.UTILS.BD;

#endregion

namespace FICHSUP.Fichiers
{
    /// <summary>
    /// Base for a file identified by a folder and a name; subclasses open, close and read it.
    /// </summary>
    public abstract class CFichier
    {
        private string _Nom;
        private string _Rep;
        private string _RepNom;
        protected LstTypeFic typfic;
        public enum LstTypeFic { Indef, Xml, Zip, Texte };

        #region Accesseurs
        /// <summary>
        /// The getters throw rather than return null. The default constructor sets placeholder
        /// strings, so only the other constructors can leave a null here.
        /// </summary>
        public string Nom
        {
            get
            {
                //borne
                if (_Nom != null)
                {
                    return _Nom;
                }
                else { throw new FileNotFoundException("Le nom de fichier donné est incorrect"); }

            }
        }
        public string Rep
        {
            get
            {
                if (_Rep != null)
                {
                    return _Rep;
                }
                else { throw new DirectoryNotFoundException("Le chemin du dossier donné est incorrect"); }

            }
        }
        public string RepNom
        {
            get
            {
                if(_Nom == null)
                {
                    throw new FileNotFoundException("Le nom de fichier donné est incorrect");
                }
                if(_Rep == null)
                {
                    throw new DirectoryNotFoundException("Le chemin du dossier donné est incorrect");
                }
                // A separator is added only when the folder lacks a trailing one: both "C:\x" and
                // "C:\x\" with "a.txt" give "C:\x\a.txt".
                if (Rep.EndsWith(@"\"))
                {
                    _RepNom = _Rep + _Nom;
                }
                else
                {
                    _RepNom = _Rep + @"\" + _Nom;
                }

                return _RepNom;
            }
        }
        public LstTypeFic TypFic
        {
            get { return typfic; }
        }
        #endregion

        #region Constructeurs
        public CFichier()
        {
            _Nom = "Nom du fichier";
            typfic = LstTypeFic.Indef;
            _Rep = "chemin du fichier";
        }
        public CFichier(string sNom, string sChemin)
        {
            _Nom = sNom;
            typfic = LstTypeFic.Indef;
            _Rep = sChemin;
        }
        public CFichier(string sNom, CFichier.LstTypeFic sTypFic, string sChemin)
        {
            _Nom = sNom;
            typfic = sTypFic;
            _Rep = sChemin;
        }
        #endregion

        #region Request
        /// <summary>
        /// Méthode qui permet de savoir si un fichier existe ou pas
        /// </summary>
        /// <param name="sPathFic"> Chemin du fichier</param>
        /// <returns></returns>
        public bool Exist(string sPathFic)
        {
            // Null gives false instead of an exception. FileInfo.Exists is also false for a
            // folder.
            if (sPathFic == null)
            {
                return false;
            }
            else
            {
                FileInfo fi = new FileInfo(sPathFic);
                //Si le fichier existe on renvoi true
                if (fi.Exists)
                {
                    return true;
                }
                //On renvoi false
                return false;
            }
        }//fin Exist

        /// <summary>
        /// Méthode qui permet de savoir si un dossier existe ou pas
        /// </summary>
        /// <param name="sFolder">Répertoire du dossier à tester</param>
        /// <returns>True si le dossier existe, False sinon</returns>
        public bool ExistFolder(string sFolder)
        {
            if (Directory.Exists(sFolder))
            {
                //Le dossier est détecté
                return true;
            }

            //Le dossier n'est pas détecté
            return false;
        }//fin ExistFolder

        /// <summary>
        /// Méthode qui permet de récupérer le Nom du fichier et le répertoire
        /// Le premier élément du tableau retourné est le nom du fichier
        /// Le deuxième élément est le répertoire
        /// </summary>
        /// <param name="sCheminComplet"></param>
        /// <returns>Retourne le Nom du fichier et le répertoire</returns>
        public string[] SplitPath(string sCheminComplet)
        {
            string[] rendu = new string[2];
            if (sCheminComplet == null || sCheminComplet.Trim() == "")
            {
                throw new System.ArgumentException("Chemin invalide", sCheminComplet);
            }
            else
            {
                // Splits at the last backslash, so "C:\x\a.txt" gives ["a.txt", "C:\x"]. Without a
                // backslash the index is -1, and Substring(0, -1) throws
                // ArgumentOutOfRangeException.
                rendu[0] = sCheminComplet.Substring(sCheminComplet.LastIndexOf(@"\") + 1, sCheminComplet.Length - sCheminComplet.LastIndexOf(@"\") - 1);
                rendu[1] = sCheminComplet.Substring(0, sCheminComplet.LastIndexOf(@"\"));
            }
            return rendu;
        }//fin SplitPath
        #endregion

        #region MethodesAbstract
        public abstract void Ouvrir();
        public abstract void Fermer();
        public abstract Object Lire();
        #endregion
    }//public abstract class CFichier
}
