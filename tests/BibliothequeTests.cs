/*
 * Calls the file, catalogue and format classes directly, each test inside a using block on a Poste
 * that provides the working folder (p.RepTravail, p.Chemin) and its reference files. The Profil
 * collection makes xUnit run these tests one after another with the other classes of that
 * collection, not in parallel. The one nested XML string feeds both CFichierXml.DecrypteurXml and
 * DecryptXml.DecrypteurXml, so the two expected maps of the same six element names can be read
 * side by side.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ePOP;
using FICHSUP.Fichiers;
using FICHSUP_PSY.BDD;
using FICHSUP_PSY.Format;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Les classes publiques de fichiers, de catalogue et de formats, appelées directement
	/// </summary>
	[Collection("Profil")]
	public class BibliothequeTests
	{
		/// <summary>
		/// Ten elements but only six distinct names. The expected results list one entry per name,
		/// in first-seen order, so the second vide, the second table and its children add nothing.
		/// The self-closed vide comes back with no container and no type.
		/// </summary>
		private const string XmlImbrique = "<racine version=\"1\"><table id=\"a\"><champ>1</champ><vide/><vide/><autre>2</autre></table><table id=\"b\"><champ>3</champ><autre>4</autre></table><suite>5</suite></racine>";

		[Fact]
		public void FichierTexte_OuvrirLireFermer()
		{
			using (Poste p = new Poste())
			{
				// The default CFichierText path is relative, so the test moves into the working
				// folder. It restores the previous current directory in finally so that later
				// tests are not affected.
				string sCourant = Directory.GetCurrentDirectory();
				Directory.SetCurrentDirectory(p.RepTravail);
				try
				{
					// Sans constructeur nommé, le fichier est celui du nom et du chemin par défaut
					// Sous Mono, ce chemin relatif avec '\' n'est trouvé que s'il existe tel quel, à côté
					// du dossier du même nom
					CFichierText f = new CFichierText();
					Directory.CreateDirectory("chemin du fichier");
					// The shell writes the file under the exact name held in RepNom, backslash
					// included, quoted with single quotes.
					System.Diagnostics.Process.Start("sh", "-c \"printf 'première ligne\\n' > '" + f.RepNom + "'\"").WaitForExit();
					// Before Ouvrir, Lire gives null. After it, Lire gives a StreamReader set at
					// the first line.
					Assert.Null(f.Lire());
					f.Ouvrir();
					Assert.Equal("première ligne", ((StreamReader)f.Lire()).ReadLine());
					f.Fermer();
				}
				finally
				{
					Directory.SetCurrentDirectory(sCourant);
				}
			}
		}

		[Fact]
		public void FichierTexte_DelimiteEtMois_SeparateurInvalideOuResultatVideRefuses()
		{
			using (Poste p = new Poste())
			{
				new DatabaseOperations(new AccesBD()).InsertEnrInBDD("", "aaa", new[] { "NOBS", "NOSECTEUR", "NBActNOL" }, new[] { "", "G01", "3" });
				CFichierText f = new CFichierText();
				using (StreamWriter sw = new StreamWriter(p.Chemin("sep.txt")))
					f.RemplirFichierSep(p.RepTravail, sw, "aaa", "SELECT NOSECTEUR, NBActNOL FROM aaa", ";");
				Assert.Equal(new[] { "G01;3" }, File.ReadAllLines(p.Chemin("sep.txt")));
				Assert.Equal(1, f.nblig);
				// A separator such as a_1 is refused with ArgumentException.
				Assert.Throws<ArgumentException>(() => f.RemplirFichierSep(p.RepTravail, new StreamWriter(p.Chemin("x.txt")), "aaa", "SELECT NOSECTEUR FROM aaa", "a_1"));
				// A query that returns no row raises a plain Exception with the message Fichier
				// vide, rather than leaving an empty file.
				Exception e = Assert.Throws<Exception>(() => f.RemplirFichierSep(p.RepTravail, new StreamWriter(p.Chemin("y.txt")), "Config", "SELECT * FROM Config WHERE Statut = Annee", "|"));
				Assert.Equal("Fichier vide", e.Message);

				File.WriteAllLines(p.Chemin("mois.txt"), new[] { "123456789A2026-012FIN" });
				// Only the month digits after 2026- change, and they become zeros: 2026-012 is
				// written as 2026-000, and the rest of the line is kept.
				f.RemplaceMoisFichier(p.Chemin("mois.txt"), p.Chemin("mois0.txt"));
				Assert.Equal(new[] { "123456789A2026-000FIN" }, File.ReadAllLines(p.Chemin("mois0.txt")));
			}
		}

		[Fact]
		public void RequeteRefusee_Signalee()
		{
			using (Poste p = new Poste())
			{
				// A statement on a table that does not exist gives false from doREQ_ACT instead of
				// an exception.
				Assert.False(new AccesBD().doREQ_ACT("DROP TABLE Inconnue"));
			}
		}

		[Fact]
		public void FichierXml_LectureTestsEtCarteDesConteneurs()
		{
			using (Poste p = new Poste())
			{
				CFichierXml x = new CFichierXml("fichiers.xml", p.Chemin("sys/ref"));
				// Lire gives a DataSet, and its fichier table holds the two entries of
				// sys/ref/fichiers.xml.
				Assert.Equal(2, ((DataSet)x.Lire()).Tables["fichier"].Rows.Count);
				Assert.True(x.PathFicIsXml(p.Chemin("sys/ref/fichiers.xml")));
				Assert.False(x.PathFicIsXml(p.Chemin("sys/ref/lieuact.txt")));
				// FicIsXml gives false for an argument that is not an XML reader, here a plain
				// string.
				Assert.False(x.FicIsXml("pas un lecteur"));
				Assert.True(new CFichierXml("fichiers.xml", p.Chemin("sys/ref")).XTR.Read());

				File.WriteAllText(p.Chemin("imbrique.xml"), XmlImbrique);
				CFichierXml[] tElem = new CFichierXml().DecrypteurXml(p.Chemin("imbrique.xml"), 6);
				// Each entry is read as name:container:type:attributes. Type joins a role and a
				// depth: Base0 for the root, Table1 under it, Champ2 under a table, and Champ1 for
				// suite, which sits directly under the root. Attributes hold only the attribute
				// names (version, id), not their values.
				Assert.Equal(new[] { "racine::Base0:version", "table:racine:Table1:id", "champ:table:Champ2:", "vide:::", "autre:table:Champ2:", "suite:racine:Champ1:" },
					tElem.Select(el => el.NomElem + ":" + el.Conteneur + ":" + el.Type + ":" + el.Attributs));
			}
		}

		[Fact]
		public void FichierZip_CompresseEtDecompresse()
		{
			using (Poste p = new Poste())
			{
				File.WriteAllText(p.Chemin("a.txt"), "A");
				File.WriteAllText(p.Chemin("b.txt"), "B");
				CFichierZip z = new CFichierZip();
				Assert.True(z.ZipFolder(new[] { p.Chemin("a.txt"), p.Chemin("b.txt") }, p.Chemin("ab.zip")));
				// A null file list gives false rather than an exception.
				Assert.False(z.ZipFolder(null, p.Chemin("vide.zip")));
				// Extraction into a folder that does not exist gives false. It succeeds only once
				// sortie has been created.
				Assert.False(z.UnZipToFolder(p.Chemin("ab.zip"), p.Chemin("absent")));
				Directory.CreateDirectory(p.Chemin("sortie"));
				Assert.True(z.UnZipToFolder(p.Chemin("ab.zip"), p.Chemin("sortie")));
				Assert.Equal("AB", File.ReadAllText(p.Chemin("sortie/a.txt")) + File.ReadAllText(p.Chemin("sortie/b.txt")));
			}
		}

		[Fact]
		public void Catalogue_TypesDuDescripteurEtRecherches()
		{
			using (Poste p = new Poste())
			{
				Fichier f = new Fichier();
				// The catalogue holds two treatments. Label 1 maps to extension aaa of type ambp,
				// and rpa maps back to label 0.
				Assert.Equal(2, new Traitement().Traitements.Length);
				string[] tLibelles = f.sGetListeLibelles();
				Assert.Equal("aaa", f.sGetLibExtension(tLibelles[1]));
				Assert.Equal("ambp", f.sGetExtType("aaa"));
				Assert.Equal(tLibelles[0], f.sGetExtLibelle("rpa"));
				// An unknown extension gives the label *.
				Assert.Equal("*", f.sGetExtLibelle("xyz"));
				Assert.Equal("a01.xml", new Traitement().RechAttributs(tLibelles[1]).FichierDescription);

				File.WriteAllText(p.Chemin("imbrique.xml"), XmlImbrique);
				DecryptXml[] tElem = new DecryptXml().DecrypteurXml(p.Chemin("imbrique.xml"), 6);
				// DecryptXml keeps only the name and the container, with the same six distinct
				// names as CFichierXml.
				Assert.Equal(new[] { "racine:", "table:racine", "champ:table", "vide:", "autre:table", "suite:racine" }, tElem.Select(el => el.Nom + ":" + el.Conteneur));
			}
		}

		[Fact]
		public void Formats_LectureFichiersFmtEtImportParFmt()
		{
			using (Poste p = new Poste())
			{
				FormatReader fmt = new FormatReader();
				fmt.LectFmt(FormatReader.LstTypeFmt.Fichier, CFichier.LstTypeFic.Xml, p.Chemin("sys/fmt/a01.xml"));
				// The XML format a01.xml describes 14 fields in its champ table.
				Assert.Equal(14, fmt.DtSet.Tables["champ"].Rows.Count);
				FormatReader sansXml = new FormatReader();
				sansXml.LectFmt(FormatReader.LstTypeFmt.Database, CFichier.LstTypeFic.Indef, null);
				// With a database format, no file type and no path, reading DtSet throws
				// NullReferenceException.
				Assert.Throws<NullReferenceException>(() => sansXml.DtSet);

				fmt.CreationFmtBdd(p.RepTravail, new[] { "rpa" }, new[] { p.Chemin("sys/fmt/rpa.xml") }, new[] { "champ" });
				string sFmt = p.Chemin("sys/bdfmt/rpa.fmt");
				// Each .fmt line reads name;offset;width;type. Each offset is the previous offset
				// plus its width: NOBS starts at 0 and takes 8 characters, so FINESSJUR starts at
				// 8 and takes 9.
				Assert.Equal(new[] { "NOBS;0;8;Integer", "FINESSJUR;8;9;Char" }, File.ReadLines(sFmt).Take(2));
				// Largeur non numérique : pas de fichier de format tronqué gardé pour la suite
				File.WriteAllText(p.Chemin("largeur.xml"), File.ReadAllText(p.Chemin("sys/fmt/rpa.xml")).Replace("<taille>9</taille>", "<taille>9x</taille>"));
				Assert.Throws<Exception>(() => fmt.CreationFmtBdd(p.RepTravail, new[] { "largeur" }, new[] { p.Chemin("largeur.xml") }, new[] { "champ" }));
				Assert.False(File.Exists(p.Chemin("sys/bdfmt/largeur.fmt")));

				// The data line starts with the 8-character NOBS 00000001, which the import below
				// reads as 1.
				string sDonnees = ImportTests.Fichier(p, "actes.txt", new[] { "00000001" + ImportTests.FichierRpa[0] });
				Directory.CreateDirectory(p.Chemin("sys/bdwks"));
				fmt.SchemaIni(p.RepTravail, sDonnees, ";", sFmt);
				// SchemaIni writes sys/bdwks/schema.ini from the .fmt file, with one colN entry
				// per field and the given separator in Format=Delimited.
				Assert.Contains("col5=IPP Char Width 10", File.ReadAllLines(p.Chemin("sys/bdwks/schema.ini")));
				Assert.Contains("Format=Delimited(;)", File.ReadAllLines(p.Chemin("sys/bdwks/schema.ini")));

				// Fichiers lus sans droit d'écriture : ici tenus ouverts en lecture seule ailleurs
				using (File.Open(sDonnees, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (File.Open(sFmt, FileMode.Open, FileAccess.Read, FileShare.Read))
					new DatabaseOperations(new AccesBD()).ImportFileToBase(p.RepTravail, "", new[] { "TmpFmt" }, new[] { sDonnees }, new[] { sFmt }, new[] { "champ" }, p.Chemin("sys/bdwks"), null);
				// Reading still works while both files are open elsewhere. The imported row holds
				// NOBS 1, IPP P001 and CATPROFINT ME.
				Assert.Equal(new object[] { 1, "P001", "ME" }, p.Table("SELECT NOBS, IPP, CATPROFINT FROM TmpFmt").Rows[0].ItemArray);
			}
		}
	}
}
