/*
 * Fills a read-only diagnostics window for one Outlook mail item and logs the same details.
 * Initialize must be called after construction: it shows the sender address, the configured
 * accounts, the attachment count with the first attachment's name, the sent flag and the
 * Redemption and Outlook versions, and for encrypted mail the certificate details. Each value goes
 * into its own text box and is also appended to one text that is logged at the end.
 * GetMailItemSender chooses the sender address through several fallbacks.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using RenroLor;

namespace MelroNix
{
    public partial class Diagnostic : Form
    {
        /// <summary>
        /// Kept from Initialize; no other shown code reads it.
        /// </summary>
        Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
        public Diagnostic()
        {
            InitializeComponent();
        }

        public void Initialize(Microsoft.Office.Interop.Outlook.MailItem mailItem){
            string certs;

            this.mailItem = mailItem;
            string accounts = "";
            string diagnost_text = "OUTLOOK DIAGNOSTICS:\n";

            string fromAddress = GetMailItemSender(mailItem);

            textBoxAddress.Text = fromAddress;

            diagnost_text += fromAddress + "\n";


            Redemption.RDOSession sesn = Globals.WellemexAddIn.GetRdoSession(false);

            // Each account becomes one line: its name, then the current user's SMTP address and ":
            // " when a current user exists, then the type text and the enum value in brackets.
            foreach(Redemption.RDOAccount acc in sesn.Accounts){
                accounts += acc.Name + " ";
                if (acc.CurrentUser != null)
                {
                    accounts += acc.CurrentUser.SMTPAddress + ": ";
                }
                accounts += acc.AccountTypeStr + " (" + acc.AccountType.ToString() + ")" + Environment.NewLine;
            }

            textBoxAccounts.Text = accounts;
            diagnost_text += accounts + "\n";

            string attach = mailItem.Attachments.Count.ToString();
            // Outlook collections start at 1, so index 1 is the first attachment; with no
            // attachments the field shows only "0".
            if (mailItem.Attachments.Count >= 1)
            {
                attach += " " + mailItem.Attachments[1].FileName;
            }
            if (Shared.IsEncrypted(mailItem)){
                attach += " (secured)";
            }
            textBoxAtt.Text = attach;
            diagnost_text += attach + "\n";


            string sent = "?";
            if (mailItem == null) sent = "null!";
            else
            {
                // Reading Sent can throw; the exception message is shown in place of the value.
                try{
                    sent = mailItem.Sent.ToString();
            }
            catch(Exception ex){
                sent = ex.Message;
            }
            }
            textBoxSent.Text = sent;

            diagnost_text += "Sent: " + sent + "\n";


            // RDO version

            textBoxRdo.Text = sesn.Version + " / " + sesn.OutlookVersion;

            diagnost_text += "RDO version: " + sesn.Version + " / " + sesn.OutlookVersion + "\n";


            if (Shared.IsEncrypted(mailItem))
            {

                // The message is reopened through Redemption by EntryID so the raw bytes of its
                // first attachment can be written to a temp file, which GetCertInfo reads by path.
                Redemption.RDOMail rdoMail = Globals.WellemexAddIn.GetRdoSession(false).GetMessageFromID(mailItem.EntryID);

                string Fn;
                string tempFnPath = Constants.GetTempFolder( mailItem.EntryID);
                Fn = System.IO.Path.Combine(tempFnPath, Constants.mailAttachmentName);
                if (System.IO.Directory.Exists(tempFnPath) == false)
                {
                    System.IO.Directory.CreateDirectory(tempFnPath);
                }

                object arr = rdoMail.Attachments[1].AsArray;
                System.IO.File.WriteAllBytes(Fn, (dynamic)arr);
          
                try
                {
                    certs = myRenroLor.GetInstance().GetCertInfo(Fn);
                    // GetCertInfo output separates rows with "\n" and fields with "|"; converting
                    // them to Environment.NewLine and tabs lets the multiline box show rows and
                    // columns.
                    certs = certs.Replace("\n", Environment.NewLine);
                    certs = certs.Replace("|", "\t");

                    textBoxCerts.Text = certs;
                }
                finally
                {
                    // The file is removed even when GetCertInfo throws.
                    System.IO.File.Delete(Fn);
                }
            }
            // The whole collected text is logged at Error level under the tag "initialize#74".
            Log.WriteLog(Log.LogLevel.Error, "initialize#74", diagnost_text, new object[0]);

        }

        /// <summary>
        /// Returns an empty string if the mail is not ready or if any step throws, in which case
        /// the exception is logged. The suffix (1) to (5) records which branch produced the
        /// address. Without a send-using account, the account owning the active explorer's current
        /// folder is used. If no such account is found, the RDO session's current user is used
        /// instead. An account with no SMTP address falls back to its current user's address.
        /// </summary>
        static string GetMailItemSender(Outlook.MailItem mailItem)
        {
            string ret = string.Empty;
            if (Shared.IsReadyEmail(mailItem) == false){
                return ret;
            }

            try
            {
                Outlook.Explorer explorer = Globals.WellemexAddIn.Application.ActiveExplorer();
                Outlook.Accounts accounts = Globals.WellemexAddIn.Application.Session.Accounts;

                if (mailItem.SendUsingAccount == null)
                { 
                    Outlook.Account account = SharedGlobals.GetAccountForFolder(explorer.CurrentFolder as Outlook.Folder, accounts);
                    if (account == null)
                    {
                        ret = Globals.WellemexAddIn.GetRdoSession(false).CurrentUser.SMTPAddress + " (1)";
                    }
                    else if (account.SmtpAddress == null)
                    {
                        ret = account.CurrentUser.Address + " (2)";
                    }
                    else
                    {
                        ret = account.SmtpAddress + " (3)";
                    }
                }
                else if (mailItem.SendUsingAccount.SmtpAddress == null)
                {
                    ret = mailItem.SendUsingAccount.CurrentUser.Address + " (4)";
                }
                else
                {
                    ret = mailItem.SendUsingAccount.SmtpAddress + " (5)";
                }
            }
            catch (Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("MailItemSender#123", ex);
            }
            return ret;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void label6_Click(object sender, EventArgs e)
        {

        }
    }
}
