using System;
using System.IO;
using System.Linq;
using MimeKit;
using RenroLor;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroNix.Tests
{
    /// <summary>Sending a composed mail, behind the licence gate: the engine refuses the licence,
    /// so these tests set the add-in's licence flag themselves.</summary>
    public class SendMailTests : IDisposable
    {
        public SendMailTests()
        {
            Running.Ensure();
            // The flag is reset in Dispose, so other test classes still see the licence refused.
            // Dialogs are cleared so each test sees only its own.
            Globals.WellemexAddIn.isLicense = true;
            Running.User.Dialogs.Clear();
        }

        public void Dispose()
        {
            Globals.WellemexAddIn.isLicense = false;
            // The token is put back because the third test removes it.
            Running.Token("1234");
        }

        /// <summary>A new mail with a text and an attachment; Encrypt clicked when encrypt.</summary>
        static OpenedMailItem Compose(string subject, bool encrypt, params string[] to)
        {
            // Every Compose overwrites the same plan.txt.
            string file = Path.Combine(Running.Root, "plan.txt");
            File.WriteAllText(file, "the plan");
            Outlook.MailItem mail = Running.Run(() => Running.Compose(to[0]));
            OpenedMailItem opened = Running.Run(() =>
            {
                foreach (string address in to.Skip(1))
                    mail.Recipients.Add(address);
                mail.Subject = subject;
                mail.Body = "Meet at noon.";
                mail.Attachments.Add(file);
                return OpenedMailItems.GetInstance().GetOpenedMail(mail);
            });
            // Encrypt is clicked only after the mail's status and sender certificate are known.
            Assert.True(Running.Until(() => opened.IsStatusChecked && opened.HasSenderCert));
            if (encrypt)
                Assert.True(Running.Run(() => Running.Host.Click("EncryptButton", mail.GetInspector)));
            Assert.Equal(encrypt, opened.IsButtonEncryptPressed);
            return opened;
        }

        static MimeMessage SentMime(Outlook.MailItem mail)
        {
            Assert.True(mail.Sent);
            var folder = (Outlook.MAPIFolder)mail.Parent;
            Assert.Equal("Sent Items", folder.Name);
            // In this Outlook, a sent mail's EntryID is a file name under the store's FilePath.
            return MimeMessage.Load(Path.Combine(Running.Outlook.Session.Stores[1].FilePath, mail.EntryID));
        }

        [Fact]
        public void EncryptedMailIsSentAsAContainerOfItsMimeWithItsSettings()
        {
            OpenedMailItem opened = Compose("Encrypted", true, "bob@example.org");
            // The window opens an hour ago and ends two days ahead, so the decrypted view below
            // opens now.
            DateTime from = DateTime.Now.AddHours(-1), to = DateTime.Now.AddDays(2);
            opened.DecryptTimeUse = true;
            opened.DecryptTimeFrom = from;
            opened.DecryptTimeTo = to;
            opened.NoReply = true;
            opened.CloseWindowUse = true;
            opened.CloseWindow = 2;
            opened.Destroyable = true;
            Running.Run(() => opened.Mail.Send());

            MimeMessage sent = SentMime(opened.Mail);
            Assert.True(opened.IsEncryptedSent);
            Assert.False(Globals.WellemexAddIn.isSendingNow);
            MimePart container = sent.Attachments.OfType<MimePart>().Single();
            Assert.Equal(Constants.mailAttachmentName, container.FileName);
            // TextBody is null when the mail has no text part.
            Assert.DoesNotContain("Meet at noon.", sent.TextBody ?? "");

            string file = Path.Combine(Running.Root, "sent.mtm");
            using (var stream = File.Create(file))
                container.Content.DecodeTo(stream);
            // The token login comes before FileDecrypt.
            myRenroLor.GetInstance().TokenLogin("1234");
            Assert.Equal(0, myRenroLor.GetInstance().FileDecrypt(file, out bool noReply, out int closeWindow,
                out string destroyId, out int decryptFrom, out int decryptTo, out string signature, false));
            Assert.True(noReply);
            Assert.Equal(2, closeWindow);
            Assert.NotEmpty(destroyId);
            Assert.Equal((int)Lib.DateTimeToUnixTimestamp(from), decryptFrom);
            Assert.Equal((int)Lib.DateTimeToUnixTimestamp(to), decryptTo);

            MimeMessage original = MimeMessage.Load(file);
            Assert.Equal("Encrypted", original.Subject);
            Assert.Equal(Running.Account, original.From.Mailboxes.Single().Address);
            Assert.Equal("bob@example.org", original.To.Mailboxes.Single().Address);
            Assert.Equal("Meet at noon.", original.TextBody.Trim());
            MimePart attachment = original.Attachments.OfType<MimePart>().Single();
            Assert.Equal("plan.txt", attachment.FileName);
            var content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            Assert.Equal("the plan", System.Text.Encoding.UTF8.GetString(content.ToArray()));

            // The sent mail opens through [open mail] as its decrypted view, which closes after 2 s.
            Running.User.Pin = "1234";
            // The PIN is set only for Display and cleared in finally, so later tests get no PIN.
            try
            {
                Running.Run(() => opened.Mail.Display());
            }
            finally
            {
                Running.User.Pin = null;
            }
            Assert.Equal("Meet at noon.", Running.Run(() => ((Outlook.MailItem)Running.Outlook.ActiveInspector().CurrentItem).Body.Trim()));
            Assert.True(Running.Until(() => Running.Outlook.ActiveInspector() == null));
        }

        [Fact]
        public void MailWithoutEncryptIsSentAsItIs()
        {
            OpenedMailItem opened = Compose("Plain", false, "bob@example.org");
            Running.Run(() => opened.Mail.Send());
            MimeMessage sent = SentMime(opened.Mail);
            Assert.Equal("Meet at noon.", sent.TextBody.Trim());
            Assert.Equal("plan.txt", sent.Attachments.OfType<MimePart>().Single().FileName);
        }

        [Fact]
        public void SendIsCancelledWithoutTokenForARecipientWithoutCertificateAndForEncryptedContent()
        {
            OpenedMailItem noToken = Compose("No token", true, "bob@example.org");
            Running.NoToken();
            Running.Run(() => noToken.Mail.Send());
            // The token is put back straight after the send, so the next Compose finds it.
            Running.Token("1234");
            Assert.False(noToken.Mail.Sent);
            Assert.Contains("MessageBoxForm: Wellemex | err_no_token", Running.User.Dialogs);

            // Sending is expected to stop at carol, who has no certificate.
            OpenedMailItem noCert = Compose("No certificate", true, "bob@example.org", "carol@example.org");
            Running.Run(() => noCert.Mail.Send());
            Assert.False(noCert.Mail.Sent);
            Assert.Contains(Running.User.Dialogs, d => d.Contains("err_encrypt"));

            // Content that is already encrypted goes only when the user says yes (the user says no).
            OpenedMailItem forwarded = Compose("Forwarded", true, "bob@example.org");
            // This text marks the content as already encrypted, and the scripted user answers no.
            Running.Run(() => forwarded.Mail.Body = "The sender of this e-mail encrypted its content with Talkey application.");
            Running.Run(() => forwarded.Mail.Send());
            Assert.False(forwarded.Mail.Sent);
            Assert.Contains(Running.User.Dialogs, d => d.StartsWith("FormQuestionBox"));
            Assert.False(noToken.IsEncryptedSent || noCert.IsEncryptedSent || forwarded.IsEncryptedSent);
            Running.Run(() =>
            {
                while (Running.Outlook.ActiveInspector() != null)
                    Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard);
            });
        }
    }
}
