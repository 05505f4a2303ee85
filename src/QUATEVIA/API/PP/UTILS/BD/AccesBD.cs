/*
 * Builds a Jet OLE DB connection string for an Access database file and runs SQL against it
 * through ADO.NET. The string sits in a static field that the constructor and GetConnection both
 * rewrite, so every instance shares the last value computed. The instance methods can only run
 * after the constructor, so the field is always set by then. Select queries fill a DataSet through
 * an adapter, action queries use ExecuteNonQuery, and scalar queries use ExecuteScalar.
 * ImporterFichier drops a table and then recreates it from a text file through a SELECT INTO
 * query.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Configuration;

namespace QUATEVIA.API.PP.UTILS.BD
{
    /// <summary>
    /// Class de gestion de la base de donnée
    /// </summary>
    public class AccesBD
    {
        /// <summary>
        /// Shared by all instances; whichever constructor or GetConnection call ran last decides
        /// the database every query uses.
        /// </summary>
        private static string sConnexion;
		
		public AccesBD()
		{
			// With an empty working-folder setting, the path is the executable's folder followed
			// directly by the "bd" app setting with no separator added, so folder C:\App and "bd"
			// = "\base.mdb" give C:\App\base.mdb.
			if(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail==string.Empty)
			{
                FileInfo exec = new FileInfo(Application.ExecutablePath);
                string sDossierExec = exec.DirectoryName;

                sConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sDossierExec + ConfigurationManager.AppSettings["bd"];

            }
			else
			{
				string sDossierExec=Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail.ToString();

                sConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sDossierExec + ConfigurationManager.AppSettings["bd"];
			}
			
		}
        /// <summary>
        /// Récupère la chaîne de connexion
        /// </summary>
		public static string GetConnection()
		{
            // Recomputed on every call, so a changed working-folder setting takes effect here, and
            // the shared field used by instances is refreshed as well.
            if (Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail == string.Empty)
            {
                FileInfo exec = new FileInfo(Application.ExecutablePath);
                string sDossierExec = exec.DirectoryName;

                sConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sDossierExec + ConfigurationManager.AppSettings["bd"];

            }
            else
            {
                string sDossierExec = Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail.ToString();

                sConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sDossierExec + ConfigurationManager.AppSettings["bd"];
            }
			
			return sConnexion ;
		}
        /// <summary>
        /// Requete de selection
        /// </summary>
        /// <param name="sRequete">requête sql</param>
        /// <param name="sNomTable">nom de la table</param>
        /// <returns>retourne une dataset</returns>
		public DataSet doREQ_SEL_DS(string sRequete,string sNomTable)
	    {
		    // Fill opens and closes the connection itself. The finally block disposes the adapter
		    // whether Fill succeeds or throws, and exceptions reach the caller.
		    OleDbDataAdapter myOleDbAdapter = new OleDbDataAdapter (sRequete, sConnexion);
		    DataSet myDataSet = new DataSet ();

		    try
		    {
			    myOleDbAdapter.Fill (myDataSet, sNomTable);         
			    return myDataSet;
		    }
		    finally
		    {
			    myOleDbAdapter.Dispose();
		    }
	    }
        /// <summary>
        /// Requete de selection
        /// </summary>
        /// <param name="sRequete">requête sql</param>
        /// <param name="sNomTable">nom de la table</param>
        /// <returns>retourne un datatable</returns>
        public DataTable doREQ_SEL_DT(string sRequete, string sNomTable)
        {
            OleDbDataAdapter myOleDbAdapter = new OleDbDataAdapter (sRequete, sConnexion);
		    DataSet myDataSet = new DataSet ();

		    try
		    {
			    myOleDbAdapter.Fill (myDataSet, sNomTable);   
                // Fill names the first result table after sNomTable, which is why it is looked up
                // by that same name.
                DataTable dt=myDataSet.Tables[sNomTable];
			    return dt;
		    }
		    finally
		    {
			    myOleDbAdapter.Dispose();
		    }
        }
        /// <summary>
        /// Requete d'action
        /// </summary>
        /// <param name="sRequete">Requête d'action</param>
        /// <returns>True si bonne execution</returns>
        public bool doREQ_ACT(string sRequete)
		{
			OleDbConnection myOleDbConnection = new OleDbConnection(sConnexion);
			OleDbCommand myOleDbCommand = new OleDbCommand  (sRequete, myOleDbConnection);

			try
			{				
				// A timeout of 0 makes the command wait with no time limit.
				myOleDbCommand.CommandTimeout = 0;
				myOleDbConnection.Open();
				myOleDbCommand.ExecuteNonQuery();
				return true;	
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				return false;
			}
			finally
			{
				myOleDbCommand.Dispose ();
				myOleDbConnection.Close ();
			}

		}
        /// <summary>
        /// Requete de selection
        /// </summary>
        /// <param name="sRequete">Requête de selection</param>
        /// <returns>retourne un object</returns>
        public virtual object doREQ_SEL(string sRequete)
		{
			OleDbConnection myOleDbConnection = new OleDbConnection(sConnexion);
			OleDbCommand myOleDbCommand = new OleDbCommand  (sRequete, myOleDbConnection);
  
			try
			{
				myOleDbCommand.CommandTimeout =  0;
				myOleDbConnection.Open();
				// Gives the first column of the first row, or null when no row comes back. Since
				// the catch also returns null, a failed query and an empty result look the same to
				// the caller.
				return myOleDbCommand.ExecuteScalar();
			}
			catch
			{
				return null;
			}
			finally
			{
				myOleDbCommand.Dispose ();
				myOleDbConnection.Close ();
			}

		}
        /// <summary>
        /// Permet d'importer un fichier dans la base
        /// </summary>
        /// <param name="iTypBD">Type de la base de donnée (Access ou Sql)</param>
        public bool ImporterFichier(string sNomFichier, string sNomTable, int iTypBD)
        {
            string sRequete = "";

            FileInfo info = new FileInfo(sNomFichier);

            // Case 1 reads the file through the Jet text driver as delimited data with no header
            // row. Case 2 wraps the same driver in OPENROWSET for SQL Server. Any other value
            // returns false before the database is touched.
            switch (iTypBD)
            {
                case 1:	//access
                    sRequete = "SELECT * INTO " + sNomTable + " FROM [Text;Database=" + info.DirectoryName + ";HDR=no;FMT=Delimited].[" + info.Name + "]";

                    break;

                case 2:	//sql
                    sRequete = "SELECT * INTO " + sNomTable + " FROM OPENROWSET('Microsoft.Jet.OLEDB.4.0','Text;Database=" + info.DirectoryName + ";','SELECT * FROM " + info.Name + "')";

                    break;

                default:
                    return false;
                   
                    
            }

            // The drop has to come first because SELECT INTO creates the table. Its result is
            // ignored, so a table that does not exist yet does not stop the import.
            this.doREQ_ACT("DROP TABLE " + sNomTable);

            return this.doREQ_ACT(sRequete);
        }
    }
}
