/*
 * Holds application-wide paths, the database connection string and the shared data-access objects,
 * and provides two file helpers. The constructor picks the database location from the
 * working-folder setting, creates one AccesBD shared by DatabaseOperations and CMetier, then reads
 * the version from the configuration file. OuvrirDocument opens a document with the platform's
 * viewer, and CopierRefVersNouveauRepertoire refreshes a profile's sys subfolders from the
 * executable's.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using Quatevia.Commun.ParametrageRepertoire;
using FICHSUP_PSY.BDD;
using FICHSUP_PSY.metier; 
using QUATEVIA.API.PP.UTILS.BD;

#endregion

namespace FICHSUP_PSY.Classe
{
    public class Util
    {
        //attributs
        public string _PathApplication;
        /// <summary>
        /// Stays null when no working folder is configured.
        /// </summary>
        public string _PathWorkApp;        
        public string _ConnectionString;        
        public DatabaseOperations _oTrtBD;        
        public AccesBD _oAccesBD;
        public CMetier _oMet;
        public string _Version;

        public Util()
        {
            FileInfo pathInfo = new FileInfo(Application.ExecutablePath);
            _PathApplication = pathInfo.DirectoryName;

            //lecture du chemin d'acces bd
            if (Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail == string.Empty)
            {
                // An empty working-folder setting puts the database beside the executable. The bd
                // setting is appended with no separator, so it must begin with one: folder C:\W
                // and bd \x.mdb give Data Source=C:\W\x.mdb.
                _ConnectionString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="
                                + _PathApplication + ConfigurationManager.AppSettings["bd"];
            }
            else
            {
                // A configured working folder takes the place of the executable's folder for the
                // database only.
                _PathWorkApp = Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail.ToString();
                _ConnectionString = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="
                                + _PathWorkApp + ConfigurationManager.AppSettings["bd"];
            }
            // The same AccesBD instance is handed to both DatabaseOperations and CMetier, so they
            // share it.
            _oAccesBD = new AccesBD();
            _oTrtBD = new DatabaseOperations( _oAccesBD);
            _oMet = new CMetier(_oAccesBD);
            string sSignature; 
            // The cfg file is always taken from the executable's folder, even when a working
            // folder is set; the signature read alongside the version is discarded.
            _oMet.InfoCfg(_PathApplication, out _Version, out sSignature, _PathApplication
                        + ConfigurationManager.AppSettings["cfg"]);
        }

        /// <summary>
        /// Ouvre un document (manuel, journal) avec la visionneuse du poste et renvoie son processus.
        /// Sous Unix, Process.Start(fichier) de Mono refuse les fichiers non exécutables : on passe
        /// par xdg-open.
        /// </summary>
        public static Process OuvrirDocument(string sChemin)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Backslashes become slashes and the path is wrapped in quotes so that spaces stay
                // within one argument.
                return Process.Start("xdg-open", "\"" + sChemin.Replace('\\', '/') + "\"");
            }
            // Process.Start can return null when no new process is started, for instance when an
            // already running viewer takes the file.
            return Process.Start(sChemin);
        }

        public void CopierRefVersNouveauRepertoire(string RepExe , string RepProfile)
        {

            #region recopie des repertoire
            try
            {
                //Recopie du repertoire références
                if (Directory.Exists(RepExe + "\\sys\\ref"))
                {
                    // A profile folder that does not exist yet is simply created.
                    if (Directory.Exists(RepProfile + "\\sys\\ref"))
                        Directory.Delete(RepProfile + "\\sys\\ref", true);
                    // Deleting then recreating replaces the profile folder wholesale: files
                    // present only in the profile copy are lost, while a source folder that is
                    // missing leaves the profile's copy untouched.
                    Directory.CreateDirectory(RepProfile + "\\sys\\ref");

                    // The same delete, create and copy sequence repeats below for fmt, cfg and
                    // doc.
                    Quatevia.Commun.ParametrageRepertoire.ParamRepertoire.CopierVersRepertoire(
                        RepExe + "\\sys\\ref", RepProfile + "\\sys\\ref");
                }

                //Recopie du repertoire format
                if (Directory.Exists(RepExe + "\\sys\\fmt"))
                {
                    if (Directory.Exists(RepProfile + "\\sys\\fmt"))
                        Directory.Delete(RepProfile + "\\sys\\fmt", true);
                    Directory.CreateDirectory(RepProfile + "\\sys\\fmt");

                    Quatevia.Commun.ParametrageRepertoire.ParamRepertoire.CopierVersRepertoire(
                        RepExe + "\\sys\\fmt", RepProfile + "\\sys\\fmt");
                }

                //Recopie du repertoire config
                if (Directory.Exists(RepExe + "\\sys\\cfg"))
                {
                    if (Directory.Exists(RepProfile + "\\sys\\cfg"))
                        Directory.Delete(RepProfile + "\\sys\\cfg", true);
                    Directory.CreateDirectory(RepProfile + "\\sys\\cfg");

                    Quatevia.Commun.ParametrageRepertoire.ParamRepertoire.CopierVersRepertoire(
                        RepExe + "\\sys\\cfg", RepProfile + "\\sys\\cfg");
                }

                //Recopie du repertoire doc
                if (Directory.Exists(RepExe + "\\sys\\doc" ))
                {
                    if (Directory.Exists(RepProfile + "\\sys\\doc"))
                        Directory.Delete(RepProfile + "\\sys\\doc", true);
                    Directory.CreateDirectory(RepProfile + "\\sys\\doc");

                    Quatevia.Commun.ParametrageRepertoire.ParamRepertoire.CopierVersRepertoire(
                        RepExe + "\\sys\\doc", RepProfile + "\\sys\\doc" );
                }
            }
            catch (Exception e)
            {
                // A failure partway through leaves the folders already handled in their replaced
                // state.
                throw e;
            }
            #endregion                         
        }
    }
}
