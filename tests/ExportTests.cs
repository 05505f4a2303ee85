/*
 * Exports the A01 archive to a chosen file and sends it through the e-PMSI client by calling the
 * main window's handlers, then opens the zips it produces in memory. The expected nesting is a
 * basket zip, then an archive zip named finess.year.period.type.zip holding archive.xml, then a
 * data zip holding one text file. Folders are cleared or made unique before each test so that a
 * single file can be asserted.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FICHSUP.Fichiers;
using FICHSUP_PSY.BDD;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Exportation dans un fichier et envoi e-PMSI de l'archive A01
	/// </summary>
	[Collection("Profil")]
	public class ExportTests
	{
		/// <summary>
		/// Calls each handler of the comma-separated list in turn, answering dialogs from
		/// tReponses. After each call it adds the text of label7 to Messages, so both refusals and
		/// the completion text can be asserted.
		/// </summary>
		private static Dialogues Cliquer(string sBouton, params object[] tReponses)
		{
			return Dialogues.SurFenetrePrincipale((f, d) =>
			{
				foreach (string s in sBouton.Split(','))
					Prive.Clic(f, s);
				d.Messages.Add(Prive.Champ<Label>(f, "label7").Text);
			}, tReponses);
		}

		private static ZipArchive Ouvrir(string sZip)
		{
			// The whole file is read into memory, so no handle on the zip stays open once the
			// bytes are read.
			return new ZipArchive(new MemoryStream(File.ReadAllBytes(sZip)));
		}

		private static ZipArchive Ouvrir(ZipArchiveEntry e)
		{
			// The entry is copied to memory so the inner zip can be opened as its own archive.
			MemoryStream ms = new MemoryStream();
			using (Stream s = e.Open()) s.CopyTo(ms);
			return new ZipArchive(ms);
		}

		[Fact]
		public void ExporterDansUnFichier_DeposeLePanierDeLArchive()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 02 ME", "7 0 1 0");
				p.Enregistrer("aaa", "31032026", "G02 01 02 ME", "12 0 1 0");
				// This row ends on 30062026, outside the period being exported, so only the two
				// March rows appear in the data file.
				p.Enregistrer("aaa", "30062026", "G03 01 02 ME", "1 0 1 0");
				// A fresh folder per run makes the exported basket the only file in it.
				string sDossier = Path.Combine(Poste.RepProfil, "export-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(sDossier);
				Dialogues d = Cliquer("btnExportFic_Click", Path.Combine(sDossier, "panier.zip"));
				Assert.Equal("Exportation terminée", d.Messages.Single());
				ZipArchive panier = Ouvrir(Directory.GetFiles(sDossier).Single());
				ZipArchive archive = Ouvrir(panier.Entries.Single(e => e.Name == "123456789.2026.3.ambp.zip"));
				XElement desc = XElement.Load(archive.GetEntry("archive.xml").Open());
				Assert.Equal(new[] { "123456789", "3", "2026", "ambp" }, new[] { "Finess", "Periode", "Annee", "TypeArchive" }.Select(n => desc.Element(n).Value));
				ZipArchive donnees = Ouvrir(archive.GetEntry(desc.Element("DatafileName").Value));
				string[] tLignes = new StreamReader(donnees.Entries.Single().Open()).ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				// Each line puts the FINESS juridique, the FINESS géographique, A01, the two
				// dates, then the sector and codes without spaces. Each count is right-aligned in
				// six characters, so 7 becomes five spaces then 7.
				Assert.Equal(new[]
				{
					"123456789987654321A010101202631032026G010102ME     7     0     1     0",
					"123456789987654321A010101202631032026G020102ME    12     0     1     0",
				}, tLignes);
			}
		}

		[Fact]
		public void Exporter_RepertoireDeTravailOuPeriodeVide_Refuse()
		{
			using (Poste p = new Poste())
			{
				string sDossier = Path.Combine(Poste.RepProfil, "export-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(sDossier);
				// The first answer is a path inside the working folder and is refused. The second
				// is accepted, but table aaa has no data, so nothing is written.
				Dialogues d = Cliquer("btnExportFic_Click,btnExportFic_Click", p.Chemin("panier.zip"), Path.Combine(sDossier, "panier.zip"));
				Assert.Contains("Vous ne pouvez pas enregistrer le fichier dans ce répertoire", d.Messages[0]);
				Assert.Contains("Fichier aaa vide", d.Messages[1]);
				Assert.Empty(Directory.GetFiles(sDossier));
			}
		}

		private static string Depot()
		{
			// The deposit folder is deleted first, so the basket found by GetFiles can only come
			// from this test.
			string sDepot = Path.Combine(Poste.RepApplication, "depot-epmsi");
			if (Directory.Exists(sDepot)) Directory.Delete(sDepot, true);
			return sDepot;
		}

		[Fact]
		public void EnvoiEPmsi_PanierTransmisEtArchiveSauvegardee()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 02 ME", "7 0 1 0");
				string sDepot = Depot();
				Dialogues d = Cliquer("btnePOP_Click", Dialogues.Saisir("OK", "txtIdentifiant", "etab", "txtMotDePasse", "secret"));
				// The login dialog consumed the identifier and password answer. Without them the
				// transmission would stop before depositing anything.
				Assert.Equal(0, d.ReponsesRestantes);
				ZipArchive panier = Ouvrir(Directory.GetFiles(sDepot).Single());
				Assert.Contains(panier.Entries, e => e.Name == "123456789.2026.3.ambp.zip");
				// A copy of the archive is also kept in Sauvegarde, under the archive name
				// followed by an underscore.
				Assert.StartsWith("123456789.2026.3.ambp_", Path.GetFileName(Directory.GetFiles(p.Chemin("Sauvegarde")).Single()));
			}
		}

		[Fact]
		public void LargeurFixe_TypeAutreQueTexteOuEntierRefuse()
		{
			using (Poste p = new Poste())
			{
				p.Enregistrer("aaa", "31032026", "G01 01 02 ME", "7 0 1 0");
				CFichierText f = new CFichierText();
				using (StreamWriter sw = new StreamWriter(p.Chemin("reel.txt")))
				{
					// AVG yields a value that is neither text nor integer, so the fixed-width
					// writer raises Type de données incompatible.
					Exception e = Assert.Throws<Exception>(() => f.RemplirFichierFixe(p.RepTravail, sw, "aaa", "SELECT NOSECTEUR, AVG(NBActNOL) AS Moyenne FROM aaa GROUP BY NOSECTEUR", new[] { 5, 4 }, 0));
					Assert.Equal("Type de données incompatible", e.Message);
				}
			}
		}
	}
}
