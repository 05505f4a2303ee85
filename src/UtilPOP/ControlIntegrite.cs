using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UtilPOP
{
	/// <summary>
	/// Contrôle d'intégrité des fichiers de l'application.
	/// </summary>
	public class ControlIntegrite
	{
		/// <summary>
		/// Somme MD5 (en hexadécimal) des octets des fichiers listés, dans l'ordre de la liste.
		/// Un fichier absent compte comme un fichier vide.
		/// </summary>
		public static string CalculVersion(string[] tabListFile)
		{
			using (MD5 md5 = MD5.Create())
			{
				foreach (string sFichier in tabListFile)
				{
					byte[] tabOctets = File.Exists(sFichier) ? File.ReadAllBytes(sFichier) : new byte[0];
					md5.TransformBlock(tabOctets, 0, tabOctets.Length, null, 0);
				}
				md5.TransformFinalBlock(new byte[0], 0, 0);
				StringBuilder sb = new StringBuilder();
				foreach (byte b in md5.Hash)
				{
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
