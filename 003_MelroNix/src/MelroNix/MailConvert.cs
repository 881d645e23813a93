namespace MelroNix
{
    using System;
    using System.IO;
    using System.Linq;
    using MimeKit;
    using RenroLor;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Turns a received encrypted mail into its decrypted view: the container attachment is
    /// decrypted by the engine in the temp folder, and the MIME message in it is shown as a new,
    /// received mail in an inspector, registered as the view of the original.
    /// </summary>
    internal class MailConvert
    {
        private const string PR_SENDER_NAME = "http://schemas.microsoft.com/mapi/proptag/0x0C1A001F";
        private const string PR_SENDER_EMAIL_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x0C1F001F";
        // Without MSGFLAG_UNSENT the new mail is a received one, shown in read mode.
        private const string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";
        private const int MSGFLAG_READ = 1;

        private readonly Outlook.MailItem mail;

        internal MailConvert(Outlook.MailItem mail)
        {
            this.mail = mail;
        }

        /// <summary>
        /// Engine errors are thrown as WellemexException with the engine's code; the unlock window
        /// is filled in before, for the time message. A PIN prompt that does not log in throws
        /// NoPinException.
        /// </summary>
        internal void MailItemDecrypt(OpenedMailItem opened)
        {
            Outlook.Attachment container = null;
            for (int i = 1; i <= mail.Attachments.Count && container == null; i++)
            {
                string name = mail.Attachments[i].FileName;
                if (Lib.HasExtension(name, ".mtm") || string.Equals(name, Constants.mailAttachmentOldName, StringComparison.OrdinalIgnoreCase))
                    container = mail.Attachments[i];
            }
            if (container == null)
                throw new WellemexException((int)WellemexException.Keys.UnknownMail);

            if (TokenHelper.EnterTokenPassword("") != TokenHelper.EnterTokenResults.Ok)
                throw new NoPinException();

            string folder = Constants.GetTempFolder(Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, Constants.mailAttachmentName);
                container.SaveAsFile(file);

                bool noReply;
                int closeWindow, from, to;
                string destroyId, verifySignatureMsg;
                int ret = myRenroLor.GetInstance().FileDecrypt(file, out noReply, out closeWindow, out destroyId, out from, out to, out verifySignatureMsg, false);
                opened.NoReply = noReply;
                opened.CloseWindow = closeWindow;
                opened.DestroyId = destroyId;
                opened.DecryptTimeFrom = Lib.UnixTimeStampToDateTime(from);
                opened.DecryptTimeTo = Lib.UnixTimeStampToDateTime(to);
                opened.VerifySignatureMsg = verifySignatureMsg;
                if (ret != WellemexException.EXC_OK)
                    throw new WellemexException(ret);

                MimeMessage message;
                using (FileStream stream = File.OpenRead(file))
                    message = MimeMessage.Load(stream);
                Outlook.MailItem view = createView(message, folder);

                // Registered before it is shown: the new window's reply block looks it up.
                OpenedMailItems mails = OpenedMailItems.GetInstance();
                OpenedMailItem viewOpened = mails.GetOpenedMail(view);
                mails.AddDecryptedEntryID(viewOpened.GetID, opened.GetID);
                if (!string.IsNullOrEmpty(destroyId))
                    mails.AddDestroyableItem(viewOpened.GetID, destroyId);
                if (!string.IsNullOrEmpty(mail.ConversationIndex))
                    mails.AddConversationIndex(mail.ConversationIndex);
                viewOpened.CreateCopy(opened);
                viewOpened.NoReply = noReply;
                viewOpened.CheckSecuredOpened();

                view.Display();
                if (closeWindow > 0)
                    closeAfter(view, closeWindow);
            }
            finally
            {
                foreach (string tmp in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    myRenroLor.GetInstance().DeleteFileSafely(tmp);
                try { Directory.Delete(folder, true); } catch { }
            }
        }

        /// <summary>
        /// A new mail with the message's sender, recipients, subject, bodies and attachments; the
        /// attachments pass through the temp folder.
        /// </summary>
        private static Outlook.MailItem createView(MimeMessage message, string folder)
        {
            Outlook.MailItem view = (Outlook.MailItem)Globals.WellemexAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);
            view.PropertyAccessor.SetProperty(PR_MESSAGE_FLAGS, MSGFLAG_READ);
            MailboxAddress sender = message.From.Mailboxes.FirstOrDefault();
            if (sender != null)
            {
                view.PropertyAccessor.SetProperty(PR_SENDER_NAME, sender.Name ?? string.Empty);
                view.PropertyAccessor.SetProperty(PR_SENDER_EMAIL_ADDRESS, sender.Address);
            }
            foreach (MailboxAddress to in message.To.Mailboxes)
                view.Recipients.Add(to.Address).Type = (int)Outlook.OlMailRecipientType.olTo;
            foreach (MailboxAddress cc in message.Cc.Mailboxes)
                view.Recipients.Add(cc.Address).Type = (int)Outlook.OlMailRecipientType.olCC;
            view.Subject = message.Subject;
            view.Body = message.TextBody;
            if (!string.IsNullOrEmpty(message.HtmlBody))
                view.HTMLBody = message.HtmlBody;

            int n = 0;
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                // One folder each, so that two attachments of one name do not meet.
                string attFolder = Directory.CreateDirectory(Path.Combine(folder, (++n).ToString())).FullName;
                string attFile = Path.Combine(attFolder, Path.GetFileName(part.FileName ?? "attachment"));
                using (FileStream stream = File.Create(attFile))
                    part.Content.DecodeTo(stream);
                view.Attachments.Add(attFile);
            }
            return view;
        }

        /// <summary>
        /// The decrypted mail closes after its close-window seconds, counting down in FormCounter.
        /// </summary>
        private static void closeAfter(Outlook.MailItem view, int seconds)
        {
            FormCounter counter = new FormCounter();
            counter.SetText(seconds.ToString());
            counter.Show();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 1000 };
            timer.Tick += (sender, e) =>
            {
                if (--seconds > 0)
                {
                    counter.SetText(seconds.ToString());
                    return;
                }
                timer.Dispose();
                counter.Close();
                try
                {
                    ((Outlook._Inspector)view.GetInspector).Close(Outlook.OlInspectorClose.olDiscard);
                }
                catch (Exception ex)
                {
                    myRenroLor.GetInstance().LogWrite("MailConvert:closeAfter", ex);
                }
            };
            timer.Start();
        }
    }
}
