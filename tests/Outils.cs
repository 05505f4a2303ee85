using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using FICHSUP_PSY.BDD;
using QUATEVIA.API.PP.UTILS.BD;
using Quatevia.Commun.ParametrageRepertoire;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FICHSUP_PSY.Tests
{
	/// <summary>
	/// Tous les tests partagent le profil isolé, préparé avant le premier et effacé après le dernier
	/// </summary>
	[CollectionDefinition("Profil")]
	public class CollectionProfil : ICollectionFixture<Profil>
	{
	}

	public class Profil : IDisposable
	{
		[DllImport("__Internal")]
		private static extern int mono_runtime_set_main_args(int argc, string[] argv);

		public Profil()
		{
			// Le programme se situe par Application.ExecutablePath (premier argument de la ligne de
			// commande sous Mono) : il se voit lancé depuis sa copie à côté des tests, avec son sys
			mono_runtime_set_main_args(1, new[] { Path.Combine(Poste.RepApplication, "FICHSUP-PSY.exe") });
			// Paramétrage utilisateur et xdg-open isolés du profil réel
			string sBin = Path.Combine(Poste.RepProfil, "bin");
			Directory.CreateDirectory(sBin);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Poste.RepProfil, "data"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Poste.RepProfil, "config"));
			string sScript = Path.Combine(sBin, "xdg-open");
			File.WriteAllText(sScript, "#!/bin/sh\necho \"$1\" >> '" + Poste.JournalXdg + "'\n");
			Process.Start("chmod", "+x " + sScript).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", sBin + ":" + Environment.GetEnvironmentVariable("PATH"));
		}

		public void Dispose()
		{
			Directory.Delete(Poste.RepProfil, true);
		}
	}

	/// <summary>
	/// Poste de test : un répertoire de travail neuf (copie de l'arborescence sys livrée), le
	/// paramétrage de l'utilisateur pointé dessus et un xdg-open factice qui note les documents ouverts.
	/// </summary>
	public class Poste : IDisposable
	{
		public static readonly string RepApplication = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly string RepProfil = Path.Combine(Path.GetTempPath(), "fichsup-tests-" + Process.GetCurrentProcess().Id);
		public static readonly string JournalXdg = Path.Combine(RepProfil, "xdg-open.log");
		public string RepTravail;

		public Poste(string sFinessJ = "123456789", string sFinessG = "987654321", string sPeriode = "1", string sAnnee = "2026")
		{
			RepTravail = Path.Combine(RepProfil, Guid.NewGuid().ToString("N"));
			ParamRepertoire.CopierVersRepertoire(Path.Combine(RepApplication, "sys"), Path.Combine(RepTravail, "sys"));
			Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireTravail = RepTravail;
			Quatevia.Commun.ParametrageRepertoire.Properties.Settings.Default.RepertoireSauvegarde = Path.Combine(RepTravail, "Sauvegarde");
			FICHSUP_PSY.Properties.Settings.Default.AfficheParam = false;
			DatabaseOperations oBd = new DatabaseOperations(new AccesBD());
			oBd.CopieDataToBDD("FINESSJ", sFinessJ);
			oBd.CopieDataToBDD("FINESSG", sFinessG);
			oBd.CopieDataToBDD("Periode", sPeriode);
			oBd.CopieDataToBDD("Annee", sAnnee);
			File.Delete(JournalXdg);
		}

		public static readonly string[] ChampsAaa = { "NOBS", "FINESSJUR", "FINESSGEO", "NOFORMAT", "DATEDEBUT", "DATEFIN", "NOSECTEUR", "LIEUACT", "NATURACT", "CATPROFINT", "NBActNOL", "NBActL", "NbPAtNOL", "NbPatL" };

		/// <summary>
		/// Ajoute un enregistrement A01 de l'établissement débutant le 01/01/2026 : "secteur lieu nature
		/// catégorie" et "actesNOL actesL patNOL patL"
		/// </summary>
		public void Enregistrer(string sTable, string sFin, string sCles, string sComptes)
		{
			new DatabaseOperations(new AccesBD()).InsertEnrInBDD("", sTable, ChampsAaa,
				new[] { "", "123456789", "987654321", "A01", "01012026", sFin }.Concat(sCles.Split(' ')).Concat(sComptes.Split(' ')).ToArray());
		}

		public string Chemin(string sRelatif)
		{
			return Path.Combine(RepTravail, sRelatif);
		}

		public DataTable Table(string sRequete)
		{
			return new AccesBD().doREQ_SEL_DT(sRequete, "t");
		}

		/// <summary>
		/// Les lignes de aaa, une chaîne "secteur lieu nature catégorie actesNOL actesL patNOL patL" chacune
		/// </summary>
		public List<string> LignesAaa()
		{
			return Table("SELECT * FROM aaa ORDER BY NOSECTEUR, LIEUACT, NATURACT, CATPROFINT").Rows.Cast<DataRow>()
				.Select(r => string.Join(" ", r.ItemArray.Skip(6).Select(v => v.ToString().Trim()))).ToList();
		}

		public void Dispose()
		{
			try { Directory.Delete(RepTravail, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// Joue une action d'interface sur un fil STA et répond aux fenêtres modales qu'elle ouvre :
	/// les messages à un seul bouton OK sont validés et notés ; les autres fenêtres prennent la
	/// réponse suivante : texte d'un bouton ("Yes", "No", "Cancel"), chemin de fichier pour un
	/// dialogue de fichier, ou Action&lt;Form&gt; pour une fenêtre du programme.
	/// </summary>
	public class Dialogues
	{
		public readonly List<string> Messages = new List<string>();
		private readonly Queue<object> reponses = new Queue<object>();
		private readonly HashSet<Form> traitees = new HashSet<Form>();
		// Fenêtres dont un clic posté n'est pas encore joué : elles ne sont pas resservies
		private static readonly HashSet<Form> attente = new HashSet<Form>();
		// Échec d'une réponse ou d'un clic posté : le test s'arrête aussitôt
		private static Exception erreurReponse;
		// Test en échec : les fenêtres de l'action sont refermées pour qu'elle se termine
		private static bool bFermer;

		public Dialogues(params object[] tReponses)
		{
			foreach (object o in tReponses) reponses.Enqueue(o);
		}

		public int ReponsesRestantes { get { return reponses.Count; } }

		public void Executer(Action action)
		{
			Exception erreur = null;
			erreurReponse = null;
			bFermer = false;
			Thread fil = new Thread(() =>
			{
				System.Windows.Forms.Timer minuterie = new System.Windows.Forms.Timer();
				minuterie.Interval = 50;
				minuterie.Tick += (s, e) =>
				{
					try { Repondre(); }
					catch (Exception ex) { erreurReponse = erreurReponse ?? ex; }
				};
				minuterie.Start();
				try { action(); }
				catch (Exception ex) { erreur = ex; }
				finally { minuterie.Stop(); }
			});
			// Un fil resté bloqué ne retient pas l'hôte des tests
			fil.IsBackground = true;
			fil.SetApartmentState(ApartmentState.STA);
			fil.Start();
			Stopwatch chrono = Stopwatch.StartNew();
			while (!fil.Join(50))
			{
				if (erreurReponse == null && chrono.ElapsedMilliseconds < 20000) continue;
				string sFenetres = string.Join(" / ", Application.OpenForms.Cast<Form>().Where(x => x.Visible).Select(x => x.GetType().Name + " " + x.Text));
				bFermer = true;
				if (!fil.Join(2000)) fil.Abort();
				string sMessage = "(" + sFenetres + ") ; messages : " + string.Join(" / ", Messages);
				if (erreurReponse != null) throw new Exception("Réponse impossible " + sMessage, erreurReponse);
				throw new TimeoutException("Fenêtre sans réponse " + sMessage);
			}
			if (erreur != null) throw new Exception("Action en échec ; messages : " + string.Join(" / ", Messages), erreur);
		}

		private void Repondre()
		{
			// Un dialogue de fichier garde sa fenêtre d'un affichage à l'autre
			traitees.RemoveWhere(x => !x.Visible);
			Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !x.InvokeRequired);
			if (f != null && bFermer) f.Close();
			if (f == null || bFermer || traitees.Contains(f)) return;
			List<Control> controles = Tous(f).ToList();
			if (f.GetType().Name == "MessageBoxForm")
			{
				traitees.Add(f);
				Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				List<Button> boutons = controles.OfType<Button>().ToList();
				string sBouton = boutons.Count == 1 ? boutons[0].Text : (string)reponses.Dequeue();
				boutons.First(b => b.Text == sBouton).PerformClick();
			}
			else if (f.GetType().FullName.Contains("CommonDialog"))
			{
				traitees.Add(f);
				string sReponse = (string)reponses.Dequeue();
				if (sReponse != "Cancel")
				{
					controles.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = sReponse;
				}
				controles.OfType<Button>().First(b => sReponse == "Cancel" ? b.Text == "Cancel" : b.Text == "Open" || b.Text == "Save").PerformClick();
			}
			else if (!attente.Contains(f))
			{
				((Action<Form>)reponses.Dequeue())(f);
			}
		}

		/// <summary>
		/// Joue une action sur la fenêtre principale, ouverte puis refermée autour d'elle
		/// </summary>
		public static Dialogues SurFenetrePrincipale(Action<Form1, Dialogues> action, params object[] tReponses)
		{
			Dialogues d = new Dialogues(tReponses);
			d.Executer(() =>
			{
				Form1 f = new Form1();
				f.Show();
				action(f, d);
				f.Close();
			});
			return d;
		}

		public static IEnumerable<Control> Tous(Control c)
		{
			foreach (Control x in c.Controls)
			{
				yield return x;
				foreach (Control y in Tous(x)) yield return y;
			}
		}

		/// <summary>
		/// Poste une action sur la boucle de messages de la fenêtre, comme un clic de l'utilisateur
		/// </summary>
		public static void Poster(Form f, Action action)
		{
			attente.Add(f);
			f.BeginInvoke((Action)(() =>
			{
				try { action(); }
				catch (Exception ex) { erreurReponse = erreurReponse ?? ex; }
				finally { attente.Remove(f); }
			}));
		}

		/// <summary>
		/// Saisit les zones nommées d'une fenêtre puis clique sur son bouton
		/// </summary>
		public static Action<Form> Saisir(string sBouton, params string[] tZoneValeur)
		{
			return f =>
			{
				for (int i = 0; i < tZoneValeur.Length; i += 2)
					Tous(f).First(c => c.Name == tZoneValeur[i]).Text = tZoneValeur[i + 1];
				Button b = Tous(f).OfType<Button>().First(x => x.Text == sBouton);
				Poster(f, () => b.PerformClick());
			};
		}

		/// <summary>
		/// Déclenche un gestionnaire privé de la fenêtre (clic de bouton)
		/// </summary>
		public static Action<Form> Cliquer(string sMethode)
		{
			return f => Poster(f, () => Prive.Clic(f, sMethode));
		}

		public static Action<Form> Lire(Action<Form> lecture)
		{
			return f => { lecture(f); f.Close(); };
		}
	}

	/// <summary>
	/// Accès aux membres privés des fenêtres, comme les déclenchent les contrôles
	/// </summary>
	public static class Prive
	{
		public static object Appeler(object o, string sMethode, params object[] tArgs)
		{
			return o.GetType().GetMethod(sMethode, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, tArgs);
		}

		public static void Clic(object o, string sMethode)
		{
			Appeler(o, sMethode, o, EventArgs.Empty);
		}

		public static T Champ<T>(object o, string sChamp)
		{
			return (T)o.GetType().GetField(sChamp, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
