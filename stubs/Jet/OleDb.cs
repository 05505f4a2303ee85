// Substitut du moteur Microsoft Jet OLE DB (Microsoft.Jet.OLEDB.4.0), qu'aucune machine Linux
// ne possède : ces trois classes remplacent celles de System.Data.OleDb (l'exe les préfère,
// avertissement CS0436) et confient le SQL du programme à SQLite par Mono.Data.Sqlite.
// Le "Data Source" de la chaîne de connexion est le chemin d'un fichier SQLite, qui doit exister.
// Seuls les membres appelés par AccesBD existent, et seules les tournures Jet employées par le
// programme sont traduites :
//   - SELECT ... INTO t FROM ...            -> CREATE TABLE t AS SELECT ... FROM ...
//   - SELECT * INTO t FROM [Text;Database=dossier;...].[fichier]
//                                           -> import du fichier texte décrit par schema.ini
//   - INSERT INTO t SELECT ... (sans liste) -> colonnes associées par leur nom, comme Jet
//   - STRING$(n, c)                         -> fonction SQLite enregistrée ci-dessous
// Le reste passe tel quel ; une requête refusée lève une exception, comme avec Jet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        internal readonly SqliteConnection Sqlite;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(FonctionString));
        }

        public OleDbConnection(string connectionString)
        {
            string chemin = "";
            foreach (string partie in connectionString.Split(';'))
            {
                int i = partie.IndexOf('=');
                if (i > 0 && partie.Substring(0, i).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    chemin = partie.Substring(i + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
            }
            // Only the Data Source part of the connection string is kept, with backslashes turned
            // into the platform separator; Provider and the other keywords are ignored here, while
            // OleDbConnection passes them to the provider it names.
            Sqlite = new SqliteConnection("Data Source=" + chemin + ";FailIfMissing=True");
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }
    }

    internal class OleDbCommand
    {
        private readonly string sql;
        private readonly OleDbConnection connexion;

        public OleDbCommand(string sql, OleDbConnection cn)
        {
            this.sql = sql;
            connexion = cn;
        }

        // Conservé pour la forme : SQLite n'a pas de délai de commande à régler ici.
        public int CommandTimeout { get; set; }

        public int ExecuteNonQuery()
        {
            return TraductionJet.Executer(connexion.Sqlite, sql);
        }

        /// <summary>
        /// The SQL goes to SQLite without the TraductionJet rewriting that ExecuteNonQuery applies,
        /// so Jet-only syntax such as SELECT ... INTO fails here, while OleDbCommand would pass it
        /// to the Jet provider.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, connexion.Sqlite))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike OleDbCommand.Dispose, which releases the
        /// command; here each SqliteCommand is already disposed by its using block when its call
        /// ends.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class OleDbDataAdapter
    {
        private readonly string sql;
        private readonly string connexion;

        public OleDbDataAdapter(string sql, string connectionString)
        {
            this.sql = sql;
            connexion = connectionString;
        }

        // Les colonnes reçoivent le type que Jet leur donnerait : le programme teste
        // DataType.FullName ("System.String", "System.Int32") et convertit NOBS en int.
        public int Fill(DataSet ds, string nomTable)
        {
            OleDbConnection cn = new OleDbConnection(connexion);
            cn.Open();
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, cn.Sqlite))
                using (SqliteDataReader rd = cmd.ExecuteReader())
                {
                    string[] noms = new string[rd.FieldCount];
                    string[] declares = new string[rd.FieldCount];
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        noms[i] = rd.GetName(i);
                        declares[i] = rd.GetDataTypeName(i);
                    }
                    List<object[]> lignes = new List<object[]>();
                    while (rd.Read())
                    {
                        object[] valeurs = new object[rd.FieldCount];
                        rd.GetValues(valeurs);
                        lignes.Add(valeurs);
                    }

                    // Tables.Add throws when the DataSet already holds a table named nomTable,
                    // unlike DbDataAdapter.Fill, which adds the rows to the existing table of that
                    // name.
                    DataTable dt = ds.Tables.Add(nomTable);
                    for (int i = 0; i < noms.Length; i++)
                        dt.Columns.Add(noms[i], TypeColonne(declares[i], lignes, i));
                    foreach (object[] valeurs in lignes)
                    {
                        for (int i = 0; i < valeurs.Length; i++)
                            if (valeurs[i] != DBNull.Value)
                                valeurs[i] = Convert.ChangeType(valeurs[i], dt.Columns[i].DataType, CultureInfo.InvariantCulture);
                        dt.Rows.Add(valeurs);
                    }
                    return lignes.Count;
                }
            }
            finally
            {
                cn.Close();
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike OleDbDataAdapter.Dispose; Fill opens its own
        /// connection and closes it in finally, so nothing is left open.
        /// </summary>
        public void Dispose()
        {
        }

        // Type déclaré d'abord (INTEGER -> Int32, TEXT/CHAR -> String) ; une colonne sans type
        // déclaré (Count(*), Sum(...), CREATE TABLE AS sur une expression) prend celui de ses valeurs.
        private static Type TypeColonne(string declare, List<object[]> lignes, int i)
        {
            string d = (declare ?? "").ToUpperInvariant();
            if (d.Contains("INT"))
                return typeof(int);
            if (d.Contains("CHAR") || d.Contains("TEXT") || d.Contains("CLOB"))
                return typeof(string);
            if (d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB"))
                return typeof(double);

            Type type = null;
            foreach (object[] valeurs in lignes)
            {
                if (valeurs[i] is string)
                    return typeof(string);
                if (valeurs[i] is double)
                    type = typeof(double);
                else if (valeurs[i] is long && type == null)
                    type = typeof(int);
            }
            return type ?? typeof(string);
        }
    }

    // STRING$(n, c) de Jet : le premier caractère de c répété n fois.
    [SqliteFunction(Name = "STRING$", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class FonctionString : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return new string(Convert.ToString(args[1])[0], Convert.ToInt32(args[0]));
        }
    }

    // Réécriture en SQLite des requêtes d'action écrites pour Jet.
    internal static class TraductionJet
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex SelectInto = new Regex(@"^\s*SELECT\s+(.*?)\s+INTO\s+([\w$\[\]]+)\s+(FROM\s.*)$", Options);
        private static readonly Regex SourceTexte = new Regex(@"^FROM\s+\[Text;([^\]]*)\]\.\[([^\]]*)\]\s*$", Options);
        private static readonly Regex InsertSelect = new Regex(@"^\s*INSERT\s+INTO\s+([\w$\[\]]+)\s+(SELECT\s.*)$", Options);

        public static int Executer(SqliteConnection cn, string sql)
        {
            Match m = SelectInto.Match(sql);
            if (m.Success)
            {
                Match texte = SourceTexte.Match(m.Groups[3].Value);
                if (texte.Success)
                    return ImporterTexte(cn, m.Groups[2].Value, texte.Groups[1].Value, texte.Groups[2].Value);
                sql = "CREATE TABLE " + m.Groups[2].Value + " AS SELECT " + m.Groups[1].Value + " " + m.Groups[3].Value;
            }

            m = InsertSelect.Match(sql);
            if (m.Success)
            {
                // Jet range les valeurs dans les colonnes de même nom : on écrit cette liste.
                List<string> colonnes = new List<string>();
                using (SqliteCommand cmd = new SqliteCommand("SELECT * FROM (" + m.Groups[2].Value + ") LIMIT 0", cn))
                using (SqliteDataReader rd = cmd.ExecuteReader())
                    for (int i = 0; i < rd.FieldCount; i++)
                        colonnes.Add("[" + rd.GetName(i) + "]");
                sql = "INSERT INTO " + m.Groups[1].Value + " (" + string.Join(",", colonnes) + ") " + m.Groups[2].Value;
            }

            using (SqliteCommand cmd = new SqliteCommand(sql, cn))
                return cmd.ExecuteNonQuery();
        }

        // Pilote texte de Jet : la section [fichier] du schema.ini du dossier décrit le fichier
        // (ColNameHeader, Format=FixedLength ou Delimited(x), colN=NOM TYPE Width W).
        private static int ImporterTexte(SqliteConnection cn, string table, string options, string fichier)
        {
            string dossier = "";
            foreach (string option in options.Split(';'))
                if (option.Trim().StartsWith("Database=", StringComparison.OrdinalIgnoreCase))
                    dossier = option.Trim().Substring("Database=".Length);
            string chemin = (dossier + "/" + fichier).Replace('\\', '/');
            dossier = Path.GetDirectoryName(chemin);
            fichier = Path.GetFileName(chemin);

            Dictionary<string, string> cles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool section = false;
            foreach (string brute in File.ReadAllLines(Path.Combine(dossier, "schema.ini"), Encoding.Default))
            {
                string ligne = brute.Trim();
                int egal = ligne.IndexOf('=');
                if (ligne.StartsWith("["))
                    section = ligne.Equals("[" + fichier + "]", StringComparison.OrdinalIgnoreCase);
                else if (section && egal > 0)
                    cles[ligne.Substring(0, egal).Trim()] = ligne.Substring(egal + 1).Trim();
            }

            List<string> noms = new List<string>();
            List<string> types = new List<string>();
            List<int> largeurs = new List<int>();
            for (int n = 1; cles.ContainsKey("col" + n); n++)
            {
                string[] mots = cles["col" + n].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int w = Array.FindIndex(mots, x => x.Equals("Width", StringComparison.OrdinalIgnoreCase));
                noms.Add("[" + mots[0] + "]");
                types.Add(TypeSqlite(mots.Length > 1 ? mots[1] : "Text"));
                largeurs.Add(w > 0 && w + 1 < mots.Length ? int.Parse(mots[w + 1]) : 0);
            }

            string format;
            cles.TryGetValue("Format", out format);
            bool fixe = "FixedLength".Equals(format, StringComparison.OrdinalIgnoreCase);
            string separateur = format != null && format.StartsWith("Delimited(", StringComparison.OrdinalIgnoreCase)
                ? format.Substring(10, format.Length - 11) : ",";
            string entete;
            cles.TryGetValue("ColNameHeader", out entete);

            string[] definitions = new string[noms.Count];
            string[] parametres = new string[noms.Count];
            for (int i = 0; i < noms.Count; i++)
            {
                definitions[i] = noms[i] + " " + types[i];
                parametres[i] = "@p" + i;
            }
            using (SqliteCommand cmd = new SqliteCommand("CREATE TABLE " + table + " (" + string.Join(", ", definitions) + ")", cn))
                cmd.ExecuteNonQuery();

            int nb = 0;
            string[] lignes = File.ReadAllLines(Path.Combine(dossier, fichier), Encoding.Default);
            using (SqliteTransaction tr = cn.BeginTransaction())
            using (SqliteCommand ins = new SqliteCommand("INSERT INTO " + table + " VALUES (" + string.Join(", ", parametres) + ")", cn, tr))
            {
                for (int i = 0; i < noms.Count; i++)
                    ins.Parameters.Add(new SqliteParameter(parametres[i]));
                for (int l = "True".Equals(entete, StringComparison.OrdinalIgnoreCase) ? 1 : 0; l < lignes.Length; l++)
                {
                    string ligne = lignes[l];
                    if (ligne.Trim().Length == 0)
                        continue;
                    string[] champs = fixe ? null : ligne.Split(new string[] { separateur }, StringSplitOptions.None);
                    int position = 0;
                    for (int i = 0; i < noms.Count; i++)
                    {
                        string champ;
                        if (fixe)
                        {
                            champ = position < ligne.Length ? ligne.Substring(position, Math.Min(largeurs[i], ligne.Length - position)) : "";
                            position += largeurs[i];
                        }
                        else
                            champ = i < champs.Length ? champs[i] : "";
                        ins.Parameters[i].Value = Valeur(champ.Trim(), types[i]);
                    }
                    nb += ins.ExecuteNonQuery();
                }
                tr.Commit();
            }
            return nb;
        }

        private static string TypeSqlite(string typeJet)
        {
            switch (typeJet.ToUpperInvariant())
            {
                case "INTEGER":
                case "LONG":
                case "SHORT":
                case "BYTE":
                    return "INTEGER";
                case "DOUBLE":
                case "SINGLE":
                case "FLOAT":
                case "CURRENCY":
                    return "REAL";
                default:
                    return "TEXT";  // Char, Text, Memo, et Date gardée en texte
            }
        }

        // Valeur vide -> NULL ; un nombre illisible devient NULL lui aussi.
        private static object Valeur(string champ, string type)
        {
            long entier;
            double reel;
            if (champ.Length == 0)
                return DBNull.Value;
            if (type == "INTEGER")
                return long.TryParse(champ, NumberStyles.Integer, CultureInfo.InvariantCulture, out entier) ? (object)entier : DBNull.Value;
            if (type == "REAL")
                return double.TryParse(champ.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out reel) ? (object)reel : DBNull.Value;
            return champ;
        }
    }
}
