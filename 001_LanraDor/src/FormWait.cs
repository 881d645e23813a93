/*
 * Borderless, centred wait window with a large message label and a percent label that starts
 * hidden. The constructor picks the logo and colours from IsKestrelInstallation. Callers bracket a
 * wait with StartShow and CloseShow, which only toggle TopMost and hide the percent label.
 * SetLabel and SetLabelPercent can be called from any thread and run the label change on the
 * form's thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanraDor
{
    public partial class FormWait : Form
    {
        public FormWait()
        {
            InitializeComponent();

            if(myTalkeyLib.GetInstance().IsKestrelInstallation())
            {
                this.logoBox.Image = Icons.wellemex_kestrel_logo;
                this.waitFormLabel.ForeColor = Constants.ColorKestrelLightBlue;
                this.waitFormLabel.BackColor = Constants.ColorKestrelBlue;
                this.panel1.BackColor = Constants.ColorKestrelBlue;
            }else
            {
                this.logoBox.Image = Icons.wellemex_ikona_logo;
            }
        }
        protected override CreateParams CreateParams
        {
            get { return ClientDesign.ApplyParams(base.CreateParams, false); }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Starts a wait: the form stays on top and the percent label is hidden until the first
        /// SetLabelPercent.
        /// </summary>
        public void StartShow()
        {
            this.TopMost = true;
            this.labProgress.Visible = false;
        }

        /// <summary>
        /// Ends the wait started by StartShow.
        /// </summary>
        public void CloseShow()
        {
            this.TopMost = false;
        }

        public void SetLabel(string label)
        {
            if (this.waitFormLabel.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has set the text, so
                // successive calls apply in order.
                this.waitFormLabel.Invoke((Action)(() => { __setLabel(label); }));
            }
            else
            {
                __setLabel(label);
            }
        }
        private void __setLabel(string label)
        {
            // An unchanged text is skipped, so repeated calls with the same message cause no
            // redraw.
            if (this.waitFormLabel.Text == label) { return; }
            this.waitFormLabel.Text = label; 
        }

        public void SetLabelPercent(int percent)
        {
            // Invoke is used even on the UI thread, where it runs at once; it needs the label's
            // window handle to exist, so the form must already be created.
            this.labProgress.Invoke((Action)(() => 
            { 
                __setLabelPercent(percent); 
            }));
        }
        private void __setLabelPercent(int percent)
        {
            string per = string.Format("{0} %", percent);
            // The label is shown only when the string changes, so right after StartShow a value
            // equal to the current text keeps it hidden. The designer text is "0 %", so a first
            // SetLabelPercent(0) shows nothing, while 42 gives "42 %" and appears.
            if (per != this.labProgress.Text)
            {
                this.labProgress.Visible = true;
                this.labProgress.Text = per;
                this.labProgress.Refresh();
                this.Invalidate();
            }
        }
    }
   
}
