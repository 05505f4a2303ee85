/*
 * Shows a fixed "about" dialog. When the form loads, it asks the business object taken from a new
 * Util instance for version data, then fills the product label with the application's product name
 * and that version, and puts fixed support text in the reference label. The OK button is both the
 * accept and the cancel button, so Enter, Escape and a click all close the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Configuration;
using FICHSUP_PSY.metier;
using FICHSUP_PSY.Classe;

namespace nsApropos
{
	/// <summary>
	/// affiche des informations sur le programme...
	/// </summary>
	public class Apropos : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lbRef;
		private System.Windows.Forms.Label lblProduct;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox1;

		private string _sPathApp;

		private System.ComponentModel.Container components = null;
		private CMetier metier;
		private Util _utilc;

		/// <summary>
		/// The path is kept as given and only used later, when the load handler passes it to
		/// InfoCfg.
		/// </summary>
		public Apropos(string sPathApp)
		{
			InitializeComponent();
			_sPathApp = sPathApp;
			_utilc = new Util();
			metier = _utilc._oMet;
		}

		/// <summary>
		/// The designer container is disposed only on explicit disposal; the base form then
		/// releases its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Apropos));
			this.btnOK = new System.Windows.Forms.Button();
			this.lbRef = new System.Windows.Forms.Label();
			this.lblProduct = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOK.Location = new System.Drawing.Point(408, 296);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lbRef
			// 
			this.lbRef.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lbRef.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbRef.Location = new System.Drawing.Point(16, 80);
			this.lbRef.Name = "lbRef";
			this.lbRef.Size = new System.Drawing.Size(208, 184);
			this.lbRef.TabIndex = 3;
			this.lbRef.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblProduct
			// 
			this.lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblProduct.ForeColor = System.Drawing.Color.Navy;
			this.lblProduct.Location = new System.Drawing.Point(40, 272);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(336, 40);
			this.lblProduct.TabIndex = 4;
			this.lblProduct.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(16, 8);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(100, 63);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox2.TabIndex = 5;
			this.pictureBox2.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(280, 80);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(184, 184);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 6;
			this.pictureBox1.TabStop = false;
			// 
			// Apropos
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(230)), ((System.Byte)(150)));
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(504, 334);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lbRef);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Apropos";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "A propos";
			this.Load += new System.EventHandler(this.Apropos_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// sortie de la boite de dialogue
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// chargement des informations
		/// </summary>
		private void Apropos_Load(object sender, System.EventArgs e)
		{
			FileInfo fi = new FileInfo(Application.ExecutablePath);
			string sVersion;
			string sSignature;


			// Version and signature are read from the file named by the "cfg" setting, appended
			// to the executable's folder.
			metier.InfoCfg(_sPathApp, out sVersion, out sSignature,fi.DirectoryName + ConfigurationManager.AppSettings["cfg"]);

			lbRef.Text = "Pour tout problème concernant ce logiciel, veuillez contacter le support technique de l'QUATEVIA par téléphone au 01 23 45 67 89 ou par courrier electronique à: support@editeur.example";
								  
			// For example, a product "X" and version "2.1" give "X 2.1".
			lblProduct.Text = Application.ProductName + " " + sVersion;
		}
	}
}
