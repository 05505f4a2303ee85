/*
 * Reads a text file through a StreamReader and writes database query results to an already open
 * StreamWriter, either as separator-delimited lines or as fixed-width columns. Ouvrir must run
 * before Lire or Fermer: it creates the reader that Reader, Lire and Fermer use, from the full
 * path the base class builds out of Rep and Nom. The two fill methods run the query through
 * AccesBD, write one line per row and store the row count in nblig; on bad arguments or an empty
 * result they close the writer and throw. RemplaceMoisFichier copies a file line by line,
 * overwriting two fixed characters.
 */
#region Using Directives

using System;
using System.IO;
using System.Data;
using QUATEVIA.API.PP.UTILS.BD;

#endregion

namespace FICHSUP.Fichiers
{
    public class CFichierText : CFichier
    {
        /// <summary>
        /// Null until Ouvrir succeeds; Fermer calls Close on it, so calling Fermer first throws
        /// NullReferenceException when the file exists.
        /// </summary>
        private StreamReader _sr;
        private int _nblig;

        #region Accesseurs
        public StreamReader Reader
        {
            get
            {
                return _sr;
            }
        }
        /// <summary>
        /// Row count of the last RemplirFichierSep or RemplirFichierFixe call, zero before either
        /// runs.
        /// </summary>
        public int nblig
        {
            get { return _nblig; }
        }
        #endregion

        #region Constructeurs
        /// <summary>
        /// The base constructor stores placeholder strings as name and folder; Ouvrir and Fermer
        /// check the joined path RepNom and throw unless a file exists there.
        /// </summary>
        public CFichierText() : base() { _sr = null; }
        #endregion

        #region Methodes
        public override void Ouvrir()
        {
            // RepNom inserts a backslash between Rep and Nom only when Rep does not already end
            // with one.
            if (Exist(this.RepNom))
            {
                // FileMode.Open requires the file to exist; it is opened for reading only. The
                // reader uses the system default code page.
                FileStream sBD = new FileStream(this.RepNom, FileMode.Open, FileAccess.Read);
                _sr = new StreamReader(sBD, System.Text.Encoding.Default);
            }
            else { throw new Exception("Impossible d'ouvrir le fichier " + RepNom); }
        }//fin Ouvrir

        public override void Fermer()
        {
            if (Exist(this.RepNom))
            {
                _sr.Close();
            }
            else {
                throw new Exception("Impossible de fermer le fichier " + RepNom);
            }
        }//fin Fermer

        public override Object Lire()
        {
            // The is-test is false for null, so Lire returns null before Ouvrir has run.
            if (!FicIsTexte(this.Reader))
            {
                return null;
            }
            else
            {
                return this.Reader;
            }
        }//fin Lire

        #region Verif
        /************************ VERIF ****************************/
        public bool FicIsTexte(object sFic)
        {
            if (sFic is TextReader)
                return true;
            else
                return false;
        }//fin FicIsTexte
        #endregion        

        #region FonctionUtilisees
        public void RemplirFichierSep(string sPathApp, StreamWriter fs, string sNomTable, string sCommandString, string sep)
        {
            //Declaration des variables
            string strTexteATraiter = "";
            int i;

            AccesBD accesBD = new AccesBD();
            DataTable objDt;
            bool IsMatch;

            // Every argument check below closes fs before throwing, so the caller's file is
            // released even though nothing was written.
            if (fs == null)
            {
                throw new System.NullReferenceException("Le fichier de sortie n'a pas de référence");
            }
            if (sNomTable == null || sNomTable == "")
            {
                fs.Close();
                throw new System.ArgumentException("Table invalide", sNomTable);
            }
            if (sCommandString == null || sCommandString == "")
            {
                fs.Close();
                throw new System.ArgumentException("requête invalide", sCommandString);
            }
            if (sep == "" || sep == null)
            {
                fs.Close();
                throw new System.ArgumentException("séparateur inexistant", "sep");
            }

            //declaration de la regex
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");

            // The pattern matches any character other than a letter, digit or underscore, so the
            // separator must contain at least one such character: ";" or "a;" pass, "ab" or "_"
            // throw.
            IsMatch = r.IsMatch(sep);
            if (!IsMatch)
            {
                fs.Close();
                throw new System.ArgumentException("séparateur '" + sep + "' invalide", sep);
            }

            //Execution du Datatable à l'aide de la requete recu en parametre
            objDt = accesBD.doREQ_SEL_DT(sCommandString, sNomTable);

            if (objDt == null)
            {
                fs.Close();
                throw new System.NullReferenceException("Table invalide");
            }

            // When rows are written the writer is left open, so closing it stays with the caller.
            _nblig = objDt.Rows.Count;

            for (i = 0; i < nblig; i++)
            {
                DataRow objRow = objDt.Rows[i];
                // Fields are joined by sep with none before the first: row (12, "AB", DBNull) with
                // sep ";" becomes "12;AB;", since DBNull converts to an empty string.
                for (int j = 0; j < objDt.Columns.Count; j++)
                {
                    if (j != 0)
                        strTexteATraiter = strTexteATraiter + sep;
                    strTexteATraiter = strTexteATraiter + objRow[j].ToString();
                }
                fs.WriteLine(strTexteATraiter);
                strTexteATraiter = "";
            }

            // With zero rows nothing was written; the writer is closed and an exception replaces a
            // silent empty output.
            if (nblig == 0)
            {
                fs.Close();
                throw new System.Exception("Fichier vide");
            }
        }//FIN RemplirFichierSep

        public void RemplirFichierFixe(string sPathApp, StreamWriter fs, string sNomTable, string sCommandString, int[] tTailles, int posdeb)
        {
            //Declaration des variables
            string strTexteATraiter = "";
            int i;

            AccesBD accesBD = new AccesBD();
            DataTable objDt;

            if (fs == null)
            {
                throw new System.NullReferenceException("Le fichier de sortie n'a pas de référence");
            }
            if (sNomTable == null || sNomTable == "")
            {
                fs.Close();
                throw new System.ArgumentException("Table invalide", sNomTable);
            }
            if (sCommandString == null || sCommandString == "")
            {
                fs.Close();
                throw new System.ArgumentException("requête invalide", sCommandString);
            }

            //Execution du Datatable à l'aide de la requete recu en parametre
            objDt = accesBD.doREQ_SEL_DT(sCommandString, sNomTable);

            if (objDt == null)
            {
                fs.Close();
                throw new System.NullReferenceException("Table invalide");
            }

            _nblig = objDt.Rows.Count;

            for (i = 0; i < nblig; i++)
            {
                DataRow objRow = objDt.Rows[i];
                // Columns before posdeb are skipped and tTailles[0] is the width of column posdeb,
                // so tTailles needs at least Columns.Count - posdeb entries or the indexing
                // throws.
                for (int j = posdeb; j < objDt.Columns.Count; j++)
                {
                    // Strings are left-aligned and Int32 values right-aligned; any other column
                    // type throws. With posdeb 1, tTailles {5, 3} and row ("x", "ab", 7): "ab   "
                    // + "  7" gives "ab     7". Padding never truncates, so a longer value widens
                    // its field.
                    if ((objDt.Columns[j].DataType.FullName) == "System.String")
                    {
                        strTexteATraiter = strTexteATraiter + objRow[j].ToString().PadRight(tTailles[j - posdeb]);
                    }
                    else if ((objDt.Columns[j].DataType.FullName) == "System.Int32" )
                    {
                        strTexteATraiter = strTexteATraiter + objRow[j].ToString().PadLeft(tTailles[j - posdeb]);
                    }
                    else
                    {
                        throw new System.Exception("Type de données incompatible");
                    }
                }
                fs.WriteLine(strTexteATraiter);
                strTexteATraiter = "";
            }

            if (nblig == 0)
            {
                fs.Close();
                // Same empty-result handling as RemplirFichierSep, but the exception is a
                // FileLoadException naming the table.
                throw new System.IO.FileLoadException("Fichier " + sNomTable + " vide", sNomTable);
            }
        }//fin remplirFichierFixe

        //Fonction specifique pour le fichier dghospi
        public void RemplaceMoisFichier(string sNomFicIn, string sNomFicOut)
        {
            StreamReader srIn = new StreamReader(sNomFicIn, System.Text.Encoding.Default);
            StreamWriter sw = new StreamWriter(sNomFicOut, false, System.Text.Encoding.Default);
            string strligne = "";
            string strInput;

            try
            {
                while ((strInput = srIn.ReadLine()) != null)
                {
                    // Keeps characters 0 to 15, writes "00" over characters 16 and 17 and keeps
                    // the rest: "ABCDEFGHIJKLMNOP12XYZ" becomes "ABCDEFGHIJKLMNOP00XYZ". A line
                    // shorter than 18 characters makes Substring throw; the finally block still
                    // closes both files.
                    strligne = strInput.Substring(0, 16) + "00" + strInput.Substring(18, strInput.Length - 18);
                    sw.WriteLine(strligne);
                }
            }
            finally
            {
                srIn.Close();
                sw.Close();
            }
        }//fin RemplaceMoisFichier
        #endregion fonctionsUtilisees

        #endregion
    }//public class CFichierText
}
