/*
 * Drives the main window Form1 inside Dialogues.Executer. Dialogues answers the dialogs that open
 * with the given responses and collects the message texts in Messages, and Prive reaches private
 * controls and handlers by name. Each test prepares a Poste, changes settings or files before
 * starting, then checks the window title, the saved settings, the Config table or the files.
 * Values read from the form are stored in local variables inside Executer and checked after it
 * returns. The last test calls CMetier directly to check the period arithmetic.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FICHSUP_PSY.metier;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Démarrage, fenêtre principale, paramètres et menus
	/// </summary>
	[Collection("Profil")]
	public class DemarrageTests
	{
		/// <summary>
		/// Show runs the form's load-time code, so the controls are filled before the test reads
		/// them.
		/// </summary>
		private static Form1 Demarrer()
		{
			Form1 f = new Form1();
			f.Show();
			return f;
		}

		[Fact]
		public void PremierDemarrage_ParametrageOK_OuvreLaFenetrePrincipale()
		{
			using (Poste p = new Poste())
			{
				// Removing sys and clearing RepertoireTravail makes the start behave as a first
				// start. The answer then fills txtTravail with the working folder and presses OK.
				Directory.Delete(p.Chemin("sys"), true);
				Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail = "";
				int[] tNb = null;
				Dialogues d = new Dialogues(Dialogues.Saisir("OK", "txtTravail", p.RepTravail));
				d.Executer(() =>
				{
					Form1 f = Demarrer();
					tNb = new[] { "cmbPeriode", "cmbAnnee", "cmbListFic" }.Select(c => Prive.Champ<ComboBox>(f, c).Items.Count).ToArray();
					f.Close();
				});
				Assert.Equal(p.RepTravail, Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail);
				Assert.True(File.Exists(p.Chemin("sys/bd/fichsup.db")));
				// A new base offers 5 periods, 4 years and 2 files.
				Assert.Equal(new[] { 5, 4, 2 }, tNb);
				// Base neuve : le titre réclame le FINESS
				Assert.Contains("FINESS Juridique n'a pas été déterminé", Assert.Single(d.Messages));
			}
		}

		[Fact]
		public void Parametres_EnregistresEnQuittantLesZones_RelusAuDemarrageSuivant()
		{
			using (Poste p = new Poste())
			{
				string sTitre = null;
				object[] tRelu = null;
				Dialogues d = new Dialogues();
				d.Executer(() =>
				{
					Form1 f = Demarrer();
					// The title is built from the FINESS and from period 1 of 2026, which covers
					// January to March.
					Assert.EndsWith("1.0.0 : FINESS : 123456789 Traitement du 01/01/2026 au 31/03/2026", f.Text);
					Prive.Champ<ComboBox>(f, "cmbPeriode").SelectedIndex = 2;
					// Choices are saved when each field is left, so each Leave handler is called
					// after its change.
					Prive.Clic(f, "cmbPeriode_Leave");
					Prive.Champ<ComboBox>(f, "cmbAnnee").Text = "2027";
					Prive.Clic(f, "cmbAnnee_Leave");
					Prive.Champ<RadioButton>(f, "rbtOQN").Checked = true;
					f.Close();
					f = Demarrer();
					sTitre = f.Text;
					tRelu = new object[] { Prive.Champ<ComboBox>(f, "cmbPeriode").SelectedIndex, Prive.Champ<ComboBox>(f, "cmbAnnee").Text, Prive.Champ<RadioButton>(f, "rbtOQN").Checked };
					f.Close();
				});
				Assert.Empty(d.Messages);
				// After a restart, period index 2 and year 2027 are read back. The title then
				// covers 01/01/2027 to 30/06/2027, because periods add up from January.
				Assert.Equal(new object[] { 2, "2027", true }, tRelu);
				// ex-OQN : le titre porte le FINESS géographique
				Assert.EndsWith("FINESS : 987654321 Traitement du 01/01/2027 au 30/06/2027", sTitre);
			}
		}

		[Fact]
		public void Finess_ValideEnregistre_InvalideOuVideEfface()
		{
			using (Poste p = new Poste())
			{
				string sTitre = null, sZone = null, sTitre2 = null;
				bool bOuverte = false;
				Dialogues d = new Dialogues();
				d.Executer(() =>
				{
					Form1 f = Demarrer();
					TextBox txt = Prive.Champ<TextBox>(f, "txtFINESSJ");
					txt.Text = "2A1234567";
					// A valid value is written to Config.FINESSJ and shown in the title.
					Prive.Clic(f, "CtrlFinessJ");
					sTitre = f.Text;
					Assert.Equal("2A1234567", p.Table("SELECT FINESSJ FROM Config").Rows[0][0]);
					// Vidé : le titre ne peut plus être construit, le message s'affiche quand même
					txt.Text = "";
					Prive.Clic(f, "CtrlFinessJ");
					Assert.Equal("", p.Table("SELECT FINESSJ FROM Config").Rows[0][0]);
					Prive.Champ<TextBox>(f, "txtFINESSG").Text = "12";
					Prive.Clic(f, "CtrlFinessG");
					txt.Text = "2C1234567";
					// A refused value clears the field but leaves the window open.
					Prive.Clic(f, "CtrlFinessJ");
					sZone = txt.Text;
					bOuverte = f.Visible;
					txt.Text = "2B1234567";
					Prive.Clic(f, "CtrlFinessJ");
					sTitre2 = f.Text;
					f.Close();
				});
				Assert.Contains("FINESS : 2A1234567 ", sTitre);
				Assert.Equal("", sZone);
				Assert.True(bOuverte);
				// Three refusals give three messages: the empty juridique, the géographique 12 and
				// the juridique 2C1234567. The accepted values 2A1234567 and 2B1234567 give none.
				Assert.Equal(new[] { "juridique.", "géographique.", "juridique." }, d.Messages.Select(m => m.Substring(m.LastIndexOf(' ') + 1)));
				Assert.All(d.Messages, m => Assert.Contains("Format du FINESS incorrect", m));
				// The refused géographique 12 leaves FINESSG empty in Config.
				Assert.Equal(new object[] { "2B1234567", "" }, p.Table("SELECT FINESSJ, FINESSG FROM Config").Rows[0].ItemArray);
				Assert.Contains("FINESS : 2B1234567 ", sTitre2);
			}
		}

		[Fact]
		public void MenuParametrage_EnregistreDansLeProfil()
		{
			using (Poste p = new Poste())
			{
				string sSauvegarde = p.Chemin("Archives");
				Dialogues d = new Dialogues((Action<Form>)(f =>
				{
					// The answer ticks the first check box of the dialog and types the backup
					// folder before pressing OK. The ticked box is expected to end up as
					// AfficheParam true.
					Dialogues.Tous(f).OfType<CheckBox>().First().Checked = true;
					Dialogues.Saisir("OK", "txtSauvegarde", sSauvegarde)(f);
				}));
				d.Executer(() =>
				{
					Form1 f = Demarrer();
					Prive.Appeler(f, "mnuParamRepertoire_Click", f, EventArgs.Empty);
					f.Close();
				});
				Assert.Empty(d.Messages);
				// Enregistré dans le user.config de l'utilisateur
				Assert.Contains(sSauvegarde, File.ReadAllText(Directory.GetFiles(Path.Combine(Poste.RepProfil, "data"), "user.config", SearchOption.AllDirectories).Single()));
				Assert.Equal(sSauvegarde, Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireSauvegarde);
				Assert.True(FICHSUP_PSY.Properties.Settings.Default.AfficheParam);
			}
		}

		[Fact]
		public void Aide_AProposAfficheLaVersion_ManuelOuvert()
		{
			using (Poste p = new Poste())
			{
				string sProduit = null;
				// The handler reads lblProduct from the About dialog while it is open, so the
				// version is checked after Executer returns.
				Dialogues d = new Dialogues(Dialogues.Lire(f => sProduit = Prive.Champ<Label>(f, "lblProduct").Text));
				d.Executer(() =>
				{
					Form1 f = Demarrer();
					Prive.Clic(f, "mnuApropos_Click");
					Prive.Clic(f, "mnuManuel_Click");
					f.Close();
				});
				Assert.EndsWith(" 1.0.0", sProduit);
				// Opening the manual is checked through Poste.JournalXdg, which must end with the
				// path of sys/doc/manuel.html.
				Assert.EndsWith("/sys/doc/manuel.html", File.ReadAllText(Poste.JournalXdg).Trim());
			}
		}

		[Fact]
		public void Quitter_TermineLeProgramme()
		{
			using (Poste p = new Poste())
			{
				bool bFermee = false;
				new Dialogues().Executer(() =>
				{
					Form1 f = new Form1();
					// Application.Run gives the form a message loop. BeginInvoke in Shown posts
					// the menu click so it runs after the window is displayed.
					f.Shown += (s, e) => f.BeginInvoke((Action)(() =>
					{
						Prive.Clic(f, "mnuQuitter_Click");
						bFermee = f.IsDisposed;
						// If the handler did not dispose of the form, Close ends the loop so the
						// test still returns.
						if (!bFermee) f.Close();
					}));
					Application.Run(f);
				});
				Assert.True(bFermee);
			}
		}

		[Fact]
		public void Demarrage_FichierSystemeModifie_Refuse()
		{
			using (Poste p = new Poste())
			{
				// Poste déjà passé à cette version : les références ne sont pas recopiées
				FICHSUP_PSY.Properties.Settings.Default.Version = new Classe.Util()._Version;
				// An extra line in a reference file makes the start refuse with a single
				// corruption message and dispose of the form.
				File.AppendAllText(p.Chemin("sys/ref/lieuact.txt"), "99;Lieu ajouté\n");
				bool bFermee = false;
				Dialogues d = new Dialogues();
				d.Executer(() =>
				{
					// Le chargement appelle Application.Exit, qui ferme la fenêtre ; Mono échoue ensuite
					// à afficher cette fenêtre fermée
					Form1 f = new Form1();
					try { f.Show(); }
					catch (NullReferenceException) { }
					bFermee = f.IsDisposed;
				});
				Assert.True(bFermee);
				Assert.Contains("fichiers systèmes sont corrompus", Assert.Single(d.Messages));
			}
		}

		[Fact]
		public void NouvelleVersion_ReferencesRecopiees_DossierAbsentCree()
		{
			using (Poste p = new Poste())
			{
				// A saved version that differs from the running one makes the start copy the
				// references again. This recreates sys/doc, replaces the altered lieuact.txt
				// without any message and stores the current version.
				FICHSUP_PSY.Properties.Settings.Default.Version = "0.9";
				Directory.Delete(p.Chemin("sys/doc"), true);
				File.AppendAllText(p.Chemin("sys/ref/lieuact.txt"), "99;Lieu ajouté\n");
				Dialogues d = new Dialogues();
				d.Executer(() => Demarrer().Close());
				Assert.Empty(d.Messages);
				Assert.True(File.Exists(p.Chemin("sys/doc/manuel.html")));
				Assert.Equal(new Classe.Util()._Version, FICHSUP_PSY.Properties.Settings.Default.Version);
			}
		}

		[Fact]
		public void Periodes_CumuleesDepuisJanvier_PrecedenteRevientSurLAnneeAvant()
		{
			CMetier m = new CMetier(new AccesBD());
			// Period 2 of 2026 runs from 01012026 to 30062026. Period 0 covers the whole year, and
			// the separator / is placed inside each date.
			Assert.Equal(new[] { "01012026", "30062026" }, m.TrPeriodeToDate("2", "2026", null));
			Assert.Equal(new[] { "01/01/2026", "31/12/2026" }, m.TrPeriodeToDate("0", "2026", "/"));
			// Period 5 has no dates and throws.
			Assert.Equal("Date de début et de fin de période impossibles à calculer", Assert.Throws<Exception>(() => m.TrPeriodeToDate("5", "2026", null)).Message);
			// The period before 1 of 2026 is 4 of 2025, while 3 of 2026 goes back to 2 of 2026.
			Assert.Equal("4;2025", m.CalculTrimPrec("1", "2026"));
			Assert.Equal("2;2026", m.CalculTrimPrec("3", "2026"));
			// A six-digit date, here 150226, that falls between the two bounds is accepted.
			Assert.True(m.ValidDate("01012026", "31032026", "150226"));
		}
	}
}
