#region Using Directives

using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Configuration;

#endregion

namespace ePOP
{
    /// <summary>
    /// Loads the catalogue of file types from the descriptor named by the "desc" setting, relative
    /// to the executable folder.
    /// </summary>
    public class Traitement 
    {
        #region Attributes
        private Fichier[] mfich;
        private int _nb_fichiers;
        #endregion

        #region Proprietes

        public Fichier[] Traitements
        {
            get { return mfich; }
        }

        #endregion
        
        #region "Constructor(s)"
        public Traitement()
        {
            // Every new instance reads the descriptor again from disk.
            mfich = this.LireDescripteur();
        }
        #endregion


        #region Accesseurs
        public int nb_fichiers { get { return _nb_fichiers; } set { _nb_fichiers = value; } }
        #endregion

        /// <summary>
        /// Works in two passes over one reader. The first pass takes the count from the
        /// "nbfichiers" attribute of "fichsup" to size the array. The second pass fills the entries
        /// in document order.
        /// </summary>
        private Fichier[] LireDescripteur()
        {

            #region chargement des types de fichiers
            FileInfo pathInfo = new FileInfo(Application.ExecutablePath);

            //on récupère la liste des fichiers à traiter.
            //Et on récupère le nombre de fichier.
            XmlTextReader reader = new XmlTextReader(pathInfo.DirectoryName + ConfigurationManager.AppSettings["desc"]);
            // External DTDs and entities are not resolved.
            reader.XmlResolver = null;

            int pos = 0;
            while (reader.Read())
            {
                if (reader.Name == "fichsup"
                    && reader.NodeType == XmlNodeType.Element)
                {
                    // A missing attribute converts to 0, and a missing "fichsup" element leaves
                    // the count unchanged. With a count of 0, the first slot assignment below
                    // throws.
                    nb_fichiers = Convert.ToInt32(reader.GetAttribute("nbfichiers"));
                    break;
                }
            }

            Fichier[] mfich;
            mfich = new Fichier[nb_fichiers];
            // The first entry is created in advance; each later one is created when the previous
            // entry's "validation" element is read.
            mfich[pos] = new Fichier();

            while (reader.Read())
            {
                //Si on est sur une balise libelle on recupère le libelle.
                if (reader.Name == "libelle" && reader.NodeType == XmlNodeType.Element)
                {
                    // Assumes the text is the node right after the start tag; an empty element
                    // would take whatever node follows.
                    reader.Read();
                    //On récupère la valeur de la balise libelle.
                    mfich[pos].Libelle = reader.Value;
                }

                //Si on est sur une balise extension on recupère l extension.
                if (reader.Name == "extension" && reader.NodeType == XmlNodeType.Element)
                {
                    reader.Read();
                    //On récupère la valeur de la balise extension.
                    mfich[pos].Extension = reader.Value;
                }

                //Si on est sur une balise extepmsi on recupère l extension PMSI.
                if (reader.Name == "extepmsi" && reader.NodeType == XmlNodeType.Element)
                {
                    reader.Read();
                    //On récupère la valeur de la balise extepmsi.
                    mfich[pos].ExtePMSI = reader.Value;
                }

                //Si on est sur une balise type on recupère le type.
                if (reader.Name == "type" 
                    && reader.NodeType == XmlNodeType.Element)
                {
                    reader.Read();
                    //On récupère la valeur de la balise type.
                    mfich[pos].Type = reader.Value;
                }
                //Si on est sur une balise de description du fichier
                
                //on récupère la description
                if (reader.Name == "validation" && reader.NodeType == XmlNodeType.Element)
                {
                    // "validation" closes an entry, so it must come last among the child elements
                    // of each type. The declared count must match the number of entries: extra
                    // entries index past the array, and missing ones leave null slots.
                    reader.Read();
                    //On récupère la valeur de la description du fichier
                    mfich[pos].FichierDescription = reader.Value;

                    pos++;
                    if (pos < nb_fichiers)
                    {
                        //Et on initialise l'objet Fichier avec le code pour faire une instance pour le prochain type de fichier
                        mfich[pos] = new Fichier();
                    }                    
                }                
            }
            reader.Close();
            #endregion

            return mfich;
        }

        /// <summary>
        /// Rereads the descriptor and returns the first entry whose label matches exactly, or null.
        /// Every slot must be filled, since a null slot makes the comparison throw.
        /// </summary>
        public Fichier RechAttributs(string TypFic)
        {
            Fichier[] mfich = this.LireDescripteur();
            for (int i = 0; i < mfich.Length; i++)
            {
                if (mfich[i].Libelle == TypFic)
                {
                    return mfich[i];
                }
            }
            return null;
        }        
    }

    /// <summary>
    /// One catalogue entry. Its lookup helpers each build a new Traitement, so every call rereads
    /// the descriptor.
    /// </summary>
    public class Fichier 
    {
        #region Attributs
        private string mNom;
        /// <summary>
        /// These defaults stay in place when the descriptor omits the matching element.
        /// </summary>
        private string mExte = @".*";
        private string mExtePMSI = @".*";
        private string mType = @"";
        private string mDescription = @"";
        #endregion

        #region "Constructor(s)" 
        public Fichier()
        {

            // The label starts as a placeholder until the descriptor supplies one.
            Libelle = "ca marche";
        }

        
        #endregion

        
        #region Proprietes

        public string Libelle
        {
            set { mNom = value; }
            get { return mNom; }

        }

        public string Extension
        {
            set { mExte = value; }
            get { return mExte; }
        }

        public string ExtePMSI
        {
            set { mExtePMSI = value; }
            get { return mExtePMSI; }
        }

        public string Type
        {
            set { mType = value; }
            get { return mType; }
        }

        public string FichierDescription
        {
            set { mDescription = value; }
            get { return mDescription; }
        }
        

        #endregion

        /// <summary>
        /// Retourne la liste des libellés des type de fichiers
        /// </summary>
        /// <returns>Liste de libellés</returns>
        public string[] sGetListeLibelles()
        {
            Traitement oTrt = new Traitement();
            // Size and contents come from the same read, so the count matches the array length.
            string[] rendu = new string[oTrt.nb_fichiers];
            int i = 0;

            foreach (Fichier objDecryRef in oTrt.Traitements)
            {
                rendu[i] = objDecryRef.Libelle;
                i++;
            }

            return rendu;
        }

        /// <summary>
        /// Renvoi l'extension associé au libelle passé en paramètre
        /// </summary>
        /// <param name="Libelle"></param>
        /// <returns></returns>
        public string sGetLibExtension(string Libelle)
        {
            Traitement oTrt = new Traitement();
            // "*" is returned when no label matches. The loop does not stop at a match, so with
            // duplicate labels the last one wins, whereas RechAttributs returns the first.
            string rendu = "*";
            
            foreach (Fichier objDecryRef in oTrt.Traitements)
            {   
                if (objDecryRef.Libelle == Libelle)
                {
                    rendu = objDecryRef.Extension;
                }
            }

            return rendu;
        }

        /// <summary>
        /// Renvoi l'extension PMSI associé au libelle passé en paramètre
        /// </summary>
        /// <param name="Libelle"></param>
        /// <returns></returns>
        public string sGetLibExtePMSI(string Libelle)
        {
            Traitement oTrt = new Traitement();
            string rendu = "*";

            foreach (Fichier objDecryRef in oTrt.Traitements)
            {
                if (objDecryRef.Libelle == Libelle)
                {
                    rendu = objDecryRef.ExtePMSI;
                }
            }

            return rendu;
        }

        /// <summary>
        /// Renvoi le libelle associé à l'extension passé en paramètre
        /// </summary>
        /// <param name="Extension"></param>
        /// <returns></returns>
        public string sGetExtLibelle(string Extension)
        {
            Traitement oTrt = new Traitement();
            string rendu = "*";

            foreach (Fichier objDecryRef in oTrt.Traitements)
            {   
                // Entries with no "extension" element keep ".*", so a lookup for ".*" matches all
                // of them and returns the last.
                if (objDecryRef.Extension == Extension)
                {
                    rendu = objDecryRef.Libelle;
                }
            }

            return rendu;
        }


        /// <summary>
        /// Renvoi le type de fichier correspondant à l'extension passé en paramètre
        /// </summary>
        /// <param name="Extension"></param>
        /// <returns></returns>
        public string sGetExtType(string Extension)
        {
            Traitement oTrt = new Traitement();
            string rendu = "*";

            foreach (Fichier objDecryRef in oTrt.Traitements)
            {
                if (objDecryRef.Extension == Extension)
                {
                    rendu = objDecryRef.Type;
                }
            }

            return rendu;
        }

        /// <summary>
        /// Renvoi le type de fichier correspondant au libellé passé en paramètre
        /// </summary>
        /// <param name="Libelle"></param>
        /// <returns></returns>
        public string sGetLibType(string Libelle)
        {
            Traitement oTrt = new Traitement();
            string rendu = "*";

            foreach (Fichier objDecryRef in oTrt.Traitements)
            {
                if (objDecryRef.Libelle == Libelle)
                {
                    rendu = objDecryRef.Type;
                }
            }

            return rendu;
        }

        /// <summary>
        /// Renvoi la description du fichier correspondant au libellé passé en paramètre
        /// </summary>
        /// <param name="Libelle"></param>
        /// <returns></returns>
        public string sGetLibFichierDescription(string Libelle)
        {
            Traitement oTrt = new Traitement();
            string rendu = "*";

            foreach (Fichier objDecryRef in oTrt.Traitements)
            {
                if (objDecryRef.Libelle == Libelle)
                {
                    rendu = objDecryRef.FichierDescription;
                }
            }

            return rendu;
        }
    }


    /// <summary>
    /// One row per recorded element of a reference XML file. A row holds the depth (Index), the
    /// name, the attribute names joined with ";", a kind label and the name of the parent element.
    /// </summary>
    public class DecryptXml
    {
        //Attributs
        private int mIndex;
        private string mNom;
        private string mAttributs;
        private string mType;
        private string mConteneur;

        /// <summary>
        /// Constructeur
        /// </summary>
        public DecryptXml()
        {
            Index = -1;
            Nom = null;
            Attributs = null;
            Type = null;
            Conteneur = null;
        }

        /// <summary>
        /// Propriétés
        /// </summary>
        public int Index 
        {
            get { return mIndex; }
            set { mIndex = value; }
        }

        public string Nom
        {
            get { return mNom; }
            set { mNom = value; }
        }
        public string Attributs 
        {
            get { return mAttributs; }
            set { mAttributs = value; }
        }
        public string Type 
        {
            get { return mType; }
            set { mType = value; }
        }
        public string Conteneur 
        {
            get { return mConteneur; }
            set { mConteneur = value; }
        }

        /// <summary>
        /// Lis le fichier Ref et le renvoi sous forme de tableau
        /// </summary>
        /// <param name="sNomRef">Nom du fichier Ref</param>
        /// <param name="nblg">Nombre de lignes du fichier Ref</param>
        /// <returns>Retourne un Tableau avec les tables des champs du fichier</returns>
        public DecryptXml[] DecrypteurXml(string sNomRef, int nblg)
        {
            #region contrôle des paramètres d'entrée
            // Null is returned for an empty file name or nblg below 1. nblg sizes the result, so
            // it must be at least the number of recorded elements.
            if (sNomRef == null || sNomRef == "")            
                return null;

            if (nblg < 1)
                return null;                        
            #endregion                

            //lisons notre fichier XML pour récuperer la hiérarchie
            StreamReader sr = new StreamReader(sNomRef, System.Text.Encoding.Default);
            // Text is decoded with the system default code page, not the encoding named in the XML
            // declaration.
            XmlTextReader reader = new XmlTextReader(sr);
            reader.XmlResolver = null;

            DecryptXml[] tabElem = new DecryptXml[nblg];
            int niveau = 0;
            int compteur = 0;
            int decalage;
            int position;
            bool continuer;
            bool ignorer = false;
            string dernierFerme = "";
            string elemRepete = "";

            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name != "" & !ignorer)
                            {
                                // An element that opens with the same name as the element just
                                // closed is a repeat: it and its content are skipped until its own
                                // end tag. As a result, <a><b>1</b><b>2</b></a> records a and b
                                // once each. A repeated empty element (<b/>) has no end tag and is
                                // simply passed over.
                                if (reader.Name == dernierFerme)
                                {
                                    ignorer = !reader.IsEmptyElement;
                                    elemRepete = dernierFerme;
                                }
                                else
                                {
                                    bool vide = reader.IsEmptyElement;
                                    tabElem[compteur] = new DecryptXml();
                                    tabElem[compteur].Index = niveau;
                                    tabElem[compteur].Nom = reader.Name;
                                    int nbAttributs = 0;
                                    tabElem[compteur].Attributs = "";
                                    while (reader.MoveToNextAttribute())
                                    {
                                        if (nbAttributs != 0) tabElem[compteur].Attributs = tabElem[compteur].Attributs + ";";
                                        tabElem[compteur].Attributs = tabElem[compteur].Attributs + reader.Name;
                                        nbAttributs++;
                                    }
                                    // A top-level element becomes "Base0" with an empty container.
                                    // The empty string, unlike null, marks the row where the
                                    // parent search below stops.
                                    if (niveau == 0)
                                    {
                                        tabElem[compteur].Type = "Base" + tabElem[compteur].Index;
                                        tabElem[compteur].Conteneur = "";
                                    }

                                    niveau++;
                                    // An empty element (<b/>) gets no end tag: it is closed here.
                                    if (vide)
                                    {
                                        dernierFerme = tabElem[compteur].Nom;
                                        niveau--;
                                    }
                                    compteur++;
                                }
                            }
                            break;
                        case XmlNodeType.Text:
                            if (!ignorer)
                            {
                                // Text marks its element as a field, then walks back to link rows
                                // to their parents. In <r><t><c>x</c></t></r>, c becomes Champ2
                                // with container t, t becomes Table1 with container r, and the
                                // walk stops at r because r already has a container.
                                tabElem[compteur - 1].Type = "Champ" + tabElem[compteur - 1].Index;
                                decalage = 1;
                                position = 1;

                                continuer = true;
                                while (continuer)
                                {
                                    if (tabElem[compteur - position - decalage].Index == tabElem[compteur - position].Index - 1)
                                    {
                                        tabElem[compteur - position].Conteneur = tabElem[compteur - position - decalage].Nom;
                                        if (tabElem[compteur - position].Type == null) tabElem[compteur - position].Type = "Table" + tabElem[compteur - position].Index;
                                        // The walk stops at a parent that already has a container;
                                        // otherwise it moves one row earlier and searches again.
                                        if (tabElem[compteur - position - decalage].Conteneur != null) continuer = false;
                                        else
                                        {
                                            position++;
                                            decalage = 1;
                                        }
                                    }
                                    else
                                        decalage++;
                                }

                            }
                            break;

                        case XmlNodeType.EndElement:
                            if (reader.Name != "")
                            {
                                // End tags inside a skipped repeat leave the depth alone, since
                                // their start tags did not raise it.
                                if (ignorer)
                                {
                                    if (elemRepete == reader.Name) ignorer = false;
                                }
                                else niveau--;
                                // The name is kept so the next opening element can be recognised
                                // as a repeat.
                                dernierFerme = reader.Name;
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }

                }
                reader.Close();
            }
            catch (Exception)
            {
                reader.Close();
                // Any failure, including a row index overflowing nblg or going below zero, gives
                // null rather than a partial table.
                return null;
            }

            // When nblg exceeds the number of recorded elements, the trailing rows stay null.
            return tabElem;
        }


    }
}
