/*
 * Drives imports end to end through the main window, and also calls the cutting, period-check and
 * grouping steps directly. Each test builds a fresh Poste and writes its input file into the
 * working folder with Fichier. It then runs Importer, whose extra arguments Dialogues consumes in
 * order as file paths and button answers. Results are checked in the aaa table, the journals and
 * the recorded message texts, with table rows compared as the strings Poste.LignesAaa produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FICHSUP_PSY.BDD;
using FICHSUP_PSY.metier;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Importation des fichiers RPA et A01, et les contrôles sur lesquels elle repose
	/// </summary>
	[Collection("Profil")]
	public class ImportTests
	{
		/// <summary>
		/// Builds one fixed-width act line. The 18-character prefix is the FINESS juridique and
		/// géographique that a default Poste stores. The sector is padded to 3 and the patient to
		/// 10, followed by the date (8), place, nature and category (2 each) and the one-character
		/// liberal flag. The place therefore sits at characters 40 and 41, since 18 + 3 + 10 + 8 =
		/// 39.
		/// </summary>
		public static string Acte(string sSecteur, string sIpp, string sDate, string sLieu, string sNature, string sCategorie, string sLiberal)
		{
			return "123456789987654321" + sSecteur.PadRight(3) + sIpp.PadRight(10) + sDate + sLieu + sNature + sCategorie + sLiberal;
		}

		// Douze actes : une ligne trop courte, un acte hors période et un lieu inconnu
		public static readonly string[] FichierRpa =
		{
			Acte("G01", "P001", "05012026", "01", "01", "ME", " "),
			Acte("G01", "P001", "06012026", "01", "01", "ME", " "),
			Acte("G01", "P002", "07012026", "01", "01", "ME", " "),
			Acte("G01", "P003", "08012026", "01", "01", "ME", "L"),
			Acte("G01", "P003", "09012026", "01", "01", "ME", "L"),
			Acte("G01", "P001", "10022026", "03", "02", "IN", " "),
			Acte("G02", "P004", "11022026", "01", "01", "PS", " "),
			Acte("G02", "P004", "12022026", "01", "01", "PS", "L"),
			Acte("G02", "P005", "31032026", "02", "03", "ED", " "),
			"1234567899876543",
			Acte("G01", "P006", "01042026", "01", "01", "ME", " "),
			Acte("G01", "P007", "16012026", "99", "01", "ME", " "),
		};

		/// <summary>
		/// Expected rows per sector, place, nature and category: non-liberal acts, liberal acts,
		/// non-liberal patients, liberal patients. For G01 01 01 ME, P001 twice and P002 once
		/// without a flag give 3 acts for 2 patients, and P003 twice with L gives 2 acts for 1
		/// patient. The short line, the 01042026 act after the March end and place 99 add nothing.
		/// </summary>
		public static readonly string[] AaaAttendu =
		{
			"G01 01 01 ME 3 2 2 1",
			"G01 03 02 IN 1 0 1 0",
			"G02 01 01 PS 1 1 1 1",
			"G02 02 03 ED 1 0 1 0",
		};

		public static string Fichier(Poste p, string sNom, IEnumerable<string> lignes)
		{
			// Le programme sépare le nom du fichier de son dossier au dernier '\'
			string sChemin = p.RepTravail + @"\" + sNom;
			File.WriteAllLines(sChemin, lignes);
			return sChemin;
		}

		/// <summary>
		/// Importe un fichier par le bouton Importer de la fenêtre principale
		/// </summary>
		public static Dialogues Importer(string sType, params object[] tReponses)
		{
			return Dialogues.SurFenetrePrincipale((f, d) =>
			{
				// The value selects the kind of file, "rpa" for acts or "aaa" for A01 records; the
				// private handler is then called directly, as the button would call it.
				Prive.Champ<ComboBox>(f, "cmbListFic").SelectedValue = sType;
				Prive.Clic(f, "btnImport_Click");
			}, tReponses);
		}

		[Fact]
		public void ImportRpa_ErreursAcceptees_ActesAgregesDansAaa()
		{
			using (Poste p = new Poste())
			{
				string sFichier = Fichier(p, "actes.rpa", FichierRpa);
				// The path answers the open-file dialog, then each Yes answers one multi-button
				// message box; single-OK messages are clicked without using an answer.
				Dialogues d = Importer("rpa", sFichier, "Yes", "Yes");
				Assert.Equal(AaaAttendu, p.LignesAaa());
				// Every stored row carries format A01 and the bounds of quarter 1 of 2026, from
				// the Periode and Annee values the Poste stored.
				Assert.Equal(4, p.Table("SELECT * FROM aaa WHERE NOFORMAT = 'A01' AND DATEDEBUT = '01012026' AND DATEFIN = '31032026'").Rows.Count);
				Assert.Equal("Importation terminée", d.Messages.Last());
				string sJournal = File.ReadAllText(p.Chemin("sys/login/import.txt"));
				// The short line is quoted with its 8-digit number 00000010 in front, as the tenth
				// line of the file.
				Assert.Contains("Ligne N° 10 : 000000101234567899876543", sJournal);
				Assert.Contains("hors période", sJournal);
				// Position 48 counts that 8-digit number: 8 + 18 + 3 + 10 + 8 = 47 characters come
				// before the place.
				Assert.Contains("Lieu de l'acte | position 48 | valeur [99] | code absent", sJournal);
				// The fake xdg-open appends one line per call, so two documents were opened.
				Assert.Equal(2, File.ReadAllLines(Poste.JournalXdg).Length);
			}
		}

		[Fact]
		public void ReImport_RemplacementRefuse_GardeLesEnregistrements()
		{
			using (Poste p = new Poste())
			{
				string sFichier = Fichier(p, "actes.rpa", FichierRpa);
				Importer("rpa", sFichier, "Yes", "Yes");
				string sCles = string.Join(",", p.Table("SELECT NOBS FROM aaa").Rows.Cast<DataRow>().Select(r => r[0]));
				// The third answer, No, refuses the replacement; ReponsesRestantes at 0 proves
				// that the extra question was asked.
				Dialogues d = Importer("rpa", sFichier, "Yes", "Yes", "No");
				Assert.Equal(0, d.ReponsesRestantes);
				// Unchanged NOBS keys show the rows were neither deleted nor inserted again.
				Assert.Equal(sCles, string.Join(",", p.Table("SELECT NOBS FROM aaa").Rows.Cast<DataRow>().Select(r => r[0])));
				Assert.Equal(AaaAttendu, p.LignesAaa());
			}
		}

		[Fact]
		public void ImportA01_AjouteSesLignesAAaa()
		{
			using (Poste p = new Poste())
			{
				// Each line holds the FINESS prefix, A01, start and end dates, sector, place,
				// nature, category and four counts right-aligned in six characters.
				string sFichier = Fichier(p, "export.ambp", new[]
				{
					"123456789987654321A010101202631032026G050101ME     4     0     2     0",
					"123456789987654321A010101202631032026G050302IN    12     3     5     1",
				});
				// Only the path is queued, so any Yes/No question would hit an empty queue and
				// fail the test.
				Dialogues d = Importer("aaa", sFichier);
				Assert.Equal(new[] { "G05 01 01 ME 4 0 2 0", "G05 03 02 IN 12 3 5 1" }, p.LignesAaa());
				Assert.Equal("Importation terminée", d.Messages.Last());
			}
		}

		[Fact]
		public void Import_AnnuleOuFinessInvalide_RienNEstImporte()
		{
			using (Poste p = new Poste())
			{
				Assert.Equal("Importation annulée", Importer("rpa", "Cancel").Messages.Single());
				// A five-digit géographique number stops the import before the file dialog, so no
				// answer is queued.
				new DatabaseOperations(new AccesBD()).CopieDataToBDD("FINESSG", "98765");
				Assert.Contains("Veuillez saisir le N° FINESS Géographique.", Importer("rpa").Messages.Single());
				Assert.Empty(p.LignesAaa());
			}
		}

		[Fact]
		public void DecoupageEtPeriode_RognentLesLignesLongues_EcartentVidesEtDatesErronees()
		{
			using (Poste p = new Poste())
			{
				CMetier m = new CMetier(new AccesBD());
				string sFmt = p.Chemin("sys/fmt/rpa.xml"), sLog = p.Chemin("log.txt");
				string sActe = "00000001" + FichierRpa[0];
				// The lines already carry their 8-digit number: the first is too long, the second
				// blank, and the third is dated 32 January, which does not exist.
				string sEntree = Fichier(p, "seq.txt", new[] { sActe + "suite", "  ", "00000003" + FichierRpa[0].Replace("05012026", "32012026") });
				int iLu, iOK, iKO;
				m.DecoupFic(p.RepTravail, "Test", sEntree, p.Chemin("decoupe.txt"), sLog, sFmt, "champ", "taille", out iLu, out iOK, out iKO);
				Assert.Equal(new[] { 3, 2, 1 }, new[] { iLu, iOK, iKO });
				// The long line is cut back to the format width, dropping the trailing suite.
				Assert.Equal(sActe, File.ReadAllLines(p.Chemin("decoupe.txt"))[0]);
				m.CompParamFic(p.RepTravail, p.Chemin("decoupe.txt"), p.Chemin("periode.txt"), sLog, "Test", sFmt, "champ", "libelle", "Date de l'acte", "taille", out iLu, out iOK, out iKO, true);
				// The check on Date de l'acte reads the two kept lines and rejects the impossible
				// date.
				Assert.Equal(new[] { 2, 1, 1 }, new[] { iLu, iOK, iKO });
				Assert.Equal(new[] { sActe }, File.ReadAllLines(p.Chemin("periode.txt")));
				string sJournal = File.ReadAllText(sLog);
				Assert.Contains("Ligne N° 2 : ligne vide", sJournal);
				Assert.Contains("Ligne N° 2 : Enregistrement erroné", sJournal);
			}
		}

		[Fact]
		public void Regroupement_SommeDesDoublonsPlafonneeALaLargeur()
		{
			using (Poste p = new Poste())
			{
				AccesBD bd = new AccesBD();
				DatabaseOperations oBd = new DatabaseOperations(bd);
				// SELECT INTO gives Source the aaa columns, so Enregistrer can fill it with the
				// same field list.
				Assert.True(bd.doREQ_ACT("SELECT * INTO Source FROM aaa"));
				p.Enregistrer("Source", "31032026", "G01 01 01 ME", "600000 1 2 0");
				// Same key twice: 600000 + 500000 = 1100000 needs seven digits, so the sum stops
				// at 999999, while the other counts add to 2, 4 and 0.
				p.Enregistrer("Source", "31032026", "G01 01 01 ME", "500000 1 2 0");
				Dialogues d = new Dialogues();
				// No answers are queued, so only single-OK messages can appear without failing the
				// test.
				d.Executer(() => oBd.GroupTable(p.RepTravail, "Source", "aaa", "champ", p.Chemin("sys/fmt/a01.xml"), p.Chemin("doublons.txt"), 6, 0));
				Assert.Equal(new[] { "G01 01 01 ME 999999 2 4 0" }, p.LignesAaa());
				Assert.Contains("nb d'occurences trouvées : 2", File.ReadAllText(p.Chemin("doublons.txt")));
				Assert.Contains("2 enregistrement(s) correct(s) récupérés(s) => 1 enregistrement(s) importé(s)", d.Messages.Single());
			}
		}
	}
}
