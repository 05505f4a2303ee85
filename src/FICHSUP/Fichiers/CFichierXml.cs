/*
 * Wraps one XML file, located through the base class, behind an XmlTextReader that never resolves
 * external resources. The constructor and Ouvrir create the reader only when Exist reports the
 * file present. Lire loads the whole document into a DataSet and closes the reader, so Ouvrir must
 * run again before another read. FicIsXml and PathFicIsXml test whether a reader or a path yields
 * a first node, and XTR reopens the reader after that test. DecrypteurXml walks a file once and
 * returns one instance per distinct element, describing it through Index, NomElem, Attributs, Type
 * and Conteneur.
 */
using System;
using System.Data;
using System.Xml;
using System.Text;
using System.IO;

namespace FICHSUP.Fichiers
{
    public class CFichierXml : CFichier
    {
        /// <summary>
        /// Reader shared by Ouvrir, Fermer, Lire and XTR; it stays null with the parameterless
        /// constructor or when the file was absent at construction.
        /// </summary>
        private XmlTextReader xmlLecteur = null;

        /// <summary>
        /// Nesting depth of a mapped element, counted from 0 at the top level.
        /// </summary>
        public int Index { get; set; }
        public string NomElem { get; set; }
        /// <summary>
        /// Attribute names joined with ";", for example "id;nom", or "" when the element has none.
        /// </summary>
        public string Attributs { get; set; }
        /// <summary>
        /// "Base", "Table" or "Champ" followed by the depth, for example "Table1".
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Name of the enclosing element; "" at the top level and null until a text node links it.
        /// </summary>
        public string Conteneur { get; set; }

        /// <summary>
        /// Used by DecrypteurXml for its result entries; Type and Conteneur start null because the
        /// parent walk in DecrypteurXml tests them for null.
        /// </summary>
        public CFichierXml()
        {
            xmlLecteur = null;
            Index = -1;
            NomElem = null;
            Attributs = null;
            Type = null;
            Conteneur = null;
        }

        /// <summary>
        ///     Public constructor
        /// </summary>
        /// <param name="sNom">Fichier name</param>
        /// <param name="sChemin">Fichier path</param>
        public CFichierXml(string sNom,string sChemin) : base(sNom, sChemin)
        {
            Index = -1;
            NomElem = null;
            Attributs = null;
            Type = null;
            Conteneur = null;
            typfic = LstTypeFic.Xml;

            if(Exist(RepNom))
            {
                xmlLecteur = new XmlTextReader(RepNom);
                // With no resolver the reader does not fetch external DTDs or entities.
                xmlLecteur.XmlResolver = null;
            }

        }

        /// <summary>
        ///     Ouverture du fichier et allocation des ressources correspondantes
        ///
        ///     Méthode : Allouer
        /// </summary>
        public override void Ouvrir()
        {
            // Creates a fresh reader at the start of the file; when the file is missing the
            // previous reference is kept.
            if (Exist(RepNom))
            {
                xmlLecteur = new XmlTextReader(RepNom);
                xmlLecteur.XmlResolver = null;
            }
        }

        /// <summary>
        ///     Fermeture du fichier et déallocation des ressources correspondantes
        ///
        ///     Méthode : Désallouer
        /// </summary>
        public override void Fermer()
        {
            // The field keeps its reference after Close; only Ouvrir replaces it with a usable
            // reader.
            if (xmlLecteur != null)
                xmlLecteur.Close();
        }

        /// <summary>
        /// Read a line of the file and deallocate resources after reading xml
        /// </summary>
        /// <returns>content of an Xml file</returns>
        public override object Lire()
        {
            System.Data.DataSet dsDonnees = new System.Data.DataSet();
            try
            {
                // Without a loaded schema, ReadXml infers tables and columns from the element
                // structure.
                dsDonnees.ReadXml(xmlLecteur);
                if (dsDonnees == null)
                {
                    throw new System.NullReferenceException("Aucune donnée n'a pu être récupérée du fichier Xml");
                }
                return dsDonnees;
            }
            catch (System.Xml.XmlException XmlEx)
            {
                // The parser's message is appended directly after the French text, with no
                // separator.
                throw new System.Xml.XmlException("Ce fichier n'est pas au format xml attendu" + XmlEx.Message);
            }
            finally
            {
                // Runs on success and failure alike, so every call to Lire uses up the reader that
                // Ouvrir opened.
                Fermer();
            }
        }

        /// <summary>
        /// return true if the file sFic is xml
        /// </summary>
        public bool FicIsXml(object sFic)
        {
            XmlTextReader xtr = null;
            try
            {
                // Anything other than an XmlTextReader, null included, gives false without being
                // read.
                if (sFic is XmlTextReader)
                {
                    xtr = (XmlTextReader)sFic;
                    // Read returns false when there is no node at all; malformed opening content
                    // throws and is rewrapped below.
                    if (!xtr.Read())
                        {
                            return false;
                        }
                    else
                    {
                        return true;
                    }
                }
                else
                    return false;
            }
            catch (System.Xml.XmlException)
            {
                throw new System.Xml.XmlException("Ce fichier n'est pas au format xml attendu");
            }
            catch (Exception excep)
            {
                Exception exFormat = new System.Exception("Le fichier n'est pas au format Xml attendu.", excep);
                throw exFormat;
            }
            finally
            {
                // The reader passed in is closed in every case, which is why XTR calls Ouvrir
                // after this test.
                if (xtr != null)
                {
                    xtr.Close();

                }
            }

        }

        /// <summary>
        /// Only the first node is read, so an empty file or one whose later content is malformed
        /// still returns true; a parse error gives false and any other failure, such as a missing
        /// file, is rethrown wrapped.
        /// </summary>
        public bool PathFicIsXml(string sFic)
        {
            XmlTextReader xtr = new XmlTextReader(sFic);
            xtr.XmlResolver = null;
            try
            {
                xtr.Read();
                return true;
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
            catch (Exception excep)
            {
                Exception exFormat = new System.Exception("Le fichier n'est pas au format Xml attendu.", excep);
                throw exFormat;
            }
            finally
            {
                if (xtr != null)
                {
                    xtr.Close();

                }
            }
        }

        /// <summary>
        /// fonction de décryptage d'un fichier XML. Extraire les valeurs associés aux tables
        /// </summary>
        public CFichierXml[] DecrypteurXml(string sNomRef, int nblg)
        {
            // nblg is the capacity of the result; a file with more mapped elements overflows the
            // array, and the catch below turns that into null.
            if (sNomRef == null || sNomRef == "")
            {
                return null;
            }
            if (nblg < 1)
            {
                return null;
            }
            StreamReader sr = new StreamReader(sNomRef, Encoding.Default);
            XmlTextReader xtr = new XmlTextReader(sr);
            xtr.XmlResolver = null;
            CFichierXml[] tabElem = new CFichierXml[nblg];
            // niveau is the current depth, compteur the number of entries filled; slots past
            // compteur stay null in the result.
            int niveau = 0;
            int compteur = 0;
            int decalage, position;
            bool continuer;
            // ignorer marks a skipped repeated block, dernierFerme the last closed name and
            // elemRepete the name whose end tag leaves the block.
            bool ignorer = false;
            string dernierFerme = "";
            string elemRepete = "";
            try
            {
                while (xtr.Read())
                {
                    switch (xtr.NodeType)
                    {

                        case System.Xml.XmlNodeType.Element:
                            if (xtr.Name != "")
                            {
                                if (!(ignorer))
                                {
                                    // An element with the same name as the one just closed is a
                                    // repeat of a sibling record, so it and its contents are
                                    // skipped until its end tag; only the first occurrence of each
                                    // repeated structure is mapped.
                                    // A repeated empty element (<a/>) has no end tag and is
                                    // simply passed over.
                                    if (xtr.Name == dernierFerme)
                                        {
                                            ignorer = !xtr.IsEmptyElement;
                                            elemRepete = dernierFerme;
                                        }
                                    else
                                    {
                                        bool vide = xtr.IsEmptyElement;
                                        tabElem[compteur] = new CFichierXml();
                                        tabElem[compteur].Index = niveau;
                                        tabElem[compteur].NomElem = xtr.Name;
                                        // Attribute names are gathered in document order; moving
                                        // onto attributes does not change the node position used
                                        // by the next Read.
                                        int nbAttributs = 0; tabElem[compteur].Attributs = "";
                                        while (xtr.MoveToNextAttribute())
                                        {
                                            if (nbAttributs != 0)
                                                tabElem[compteur].Attributs += ";";
                                            tabElem[compteur].Attributs += xtr.Name;
                                            nbAttributs++;
                                        }
                                        // Top-level entries get an empty Conteneur, which is what
                                        // stops the parent walk in the Text case.
                                        if (niveau == 0)
                                        {
                                            tabElem[compteur].Type = "Base" + tabElem[compteur].Index;
                                            tabElem[compteur].Conteneur = "";
                                        }
                                        niveau++;
                                        // An empty element (<a/>) gets no end tag: it is closed here.
                                        if (vide)
                                        {
                                            dernierFerme = tabElem[compteur].NomElem;
                                            niveau--;
                                        }
                                        compteur++;
                                    }
                                }
                            }
                            break;
                        case System.Xml.XmlNodeType.Text:
                            if (ignorer == false)
                            {
                                // The element holding text becomes a field, replacing any type it
                                // had; its ancestors are then linked to their parents.
                                tabElem[compteur - 1].Type = "Champ" + tabElem[compteur - 1].Index;
                                decalage = 1;
                                position = 1;
                                continuer = true;
                                while (continuer)
                                {
                                    // Trace for <r><t><c>x</c></t></r>: compteur is 3, so c (Index
                                    // 2) finds t (Index 1) one slot back and gets Conteneur "t"; t
                                    // then finds r (Index 0), gets Conteneur "r" and Type
                                    // "Table1", and the walk stops because r has Conteneur "".
                                    // decalage grows to step over siblings at the same or a deeper
                                    // level.
                                    if (tabElem[compteur - position - decalage].Index == (tabElem[compteur - position].Index - 1))
                                    {
                                        tabElem[compteur - position].Conteneur = tabElem[compteur - position - decalage].NomElem;
                                        // Only untyped entries become tables, so a Base or Champ
                                        // keeps its type.
                                        if (tabElem[compteur - position].Type == null)
                                            tabElem[compteur - position].Type = "Table" + tabElem[compteur - position].Index;
                                        // An ancestor that already has a Conteneur was linked
                                        // earlier, so the chain above it is complete.
                                        if (tabElem[compteur - position - decalage].Conteneur != null)
                                            continuer = false;
                                        else
                                        {
                                            position++;
                                            decalage = 1;
                                        }
                                    }
                                    else
                                    {
                                        decalage++;
                                    }
                                }
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            if (xtr.Name != "")
                            {
                                // Leaving skip mode on the end tag matching the repeated name ends
                                // the skipped block; a nested child with that same name would end
                                // it early. End tags inside a skipped block leave niveau alone,
                                // since their start tags did not raise it.
                                if (ignorer)
                                {
                                    if (elemRepete == xtr.Name)
                                        ignorer = false;
                                }
                                else
                                    niveau--;
                                // Every end tag is recorded, including those inside a skipped
                                // block, so the next start tag is compared with the most recent
                                // close.
                                dernierFerme = xtr.Name;
                            }
                            break;
                        case System.Xml.XmlNodeType.Attribute:
                            break;

                        default:
                            break;
                    }
                }
                xtr.Close();
                return tabElem;
            }
            catch (Exception E)
            {
                // The exception detail is discarded; any failure, overflow included, returns null.
                E.Message.ToString();
                xtr.Close();
                return null;
            }

        }
        public XmlTextReader XTR
        {
            get
            {
                // FicIsXml closes the reader, so it is opened again at the start of the file
                // before being returned.
                if (FicIsXml(xmlLecteur))
                {
                    Ouvrir();
                    return xmlLecteur;
                }
                // Reached when FicIsXml gives false, including when xmlLecteur is null because the
                // file was absent.
                throw new System.NullReferenceException("Aucune donnée n'a pu être récupérée du fichier Xml");

            }
        }

    }

}
