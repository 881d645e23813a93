/*
 * Shows and edits the protection settings held by an OpenedMailItem. The constructor copies the
 * item's values into the controls, enables each option only with its permission, and fills in
 * defaults for unset values. OK checks the date range, writes every control back into the item and
 * closes. Cancel closes without writing anything. The checkbox handlers keep the options
 * consistent with each other: closing the window after a delay forces a single allowed decryption
 * and forced reply blocking, and turning off the count limit clears the "for me" option. The
 * noEventFire flag silences two of these handlers while values are set from code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelroNix.Gui;
using RenroLor;
using System.IO;



namespace MelroNix {
    public partial class SettingForm : Form {
        /// <summary>
        /// While true, the count-limit and close-window handlers return at once. The constructor
        /// sets it during loading, and chbCloseWindow_CheckedChanged sets it while it changes the
        /// count checkbox.
        /// </summary>
        private bool noEventFire;
        /// <summary>
        /// The item is read in the constructor and overwritten only when OK is clicked.
        /// </summary>
        OpenedMailItem opened;
        /// <summary>
        /// Holds the full path of the deniable attachment, while attTextBox shows only the file
        /// name.
        /// </summary>
        string deniableAtt = "";

        public SettingForm(OpenedMailItem opened) {
            this.opened = opened;
            InitializeComponent();
            noEventFire = true;

            deniableAtt = "";

            // Hides the 2 px separator panel2 at the top, then grows panel3 by 2 and moves it up 2
            // so it covers the gap.
            if (myRenroLor.GetInstance().IsKestrelInstallation()) {
                Icon = Icons.WellemexKestrel;

                panel2.Visible = false;
                panel3.Height += 2;
                panel3.Top -= 2;

                buttonOK.BackColor = Constants.ColorKestrelGold;
                buttonOK.ForeColor = Constants.ColorKestrelBlue;
                butStorno.BackColor = Constants.ColorKestrelGold;
                butStorno.ForeColor = Constants.ColorKestrelBlue;
            }



            // The designer creates these hidden, and they are shown here.
            panelChbDecryptCount.Visible = true;
            panelVIP.Visible = true;
            panelHard.Visible = true;
            secproGroupBox.Visible = true;
            panelKestrel.Visible = true;

            chbDecryptTime.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_TIME_LIMIT);
            chbDecryptCount.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_COUNT_LIMIT);
            chbCloseWindow.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_CLOSE_WINDOW);

            chbNoReply.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_NO_REPLY);
            chbDestroyableMail.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_DESTROY_EMAIL);
            chbDeniableMail.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_DENIABLE);
            secproGroupBox.Enabled = Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_MOBILE_DECRYPT);



            // The time handler does not check noEventFire, so checking the box here also enables
            // panelTime.
            chbDecryptTime.Checked = opened.DecryptTimeUse;
            // DateTime.MinValue means unset. The defaults of now and now + 3 days already pass
            // OK's check that To is later than From.
            if (opened.DecryptTimeFrom.Equals(DateTime.MinValue)) {
                decryptTimeFrom.Value = DateTime.Now;
            } else {
                decryptTimeFrom.Value = opened.DecryptTimeFrom;
            }

            if (opened.DecryptTimeTo.Equals(DateTime.MinValue)) {
                decryptTimeTo.Value = DateTime.Now.AddDays(3);
            } else {
                decryptTimeTo.Value = opened.DecryptTimeTo;
            }

            chbDecryptCount.Checked = opened.DecryptCountUse;
            // A value of 0 or less means unset and falls back to 1. A stored value above the
            // control's Maximum of 999 is rejected by NumericUpDown.
            if (opened.DecryptCount <= 0) {
                decryptCount.Value = 1;
            } else {
                decryptCount.Value = opened.DecryptCount;
            }

            chbCloseWindow.Checked = opened.CloseWindowUse;
            // An unset delay defaults to 10, which replaces the designer's value of 5.
            if (opened.CloseWindow <= 0) {
                closeWindow.Value = 10;
            } else {
                closeWindow.Value = opened.CloseWindow;
            }

            chbNoReply.Checked = opened.NoReply;

            chbDestroyableMail.Checked = opened.Destroyable;


            // Because the handlers are muted, the mutual exclusion is applied here by hand. If
            // close-window is on, it wins: one decryption, the count row is locked, and reply
            // blocking cannot be changed. If neither option is on, both rows stay enabled.
            if (opened.CloseWindowUse) {
                decryptCount.Value = 1;
                chbDecryptCount.Checked = true;
                panelChbCloseWindow.Enabled = true;
                panelChbDecryptCount.Enabled = false;
                panelCloseWindow.Enabled = true;
                chbNoReply.Enabled = false;

            } else if (opened.DecryptCountUse) {
                panelChbDecryptCount.Enabled = true;
                panelChbCloseWindow.Enabled = false;
                panelDecryptCount.Enabled = true;
            }

            // This handler is not muted, so checking the box enables the message and attachment
            // controls.
            chbDeniableMail.Checked = opened.DeniableMsgUse;
            if (opened.DeniableMsgUse) {
                deniableMsg.Text = opened.DeniableMsg;

                attTextBox.Text = Path.GetFileName(opened.DeniableMsgAtt);
                deniableAtt = opened.DeniableMsgAtt;
            }

            // A profile outside 0–2 leaves all three radios unchecked, and OK then keeps the
            // item's existing profile.
            secpro1.Checked = (opened.SecurityProfile == 0);
            secpro2.Checked = (opened.SecurityProfile == 1);
            secpro3.Checked = (opened.SecurityProfile == 2);
            chbDecryptCountForMe.Enabled = chbDecryptCount.Checked;

            // Checking this box runs its handler, which checks chbDecryptCount. The count handler
            // is still muted at this point.
            chbDecryptCountForMe.Checked = opened.DecryptCountForMe;

            noEventFire = false;

            // The texts are replaced after the values, and each control's font is then fitted to
            // its new text.
            applyLanguageControls();
        }

        // resize label up to label size
        private void updateLabelSize(Control label) {
            // Lowers the font one point at a time, at most 5 times, until the text fits in the
            // label width minus 10, multiplied by the number of 22 px rows. For example, a 377x48
            // radio has 2 rows and 734 px available, and a 10 pt text measuring 800 px is retried
            // at 9 pt.
            if (label == null) return;

            Font font = label.Font;
            Graphics g = label.CreateGraphics();
            SizeF textSize = g.MeasureString(label.Text, font);
            int widthText = (int)textSize.Width;
            // The size is truncated to a whole number, so 11.25 starts the search at 11.
            int fontSize = (int)font.Size;
            int newFontSize = fontSize;
            int widthLabel = label.Width - 10;     // label has padding 3px 5px;
            int row = label.Height / 22;
            if (row > 1) {
                widthLabel *= row;
            }
            Font newFont = null;


            for (int i = 0; i < 5; i++) {
                if (widthText < widthLabel) {
                    break;
                }

                newFontSize--;
                if (newFont != null) newFont.Dispose();
                // The font is rebuilt from family and size only, so any other style the control's
                // font had is not kept.
                newFont = new Font(font.FontFamily, newFontSize);

                widthText = (int)g.MeasureString(label.Text, newFont).Width;
            }

            // The font is replaced only if the size was lowered. If the text is still too wide
            // after 5 tries, the smallest size tried is kept.
            if (fontSize != newFontSize) {
                label.Font = newFont;
            }
            g.Dispose();
        }



        private void applyLanguageControls() {
            this.Text = Langs.GetQtText("advanced_settings");

            chbDecryptTime.Text = Langs.GetQtText("decryptTimeChb");
            updateLabelSize(chbDecryptTime);

            lblDecryptTimeFrom.Text = Langs.GetQtText("decryptTimeFrom");
            updateLabelSize(lblDecryptTimeFrom);

            lblDecryptTimeTo.Text = Langs.GetQtText("decryptTimeTo");
            updateLabelSize(lblDecryptTimeTo);

            chbDecryptCount.Text = Langs.GetQtText("decryptCountChb");
            updateLabelSize(chbDecryptCount);

            chbDecryptCountForMe.Text = Langs.GetQtText("decryptCountForMeChb");
            updateLabelSize(chbDecryptCountForMe);

            chbCloseWindow.Text = Langs.GetQtText("closeWindowChb");
            updateLabelSize(chbCloseWindow);

            chbNoReply.Text = Langs.GetQtText("noReplyChb");
            updateLabelSize(chbNoReply);

            chbDestroyableMail.Text = Langs.GetQtText("destroyableMail");
            updateLabelSize(chbDestroyableMail);

            chbDeniableMail.Text = Langs.GetQtText("deniableMailChb");
            updateLabelSize(chbDeniableMail);

            secproGroupBox.Text = Langs.GetQtText("securityProfile");
            updateLabelSize(secproGroupBox);

            secpro1.Text = Langs.GetQtText("secpro1");
            updateLabelSize(secpro1);

            secpro2.Text = Langs.GetQtText("secpro2");
            updateLabelSize(secpro2);

            secpro3.Text = Langs.GetQtText("secpro3");
            updateLabelSize(secpro3);

            // The Cancel text is not fitted, and the OK button keeps its designer text.
            butStorno.Text = Langs.GetQtText("cancel");
        }

        private void Form1_Load(object sender, EventArgs e) {

        }
         

        private void pictureBox1_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// Cancel leaves the item unchanged.
        /// </summary>
        private void button2_Click(object sender, EventArgs e) {
            Close();
        }

        private void button1_Click(object sender, EventArgs e) {   // OK click
            // The range is checked even when the time limit is unchecked. On failure a message is
            // shown and the dialog stays open with nothing written.
            if (decryptTimeTo.Value <= decryptTimeFrom.Value) {
                LibGui.ShowInfo(Langs.GetQtText("bad_date_range"), null, null);
                return;
            }

            opened.DecryptTimeUse = chbDecryptTime.Checked;
            // Values are copied even when their use flag is off, so they come back the next time
            // the dialog opens.
            opened.DecryptTimeFrom = decryptTimeFrom.Value;
            opened.DecryptTimeTo = decryptTimeTo.Value;

            opened.DecryptCountUse = chbDecryptCount.Checked;
            opened.DecryptCount = (int)decryptCount.Value;

            opened.NoReply = chbNoReply.Checked;
            opened.Destroyable = chbDestroyableMail.Checked;

            opened.CloseWindowUse = chbCloseWindow.Checked;
            opened.CloseWindow = (int)closeWindow.Value;

            opened.DeniableMsgUse = chbDeniableMail.Checked;
            opened.DeniableMsg = deniableMsg.Text;
            opened.DeniableMsgAtt = deniableAtt;

            // Only a checked radio overwrites the profile.
            if (secpro1.Checked) opened.SecurityProfile = 0;
            if (secpro2.Checked) opened.SecurityProfile = 1;
            if (secpro3.Checked) opened.SecurityProfile = 2;


            opened.DecryptCountForMe = chbDecryptCountForMe.Checked;

            this.Close();
        }

        //------------------------------------------------------------------

        private void chbDecryptTime_CheckedChanged(object sender, EventArgs e) {
            CheckBox chb = sender as CheckBox;
            panelTime.Enabled = chb.Checked;
        }

        private void chbDecryptCount_CheckedChanged(object sender, EventArgs e) {
            if (noEventFire) return;
            CheckBox chb = sender as CheckBox;
            // Turning the count limit on disables the close-window row. Turning it off re-enables
            // that row only with the close-window permission, and also clears and locks the "for
            // me" option.
            panelDecryptCount.Enabled = chb.Checked;
            panelChbCloseWindow.Enabled = !chb.Checked && Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_CLOSE_WINDOW);

            if (!chb.Checked) {
                chbDecryptCountForMe.Checked = false;
                chbDecryptCountForMe.Enabled = false;
            } else {
                chbDecryptCountForMe.Enabled = true;
            }
        }

        private void chbCloseWindow_CheckedChanged(object sender, EventArgs e) {
            if (noEventFire) return;

            CheckBox chb = sender as CheckBox;
            panelCloseWindow.Enabled = chb.Checked;

            // Muting stops the count handler below from recomputing panelChbCloseWindow while this
            // handler sets the count checkbox itself.
            noEventFire = true;

            panelChbDecryptCount.Enabled = (!chb.Checked && Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_COUNT_LIMIT));

            chbNoReply.Enabled = (!chb.Checked && Permissions.IsPerm(Permissions.Functions.EMAIL_PREF_NO_REPLY));
            chbNoReply.Checked = chb.Checked;

            // For example, checking close-window sets the count to 1 and checks the limit.
            // Unchecking it also clears the count limit and the "for me" option.
            if (chb.Checked) {
                decryptCount.Value = 1;
                chbDecryptCount.Checked = true;
                chbDecryptCountForMe.Enabled = true;
            } else {
                chbDecryptCount.Checked = false;
                chbDecryptCountForMe.Checked = false;
                chbDecryptCountForMe.Enabled = false;
            }

            noEventFire = false;
        }

        private void chbDeniableMail_CheckedChanged(object sender, EventArgs e) {
            CheckBox chb = sender as CheckBox;
            deniableMsg.Enabled = chb.Checked;
            attBox.Enabled = chb.Checked;
            attTextBox.Enabled = chb.Checked;
        }

        private void attTextBox_click(object sender, MouseEventArgs e) {
            attachmentDialog();
        }

        private void attBox_Click(object sender, EventArgs e) {
            attachmentDialog();
        }

        /// <summary>
        /// Only a confirmed dialog changes the attachment; Cancel keeps the previous one.
        /// SafeFileName is the name without its folder.
        /// </summary>
        private void attachmentDialog() {
            if (openFileDialog1.ShowDialog() == DialogResult.OK) {
                attTextBox.Text = openFileDialog1.SafeFileName;
                deniableAtt = openFileDialog1.FileName;
            }
        }

        private void chDecryptCountForMe_CheckedChanged(object sender, EventArgs e) {
            CheckBox chb = sender as CheckBox;
            // Requiring the limit for the sender too turns the count limit on. If not muted, the
            // count handler then disables the close-window row.
            if (chb.Checked) {
                chbDecryptCount.Checked = true;
            }
        }


    }
}
