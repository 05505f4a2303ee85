/*
 * Business helpers for a fixed-width record processing tool: quarter codes and years become date
 * ranges, lines are checked against layout tables read from XML through FormatReader, reference
 * lists and grid styles are bound to WinForms controls, and text reports are written. DecoupFic
 * and CompParamFic each stream a source file to a destination line by line, count read, accepted
 * and rejected lines, then hand a report to EcritFichierLog. When asked, EcritFichierLog first
 * writes a header built by Cartouche from the Config table. Every Config value comes from
 * RechBDDParamByNom through the AccesBD given to the constructor, and that query must return
 * exactly one row. Layout tables hold one row per field; RecupTailleTotale sums the sizes into a
 * record length and RecupPositionChamp sums the sizes before a field into its offset.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using QUATEVIA.API.PP.UTILS.BD;
using FICHSUP_PSY.Format;

namespace FICHSUP_PSY.metier
{
	/// <summary>
	/// Stateless apart from the database access object, so one instance can serve every screen that
	/// shares that connection.
	/// </summary>
	public class CMetier
	{
		/// <summary>
		/// Used only by the RechBDDParamByNom overloads, and through them by Cartouche and
		/// CompParamFic; TestUnicite builds its own AccesBD instead.
		/// </summary>
		private AccesBD m_oAccesBD; 
		public CMetier(AccesBD oAccesBD)
		{
			m_oAccesBD = oAccesBD;
		}
	
		/// <summary>
		/// Succeeds only when the text parses as a 64-bit integer; otherwise it throws with the
		/// value and the parse message, so it never returns false and callers' checks either pass
		/// or propagate that exception.
		/// </summary>
		public bool IsInteger(string Valeur)
		{
			try{
				Convert.ToInt64(Valeur);
				return true;
			}
			catch(Exception e)
			{
				throw new Exception("La valeur " + Valeur + " n'est pas un entier : " + e.Message);
			}
		}

		/// <summary>
		/// Exact, case-sensitive string match against each entry; a null list or null value gives
		/// false rather than throwing.
		/// </summary>
		public bool bCompListe(string Val, string[] Liste)
		{
			if (Liste==null) return false;
			if (Val==null) return false;
			for(int i=0;i<Liste.Length;i++) 
			{
				if (Val==Liste[i]) return true;		
			}

			return false;
		}

		/// <summary>
		/// The start is always 1 January, and the end is the last day of the quarter given by the
		/// code, so periods are cumulative from the year's start. For example, ("2","2024","/")
		/// gives "01/01/2024" and "30/06/2024". With a null separator the parts are joined directly
		/// ("01012024"), which is the 8-character form StringToDate reads.
		/// </summary>
		public string[] TrPeriodeToDate(string sPer, string sAnnee,string sep)
		{		
			string[] sTabLib=new string[2];
			if(sep==null) sep="";
			switch(sPer)
			{
				case "1": 
					sTabLib[0] = "01" + sep +"01" + sep +sAnnee;
					sTabLib[1]= "31" + sep + "03" + sep+ sAnnee;
					break;
				case "2": 
					sTabLib[0] = "01" + sep +"01" + sep +sAnnee;
					sTabLib[1]= "30" + sep + "06" + sep+ sAnnee;
					break;
				case "3": 
					sTabLib[0] = "01" + sep +"01" + sep +sAnnee;
					sTabLib[1]= "30" + sep + "09" + sep+ sAnnee;
					break;
				case "4":
				// Code "0" (test period) covers the whole year, like quarter 4.
				case "0":
					sTabLib[0] = "01" + sep +"01" + sep +sAnnee;
					sTabLib[1]=  "31" + sep +"12" + sep +sAnnee;
					break;
				default: throw new Exception("Date de début et de fin de période impossibles à calculer");	
			}	
			return sTabLib;
		}

		/// <summary>
		/// Returns true when the folder was removed or was already missing, and false on a
		/// SecurityException; other IO or access errors propagate to the caller.
		/// </summary>
		public bool DeleteFolder(string sFolderPath)
		{

			try
			{
				Directory.Delete(sFolderPath, true);
			}
			catch (DirectoryNotFoundException)
			{
				return true;
			}
			catch (System.Security.SecurityException)
			{
				return false;
			}
			return true;
		}

		
		/// <summary>
		/// Same return convention as DeleteFolder; CreateDirectory does nothing when the folder
		/// already exists, so this also returns true in that case.
		/// </summary>
		public bool CreateFolder(string sFolderPath)
		{

			try
			{
				Directory.CreateDirectory(sFolderPath);
			}
			catch (DirectoryNotFoundException)
			{
				return true;
			}
			catch (System.Security.SecurityException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Empties a folder by deleting it recursively and recreating it; the boolean results of
		/// both helpers are ignored, so only exceptions signal failure.
		/// </summary>
		public void ReinitDir(string sDir)
		{
			if (Directory.Exists(sDir))
				DeleteFolder(sDir);
			CreateFolder(sDir);
		}

		/// <summary>
		/// Returns true only when sFilePath does not begin with sPathApplication; a null sFilePath
		/// throws.
		/// </summary>
		public bool isThePathCorrect(string sFilePath,string sPathApplication)
		{
			if (sFilePath.StartsWith(sPathApplication)) return false; // le fichier est présent sur le disque
			else return true;				
		}

		/// <summary>
		/// The layout is chosen from the string length and always read day first; the result has no
		/// time part, so comparisons between these dates are by day.
		/// </summary>
		public DateTime StringToDate(string sDate)
		{
			char[] charTrim = {'/','-'};
			DateTime dRet=new DateTime();
			
			//appel du contructeur d'une nouvelle date en fonction de la longueur de la chaine
			switch(sDate.Length)
			{
				// A two-digit year is read with the calendar's century rule (26 gives 2026).
				case 6: dRet=new DateTime(System.Globalization.CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(Convert.ToInt32(sDate.Substring(4,2))),Convert.ToInt32(sDate.Substring(2,2)),Convert.ToInt32(sDate.Substring(0,2)));break;
				// Only separators at the ends are trimmed, so an 8-character value is read as
				// ddMMyyyy, e.g. "15032024" becomes 15 March 2024.
				case 8: 
					sDate=sDate.Trim(charTrim);
					dRet=new DateTime(Convert.ToInt32(sDate.Substring(4,4)),Convert.ToInt32(sDate.Substring(2,2)),Convert.ToInt32(sDate.Substring(0,2)));
					break;
				// Characters at positions 2 and 5 are skipped, so any one-character separator
				// works: "15/03/2024" or "15-03-2024".
				case 10: dRet=new DateTime(Convert.ToInt32(sDate.Substring(6,4)),Convert.ToInt32(sDate.Substring(3,2)),Convert.ToInt32(sDate.Substring(0,2)));break;
				default:throw new ArgumentException("Date Invalide. Impossible à transformer",sDate);
			}
			return dRet;
		}

		/// <summary>
		/// Both bounds are inclusive. Each string goes through StringToDate, so an unsupported
		/// length or an impossible date throws instead of returning false.
		/// </summary>
		public bool ValidDate(string sDateDeb,string sDateFin,string sDateValid)
		{
			DateTime dDateDeb=StringToDate(sDateDeb);
			DateTime dDateFin=StringToDate(sDateFin);
			DateTime dDateValid=StringToDate(sDateValid);
			if (dDateValid>=dDateDeb && dDateValid<=dDateFin) return true;
			else return false;
		}

		/// <summary>
		/// Returns "quarter;year" for the quarter before the one given. For example, ("3","2024")
		/// gives "2;2024" and ("1","2024") wraps to "4;2023"; the test code "0" is returned
		/// unchanged. Other integers give null, and non-numeric input throws from IsInteger.
		/// </summary>
		public string CalculTrimPrec(string trim,string an)
		{

			if (!IsInteger(an)) return null;
			if (!IsInteger(trim)) return null;
			string sRetTrim;
			switch(trim)
			{
				case "0":
					sRetTrim=trim+";"+an;
					break;
				case "1":
					sRetTrim="4" + ";" +(Convert.ToString(Convert.ToInt32(an)-1));
					break;
				case "2":
				case "3":
				case "4":
					sRetTrim=(Convert.ToString(Convert.ToInt32(trim)-1)) + ";" + an;
					break;
				default:
					return null;
			}

			return sRetTrim;
		}

		

		/// <summary>
		/// Builds the fixed list of files shipped with the application, joined with a backslash;
		/// the array size 11 must match the number of entries added below.
		/// </summary>
		public string[] RecupListDllEtExe(string sPathApp)
		{
			if (Directory.Exists(sPathApp)) 
			{
				string[] sRetListFile=new string[11];
				int i=0;
				sRetListFile[i++] = sPathApp + @"\atihutils.dll";
				sRetListFile[i++] = sPathApp + @"\atihzip.dll";
				sRetListFile[i++] = sPathApp + @"\QuateviaZipLib.dll";
				sRetListFile[i++] = sPathApp + @"\ControlIntegrite.dll";
				sRetListFile[i++] = sPathApp + @"\CustomFunction.dll";
				sRetListFile[i++] = sPathApp + @"\fichsup.cfg";
				sRetListFile[i++] = sPathApp + @"\FICHSUP-PSY.exe";
				sRetListFile[i++] = sPathApp + @"\FICHSUP-PSY.exe.config";
				sRetListFile[i++] = sPathApp + @"\GestionArchivePOP.dll";
				sRetListFile[i++] = sPathApp + @"\VerifFormat.dll";
				sRetListFile[i++] = sPathApp + @"\XceedZip.dll";
				return sRetListFile;
			}
			else throw new Exception("Dossier " + sPathApp + " inexistant");
		}

		
		/// <summary>
		/// A fresh DataSet is read from the XML file on each call, so the table bound to the
		/// control is never shared between calls. The table must have "code" and "Libelle" columns.
		/// The control is matched by its exact runtime type name, so a class derived from ComboBox
		/// falls to the default branch.
		/// </summary>
		public object LoadRef(object obj, string sChRef, string sNomTable, bool bConcat)
		{
			FormatReader Fmt=new FormatReader();
			DataSet dsRef=Fmt.ReadXmlToDataset(sChRef);
			if(dsRef==null) throw new NullReferenceException("Le fichier xml retourne une valeur nulle");
			DataTable dtRef=dsRef.Tables[sNomTable];
			if(dtRef==null) throw new NullReferenceException("La table de référence retourne une valeur nulle");
			// A bound DataTable is listed through its DefaultView, so this sort sets the order
			// shown in the combo.
			dtRef.DefaultView.Sort="code";
			if(bConcat)
			{
				// Extra display column filled as "code : Libelle", e.g. "12 : Example".
				DataColumn dcol=new DataColumn("CodeLibelle",Type.GetType("System.String"));
				dtRef.Columns.Add(dcol);
				foreach(DataRow drref in dtRef.Rows)
				{
					drref["CodeLibelle"]=drref["code"].ToString()+" : "+drref["Libelle"].ToString();
				}
			}
			switch(obj.GetType().ToString())
			{
				case "System.Windows.Forms.ComboBox" : ComboBox uneCombo=(ComboBox)obj;
					uneCombo.DataSource=dtRef;
					uneCombo.ValueMember="code";
					if(bConcat)
					{
						uneCombo.DisplayMember="CodeLibelle";
					}
					else
					{
						uneCombo.DisplayMember="Libelle";
					}
					if(uneCombo==null)throw new NullReferenceException("La liste des références est vide.");
					return uneCombo;
				default : throw new Exception("Ce type de Forms n'est pas pris en charge");
			}
		}

		/// <summary>
		/// Same loading as the other overload, but the caller names the value and display columns
		/// and an optional sort; CheckedListBox is also supported.
		/// </summary>
		public object LoadRef(object obj ,string sChRef,string sNomTable,string DfltVwVal,string DfltVwDisp,string DfltVw)
		{
			FormatReader Fmt=new FormatReader();
			DataSet dsRef=Fmt.ReadXmlToDataset(sChRef);
			if(dsRef==null) throw new NullReferenceException("Le fichier xml retourne une valeur nulle");
			DataTable dtRef=dsRef.Tables[sNomTable];
			if(dtRef==null) throw new NullReferenceException("La table de référence retourne une valeur nulle");
			if(!(DfltVw==null)) dtRef.DefaultView.Sort=DfltVw;
			switch(obj.GetType().ToString())
			{
				case "System.Windows.Forms.ComboBox" : ComboBox uneCombo=(ComboBox)obj;
					uneCombo.DataSource=dtRef;
					uneCombo.ValueMember=DfltVwVal;
					uneCombo.DisplayMember=DfltVwDisp;
					return uneCombo;

				case "System.Windows.Forms.CheckedListBox" : CheckedListBox uneChkLstBox=(CheckedListBox)obj;
					uneChkLstBox.DataSource=dtRef;
					uneChkLstBox.ValueMember=DfltVwVal;
					uneChkLstBox.DisplayMember=DfltVwDisp;
					return uneChkLstBox;

				default : throw new Exception("Ce type de Forms n'est pas pris en charge");
			}
		}

	
		/// <summary>
		/// Checks the inputs in a fixed order (juridical FINESS, geographical FINESS, quarter,
		/// year) and stops at the first failure with a prompt for the user. It returns a header
		/// whose parts are separated by ';'. For example, quarter "2" and year 2024 end with
		/// "Trimestre 1 et 2 , Année 2024 (du 01/01/2024 au 30/06/2024)". An unknown quarter code
		/// throws from TrPeriodeToDate.
		/// </summary>
		public string AffParam(string sFinessG,string sFinessJ,string sTrimestre,string sAnnee)
		{
			FormatReader fmt=new FormatReader();
			string sRetAffichage = "";

			//Vérifications des formats
			try{fmt.VerifFmtFiness(sFinessJ);}catch(FormatException e){throw new Exception("Veuillez saisir le N° FINESS Juridique."+Environment.NewLine + e.Message);}
			try{fmt.VerifFmtFiness(sFinessG);}catch(FormatException e) {throw new Exception("Veuillez saisir le N° FINESS Géographique."+Environment.NewLine + e.Message);}
			if(sTrimestre==null || sTrimestre.Trim()=="")throw new Exception("Veuillez selectionner un trimestre de traitement.");
			if(sAnnee==null || sAnnee.Trim()=="")throw new Exception("Veuillez selectionner une année de traitement.");
			//mise en forme des entêtes
			sRetAffichage+="FINESS JURIDIQUE : "+sFinessJ+";";
			sRetAffichage+="FINESS GEOGRAPHIQUE : "+sFinessG+";";
			if(sTrimestre!="" && sAnnee!="")
			{
				string[] sTabTraitement=TrPeriodeToDate(sTrimestre,sAnnee,"/");

				switch(sTrimestre)
				{
					case "1": sRetAffichage+="PERIODE DE TRAITEMENT : Trimestre 1 , Année "+sAnnee+" (du "+ sTabTraitement[0]+" au "+sTabTraitement[1]+")";break;
					case "2": sRetAffichage+="PERIODE DE TRAITEMENT : Trimestre 1 et 2 , Année "+sAnnee+" (du "+ sTabTraitement[0]+" au "+sTabTraitement[1]+")";break;
					case "3": sRetAffichage+="PERIODE DE TRAITEMENT : Trimestre 1,2 et 3 , Année "+sAnnee+" (du "+ sTabTraitement[0]+" au "+sTabTraitement[1]+")";break;
					case "4": sRetAffichage+="PERIODE DE TRAITEMENT : Trimestre 1,2,3 et 4 , Année "+sAnnee+" (du "+ sTabTraitement[0]+" au "+sTabTraitement[1]+")";break;
					case "0": sRetAffichage+="PERIODE DE TRAITEMENT : Trimestre de test , Année "+sAnnee+" (du "+ sTabTraitement[0]+" au "+sTabTraitement[1]+")";break;
					default : throw new NullReferenceException("Veuillez remplir les paramètres de configuration sur la page principale.");
				}
			}
			return sRetAffichage;
		}

		/// <summary>
		/// Builds one text column per column of dt, skipping the indexes listed in numcol unless
		/// numcol[0] is -1, then replaces the grid's table styles with it. Headers come from the
		/// column names when the reference row's type field is "*" and for column 0; otherwise they
		/// come from the format table's name column, indexed by column position, so format rows
		/// must line up with dt's columns.
		/// </summary>
		public DataGrid AjoutDataGridTableStyle(string sPathApp, DataGrid dtGrid,string sNomRefFic,string sNomTableRefFic,string sNomRefFmt,string sNomTableRefFmt,DataTable dt,int[] numcol,int iIndexFic,int ipostype,int iPosNomRef,string sNomPrimaryKey)
		{
			FormatReader fmt=new FormatReader();
			string[] sListNomChamps=null;
			if(dtGrid==null) return null;

			DataGridTableStyle TStyle=new DataGridTableStyle();
			if(dt==null) return null;
			//Datatable lié avec le fichier de référence des fichiers
			DataTable dtRefFic=fmt.ReadXmlToDatatable(sNomRefFic,sNomTableRefFic);
			if(dtRefFic==null) throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRefFic);    
			//Datatable lié avec le fichier de format
			DataTable dtFmtNomCol=fmt.ReadXmlToDatatable(sNomRefFmt,sNomTableRefFmt);
			if(dtFmtNomCol==null) throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRefFmt);    
			//détermination de la position de la table que l'on recherche dans le datatable
			string stest="*";

			// Row iIndexFic of the file reference table, field ipostype, decides the header
			// source; "*" keeps the raw column names.
			if((stest=dtRefFic.Rows[iIndexFic][ipostype].ToString())==null) throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRefFic);    
			if(stest!="*")sListNomChamps=RecupListNomChamps(dtFmtNomCol,iPosNomRef);
			//mise ne place d'une entête
			TStyle.MappingName = dt.TableName;
			int j=0;
			//on teste si l'on veut faire apparaitre toutes les colonnes du fichier ou pas
			int nbcol=0;
			if(numcol[0]==-1)
			{
				nbcol=dt.Columns.Count;
				for(int i=0;i<dt.Columns.Count;i++)
				{
					DataGridTextBoxColumn TBCol = new DataGridTextBoxColumn();
					TBCol.MappingName = dt.Columns[i].ColumnName;
					if(stest=="*"||i==0)
					{ 
						TBCol.HeaderText = dt.Columns[i].ColumnName;
					}
					else
					{
						TBCol.HeaderText = sListNomChamps[i];
					}
					TStyle.GridColumnStyles.Add(TBCol);
				}
			}
			else
			{
				// This count assumes numcol holds distinct, valid column indexes; for example, 5
				// columns and numcol {2} add columns 0, 1, 3 and 4, so nbcol is 4.
				nbcol=dt.Columns.Count-numcol.Length;
				for(int i=0;i<dt.Columns.Count;i++)
				{
					for(j=0;j<numcol.Length;j++)
					{
						if(i==numcol[j])break;
					}
					if(j>=numcol.Length)
					{
						DataGridTextBoxColumn TBCol = new DataGridTextBoxColumn();
						TBCol.MappingName = dt.Columns[i].ColumnName;
						if(stest=="*"||i==0)
						{
							TBCol.HeaderText = dt.Columns[i].ColumnName;
						}
						else
						{
							TBCol.HeaderText =sListNomChamps[i];
						}
						TStyle.GridColumnStyles.Add(TBCol);
					}
				}
			}
			dtGrid.TableStyles.Clear();
			dtGrid.TableStyles.Add(TStyle);
			// The first column is hidden by a zero width when its header equals the primary key
			// name. The others are autosized over nbcol-1 columns, and with no rows each gets an
			// equal share, e.g. a 600-pixel grid and 4 columns gives 200.
			for(int i=0;i<nbcol;i++)
			{
				if(i==0)
				{
					if(TStyle.GridColumnStyles[i].HeaderText == sNomPrimaryKey)TStyle.GridColumnStyles[i].Width=0;
				}
				else
				{
					dtGrid=AutoSizeCol(i,dtGrid,dt.TableName,nbcol-1);
					if(dt.Rows.Count<1)
					{ 
						TStyle.GridColumnStyles[i].Width = (dtGrid.Width)/(nbcol-1);
					}
				}
			}
			return dtGrid;
		}

		/// <summary>
		/// Column width is the larger of an equal share (grid width / nbcol, integer division) and
		/// the widest measured cell text, plus 8 pixels. For example, a 600-pixel grid, nbcol 3 and
		/// a widest cell of 250.4 give 258. DataSource must be a DataTable, and the style is looked
		/// up by table name, which is why the caller uses the table name as MappingName.
		/// </summary>
		public DataGrid AutoSizeCol(int col, System.Windows.Forms.DataGrid dataGrid1,string nomtable, int nbcol)
		{
			float maxWidth = dataGrid1.Width/nbcol;
			int nrRow =((DataTable)dataGrid1.DataSource).Rows.Count;
			if(nrRow<1) return dataGrid1;
			System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd (dataGrid1.Handle);
			System.Drawing.SizeF size;

			System.Drawing.StringFormat Typo = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
			for(int i = 0; i < nrRow; i++)
			{
				// Each cell is measured with the grid font in a typographic format, with a
				// 500-pixel layout width.
				size = graphics.MeasureString(dataGrid1[i, col].ToString(), dataGrid1.Font,500,Typo);
				if(size.Width > maxWidth)maxWidth = size.Width;
			}
			graphics.Dispose();
			dataGrid1.TableStyles[nomtable].GridColumnStyles[col].Width = (int)maxWidth + 8;
			return dataGrid1;
		}


		/// <summary>
		/// Returns a window title such as "APP 1.0 : FINESS : 123 Traitement du 01/01/2024 au
		/// 31/12/2024", with " (Trimestre de test)" added for quarter "0".
		/// </summary>
		public string EcritTitre(string sNomApp,string Finess,string Trimestre,string Annee,string sVersion)
		{
			string sRet="";
			if(Finess=="" || Finess==null) throw new NullReferenceException("Le champ FINESS Juridique n'a pas été déterminé. Veuillez le remplir dans Paramètres");
			if(Trimestre=="" || Annee=="") throw new NullReferenceException("La période n'a pas été déterminée. Veuillez la remplir dans le menu Paramètres");
			string[] sTraitement=TrPeriodeToDate(Trimestre,Annee,"/");
			sRet=sNomApp+ " " +sVersion+ " : " + "FINESS : " +Finess + " Traitement du "+ sTraitement[0]	
				+" au "+sTraitement[1];
			if (Trimestre == "0") sRet=sRet+" (Trimestre de test)"; 

			return sRet;
		}

		/// <summary>
		/// Copies a text file and puts a 1-based line counter, zero-padded to 8 digits, in front of
		/// each line, so the third line "ABC" becomes "00000003ABC". Beyond 99,999,999 lines the
		/// prefix grows wider. Both files use the system default encoding.
		/// </summary>
		public void AjoutNumSeq(string sFicIn, string sFicOut)
		{
			StreamReader sr = new StreamReader(sFicIn,System.Text.Encoding.Default);
			StreamWriter sw;
			// The source is closed again when the destination cannot be created.
			try{sw = new StreamWriter(sFicOut,false,System.Text.Encoding.Default);}catch{sr.Close(); throw;}
			int num = 0;
			String line = String.Empty;
			try
			{
				while ((line = sr.ReadLine()) != null)
				{
					num++;
					sw.WriteLine("{0}{1}", num.ToString().PadLeft(8, '0'), line );
				}
			}
			catch(Exception objException)
			{
				// Rethrown as a plain Exception with the same message and the original's
				// InnerException.
				throw new Exception(objException.Message, objException.InnerException);
			}
			finally
			{
				sr.Close();
				sw.Close();
			}
		}


		/// <summary>
		/// Record length is the sum of the sChampRef sizes in the layout table, and every kept line
		/// is cut to that length. For example, sizes 10, 5 and 3 give 18, so a 20-character line is
		/// written as its first 18 characters and a 15-character line is rejected. The counts and
		/// rejected lines then go to a freshly created log.
		/// </summary>
		public void DecoupFic(string sPathApp,string sNomProduit,string sFileNameSrc,string sFileNameDest,string sNomLog,string sNomRef,string sNomTable,string sChampRef, out int iNbLu,out int iNbOK,out int iNbKO)
		{
			FormatReader fmt=new FormatReader();
			string sLu="";
			//Message d'erreur lors de l'import du fichier
			string sMess="";
			//Libellé de la zone
			string libChamp="N° ligne";
			long nbcar;


			// Output counters are reset before anything can throw, so callers see zeros if reading
			// the layout fails.
			iNbLu = 0;
			iNbOK = 0;
			iNbKO = 0;

			DataTable dtFmtTaillCol=fmt.ReadXmlToDatatable(sNomRef,sNomTable);
			//Format du fichier vérifié au préalable, pas d'autre cas possible
			if(dtFmtTaillCol==null) throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRef);    
			//détermination de la taille totale des enregistrements
			nbcar=RecupTailleTotale(dtFmtTaillCol,sChampRef);
			RecupValNumChamp(dtFmtTaillCol,"libelle",libChamp,sChampRef);

			//Lecture du fichier à déouper  
			StreamReader sr = new StreamReader(sFileNameSrc,System.Text.Encoding.Default);
			StreamWriter sw;
			// The source is closed again when the destination cannot be created.
			try{sw = new StreamWriter(sFileNameDest,false,System.Text.Encoding.Default);}catch{sr.Close(); throw;}
			try
			{
				while((sLu = sr.ReadLine())!=null)
				{
					//incrementation du nombre d'enregistrement lus
					iNbLu++;
					// Whitespace-only lines count as rejected even when long enough, and they are
					// listed with their content in brackets.
					if(sLu.Trim()=="")
					{
						iNbKO=iNbKO+1;
						sMess=sMess + "Ligne N° " + iNbLu + " : ligne vide" + Environment.NewLine;
						sMess+="[" + sLu + "]" + Environment.NewLine;
					}else{ 
						if(sLu.Length>=nbcar)
						{
							iNbOK=iNbOK+1;
							sw.WriteLine(sLu.Substring(0,(int)nbcar));
						}
						else
						{
							iNbKO=iNbKO+1;
							sMess=sMess + "Ligne N° " + iNbLu + " : " + sLu + Environment.NewLine;
						}
					}
				}
			}	
			catch(Exception)
			{
				// Any read or write error is replaced by a message naming only the source file.
				throw new Exception("Erreur lors du découpage du fichier suivant : " + sFileNameSrc);
			}
			finally
			{
				sr.Close();
				sw.Close();
			}

			string sMessLog="";
			sMessLog=sMessLog + "----------------------------------------------------------" + Environment.NewLine;
			sMessLog+="Vérification de la taille des enregistrements " + Environment.NewLine;
			sMessLog=sMessLog + "----------------------------------------------------------" + Environment.NewLine;
			sMessLog+=Environment.NewLine;
			sMessLog=sMessLog + "Nombre d'enregistrements lus : " + iNbLu + Environment.NewLine;
			sMessLog=sMessLog + "Nombre d'enregistrements corrects : " + iNbOK + Environment.NewLine;
			sMessLog=sMessLog + "Nombre d'enregistrements erronés : " + iNbKO + Environment.NewLine;
			sMessLog+=Environment.NewLine;
			if(iNbKO>0)
			{
				sMessLog+="Liste des enregistrements erronés non importés " + Environment.NewLine;
				sMessLog=sMessLog + "----------------------------------------------------------" + Environment.NewLine;
				sMessLog+=Environment.NewLine;
				sMessLog=sMessLog+sMess + Environment.NewLine;
			}
			// Cartouche header on, no date, Append off: this report starts a new log file, which
			// later steps such as CompParamFic append to.
			EcritFichierLog(sPathApp,sNomProduit,sNomLog,true,false,false,sMessLog);
		}

		/// <summary>
		/// Keeps only lines whose date field lies inside the configured period. The field's length
		/// and offset come from the layout row where sKeyChamp equals sValChamp, using the
		/// sVarTaillChamp sizes. For example, sizes 10 and 5 before an 8-wide field give
		/// Substring(15,8), and "15032024" passes for quarter 1 of 2024.
		/// </summary>
		public void CompParamFic(string sPathApp,string sFileNameSrc,string sFileNameDest,string sNomLog,string sNomProduit,string sNomRef,string sNomTable,string sKeyChamp,string sValChamp,string sVarTaillChamp, out int iNbLu,out int iNbOK,out int iNbKO, bool bAffCart)
		{
			FormatReader fmt=new FormatReader();
			string sLu="";
			//Message d'erreur retour du fichier
			string sMess="";

			//compteurs pour l'édition du rapport final
			iNbLu=0;
			iNbOK=0;
			iNbKO=0;

			//récupération des infos du fichier de config
			RechBDDParamByNom(sPathApp,"FINESSG");
			RechBDDParamByNom(sPathApp,"FINESSJ");
			string sInfo=RechBDDParamByNom(sPathApp,"Periode");
			string sInfo2=RechBDDParamByNom(sPathApp,"Annee");
			// A null separator yields 8-character dates such as "01012024", which StringToDate
			// reads as ddMMyyyy.
			string[] sDate=TrPeriodeToDate(sInfo,sInfo2,null);

			DataTable dtFmtTaillCol=fmt.ReadXmlToDatatable(sNomRef,sNomTable);
			if(dtFmtTaillCol==null) throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRef);    
			
			//récupération de la taille du champ à comparer avec les périodes
			//Il a été par soucis de séparation des rôles entre la classe utilitaire et la classe
			//métier de ne pas hard-coder le nom de la colonne ou la table.
			int iTailChampComp=RecupValNumChamp(dtFmtTaillCol,sKeyChamp,sValChamp,sVarTaillChamp);

			int iPosChampComp=RecupPositionChamp(dtFmtTaillCol,sKeyChamp,sValChamp,sVarTaillChamp);

			//enregistrement nouveau format
			StreamReader sr = new StreamReader(sFileNameSrc,System.Text.Encoding.Default);
			StreamWriter sw;
			// The source is closed again when the destination cannot be created.
			try{sw = new StreamWriter(sFileNameDest,false,System.Text.Encoding.Default);}catch{sr.Close(); throw;}
			try
			{
				while((sLu = sr.ReadLine())!=null)
				{		
					//incrementation du nombre d'enregistrement lus
					iNbLu++;
					//Verification si le champ est hors période
					try{
						if(ValidDate(sDate[0],sDate[1],sLu.Substring(iPosChampComp,iTailChampComp)))
						{  
							iNbOK=iNbOK+1;
							sw.WriteLine(sLu);
						}
						else
						{
							iNbKO=iNbKO+1;
							sMess=sMess + "Ligne N° " + iNbLu + " : Enregistrement hors période" + Environment.NewLine;
							sMess+="[" + sLu + "]" + Environment.NewLine;
						}
					}
					catch (Exception e) {
						iNbKO=iNbKO+1;
						sMess=sMess + "Ligne N° " + iNbLu + " : Enregistrement erroné " + e.Message + Environment.NewLine;
						sMess+="[" + sLu + "]" + Environment.NewLine;
					}
				}
			}	
			catch(Exception)
			{
				throw new Exception("Erreur lors de la vérification des dates de l'acte du fichier suivant : " + sFileNameSrc);
			}
			finally
			{
				sr.Close();
				sw.Close();
			}

			string sMessLog="";
			sMessLog=sMessLog + "---------------------------------------------------------------------------------------" + Environment.NewLine;;
			sMessLog=sMessLog + "Vérification de la date des actes des enregistrements (détection des \"hors période\")" + Environment.NewLine;
			sMessLog=sMessLog + "---------------------------------------------------------------------------------------" + Environment.NewLine;
			sMessLog+=Environment.NewLine;
			sMessLog=sMessLog+ "Nombre d'enregistrements lus : " + iNbLu + Environment.NewLine;
			sMessLog=sMessLog+ "Nombre d'enregistrements corrects : " + iNbOK + Environment.NewLine;
			sMessLog=sMessLog+ "Nombre d'enregistrements erronés : " + iNbKO + Environment.NewLine;
			sMessLog+=Environment.NewLine;
			if(iNbKO>0)
			{
				sMessLog+="Liste des enregistrements erronés non importés " + Environment.NewLine;
				sMessLog=sMessLog + "----------------------------------------------------------" + Environment.NewLine;
				sMessLog+=Environment.NewLine;
				sMessLog=sMessLog+sMess + Environment.NewLine;
			}
		
			// Appends to the existing log; the header is written only when bAffCart is set.
			EcritFichierLog(sPathApp,sNomProduit,sNomLog,bAffCart,false,true,sMessLog);
		}
	
		/// <summary>
		/// Adds up sNomVar across all rows; each value must parse as an integer or IsInteger throws
		/// and no total is returned.
		/// </summary>
		public long RecupTailleTotale(DataTable dtable,string sNomVar)
		{
			long iRetTailleTotale=0;
			foreach(DataRow drRes in dtable.Rows)
			{
				if (IsInteger(drRes[sNomVar].ToString()))
				{
					iRetTailleTotale+=Convert.ToInt64(drRes[sNomVar]);
				}
			}
			return iRetTailleTotale;
		}

		/// <summary>
		/// Returns sVarRes of the first row whose sVarRef text equals sValRef, or 0 when none
		/// matches. A matching row with a non-numeric value throws, and the value must fit in an
		/// int.
		/// </summary>
		public int RecupValNumChamp(DataTable dtable, string sVarRef, string sValRef, string sVarRes)
		{
			int iRet=0;
			foreach(DataRow drhp in dtable.Rows)
			{
				if(drhp[sVarRef].ToString()==sValRef)
				{
					if(IsInteger(drhp[sVarRes].ToString()))
					{
						iRet=Convert.ToInt32(drhp[sVarRes]);
						break;
					}
				}
			}
			return iRet; 
		}

		/// <summary>
		/// Text counterpart of RecupValNumChamp: the first match's sVarRes as text, or "" when no
		/// row matches.
		/// </summary>
		public string RecupValTexteChamp(DataTable dtable,string sVarRef,string sValRef,string sVarRes)
		{
			string sRet="";
			foreach(DataRow drhp in dtable.Rows)
			{
				if(drhp[sVarRef].ToString()==sValRef)
				{
					sRet=drhp[sVarRes].ToString();
					break;
				}
			}
			return sRet; 
		}

		/// <summary>
		/// Offset of a field in a record: the sum of the sizes of the rows before the matching one.
		/// For example, rows (A,10), (B,5), (C,8) give 15 for C. When nothing matches, the total of
		/// all sizes is returned, and any non-numeric size before the match throws.
		/// </summary>
		public int RecupPositionChamp(DataTable dtable,string sVarRef,string sValRef,string sVarRes)
		{
			int iRet=0;
			foreach(DataRow drhp in dtable.Rows)
			{
				if(drhp[sVarRef].ToString()==sValRef)
				{
					break;
				}
				else
				{
					if(IsInteger(drhp[sVarRes].ToString()))
					{
						iRet+=Convert.ToInt32(drhp[sVarRes]);
					}
					else throw new Exception("Impossible de calculer la position du champ " + sValRef);
				}
			}
			return iRet; 
		}
		
		/// <summary>
		/// Returns the index of the first row whose column iFiltLib equals sNomChamp, and throws
		/// when no row matches.
		/// </summary>
		public int RechIndexTable(DataTable dtable,int iFiltLib,string sNomChamp)
		{
			//parcours du datatable en comparant les noms des tables       
			for(int i=0;i<dtable.Rows.Count;i++)
			{
				if(dtable.Rows[i][iFiltLib].ToString()==sNomChamp)
				{
					return i;
				}
			}
			throw new Exception("Le champ que vous recherchez n'existe pas dans la table " + dtable.TableName);  
		}

		/// <summary>
		/// One name per row in row order, read from column iPosNomRef; AjoutDataGridTableStyle
		/// indexes this array by grid column position.
		/// </summary>
		public string[] RecupListNomChamps(DataTable dTable,int iPosNomRef)
		{   
			string[] ret = new string[dTable.Rows.Count];
			for(int i=0;i<dTable.Rows.Count;i++)
			{
				ret[i]=dTable.Rows[i][iPosNomRef].ToString();
			} 
			return ret;
		}

		/// <summary>
		/// Sizes in row order; any non-integer entry throws, so the array is either complete or not
		/// returned.
		/// </summary>
		public int[] RecupListTailleChamps(DataTable dtable,int iPosTaillRef)
		{ 

			int[]  ret = new int[dtable.Rows.Count];
			for(int i=0;i<dtable.Rows.Count;i++)
			{
				if (IsInteger(dtable.Rows[i][iPosTaillRef].ToString()))
				{
					ret[i]=Convert.ToInt32(dtable.Rows[i][iPosTaillRef].ToString());
				}
				else throw new Exception("Le champs"+ dtable.Rows[i][iPosTaillRef].ToString()+" n'est pas un numérique.");
			} 
			return ret;
		}

		/// <summary>
		/// Turns sPKeyRef into the primary key so Rows.Find can locate the row whose key equals
		/// sNomTable. Setting the key requires that column's values to be unique and non-null. A
		/// missing row throws instead of returning null.
		/// </summary>
		public DataRow RechAttributFic(string sNomTable,string sNomRefFic,string sNomTableRefFic,string sPKeyRef)
		{
			FormatReader fmt=new FormatReader();
			DataRow drAttrFic;
			//création et ouverture du fichier xml de référence
			DataTable dtFmtFic=fmt.ReadXmlToDatatable(sNomRefFic,sNomTableRefFic);
			if(dtFmtFic==null) throw new NullReferenceException("Impossible d'interpréter le fichier " + sNomRefFic);    
			DataColumn[] PrimaryKeyColumns = new DataColumn[1];
			PrimaryKeyColumns[0] = dtFmtFic.Columns[sPKeyRef];
			dtFmtFic.PrimaryKey = PrimaryKeyColumns;
			drAttrFic=dtFmtFic.Rows.Find(sNomTable);

			if(drAttrFic==null) throw new NullReferenceException("Le fichier " + sNomTable + " n'existe pas.");

			return drAttrFic;
		}
	
		//*********************************************************
		//
		//		Vérification de l'unicité.
		//		  Renvoi une exception si il n'y a pas
		//		  d'enregistrement unique avec ces zones.
		//
		//*********************************************************
		public void TestUnicite(string sConnectString,string[] sListChampsUnique, 
			string[] sListVal, string sNomTable, 
			string sNomTableCfg,string sCondition,string NumEnr,string[] sDate)
		{
			AccesBD m_CnData = new AccesBD();

			string sSQLTest="";
			// Each field needs a value at the same index, so the two arrays must have equal
			// length.
			if (sListChampsUnique.Length!=sListVal.Length) throw new Exception("Les champs cités sont incohérents avec les valeurs données");

			// sCondition is appended as given and the uniqueness tests follow as " AND ...", so it
			// must supply the WHERE clause (and any join condition with sNomTableCfg).
			sSQLTest+="SELECT "+ sNomTable + ".*";
			sSQLTest+=" FROM "+ sNomTable;
			if(sNomTableCfg!=null)sSQLTest=sSQLTest+","+sNomTableCfg;
			sSQLTest+=sCondition;

			for (int i=0;i<sListChampsUnique.Length;i++)
			{
				// Field names are bracketed with ']' doubled and values quoted with apostrophes
				// doubled; null entries become empty text. For example, {"A"} with {"o'k"} adds "
				// AND [A] = 'o''k'".
				sSQLTest+=" AND ["+ (sListChampsUnique[i] ?? "").Replace("]","]]")+"] = '"+ (sListVal[i] ?? "").Replace("'","''")+"'";	
			}

			DataTable dt = m_CnData.doREQ_SEL_DT(sSQLTest,sNomTable);
			if (dt == null) // s'il n'y a pas de retour alors il n'y a pas de lien avec la table 
				throw new NullReferenceException("Table " + sNomTable +" invalide");

			// No match means the combination is free. One match is accepted only when its NOBS
			// equals NumEnr, which is the case of re-saving the same record. Two or more matches
			// always throw.
			if (dt.Rows.Count == 1) //s'il y a une valeur identique on teste l'unicité du NOBS
			{
				if (dt.Rows[0]["NOBS"].ToString() != NumEnr)
				{
					string sMessErr="Un enregistrement est déjà saisi pour les lettre-clés suivantes : ";
					sMessErr+="N° de Secteur, lieu de l'acte, nature de l'acte et catégorie professionnelle de l'intervenant.";
					throw new Exception(sMessErr);
				}
				else
				{
					return;
				}
			}
			else if (dt.Rows.Count > 1) 
			{	
				throw new Exception("Vous avez plus d'un enregistrement avec cette combinaison de clés, vous devez les regrouper avant d'en saisir de nouvelles.");	
			}
		}

		/// <summary>
		/// Append adds to an existing file or creates it, while Create truncates it. The optional
		/// header (which queries Config) and the optional timestamp come before the message.
		/// Closing the writer also closes the underlying stream.
		/// </summary>
		public void EcritFichierLog(string sPathApp,string sNomProduit,string fichier,bool AffCart,bool AffDate,bool Append,string Message)
		{
			FileInfo fi=new FileInfo(fichier);
			FileStream fc;
			StreamWriter fs;
			if (Append) fc=new FileStream(fichier,FileMode.Append);
			else fc=new FileStream(fichier,FileMode.Create);
			fs=new StreamWriter(fc,System.Text.Encoding.Default);
			try
			{
				if(AffCart)Cartouche(sPathApp,fs,"Config",sNomProduit);
				if(AffDate)fs.WriteLine("DATE OPERATION : " + DateTime.Now);
				fs.WriteLine(Message);
			}
			finally
			{
				fs.Close();
			}
		}

		/// <summary>
		/// Without the header, sPathApp and sNomProduit are never read, so passing null is
		/// harmless.
		/// </summary>
		public void EcritFichierLog(string fichier,bool AffDate,bool Append,string Message)
		{
			EcritFichierLog(null,null,fichier,false,AffDate,Append,Message);
		}

		/// <summary>
		/// Writes the report banner. Each of the four Config reads throws if its value is missing
		/// or not unique, and the period end date is derived from the Periode and Annee values.
		/// </summary>
		public void Cartouche(string sPathApp,StreamWriter fs,string sNomTable,string sProduit)
		{
			//Datatable contenant les info du fichier
			string sFinessJ=RechBDDParamByNom(sPathApp,"FINESSJ");
			string sFinessG=RechBDDParamByNom(sPathApp,"FINESSG");
			string sPeriode=RechBDDParamByNom(sPathApp,"Periode");
			string sAnnee=RechBDDParamByNom(sPathApp,"Annee");
			string[] sDateDeFin=TrPeriodeToDate(sPeriode,sAnnee,"/");
			fs.WriteLine("");
			fs.WriteLine("---------------------------------------------------------------------------------------------------------------------");
			fs.WriteLine("                                                          ");
		    fs.WriteLine("Rapport de " + sProduit);
			fs.WriteLine("");
			fs.WriteLine("FINESS Juridique : " + sFinessJ);
			fs.WriteLine("FINESS Géographique: " + sFinessG);
			fs.WriteLine("PERIODE DE TRAITEMENT DU " + sDateDeFin[0] +" AU " +sDateDeFin[1]);
			fs.WriteLine("DATE DE TRAITEMENT : "+ DateTime.Now.ToString());
			fs.WriteLine("                                                          ");
			fs.WriteLine("---------------------------------------------------------------------------------------------------------------------");
			fs.WriteLine("                                                          ");
			fs.WriteLine("                                                          ");
		}

		/// <summary>
		/// Reads the configuration XML in two passes. The first pass takes nb_files, signature and
		/// version from the "fichsup" element, and the last such element wins. The second pass
		/// stores the text of each "fichier" element, prefixed with sPathApp with no separator
		/// added, in an array of nb_files entries. Any exception, including more "fichier" elements
		/// than nb_files, returns null; fewer leave trailing nulls.
		/// </summary>
		public string[] InfoCfg(string sPathApp,out string sVersion,out string sSignature,string sPathFile)
		{
			int iNbFile=0;
			int ii=0;
			sSignature="";
			sVersion="";
			XmlTextReader xmltr=new XmlTextReader (sPathFile);
			// No resolver, so DTDs and external entities in the file are not fetched.
			xmltr.XmlResolver=null;
			string[] sTabRetFile;
			string sTmp="";
			if(sPathApp==""||sPathApp==null)throw new ConfigurationException("Erreur de configuration : Chemin de l'application introuvable");
			if(!(File.Exists(sPathFile)))
				throw new ConfigurationException("Erreur de configuration : fichier fichsup.cfg absent");

			try
			{
				while (xmltr.Read())
				{
					if(xmltr.Name == "fichsup" && xmltr.NodeType == XmlNodeType.Element)
					{
						// A missing nb_files attribute converts to 0, which leaves an empty array
						// for the second pass.
						iNbFile=Convert.ToInt32(xmltr.GetAttribute("nb_files"));
						sSignature=xmltr.GetAttribute("signature");
						sVersion=xmltr.GetAttribute("version");
					}
				}
			} 
			catch(Exception) 
			{
				xmltr.Close();
				return null;
			}
			xmltr.Close();
			sTabRetFile=new string[iNbFile];
			xmltr=new XmlTextReader (sPathFile);
			xmltr.XmlResolver=null;
			try
			{
				while (xmltr.Read())
				{
					if(xmltr.Name == "fichier" && xmltr.NodeType == XmlNodeType.Element)
					{
						// Moves to the element's content node so its Value holds the file name;
						// for example, "app.dll " under sPathApp "D:\Prog\" becomes
						// "D:\Prog\app.dll".
						xmltr.Read();//on place le pointeur pour récupérer la valeur
						sTmp=sPathApp + xmltr.Value.Trim();
						sTabRetFile[ii]=sTmp;
						ii++;
					}
				}
			} 
			catch(Exception) 
			{
				xmltr.Close();
				return null;
			}
			xmltr.Close();
			return sTabRetFile;
		}

		/// <summary>
		/// sNom is used as a column name of the Config table, which must hold exactly one row; the
		/// first column of that row is returned as text. sPathApp plays no part in the query.
		/// </summary>
		public string RechBDDParamByNom(string sPathApp,string sNom)
		{
			DataTable dtblBase=m_oAccesBD.doREQ_SEL_DT("SELECT " + sNom + " FROM Config","Config");
			if(dtblBase==null) throw new Exception("Impossible de récupérer le paramètre '" + sNom + "' demandé");
			if(dtblBase.Rows.Count==1) return dtblBase.Rows[0][0].ToString();
			else throw new Exception("Il existe pas ou plusieurs occurences de '" + sNom + "'");
		}

		/// <summary>
		/// Same lookup as the overload above, for callers without an application path.
		/// </summary>
		public string RechBDDParamByNom(string sNom)
		{
			DataTable dtblBase=m_oAccesBD.doREQ_SEL_DT("SELECT " + sNom + " FROM Config","Config");
			if(dtblBase==null) throw new Exception("Impossible de récupérer le paramètre '" + sNom + "' demandé");
			if(dtblBase.Rows.Count==1) return dtblBase.Rows[0][0].ToString();
			else throw new Exception("Il existe pas ou plusieurs occurences de '" + sNom + "'");
		}
	}
}
