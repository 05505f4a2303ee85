/*
 * Dialog that sets the working folder and the backup folder, plus a flag for showing itself at
 * startup. The constructor fills the fields from saved settings, falling back to defaults when
 * they are empty. The two browse buttons share one folder dialog. btnOK_Click copies the
 * application's sys tree into the working folder when needed, saves everything and closes with OK.
 * Annuler closes with Cancel and saves nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Quatevia.Commun.ParametrageRepertoire;

namespace FICHSUP_PSY.Interface_graphique
{
	/// <summary>
	/// Paramétrage des répertoires de travail et de sauvegarde.
	/// </summary>
	public class FrmParam : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblTravail;
		private System.Windows.Forms.TextBox txtTravail;
		private System.Windows.Forms.Button btnTravail;
		private System.Windows.Forms.Label lblSauvegarde;
		private System.Windows.Forms.TextBox txtSauvegarde;
		private System.Windows.Forms.Button btnSauvegarde;
		private System.Windows.Forms.CheckBox chkAfficheParam;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnAnnuler;
		private System.Windows.Forms.FolderBrowserDialog DlgRepertoire;

		public FrmParam()
		{
			InitializeComponent();

			// Le répertoire de travail proposé par défaut est celui du profil de l'utilisateur
			txtTravail.Text = Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail;
			if (txtTravail.Text == string.Empty)
			{
				txtTravail.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QUATEVIA", "Fichsup_PSY");
			}
			txtSauvegarde.Text = Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireSauvegarde;
			if (txtSauvegarde.Text == string.Empty)
			{
				// The backup default is built from the working folder text as it stands after the
				// fallback above. For example, a working folder C:\W gives C:\W\Sauvegarde.
				txtSauvegarde.Text = Path.Combine(txtTravail.Text, "Sauvegarde");
			}
			chkAfficheParam.Checked = FICHSUP_PSY.Properties.Settings.Default.AfficheParam;
		}

		#region Code généré par le Concepteur Windows Form
		private void InitializeComponent()
		{
			this.lblTravail = new System.Windows.Forms.Label();
			this.txtTravail = new System.Windows.Forms.TextBox();
			this.btnTravail = new System.Windows.Forms.Button();
			this.lblSauvegarde = new System.Windows.Forms.Label();
			this.txtSauvegarde = new System.Windows.Forms.TextBox();
			this.btnSauvegarde = new System.Windows.Forms.Button();
			this.chkAfficheParam = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnAnnuler = new System.Windows.Forms.Button();
			this.DlgRepertoire = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// lblTravail
			// 
			this.lblTravail.Location = new System.Drawing.Point(16, 16);
			this.lblTravail.Name = "lblTravail";
			this.lblTravail.Size = new System.Drawing.Size(160, 23);
			this.lblTravail.Text = "Répertoire de travail";
			// 
			// txtTravail
			// 
			this.txtTravail.Location = new System.Drawing.Point(176, 16);
			this.txtTravail.Name = "txtTravail";
			this.txtTravail.Size = new System.Drawing.Size(320, 20);
			this.txtTravail.TabIndex = 0;
			// 
			// btnTravail
			// 
			this.btnTravail.Location = new System.Drawing.Point(504, 14);
			this.btnTravail.Name = "btnTravail";
			this.btnTravail.Size = new System.Drawing.Size(32, 23);
			this.btnTravail.TabIndex = 1;
			this.btnTravail.Text = "...";
			this.btnTravail.Click += new System.EventHandler(this.btnTravail_Click);
			// 
			// lblSauvegarde
			// 
			this.lblSauvegarde.Location = new System.Drawing.Point(16, 56);
			this.lblSauvegarde.Name = "lblSauvegarde";
			this.lblSauvegarde.Size = new System.Drawing.Size(160, 23);
			this.lblSauvegarde.Text = "Répertoire de sauvegarde";
			// 
			// txtSauvegarde
			// 
			this.txtSauvegarde.Location = new System.Drawing.Point(176, 56);
			this.txtSauvegarde.Name = "txtSauvegarde";
			this.txtSauvegarde.Size = new System.Drawing.Size(320, 20);
			this.txtSauvegarde.TabIndex = 2;
			// 
			// btnSauvegarde
			// 
			this.btnSauvegarde.Location = new System.Drawing.Point(504, 54);
			this.btnSauvegarde.Name = "btnSauvegarde";
			this.btnSauvegarde.Size = new System.Drawing.Size(32, 23);
			this.btnSauvegarde.TabIndex = 3;
			this.btnSauvegarde.Text = "...";
			this.btnSauvegarde.Click += new System.EventHandler(this.btnSauvegarde_Click);
			// 
			// chkAfficheParam
			// 
			this.chkAfficheParam.Location = new System.Drawing.Point(176, 92);
			this.chkAfficheParam.Name = "chkAfficheParam";
			this.chkAfficheParam.Size = new System.Drawing.Size(320, 24);
			this.chkAfficheParam.TabIndex = 4;
			this.chkAfficheParam.Text = "Afficher ce paramétrage au démarrage";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(336, 136);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnAnnuler
			// 
			this.btnAnnuler.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnAnnuler.Location = new System.Drawing.Point(440, 136);
			this.btnAnnuler.Name = "btnAnnuler";
			this.btnAnnuler.Size = new System.Drawing.Size(96, 23);
			this.btnAnnuler.TabIndex = 6;
			this.btnAnnuler.Text = "Annuler";
			// 
			// FrmParam
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(230)))), ((int)(((byte)(150)))));
			this.CancelButton = this.btnAnnuler;
			this.ClientSize = new System.Drawing.Size(552, 176);
			this.Controls.Add(this.lblTravail);
			this.Controls.Add(this.txtTravail);
			this.Controls.Add(this.btnTravail);
			this.Controls.Add(this.lblSauvegarde);
			this.Controls.Add(this.txtSauvegarde);
			this.Controls.Add(this.btnSauvegarde);
			this.Controls.Add(this.chkAfficheParam);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnAnnuler);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmParam";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Paramétrage des répertoires";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnTravail_Click(object sender, EventArgs e)
		{
			// The dialog opens on the folder already typed. A cancelled dialog leaves the text
			// unchanged.
			DlgRepertoire.SelectedPath = txtTravail.Text;
			if (DlgRepertoire.ShowDialog(this) == DialogResult.OK)
			{
				txtTravail.Text = DlgRepertoire.SelectedPath;
			}
		}

		private void btnSauvegarde_Click(object sender, EventArgs e)
		{
			DlgRepertoire.SelectedPath = txtSauvegarde.Text;
			if (DlgRepertoire.ShowDialog(this) == DialogResult.OK)
			{
				txtSauvegarde.Text = DlgRepertoire.SelectedPath;
			}
		}

		/// <summary>
		/// Crée le répertoire de travail (avec une copie de l'arborescence sys de l'application s'il
		/// n'en a pas) puis enregistre le paramétrage.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// Both paths are trimmed before use and before saving, so spaces typed around a
				// path never reach the settings.
				string sSysTravail = Path.Combine(txtTravail.Text.Trim(), "sys");
				// The copy happens only when the working folder has no sys subfolder, so an
				// existing sys tree is kept as it is. If the copy or a save throws, the message is
				// shown and the dialog stays open.
				if (!Directory.Exists(sSysTravail))
				{
					ParamRepertoire.CopierVersRepertoire(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "sys"), sSysTravail);
				}
				Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail = txtTravail.Text.Trim();
				Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireSauvegarde = txtSauvegarde.Text.Trim();
				Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.Save();
				// The flag goes to the application's own settings, and both settings stores are
				// saved separately.
				FICHSUP_PSY.Properties.Settings.Default.AfficheParam = chkAfficheParam.Checked;
				FICHSUP_PSY.Properties.Settings.Default.Save();
				this.DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
	}
}
