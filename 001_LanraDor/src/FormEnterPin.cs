/*
 * Password prompt: Enter or the login button passes the typed text to myTalkeyLib.TokenLogin, and
 * if that returns without throwing the form closes with the text in GetPassword and the returned
 * code in GetLastTokenError. Escape or Back closes it with GetPassword set to "!". A warning strip
 * under the input shows a Caps Lock notice or a login error, and the window grows or shrinks with
 * it between two heights taken in the constructor. Colours and logo switch to a second scheme when
 * the library reports a Kestrel installation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace LanraDor
{
    public partial class FormEnterPin : Form
    {
        /// <summary>
        /// Text that showNowWarn shows when Caps Lock is off; it is cleared after a successful
        /// login, and an empty value hides the strip.
        /// </summary>
        private string warning = string.Empty;
        public FormEnterPin()
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();

            initializeMyGui();

            tbPin.MaxLength = 15;

            // Both heights are taken here, with the strip still counted, before the showWarn(null)
            // below first resizes the form; the short height is panWarn's 60 pixels less.
            form_bigSize = this.Height;
            form_smallSize = this.Height - panWarn.Height;

            #region "Nastaveni kestrel modu"
            if (myTalkeyLib.GetInstance().IsKestrelInstallation() == true)
            {// kestrel
                logoBox.Image = Icons.wellemex_kestrel_logo;
                pictureBox2.Visible = false;
                panGuiTop.BackColor = Constants.ColorKestrelDarkBlue;
                panel1.BackColor = Constants.ColorKestrelBlue;

                // Moving up 2 while growing by 2 keeps the bottom edge fixed: 111 + 227 and 109 +
                // 229 both end at 338.
                panel1.Height += 2;
                panel1.Top -= 2;

                tbPin.BackColor = Constants.ColorKestrelGold;
                tbPin.BorderStyle = BorderStyle.None;

                labGuiEnterPin.ForeColor = Constants.ColorKestrelLightBlue;
                butBack.BackColor = Constants.ColorKestrelGold;
                butBack.ForeColor = Constants.ColorKestrelBlue;

                butLogin.BackColor = Constants.ColorKestrelGold;
                butLogin.ForeColor = Constants.ColorKestrelBlue;
            }
            else
            {// talkey
                logoBox.Image = Icons.wellemex_ikona_logo;
            }
            #endregion
            
            showWarn(null);
            applyLanguageControls();
            tbPin.Select();
        }
        #region "jazyk"
        private void applyLanguageControls()
        {
            labGuiEnterPin.Text = Langs.GetQtText("enter_password");
            butBack.Text = Langs.GetQtText("back");
            butLogin.Text = Langs.GetQtText("login_to_talkey");
        }
        #endregion
        #region "Design Gui"
        private void initializeMyGui()
        {
            ClientDesign.ApplyDefaultDesign(panGuiLeft, panGuiTop);

            panWarnImage.BackgroundImage = Icons.icon_large_alert;
        }
        #endregion
        public string GetPassword
        {
            get { return password; }
        }
        string password = string.Empty;
        int last_token_error;
        internal int GetLastTokenError { get { return last_token_error; } }
        #region "Controls Events"
        private void tbPin_KeyDown(object sender, KeyEventArgs e)
        {
            showNowWarn();
            // Enter submits only while the login button is enabled, so it passes the same length
            // check as a click; Escape acts as Back.
            if (e.KeyCode == Keys.Return && butLogin.Enabled)
            {
                butGo_Click(null, null);
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                butBack_Click(null, null);
                return;
            }
        }
        private void butBack_Click(object sender, EventArgs e)
        {
            password = "!"; // zneplatnim heslo
            Close();
        }
        private void tbPin_TextChanged(object sender, EventArgs e)
        {
            showNowWarn();
            // The enabled state is recomputed on every edit from CheckPasswordLength on the
            // current text.
            butLogin.Enabled = CheckPasswordStrengh.CheckPasswordLength(tbPin.Text);
        }
        #region "Warning panel a   jeho pomocne metody (low level)"
        int form_smallSize;
        int form_bigSize;
        private void showWarn(string err)
        {
            if (string.IsNullOrEmpty(err))
            {// ingoruji zpravu
                panWarn.Visible = false;
                this.Height = form_smallSize;
                return;
            }
            labEnterPinWarn.Text = err;
            panWarn.Visible = true;
            this.Height = form_bigSize;
        }
        /// <summary>
        /// Caps Lock takes precedence; otherwise the stored warning is shown, so a login error
        /// shown directly through showWarn is replaced at the next key press or edit.
        /// </summary>
        private void showNowWarn()
        {
            if (Control.IsKeyLocked(Keys.Capital) == true)
            {
                showWarn(Langs.GetQtText("warning_capslock"));
                return;
            }
            showWarn(warning);
        }
        #endregion
        private void butGo_Click(object sender, EventArgs e)
        {
            TopMost = false;
            last_token_error = 0;
            // Cleared first so that a throwing TokenLogin leaves GetPassword empty and
            // GetLastTokenError at 0.
            password = string.Empty;

            try
            {
                last_token_error = myTalkeyLib.GetInstance().TokenLogin(tbPin.Text);
                if (last_token_error == 1)
                    last_token_error = 160;

                // Reached only when TokenLogin returns without throwing; the code it returned
                // stays readable after Close.
                password = tbPin.Text;
                warning = string.Empty;
                Close();
            }
            catch (Exception exc)
            {
                // On an exception the form stays open and shows the message inside the localized
                // cannot_log_in text.
                showWarn(Langs.GetQtText("cannot_log_in", exc.Message));
            }
        }
        #region "Gui events"
        private void panGuiTop_MouseDown(object sender, MouseEventArgs e)
        {
            // Dragging the header panel moves the whole window.
            FormMoving.Moving(this.Handle, e);
        }
        private void panGuiTop_Paint(object sender, PaintEventArgs e)
        {

        }
        #endregion
        #endregion
        [STAThread]
        static void Main()
        {
            Application.Run(new FormEnterPin());
        }
        protected override CreateParams CreateParams
        {
            get
            {
                return ClientDesign.ApplyParams(base.CreateParams, true);
            }
        }
    }
}
