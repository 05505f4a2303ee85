/*
 * Drives the A01 entry screens from the main window's edit button. The list and the record form
 * are answered with Action<Form> values, and Yes/No questions with button texts, in the order they
 * appear. Selectionner and Dialogues.Cliquer post their clicks, so the list is not served again
 * until the posted handler has run. Every test ends with LireListe, whose close lets the main
 * window close and Executer return.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using FICHSUP_PSY.BDD;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Saisie des enregistrements A01 : liste, ajout, mise à jour, suppression, report et refus
	/// </summary>
	[Collection("Profil")]
	public class SaisieTests
	{
		/// <summary>
		/// Ouvre la liste par le bouton Saisir de la fenêtre principale
		/// </summary>
		private static Dialogues Saisir(params object[] tReponses)
		{
			// Dialogues answers only modal, visible windows, so every window this handler opens
			// must be modal to be served.
			return Dialogues.SurFenetrePrincipale((f, d) => Prive.Clic(f, "btnEdit_Click"), tReponses);
		}

		private static Action<Form> Selectionner(int iLigne, string sBouton)
		{
			return f =>
			{
				// In these tests the grid shows G02 before G01, so row 0 is the G02 record.
				Prive.Champ<DataGrid>(f, "dataGrid1").CurrentRowIndex = iLigne;
				Dialogues.Cliquer(sBouton)(f);
			};
		}

		private static Action<Form> LireListe(Action<DataTable> lecture)
		{
			// Reads the list's private DataTable, then closes the list window.
			return Dialogues.Lire(f => lecture(Prive.Champ<DataTable>(f, "dt")));
		}

		[Fact]
		public void Liste_EnregistrementsDeLaPeriode()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 01 ME", "1 2 3 4");
				p.Enregistrer("aaa", "31032026", "G02 01 01 ME", "1 0 1 0");
				// Only the two records ending 31032026 belong to period 1; the one ending 30062026
				// must not be listed.
				p.Enregistrer("aaa", "30062026", "G03 01 01 ME", "1 0 1 0");
				string[] tSecteurs = null;
				Saisir(LireListe(dt => tSecteurs = dt.Rows.Cast<DataRow>().Select(r => r["NOSECTEUR"].ToString()).ToArray()));
				Assert.Equal(new[] { "G02", "G01" }, tSecteurs);
			}
		}

		[Fact]
		public void Nouveau_AjouteLEnregistrementALaListe()
		{
			using (Poste p = new Poste())
			{
				int iLignes = 0;
				// The posted New click opens the form, which the next answer fills; LireListe then
				// serves the list again once the form closes.
				Dialogues d = Saisir(Dialogues.Cliquer("btnNew_Click"),
					Dialogues.Saisir("Enregistrer", "txtNOSECTEUR", "G09", "txtLIEUACT", "02", "txtNATURACT", "03", "txtCATPROFINT", "PS", "txtNBActNOL", "5", "txtNbPAtNOL", "2"),
					LireListe(dt => iLignes = dt.Rows.Count));
				Assert.Empty(d.Messages);
				Assert.Equal(1, iLignes);
				// Empty count fields are stored as 0, hence 5 0 2 0.
				Assert.Equal(new[] { "G09 02 03 PS 5 0 2 0" }, p.LignesAaa());
				Assert.Equal(1, p.Table("SELECT * FROM aaa WHERE FINESSJUR = '123456789' AND NOFORMAT = 'A01' AND DATEFIN = '31032026'").Rows.Count);
			}
		}

		[Fact]
		public void MettreAJour_ModifieLesComptesDeLaLigneSelectionnee()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 01 ME", "1 2 3 4");
				p.Enregistrer("aaa", "31032026", "G02 01 01 ME", "1 0 1 0");
				// Row 0 is G02, so its NBActNOL goes from 1 to 42 and G01 stays unchanged.
				Saisir(Selectionner(0, "btnUpdate_Click"), Dialogues.Saisir("Enregistrer", "txtNBActNOL", "42"), LireListe(dt => { }));
				Assert.Equal(new[] { "G01 01 01 ME 1 2 3 4", "G02 01 01 ME 42 0 1 0" }, p.LignesAaa());
			}
		}

		[Fact]
		public void Supprimer_OuiEfface_NonGarde()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 01 ME", "1 2 3 4");
				p.Enregistrer("aaa", "31032026", "G02 01 01 ME", "1 0 1 0");
				// The first delete is refused with No and the list is served again; the second, on
				// the same row 0, is confirmed with Yes and removes G02.
				Saisir(Selectionner(0, "btnDelete_Click"), "No", Selectionner(0, "btnDelete_Click"), "Yes", LireListe(dt => { }));
				Assert.Equal(new[] { "G01 01 01 ME 1 2 3 4" }, p.LignesAaa());
			}
		}

		[Fact]
		public void Ouverture_ReporteLaPeriodePrecedente_SurOui()
		{
			// With period 2, the records ending 31032026 are those of the previous quarter.
			using (Poste p = new Poste(sPeriode: "2"))
			{
				p.Enregistrer("aaa", "31032026", "G01 01 01 ME", "1 2 3 4");
				p.Enregistrer("aaa", "31032026", "G02 02 03 ED", "1 0 1 0");
				int iLignes = -1;
				Saisir("No", LireListe(dt => iLignes = dt.Rows.Count));
				Assert.Equal(0, iLignes);
				Assert.Equal(2, p.LignesAaa().Count);
				Dialogues d = Saisir("Yes", LireListe(dt => iLignes = dt.Rows.Count));
				Assert.Equal(2, iLignes);
				// Messages records multi-button questions too, so the carry-over question is the
				// only message box shown.
				Assert.Contains("Des enregistrements du trimestre précédent ont été trouvés", d.Messages.Single());
				DataTable dt2 = p.Table("SELECT NOBS, NOSECTEUR FROM aaa WHERE DATEFIN = '30062026' ORDER BY NOBS");
				// The copies end on 30062026 and take NOBS 3 and 4, after the existing 1 and 2.
				Assert.Equal(new object[] { 3, "G01", 4, "G02" }, dt2.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).ToArray());
				Assert.Equal(4, p.LignesAaa().Count);
			}
		}

		[Fact]
		public void Saisie_ObligatoireNumeriqueEtUnicite_Refusees()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 01 ME", "1 2 3 4");
				// The form stays open after each refused save and keeps what was typed, so each
				// later answer only changes the fields the next check needs.
				Dialogues d = Saisir(Dialogues.Cliquer("btnNew_Click"),
					Dialogues.Saisir("Enregistrer", "txtLIEUACT", "01", "txtNATURACT", "01", "txtCATPROFINT", "ME"),
					Dialogues.Saisir("Enregistrer", "txtNOSECTEUR", "G01", "txtNBActL", "1x"),
					Dialogues.Saisir("Enregistrer", "txtNBActL", "1"),
					Dialogues.Saisir("Annuler"),
					LireListe(dt => { }));
				Assert.Equal(3, d.Messages.Count);
				// Position 46 follows the number, prefix, format and two dates: 8 + 18 + 3 + 8 + 8
				// = 45; the empty sector shows as three spaces.
				Assert.Contains("N° de secteur | position 46 | valeur [   ] | zone obligatoire non renseignée", d.Messages[0]);
				// Sector 3, then place, nature and category at 2 each, then NBActNOL at 6 put
				// NBActL at 61; its value is right-aligned in six characters.
				Assert.Contains("Nombre d'actes libéraux | position 61 | valeur [    1x] | la zone doit être numérique", d.Messages[1]);
				Assert.StartsWith("Un enregistrement est déjà saisi pour les lettre-clés suivantes", d.Messages[2]);
				Assert.Equal(new[] { "G01 01 01 ME 1 2 3 4" }, p.LignesAaa());
			}
		}

		[Fact]
		public void Saisir_SansFiness_Refuse()
		{
			using (Poste p = new Poste(sFinessJ: ""))
			{
				Dialogues d = Saisir();
				// No answers are queued, so the edit button must stop before any list opens.
				Assert.Contains("Importation annulée : Veuillez saisir le N° FINESS Juridique.", d.Messages.Last());
			}
		}
	}
}
