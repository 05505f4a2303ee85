// Substitut (stand-in) du client e-PMSI (ePOP3), indisponible : simple fenêtre de saisie de
// l'identifiant et du mot de passe, sans contrôle auprès de la plateforme.
using System.Drawing;
using System.Windows.Forms;

namespace Quatevia.ePOP3.Interface.Client
{
    public class EPMSILoginForm : Form
    {
        private TextBox txtIdentifiant;
        private TextBox txtMotDePasse;

        public EPMSILoginForm()
        {
            Text = "Connexion e-PMSI";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 110);

            Label lblIdentifiant = new Label();
            lblIdentifiant.Text = "Identifiant";
            lblIdentifiant.SetBounds(10, 15, 90, 20);
            txtIdentifiant = new TextBox();
            txtIdentifiant.Name = "txtIdentifiant";
            txtIdentifiant.SetBounds(105, 12, 185, 20);

            Label lblMotDePasse = new Label();
            lblMotDePasse.Text = "Mot de passe";
            lblMotDePasse.SetBounds(10, 45, 90, 20);
            txtMotDePasse = new TextBox();
            txtMotDePasse.Name = "txtMotDePasse";
            txtMotDePasse.UseSystemPasswordChar = true;
            txtMotDePasse.SetBounds(105, 42, 185, 20);

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(130, 75, 75, 25);
            Button btnAnnuler = new Button();
            btnAnnuler.Text = "Annuler";
            btnAnnuler.DialogResult = DialogResult.Cancel;
            btnAnnuler.SetBounds(215, 75, 75, 25);

            Controls.AddRange(new Control[] { lblIdentifiant, txtIdentifiant, lblMotDePasse, txtMotDePasse, btnOK, btnAnnuler });
            AcceptButton = btnOK;
            CancelButton = btnAnnuler;
        }

        /// <summary>
        /// Affiche la fenêtre ; sur OK renseigne l'identifiant et le mot de passe, sur Annuler les laisse tels quels.
        /// </summary>
        public static void Identify(ref string user, ref string password)
        {
            using (EPMSILoginForm frm = new EPMSILoginForm())
            {
                frm.txtIdentifiant.Text = user;
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    user = frm.txtIdentifiant.Text;
                    password = frm.txtMotDePasse.Text;
                }
            }
        }
    }
}
