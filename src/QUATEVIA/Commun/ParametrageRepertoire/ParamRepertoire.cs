using System;
using System.IO;

namespace Quatevia.Commun.ParametrageRepertoire
{
	/// <summary>
	/// Outils de gestion des répertoires de travail et de sauvegarde.
	/// </summary>
	public class ParamRepertoire
	{
		/// <summary>
		/// Copie les fichiers et les sous-répertoires de sSource dans sDestination
		/// (les fichiers déjà présents sont remplacés).
		/// </summary>
		public static void CopierVersRepertoire(string sSource, string sDestination)
		{
			Directory.CreateDirectory(sDestination);
			foreach (string sFichier in Directory.GetFiles(sSource))
			{
				File.Copy(sFichier, Path.Combine(sDestination, Path.GetFileName(sFichier)), true);
			}
			foreach (string sRepertoire in Directory.GetDirectories(sSource))
			{
				CopierVersRepertoire(sRepertoire, Path.Combine(sDestination, Path.GetFileName(sRepertoire)));
			}
		}
	}
}
