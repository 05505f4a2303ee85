/*
 * Runs a Windows Forms window that collects two establishment identifiers, a status, a period and
 * a year, imports or hand-enters records into a local database, and exports them as a fixed-width
 * file packed into a signed zip. The export either goes into a folder the user picks or is
 * transmitted and then backed up. On load it checks the working folders, takes its helpers from
 * Util, checks that the configured files exist and match a signature, then fills the controls and
 * restores them from stored parameters. Each parameter control writes its value to the database
 * when it changes or loses focus. The import, edit and export handlers read those stored values
 * back, and both export paths build their archive through EnvEpop.
 */
using System;
using System.Windows.Forms;
using FICHSUP_PSY;
using UtilPOP;
using System.IO;
using System.Data;
using Quatevia.ePOP3;
using Quatevia.ePOP3.Interface.Client;
using System.Configuration;
using System.Diagnostics;
using FICHSUP_PSY.Classe;
using FICHSUP_PSY.BDD;
using FICHSUP_PSY.metier;
using FICHSUP_PSY.Interface_graphique;
using FICHSUP_PSY.Format;
using FICHSUP.Fichiers;
using ePOP;

namespace FICHSUP_PSY
{
	/// <summary>
	/// Description résumée de Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds the controls only. m_oMet, m_oTrtBD and the folder fields stay null until
		/// Form1_Load assigns them.
		/// </summary>
		public Form1()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
		}
		private System.Windows.Forms.MainMenu mnPrincipal;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbPeriode;
		private System.Windows.Forms.MenuItem mnuFichier;
		private System.Windows.Forms.MenuItem mnuQuitter;
		private System.Windows.Forms.Button btnePOP;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cmbAnnee;
		private System.Windows.Forms.TextBox txtFINESSG;
		private System.Windows.Forms.TextBox txtFINESSJ;
		private System.Windows.Forms.Button btnSaisir;
		private System.Windows.Forms.MenuItem mnuAide;
		/// <summary>
		/// OpenFicImp and SaveFicExp are reused across clicks, and each handler sets their
		/// directory, filter and title again before showing them.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog OpenFicImp;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cmbListFic;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.RadioButton rbtImport;
		private System.Windows.Forms.RadioButton rbtSaisie;
		private System.Windows.Forms.GroupBox grpTrt;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox grpSaisie;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox grpImport;
		private System.Windows.Forms.GroupBox grpExport;
		private System.Windows.Forms.Button btnQuitter;
		private System.Windows.Forms.GroupBox grpParam;
		private System.Windows.Forms.GroupBox grpFiness;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton rbtDGF;
		private System.Windows.Forms.RadioButton rbtOQN;
		private System.Windows.Forms.GroupBox grpPeriode;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button btnExportFic;
		private System.Windows.Forms.SaveFileDialog SaveFicExp;
		private System.Windows.Forms.FolderBrowserDialog RPS;
		/// <summary>
		/// Application folder taken from Util. It is used for the cfg file, the binaries included
		/// in the archive signature, and the seed files for the backup folder.
		/// </summary>
		private string sPathApp;
		/// <summary>
		/// Backup folder read from the shared directory settings at load. btnePOP_Click creates it
		/// on first use and keeps a time-stamped copy of each transmitted zip there.
		/// </summary>
		private string sPathSauvegarde;
		/// <summary>
		/// Working folder taken from Util. The relative paths read from appSettings are
		/// concatenated onto it as they stand, with no separator added.
		/// </summary>
		private string sPathWorkApp;
        private MenuItem mnuParamRepertoire;
        private System.ComponentModel.IContainer components;
	    /// <summary>
	    /// Business helper shared with Util (m_oUtil._oMet). It handles folders, reference lists,
	    /// titles, period conversion and the split and check steps of an import.
	    /// </summary>
	    private CMetier m_oMet;
        private Util m_oUtil;
        /// <summary>
        /// Database helper shared with Util. Parameters are stored and read through it by name:
        /// FINESSJ, FINESSG, Periode, Annee and Statut.
        /// </summary>
        private DatabaseOperations m_oTrtBD;

        /// <summary>
        /// Created on the first transmission and loaded from its file once. Later transmissions
        /// reuse it and only replace the user and password.
        /// </summary>
        private EPOPClientConfiguration epopClientConfiguration = null;
        private MenuItem mnuManuel;
        private MenuItem mnuApropos;
        /// <summary>
        /// Version text from the configuration. LireConfiguration sets it at load and again on
        /// every EnvEpop call, and it appears in every title built by EcritTitre.
        /// </summary>
        private string sVersion = "";

		/// <summary>
		/// Libérer les ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer components are released only on an explicit dispose. The base class is
			// disposed in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Forms
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne pas modifier
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.mnPrincipal = new System.Windows.Forms.MainMenu(this.components);
			this.mnuFichier = new System.Windows.Forms.MenuItem();
			this.mnuParamRepertoire = new System.Windows.Forms.MenuItem();
			this.mnuAide = new System.Windows.Forms.MenuItem();
			this.mnuQuitter = new System.Windows.Forms.MenuItem();
			this.mnuManuel = new System.Windows.Forms.MenuItem();
			this.mnuApropos = new System.Windows.Forms.MenuItem();
			this.btnePOP = new System.Windows.Forms.Button();
			this.grpTrt = new System.Windows.Forms.GroupBox();
			this.rbtSaisie = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.grpSaisie = new System.Windows.Forms.GroupBox();
			this.btnSaisir = new System.Windows.Forms.Button();
			this.rbtImport = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.grpImport = new System.Windows.Forms.GroupBox();
			this.btnEdit = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.cmbListFic = new System.Windows.Forms.ComboBox();
			this.btnImport = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.grpExport = new System.Windows.Forms.GroupBox();
			this.btnExportFic = new System.Windows.Forms.Button();
			this.btnQuitter = new System.Windows.Forms.Button();
			this.grpParam = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.rbtOQN = new System.Windows.Forms.RadioButton();
			this.rbtDGF = new System.Windows.Forms.RadioButton();
			this.grpPeriode = new System.Windows.Forms.GroupBox();
			this.cmbPeriode = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.cmbAnnee = new System.Windows.Forms.ComboBox();
			this.grpFiness = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtFINESSJ = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.txtFINESSG = new System.Windows.Forms.TextBox();
			this.OpenFicImp = new System.Windows.Forms.OpenFileDialog();
			this.SaveFicExp = new System.Windows.Forms.SaveFileDialog();
			this.RPS = new System.Windows.Forms.FolderBrowserDialog();
			this.label7 = new System.Windows.Forms.Label();
            this.grpTrt.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.grpSaisie.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.grpImport.SuspendLayout();
            this.grpExport.SuspendLayout();
            this.grpParam.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.grpPeriode.SuspendLayout();
            this.grpFiness.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnPrincipal
            // 
            this.mnPrincipal.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFichier,
            this.mnuAide});
            // 
            // mnuFichier
            // 
            this.mnuFichier.Index = 0;
            this.mnuFichier.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuParamRepertoire,
            this.mnuQuitter});
            this.mnuFichier.Text = "Fichier";
            // 
            // mnuParamRepertoire
            // 
            this.mnuParamRepertoire.Index = 0;
            this.mnuParamRepertoire.Text = "Paramétrage des répertoires";
            this.mnuParamRepertoire.Click += new System.EventHandler(this.mnuParamRepertoire_Click);
            // 
            // mnuAide
            // 
            this.mnuAide.Index = 1;
            this.mnuAide.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuManuel,
            this.mnuApropos});
            this.mnuAide.Text = "Aide";
            // 
            // mnuQuitter
            // 
            this.mnuQuitter.Index = 1;
            this.mnuQuitter.Text = "Quitter";
            this.mnuQuitter.Click += new System.EventHandler(this.mnuQuitter_Click);
            // 
            // mnuManuel
            // 
            this.mnuManuel.Index = 0;
            this.mnuManuel.Text = "Manuel d\'utilisation";
            this.mnuManuel.Click += new System.EventHandler(this.mnuManuel_Click);
            // 
            // mnuApropos
            // 
            this.mnuApropos.Index = 1;
            this.mnuApropos.Text = "A propos";
            this.mnuApropos.Click += new System.EventHandler(this.mnuApropos_Click);
            // 
            // btnePOP
            // 
            this.btnePOP.Location = new System.Drawing.Point(160, 24);
            this.btnePOP.Name = "btnePOP";
            this.btnePOP.Size = new System.Drawing.Size(149, 23);
            this.btnePOP.TabIndex = 0;
            this.btnePOP.Text = "Envoi e-PMSI";
            this.btnePOP.Click += new System.EventHandler(this.btnePOP_Click);
            // 
            // grpTrt
            // 
            this.grpTrt.Controls.Add(this.rbtSaisie);
            this.grpTrt.Controls.Add(this.groupBox2);
            this.grpTrt.Controls.Add(this.rbtImport);
            this.grpTrt.Controls.Add(this.groupBox1);
            this.grpTrt.Controls.Add(this.label6);
            this.grpTrt.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTrt.Location = new System.Drawing.Point(0, 136);
            this.grpTrt.Name = "grpTrt";
            this.grpTrt.Size = new System.Drawing.Size(792, 305);
            this.grpTrt.TabIndex = 1;
            this.grpTrt.TabStop = false;
            this.grpTrt.Text = "2. Traitement : Veuillez indiquer votre choix. Vous pouvez importer un fichier ou " +
    "saisir vos données ";
            // 
            // rbtSaisie
            // 
            this.rbtSaisie.Location = new System.Drawing.Point(32, 184);
            this.rbtSaisie.Name = "rbtSaisie";
            this.rbtSaisie.Size = new System.Drawing.Size(56, 24);
            this.rbtSaisie.TabIndex = 3;
            this.rbtSaisie.Text = "Saisie";
            this.rbtSaisie.CheckedChanged += new System.EventHandler(this.rbtSaisie_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.grpSaisie);
            this.groupBox2.Location = new System.Drawing.Point(24, 192);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(728, 88);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // grpSaisie
            // 
            this.grpSaisie.Controls.Add(this.btnSaisir);
            this.grpSaisie.Location = new System.Drawing.Point(16, 24);
            this.grpSaisie.Name = "grpSaisie";
            this.grpSaisie.Size = new System.Drawing.Size(696, 56);
            this.grpSaisie.TabIndex = 0;
            this.grpSaisie.TabStop = false;
            this.grpSaisie.Text = "Saisie : Pour créer de nouveaux enregistrements, cliquez sur le bouton Saisir ";
            // 
            // btnSaisir
            // 
            this.btnSaisir.Location = new System.Drawing.Point(286, 24);
            this.btnSaisir.Name = "btnSaisir";
            this.btnSaisir.Size = new System.Drawing.Size(149, 23);
            this.btnSaisir.TabIndex = 0;
            this.btnSaisir.Text = "Saisir";
            this.btnSaisir.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // rbtImport
            // 
            this.rbtImport.Checked = true;
            this.rbtImport.Location = new System.Drawing.Point(32, 24);
            this.rbtImport.Name = "rbtImport";
            this.rbtImport.Size = new System.Drawing.Size(88, 24);
            this.rbtImport.TabIndex = 2;
            this.rbtImport.TabStop = true;
            this.rbtImport.Text = "Importation";
            this.rbtImport.CheckedChanged += new System.EventHandler(this.rbtImport_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.grpImport);
            this.groupBox1.Location = new System.Drawing.Point(24, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(728, 128);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // grpImport
            // 
            this.grpImport.Controls.Add(this.btnEdit);
            this.grpImport.Controls.Add(this.label5);
            this.grpImport.Controls.Add(this.cmbListFic);
            this.grpImport.Controls.Add(this.btnImport);
            this.grpImport.Location = new System.Drawing.Point(16, 24);
            this.grpImport.Name = "grpImport";
            this.grpImport.Size = new System.Drawing.Size(696, 96);
            this.grpImport.TabIndex = 0;
            this.grpImport.TabStop = false;
            this.grpImport.Text = "Veuillez indiquer le fichier à importer puis cliquez sur Importer . Pour voir et " +
    "modifier vos fichiers, cliquez sur Editer";
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(512, 64);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(149, 23);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.Text = "Editer";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(128, 23);
            this.label5.TabIndex = 3;
            this.label5.Text = "Fichier à importer :";
            // 
            // cmbListFic
            // 
            this.cmbListFic.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbListFic.Location = new System.Drawing.Point(136, 25);
            this.cmbListFic.Name = "cmbListFic";
            this.cmbListFic.Size = new System.Drawing.Size(528, 22);
            this.cmbListFic.TabIndex = 0;
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(136, 64);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(149, 23);
            this.btnImport.TabIndex = 1;
            this.btnImport.Text = "Importer";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(368, 168);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(40, 23);
            this.label6.TabIndex = 4;
            this.label6.Text = "OU";
            // 
            // grpExport
            // 
            this.grpExport.Controls.Add(this.btnExportFic);
            this.grpExport.Controls.Add(this.btnePOP);
            this.grpExport.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpExport.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpExport.Location = new System.Drawing.Point(0, 438);
            this.grpExport.Name = "grpExport";
            this.grpExport.Size = new System.Drawing.Size(792, 107);
            this.grpExport.TabIndex = 2;
            this.grpExport.TabStop = false;
            this.grpExport.Text = "3.Exportation : Veuillez indiquer votre choix. Vous pouvez créer un panier ou expo" +
    "rter dans un fichier ";
            // 
            // btnExportFic
            // 
            this.btnExportFic.Location = new System.Drawing.Point(536, 24);
            this.btnExportFic.Name = "btnExportFic";
            this.btnExportFic.Size = new System.Drawing.Size(149, 23);
            this.btnExportFic.TabIndex = 1;
            this.btnExportFic.Text = "Exporter dans un fichier";
            this.btnExportFic.Click += new System.EventHandler(this.btnExportFic_Click);
            // 
            // btnQuitter
            // 
            this.btnQuitter.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnQuitter.Location = new System.Drawing.Point(624, 512);
            this.btnQuitter.Name = "btnQuitter";
            this.btnQuitter.Size = new System.Drawing.Size(120, 23);
            this.btnQuitter.TabIndex = 3;
            this.btnQuitter.Text = "Quitter";
            this.btnQuitter.Click += new System.EventHandler(this.mnuQuitter_Click);
            // 
            // grpParam
            // 
            this.grpParam.Controls.Add(this.groupBox3);
            this.grpParam.Controls.Add(this.grpPeriode);
            this.grpParam.Controls.Add(this.grpFiness);
            this.grpParam.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpParam.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpParam.Location = new System.Drawing.Point(0, 0);
            this.grpParam.Name = "grpParam";
            this.grpParam.Size = new System.Drawing.Size(792, 138);
            this.grpParam.TabIndex = 0;
            this.grpParam.TabStop = false;
            this.grpParam.Text = "1. Paramètres : Veuillez compléter les paramètres de configuration ci-dessous";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rbtOQN);
            this.groupBox3.Controls.Add(this.rbtDGF);
            this.groupBox3.Location = new System.Drawing.Point(16, 16);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(176, 96);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Statut de l\'établissement";
            // 
            // rbtOQN
            // 
            this.rbtOQN.Location = new System.Drawing.Point(16, 56);
            this.rbtOQN.Name = "rbtOQN";
            this.rbtOQN.Size = new System.Drawing.Size(104, 24);
            this.rbtOQN.TabIndex = 1;
            this.rbtOQN.Text = "ex-OQN";
            this.rbtOQN.CheckedChanged += new System.EventHandler(this.rbtOQN_CheckedChanged);
            // 
            // rbtDGF
            // 
            this.rbtDGF.Checked = true;
            this.rbtDGF.Location = new System.Drawing.Point(16, 24);
            this.rbtDGF.Name = "rbtDGF";
            this.rbtDGF.Size = new System.Drawing.Size(104, 24);
            this.rbtDGF.TabIndex = 0;
            this.rbtDGF.TabStop = true;
            this.rbtDGF.Text = "ex-DGF";
            this.rbtDGF.CheckedChanged += new System.EventHandler(this.rbtDGF_CheckedChanged);
            // 
            // grpPeriode
            // 
            this.grpPeriode.Controls.Add(this.cmbPeriode);
            this.grpPeriode.Controls.Add(this.label1);
            this.grpPeriode.Controls.Add(this.label4);
            this.grpPeriode.Controls.Add(this.cmbAnnee);
            this.grpPeriode.Location = new System.Drawing.Point(504, 16);
            this.grpPeriode.Name = "grpPeriode";
            this.grpPeriode.Size = new System.Drawing.Size(264, 96);
            this.grpPeriode.TabIndex = 2;
            this.grpPeriode.TabStop = false;
            this.grpPeriode.Text = "Période de traitement";
            // 
            // cmbPeriode
            // 
            this.cmbPeriode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPeriode.Location = new System.Drawing.Point(80, 20);
            this.cmbPeriode.Name = "cmbPeriode";
            this.cmbPeriode.Size = new System.Drawing.Size(176, 22);
            this.cmbPeriode.TabIndex = 0;
            this.cmbPeriode.Leave += new System.EventHandler(this.cmbPeriode_Leave);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 32);
            this.label1.TabIndex = 2;
            this.label1.Text = "Période";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 32);
            this.label4.TabIndex = 3;
            this.label4.Text = "Année";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbAnnee
            // 
            this.cmbAnnee.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAnnee.Location = new System.Drawing.Point(80, 56);
            this.cmbAnnee.Name = "cmbAnnee";
            this.cmbAnnee.Size = new System.Drawing.Size(176, 22);
            this.cmbAnnee.TabIndex = 1;
            this.cmbAnnee.Leave += new System.EventHandler(this.cmbAnnee_Leave);
            // 
            // grpFiness
            // 
            this.grpFiness.Controls.Add(this.label2);
            this.grpFiness.Controls.Add(this.txtFINESSJ);
            this.grpFiness.Controls.Add(this.label3);
            this.grpFiness.Controls.Add(this.txtFINESSG);
            this.grpFiness.Location = new System.Drawing.Point(200, 16);
            this.grpFiness.Name = "grpFiness";
            this.grpFiness.Size = new System.Drawing.Size(296, 96);
            this.grpFiness.TabIndex = 1;
            this.grpFiness.TabStop = false;
            this.grpFiness.Text = "N° FINESS";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 32);
            this.label2.TabIndex = 2;
            this.label2.Text = "Entité juridique";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtFINESSJ
            // 
            this.txtFINESSJ.Location = new System.Drawing.Point(144, 24);
            this.txtFINESSJ.MaxLength = 9;
            this.txtFINESSJ.Name = "txtFINESSJ";
            this.txtFINESSJ.Size = new System.Drawing.Size(144, 20);
            this.txtFINESSJ.TabIndex = 0;
            this.txtFINESSJ.Leave += new System.EventHandler(this.CtrlFinessJ);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 32);
            this.label3.TabIndex = 3;
            this.label3.Text = "Entité géographique";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtFINESSG
            // 
            this.txtFINESSG.Location = new System.Drawing.Point(144, 56);
            this.txtFINESSG.MaxLength = 9;
            this.txtFINESSG.Name = "txtFINESSG";
            this.txtFINESSG.Size = new System.Drawing.Size(144, 20);
            this.txtFINESSG.TabIndex = 1;
            this.txtFINESSG.Leave += new System.EventHandler(this.CtrlFinessG);
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.Red;
            this.label7.Location = new System.Drawing.Point(16, 520);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(496, 23);
            this.label7.TabIndex = 4;
            this.label7.Text = "En cas de questions n\'hésitez pas à consulter le manuel d\'utilisation dans le men" +
    "u Aide";
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(230)))), ((int)(((byte)(150)))));
            this.ClientSize = new System.Drawing.Size(792, 545);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.grpParam);
            this.Controls.Add(this.btnQuitter);
            this.Controls.Add(this.grpExport);
            this.Controls.Add(this.grpTrt);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MaximizeBox = false;
            this.Menu = this.mnPrincipal;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FICHSUP-PSY";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.grpTrt.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.grpSaisie.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.grpImport.ResumeLayout(false);
            this.grpExport.ResumeLayout(false);
            this.grpParam.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.grpPeriode.ResumeLayout(false);
            this.grpFiness.ResumeLayout(false);
            this.grpFiness.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Application.Exit, called from any handler, ends this message loop.
			Application.Run(new Form1());
		}

		/// <summary>
		/// Steps run in this order: open the folder settings if needed, take the helpers from Util,
		/// handle a version change, check the configuration, then fill and restore the controls.
		/// The parameter dialog opens when the working folder is unset, missing, or lacks any of
		/// the sys, ref, bd, fmt or cfg subfolders. It also opens when the AfficheParam setting is
		/// true.
		/// </summary>
		private void Form1_Load(object o, EventArgs e) 
		{
			// Ouvre le paramétrage
			if (Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail == string.Empty || 
                FICHSUP_PSY.Properties.Settings.Default.AfficheParam ||
                !Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail)
                || !Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail + "\\sys")
                || !Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail + "\\sys\\ref")
                || !Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail + "\\sys\\bd")
                || !Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail + "\\sys\\fmt")
                || !Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail + "\\sys\\cfg")
                )
            {
                // Shown modally with null event args. Loading continues once it closes, whatever
                // the user did in it.
                mnuParamRepertoire_Click(this, null);
            }

			// Util supplies the business and database helpers and both folders. They are copied
			// into fields so every handler works on the same instances.
			m_oUtil = new FICHSUP_PSY.Classe.Util();
			m_oMet = m_oUtil._oMet;
			m_oTrtBD = m_oUtil._oTrtBD;
			sPathWorkApp = m_oUtil._PathWorkApp;
			sPathApp = m_oUtil._PathApplication;
			sPathSauvegarde = Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireSauvegarde;
			// A stored Version different from Util's triggers the upgrade step. The new version is
			// saved first, so the copy below runs once per version change.
			if (FICHSUP_PSY.Properties.Settings.Default.Version != m_oUtil._Version)
			{
				FICHSUP_PSY.Properties.Settings.Default.Version = m_oUtil._Version;
			    FICHSUP_PSY.Properties.Settings.Default.Save();
                // When the stored working folder no longer exists, the setting is pointed at a
                // folder under the user's application data.
                if (!Directory.Exists(Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail))
				{
                    Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail =
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\QUATEVIA\\Fichsup_PSY";
				}
                // Copies the reference files from the application folder into the working folder
                // that Util resolved.
                m_oUtil.CopierRefVersNouveauRepertoire(m_oUtil._PathApplication, m_oUtil._PathWorkApp);
			}

			try 
			{
				string sSignature;
				// LireConfiguration returns null only after showing its own message, so this path
				// exits without another one.
				string[] tabListFile = this.LireConfiguration(out sVersion, out sSignature);
				// Si le message de signature n'est pas valide
				if (tabListFile == null)
				{
					Application.Exit();
					// Application.Exit only asks the loop to stop. The return prevents the fill
					// steps below from running against a configuration that was rejected.
					return;
				}
				// Sinon on teste ses signatures
				if (!VerifierSignature(tabListFile, sSignature))
				{
					// VerifierSignature has already hidden the window and explained the mismatch.
					Application.Exit();
					return;
				}
				
				//Default
				grpImport.Enabled = true;
				// This matches the designer default of rbtImport being checked. That default does
				// not raise rbtImport_CheckedChanged, because the handler is attached after
				// Checked is set. The lists are filled before the Selectionner calls because those
				// calls set indexes and text on the loaded items. Changing the status radio also
				// runs handlers that read both combos' SelectedValue.
				grpSaisie.Enabled = false;

				//Remplit la liste de la période
				InitPeriode();
						
				//Remplit la liste de l'année
				InitAnnee();

				//Remplit FINESSJ
				InitFinessJ();
						
				//Remplit FINESSG
				InitFinessG();
						
				//Sélectionne la période
				SelectionnerPeriode();
				
				//Sélectionne l'année
				SelectionnerAnnee();

				//Sélectionne le statut
				SelectionnerStatut();
				
				//Remplit la combo box des fichiers
				InitListeFichiers();

				// The title is built from stored parameters, so it shows what the restore calls
				// above just loaded.
				AfficherTitre(sVersion);
			}
            catch (ConfigurationException exConfig)
            {
                // A configuration error ends the application. Any other exception only shows a
                // message and leaves the window open with whatever had been filled by then.
                MessageBox.Show(
                    exConfig.GetBaseException().GetType() + " : " +
                    exConfig.GetBaseException().Message,
                    "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
            }
            catch(Exception exRacine)
			{
				MessageBox.Show(
					exRacine.GetBaseException().GetType() + " : " +
					exRacine.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void mnuQuitter_Click(object o, EventArgs e) 
		{
			// btnQuitter is wired to this same handler.
			Application.Exit();
		}

		/// <summary>
		/// Contrôle du n° FINESS juridique
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		private void CtrlFinessJ(object o, EventArgs e)
		{
			// Runs when the legal-entity box loses focus. The identifier for the title comes from
			// the status: the legal box for DGF, the geographic box for OQN, otherwise the
			// fallback 999999999. It is read before validation, so the title can show text that is
			// then rejected.
			FormatReader m_oFmt = new FormatReader();
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = txtFINESSJ.Text;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = txtFINESSG.Text;
			}
			try 
			{
				// VerifFmtFiness signals a bad format by throwing FormatException. Only a true
				// result stores the value and refreshes the title; a false one leaves both
				// unchanged.
				if (m_oFmt.VerifFmtFiness(txtFINESSJ.Text))
				{
					//Met à jour la base de données
					m_oTrtBD.CopieDataToBDD("FINESSJ", txtFINESSJ.Text);
					//Met à jour le titre de l'application		
					this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion);
				}
			}
			catch(FormatException FException)
			{
				// On a bad format, the box and the stored FINESSJ are both blanked, so the
				// rejected text is never kept.
				txtFINESSJ.Text = "";
				//Met à jour la base de données
				m_oTrtBD.CopieDataToBDD("FINESSJ", "");
				//Met à jour le titre de l'application		
				try { this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion); }
				catch (NullReferenceException) { }
				// The title refresh above swallows NullReferenceException, which a combo with no
				// selected value raises through SelectedValue.ToString(). This keeps the refresh
				// from stopping this message.
				MessageBox.Show(
					FException.GetBaseException().GetType() + " : " +
					FException.GetBaseException().Message +
					"Veuillez saisir à nouveau votre n°FINESS juridique.",
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch(Exception RException)
			{
				// Any other failure, such as a database error, is only reported, and the box keeps
				// what was typed.
				MessageBox.Show(
					RException.GetBaseException().GetType() + " : " +
					RException.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Contrôle du n° FINESS géographique
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		private void CtrlFinessG(object o, EventArgs e)
		{
			// Follows the same sequence as CtrlFinessJ, but checks and stores the geographic box
			// under FINESSG.
			FormatReader m_oFmt = new FormatReader();
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = txtFINESSJ.Text;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = txtFINESSG.Text;
			}
			try 
			{
				if (m_oFmt.VerifFmtFiness(txtFINESSG.Text))
				{
					//Met à jour la base de données
					m_oTrtBD.CopieDataToBDD("FINESSG", txtFINESSG.Text);
					//Met à jour le titre de l'application		
					this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion);
				}
			}
			catch(FormatException FException)
			{
				// Blanks the box and the stored FINESSG together, as CtrlFinessJ does for the
				// legal number.
				txtFINESSG.Text = "";
				//Met à jour la base de données
				m_oTrtBD.CopieDataToBDD("FINESSG", "");
				//Met à jour le titre de l'application		
				try { this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion); }
				catch (NullReferenceException) { }
				MessageBox.Show(
					FException.GetBaseException().GetType() + " : " +
					FException.GetBaseException().Message +
					"Veuillez saisir à nouveau votre n°FINESS géographique.",
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch(Exception RException)
			{
				MessageBox.Show(
					RException.GetBaseException().GetType() + " : " +
					RException.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void cmbPeriode_Leave(object o, EventArgs e)
		{
			// Stores the selected index, not the displayed value, under Periode.
			// SelectionnerPeriode restores by that index, and both exports and EnvEpop multiply it
			// by 3, so index 2 becomes period 6.
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = txtFINESSJ.Text;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = txtFINESSG.Text;
			}
			try 
			{
				//Met à jour la base de données
				m_oTrtBD.CopieDataToBDD("Periode", cmbPeriode.SelectedIndex.ToString());
				//Met à jour le titre de l'application		
				this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion);
			}
			catch(Exception RException)
			{
				MessageBox.Show(
					RException.GetBaseException().GetType() + " : " +
					RException.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void cmbAnnee_Leave(object o, EventArgs e)
		{
			// Stores the displayed text under Annee. SelectionnerAnnee later puts that text back
			// into the combo.
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = txtFINESSJ.Text;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = txtFINESSG.Text;
			}
			try 
			{
				//Met à jour la base de données
				m_oTrtBD.CopieDataToBDD("Annee", cmbAnnee.Text);
				//Met à jour le titre de l'application		
				this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion);
			}
			catch(Exception RException)
			{
				MessageBox.Show(
					RException.GetBaseException().GetType() + " : " +
					RException.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void rbtDGF_CheckedChanged(object o, EventArgs e)
		{
			// Runs whenever rbtDGF's Checked state changes and stores Statut as DGF each time it
			// runs. The title is rebuilt from the boxes and combos, not from the database.
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = txtFINESSJ.Text;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = txtFINESSG.Text;
			}
			try 
			{
				//Met à jour la base de données
				m_oTrtBD.CopieDataToBDD("Statut", "DGF");
				//Met à jour le titre de l'application		
				this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion);
			}
			catch(Exception RException)
			{
				MessageBox.Show(
					RException.GetBaseException().GetType() + " : " +
					RException.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void rbtOQN_CheckedChanged(object o, EventArgs e)
		{
			// Counterpart of rbtDGF_CheckedChanged: each time it runs, it stores Statut as OQN.
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = txtFINESSJ.Text;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = txtFINESSG.Text;
			}
			try 
			{
				//Met à jour la base de données
				m_oTrtBD.CopieDataToBDD("Statut", "OQN");
				//Met à jour le titre de l'application		
				this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, cmbPeriode.SelectedValue.ToString(), cmbAnnee.SelectedValue.ToString(), sVersion);
			}
			catch(Exception RException)
			{
				MessageBox.Show(
					RException.GetBaseException().GetType() + " : " +
					RException.GetBaseException().Message,
					"Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void rbtImport_CheckedChanged(object o, EventArgs e)
		{
			// Import and manual entry exclude each other. This enables only the import group;
			// rbtSaisie_CheckedChanged does the reverse.
			grpImport.Enabled = true;
			grpSaisie.Enabled = false;
		}
		/*
		 * Importer un fichier
		 */
		private void btnImport_Click(object o, EventArgs e) 
		{
			// Imports one file in this order: check both identifiers, find the selected type in
			// the file list, pick a file, number its lines, and for rpa split and check it. Then
			// it validates, loads a work table, fills empty fields, and for rpa aggregates.
			// Finally it sets the period, groups into the table named by the extension, and fills
			// NOBS. The user can stop at each error prompt before the load.
			FormatReader m_oFmt = new FormatReader();
			// RefLstFic is the XML list of importable files. ficsor is the base name for the
			// numbered copy and the split output, and ficsor2 receives the parameter check for
			// rpa.
			string sPathRefLstFic = sPathWorkApp + ConfigurationManager.AppSettings["RefLstFic"]; 
			string sFicSaveSql = sPathWorkApp + ConfigurationManager.AppSettings["ficsor"];
			string sFicAControler = sPathWorkApp + ConfigurationManager.AppSettings["ficsor2"];
			
			string sPathLog = sPathWorkApp + ConfigurationManager.AppSettings["login"];
			string sLibColFicIn = "fichier";
			string sLibColTaillePk = "taille";
			string sLibColLibelle = "libelle";
			string sColDateActe = "Date de l'acte";
			string sLibColNomTable = "extension";
			// Le nom des colonnes
			int iIndexColNomFic = 0;
			
			// Positions in a file-list row: 0 is the display name used in titles and prompts, and
			// 3 is the format key used to look up the reference file in appSettings.
			int iIndexColFormat = 3;

			int iNbLu;
			int iNbOK;
			int iNbKO;
			bool bAffCart;
			
			// Extensions in this array go through the split and check stage before validation.
			// Only rpa is listed, and only rpa is aggregated further down.
			string[] tabListFichierReplace = new string[1];
			tabListFichierReplace[0] = "rpa";

			// Product name and version, passed to the steps that write logs.
			String sProduct = System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion;
			try 
			{
				// Statut le finess juridique soit valide
				try
				{
					// Both identifiers are checked from the text boxes, not the database. The
					// FormatException is rewrapped with a prompt so the outer catch says which
					// identifier is missing.
					m_oFmt.VerifFmtFiness(txtFINESSJ.Text);
				}
				catch (FormatException FException)
				{
					throw new Exception("Veuillez saisir le N° FINESS Juridique." + Environment.NewLine + FException.Message);
				}
				// Statut le finess geographique soit valide
				try
				{
					m_oFmt.VerifFmtFiness(txtFINESSG.Text);
				}
				catch (FormatException FException)
				{
					throw new Exception("Veuillez saisir le N° FINESS Géographique." + Environment.NewLine + FException.Message);
				}

				//Remplir le tableau avec le fichier xml
				DataTable tabFicIn = m_oFmt.ReadXmlToDatatable(sPathRefLstFic, sLibColFicIn);
				//le nom de la colonne contenant les extensions sera la pk
				DataColumn[] colPK = new DataColumn[1];
				// Keying on the extension column lets Rows.Find return the row for the selected
				// combo value. Duplicate extensions in the XML would make setting PrimaryKey
				// throw.
				colPK[0] = tabFicIn.Columns[sLibColNomTable];
				tabFicIn.PrimaryKey = colPK;
				//Récupére le fichier à traiter
				string sExtension = cmbListFic.SelectedValue.ToString();// Nom du fichier à importer
				if (sExtension == "" || sExtension == null)
				{
					throw new Exception("Veuillez sélectionner un fichier à traiter.");
				}

				//Le row qui correspond
				DataRow foundRow = tabFicIn.Rows.Find(sExtension);
				// An extension missing from the list file stops the import before the file dialog
				// opens.
				if (foundRow == null)
				{
					throw new NullReferenceException(String.Concat("Le fichier ", sExtension, " n'existe pas."));
				}
				// Ouverture de la fenetre de dialogue windows
				OpenFicImp.InitialDirectory = ".";
				// Filtre les sélections avec les fichiers importables
				OpenFicImp.Filter = "Tous les fichiers (*.*)|*.*" ;
				OpenFicImp.AddExtension = true;
				OpenFicImp.CheckPathExists = true;
				OpenFicImp.Title = String.Concat("Importation d'un fichier : ", foundRow.ItemArray[iIndexColNomFic]);
				string sFormat = foundRow.ItemArray[iIndexColFormat].ToString();
				// sNomRef is the reference file for this format. Control errors go to
				// tpsFichierInCtl, and the validated output goes to tpsFichierInRtt, which
				// ImportFicBDD loads.
				string sNomRef = sPathWorkApp + ConfigurationManager.AppSettings[sFormat];
				string sPathWks = sPathWorkApp + ConfigurationManager.AppSettings["wks"];
				string tpsFichierInCtl = sPathWks + "\\" + sFormat + ".ctl.err.in.txt";
				string tpsFichierInRtt = sPathWks + "\\" + sFormat + ".rtt.txt";
				string Champ = "champ";
				
				// 2 and 5 go to InterpretValidFic together with the '|' separator. 6 goes to
				// GroupTable. 0 is the size position passed to the null-fill and grouping steps.
				int iPosRefErr = 2;
				int iPosRefFmt = 5;
				int iPosNomRef = 6;
				int iPosTaillRef = 0;
				// Stays true for every extension except rpa, whose branch sets it to false before
				// InterpretValidFic receives it.
				bAffCart = true;
				string refpath = sPathWorkApp + ConfigurationManager.AppSettings["repref"];
				char sep = '|';
				// Rows are loaded into a work table named Tmp plus the extension, for example
				// Tmprpa. The one-element arrays pair that table with its validated file,
				// reference and field column for ImportFicBDD.
				string tableTmp = "Tmp" + sExtension;
				string[] tableInLink = new string[1];
				tableInLink[0] = tableTmp;
				string[] tabFicRtt = new string[1];
				tabFicRtt[0] = tpsFichierInRtt;
				string[] tabFicFmt = new string[1];
				tabFicFmt[0] = sNomRef;
				string[] tabChamp = new string[1];
				tabChamp[0] = Champ;
				// Cancelling the dialog leaves the work folders and the database untouched and
				// reports Importation annulée.
				if (DialogResult.OK == OpenFicImp.ShowDialog()) 
				{
					//Réinitialise les répertoires de travail
					this.m_oMet.ReinitDir(sPathWks);
					// ReinitDir is applied to the work folder and to the folder part of the log
					// path, which is everything before the last backslash.
					this.m_oMet.ReinitDir(sPathLog.Substring(0, sPathLog.LastIndexOf("\\")));

					//Numérote les lignes du fichier dans un tmp
					string tmpseq = sFicSaveSql + ".seq.txt";
					// Writes a numbered copy of the chosen file to ficsor plus .seq.txt. Every
					// later step reads this copy, never the original.
					this.m_oMet.AjoutNumSeq(OpenFicImp.FileName, tmpseq);

					// For rpa, the numbered copy is split into ficsor and then checked against the
					// parameters into ficsor2, which becomes the file validated below. Other
					// extensions validate the numbered copy directly.
					if (m_oMet.bCompListe(sExtension,tabListFichierReplace))
					{
						m_oMet.DecoupFic(sPathWorkApp, sProduct, tmpseq, sFicSaveSql, 
							sPathLog, sNomRef, Champ, sLibColTaillePk, 
							out iNbLu, out iNbOK, out iNbKO);
						bAffCart = false;
						m_oMet.CompParamFic(sPathWorkApp, sFicSaveSql, sFicAControler,
							sPathLog, sProduct, sNomRef,
							Champ, sLibColLibelle,sColDateActe,sLibColTaillePk,
							out iNbLu, out iNbOK, out iNbKO, bAffCart);
						if (iNbKO > 0)
						{
							// A positive KO count opens the log and blocks until the viewer
							// process exits, then lets the user abandon. Nothing has reached the
							// database at this point.
							Util.OuvrirDocument(sPathLog).WaitForExit();
							if (MessageBox.Show("Des erreurs ont été détectées, êtes-vous sur de vouloir continuer?", "Importation du fichier " + foundRow.ItemArray[iIndexColNomFic], MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
							{
								MessageBox.Show("Importation du fichier '" + foundRow.ItemArray[iIndexColNomFic] + "' annulée");
								return;
							}
						}
					}
					else
					{
						sFicAControler = tmpseq;
					}

					//Vérifier si il n'y a pas de anomalie
					m_oFmt.ControlValidFic(sNomRef, sFicAControler, 
						tpsFichierInCtl, tpsFichierInRtt, refpath, 
						out iNbLu, out iNbOK, out iNbKO);
					// The counts from ControlValidFic go to InterpretValidFic, which writes the
					// report to the log. Its KO count drives the second prompt.
					m_oFmt.InterpretValidFic(sPathWorkApp, sProduct, tpsFichierInCtl, sPathLog, 
                        sep, iPosRefErr, iPosRefFmt, sNomRef, Champ, 
                        iNbLu, iNbOK, iNbKO, bAffCart);
					if (iNbKO > 0)
					{
						// This is the last point where the user can abandon without changes. From
						// ImportFicBDD on, a failure leaves the steps already done in place.
						Util.OuvrirDocument(sPathLog).WaitForExit();
						if (MessageBox.Show("Des erreurs ont été détectées, voulez-vous quand même importer?", "Importation du fichier "+ foundRow.ItemArray[iIndexColNomFic], 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						{
							MessageBox.Show("Importation du fichier '" + foundRow.ItemArray[iIndexColNomFic] + "' annulée");
							return;
						}
					}
					//Import des données dans la base
					m_oTrtBD.ImportFicBDD(sPathWorkApp, tableInLink, tabFicRtt, tabFicFmt, tabChamp, null);

					//Mise à jour des champs null
					m_oTrtBD.MAJChampsNull(sPathWorkApp, tableTmp, sNomRef, Champ, iPosTaillRef, null);

					//Réaliser les agrégats spécifiques au RPA
					if (sExtension == "rpa") 
					{
						// rpa rows are aggregated into TMPT. The remaining steps then treat them
						// as the aaa file with the A01 reference, so the period update, grouping
						// and NOBS fill work on the aggregate instead of Tmprpa.
						this.m_oTrtBD.AgregRPA(sPathWorkApp, tableTmp);
						tableTmp = "TMPT";
						sExtension = "aaa";
						sNomRef = this.sPathWorkApp + ConfigurationManager.AppSettings["A01"];
					}

					//mise à jour du champ periode
					m_oTrtBD.MAJPeriode(this.sPathWorkApp, tableTmp, this.cmbPeriode.SelectedValue.ToString(),
						this.cmbAnnee.SelectedValue.ToString());

					//Group by
					m_oTrtBD.GroupTable(sPathWorkApp, tableTmp, sExtension, Champ, sNomRef, sPathLog, iPosNomRef, iPosTaillRef);

					//Mise a jours des valeurs nobs
					m_oTrtBD.MAJChampsNull(sPathWorkApp, sExtension, sNomRef, Champ, iPosTaillRef, "NOBS");
				
					// Reached only after the load, period update, grouping and NOBS fill all
					// return without throwing. The period written into the rows comes from the
					// combos' selected values, not the stored parameters.
					MessageBox.Show("Importation terminée");
				}
				else
				{
					MessageBox.Show("Importation annulée");
				}
			}
			catch(Exception ex) 
			{
				MessageBox.Show(string.Concat(ex.GetBaseException().GetType(), " : ", ex.GetBaseException().Message), "Importation annulée");
			}
		}

		private void rbtSaisie_CheckedChanged(object o, EventArgs e)
		{
			grpImport.Enabled = false;
			grpSaisie.Enabled = true;
		}
		/*
		 * Edition des données
		 */
		private void btnEdit_Click(object o, EventArgs e) 
		{

			// Opens the manual entry form for table aaa; both Saisir and Editer are wired to this
			// handler. The identifiers, period and year are read from the database, so they are
			// the last values saved by the leave and radio handlers.
			string sNomRef		= sPathWorkApp + ConfigurationManager.AppSettings["a01"]; 
			string sPathRefLstFic	= sPathWorkApp + ConfigurationManager.AppSettings["RefLstFic"]; 
			string Champ = "champ";
			string sLibColFicIn = "fichier";
			string sExtension = "aaa";

			// Le nom des colonnes
			string[] tabDataVol = new string[4];
			// The four column names passed to ISaisie as tabDataVol.
			tabDataVol[0] = "NOSECTEUR";
			tabDataVol[1] = "LIEUACT";
			tabDataVol[2] = "NATURACT";
			tabDataVol[3] = "CATPROFINT";
			int iIndexColFormat = 3;
			string nIdFinessGeo;
			string nIdFinessJur;
			string nIdPeriode;
			string nIdAnnee;
			// These lookups sit outside the try, so a database failure here leaves the handler
			// without the message below.
			nIdFinessGeo = m_oTrtBD.RechBDDParamByNom("FINESSG");
			nIdFinessJur = m_oTrtBD.RechBDDParamByNom("FINESSJ");
			nIdPeriode = m_oTrtBD.RechBDDParamByNom("Periode");
			nIdAnnee = m_oTrtBD.RechBDDParamByNom("Annee");
			try
			{
				ISaisie Fiche = new ISaisie(sPathWorkApp, tabDataVol, sExtension,
					nIdPeriode, nIdAnnee,
					nIdFinessGeo, nIdFinessJur, sNomRef, Champ, sPathRefLstFic, sLibColFicIn, iIndexColFormat);
				// Modal: control returns here only after the entry form closes.
				Fiche.ShowDialog();
			}
			catch(Exception ex) 
			{
				MessageBox.Show(ex.GetBaseException().GetType() + " : Importation annulée : " + ex.GetBaseException().Message);
			}
		}

		/*
		 * Envoi du fichier .ambp vers e-PMSI
		 */
		private void btnePOP_Click(object o, EventArgs e)
		{
			// Exports table aaa for the stored identifiers and period as a fixed-width file,
			// validates it, and packs it into a signed zip through EnvEpop. It then asks for
			// credentials, transmits the zip, and keeps a time-stamped copy in the backup folder.
			// Any failure is reported under Exportation annulée.
			FormatReader m_oFmt = new FormatReader();
			CFichierText fichier = new CFichierText();
			string sFicSaveSql = sPathWorkApp + ConfigurationManager.AppSettings["ficsor"];
			if (!Directory.Exists(sPathWorkApp + "\\sys\\wks"))
			{
				Directory.CreateDirectory(sPathWorkApp + "\\sys\\wks");
			}
			String sPathLog = sPathWorkApp + ConfigurationManager.AppSettings["logout"];
			string sNomRef = sPathWorkApp + ConfigurationManager.AppSettings["a01_exp"]; 
			string sPathRefLstFic = sPathWorkApp + ConfigurationManager.AppSettings["RefLstFic"];
			string sProduct = System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion;
			string sPathWks = sPathWorkApp + ConfigurationManager.AppSettings["wks"];
			string temp = "";
			// Folder part of the logout path, created below before the log is written.
			String sRepertoire = sPathLog.Substring(0, sPathLog.LastIndexOf("\\"));
			// ControlValidFic receives an empty reference path on export, whereas the import
			// passes repref.
			string refpath = "";
			int iNbLu = 0;
			int iNbOK = 0;
			int iNbKO = 0;
			string Champ = "champ";
			string sLibColFicIn = "fichier";
			int iPosRefFmt = 5;
			int iPosTaillRef = 0;
			int iPosRefErr = 2;
			// Le nom des colonnes
			int iIndexColNomFic = 0;
			int iIndexColFormat = 3;
			// Position 2 of the file-list row holds the type. It is used as the extension of the
			// plain output file and as the archive type.
			int iIndexColType = 2;
			
			string sExtension = "aaa";
			int TotalComptage;
			bool bAffCart = false;
			char sep = '|';
			try 
			{
				//Remplir le tableau avec le fichier xml
				DataTable tabFicIn = m_oFmt.ReadXmlToDatatable(sPathRefLstFic, sLibColFicIn);
				// Each list is checked separately, so the message names the XML file that could
				// not be read.
				if (tabFicIn == null )
				{
					throw new NullReferenceException("Impossible d'interpréter le fichier " + sPathRefLstFic);
				}

				//Récupére le fichier à traiter
				DataTable tabTableInfo = m_oFmt.ReadXmlToDatatable(sNomRef, Champ);
				if (tabTableInfo == null )
				{
					throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRef);
				}
				
				//Création colonne clé unique.
				string colTableName = "extension";
				DataColumn[] tabPK = new DataColumn[1];
				tabPK[0] = tabFicIn.Columns[colTableName];
				tabFicIn.PrimaryKey = tabPK;

				// The export uses the aaa row of the file list in every case, whatever is selected
				// in cmbListFic.
				DataRow foundRow = tabFicIn.Rows.Find(sExtension);
				//Le row qui correspond
				string sFormat = foundRow.ItemArray[iIndexColFormat].ToString();
				string tpsFichierOutCtl = sPathWks + "\\" + sFormat + ".ctl.err.out.txt"; 
				
				// Field widths are read from column 0 of the export reference, one per field, and
				// set the fixed-width layout written below.
				int[] SizeCham = this.m_oMet.RecupListTailleChamps(tabTableInfo, iPosTaillRef);
				
				if (!this.m_oMet.CreateFolder(sRepertoire))
				{
					throw new Exception("Impossible de créer le dossier ");
				}

				//Nettoyage du répertoire temporaire 
				temp = sPathWorkApp + ConfigurationManager.AppSettings["temp"];

				// The temp folder is emptied by deleting and recreating it, so each export starts
				// without leftover output or archives. A failure in either step cancels the
				// export.
				if (!this.m_oMet.DeleteFolder(temp))
				{
					throw new Exception("Impossible de supprimer le dossier ");
				}

				if (!this.m_oMet.CreateFolder(temp))
				{
					throw new Exception("Impossible de créer le dossier ");
				}

				//Selection à partir des requêtes SQL des données
				string nIdFinessGeo;
				string nIdFinessJur;
				string nIdPeriode;
				string nIdAnnee;
				nIdFinessGeo= this.m_oTrtBD.RechBDDParamByNom("FINESSG");
				nIdFinessJur= this.m_oTrtBD.RechBDDParamByNom("FINESSJ");
				nIdPeriode= this.m_oTrtBD.RechBDDParamByNom("Periode");
				nIdAnnee= this.m_oTrtBD.RechBDDParamByNom("Annee");
				// TrPeriodeToDate turns the stored period index and year into a start and an end
				// value. Rows must match both exactly, and both identifiers through the Config
				// table.
				string[] _Periode = m_oMet.TrPeriodeToDate(nIdPeriode, nIdAnnee, null);
			
				string sSql;
				sSql = " WHERE "+ sExtension + ".FINESSGEO = Config.FINESSG AND "
					+ sExtension + ".FINESSJUR = Config.FINESSJ AND "
					+ sExtension + ".DATEDEBUT = '" + _Periode[0] + "' AND "
					+ sExtension + ".DATEFIN = '" + _Periode[1] + "'";
				// For aaa this reads SELECT aaa.* FROM aaa ,Config WHERE aaa.FINESSGEO =
				// Config.FINESSG AND aaa.FINESSJUR = Config.FINESSJ AND aaa.DATEDEBUT = '<start>'
				// AND aaa.DATEFIN = '<end>'.
				string sql = "SELECT " + sExtension + ".* FROM " + sExtension + " ,Config " + sSql;

				// Nom du fichier à creer
				string _Finess = "999999999";
				if (rbtDGF.Checked)
				{
					_Finess = nIdFinessJur;
				}
				else if (rbtOQN.Checked)
				{
					_Finess = nIdFinessGeo;
				}

				// The name is identifier.year.(period×3); a stored period index of 2 gives a name
				// ending in .6. A non-numeric stored period makes Convert.ToInt32 throw, which
				// cancels the export.
				string nomFic = String.Concat(_Finess, ".", nIdAnnee, ".", Convert.ToString(Convert.ToInt32(nIdPeriode) * 3));
				// Plain output file in the temp folder, using the type column as its extension.
				// The zip path adds .zip to it.
				string pathFicsorPrefixe = String.Concat(temp, "\\", nomFic, ".", foundRow.ItemArray[iIndexColType]) ;
				string pathFicsorPrefixeZip = String.Concat(pathFicsorPrefixe, ".zip");
				//Ouverture du fichier
				StreamWriter SWFicsor = new StreamWriter(sFicSaveSql, false);
				// -1 marks a fill that never reported a count. Otherwise it is replaced by nblig
				// after the fill.
				TotalComptage = -1;
				//Prépare les tables directement en .dat
				try
				{
					fichier.RemplirFichierFixe(sPathWorkApp, SWFicsor, sExtension, sql, 
						SizeCham, 1);
				}
				finally
				{
					// Closing in finally releases the file even when the fill throws. The
					// exception still reaches the outer catch.
					SWFicsor.Close();
				}
				TotalComptage = fichier.nblig;

				//	verification tailles du fixe
				m_oFmt.ControlValidFic(sNomRef, sFicSaveSql, 
					tpsFichierOutCtl, pathFicsorPrefixe, refpath, 
					out iNbLu, out iNbOK, out iNbKO);
				// ControlValidFic writes its checked output to pathFicsorPrefixe, the file packed
				// below, and its errors to tpsFichierOutCtl. InterpretValidFic turns those errors
				// into the log.
				m_oFmt.InterpretValidFic(sPathWorkApp, sProduct, tpsFichierOutCtl, sPathLog,
					sep, iPosRefErr, iPosRefFmt, sNomRef, Champ, 
					iNbLu, iNbOK, iNbKO, bAffCart);

				//effacement des fichiers intermédiaires
				File.Delete(sFicSaveSql);

                // Both scratch files are deleted before the prompt, so from here on the log is the
                // only record of the errors.
                File.Delete(tpsFichierOutCtl); 

				// A positive iNbKO means validation found errors. The error report is opened
				// and the method waits for it to close before asking whether to go on.
				if (iNbKO > 0)
				{
					Util.OuvrirDocument(sPathLog).WaitForExit();
					if (MessageBox.Show("Des erreurs ont été détectées, voulez-vous quand même exporter?", "Exportation du fichier " + foundRow.ItemArray[iIndexColNomFic], 
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						MessageBox.Show("Exportation du fichier '" + foundRow.ItemArray[iIndexColNomFic] + "' annulée");
						return;
					}
				}

				// Only a nblig of -1 reaches this, because an exception from the fill goes to the
				// outer catch before this check.
				if (TotalComptage == -1 )
				{
					throw new Exception("Le remplissage du fichier ne s'est pas correctement déroulé. Exportation de ce fichier annulée");
				}

				if (TotalComptage == 0 )
				{
                    // An empty export removes the plain file before cancelling, so no archive is
                    // built from it.
                    File.Delete(pathFicsorPrefixe);
                    throw new Exception("Fichier vide");
				}
				
				// EnvEpop writes the archive to the zip path, and the plain file is then deleted.
				EnvEpop(foundRow.ItemArray[iIndexColType].ToString(), pathFicsorPrefixe, pathFicsorPrefixeZip, foundRow.ItemArray[iIndexColNomFic].ToString());
				//effacement des fichiers intermédiaires
				File.Delete(pathFicsorPrefixe);
				if (epopClientConfiguration == null)
				{
					epopClientConfiguration = new EPOPClientConfiguration();
					epopClientConfiguration.LoadFromFile();
				}
				if (pathFicsorPrefixeZip != "")
				{
					Basket lBasket = new Basket("");
					lBasket.AddFile(pathFicsorPrefixeZip);
					// The signing value is computed after the zip is added to the basket and
					// before the credentials are asked for.
					Basket.CalculateEpopSigning();
					string sUser = string.Empty; string sPassword = string.Empty;
					EPMSILoginForm.Identify(ref sUser, ref sPassword);
					epopClientConfiguration.EpmsiUser = sUser;
					epopClientConfiguration.EpmsiPassword = sPassword;
					// A transmission failure goes to the outer catch, so no backup copy is made
					// for that attempt.
					ClientTransmitter.TransmitBasket(lBasket, epopClientConfiguration);
					// On first use, the backup folder is created and seeded from the application's
					// sys\sauvegarde files, skipping names already present. An existing folder is
					// not seeded again.
					if (!Directory.Exists(sPathSauvegarde))
					{
						Directory.CreateDirectory(sPathSauvegarde);
						if (Directory.Exists(sPathApp + @"\sys\sauvegarde"))
						{
							String [] fichiers = Directory.GetFiles(sPathApp + @"\sys\sauvegarde");
							foreach (string file in fichiers)
								if (!File.Exists(Path.Combine(sPathSauvegarde, Path.GetFileName(file))))
									File.Copy(file, Path.Combine(sPathSauvegarde, Path.GetFileName(file)));
						}
					}
					// The backup copy is named <name>.ambp_<GenerateId>.zip. Because the overwrite
					// flag is set, a second copy made within the same second replaces the first.
					File.Copy(pathFicsorPrefixeZip, sPathSauvegarde + "\\" + nomFic  + ".ambp_"  + GenerateId() + ".zip", true);
				}
			}
			catch(Exception ex) 
			{
				MessageBox.Show(
					ex.GetBaseException().GetType() + " : " +
					ex.GetBaseException().Message,
					"Exportation annulée", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		/// <summary>
		/// Génère un Identifiant unique pour le ZIP
		/// </summary>
		/// <returns></returns>
        private string GenerateId()
        {
            // Builds a string of digits from the current-culture short date split on '/' and ':',
            // plus the time. A part such as 5 becomes 05, the third part is padded to four
            // characters, and hour, minute and second each take two digits. The part order follows
            // the culture's short-date pattern.
            char[] sep = {'/', ':'};
            DateTime dt = DateTime.Now;
            string[] str;
            str = dt.Date.ToString("d").Split(sep);
            string[] theDate = {str[0].PadLeft(2, '0'), 
                                   str[1].PadLeft(2, '0'), 
                                   str[2].PadLeft(4, '0'), 
                                   dt.Hour.ToString().PadLeft(2, '0'), 
                                   dt.Minute.ToString().PadLeft(2, '0'), 
                                   dt.Second.ToString().PadLeft(2, '0')};
			return String.Concat(theDate);
		}
		/// <summary>
		/// Exportation en fichier .ambp
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnExportFic_Click(object sender, EventArgs e)
		{
			// Runs the same query, field widths and validation as btnePOP_Click, on table aaa with
			// the stored parameters. The archive goes to a folder the user picks and is not
			// transmitted.
			FormatReader m_oFmt = new FormatReader();
            CFichierText fichier = new CFichierText();
            string sFicSaveSql = sPathWorkApp + ConfigurationManager.AppSettings["ficsor"];
            if (!Directory.Exists(sPathWorkApp + @"\sys\wks"))
            {
                Directory.CreateDirectory(sPathWorkApp + @"\sys\wks");
            }
            String sPathLog = sPathWorkApp + ConfigurationManager.AppSettings["logout"];
			string temp = "";
			String sRepertoire = ""; 
			sRepertoire = sPathLog.Substring(0, sPathLog.LastIndexOf("\\"));
            string sNomRef = sPathWorkApp + ConfigurationManager.AppSettings["a01_exp"]; 
			string sProduct = System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion;
			string sPathWks = sPathWorkApp + ConfigurationManager.AppSettings["wks"];
			string sPathRefLstFic = sPathWorkApp + ConfigurationManager.AppSettings["RefLstFic"];
			string refpath = "";
			int iNbLu = 0;
			int iNbOK = 0;
			int iNbKO = 0;
			string sLibColFicIn = "fichier";
			string Champ = "champ";
			int iPosRefFmt = 5;
			int iPosTaillRef = 0;
			int iPosRefErr = 2;
			// Le nom des colonnes
			int iIndexColNomFic = 0;
			int iIndexColFormat = 3;
			int iIndexColType = 2;
			
			string sExtension = "aaa";
			int TotalComptage;
			bool bAffCart = false;
			char sep = '|';
			try 
			{
				//Remplir le tableau avec le fichier xml
				DataTable tabFicIn = m_oFmt.ReadXmlToDatatable(sPathRefLstFic, sLibColFicIn);
				if (tabFicIn == null )
				{
					throw new NullReferenceException("Impossible d'interpréter le fichier " + sPathRefLstFic);
				}

				//Récupére le fichier à traiter
				DataTable tabTableInfo = m_oFmt.ReadXmlToDatatable(sNomRef, Champ);
				if (tabTableInfo == null)
				{
					throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRef);
				}

				//Création colonne clé unique.
				DataColumn[] colPK = new DataColumn[1];
				string colTableName = "extension";
				colPK[0] = tabFicIn.Columns[colTableName];
				tabFicIn.PrimaryKey = colPK;
				// As with the transmission, the aaa row of the file list is used whatever is
				// selected in the combo.
				DataRow foundRow = tabFicIn.Rows.Find(sExtension);
				//Le row qui correspond
				String sFormat = foundRow.ItemArray[iIndexColFormat].ToString();
				String tpsFichierOutCtl = sPathWks + "\\" + sFormat + ".ctl.err.out.txt"; 
				
				int[] tabSizeCham = m_oMet.RecupListTailleChamps(tabTableInfo, iPosTaillRef);
				if (!m_oMet.CreateFolder(sRepertoire))
				{
					throw new Exception("Impossible de créer le dossier ");
				}

				//Nettoyage du répertoire temporaire 
				temp = sPathWorkApp + ConfigurationManager.AppSettings["temp"];

				if (!m_oMet.DeleteFolder(temp))
				{
					throw new Exception("Impossible de supprimer le dossier ");
				}

				if (!m_oMet.CreateFolder(temp))
				{
					throw new Exception("Impossible de créer le dossier ");
				}

				//Selection à partir des requêtes SQL des données
				string nIdFinessGeo;
				string nIdFinessJur;
				string nIdPeriode;
				string nIdAnnee;
				nIdFinessGeo= m_oTrtBD.RechBDDParamByNom("FINESSG");
				nIdFinessJur= m_oTrtBD.RechBDDParamByNom("FINESSJ");
				nIdPeriode= m_oTrtBD.RechBDDParamByNom("Periode");
				nIdAnnee= m_oTrtBD.RechBDDParamByNom("Annee");
				string[] _Periode = m_oMet.TrPeriodeToDate(nIdPeriode, nIdAnnee, null);

				string sql;
				string sSql = " WHERE "+ sExtension + ".FINESSGEO = Config.FINESSG AND "
					+ sExtension + ".FINESSJUR = Config.FINESSJ AND "
					+ sExtension + ".DATEDEBUT = '" + _Periode[0] + "' AND "
					+ sExtension + ".DATEFIN = '" + _Periode[1] + "'";
				sql = "SELECT "+ sExtension + ".* FROM "+ sExtension + " ,Config " + sSql;

				// Nom du fichier à creer
				string _Finess = "999999999";
				if (rbtDGF.Checked)
				{
					_Finess = nIdFinessJur;
				}
				else if (rbtOQN.Checked)
				{
					_Finess = nIdFinessGeo;
				}

				//récuperation du nom du fichier a enregistré
				SaveFicExp.InitialDirectory = ".";
				// Filtre les sélections avec les fichiers importables
				SaveFicExp.Filter = "Tous les fichiers (*.*)|*.*" ;
				SaveFicExp.AddExtension = true;
				SaveFicExp.CheckPathExists = true;
				// This suggested name is only the dialog's default. Only the folder of the chosen
				// path is used afterwards.
				SaveFicExp.FileName = _Finess + ".ambp." + nIdAnnee + "." + Convert.ToString(Convert.ToInt32(nIdPeriode) * 3) + ".pop.zip";
				SaveFicExp.Title = "Enregistrement du fichier : " + foundRow.ItemArray[iIndexColNomFic];
				if (DialogResult.OK == SaveFicExp.ShowDialog()) 
				{
					// Same base name as the transmitted export: identifier.year.(period×3), so a
					// stored period index of 1 ends in .3.
					string nomFic = _Finess + "." + nIdAnnee + "." + System.Convert.ToString(System.Convert.ToInt32(nIdPeriode) * 3 );
					sRepertoire = SaveFicExp.FileName;
					sRepertoire = Path.GetDirectoryName(sRepertoire);

					String pathFichierZip = sRepertoire + "\\" + nomFic + ".ambp.zip";
					// The plain file is built in the work folder, and the intermediate zip in the
					// chosen folder.
					String pathFichier = sPathWks + "\\" + nomFic + ".ambp";

					// A false result from isThePathCorrect for the chosen folder, checked against
					// the working folder, cancels the export. The message forbids that folder and
					// its subfolders.
					if (!m_oMet.isThePathCorrect(sRepertoire, sPathWorkApp))
					{
						throw new Exception("Vous ne pouvez pas enregistrer le fichier dans ce répertoire ou ses sous-répertoires");
					}

					//Remplir le fichier à exporter
					StreamWriter SWFicsor = new StreamWriter(sFicSaveSql, false);
					// -1 marks a fill that never reported a count. Otherwise it is replaced by
					// nblig after the fill.
					TotalComptage = -1;
					//Prépare les tables directement en .dat
					try
					{
						fichier.RemplirFichierFixe(sPathWorkApp, SWFicsor, sExtension, sql, 
							tabSizeCham, 1);
					}
					finally
					{
						SWFicsor.Close();
					}
					TotalComptage = fichier.nblig;

					//	verification tailles du fixe
					m_oFmt.ControlValidFic(sNomRef, sFicSaveSql, tpsFichierOutCtl, pathFichier, 
						refpath, out iNbLu, out iNbOK, out iNbKO);
					// The checked fixed-width output goes to pathFichier, which EnvEpop packs
					// below. Errors go through tpsFichierOutCtl into the log.
					m_oFmt.InterpretValidFic(sPathWorkApp, sProduct, tpsFichierOutCtl, sPathLog,
						sep, iPosRefErr, iPosRefFmt, sNomRef, Champ, 
						iNbLu, iNbOK, iNbKO, bAffCart);

					//effacement des fichiers intermédiaires
					File.Delete(sFicSaveSql);

                    File.Delete(tpsFichierOutCtl);

					// The user can still abandon after reading the log. The scratch files are
					// already deleted, and nothing has been packed yet.
					if (iNbKO > 0)
					{
						Util.OuvrirDocument(sPathLog).WaitForExit();
						if (MessageBox.Show("Des erreurs ont été détectées, voulez-vous quand même exporter?", "Exportation du fichier " + foundRow.ItemArray[iIndexColNomFic], 
							MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						{
							MessageBox.Show("Exportation du fichier '" + foundRow.ItemArray[iIndexColNomFic] + "' annulée");
							return;
						}
					}

					//Traitement des anomalies et interprétation
					if (TotalComptage == -1)
					{
						// Only a nblig of -1 reaches this, because a fill exception goes to the
						// outer catch first.
						throw new Exception("Le remplissage du fichier ne s'est pas correctement déroulé. Exportation de ce fichier annulée");
					}

					if (TotalComptage == 0 )
					{
						File.Delete(pathFichier);
						throw new Exception("Fichier vide");
					}

					// Packs pathFichier into pathFichierZip in the chosen folder, with the file
					// list's type and display name.
					EnvEpop(foundRow.ItemArray[iIndexColType].ToString(), pathFichier, pathFichierZip, foundRow.ItemArray[iIndexColNomFic].ToString());

					//Archivage du fichier Ambp et des données
					File.Delete(pathFichier);

					// Export receives the chosen folder. The intermediate zip at pathFichierZip is
					// deleted after it returns.
					Basket lBasket = new Basket("");
					lBasket.AddFile(pathFichierZip);
					lBasket.Export(sRepertoire);
					//Suppression Fichier Zip

					File.Delete(pathFichierZip);
					// Success is reported by replacing label7's help text, not in a message box.
					label7.Text = "Exportation terminée";

				}
			}
			catch(Exception ex) 
			{
				MessageBox.Show(
					ex.GetBaseException().GetType() + " : " +
					ex.GetBaseException().Message,
					"Exportation annulée", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		
		private void mnuManuel_Click(object o, EventArgs e)
		{
			// Opens the manual through Util.OuvrirDocument and blocks the window until the viewer
			// process exits. Any failure is shown with its message only.
			string sPathDoc = sPathWorkApp + ConfigurationManager.AppSettings["doc"];
			try
			{
				Process lProcess = Util.OuvrirDocument(sPathDoc);
                lProcess.WaitForExit();
			}
			catch(Exception exc)
			{
				string sErreur = exc.Message;
				MessageBox.Show(sErreur, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void mnuApropos_Click(object o, EventArgs e)
		{
			// Modal about box owned by this window, given the application folder.
			nsApropos.Apropos Frm = new nsApropos.Apropos(sPathApp);
			Frm.ShowDialog(this);
		}

		/// <summary>
		/// Initialise le controle des périodes de traitement
		/// </summary>
		private void InitPeriode()
		{
			//Remplit la liste des périodes
			string sFic= sPathWorkApp + ConfigurationManager.AppSettings["RefPeriode"]; 
			// LoadRef fills the combo, unsorted, from the Periode column of the reference file and
			// returns it. A null return is thrown as an error that Form1_Load reports.
			string sCol = "Periode";
			bool bTrier = false;
			cmbPeriode = (ComboBox)m_oMet.LoadRef(cmbPeriode, sFic, sCol, bTrier) ;
			if (cmbPeriode == null) 
			{
				throw new NullReferenceException("Impossible de remplir les références de la période.");
			}
			// Default selection until SelectionnerPeriode restores the stored index. The list
			// needs at least two entries, or this assignment throws.
			cmbPeriode.SelectedIndex = 1;
		}
		private void InitAnnee()
		{
			//Remplit la liste des années
			string sFic= sPathWorkApp + ConfigurationManager.AppSettings["RefAnnee"]; 
			string sCol = "Annee";
			bool bTrier = false;
			// Same fill as InitPeriode, from the Annee column of its own reference file. The null
			// message reuses the period wording.
			cmbAnnee = (ComboBox)m_oMet.LoadRef(cmbAnnee, sFic, sCol, bTrier) ;
			if (cmbAnnee == null) 
			{
				throw new NullReferenceException("Impossible de remplir les références de la période.");
			}
			// Defaults to the first year until SelectionnerAnnee restores the stored text. The
			// list must not be empty.
			cmbAnnee.SelectedIndex = 0;
		}

		/// <summary>
		/// Remplissage de la liste des fichiers
		/// </summary>
		private void InitListeFichiers()
		{
			//Remplit la liste
			string sPathRefLstFic = sPathWorkApp + ConfigurationManager.AppSettings["RefLstFic"]; 
			string sLibColFicIn = "fichier";
			string sLibColFicExt = "extension";
			string sLibColFicLib = "libelle";
			// Filled from the file list with the fichier, extension and libelle columns.
			// btnImport_Click treats SelectedValue as the extension key.
			cmbListFic = (ComboBox)m_oMet.LoadRef(cmbListFic, sPathRefLstFic, sLibColFicIn, 
				sLibColFicExt, sLibColFicLib, null);
			if (cmbListFic == null) 
			{
				throw new NullReferenceException("Impossible de fournir la liste des fichiers.");
			}
		}

		/// <summary>
		/// Lit la configuration et vérifie la présence des fichiers obligatoires
		/// </summary>
		/// <param name="sVersion"></param>
		/// <param name="sSignature"></param>
		/// <returns></returns>
		private string[] LireConfiguration(out string sVersion, out string sSignature)
		{
            // InfoCfg reads the cfg file named in appSettings from the application folder. It
            // returns the list of files to check and passes back the expected version and
            // signature through the out parameters.
            string[] tabListFile = m_oMet.InfoCfg(sPathWorkApp, out sVersion, out sSignature, this.sPathApp + ConfigurationManager.AppSettings["cfg"]);
			if (tabListFile == null)
			{
				MessageBox.Show("L'application a rencontré une erreur. Elle ne peut pas démarrer.");
				return null;
			}
			// On s'assure que les fichiers obligatoires DLL ET FICHIER EXE sont là
			for (int compteurTabList = 0; compteurTabList < tabListFile.Length; compteurTabList++)
			{
				// Every listed file must exist. The first missing one hides the window, is named
				// in a message, and makes the method return null, which both callers treat as
				// fatal.
				if (!File.Exists(tabListFile[compteurTabList]))
				{
					this.Visible = false;
					MessageBox.Show("Erreur de configuration : fichier " + tabListFile[compteurTabList] + " absent", "FICHSUP");
					return null;
				}
			}
			return tabListFile;
		}

		/// <summary>
		/// Vérifie que la signature calculée des fichiers est égale à la signature attendue
		/// </summary>
		/// <param name="tabListFile"></param>
		/// <param name="sSignature"></param>
		/// <returns></returns>
		private bool VerifierSignature(string[] tabListFile, string sSignature)
		{
			// Form1_Load passes a list already checked against null. These checks only guard
			// against other callers.
			if (tabListFile == null)
			{
				throw new NullReferenceException("fichier de configuration invalide");
			}
			if (sSignature == null)
			{
				throw new NullReferenceException("signature invalide");
			}
			// CalculVersion computes one value over all the listed files. Any difference from the
			// configured signature hides the window and returns false.
			string tmpCtrlSum = ControlIntegrite.CalculVersion(tabListFile);
			if (tmpCtrlSum != sSignature)
			{
				this.Visible = false;
				MessageBox.Show("Erreur de configuration : les fichiers systèmes sont corrompus.", "FICHSUP");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Affiche le titre de la fenetre
		/// </summary>
		/// <param name="sVersion"></param>
		private void AfficherTitre(string sVersion)
		{
			// The title is built from stored parameters rather than the controls. This makes it
			// usable at load, before any control has been edited.
			string strFinessGeog = this.m_oTrtBD.RechBDDParamByNom("FINESSG");
			string strFinessJur = this.m_oTrtBD.RechBDDParamByNom("FINESSJ");
			string strPeriode = this.m_oTrtBD.RechBDDParamByNom("Periode");
			string strAnnee = this.m_oTrtBD.RechBDDParamByNom("Annee");

			// Same identifier choice as the handlers: legal for DGF, geographic for OQN, otherwise
			// the fallback.
			String FINESSPSY = "999999999";
			if (rbtDGF.Checked)
			{
				FINESSPSY = strFinessJur;
			}
			else if (rbtOQN.Checked)
			{
				FINESSPSY = strFinessGeog;
			}

			this.Text = m_oMet.EcritTitre(Application.ProductName, FINESSPSY, strPeriode, strAnnee, sVersion);
		}

		/// <summary>
		/// met à jour le champ FINESSJUR
		/// </summary>
		private void InitFinessJ()
		{
			string strFinessJur = "FINESSJ";
			// Assigning Text does not raise Leave, so the stored value is restored without being
			// validated or saved again.
			this.txtFINESSJ.Text = this.m_oTrtBD.RechBDDParamByNom(strFinessJur);
		}

		/// <summary>
		/// Met à jour le champ FINESSG
		/// </summary>
		private void InitFinessG()
		{
			string strFinessGeo = "FINESSG";
			this.txtFINESSG.Text = this.m_oTrtBD.RechBDDParamByNom(strFinessGeo);
		}

		/// <summary>
		/// met à jour le champ PERIODE
		/// </summary>
		private void SelectionnerPeriode()
		{
			string sNomcol = "Periode";
			// The stored value is the index written by cmbPeriode_Leave. An empty or non-integer
			// value keeps InitPeriode's default index 1. An index past the end of the list throws,
			// and Form1_Load reports it.
			string sNompath = this.m_oTrtBD.RechBDDParamByNom(sNomcol);

			if (sNompath == "" || sNompath == null) 
			{
				return;
			}
			if (m_oMet.IsInteger(sNompath) ) 
			{
				cmbPeriode.SelectedIndex = Convert.ToInt32(sNompath);
			}
		}

		/// <summary>
		/// met à jour le champ AnneeMode
		/// </summary>
		private void SelectionnerAnnee()
		{
			string sNomcol1 = "Annee";
			// The stored year text is put back into the combo's Text. An empty or missing value
			// keeps InitAnnee's default.
			string sNompath1 = m_oTrtBD.RechBDDParamByNom(sNomcol1);
			if (sNompath1 == "" || sNompath1 == null) 
			{
				return;
			}
			cmbAnnee.Text = sNompath1;
		}

		/// <summary>
		/// met a jour le champ STATUT
		/// </summary>
		private void SelectionnerStatut()
		{
			string sNomcol = "Statut";
			// Only the exact values DGF and OQN change the selection; anything else keeps the
			// designer default, rbtDGF. Changing Checked here runs the CheckedChanged handlers,
			// which store the status again and rebuild the title from the combos.
			string sNompath = m_oTrtBD.RechBDDParamByNom(sNomcol);
			if (sNompath == "" || sNompath == null) 
			{
				return;
			}
			if (sNompath == "DGF")
			{
				rbtDGF.Checked = true;
			}
			if (sNompath == "OQN")
			{
				rbtOQN.Checked = true;
			}
		}

		/// <summary>
		/// Encapsulation appel à la componsante EPOP
		/// </summary>
		/// <param name="stypeTt"></param>
		/// <param name="sPathFichierInput"></param>
		/// <param name="sPathFichierOutput"></param>
		/// <param name="sCommentaire"></param>
		private void EnvEpop(string stypeTt, string sPathFichierInput, string sPathFichierOutput, string sCommentaire)
		{
			// Packs one file into an archive at sPathFichierOutput. Its fields come from the
			// stored parameters and the status buttons, and it is signed with a value computed
			// over the configured files and the application binaries.
			string[] tabFileSource = new string[1];
			tabFileSource[0] = sPathFichierInput;
			// The product version is cut at its last dot, so a version a.b.c.d appears as a.b.c in
			// the application name.
			String sNomAppli = System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion.Substring(0, System.Windows.Forms.Application.ProductVersion.LastIndexOf("."));
			string sSignatureCfg;
			// This reloads the configuration and also overwrites the sVersion field used in
			// window titles. If a listed file is missing, it shows a message and the signature
			// step is aborted.
			string[] tabListFileCalcul = this.LireConfiguration(out sVersion, out sSignatureCfg);
			if (tabListFileCalcul == null)
			{
				throw new NullReferenceException("Impossible de calculer la signature du panier.");
			}
			// The configured files come first, then the eight binaries. With three configured
			// files, the array has 11 entries and the binaries start at index 3.
			string[] tabListDllEXE = this.RecupListDllEtExe(sPathApp);
			string[] tabListFile = new string[tabListFileCalcul.Length + tabListDllEXE.Length];
			for (int incd = 0; incd < tabListFileCalcul.Length; incd++)
			{
				tabListFile[incd] = tabListFileCalcul[incd];
			}
			for (int incd = tabListFileCalcul.Length; incd < tabListFileCalcul.Length + tabListDllEXE.Length; incd++)
			{
				tabListFile[incd] = tabListDllEXE[incd - tabListFileCalcul.Length];
			}
            // This signature covers the configured files and the binaries. VerifierSignature at
            // load covers only the configured files.
            string sSignatureApp = ControlIntegrite.CalculVersion(tabListFile);
			string sFINESSG = "FINESSG";
			string sFINESSJ = "FINESSJ";
			string sPeriode = "Periode";
			string sAnnee = "Annee";
			string sFINESSG1 = this.m_oTrtBD.RechBDDParamByNom(sFINESSG);
			string sFINESSJ1 = this.m_oTrtBD.RechBDDParamByNom(sFINESSJ);
			string sPeriode1 = this.m_oTrtBD.RechBDDParamByNom(sPeriode);
			string sAnnee1 = this.m_oTrtBD.RechBDDParamByNom(sAnnee);
			String sFinessRenseigne = "999999999";
			// The status is lowercase here, unlike the DGF and OQN values stored under Statut. If
			// neither button is checked, it falls back to dgf with identifier 999999999.
			String sStatut = "dgf";
			if (rbtDGF.Checked)
			{
				sStatut = "dgf";
				sFinessRenseigne = sFINESSJ1;
			}
			else if (rbtOQN.Checked)
			{
				sStatut = "oqn";
				sFinessRenseigne = sFINESSG1;
			}

			GestionArchivePop.ePOPArchive pArch = new GestionArchivePop.ePOPArchive();
			pArch.ajoutFichier(sPathFichierInput);
			pArch.Annee = sAnnee1;
			pArch.ApplicationCible = "mat2a";
			pArch.ApplicationGeneratrice = sNomAppli;
			pArch.ChampPMSI = "psy";
			pArch.Statut = sStatut;
			pArch.Finess = sFinessRenseigne;
			pArch.NbPartiesArchive = "1";
			pArch.NumeroArchive = "0";
			// The stored period index is multiplied by 3 here, as in the file names: index 4 gives
			// 12.
			pArch.Periode = Convert.ToString(Convert.ToInt32(sPeriode1) * 3);
			pArch.SignatureApplicationGeneratrice = sSignatureApp;
			pArch.TypeArchive = stypeTt;
			// ArchiveID is the integrity value of the input file followed by the type, so the same
			// content and type give the same ID.
			pArch.ArchiveID = UtilPOP.ControlIntegrite.CalculVersion(tabFileSource) + stypeTt;
			pArch.DatafileName = "Data.zip";
			pArch.Commentaire = sCommentaire;
            pArch.ArchiveFilePath = sPathFichierOutput;
			// temp\epop is created if missing and used as the archive builder's working folder.
			string sPath = sPathWorkApp + ConfigurationManager.AppSettings["temp"] + @"\epop\";
			if (!Directory.Exists(sPath))
			{
				Directory.CreateDirectory(sPath);
			}
			pArch.RepertoireTemporaire = sPath;
			// Builds the archive, checks the written file at the output path, then resets the
			// object.
			pArch.construitArchive();
			pArch.verifieArchive(sPathFichierOutput);
			pArch.razArchive();

		}

		/// <summary>
		/// Récupère la liste des fichier dll et exe
		/// </summary>
		/// <param name="sPathApp"></param>
		/// <returns></returns>
		public string[] RecupListDllEtExe(string sPathApp)
		{
			// Only the folder's existence is checked. The eight fixed paths are returned whether
			// or not the files exist.
			if (Directory.Exists(sPathApp))
			{
				string[] tabFileSource = new String[8];
				int j = 0;
				tabFileSource[j++] = sPathApp + @"\atihutils.dll";
				tabFileSource[j++] = sPathApp + @"\QuateviaZipNetLib.dll";
				tabFileSource[j++] = sPathApp + @"\ControlIntegrite.dll";
				tabFileSource[j++] = sPathApp + @"\fichsup.cfg";
				tabFileSource[j++] = sPathApp + @"\FICHSUP-PSY.exe";
				tabFileSource[j++] = sPathApp + @"\FICHSUP-PSY.exe.config";
				tabFileSource[j++] = sPathApp + @"\GestionArchivePOP.dll";
				tabFileSource[j++] = sPathApp + @"\ZipForge2003.dll";
				return tabFileSource;
			}
			else
			{
				throw new Exception("Dossier " + sPathApp + " inexistant");
			}

		}
		
		/// <summary>
		/// Invoque ePOP.exe
		/// </summary>
		/// <param name="sNomTt"></param>
		/// <param name="sPathEpop"></param>
		/// <returns></returns>
		public bool ExpEnvoiEpop(string sNomTt, string sPathEpop)
		{
			//Ouverture du fichier .ini
			IniFile ini = new IniFile(sPathEpop + @"\epop.ini"); 
			// Writes the name under section export, key nomfic, of epop.ini in the given folder.
			// This happens outside the try, so a write failure propagates. The executable is then
			// started without waiting; a start failure shows a warning and returns false.
			ini.IniWriteValue("export", "nomfic", sNomTt);

			try 
			{
				//Execution epop selon la méthode Win32 (executer fichier .exe)
				Process.Start(sPathEpop + @"\e-POP.exe");
				return true;
			}
			catch 
			{
				MessageBox.Show("Impossible d'ouvrir l'application e-POP",@"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}
		}

		private void mnuParamRepertoire_Click(object sender, EventArgs e)
		{
			try
			{
				// The wait cursor is restored in finally, even if the dialog throws.
				this.Cursor = Cursors.WaitCursor;
				Interface_graphique.FrmParam Frm = new FICHSUP_PSY.Interface_graphique.FrmParam();
				// Modal : au démarrage, la suite du chargement lit le paramétrage saisi
				Frm.ShowDialog();
			}
			catch (Exception exc)
			{
				// Only the message is shown. At startup, Form1_Load then carries on with whatever
				// settings already exist.
				MessageBox.Show(exc.Message);
			}
			finally
			{ this.Cursor = Cursors.Default; }
		}
	}
}
