/*
 * A Windows Forms dialog that lists the records of one table for the current FINESS pair and
 * quarter, and lets the user add, edit or delete them. The constructor reads the table's extension
 * attributes and format file, adds the previous quarter to the database if it is not there, and
 * loads the grid through RecupBase. Each button checks both FINESS numbers first. It then opens
 * the record editor through OuvrirFenSaisie, or deletes the selected row, and reloads the shared
 * dt field the same way. The reload sorts on the first column, descending. Errors from these steps
 * are shown in a warning box rather than thrown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using System.Data;

using QUATEVIA.API.PP.UTILS.BD;
using FICHSUP_PSY.Format;

namespace FICHSUP_PSY.Interface_graphique
{
	/// <summary>
	/// Description récapitulative de ISaisie.
	/// </summary>
	public class ISaisie : System.Windows.Forms.Form
	{
		/// <summary>
		/// Read-only grid bound to dt; RecupBase reassigns it with the grid returned by
		/// AjoutDataGridTableStyle.
		/// </summary>
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Button btnNew;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnClose;
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Variables
		/// <summary>
		/// These three come from the one Util instance made in the constructor, so they share its
		/// business and database objects.
		/// </summary>
		private FICHSUP_PSY.metier.CMetier m_CMetier ;
		private FICHSUP_PSY.Classe.Util parametrageUtil;
		private FICHSUP_PSY.BDD.DatabaseOperations m_CtrtBd;

		private string sFinessGeo;
		private string sFinessJur;
		private string sTrimestre;
		private string sAnnee;
		private string sNomEntite;
		private string sNomExt;
		private string sNomTableExt;
		private string sNomRefFic;
		private string sNomTableRefFic;
		private string sPathApp;
		private string sNomRef;
		private string sNomTableRef;
		/// <summary>
		/// Passed to RecordEditForm so the editor knows whether it creates, updates or deletes a
		/// record.
		/// </summary>
		public	enum		eRetourTrt{Nouveau,MiseAJour,Suppression};

		private int ipositionType ;
		/// <summary>
		/// Index that RechIndexTable finds for this table in the format file; RecupBase receives it
		/// as iIndexFic.
		/// </summary>
		private int iNumcolRecupHisto ;
		/// <summary>
		/// Key column name, used to read the record identifier in OuvrirFenSaisie and to target the
		/// delete.
		/// </summary>
		private string sNomKey ;
		private int[] num_col = new int[]{1,2,3,4,5} ;
		/// <summary>
		/// Table most recently loaded by RecupBase; each action replaces it after the edit or
		/// delete.
		/// </summary>
		private DataTable dt ;

		#endregion 
		private System.Windows.Forms.Label lblParamFinessJ;
		private System.Windows.Forms.Label lblParamFinessG;
		private System.Windows.Forms.Label lblParamPeriode;

		#region Contruction et Destruction de la fenêtre
		
		//constructeur
		public ISaisie(string sPathApp,string[] sListKeys,string sNomTable,string sTrimestre,string sAnnee,
			         string sFinessG,string sFinessJ,string sNomRef,string sNomTableRef,string sNomRefFic,string sNomTableRefFic,int iPosTyp)
		{
			//
			// Requis pour la prise en charge du concepteur Windows Forms
			//
			InitializeComponent();

			parametrageUtil = new FICHSUP_PSY.Classe.Util();
			m_CMetier =parametrageUtil._oMet;
			m_CtrtBd = parametrageUtil._oTrtBD;

			FormatReader fmt = new FormatReader();

			this.sFinessGeo = sFinessG;
			this.sFinessJur = sFinessJ;
			this.sTrimestre = sTrimestre;
			this.sAnnee = sAnnee;
			this.sNomEntite = sNomTable ;
			this.sNomRefFic = sNomRefFic ;
			this.sNomTableRefFic = sNomTableRefFic ;
			this.sPathApp = sPathApp ;
			this.sNomRef = sNomRef ;
			this.sNomTableRef = sNomTableRef ;
			this.ipositionType = iPosTyp ;

			// The returned array holds the period start at [0] and end at [1], as RecupBase uses
			// them in its date filter.
			string [] periode = m_CMetier.TrPeriodeToDate(this.sTrimestre,this.sAnnee,null) ;
			string [] tabkey = null ;

			int iPosNomFic = 0;
			int iPosNomTable = 1;
			string nomElement = "extension" ;
			this.sNomKey = "NOBS" ;
			// The row's item 0 gives the display name used in the title, and item 1 gives the
			// table name that drives the editor switch and the delete.
			DataRow rowAttrib = m_CMetier.RechAttributFic(sNomTable,sNomRefFic,sNomTableRefFic,nomElement)	;

			
			sNomExt = rowAttrib.ItemArray[iPosNomFic].ToString() ;
			sNomTableExt = rowAttrib.ItemArray[iPosNomTable].ToString() ;

			DataTable dtRef = fmt.ReadXmlToDatatable(sNomRefFic,sNomTableRefFic) ;

			// Without the format file no column index can be found, so construction stops here.
			if ( dtRef == null )
			{
				throw new NullReferenceException("Impossible d'interpréter le fichier "+ sNomRefFic) ;
			}

			// iPosNomTable (1) is reused as the column of the format file searched for the table
			// name.
			this.iNumcolRecupHisto = m_CMetier.RechIndexTable(dtRef,iPosNomTable,sNomTable) ;

			// AffParam's result is split on ';' and must give at least three parts, or the label
			// lines below throw IndexOutOfRangeException.
			string [] param = m_CMetier.AffParam(sFinessG,sFinessJ,sTrimestre,sAnnee).Split(Convert.ToChar(";",System.Globalization.CultureInfo.InvariantCulture))	;

			lblParamFinessJ.Text = param[0] ;
			lblParamFinessG.Text = param[1] ;
			lblParamPeriode.Text = param[2] ;

			//Ajout dans la base du trimestre précédent si celui-ci n'existe pas.
			m_CtrtBd.AjoutTrimPrec(sPathApp,this.sNomEntite,sListKeys,tabkey,sFinessG,sFinessJ,sTrimestre,this.sAnnee,sNomRef,sNomTableRef) ;
			//Récupération de la base des fichiers
			dt = RecupBase(sPathApp,sNomEntite,periode,sNomRefFic,sNomTableRefFic,sNomRef,sNomTableRef,num_col,iNumcolRecupHisto,ipositionType,sNomKey) ;
			// Setting the sort after binding reorders the grid, since the grid shows dt's default
			// view: newest first column value on top.
			dt.DefaultView.Sort = dt.Columns[0].ColumnName+" DESC";

			this.Text ="Traitement : " + (this.sNomExt)  ;
		}
		#endregion 

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
			
		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de codes.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ISaisie));
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.btnNew = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.lblParamFinessJ = new System.Windows.Forms.Label();
			this.lblParamFinessG = new System.Windows.Forms.Label();
			this.lblParamPeriode = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.CaptionBackColor = System.Drawing.Color.LemonChiffon;
			this.dataGrid1.DataMember = "";
			this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid1.Location = new System.Drawing.Point(24, 104);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.ReadOnly = true;
			this.dataGrid1.Size = new System.Drawing.Size(736, 360);
			this.dataGrid1.TabIndex = 0;
			// 
			// btnNew
			// 
			this.btnNew.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnNew.Location = new System.Drawing.Point(39, 488);
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(130, 23);
			this.btnNew.TabIndex = 1;
			this.btnNew.Text = "Nouveau";
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(323, 488);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(126, 23);
			this.btnUpdate.TabIndex = 2;
			this.btnUpdate.Text = "Mettre à jour";
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(607, 488);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(130, 23);
			this.btnDelete.TabIndex = 3;
			this.btnDelete.Text = "Supprimer";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(607, 528);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(130, 23);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Fermer";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// lblParamFinessJ
			// 
			this.lblParamFinessJ.AutoSize = true;
			this.lblParamFinessJ.Location = new System.Drawing.Point(32, 16);
			this.lblParamFinessJ.Name = "lblParamFinessJ";
			this.lblParamFinessJ.Size = new System.Drawing.Size(0, 16);
			this.lblParamFinessJ.TabIndex = 5;
			// 
			// lblParamFinessG
			// 
			this.lblParamFinessG.AutoSize = true;
			this.lblParamFinessG.Location = new System.Drawing.Point(32, 40);
			this.lblParamFinessG.Name = "lblParamFinessG";
			this.lblParamFinessG.Size = new System.Drawing.Size(0, 16);
			this.lblParamFinessG.TabIndex = 6;
			// 
			// lblParamPeriode
			// 
			this.lblParamPeriode.AutoSize = true;
			this.lblParamPeriode.Location = new System.Drawing.Point(32, 64);
			this.lblParamPeriode.Name = "lblParamPeriode";
			this.lblParamPeriode.Size = new System.Drawing.Size(0, 16);
			this.lblParamPeriode.TabIndex = 7;
			// 
			// ISaisie
			// 
			this.AcceptButton = this.btnNew;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(230)), ((System.Byte)(150)));
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.Add(this.lblParamPeriode);
			this.Controls.Add(this.lblParamFinessG);
			this.Controls.Add(this.lblParamFinessJ);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnUpdate);
			this.Controls.Add(this.btnNew);
			this.Controls.Add(this.dataGrid1);
			this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ISaisie";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ISaisie";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//Btn quitter
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// btnClose also carries DialogResult.Cancel and is the form's CancelButton, so Escape
			// closes the form as well.
			Close();
		}

		//Btn new

		/// <summary>
		/// Méthode appelée lorsqu'on clique sur le bouton "New"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnNew_Click(object sender, System.EventArgs e)
		{
			
			FormatReader fmt = new FormatReader() ;
			try
			{
				string [] periode = m_CMetier.TrPeriodeToDate(sTrimestre,sAnnee,null) ;

				eRetourTrt TypeTrt = eRetourTrt.Nouveau;

				try
				{
					// VerifFmtFiness reports a bad number with FormatException; it is rewrapped
					// with a hint naming the field, and the outer catch shows it.
					fmt.VerifFmtFiness(sFinessJur) ;
				}
				catch(FormatException erreurFiness) 
				{
					throw new Exception("Veuillez saisir le N° FINESS Juridique." + Environment.NewLine + erreurFiness.Message) ;
				}

				try
				{
					fmt.VerifFmtFiness(sFinessGeo) ;
				}
				catch(FormatException erreurFiness) 
				{
					throw new Exception("Veuillez saisir le N° FINESS Géographique." + Environment.NewLine + erreurFiness.Message) ;
				}
                
				// The result of the editor is not checked, so the grid is reloaded whether the
				// user saved or cancelled.
				OuvrirFenSaisie(TypeTrt);
				dt = RecupBase(sPathApp,sNomEntite,periode,sNomRefFic,sNomTableRefFic,sNomRef,sNomTableRef,num_col,iNumcolRecupHisto,ipositionType,sNomKey) ;
				dt.DefaultView.Sort = dt.Columns[0].ColumnName+" DESC";
			}
			catch(Exception exc)
			{
				// GetBaseException on the rewrapped FINESS errors returns that outer exception
				// itself, as it has no inner one, so the hint text is what appears.
				MessageBox.Show(exc.GetBaseException().GetType()+ " : " + Environment.NewLine + exc.GetBaseException().Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning)	;
			}
		}

		

		//bouton modif

		/// <summary>
		/// Méthode appelée lorsqu'on clique sur le bouton "Modifier"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
		
			FormatReader fmt = new FormatReader() ;
		
			try
			{
				string [] periode = m_CMetier.TrPeriodeToDate(sTrimestre,sAnnee,null) ;

				eRetourTrt TypeTrt = eRetourTrt.MiseAJour;

				// CurrentRowIndex is negative when the grid has no rows, so there is nothing to
				// edit.
				if(dataGrid1.CurrentRowIndex < 0)
				{
					MessageBox.Show("aucun enregistrement n'a été saisi", "Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return;
				}

				try
				{
					fmt.VerifFmtFiness(sFinessJur) ;
				}
				catch(FormatException erreurFiness) 
				{
					throw new Exception("Veuillez saisir le N° FINESS Juridique." + Environment.NewLine + erreurFiness.Message) ;
				}

				try
				{
					fmt.VerifFmtFiness(sFinessGeo) ;
				}
				catch(FormatException erreurFiness) 
				{
					throw new Exception("Veuillez saisir le N° FINESS Géographique." + Environment.NewLine + erreurFiness.Message) ;
				}

				// The cast needs the first cell to hold a boxed int; anything else throws
				// InvalidCastException, which the outer catch shows.
				int iPosition = ((int)dataGrid1[dataGrid1.CurrentRowIndex,0]);
				string strTri = dt.Columns[0].ColumnName ;
				
				// OuvrirFenSaisie reads the selected row from dataGrid1 itself, so the selection
				// must not change before this call.
				OuvrirFenSaisie(TypeTrt);

				DataView aDV = new DataView(dt);
				aDV.Sort = strTri;
				// The result of FindRows is discarded; only the second view's Find below sets the
				// grid position, using the descending sort on the first column of the grid's own
				// view.
				aDV.FindRows(iPosition);
				aDV = new DataView(dt,"",strTri +" DESC",DataViewRowState.CurrentRows);
				dataGrid1.CurrentRowIndex = aDV.Find(iPosition);
			
                
				// Reloading rebinds the grid to a new table; strTri, taken before the edit, is
				// reused for its sort.
				dt = RecupBase(sPathApp,sNomEntite,periode,sNomRefFic,sNomTableRefFic,sNomRef,sNomTableRef,num_col,iNumcolRecupHisto,ipositionType,sNomKey) ;

				dt.DefaultView.Sort = strTri +" DESC";



			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.GetBaseException().GetType() + " : Erreur : " + Environment.NewLine + exc.GetBaseException().Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning)	;
			}
		}


		//Bouton suppression

		/// <summary>
		/// Méthode appelée lorsqu'on clique sur le bouton "Supprimer"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			
			FormatReader fmt = new FormatReader() ;
			// Same Jet connection string as RecupBase builds: application path followed by the
			// "bd" app setting.
			string sBDToDelete = sPathApp + System.Configuration.ConfigurationManager.AppSettings["bd"] ;
			string sChaineConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBDToDelete;

			AccesBD sqlAcces = new AccesBD() ;
			
			string [] periode = m_CMetier.TrPeriodeToDate(sTrimestre,sAnnee,null) ;

			// This check runs outside the try, so an empty grid gives this message rather than the
			// exception box.
			if(dataGrid1.CurrentRowIndex < 0)
			{
				MessageBox.Show("aucun enregistrement n'a été saisi", "Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			// An invalid FINESS here shows the warning box of the catch below, as with the other
			// buttons.
			try{
				try
				{
					fmt.VerifFmtFiness(sFinessJur) ;
				}
				catch(FormatException erreurFiness) 
				{
					throw new Exception("Veuillez saisir le N° FINESS Juridique." + Environment.NewLine + erreurFiness.Message) ;
				}

				try
				{
					fmt.VerifFmtFiness(sFinessGeo) ;
				}
				catch(FormatException erreurFiness) 
				{
					throw new Exception("Veuillez saisir le N° FINESS Géographique." + Environment.NewLine + erreurFiness.Message) ;
				}
		
                
				//Suppression 
			    string sKey = dataGrid1[dataGrid1.CurrentRowIndex,0].ToString()  ;
				if ( sKey == null )
				{
					throw new NullReferenceException("Suppression impossible") ;
				}
				// The delete runs only on Yes, but the reload below runs in both cases.
				if(MessageBox.Show("Etes-vous sur de vouloir supprimer cet enregistrement?","",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)== DialogResult.Yes)
				{
					// The first cell's text is used as the value of the sNomKey column in the
					// extension table.
					m_CtrtBd.DeleteEnrInBDD(sChaineConnexion,sNomTableExt,sNomKey,sKey);
				}

				dt = RecupBase(sPathApp,sNomEntite,periode,sNomRefFic,sNomTableRefFic,sNomRef,sNomTableRef,num_col,iNumcolRecupHisto,ipositionType,sNomKey) ;
				dt.DefaultView.Sort = dt.Columns[0].ColumnName+" DESC";

			}catch(Exception exc)
			{
				MessageBox.Show(exc.GetBaseException().GetType() + " : " + Environment.NewLine + exc.GetBaseException().Message,"Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning)	;
			}
		}

		/// <summary>
		/// Selects the rows of sNomTable for the FINESS pair held in Config and the exact start and
		/// end dates, ordered by NOBS descending. It binds them to the grid, applies the table
		/// style and returns the table. The parameters shadow the fields of the same names. Quotes
		/// in the dates are doubled, and a null date becomes an empty string.
		/// </summary>
		public DataTable RecupBase(string sPathApp,string sNomTable,string[] sDate,string sNomRefFic,string sNomTableRefFic,string sNomRef,
				string sNomTableRef,int[] numcol,int iIndexFic,int iPosTyp,string sNomKey)
		{

			FormatReader m_Fmt = new FormatReader();

			string sBdEnCours = sPathApp + System.Configuration.ConfigurationManager.AppSettings["bd"] ;
			string sChaineConnexion = "provider = Microsoft.Jet.OLEDB.4.0;Data Source="+sBdEnCours;

			AccesBD sqlAcces = new AccesBD() ;

			// Column of the format file whose values head the grid columns (libelle).
			int iPosNomRef = 5;

			//Remplissage de la datagrid

			string sSQL ="SELECT a.* FROM "+sNomTable+" a,Config b WHERE a.FINESSGEO = b.FINESSG AND a.FINESSJUR = b.FINESSJ AND a.DATEDEBUT = '"+(sDate[0] ?? "").Replace("'","''")+"' AND a.DATEFIN = '"+(sDate[1] ?? "").Replace("'","''")+"' ORDER BY a.[NOBS] DESC" ;

			// A null result, such as from a failed query, is turned into an exception below rather
			// than bound to the grid.
			DataTable dt = sqlAcces.doREQ_SEL_DT(sSQL,sNomTable);

			if ( dt == null )
			{
				throw new NullReferenceException("Récupération de la base impossible") ;
			}

			// The grid is read-only: no add-new row (with one, an empty table makes Mono's grid fail
			// as soon as it takes the focus).
			dt.DefaultView.AllowNew = false;
			this.dataGrid1.DataSource=dt;
			// The styled grid replaces the field, so later reads of dataGrid1 use the returned
			// instance.
			dataGrid1 = m_CMetier.AjoutDataGridTableStyle(sPathApp,dataGrid1,sNomRefFic,sNomTableRefFic,sNomRef,sNomTableRef,dt,numcol,iIndexFic,iPosTyp,iPosNomRef,sNomKey);

			return dt ;
		}

		//Ouvrir fenêtre de saisie

		/// <summary>
		/// Méthode appelée lorqu'on modifie, se positionne sur la ligne du message a modifier, la sélectionne et l'ouvre dans une nouvelle fenêtre.
		/// </summary>
		/// <param name="TypeTrt"></param>
		/// <returns></returns>
		public bool OuvrirFenSaisie(eRetourTrt TypeTrt)
		{
			string sIdentifiant = null ;
			int iCurrentRowIndex;
			//pointe dans la base le bon enregistrement en fonction de la clef

			string nomElement = "extension" ;
			// The extension attributes are passed unchanged to the editor form.
			DataRow rowAttrib = m_CMetier.RechAttributFic(sNomEntite,sNomRefFic,sNomTableRefFic,nomElement)	;

			//si le bouton "modifier" est cliqué

			if(TypeTrt == eRetourTrt.Nouveau)//bouton nouveau
			{
				// A new record has an empty identifier and position -1, so the editor does not
				// look up an existing row.
				sIdentifiant = "" ;
				iCurrentRowIndex = -1 ; //pas de position
			}
			else
			{


				iCurrentRowIndex = dataGrid1.CurrentRowIndex;

				if(iCurrentRowIndex < 0 )
				{
					return false ; 
				}

					
				{
					string strTri = dt.Columns[0].ColumnName;
					

					DataView aDV = new DataView(dt);
					aDV.Sort = strTri;
					// The view sorted on the first column is searched for the selected first-cell
					// value; only the first match's key is kept.
					DataRowView[] aDRV = aDV.FindRows(dataGrid1[dataGrid1.CurrentRowIndex,0]);	//On recupere le num de la ligne pour s'y positionner
					
					
					foreach(DataRowView aDR in aDRV)
					{
						sIdentifiant = aDR[this.sNomKey].ToString() ;
						break ;
					}
					// sIdentifiant stays null when FindRows returned no rows, so the editor is not
					// opened.
					if ( sIdentifiant == null )
					{
						return false ;
					}

				}

			}

			bool isSaisieOK = false ;

	        // Only one extension table name opens RecordEditForm; any other name only shows a
	        // warning.
	        switch(this.sNomTableExt)
				{
					case "aaa":	
					{	
						
						ListeFichsup.RecordEditForm fen = new FICHSUP_PSY.ListeFichsup.RecordEditForm(sPathApp,rowAttrib,sIdentifiant,iCurrentRowIndex,TypeTrt ) ;
						if(fen.ShowDialog() == DialogResult.OK)
						{
							isSaisieOK = true ;
						}
						// A form shown with ShowDialog is not disposed when it closes, so it is
						// disposed here.
						fen.Dispose();
						break;
					}

					default: 
						isSaisieOK = false ;
						MessageBox.Show(" ce type de fichier n'existe pas ","Avertissement",MessageBoxButtons.OK,MessageBoxIcon.Warning) ;
						break ;
				}
            

			if(!isSaisieOK)
				return false;
                    
			return true;
		}

	}
}
