using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace QUATEVIA.API.PP.UTILS
{
	/// <summary>
	/// Contrôle des enregistrements à largeur fixe d'un fichier d'après son format xml
	/// (une ligne "champ" par zone : taille, type, position, obligatoire, ref, libelle, libdd).
	/// </summary>
	public class FormatFileValidator
	{
		private DataTable _dtChamps;
		private int _iLongueur;
		private string _MsgErr = "";
		private Dictionary<string, List<string>> _dicReferences = new Dictionary<string, List<string>>();

		/// <summary>
		/// Motif du dernier refus de ValidFmtEnr
		/// </summary>
		public string MsgErr
		{
			get { return _MsgErr; }
		}

		public FormatFileValidator(string sFicFormat)
		{
			DataSet dsFormat = new DataSet();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.XmlResolver = null;
			using (XmlReader xmlReader = XmlReader.Create(sFicFormat, settings))
			{
				dsFormat.ReadXml(xmlReader);
			}
			_dtChamps = dsFormat.Tables["champ"];
			if (_dtChamps == null)
			{
				throw new Exception("Le format " + sFicFormat + " ne décrit aucun champ.");
			}
			// La longueur d'un enregistrement est la somme des tailles des zones
			foreach (DataRow drChamp in _dtChamps.Rows)
			{
				_iLongueur += Convert.ToInt32(drChamp["taille"]);
			}
		}

		/// <summary>
		/// Contrôle chaque ligne de sFicEntree : les lignes valides sont recopiées telles quelles dans
		/// sFicResultat, les autres sont expliquées dans sFicErreur. Les compteurs sont incrémentés.
		/// </summary>
		public void ValidFic(string sFicEntree, string sRepReference, string sFicErreur, string sFicResultat,
			ref int iNbLu, ref int iNbOK, ref int iNbKO)
		{
			// Les lignes sont recopiées à l'identique : sans la marque d'ordre d'octets que l'UTF-8
			// par défaut de Mono ajouterait en tête du fichier
			Encoding oEncodage = Encoding.Default.GetPreamble().Length > 0 ? new UTF8Encoding(false) : Encoding.Default;
			StreamReader sr = new StreamReader(sFicEntree, Encoding.Default);
			StreamWriter swErreur = new StreamWriter(sFicErreur, false, oEncodage);
			StreamWriter swResultat = new StreamWriter(sFicResultat, false, oEncodage);
			try
			{
				string sLigne;
				int iNumLigne = 0;
				while ((sLigne = sr.ReadLine()) != null)
				{
					iNumLigne++;
					iNbLu++;
					if (ValidFmtEnr(sLigne, sRepReference))
					{
						iNbOK++;
						swResultat.WriteLine(sLigne);
					}
					else
					{
						iNbKO++;
						swErreur.WriteLine("Ligne N° " + iNumLigne + " | " + _MsgErr);
						swErreur.WriteLine("[" + sLigne + "]");
					}
				}
			}
			finally
			{
				sr.Close();
				swErreur.Close();
				swResultat.Close();
			}
		}

		/// <summary>
		/// Contrôle un enregistrement : longueur, zones numériques, zones obligatoires et codes des
		/// listes de référence (non contrôlés quand sRepReference est vide).
		/// </summary>
		public bool ValidFmtEnr(string sEnr, string sRepReference)
		{
			_MsgErr = "";
			if (sEnr == null || sEnr.Length != _iLongueur)
			{
				_MsgErr = "Enregistrement | longueur " + (sEnr == null ? 0 : sEnr.Length)
					+ " au lieu de " + _iLongueur + " caractères";
				return false;
			}
			foreach (DataRow drChamp in _dtChamps.Rows)
			{
				int iPosition = Convert.ToInt32(drChamp["position"]);
				string sValeur = sEnr.Substring(iPosition - 1, Convert.ToInt32(drChamp["taille"]));
				string sMotif = ControleChamp(drChamp, sValeur.Trim(), sRepReference);
				if (sMotif != null)
				{
					_MsgErr = drChamp["libelle"] + " | position " + iPosition + " | valeur [" + sValeur + "] | " + sMotif;
					return false;
				}
			}
			return true;
		}

		private string ControleChamp(DataRow drChamp, string sValeur, string sRepReference)
		{
			if (sValeur == "")
			{
				return drChamp["obligatoire"].ToString() == "O" ? "zone obligatoire non renseignée" : null;
			}
			if (drChamp["type"].ToString() == "Integer")
			{
				foreach (char c in sValeur)
				{
					if (!char.IsDigit(c))
					{
						return "la zone doit être numérique";
					}
				}
			}
			string sRef = drChamp["ref"].ToString();
			if (sRef != "" && !string.IsNullOrEmpty(sRepReference) && !LireReference(sRepReference, sRef).Contains(sValeur))
			{
				return "code absent de la liste de référence " + sRef;
			}
			return null;
		}

		/// <summary>
		/// Codes d'une liste de référence : une ligne "code;libellé" par code
		/// </summary>
		private List<string> LireReference(string sRepReference, string sRef)
		{
			List<string> lstCodes;
			if (!_dicReferences.TryGetValue(sRef, out lstCodes))
			{
				lstCodes = new List<string>();
				foreach (string sLigne in File.ReadAllLines(Path.Combine(sRepReference, sRef), Encoding.Default))
				{
					if (sLigne.Trim() != "")
					{
						lstCodes.Add(sLigne.Split(';')[0].Trim());
					}
				}
				_dicReferences[sRef] = lstCodes;
			}
			return lstCodes;
		}
	}
}
