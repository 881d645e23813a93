using System;
using System.Windows.Forms;


namespace LanraDor 
{
    public partial class FormPlugToken : Form
    {
        bool tokenMustBeInserted = false;
        bool show_this_dialog = true;

        public FormPlugToken(bool tokenMustBeInserted = false)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();
            this.BackgroundImage = Icons.back_app;
            this.tokenMustBeInserted = tokenMustBeInserted;
            text__no_token = labPT_Info.Text;

            this.show_this_dialog = true;
            if (this.updateLicenceText())
                this.show_this_dialog = false;
        }

        public void CheckStatusBeforeShow()
        {
            this.updateLicenceText();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                return ClientDesign.ApplyParams(base.CreateParams, true);
            }
        }

        public bool IsTokenConnected
        {
            get
            {
                return myTalkeyLib.GetInstance().TokenConnected();
            }
        }

        string text__no_token;

        /// <summary>
        /// Always returns false and resets the label to the no-token text, so the constructor keeps
        /// show_this_dialog true and the connect handler never closes the dialog.
        /// </summary>
        bool updateLicenceText()
        {
            string _info_text = this.text__no_token;

            bool result = false;

            labPT_Info.Text = _info_text;

            return result;
        }

        void token_checker_OnConnectKeysChanged(object sender, EventArgs e)
        {
            System.Threading.Thread.Sleep(150);
            if (this.updateLicenceText())
            {
                // Suppresses OnTokenFormClosing for this programmatic close; the flag is cleared
                // again right after Close returns.
                disable_closing_event = true;
                this.Close();
                disable_closing_event = false;
            }
        }

        private void butOk_Click(object sender, EventArgs e)
        {
            // With tokenMustBeInserted set, OK does nothing until the key is present.
            if (this.tokenMustBeInserted && (!this.IsTokenConnected))
            {
                return;
            }

            disable_closing_event = true;
            this.Close();
            disable_closing_event = false;
        }

        bool disable_closing_event = false;

        /// <summary>
        /// Cancels every close while a required key is missing; only user-initiated closes raise
        /// OnTokenFormClosing, and the event passes null sender and args.
        /// </summary>
        private void FormPlugToken_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.tokenMustBeInserted && (!this.IsTokenConnected))
            {
                if (!disable_closing_event && OnTokenFormClosing != null)
                    OnTokenFormClosing(null, null);
                e.Cancel = true;
            }
        }

        public static void ApplyTokenForm(Form form)
        {
            if (form == null) return;

            form.TopMost = true;
            form.TopLevel = true;
            LibGui.ShowWindowOnTop(form);
        }

        public static event EventHandler OnTokenFormClosing;

        public static bool ShowTokenForm(bool tokenMustBeInserted = false)
        {
            FormPlugToken fp = new FormPlugToken(tokenMustBeInserted);
            // Skips the dialog only when it is marked unnecessary and the key is already
            // connected.
            if (!fp.show_this_dialog && fp.IsTokenConnected) return true;
            ApplyTokenForm(fp);
            fp.ShowDialog();
            fp.Dispose();
            // The result is the key state after the dialog closes, not how it was closed.
            return fp.IsTokenConnected;
        }

        public static bool ShowTokenForm(IWin32Window wndHandler, bool showCenterScreen)
        {
            FormPlugToken fp = new FormPlugToken(false);
            if (!fp.show_this_dialog && fp.IsTokenConnected) return true;

            FormStartPosition pos = System.Windows.Forms.FormStartPosition.CenterParent;
            // Falls back to screen centre when there is no usable owner window.
            if (showCenterScreen || (wndHandler == null) || (wndHandler.Handle == IntPtr.Zero))
                pos = System.Windows.Forms.FormStartPosition.CenterScreen;
            fp.StartPosition = pos;

            ApplyTokenForm(fp);
            fp.CheckStatusBeforeShow();
            fp.ShowDialog(wndHandler);
            fp.Dispose();
            return fp.IsTokenConnected;
        }
    }
}
