using System;
using System.Data;
using System.IO;
using System.Linq;
using FICHSUP_PSY.BDD;
using QUATEVIA.API.PP.UTILS.BD;
using Xunit;

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Le SQL Jet du programme, tel que le substitut le confie à SQLite
	/// </summary>
	public class JetTests
	{
		[Fact]
		public void ImportTexte_LargeurFixeEtDelimite_ColonnesTypeesValeursRognees()
		{
			using (Poste p = new Poste())
			{
				DatabaseOperations oBd = new DatabaseOperations(new AccesBD());
				string sFmt = p.Chemin("sys/fmt/a01.xml");
				string sFixe = ImportTests.Fichier(p, "fixe.txt", new[]
				{
					"00000001123456789987654321A010101202631032026G010101ME     4     0     2     0",
					"00000002123456789987654321A010101202631032026   0302IN    12     3     5     1",
				});
				oBd.ImportFicBDD(p.RepTravail, new[] { "TmpFixe" }, new[] { sFixe }, new[] { sFmt }, new[] { "champ" }, null);
				DataTable dt = p.Table("SELECT * FROM TmpFixe ORDER BY NOBS");
				Assert.Equal(typeof(int), dt.Columns["NOBS"].DataType);
				Assert.Equal(typeof(string), dt.Columns["NOSECTEUR"].DataType);
				Assert.Equal(new object[] { 2, "IN", DBNull.Value, 12 }, new object[] { dt.Rows[1]["NOBS"], dt.Rows[1]["CATPROFINT"], dt.Rows[1]["NOSECTEUR"], dt.Rows[1]["NBActNOL"] });
				// STRING$ : les zones texte vides prennent des espaces à leur largeur
				oBd.MAJChampsNull(p.RepTravail, "TmpFixe", sFmt, "champ", 0, null);
				Assert.Equal("   ", p.Table("SELECT NOSECTEUR FROM TmpFixe WHERE NOBS = 2").Rows[0][0]);

				string sDelimite = ImportTests.Fichier(p, "delimite.txt", new[] { "7|123456789|987654321|A01|01012026|31032026|G01|01|01|ME|1|2|3|4" });
				oBd.ImportFicBDD(p.RepTravail, new[] { "TmpDelimite" }, new[] { sDelimite }, new[] { sFmt }, new[] { "champ" }, "|");
				Assert.Equal(new object[] { 7, "G01", 4 }, p.Table("SELECT NOBS, NOSECTEUR, NbPatL FROM TmpDelimite").Rows[0].ItemArray);
			}
		}

		[Fact]
		public void SelectInto_EtInsertSelect_ColonnesAssocieesParLeurNom()
		{
			using (Poste p = new Poste())
			{
				AccesBD bd = new AccesBD();
				new DatabaseOperations(bd).InsertEnrInBDD("", "aaa", new[] { "NOBS", "NOSECTEUR", "NBActNOL" }, new[] { "", "G01", "3" });
				new DatabaseOperations(bd).InsertEnrInBDD("", "aaa", new[] { "NOBS", "NOSECTEUR", "NBActNOL" }, new[] { "", "G01", "4" });
				Assert.True(bd.doREQ_ACT("SELECT NOSECTEUR, Count(*) AS Nb, Sum(NBActNOL) AS Total INTO Bilan FROM aaa GROUP BY NOSECTEUR"));
				DataTable dt = p.Table("SELECT * FROM Bilan");
				Assert.Equal(new[] { typeof(string), typeof(int), typeof(int) }, dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
				Assert.True(bd.doREQ_ACT("INSERT INTO aaa SELECT Total AS NbPatL, NOSECTEUR AS CATPROFINT, Nb AS NBActL FROM Bilan"));
				Assert.Equal(new object[] { 3, "G01", 2, 7 }, p.Table("SELECT NOBS, CATPROFINT, NBActL, NbPatL FROM aaa WHERE NOBS = 3").Rows[0].ItemArray);
			}
		}

		[Fact]
		public void RequeteRefusee_OuBaseAbsente_Signalees()
		{
			using (Poste p = new Poste())
			{
				AccesBD bd = new AccesBD();
				Assert.False(bd.doREQ_ACT("DROP TABLE Inconnue"));
				Assert.ThrowsAny<Exception>(() => bd.doREQ_SEL_DT("SELECT * FROM Inconnue", "Inconnue"));
				File.Delete(p.Chemin("sys/bd/fichsup.db"));
				Assert.ThrowsAny<Exception>(() => bd.doREQ_SEL_DT("SELECT * FROM Config", "Config"));
				Assert.False(File.Exists(p.Chemin("sys/bd/fichsup.db")));
			}
		}
	}
}
