namespace MelroNix.Gui {
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The add-in's message window: an error or an information with one OK button.
    /// </summary>
    public class FormMessageBox {
        /// <summary>
        /// wndHandler is the owner window, so the box stays above it. isError only picks the icon;
        /// the button is always OK.
        /// </summary>
        public static void ShowMe(IWin32Window wndHandler, string caption, string message, bool isError) {
            MessageBox.Show(wndHandler, message, caption, MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Modal yes-no question; IsSelectedYes tells the answer after ShowDialog.
    /// </summary>
    public class FormQuestionBox : Form {
        /// <summary>
        /// Escape answers No and the title-bar close gives Cancel, so IsSelectedYes is false in
        /// both cases.
        /// </summary>
        public bool IsSelectedYes { get { return this.DialogResult == DialogResult.Yes; } }

        public FormQuestionBox(string question) {
            this.Text = "Wellemex";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 110);
            this.MinimizeBox = this.MaximizeBox = false;
            Button yes = new Button() { Text = "Yes", DialogResult = DialogResult.Yes, Location = new Point(250, 75) };
            Button no = new Button() { Text = "No", DialogResult = DialogResult.No, Location = new Point(335, 75) };
            this.Controls.Add(new Label() { Text = question, Location = new Point(12, 12), Size = new Size(396, 55) });
            this.Controls.Add(yes);
            this.Controls.Add(no);
            // Enter answers Yes and Escape answers No. The buttons' DialogResult ends the modal
            // dialog.
            this.AcceptButton = yes;
            this.CancelButton = no;
        }
    }
}
