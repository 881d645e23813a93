namespace MelroNix
{
    using System;
    using System.IO;
    using MimeKit;
    using RenroLor;
    using MelroNix.Gui;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Outlook's ItemSend for a mail whose Encrypt button is pressed: the mail is written as MIME
    /// into the temp folder, encrypted there for its recipients with its own settings, and sent
    /// with that container as its only content. Any other mail is sent as it is.
    /// </summary>
    internal static class MailSend
    {
        /// <summary>
        /// Setting Cancel to true stops Outlook's send. Each refusal below sets it and returns.
        /// </summary>
        internal static void Application_ItemSend(object Item, ref bool Cancel)
        {
            Outlook.MailItem mail = Item as Outlook.MailItem;
            if (mail == null)
                return;
            OpenedMailItem opened = OpenedMailItems.GetInstance().GetOpenedMail(mail);
            // A mail not tracked by the add-in, without Encrypt pressed, or without a licence goes
            // out unchanged.
            if (opened == null || !opened.IsButtonEncryptPressed || !Globals.WellemexAddIn.isLicense)
                return;

            if (!Shared.CheckDecryptingBeforeSent(mail))
            {
                Cancel = true;
                return;
            }
            if (!myRenroLor.GetInstance().TokenConnected())
            {
                Cancel = true;
                LibGui.ShowInfoNoWnd(Langs.GetQtText("err_no_token"));
                return;
            }
            // All recipients as one comma-separated string. The same string goes to the
            // certificate check and to FileEncrypt.
            string recipients = Shared.GetSMTPAddressForRecipientsStr(mail, -1, ",");
            // A result of 0 or below stops the send before anything is written.
            if (myRenroLor.GetInstance().__HasCert(recipients, false) <= 0)
            {
                Cancel = true;
                LibGui.ShowErrorNoWnd(Langs.GetQtText("err_encrypt"), Langs.GetQtText("error"));
                return;
            }

            string folder = Constants.GetTempFolder(Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, Constants.mailAttachmentName);
            try
            {
                // The folder is created inside the try, so the finally deletes it even when
                // writing fails.
                Directory.CreateDirectory(folder);
                // The MIME file is encrypted under the same path, and that file is what gets
                // attached.
                ToMime(mail, folder).WriteTo(file);

                // Settings that are switched off go to the engine as 0 or empty.
                int ret = myRenroLor.GetInstance().FileEncrypt(file, recipients,
                    opened.DecryptTimeUse ? (int)Lib.DateTimeToUnixTimestamp(opened.DecryptTimeFrom) : 0,
                    opened.DecryptTimeUse ? (int)Lib.DateTimeToUnixTimestamp(opened.DecryptTimeTo) : 0,
                    opened.DecryptCountUse ? opened.DecryptCount : 0,
                    opened.CloseWindowUse ? opened.CloseWindow : 0,
                    opened.NoReply ? 1 : 0,
                    opened.Destroyable ? Guid.NewGuid().ToString("N") : "",
                    opened.DeniableMsgUse ? opened.DeniableMsg : "",
                    opened.DeniableMsgUse ? opened.DeniableMsgAtt : "",
                    opened.SecurityProfile,
                    opened.DecryptCountForMe ? 1 : 0);
                if (ret != WellemexException.EXC_OK)
                    throw new WellemexException(ret);

                // Remove(1) is called repeatedly because the collection is 1-based and shifts down
                // after each removal.
                while (mail.Attachments.Count > 0)
                    mail.Attachments.Remove(1);
                // Both bodies are cleared, so only the container carries the content.
                mail.HTMLBody = string.Empty;
                mail.Body = string.Empty;
                mail.Attachments.Add(file);
                Shared.UnsetEncryptButton(mail);

                // Mail_Write lets the add-in's own save through.
                Globals.WellemexAddIn.isSendingNow = true;
                // isSendingNow is on only around this Save; the finally clears it on success or
                // error.
                mail.Save();
                opened.IsEncryptedSent = true;
            }
            catch (Exception ex)
            {
                // Any failure after the checks cancels the send, so a mail that could not be
                // encrypted is not sent.
                Cancel = true;
                myRenroLor.GetInstance().LogWrite("Application_ItemSend#77", ex);
                LibGui.ShowErrorNoWnd(Langs.GetQtText("err_encrypt"), Langs.GetQtText("error"));
            }
            finally
            {
                Globals.WellemexAddIn.isSendingNow = false;
                // Delete errors are ignored, so a failed cleanup does not change the send's
                // outcome.
                try { Directory.Delete(folder, true); } catch { }
            }
        }

        /// <summary>
        /// The mail as a MIME message: sender, recipients by type, subject, both bodies and the
        /// attachments, which pass through the temp folder.
        /// </summary>
        private static MimeMessage ToMime(Outlook.MailItem mail, string folder)
        {
            MimeMessage msg = new MimeMessage();
            // Display names are left empty; only SMTP addresses go into the message.
            msg.From.Add(new MailboxAddress("", SharedGlobals.GetNewMailItemSender(mail)));
            foreach (string address in Shared.GetSMTPAddressForRecipients(mail, (int)Outlook.OlMailRecipientType.olTo))
                msg.To.Add(new MailboxAddress("", address));
            foreach (string address in Shared.GetSMTPAddressForRecipients(mail, (int)Outlook.OlMailRecipientType.olCC))
                msg.Cc.Add(new MailboxAddress("", address));
            foreach (string address in Shared.GetSMTPAddressForRecipients(mail, (int)Outlook.OlMailRecipientType.olBCC))
                msg.Bcc.Add(new MailboxAddress("", address));
            // A null subject becomes empty.
            msg.Subject = mail.Subject ?? string.Empty;
            // The date is the time of encryption, not the mail's creation time.
            msg.Date = DateTimeOffset.Now;

            // An empty HTMLBody gives null, so the message then has only the text part.
            BodyBuilder body = new BodyBuilder { TextBody = mail.Body, HtmlBody = string.IsNullOrEmpty(mail.HTMLBody) ? null : mail.HTMLBody };
            // One file is reused for every attachment. Each one is saved over the previous one and
            // read into memory before the next.
            string attFile = Path.Combine(folder, "attachment");
            for (int i = 1; i <= mail.Attachments.Count; i++)
            {
                mail.Attachments[i].SaveAsFile(attFile);
                body.Attachments.Add(mail.Attachments[i].FileName, File.ReadAllBytes(attFile));
            }
            msg.Body = body.ToMessageBody();
            return msg;
        }
    }
}
