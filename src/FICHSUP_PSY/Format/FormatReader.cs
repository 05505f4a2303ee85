using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Windows.Forms;
using FICHSUP_PSY.metier;
using FICHSUP.Fichiers;
using QUATEVIA.API.PP.UTILS;
using QUATEVIA.API.PP.UTILS.BD;
using FICHSUP_PSY.BDD;

namespace FICHSUP_PSY.Format
{
    /*classe de définition des formats de fichiers*/
    public class FormatReader
    {        
        /// <summary>
        /// A single database access object is shared by every CMetier and DatabaseOperations
        /// instance this class creates.
        /// </summary>
        private AccesBD _oAccesBD;                
        /// <summary>
        /// Only the XML file path of LectFmt fills this. It stays null until then.
        /// </summary>
        private DataSet _DtSet = null;                                        
        
        /*Déclaration des types de format*/
        public enum LstTypeFmt { Indef, Fichier, Database, Generator };        
                
        /// <summary>
        /// constructeur
        /// </summary>
        public FormatReader()
        {            
            _oAccesBD = new AccesBD();                
        }

        /// <summary>
        /// propriété de récupération des données de format
        /// </summary>
        public DataSet DtSet
        {            
            // Throws instead of returning null, so read it only after LectFmt has loaded an XML
            // format.
            get
            {
                if(_DtSet != null)
                {
                    return _DtSet;
                }
                else
                {
                    throw new NullReferenceException("Impossible de récupérer les données de format.");
                }
            }
        }

        //######################################################################
        // Méthodes publiques
        //######################################################################
        
        /*-------------------------------------------------------------------------
         * Méthodes pour création de format fichier source sep :
         * 
         * -------------------------------------------------------------------------*/

        /// <summary>
        /// Lecture du format du fichier
        /// </summary>
        /// <param name="lTypFmt">code format</param>
        /// <param name="lTypFic">code fichier</param>
        /// <param name="sChFic">chemin du fichier</param>
        public void LectFmt(LstTypeFmt lTypFmt, CFichier.LstTypeFic lTypFic, String sChFic)
        {                           
            // Only Fichier with an Xml file type loads data into DtSet. The other branches return
            // without setting it.
            switch (lTypFmt)
            {
                case LstTypeFmt.Database:
                    LectFmtBD();
                    break;
                case LstTypeFmt.Fichier:
                    LectFmtFic(lTypFic, sChFic);
                    break;
                case LstTypeFmt.Generator:
                    LectFmtIG();
                    break;
                case LstTypeFmt.Indef:
                    LectFmtIndef();
                    break;
                default:
                    throw new FormatException("Le type indiqué ne fait pas partie des formats pris en charge.");                    
            }            
        }

        /// <summary>
        /// Recherche de format en base de données (non implementée)
        /// </summary>
        private void LectFmtBD()
        {            
        }

        /// <summary>
        /// Recherche d'un format fichier texte séparateur tabulation / type email / fichier EXCEL paramétré.
        /// en paramètre : répertoire du fichier de format
        /// </summary>
        /// <param name="lTypFic">code fichier</param>
        /// <param name="sChFic">chemin du fichier</param>
        private void LectFmtFic(CFichier.LstTypeFic lTypFic, String sChFic)
        {            
            // The path is used only by the Texte and Xml branches. Indef ignores it.
            switch (lTypFic)
            {
                case CFichier.LstTypeFic.Indef:
                    LectFmtTexte();
                    break;
                case CFichier.LstTypeFic.Texte:
                    LectFmtTexte(sChFic);
                    break;
                case CFichier.LstTypeFic.Xml:
                    LectFmtXmlData(sChFic);
                    break;
                default:
                    throw new FormatException("Le type indiqué ne fait pas partie des formats pris en charge."); 
            }            
        }

        /// <summary>
        /// Recherche de format I.G (non implementée)
        /// </summary>
        private void LectFmtIG()
        {            
        }

        /// <summary>
        /// Recherche de format de type indéfini (non implementée)
        /// </summary>
        private void LectFmtIndef()
        {            
        }

        /// <summary>
        /// Demande de format en boite de dialogue (non implementée)
        /// </summary>
        private void LectFmtTexte()
        {            
        }

        /// <summary>
        /// Recherche de format dans le répertoire spécifique (non implementée)
        /// </summary>
        private void LectFmtTexte(String sChFic)
        {            
        }

        /// <summary>
        /// Lecture xml de format d'un fichier DATA
        /// </summary>
        private void LectFmtXmlData(String sChFic)
        {
            // Reads through the overload that uses Encoding.Default. A file that cannot be read or
            // parsed throws there as a plain Exception carrying the original message.
            _DtSet = ReadXmlToDataset(sChFic);            
            if (DtSet == null)
            {
                throw new ArgumentException("Chemin du fichier de format incorrect.");
            }
        }

        /// <summary>
        /// Création du fichier schema.ini fichier sep
        /// </summary>
        /// <param name="sPathApplication">répertoire application</param>      
        /// <param name="sNomFic">nom du fichier</param>     
        /// <param name="sep">séparateur</param>
        /// <param name="sFicFmt">fichier de format</param>
        public void SchemaIni(String sPathApplication, String sNomFic, String sep, String sFicFmt) 
        {            
            String sLigne;            
            String sRepDest;
            String sNomFicSch;

            // The setting is appended to the path with no separator added. It must begin with one
            // and name the schema file itself, not a folder.
            sRepDest = sPathApplication + ConfigurationManager.AppSettings["Schema"];
            // The section name is the data file name without its folder. Example: "C:\data\in.txt"
            // has its last backslash at 7 and length 14, so Substring(8, 6) gives "in.txt". With
            // no backslash the whole name is kept.
            sNomFicSch = sNomFic.Substring(sNomFic.LastIndexOf("\\") + 1
                , (sNomFic.Length - sNomFic.LastIndexOf("\\")) - 1);

            if (sNomFic == "" || sNomFic == null)
            {
                throw new System.ArgumentException("Fichier inexistant ou invalide", sNomFic);
            }

            if (!File.Exists(sNomFic))
            {
                throw new System.ArgumentException("Fichier introuvable", sNomFic);
            }

            FileStream stread = new FileStream(sNomFic, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(stread, Encoding.Default);

            FileStream freadFmt = new FileStream(sFicFmt, FileMode.Open, FileAccess.Read);
            StreamReader srfmt = new StreamReader(freadFmt, Encoding.Default);

            // false overwrites any existing schema file. Encoding.Default matches the
            // CharacterSet=ANSI line written below.
            StreamWriter sw = new StreamWriter(sRepDest, false, Encoding.Default);

            try
            {
                sw.WriteLine("[" + sNomFicSch + "]");
                // Text driver keys: the first line of the data file is data, not column names.
                // Fields are split on sep, and 10 rows are scanned to guess column types.
                sw.WriteLine("ColNameHeader=False");
                sw.WriteLine("Format=Delimited(" + sep + ")");
                sw.WriteLine("MaxScanRows=10");
                sw.WriteLine("CharacterSet=ANSI");

                int iCpt = 0;
                do
                {
                    // Each format line is "name;position;width;type", as written by
                    // CreationFmtBdd. Only fields 0 and 2 are used, since a delimited file needs
                    // no positions. A line with fewer than three fields throws.
                    sLigne = srfmt.ReadLine();
                    if (sLigne != null)
                    {
                        String[] stlbChamp = sLigne.Split(';');
                        // Columns are numbered from 1 in format-file order. Example: "NOM;0;9;A"
                        // as the first line gives "col1=NOM Char Width 9".
                        iCpt++;
                        sw.WriteLine("col" + iCpt + "=" + stlbChamp[0]
                            + " Char Width " + stlbChamp[2]);
                    }
                }
                while (sLigne != null);

                if (!File.Exists(sRepDest))
                {
                    throw (new Exception("Erreur dans la création du fichier schema"));
                }
            }
            catch
            {
                // Every failure in the block, including the one thrown just above, reaches the
                // caller under this one message, without the original exception.
                throw (new Exception("Erreur de copie de fichier"));
            }
            finally
            {
                sr.Close();                
                srfmt.Close();
                sw.Close();
            }
        }

        /// <summary>
        /// Création des fichiers de format correspondant aux fichiers de sortie.
        /// </summary>
        /// <param name="sPathApplication">répertoire du fichier source</param>
        /// <param name="sExtension">extension des fichiers.fmt.</param>
        /// <param name="sFicXml">fichier de format.</param>
        /// <param name="sNomTable">nom des tables dans le fichier.</param>
        public void CreationFmtBdd(String sPathApplication, String[] sExtension,String[] sFicXml,String[] sNomTable)
        {                                                   
            String sNomFic;
            // Same rule as the schema path: the "bdfmt" setting is appended directly and must
            // start with a separator.
            String sDirTravail = sPathApplication + ConfigurationManager.AppSettings["bdfmt"];
            CMetier ometier = new CMetier(_oAccesBD);

            if (sDirTravail == "" || sDirTravail == null)
            {
                throw new ArgumentException("Répertoire inexistant ou invalide", sDirTravail);
            }

            // The folder is created on demand through CMetier. A false result stops before any
            // file is written.
            if (!Directory.Exists(sDirTravail))  //si répertoire inexistant
            {
                //on crée le répertoire
                if (!(ometier.CreateFolder(sDirTravail)))
                {
                    throw new ArgumentException("Répertoire impossible à créer", sDirTravail);
                }
            }

            if (sExtension == null)
            {
                throw new NullReferenceException("Création de tables impossible");
            }

            if (sFicXml == null)
            {
                throw new NullReferenceException("Aucune référence de fichiers n'existe.Importation impossible.");
            }

            if (sNomTable == null)
            {
                throw new NullReferenceException("Création de tables impossible");
            }

            // Every XML path is checked before the loop, so one empty or missing file stops the
            // creation of all format files.
            foreach (String sChFic in sFicXml)
            {
                if (sChFic == "" || sChFic == null)
                {
                    throw new ArgumentException("Un des fichiers de la liste est invalide", sChFic);
                }

                if (!File.Exists(sChFic))
                {
                    throw new ArgumentException("Fichier introuvable", sChFic);
                }
            }

            // The three arrays are parallel: index i pairs an extension, its XML description and
            // the table read from it.
            if (sExtension.Length != sFicXml.Length)
            {
                throw new ArgumentException("Création des fichiers de format impossible.");
            }

            if (sExtension.Length != sNomTable.Length)
            {
                throw new ArgumentException("Création des fichiers de format impossible.");
            }

            // On parcourt les éléments de la liste des fichiers de format
            for (int i = 0; i < sFicXml.Length; i++)
            {
                try
                {
                    // One file per extension. Example: "ACE" gives "<folder>\ACE.fmt".
                    sNomFic = sDirTravail + @"\" + sExtension[i] + ".fmt";

                    // An existing .fmt file is kept unchanged. A changed XML description only
                    // takes effect once that file is removed.
                    if (!File.Exists(sNomFic))
                    {
                        DataTable dtF = ReadXmlToDatatable(sFicXml[i], sNomTable[i]);

                        // on crée les fichiers de format à partir du format                        
                        StreamWriter stwriteFmt = new StreamWriter(sNomFic, false, Encoding.Default);

                        // Each field's position is the sum of the widths before it, starting at 0.
                        // Example: widths 9, 4, 2 give positions 0, 9, 13.
                        int iPos = 0;

                        try
                        {
                            foreach(DataRow dRw in dtF.Rows)
                            {                            
                                                        
                                // The line layout "libdd;position;taille;type" is the one SchemaIni
                                // splits on ';'.
                                stwriteFmt.WriteLine(
                                        dRw["libdd"].ToString() + ";" 
                                        + iPos + ";" + dRw["taille"].ToString() 
                                        + ";" +  dRw["type"].ToString());

                                // taille is read from the XML as text, so a non-numeric width throws
                                // here and is reported through the catch below, after the partial
                                // file is removed so that a later run creates it again.
                                iPos += Convert.ToInt32(dRw["taille"]);
                            }                        
                        }
                        catch
                        {
                            stwriteFmt.Close();
                            File.Delete(sNomFic);
                            throw;
                        }
                        
                        stwriteFmt.Close();
                    }
                }
                catch (Exception E)
                {
                    // The original message is appended so the failing step stays visible.
                    throw new Exception("Impossible de créer le fichier de format d'importation. " + E.Message);
                }
            }
        }

        //######################################################################
        //*Vérification du format du FINESS
        //######################################################################
        public bool VerifFmtFiness(String sNumFiness)
        {
            // Nine characters: two digits or "2A"/"2B", then seven digits. Example: "2A1234567"
            // and "121234567" match, "2C1234567" does not. Upper-casing first lets "2a" and "2b"
            // pass.
            Regex reFiness = new Regex("^(\\d{2}|[2][AB])\\d{7}$");

            if(reFiness.IsMatch(sNumFiness.ToUpper()))
            {
                return true;
            }
            else
            {
                // No false is ever returned: a mismatch throws. A null number throws on ToUpper
                // before the test.
                throw new FormatException("Format du FINESS incorrect.");
            }
        }

        //######################################################################
        //*Méthode pour valider les enregistrements de fichier ACE, RAC, GLOBR*
        //######################################################################
        /// <summary>
        /// SousRoutine pour réaliser le controle des fichiers           
        /// FMT des fichiers de sortie CTL
        /// </summary>
        /// 
        /// <exception cref="Exception">
        /// Erreur générale
        /// </exception>
        /// 
        /// <param name="FileFormatDescriptionFix">&nbsp;
        /// nom complet fichier FMT contenant la description</param>
        /// 
        /// <param name="FicName">&nbsp;
        /// Nom du fichier FICHIERSUPPLEMETNAIRE en entree</param>
        /// 
        /// <param name="FicErr">&nbsp;
        /// Rapport en sortie des erreurs</param>
        /// 
        /// <param name="FicResult">&nbsp;
        /// Nom du fichier en sortie</param>
        /// 
        /// <param name="ReferenceDir"> 
        /// Chemin des fichiers de référence </param>
        /// 
        /// <param name="iNbLu">&nbsp;
        /// nombre d'enreistrement du fichier en entrée</param>
        /// 
        /// <param name="iNbOK">&nbsp;
        /// nombre d'enregistrement en OK</param>
        /// 
        /// <param name="iNbKO">&nbsp;
        /// nombre d'enregistrement en Erreur</param>
        public void ControlValidFic(String FileFormatDescriptionFix, String FicName, String FicErr, String FicResult,String ReferenceDir,
            out int iNbLu, out int iNbOK, out int iNbKO)
        {
            try
            {
                // The counters start at zero and are passed by ref, so the validator adds to them.
                // Out parameters must be assigned before that call.
                iNbKO = 0;
                iNbLu = 0;
                iNbOK = 0;

                FormatFileValidator CCtrl = new FormatFileValidator(FileFormatDescriptionFix);

                CCtrl.ValidFic(FicName, ReferenceDir, FicErr, FicResult, ref iNbLu, ref iNbOK, ref iNbKO);
            }
            catch (Exception E)
            {
                // Any failure, from loading the format or from validating, surfaces as one
                // Exception prefixed "Fichier invalide".
                throw new Exception("Fichier invalide : " + E.Message); 
            }
        }

        /// <summary>
        /// SousRoutine pour Interpreter les erreurs
        /// </summary>
        /// 
        /// <param name="sPathApp">&nbsp;
        /// Nom du chemin de l'application</param>
        /// 
        /// <param name="sNomProduit">&nbsp;
        /// Nom du produit</param>
        /// 
        /// <param name="sFileErrSrc">&nbsp;
        /// Nom du fichier d'erreur source</param>
        /// 
        /// <param name="sNomLog">&nbsp;
        /// Nom du fichier de sortie</param>
        /// 
        /// <param name="sep">&nbsp;
        /// separateur</param>
        /// 
        /// <param name="posrefErr">&nbsp;
        /// position de la reference dans le fichier d'erreur.</param>
        /// 
        /// <param name="posrefFmt">&nbsp;
        /// position de la reference dans le fichier de description ACE.</param>
        /// 
        /// <param name="sNomRef">&nbsp;
        /// Nom de la table à interroger.</param>
        /// 
        /// <param name="sNomTable">&nbsp;
        /// Nom de la table. </param>
        /// 
        /// <param name="iNbLu">&nbsp;
        /// nb de lignes lues. </param>
        /// 
        /// <param name="iNbOK">&nbsp;
        /// nb de lignes ok. </param>
        /// 
        /// <param name="iNbKO">&nbsp;
        /// nb de lignes non vérifiées. </param>
        /// 
        /// <param name="bAffCart">&nbsp;
        /// Affiche une cartouche (true) ou non (false).</param>
        /// 
        /// <exception cref="FileNotFoundException">
        /// Exception de fichier non trouvé
        /// </exception>
        /// 
        /// <exception cref="Exception">
        /// Erreur générale
        /// </exception>
        public void InterpretValidFic(String sPathApp, String sNomProduit, String sFileErrSrc, String sNomLog,
            char sep, int posrefErr, int posrefFmt, String sNomRef, String sNomTable, int iNbLu, int iNbOK, int iNbKO, bool bAffCart)
        {
                        
            // The whole error file is read into memory. It is opened before the try and closed in
            // finally.
            StreamReader sRead = new StreamReader(sFileErrSrc, Encoding.Default);

            String sLigne = "";
            
            CMetier ometier = new CMetier(_oAccesBD);

            try
            {
                sLigne = sRead.ReadToEnd();
                String sRapport = "";

                sRapport += ("----------------------------------------------------------" + Environment.NewLine);
                sRapport += ("Vérification du format des enregistrements " + "\r\n");
                sRapport += ("----------------------------------------------------------" + Environment.NewLine);
                sRapport += Environment.NewLine;
                sRapport += "Nombre d'enregistrements lus : " + iNbLu + Environment.NewLine;
                sRapport += "Nombre d'enregistrements corrects : " + iNbOK + Environment.NewLine;
                sRapport += "Nombre d'enregistrements erronés : " + iNbKO + Environment.NewLine;
                sRapport += Environment.NewLine;

                
                // Whether the error list is included depends on the iNbKO passed in, not on the
                // file's content. With iNbKO at 0 the file text is left out.
                if (iNbKO > 0)
                {
                    sRapport += "Liste des enregistrements erronés non exploités " + "\r\n";
                    sRapport += ("----------------------------------------------------------" + Environment.NewLine);
                    sRapport += Environment.NewLine;
                    sRapport += sLigne + Environment.NewLine;
                }

                // The report is handed whole to CMetier, which writes the log.
                ometier.EcritFichierLog(sPathApp, sNomProduit, sNomLog, bAffCart, false, true, sRapport);
              
            }
            catch (Exception E)
            {
                throw new Exception("Rapport d'erreur impossible à constituer : " + E.Message);
            }
            finally
            {
                sRead.Close();
            }  
        }

        /// <summary>
        /// SousRoutine pour réaliser le controle fonctionnel et de format sur un enregistrement.
        /// </summary>
        /// <param name="Dir">répertoire de format (ACE ou RAC)</param>
        /// <param name="Enr">enregistrement à vérifier (ACE ou RAC)</param>                
        public void SaisieValide(String sPathApp,String Dir, String Enr)
        {
            CMetier ometier = new CMetier(_oAccesBD);
            DatabaseOperations otrtbd = new DatabaseOperations(_oAccesBD);

            String sPeriode = "Periode";
            String sAnnee = "Annee";

            // Period and year come from the parameters stored under these names.
            String sval1 = otrtbd.RechBDDParamByNom(sPathApp, sPeriode);
            String sval2 = otrtbd.RechBDDParamByNom(sPathApp, sAnnee);

            ometier.TrPeriodeToDate(sval1, sval2, null);

            // The reference files path is the "repref" setting appended to the application path.
            String sRepRef = sPathApp + ConfigurationManager.AppSettings["repref"];

            // Dir is taken as the format description to check the record against.
            FormatFileValidator ctrl = new FormatFileValidator(Dir);

            //On récupère l'enregistrement dans la variable de retour
            if (!(ctrl.ValidFmtEnr(Enr,sRepRef)))
            {
                // On failure the validator's own message becomes the exception text.
                throw new Exception(ctrl.MsgErr);
            }
        }
                        
        /// <summary>
        /// SousRoutine pour réaliser un fichier data set à partir d'un fichier xml
        /// </summary>
        /// <param name="xmlFilename">fichier xml</param>                
        /// <param name="sNomDataSet">nom du dataset</param>                
        /// <returns>dataset : jeu de données du fichier</returns>        
        public DataSet ReadXmlToDataset(String xmlFilename, String sNomDataSet)
        {
            try
            {                                                
                // The given name becomes the DataSet name. This overload reads UTF-8, the other
                // reads Encoding.Default. In both, a byte order mark at the start of the file
                // takes precedence, and the encoding in the XML declaration is not used since the
                // reader is a TextReader.
                DataSet oDs = new DataSet(sNomDataSet);

                StreamReader reader = new StreamReader(xmlFilename, Encoding.UTF8);
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document with a DOCTYPE throws instead of being parsed, and no external
                // resource is fetched.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                // Without an inline schema the structure is inferred: repeated elements become
                // tables and every column is a string.
                try
                {
                    oDs.ReadXml(xmlReader);
                }
                finally
                {
                    xmlReader.Close();
                    reader.Close();
                }

                return oDs;
            }
            catch(Exception e)
            {
                // Callers receive a plain Exception with only the message. The original type and
                // stack are lost.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// SousRoutine pour réaliser un fichier data set à partir d'un fichier xml
        /// </summary>
        /// <param name="xmlFilename">fichier xml</param>                
        /// <returns>dataset : jeu de données du fichier</returns>        
        public DataSet ReadXmlToDataset(String xmlFilename)
        {
            try
            {                                                
                // Same as the overload above, but unnamed and read with Encoding.Default, the
                // system ANSI code page.
                DataSet oDs = new DataSet();

                StreamReader reader = new StreamReader(xmlFilename, Encoding.Default);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                try
                {
                    oDs.ReadXml(xmlReader);
                }
                finally
                {
                    xmlReader.Close();
                    reader.Close();
                }

                return oDs;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// SousRoutine pour réaliser un fichier data set à partir d'un fichier xml
        /// </summary>
        /// <param name="xmlFilename">fichier xml</param>                
        /// <param name="sNomTable">nom de la table</param>                
        /// <returns>dataset : jeu de données du fichier</returns>        
        public DataTable ReadXmlToDatatable(String xmlFilename,String sNomTable)
        {                                                      
            DataSet oDs = ReadXmlToDataset(xmlFilename);

            if(oDs == null)
            {
                throw new NullReferenceException("Le fichier xml retourne une valeur nulle");
            }

            // The indexer returns null for an unknown name. Table names are those of the repeated
            // XML elements inferred as tables.
            DataTable dtTable = oDs.Tables[sNomTable];
            
            if(dtTable == null)
            {
                throw new NullReferenceException("La table de référence retourne une valeur nulle");
            }

            return dtTable;
        }

    }
}
