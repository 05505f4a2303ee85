/*
 * Imports delimited or fixed-width text files into a Jet database and then reshapes the resulting
 * tables, building SQL text and running it mostly through the AccesBD given to the constructor. An
 * import runs ImportFicBDD, then ImportFileToBase, which for each file writes a schema.ini-style
 * description from a semicolon-separated or XML format file. It then copies the file into a work
 * folder, imports it into a table and adds a NOBS primary key. Later steps blank or zero NULL
 * columns, stamp period dates, merge duplicate rows into a destination table, aggregate activity
 * counts into TMPT and carry rows over from the previous quarter. Settings such as the period,
 * year and FINESS codes come from a single-row Config table. Temporary tables are dropped before
 * each SELECT … INTO recreates them, because that statement creates a new table.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using FICHSUP_PSY.Classe;
using System.Text.RegularExpressions;
using FICHSUP_PSY.Format;
using QUATEVIA.API.PP.UTILS.BD;
using FICHSUP_PSY.metier;
using Quatevia.Commun.ParametrageRepertoire;

namespace FICHSUP_PSY.BDD
{
    //***** Définition de la classe DatabaseOperations	*************************
    public class DatabaseOperations
    {
		#region Déclaration des variables	
        private string psAPPLIpath;         // chemin d'accés de l'application
        private string psPathWorkDir;       // chemin d'accés répertoire de travail utilisateur
        private CMetier moMetier;           // objet de type CMetier
        private Util moUtil;			    // objet de type Util
        /// <summary>
        /// Every query in this class goes through this instance, except in CopieDataToBDD, which
        /// creates its own AccesBD.
        /// </summary>
        private AccesBD moAcBD;             // objet d'accés aux fonctionnalités de type ADO.NET
        
        #endregion

        #region " Constructeur "
        //-------------------------------------------------
        // Constructeur DatabaseOperations
        //
        // Objet           : définition des variables de classe
        //
        // Paramètres      : oAcBD : objet d'accés à la base de données
        //
        // Retour          : /
        //------------------------------------------------- 
        public DatabaseOperations(AccesBD oAcBD)
        {
            moAcBD = oAcBD;
            // CMetier is given the same AccesBD, so both objects share one database access object;
            // moMetier supplies period dates, folder handling and log writing used below.
            moMetier = new CMetier(moAcBD);

            // The application folder is the directory of the running executable.
            System.IO.FileInfo fi = new System.IO.FileInfo(Application.ExecutablePath);
            psAPPLIpath = fi.DirectoryName;

            // When the shared RepertoireTravail setting is null, the work directory falls back to
            // a fixed subfolder of the user's roaming application data folder.
            if (Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail != null)
                psPathWorkDir = Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail.ToString();
            else
               psPathWorkDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\QUATEVIA\Fichsup_PSY";
        }
		#endregion

           
		#region " Gestion de la base de données"

		//*******************************************************************
        public void MAJChampsNull(string sPathApp, string sNomTable, string sNomRefFmt, string sNomTableFmt, int postaille,string sKey)
        {
            string sPathBD = sPathApp + ConfigurationManager.AppSettings["bd"];
            string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathBD;

            string sRequete = "";
            FormatReader moFmt = new FormatReader();

            // ---------------------------------------------
            // Controle des paramètres
            if (sPathApp == "" || sPathApp == null)
                throw new ConfigurationException("Erreur de configuration : Chemin de l'application introuvable");
            // sNomTable names the data table and sNomTableFmt names the table to read inside the
            // format file; both are needed because each column of the first is matched to a row of
            // the second.
            if (sNomTable == null || sNomTable == "")
                throw new NullReferenceException("Nom de table" + " invalide");
            if (sNomTableFmt == null || sNomTableFmt == "")
                throw new NullReferenceException("Nom de table" + " invalide");
            // The format file must exist before FormatReader parses it; a missing file raises
            // FileNotFoundException carrying its path.
            if (!File.Exists(sNomRefFmt))
                throw new FileNotFoundException("Fichier introuvable", sNomRefFmt);
            // postaille is the column of the format table that holds the field width; negative
            // values are rejected here, while a value past the last column fails later when a row
            // is indexed.
            if (postaille < 0)
                throw new ArgumentException("Champ invalide");

            // dFmt must hold one row per table column, in the same order, since row dc.Ordinal is
            // read for each column below.
            DataTable dFmt = moFmt.ReadXmlToDatatable(sNomRefFmt, sNomTableFmt);
            if (dFmt == null)
                throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRefFmt);

            sRequete = "SELECT * FROM " + sNomTable;
            // The full table is read only to learn its column names and types; the updates below
            // run in the database, not on these rows.
            DataTable dTable = moAcBD.doREQ_SEL_DT(sRequete, sNomTable);
            if (dTable == null)
                throw new NullReferenceException("Impossible d'accéder à la table " + sNomTable);

            // Each UPDATE touches only rows where that column is NULL, so existing values are kept
            // and running the method twice changes nothing more.
            foreach (DataColumn dc in dTable.Columns)
            {
                //Ajout des '' quand c'est un champ de type chaine.
                if (dc.DataType.FullName == "System.String")
                {
                    // STRING$(n,' ') yields n spaces, with n read from the format row at the
                    // column's ordinal; for a text column at ordinal 3 whose format row holds 5 in
                    // column postaille, every NULL becomes five spaces.
                    sRequete = "UPDATE " + sNomTable + " SET " + dc.ColumnName + " = STRING$(" + dFmt.Rows[dc.Ordinal][postaille].ToString() + ",' ') WHERE " + dc.ColumnName + " IS NULL";
                    if (!moAcBD.doREQ_ACT(sRequete))
                        throw new Exception("Impossible de modifier la table " + sNomTable);
                }
                // Only String and Int32 columns are handled; columns of any other type keep their
                // NULLs.
                if (dc.DataType.FullName == "System.Int32")
                {
                    // The key column is never zeroed; when sKey is null no column name equals it,
                    // so every Int32 column is zeroed.
                    if (!(dc.ColumnName == sKey) || sKey == null)
                    {
                        sRequete = "UPDATE " + sNomTable + " SET " + dc.ColumnName + " = 0 WHERE " + dc.ColumnName + " IS NULL";
                        if (!moAcBD.doREQ_ACT(sRequete))
                            throw new Exception("Impossible de modifier la table " + sNomTable);
                    }
                }
            }

        }

        //*******************************************************************
        public void MAJPeriode(string sPathApp, string sNomTable, string sTrimestre, string sAnnee)
        {
            string sPathBD = sPathApp + ConfigurationManager.AppSettings["bd"];
            string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathBD;

            string sRequete="";
            FormatReader moFmt = new FormatReader();

            // Element 0 of the returned array is written to DATEDEBUT and element 1 to DATEFIN.
            string[] sTabDate = moMetier.TrPeriodeToDate(sTrimestre, sAnnee, null);

            // With no WHERE clause, every row of the table receives the same period dates.
            sRequete = "UPDATE " + sNomTable + " SET DATEDEBUT = '" + sTabDate[0] + "', DATEFIN = '" + sTabDate[1] + "'";

            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de mettre la table à jour.");

        }

        //*******************************************************************
        public void CopieDataToBDD(string sVar, string sData)
        {
            // This method uses a newly created AccesBD rather than moAcBD.
            AccesBD poAccesBD = new AccesBD();
            string sRequete = "";

            // With no WHERE clause, every Config row gets the value; RechBDDParamByNom expects
            // exactly one row there. sVar is a column name placed into the statement as it is,
            // while sData is quoted with its apostrophes doubled.
            sRequete = "UPDATE Config SET " + sVar + " = '" + EchapperQuote(sData) + "'";

            if (!poAccesBD.doREQ_ACT(sRequete))
                throw new Exception("La copie des paramètres dans la base de données a échoué.");

        }

        //****************************************************************
        public string RechBDDParamByNom(string sPathApp, string sNom)
        {
            string sReturn="";

            string sRequete;
            // sNom is a column of Config, so each setting is one column of that table and is read
            // by its column name.
            sRequete = "SELECT " + sNom + " FROM Config";

            DataTable dReq = moAcBD.doREQ_SEL_DT(sRequete, "Config");
            if (dReq == null)
                throw new Exception("Impossible de récupérer le paramètre '" + sNom + "' demandé");
            
            // Exactly one Config row is required; zero or several rows raise an exception. A NULL
            // value comes back as an empty string, because DBNull.ToString returns String.Empty.
            if (dReq.Rows.Count == 1)
                sReturn = dReq.Rows[0][0].ToString();          
            else
                throw new Exception("Il existe pas ou plusieurs occurences de '" + sNom + "'");

            return sReturn;
        }

        /// <summary>
        /// Same lookup as the overload above, without the application path argument.
        /// </summary>
        public string RechBDDParamByNom(string sNom)
        {
           string sReturn="";
           string sRequete; 
           sRequete = "SELECT " + sNom + " FROM Config";          

            DataTable dReq = moAcBD.doREQ_SEL_DT(sRequete, "Config");
            if (dReq == null)
                throw new Exception("Impossible de récupérer le paramètre '" + sNom + "' demandé");
            
            if (dReq.Rows.Count == 1)
                sReturn = dReq.Rows[0][0].ToString();       
            else
                throw new Exception("Il existe pas ou plusieurs occurences de '" + sNom + "'"); 
            
            return sReturn;
        }
	  
        //*******************************************************************
        public void ImportFileToBase(string sPathApplication, string connectString, string[] tListTables, string[] tListFic, string[] tListFicFmt,string[] tNomTableFicFmt, string sRepWks, string sep)
        {
            string tableName, sFicIni, sFicName, sFmt, sTableFmt;
            FICHSUP.Fichiers.CFichierXml moFichierXml = new FICHSUP.Fichiers.CFichierXml();

            //-----------------------------------------------
            //Controle des pramètres
            if (sRepWks == "" || sRepWks == null)
                throw new ArgumentException("Répertoire inexistant ou invalide", sRepWks);
            if (!Directory.Exists(sRepWks))
                throw new ArgumentException("Répertoire introuvable", sRepWks);
            // Every list is checked before any file is touched, so a bad entry in any list stops
            // the run before a table is created.
            if (tListTables == null)
                throw new NullReferenceException("Création de tables impossible");
            if (tListFic == null)
                throw new NullReferenceException("Aucune référence de fichiers n'existe." +
                                                 "Importation impossible.");
            if (tListFicFmt == null)
                throw new NullReferenceException("Aucune référence de fichiers n'existe." +
                                                 "Importation impossible.");
            if (tNomTableFicFmt == null)
                throw new NullReferenceException("Création de tables impossible");
            foreach (string sNomTable in tListTables)
                if (sNomTable == "" || sNomTable == null)
                    throw new ArgumentException("Un des fichiers de la liste est invalide", sNomTable + ".fmt");
            foreach (string sNomTable in tListFic)
            {
                if (sNomTable == "" || sNomTable == null)
                    throw new ArgumentException("Un des fichiers de la liste est invalide", sNomTable);
                if (!File.Exists(sNomTable))
                    throw new ArgumentException("Fichier introuvable", sNomTable);
            }
            foreach (string sNomTable in tListFicFmt)
            {
                if (sNomTable == "" || sNomTable == null)
                    throw new ArgumentException("Un des fichiers de la liste est invalide", sNomTable);
                if (!File.Exists(sNomTable))
                    throw new ArgumentException("Fichier introuvable", sNomTable);
            }
            try
            {
                // The four arrays are parallel by index and tListTables sets the count; a shorter
                // companion array raises IndexOutOfRangeException, which the catch blocks below do
                // not handle.
                for (int i = 0; i < tListTables.Length; i++)
                {
                    tableName = tListTables[i];
                    sFicName = tListFic[i];
                    sFmt = tListFicFmt[i];
                    sTableFmt = tNomTableFicFmt[i];

                    // An XML format file is read through FormatReader; any other format file is
                    // read as semicolon-separated lines. Either way the schema file is rewritten
                    // for this data file just before it is imported.
                    if (moFichierXml.PathFicIsXml(sFmt))
                        XmlToSchemaIni(sPathApplication, sFicName, sep, sFmt, sTableFmt);
                    else
                        SchemaIni(sPathApplication, sFicName, sep, sFmt);

                    //Copie du fichier texte dans le repertoire de travail
                    sFicIni = sFicName.Substring(sFicName.LastIndexOf(@"\") + 1, sFicName.Length - sFicName.LastIndexOf(@"\") - 1);
                    // sFicIni is the text after the last backslash, so C:\in\act.txt gives
                    // act.txt, and a name with no backslash is kept whole. The copy goes to the
                    // bdwks folder under the application path.
                    string wksFile = sPathApplication + ConfigurationManager.AppSettings["bdwks"] + @"\" + sFicIni;
                    // If a file of that name is already in the work folder, it is kept and
                    // imported instead of a fresh copy.
                    if (!File.Exists(wksFile))
                        File.Copy(sFicName, wksFile);
                    //Importation du fichier texte en base
                    if (!moAcBD.ImporterFichier(wksFile, tableName, 1))
                        throw new Exception("Erreur lors de l'importation du fichier " + sFicName);
                    // The result of adding the key is not checked, so the loop continues when the
                    // ALTER fails.
                    moAcBD.doREQ_ACT("ALTER TABLE " + tableName + " ADD PRIMARY KEY(NOBS)");
                }
            }
            catch (ArgumentException)
            {
                // Argument and null-reference exceptions raised inside the loop, including
                // SchemaIni's argument checks, are replaced by a plain Exception with a fixed
                // message, and the original exception is not kept.
                throw new Exception("Chaine de connection invalide");
            }
            catch (NullReferenceException)
            {
                throw new Exception("Aucune référence n'existe pour cet liste");
            }
        }

        //************************************************************************
        public void SchemaIni(string sPathApplication, string sNomFic, string sep, string sFicFmt)
        {
            string sLigne;
            // The schema file path is the application path followed by the Schema setting; the
            // file is overwritten on each call, so it only ever describes the last file prepared.
            string sPathSchema = sPathApplication + ConfigurationManager.AppSettings["Schema"];

            // The file name is taken before the null check below, so a null sNomFic already fails
            // here with NullReferenceException.
            string sNomFichier = sNomFic.Substring(sNomFic.LastIndexOf(@"\") + 1, sNomFic.Length - sNomFic.LastIndexOf(@"\") - 1);


            //------------------------------------------
            //Controle des paramètres
            if (sNomFic == "" || sNomFic == null)
                throw new ArgumentException("Fichier inexistant ou invalide", sNomFic);
            if (!File.Exists(sNomFic))
                throw new ArgumentException("Fichier introuvable", sNomFic);

            FileStream oFs = new FileStream(sNomFic, FileMode.Open, FileAccess.Read);
            StreamReader oStrRd = new StreamReader(oFs, Encoding.Default);

            FileStream oFsRef = new FileStream(sFicFmt, FileMode.Open, FileAccess.Read);
            StreamReader oStrRdRef = new StreamReader(oFsRef, Encoding.Default);

            // The header lines follow the schema.ini layout used by the Jet text driver: a section
            // named after the data file, no header row, and a delimited format when sep is given
            // or a fixed-width format when sep is null.
            StreamWriter oStrWt = new StreamWriter(sPathSchema, false, Encoding.Default);
            try
            {
                oStrWt.WriteLine("[" + sNomFichier + "]");
                oStrWt.WriteLine("ColNameHeader=False");
                if (sep != null)
                    oStrWt.WriteLine("Format=Delimited(" + sep + ")");
                else
                    oStrWt.WriteLine("Format=FixedLength");
                oStrWt.WriteLine("MaxScanRows=10");
                oStrWt.WriteLine("CharacterSet=ANSI");
                string sChamp;
                int iPos = 0;
                do
                {
                    // Each format line becomes one colN entry, numbered from 1 in file order,
                    // until ReadLine returns null at end of file.
                    sLigne = oStrRdRef.ReadLine();
                    if (sLigne != null)
                    {
                        //recuperation du format du fichier de réference texte
                        string[] sLigneSplit = sLigne.Split(';');
                        // Fields are name;…;width[;type]: the second field is never read, and the
                        // type falls back to Char unless the line has exactly four parts.
                        if (sLigneSplit.Length == 4)
                        {
                            sChamp = sLigneSplit[3];
                        }
                        else
                        {
                            sChamp = "Char";
                        }
                        iPos++;
                        // The line "AGE;x;3" gives "col1=AGE Char Width 3", and "NOBS;x;5;Integer"
                        // gives "col1=NOBS Integer Width 5". A line with fewer than three parts
                        // throws inside the try block.
                        oStrWt.WriteLine("col" + iPos + "=" + sLigneSplit[0] + " " + sChamp
                                                               + " Width " + sLigneSplit[2]);
                    }
                } while (sLigne != null);
                if (!File.Exists(sPathSchema))
                    throw new Exception("Erreur dans la création du fichier schema");
            }
            catch
            {
                // Any failure while writing, including a short format line, surfaces as this
                // generic message.
                throw new Exception("Erreur de copie de fichier");
            }
            finally
            {
                oStrRd.Close();
                oStrRdRef.Close();
                oStrWt.Close();
            }
        }

        //*******************************************************************
        public void XmlToSchemaIni(string sPathApplication, string sNomFic, string sep, string sFicFmtXml,string sNomTable)
        {
            string sPathSchema = sPathApplication + ConfigurationManager.AppSettings["Schema"];
            string sNomFichier = sNomFic.Substring(sNomFic.LastIndexOf(@"\") + 1, sNomFic.Length - sNomFic.LastIndexOf(@"\") - 1);
            FormatReader moFmt = new FormatReader();

            //------------------------------------------
            //Controle des paramètres
            if (sNomFic == "" || sNomFic == null)
                throw new ArgumentException("Fichier inexistant ou invalide", sNomFic);
            if (!File.Exists(sNomFic))
                throw new ArgumentException("Fichier introuvable", sNomFic);

            FileStream oFs = new FileStream(sNomFic, FileMode.Open, FileAccess.Read);
            StreamReader oStrRd = new StreamReader(oFs, Encoding.Default);
          
            // Each row of the format table must provide libdd, type and taille columns; a null
            // table makes the loop throw, which the catch below turns into the generic error.
            DataTable dFic = moFmt.ReadXmlToDatatable(sFicFmtXml, sNomTable);
            StreamWriter oStrWt = new StreamWriter(sPathSchema, false, Encoding.Default);
            try
            {
                oStrWt.WriteLine("[" + sNomFichier + "]");
                oStrWt.WriteLine("ColNameHeader=False");
                if (sep != null)
                    oStrWt.WriteLine("Format=Delimited(" + sep + ")");
                else
                    oStrWt.WriteLine("Format=FixedLength");
                oStrWt.WriteLine("MaxScanRows=10");
                oStrWt.WriteLine("CharacterSet=ANSI");
                int iPos =0;
                foreach (DataRow row in dFic.Rows )
                {
                    iPos++;
                    // A row with libdd NOBS, type Integer and taille 5 in first position gives
                    // "col1=NOBS Integer Width 5".
                    oStrWt.WriteLine("col" + iPos + "=" + row["libdd"].ToString() + " " + row["type"].ToString() + " Width " + row["taille"].ToString());
                }
                if (!File.Exists(sPathSchema))
                    throw new Exception("Erreur dans la création du fichier schema");
            }
            catch
            {
                throw new Exception("Erreur de copie de fichier");
            }
            finally
            {
                oStrRd.Close();
                oStrWt.Close();
            }
        }

        //*******************************************************************
        public void ImportFicBDD(string sPathApplication, string[] tChamps, string[] tFic, string[] tFicFmt, string[] tNomTables, string sep)
        {
            string sPathBD = sPathApplication + ConfigurationManager.AppSettings["bd"];
            string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathBD;
            // tmpDir is the same bdwks folder that ImportFileToBase copies files into.
            string tmpDir = sPathApplication + ConfigurationManager.AppSettings["bdwks"];

            //-----------------------------------------------
            //Controle des pramètres
            foreach (string sFic in tFic)
                if (!File.Exists(sFic))
                    throw new ArgumentException("Fichier introuvable", sFic);
            // A null tFic or tFicFmt array fails in its foreach with NullReferenceException before
            // the tNomTables check is reached.
            foreach (string sFicFmt in tFicFmt)
                if (!File.Exists(sFicFmt))
                    throw new ArgumentException("Fichier introuvable", sFicFmt);
            if (tNomTables == null)
                throw new NullReferenceException("Création de tables impossible");

            // The work folder is reset first because ImportFileToBase rejects a folder that does
            // not exist; it is removed again once every file has been imported.
            moMetier.ReinitDir(tmpDir);
            ImportFileToBase(sPathApplication, connectString, tChamps, tFic, tFicFmt, tNomTables, tmpDir, sep);
            // tChamps is passed in the table-name position, so it must list the target table
            // names.
            if (!moMetier.DeleteFolder(tmpDir))
                throw new Exception("Impossible de supprimer le dossier");
        }

        //*******************************************************************
        public void GroupTable(string sPathApp, string sNomTableSrc, string sNomTableDest, string sNomTableRef, string sNomRef, string sNomLog, int iPosNomRef, int iPosTaillRef)
        {
            FormatReader moFmt = new FormatReader();

            DataTable nDoublon;
            
            // The FINESS codes, quarter and year are read from the Config table; the quarter and
            // year give the period whose destination rows may be replaced below.
            string sNomChampFinessGeoIni = "FINESSG";
            string sNomChampFinessJurIni = "FINESSJ";
            string sNomChampTrimestreIni = "Periode";
            string sNomChampAnneeIni = "Annee";
            
            //recuperation des parametres de config (finess,trimestre,annee)
            string sFinessGeo = RechBDDParamByNom(sPathApp, sNomChampFinessGeoIni);
            string sFinessJur = RechBDDParamByNom(sPathApp, sNomChampFinessJurIni);
            string sTrimestre = RechBDDParamByNom(sPathApp, sNomChampTrimestreIni);
            string sAnnee = RechBDDParamByNom(sPathApp, sNomChampAnneeIni);


            string[] sTabDate = moMetier.TrPeriodeToDate(sTrimestre, sAnnee, null);
            string sPathBD = sPathApp + ConfigurationManager.AppSettings["bd"];
            string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathBD;

            
            string sRequete;
            // Fields 1 to 9 of the format are grouping keys, and from field 10 onward fields are
            // summed.
            int iIndiceChampBegin = 1+9;

            sRequete = "SELECT * FROM " + sNomTableSrc;
            DataTable dAncTable = moAcBD.doREQ_SEL_DT(sRequete, sNomTableSrc);			
            
            if (dAncTable == null)
                throw new NullReferenceException("impossible de regrouper les enregistrements");
            
           
            DataTable dFicRef = moFmt.ReadXmlToDatatable(sNomRef, sNomTableRef);
            if (dFicRef == null)
                throw new NullReferenceException("impossible de récupérer le format du fichier " + sNomTableRef);
            // The format must have at least as many rows as the source table has columns, since
            // both the SELECT builder and the capping loop index the name and width arrays with
            // those counts.
            int iTailleFicRef = dFicRef.Rows.Count;

            string[] tFichierRefChamps = moMetier.RecupListNomChamps(dFicRef, iPosNomRef);
            int[] tFichierRefTaille = moMetier.RecupListTailleChamps(dFicRef, iPosTaillRef);


            // Any leftover Tmp table is dropped because SELECT … INTO creates Tmp; the result is
            // ignored when no Tmp exists.
            moAcBD.doREQ_ACT("DROP TABLE Tmp");
            
            sRequete = GroupByTableRequest(tFichierRefChamps, iTailleFicRef, sNomTableSrc, iIndiceChampBegin);
       
            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de regrouper les enregistrements");

            // Nb is the group size, so Nb > 1 marks sets of identical key fields that were merged
            // into one row.
            sRequete = "SELECT * FROM Tmp WHERE Nb > 1";
            nDoublon = moAcBD.doREQ_SEL_DT(sRequete, "Tmp");
            if (nDoublon.Rows.Count > 0)
            {
                WriteLogDoublon(sNomLog, sNomTableDest, nDoublon);
                // The log file is opened for the user, and the import waits until that process
                // exits.
                Util.OuvrirDocument(sNomLog).WaitForExit();
            }

            // Destination rows sharing the period and both FINESS codes with any Tmp row mean that
            // this period was already imported for this establishment; these four fields must be
            // among the grouping fields 1 to 9.
            sRequete  =  "SELECT DISTINCT " + sNomTableDest + ".NOBS FROM Tmp," + sNomTableDest
                       + " WHERE Tmp.DATEDEBUT =" + sNomTableDest + ".DATEDEBUT AND Tmp.DATEFIN =" + sNomTableDest + ".DATEFIN"
                       + " AND Tmp.FINESSJUR = " + sNomTableDest+ ".FINESSJUR AND Tmp.FINESSGEO = " + sNomTableDest + ".FINESSGEO";
            DataTable dEffacement = moAcBD.doREQ_SEL_DT(sRequete, sNomTableDest);

            int iDel = dEffacement.Rows.Count;
            if (dEffacement.Rows.Count > 0)
            {
                // Answering No returns before anything is inserted, leaving the destination
                // unchanged and Tmp in place until the next call drops it.
                if (MessageBox.Show("ATTENTION : des enregistrements existent déjà sur la période et l'établissement considérés. " +
                    "si vous importez de nouveaux enregistrements, les anciens seront supprimés. " +
                    "Souhaitez-vous quand même les importer et ainsi écraser ceux déjà présents?", "Avertissement",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // The delete targets the period and FINESS codes from Config rather than the
                    // values found in Tmp.
                    sRequete = "DELETE FROM " + sNomTableDest + " WHERE  DATEDEBUT ='" + EchapperQuote(sTabDate[0]) + "' AND DATEFIN ='" + EchapperQuote(sTabDate[1]) + "' AND FINESSJUR = '" + EchapperQuote(sFinessJur) + "' AND FINESSGEO = '" + EchapperQuote(sFinessGeo) + "'";
                    moAcBD.doREQ_ACT(sRequete);
                }
                else
                    return;
            }
            // Sums are capped only after grouping, one UPDATE per summed column, so the inserted
            // values fit their fixed widths.
            for (int iCrt = iIndiceChampBegin; iCrt < dAncTable.Columns.Count; iCrt++)
            {
                sRequete = CapSumRequest(tFichierRefChamps[iCrt], tFichierRefTaille[iCrt]);
                if (!moAcBD.doREQ_ACT(sRequete))
                    throw new Exception("Impossible de regrouper les enregistrements");
            }

            // Tmp rows are appended to the destination with the summed columns renamed back to
            // their field names.
            sRequete = InsertGroupedRequest(sNomTableDest, dAncTable.Columns.Count, tFichierRefChamps, iIndiceChampBegin);
            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de regrouper les enregistrements");

            // iCountBefore is the number of source rows and iCountAfter the number of groups, so
            // the gap between them is the number of merged duplicates; iDel is the count of
            // matching destination rows found before the delete.
            sRequete = "SELECT * FROM " + sNomTableSrc ;
            int iCountBefore = moAcBD.doREQ_SEL_DT(sRequete, sNomTableSrc).Rows.Count;


            sRequete = "SELECT * FROM Tmp";
            int iCountAfter = moAcBD.doREQ_SEL_DT(sRequete, "Tmp").Rows.Count;

            MessageBox.Show(iDel + " enregistrement(s) supprimé(s).\n" 
                            + iCountBefore + " enregistrement(s) correct(s) récupérés(s) => " 
                            + iCountAfter + " enregistrement(s) importé(s) après regroupement par actes");
       }

		private string GroupByTableRequest(string[] tChamps, int iTaille, string sNomTable, int iIndiceChampBegin)	
		{		
			string sRequete =  "SELECT " ;

			// Index 0 of the field list is skipped, and only the first iTaille-1 fields are
			// emitted. For example, with iTaille = 14 and iIndiceChampBegin = 10, fields 1 to 9 are
			// selected as they are and fields 10 to 13 are selected as SUM(x) AS sx.
			for (int i=1;i<iTaille;i++){
				if(i>1)
					sRequete+=",";
				if(i<iIndiceChampBegin)
					sRequete+=tChamps[i];
				else
					sRequete+="SUM(" + tChamps[i] + ") AS s"+tChamps[i];					
			}						
			// Nb counts the source rows in each group and is read by GroupTable's duplicate check
			// and by WriteLogDoublon.
			sRequete+=",Count(*) AS Nb";

			// With fields f1 to f13 and a begin index of 10, the result is "SELECT
			// f1,…,f9,SUM(f10) AS sf10,…,Count(*) AS Nb INTO Tmp FROM src GROUP BY f1,…,f9".
			sRequete = sRequete + " INTO Tmp FROM " + sNomTable + " GROUP BY " ;

			// The GROUP BY list must hold exactly the non-aggregated fields 1 to
			// iIndiceChampBegin-1 of the SELECT, or Jet rejects the query.
			for (int i=1;i<iIndiceChampBegin;i++)
			{
				if(i>1)
					sRequete+=",";
				sRequete+=tChamps[i];
			}
			return sRequete; 
		}

		/// <summary>
		/// A width of 0 or 1 gives a cap of 9, because PadRight never shortens the one-character
		/// string; a negative width makes PadRight throw.
		/// </summary>
		private string CapSumRequest(string sNomChamp, int iTaille)
		{
			string sRequete;
			char c='9';

			sRequete = "UPDATE tmp ";
			// The summed value is capped at the largest number that fits the field width, which is
			// iTaille nines. For a width of 4 the cap is 9999, so a sum of 12000 is written as
			// 9999 and the total still fits the fixed-width format.
			sRequete+="SET s"+sNomChamp+" = "+c.ToString().PadRight(iTaille,c);
			sRequete+=" WHERE ";
			sRequete+="s"+sNomChamp+" > "+c.ToString().PadRight(iTaille,c);

			return sRequete;
		}

		private string InsertGroupedRequest(string sNomTable, int iNbCol,string[] tChamps, int iIndiceChampBegin)
		{
			// The sx AS x aliases give Tmp's summed columns their original field names again, and
			// Tmp's Nb column is left out.
			string sRequete = "INSERT INTO " + sNomTable + " SELECT " ;
	
			// iNbCol here is the source table's column count, not the format row count used by
			// GroupByTableRequest. The two must agree, or the INSERT refers to sx columns that Tmp
			// does not have.
			for(int i=1;i<iNbCol;i++)
			{
				if(i>1)
					sRequete+=",";
				if(i<iIndiceChampBegin)
					sRequete+=tChamps[i];
				else
					sRequete+="s"+tChamps[i] + " AS " + tChamps[i];
			}
			sRequete+=" FROM Tmp";
			return sRequete; 
		}

		private void WriteLogDoublon(string sNomLog, string sNomTableDest, DataTable dDoublon)
		{
			// The header is written even when no table name matches below, so the log always
			// records that a grouping took place.
			moMetier.EcritFichierLog(sNomLog,false,true,"----------------------------------------------------------");
			moMetier.EcritFichierLog(sNomLog,false,true,"Regroupement des actes");
			moMetier.EcritFichierLog(sNomLog,true ,true,"");
			moMetier.EcritFichierLog(sNomLog,false,true,"----------------------------------------------------------");
			moMetier.EcritFichierLog(sNomLog,false,true,"ATTENTION : Plusieurs actes identiques ont été trouvées dans le fichier "+sNomTableDest+" importé. ");
			moMetier.EcritFichierLog(sNomLog,false,true,"");
			moMetier.EcritFichierLog(sNomLog,false,true,"- les valeurs des champs autres que les lettre-clés ont été sommées");
			moMetier.EcritFichierLog(sNomLog,false,true,"");
			moMetier.EcritFichierLog(sNomLog,false,true,"Voici la liste des actes concernés :");
	
			if (sNomTableDest == "aaa")		
				for(int i=0 ; i < dDoublon.Rows.Count ; i++)
					moMetier.EcritFichierLog(sNomLog, false, true, "- [Nature de l'acte : " + dDoublon.Rows[i]["NATURACT"] + "]" 
						+ "[Lieu de l'acte : " + dDoublon.Rows[i]["LIEUACT"]
						+ "][N° de secteur : " + dDoublon.Rows[i]["NOSECTEUR"]
						+ "][Catégorie professionnelle de l'intervenant : " + dDoublon.Rows[i]["CATPROFINT"]						
						+ "], nb d'occurences trouvées : "+ dDoublon.Rows[i]["Nb"]);			
		}

        //**************************************************************************
        public void AgregRPA(string sPathApp, string sNomTableSrc)
        {
            string sPathBD = sPathApp + ConfigurationManager.AppSettings["bd"];
            string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathBD;

            string sRequete;

            // The quarter and year from Config give the dates stamped on every TMPT row.
            string sNomChampTrimestreIni = "Periode";
            string sNomChampAnneeIni = "Annee";

            //recuperation des parametres de config (trimestre,annee)
            string sTrimestre = RechBDDParamByNom(sPathApp, sNomChampTrimestreIni);
            string sAnnee = RechBDDParamByNom(sPathApp, sNomChampAnneeIni);
            string[] sDate = moMetier.TrPeriodeToDate(sTrimestre, sAnnee, null);

            // All four work tables are dropped first, failures ignored, so the SELECT … INTO
            // statements below can create them; TMPT is dropped too, so it always holds only this
            // run's result.
            sRequete = "DROP TABLE TMP0";
            moAcBD.doREQ_ACT(sRequete);
            sRequete = "DROP TABLE TMP1";
            moAcBD.doREQ_ACT(sRequete);
            sRequete = "DROP TABLE TMP2";
            moAcBD.doREQ_ACT(sRequete);
            sRequete = "DROP TABLE TMPT";
            moAcBD.doREQ_ACT(sRequete);

            // TMP0 has one row per establishment, sector, place, nature, staff category,
            // INACTIVLIB and IPP, with NbEnr counting the source rows for that combination.
            sRequete = "SELECT " + sNomTableSrc + ".FINESSJUR, " + sNomTableSrc + ".FINESSGEO, " + sNomTableSrc + ".NOSECTEUR, "
                            + sNomTableSrc + ".LIEUACT, " + sNomTableSrc + ".NATURACT, " + sNomTableSrc + ".CATPROFINT, " + sNomTableSrc + ".INACTIVLIB,"+ sNomTableSrc + ".IPP, "
                       + "Count(*) AS NbEnr INTO TMP0 FROM "
                       + sNomTableSrc + " GROUP BY " + sNomTableSrc + ".FINESSJUR, " + sNomTableSrc + ".FINESSGEO, " + sNomTableSrc + ".NOSECTEUR, "
                           + sNomTableSrc + ".LIEUACT, " + sNomTableSrc + ".NATURACT, " + sNomTableSrc + ".CATPROFINT, " + sNomTableSrc + ".INACTIVLIB,"+ sNomTableSrc + ".IPP";
            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de transformer le fichier rpa");

            // TMP1 covers INACTIVLIB 'L' only: NBActL sums the rows and NbPatL counts the distinct
            // IPP values per six-field key. For example, IPP a with 2 rows and IPP b with 1 row
            // give NBActL 3 and NbPatL 2.
            sRequete = "SELECT TMP0.FINESSJUR, TMP0.FINESSGEO, TMP0.NOSECTEUR, TMP0.LIEUACT, TMP0.NATURACT, TMP0.CATPROFINT, "
                            + "Sum(TMP0.NbEnr) AS NBActL, Count(*) AS NbPatL INTO TMP1 FROM TMP0 WHERE TMP0.INACTIVLIB='L' "
                            + "GROUP BY TMP0.FINESSJUR, TMP0.FINESSGEO, TMP0.NOSECTEUR, TMP0.LIEUACT, TMP0.NATURACT, TMP0.CATPROFINT";
            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de transformer le fichier rpa");

            // TMP2 covers the other INACTIVLIB values. Rows whose INACTIVLIB is NULL match neither
            // 'L' nor <>'L', so they are counted in neither table.
            sRequete = "SELECT TMP0.FINESSJUR, TMP0.FINESSGEO, TMP0.NOSECTEUR, TMP0.LIEUACT, TMP0.NATURACT, TMP0.CATPROFINT, "
                            + "Sum(TMP0.NbEnr) AS NBActNOL, Count(*) AS NbPAtNOL INTO TMP2 FROM TMP0 WHERE TMP0.INACTIVLIB<>'L' "
                            + "GROUP BY TMP0.FINESSJUR, TMP0.FINESSGEO, TMP0.NOSECTEUR, TMP0.LIEUACT, TMP0.NATURACT, TMP0.CATPROFINT";
            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de transformer le fichier rpa");

            // TMP0 holds several rows per six-field key, so DISTINCT keeps one row per key. The
            // left joins give NULL counts where a key has only 'L' rows or only other rows. NOBS
            // is NULL, NOFORMAT is 'A01', and the dates are the Config period.
            sRequete = "SELECT DISTINCT NULL AS NOBS,TMP0.FINESSJUR, TMP0.FINESSGEO, 'A01' AS NOFORMAT, '" + sDate[0] + "' AS DATEDEBUT, '" + sDate[1] + "' AS DATEFIN, "
                        + "TMP0.NOSECTEUR, TMP0.LIEUACT, TMP0.NATURACT, TMP0.CATPROFINT, TMP2.NBActNOL, TMP1.NBActL, TMP2.NbPAtNOL, "
                        + "TMP1.NbPatL INTO TMPT FROM (TMP0 LEFT JOIN TMP1 ON (TMP0.CATPROFINT = TMP1.CATPROFINT) "
                        + "AND (TMP0.NATURACT = TMP1.NATURACT) AND (TMP0.LIEUACT = TMP1.LIEUACT) AND (TMP0.NOSECTEUR = TMP1.NOSECTEUR) "
                        + "AND (TMP0.FINESSGEO = TMP1.FINESSGEO) AND (TMP0.FINESSJUR = TMP1.FINESSJUR)) "
                        + "LEFT JOIN TMP2 ON (TMP0.CATPROFINT = TMP2.CATPROFINT) AND (TMP0.NATURACT = TMP2.NATURACT) "
                        + "AND (TMP0.LIEUACT = TMP2.LIEUACT) AND (TMP0.NOSECTEUR = TMP2.NOSECTEUR) "
                        + "AND (TMP0.FINESSGEO = TMP2.FINESSGEO) AND (TMP0.FINESSJUR = TMP2.FINESSJUR)";

            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de transformer le fichier rpa");

            // TMPT is kept as the result; only the intermediate tables are removed.
            sRequete = "DROP TABLE TMP0";
            moAcBD.doREQ_ACT(sRequete);
            sRequete = "DROP TABLE TMP1";
            moAcBD.doREQ_ACT(sRequete);
            sRequete = "DROP TABLE TMP2";
            moAcBD.doREQ_ACT(sRequete);
        }

        //***************************************************************************
        public void AjoutTrimPrec(string sPathApp,string sNomTable, string[] sListKeys, string[] sListExceptFic, string sFinessG, string sFinessJ, string sTrimestre, string sAnnee, string sNomRef, string sNomTableRef)
        {
            string sPathBD = sPathApp + ConfigurationManager.AppSettings["bd"];
            string connectString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathBD;

            // CalculTrimPrec returns "quarter;year" as one string, split below into the previous
            // quarter and its year.
            string sTrimPrec = moMetier.CalculTrimPrec(sTrimestre, sAnnee);

            string[] sSplitTrim = sTrimPrec.Split(';');
            string sTrimestrePrec = sSplitTrim[0];
            string sAnneePrec = sSplitTrim[1];

            string[] sDateTrimEC = moMetier.TrPeriodeToDate(sTrimestre, sAnnee, null);
            string[] sDateTrimPrec = moMetier.TrPeriodeToDate(sTrimestrePrec, sAnneePrec, null);
            // Quarters "0" and "1" return before any table is touched; so does a table found in
            // the exception list.
            if (sTrimestre == "0" || sTrimestre == "1")
                return;
            //cas de la liste de fichier exceptés
            if (moMetier.bCompListe(sNomTable, sListExceptFic))
                return;

            // WksRep is dropped first because SELECT … INTO creates it; the result is ignored when
            // it does not exist.
            moAcBD.doREQ_ACT("DROP TABLE WksRep");
            // WksRep receives this establishment's rows from the previous period.
            string sRequete = "SELECT * INTO WksRep FROM " + sNomTable + " T1 WHERE FINESSGEO = '" + EchapperQuote(sFinessG) + "' AND FINESSJUR = '" + EchapperQuote(sFinessJ) + "' AND DATEDEBUT = '" + EchapperQuote(sDateTrimPrec[0]) + "' AND DATEFIN = '" + EchapperQuote(sDateTrimPrec[1]) + "'";
            foreach (string sKey in sListKeys)
            {
                sRequete += " AND " + sKey + " not in(SELECT " + sKey + " FROM " + sNomTable + " T2 WHERE FINESSGEO = '" + EchapperQuote(sFinessG) + "' AND FINESSJUR = '" + EchapperQuote(sFinessJ) + "' AND DATEDEBUT = '" + EchapperQuote(sDateTrimEC[0]) + "' AND DATEFIN = '" + EchapperQuote(sDateTrimEC[1]) + "')";
            }  
            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Erreur de report du trimestre précédent.");

            // count(NOBS) counts previous-period rows whose NOBS is not NULL.
            DataTable dResult = moAcBD.doREQ_SEL_DT("SELECT count(NOBS) FROM WksRep", "WksRep");
            if (dResult == null)
                throw new Exception("Erreur de report du trimestre précédent.");

            // With zero rows there is no prompt and the steps below append nothing.
            if (Convert.ToInt64(dResult.Rows[0][0].ToString()) > 0)
            {
                if (MessageBox.Show("Des enregistrements du trimestre précédent ont été trouvés, "
                                    + "souhaitez-vous les importer dans le trimestre en cours?", "Report du trimestre précédent",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if( ! moAcBD.doREQ_ACT("ALTER TABLE WksRep DROP COLUMN NOBS"))
                       throw new Exception ("Erreur de report du trimestre précédent.");
                }
                else
                {
                    // Declining removes WksRep and leaves the table unchanged.
                    moAcBD.doREQ_ACT("DROP TABLE WksRep");
                    return;
                }
            }
            // This update and the insert below run when the user accepts the carry-over, or when
            // there is nothing to carry over. The carried-over rows are stamped with the current
            // period's dates before they are appended, and get new NOBS keys since that column was
            // dropped.
            if ( ! moAcBD.doREQ_ACT("UPDATE WksRep set DATEDEBUT = '" + EchapperQuote(sDateTrimEC[0]) + "', DATEFIN = '" + EchapperQuote(sDateTrimEC[1]) + "'"))
                throw new Exception("Erreur de report du trimestre précédent.");
            
            // SELECT * relies on WksRep having the table's columns minus NOBS, in the same order.
            if (!moAcBD.doREQ_ACT("INSERT INTO " + sNomTable + " SELECT * FROM WksRep"))
                throw new Exception("Erreur de report du trimestre précédent.");

            // WksRep is dropped again once its rows have been appended.
            moAcBD.doREQ_ACT("DROP TABLE WksRep");
        }
        


        //****************************************************************
        public DataRow ChgtMAJ(string connectString, string sNomTable, string NumEnr)
        {
            string sRequete;

            if (sNomTable == "" || sNomTable == null)
                throw new NullReferenceException("Impossible d'accéder à la table de données.");

            if (NumEnr == "" || NumEnr == null)
                throw new NullReferenceException("Impossible d'accéder à l'enregistrement selectionné.");

            // Only digits are accepted, since NumEnr is placed unquoted into the WHERE clause;
            // "12" passes, while "12a" or "-3" raise FormatException.
            Regex r = new Regex("^[0-9]+$");
            if(!r.IsMatch(NumEnr))
                throw new FormatException("Format incorrect");
            
            sRequete = "SELECT * FROM " + sNomTable + " WHERE NOBS = " + NumEnr;
            DataTable dReq = moAcBD.doREQ_SEL_DT(sRequete, sNomTable);
            // Zero or several rows with that NOBS both count as failure.
            if (dReq.Rows.Count != 1)
                throw new Exception("la selection n'est pas unique");

            // The row belongs to a table created here, so changes to it do not reach the database
            // until an update statement is run.
            DataRow drRow = SelectedRow(dReq, 0);
            return drRow;
        }

        //****************************************************************
        public DataRow SelectedRow(DataTable dTable, int iCurCell)
        {
            if (dTable == null)
                throw new NullReferenceException("Impossible d'accéder à la table");
            // Valid indexes run from 0 to Rows.Count-1; with a single row only 0 passes, and
            // anything else raises NullReferenceException.
            if (iCurCell < 0 || iCurCell >= dTable.Rows.Count)
                throw new NullReferenceException("Enregistrement invalide");

            return dTable.Rows[iCurCell];
        }

        //****************************************************************
        public void InsertEnrInBDD(string connectString, string sNomTable, string[] sListChamps, string[] sListVal)
        {
            string sRequete = "";



            // Both arrays must have the same length, because the same index is read from each.
            if (sListChamps.Length != sListVal.Length)
                throw new Exception("Les champs cités sont incohérents avec les valeurs données");
                

            // Element 0 of both arrays is skipped and every value is quoted as text. Fields
            // {K,A,B} with values {"", "1", "l'x"} give "INSERT INTO T (A,B)VALUES ('1','l''x')".
            sRequete = "INSERT INTO " + sNomTable + " (";

            //Insertion les clés dans un INSERT INTO
            for (int i = 1; i < sListChamps.Length; i++)
            {
                if (i > 1)
                    sRequete += ",";
                sRequete += sListChamps[i];
            }
            sRequete += ")";

            sRequete += "VALUES (";

            //Insertion des valeurs correspondantes
            for (int j = 1; j < sListChamps.Length; j++)
            {
                if (j > 1)
                    sRequete += ",";
                sRequete = sRequete + "'" + EchapperQuote(sListVal[j]) + "'";
            }
            sRequete += ")";

            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de modifier les données.");
        
        }
        //****************************************************************
        public void UpdateEnrInBDD(string connectString, string sNomTable, string[] sListChamps, string[] sListVal, string sNomKey, string sValKey)
        {
            string sRequete = "";



            if (sListChamps.Length != sListVal.Length)
                throw new Exception("Les champs cités sont incohérents avec les valeurs données");


            // As in the insert, element 0 is skipped. Fields {NOBS,A} with values {"7","x"}, key
            // NOBS and key value 7 give "UPDATE T SET A = 'x' WHERE NOBS = 7".
            sRequete = "UPDATE " + sNomTable + " SET ";
            
            //Insertion les valeurs des clés dans la reqête
            for (int i = 1; i < sListChamps.Length; i++)
            {
                if (i > 1)
                    sRequete += ",";
                sRequete = sRequete + sListChamps[i] + " = '" + EchapperQuote(sListVal[i]) + "'";
            }

            // The key value must be digits only because it is appended unquoted; a null or
            // non-numeric value throws before anything runs.
            if (sValKey == null || !Regex.IsMatch(sValKey, "^[0-9]+$"))
                throw new FormatException("Format incorrect");

            sRequete = sRequete + " WHERE " + sNomKey + " = " + sValKey;

            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible d'insérer les données.");

        }

        //*****************************************************************
        public void DeleteEnrInBDD(string connectString, string sNomTable, string sNomKey, string sValKey)
        {
           
            string sRequete = "";



            sRequete = "DELETE FROM " + sNomTable;

            // The same digits-only rule as in UpdateEnrInBDD applies, so only a numeric key can
            // select rows to delete.
            if (sValKey == null || !Regex.IsMatch(sValKey, "^[0-9]+$"))
                throw new FormatException("Format incorrect");

            sRequete = sRequete + " WHERE " + sNomKey + " = " + sValKey;

            if (!moAcBD.doREQ_ACT(sRequete))
                throw new Exception("Impossible de supprimer les données.");

        }

        //*****************************************************************
        public DataRow Remplissage(DataRow r, string[] Champs)

        {
            DataRow orow=r;
            if (r == null || Champs == null)
                throw new NullReferenceException("Paramètres null");
            int nbchamps = Champs.Length;

            // The row must have exactly one more column than there are values, because column 0 is
            // never filled here.
            if(r.ItemArray.Length-1 != nbchamps)
                throw new ArgumentException("Impossible de remplir l'enregistrement");

            for(int i = 0; i<nbchamps ; i++)
            {     
                // Values are trimmed in the caller's array. A blank value keeps the row's current
                // content, so for a row of four columns, {" a ", "", "b"} sets column 1 to "a",
                // leaves column 2 and sets column 3 to "b". A null entry throws.
                Champs[i] = Champs[i].Trim();
                if (Champs[i] != "")
                    orow[i+1] = Champs[i];
            }
            return r;
        }

        //*****************************************************************
        // Doublement des apostrophes d'une valeur littérale SQL
        private string EchapperQuote(string sValeur)
        {
            // A null value is returned unchanged; string concatenation then treats it as empty
            // text.
            if (sValeur == null)
                return sValeur;
            // "l'an" becomes "l''an", which the SQL literal reads back as l'an.
            return sValeur.Replace("'", "''");
        }



        #endregion

    }
}
