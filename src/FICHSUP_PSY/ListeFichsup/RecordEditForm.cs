/*
 * Dialog whose input fields are generated from an XML format description, and which checks and
 * stores one fixed-width record in a Jet database. The constructor reads the field names, labels
 * and widths from the format, and reads the FINESS codes and period dates from the parameter
 * table. It creates a label and a textbox for each field from index 6 on. In update mode it loads
 * the stored row into them. btnOK_Click assembles every value, validates the padded record, checks
 * uniqueness for the period, then inserts or updates.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using FICHSUP_PSY.BDD;
using FICHSUP_PSY.Format;
using FICHSUP_PSY.Interface_graphique;
using FICHSUP_PSY.metier;

namespace FICHSUP_PSY.ListeFichsup
{
	/// <summary>
	/// Fenêtre de saisie d'un enregistrement A01 (table aaa) : l'utilisateur renseigne le secteur,
	/// le lieu, la nature, la catégorie professionnelle et les quatre compteurs ; les FINESS, le
	/// format et les dates de la période viennent du paramétrage.
	/// </summary>
	public class RecordEditForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnAnnuler;

		#region Variables
		// Position dans le format du premier champ saisi (N° de secteur)
		private const int iPremierChampSaisi = 6;
		private CMetier m_CMetier;
		private DatabaseOperations m_CtrtBd;
		private string sPathApp;
		private string sNomTable;
		private string sNomRef;
		private string sChaineConnexion;
		private string sIdentifiant;
		private ISaisie.eRetourTrt TypeTrt;
		/// <summary>
		/// One row per format field, in record order. Row i matches sListChamps[i], tTailles[i] and
		/// txtChamps[i], and every loop here relies on that.
		/// </summary>
		private DataTable dtFormat;
		private string[] sListChamps;
		private int[] tTailles;
		private string sFinessJ;
		private string sFinessG;
		private string[] sDates;
		/// <summary>
		/// Only indexes from iPremierChampSaisi on are filled. Lower slots stay null because their
		/// values come from the identifier and the parameters, not from the user.
		/// </summary>
		private TextBox[] txtChamps;
		#endregion

		public RecordEditForm(string sPathApp, DataRow rowAttrib, string sIdentifiant, int iCurrentRowIndex, ISaisie.eRetourTrt TypeTrt)
		{
			InitializeComponent();

			FICHSUP_PSY.Classe.Util parametrageUtil = new FICHSUP_PSY.Classe.Util();
			m_CMetier = parametrageUtil._oMet;
			m_CtrtBd = parametrageUtil._oTrtBD;
			FormatReader fmt = new FormatReader();

			this.sPathApp = sPathApp;
			this.sIdentifiant = sIdentifiant;
			this.TypeTrt = TypeTrt;
			// The path is the application path concatenated with the bd setting, with no separator
			// added, so sPathApp must already end with one.
			this.sChaineConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source=" + sPathApp + ConfigurationManager.AppSettings["bd"];

			// Colonne 1 du fichier des types : la table, colonne 3 : la clé du format
			sNomTable = rowAttrib.ItemArray[1].ToString();
			sNomRef = sPathApp + ConfigurationManager.AppSettings[rowAttrib.ItemArray[3].ToString()];
			dtFormat = fmt.ReadXmlToDatatable(sNomRef, "champ");
			sListChamps = m_CMetier.RecupListNomChamps(dtFormat, 6);
			string[] sLibelles = m_CMetier.RecupListNomChamps(dtFormat, 5);
			tTailles = m_CMetier.RecupListTailleChamps(dtFormat, 0);

			sFinessJ = m_CtrtBd.RechBDDParamByNom("FINESSJ");
			sFinessG = m_CtrtBd.RechBDDParamByNom("FINESSG");
			// sDates[0] and sDates[1] are later stored as DATEDEBUT and DATEFIN and used in the
			// uniqueness condition.
			sDates = m_CMetier.TrPeriodeToDate(m_CtrtBd.RechBDDParamByNom("Periode"), m_CtrtBd.RechBDDParamByNom("Annee"), null);

			// Une étiquette et une zone de saisie par champ saisi, libellées d'après le format
			txtChamps = new TextBox[sListChamps.Length];
			for (int i = iPremierChampSaisi; i < sListChamps.Length; i++)
			{
				// Rows are stacked 30 pixels apart from y=16. For example, field 8 is the third
				// input and sits at 16 + 2*30 = 76.
				int iLigne = 16 + (i - iPremierChampSaisi) * 30;
				Label lbl = new Label();
				lbl.Location = new System.Drawing.Point(16, iLigne);
				lbl.Size = new System.Drawing.Size(300, 23);
				lbl.Text = sLibelles[i];
				txtChamps[i] = new TextBox();
				txtChamps[i].Name = "txt" + sListChamps[i];
				txtChamps[i].Location = new System.Drawing.Point(320, iLigne);
				txtChamps[i].Size = new System.Drawing.Size(80, 20);
				// Capping the input at the format width keeps each padded field at exactly that
				// width when btnOK_Click builds the record.
				txtChamps[i].MaxLength = tTailles[i];
				txtChamps[i].TabIndex = i - iPremierChampSaisi;
				// Integer fields start at 0. In update mode the stored values overwrite this
				// below.
				if (dtFormat.Rows[i]["type"].ToString() == "Integer")
				{
					txtChamps[i].Text = "0";
				}
				this.Controls.Add(lbl);
				this.Controls.Add(txtChamps[i]);
			}

			if (TypeTrt == ISaisie.eRetourTrt.MiseAJour)
			{
				DataRow drEnr = m_CtrtBd.ChgtMAJ(sChaineConnexion, sNomTable, sIdentifiant);
				for (int i = iPremierChampSaisi; i < sListChamps.Length; i++)
				{
					// Stored column i fills field i, so the table's columns must follow the
					// format's field order.
					txtChamps[i].Text = drEnr[i].ToString().Trim();
				}
				this.Text = "Mise à jour : " + rowAttrib.ItemArray[0];
			}
			else
			{
				this.Text = "Nouvel enregistrement : " + rowAttrib.ItemArray[0];
			}
		}

		#region Code généré par le Concepteur Windows Form
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnAnnuler = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(200, 264);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 23);
			this.btnOK.TabIndex = 20;
			this.btnOK.Text = "Enregistrer";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnAnnuler
			// 
			this.btnAnnuler.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnAnnuler.Location = new System.Drawing.Point(304, 264);
			this.btnAnnuler.Name = "btnAnnuler";
			this.btnAnnuler.Size = new System.Drawing.Size(96, 23);
			this.btnAnnuler.TabIndex = 21;
			this.btnAnnuler.Text = "Annuler";
			// 
			// RecordEditForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(230)))), ((int)(((byte)(150)))));
			this.CancelButton = this.btnAnnuler;
			this.ClientSize = new System.Drawing.Size(416, 304);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnAnnuler);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RecordEditForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Contrôle puis enregistre la saisie ; en cas de refus la fenêtre reste ouverte.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			FormatReader fmt = new FormatReader();
			try
			{
				// Slots 0 to 5 come from the identifier, the parameters, the A01 type code and the
				// period dates, matching the fields below iPremierChampSaisi.
				string[] sListVal = new string[sListChamps.Length];
				sListVal[0] = sIdentifiant;
				sListVal[1] = sFinessJ;
				sListVal[2] = sFinessG;
				sListVal[3] = "A01";
				sListVal[4] = sDates[0];
				sListVal[5] = sDates[1];
				for (int i = iPremierChampSaisi; i < sListChamps.Length; i++)
				{
					sListVal[i] = txtChamps[i].Text.Trim();
				}

				// Contrôle de l'enregistrement à largeur fixe d'après le format
				string sEnr = "";
				// Integers are right-aligned with leading spaces and text is left-aligned with
				// trailing spaces. For example, a 4-wide Integer 12 becomes "  12" and a 4-wide
				// text AB becomes "AB  ".
				for (int i = 0; i < sListChamps.Length; i++)
				{
					if (dtFormat.Rows[i]["type"].ToString() == "Integer")
						sEnr += sListVal[i].PadLeft(tTailles[i]);
					else
						sEnr += sListVal[i].PadRight(tTailles[i]);
				}
				fmt.SaisieValide(sPathApp, sNomRef, sEnr);

				// Une seule saisie par secteur, lieu, nature et catégorie sur la période
				string[] sListUnique = new string[] { "NOSECTEUR", "LIEUACT", "NATURACT", "CATPROFINT" };
				string[] sListValUnique = new string[sListUnique.Length];
				for (int i = 0; i < sListUnique.Length; i++)
				{
					// Each key value is found by name, so the four key columns may sit anywhere in
					// the format. A name absent from the format gives index -1, which throws and
					// is shown as a warning.
					sListValUnique[i] = sListVal[Array.IndexOf(sListChamps, sListUnique[i])];
				}
				// The condition joins the table to Config on both FINESS codes and limits the
				// check to the current period's start and end dates.
				string sCondition = " WHERE " + sNomTable + ".FINESSGEO = Config.FINESSG AND "
					+ sNomTable + ".FINESSJUR = Config.FINESSJ AND "
					+ sNomTable + ".DATEDEBUT = '" + sDates[0] + "' AND "
					+ sNomTable + ".DATEFIN = '" + sDates[1] + "'";
				m_CMetier.TestUnicite(sChaineConnexion, sListUnique, sListValUnique, sNomTable, "Config", sCondition, sIdentifiant, sDates);

				if (TypeTrt == ISaisie.eRetourTrt.Nouveau)
				{
					m_CtrtBd.InsertEnrInBDD(sChaineConnexion, sNomTable, sListChamps, sListVal);
				}
				else
				{
					// L'enregistrement relu en base reçoit les valeurs saisies (colonnes 1 et suivantes)
					DataRow drEnr = m_CtrtBd.ChgtMAJ(sChaineConnexion, sNomTable, sIdentifiant);
					// Slot 0, the identifier, is dropped, so Remplissage receives the values of
					// columns 1 onward. With 10 fields, sSaisie holds sListVal[1] to sListVal[9].
					string[] sSaisie = new string[sListVal.Length - 1];
					Array.Copy(sListVal, 1, sSaisie, 0, sSaisie.Length);
					drEnr = m_CtrtBd.Remplissage(drEnr, sSaisie);
					// The values written are read back from the filled row rather than taken from
					// the raw input.
					for (int i = 1; i < sListChamps.Length; i++)
					{
						sListVal[i] = drEnr[i].ToString();
					}
					// The update targets the row whose NOBS equals sIdentifiant.
					m_CtrtBd.UpdateEnrInBDD(sChaineConnexion, sNomTable, sListChamps, sListVal, "NOBS", sIdentifiant);
				}
				this.DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception exc)
			{
				// GetBaseException shows the innermost message, so a wrapped validation or
				// database error keeps its original text.
				MessageBox.Show(exc.GetBaseException().Message, "Avertissement", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
