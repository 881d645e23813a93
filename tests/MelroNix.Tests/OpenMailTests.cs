using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeKit;
using MelroNix.Searching;
using RenroLor;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroNix.Tests
{
    /// <summary>Opening received encrypted mails, whose containers the engine stand-in's FileEncrypt
    /// made, and the jobs on their decrypted view.</summary>
    public class OpenMailTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with Outlook running, PIN 1234
        /// ready for any prompt and no recorded dialogs.
        /// </summary>
        public OpenMailTests()
        {
            Running.Ensure();
            Running.User.Pin = "1234";
            Running.User.Dialogs.Clear();
        }

        public void Dispose()
        {
            // Every test ends with no scripted answers, a fresh token with PIN 1234 and nobody
            // logged in.
            Running.User.Pin = null;
            Running.User.Yes = false;
            Running.User.Act = null;
            Running.Token("1234");
            Running.Run(() =>
            {
                // Windows are discarded one at a time until none is left, so the next test starts
                // with no inspector.
                while (Running.Outlook.ActiveInspector() != null)
                    Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard);
            });
        }

        /// <summary>Delivers into the Inbox a mail from bob whose container holds a mail with a text
        /// and an attachment, made with these settings (times in seconds from now, 0: none); without encrypt the
        /// "container" is the plain mail.</summary>
        static Outlook.MailItem Deliver(string attachment = "myWellemex.mtm", int from = 0, int to = 0, int count = 0,
            int close = 0, int noReply = 0, string destroy = "", bool encrypt = true)
        {
            var inner = new MimeMessage();
            inner.From.Add(new MailboxAddress("Bob", "bob@example.org"));
            inner.To.Add(new MailboxAddress("Alice", Running.Account));
            inner.Subject = "Secret plan";
            var body = new BodyBuilder { TextBody = "The decrypted text." };
            body.Attachments.Add("plan.txt", System.Text.Encoding.UTF8.GetBytes("the plan"));
            inner.Body = body.ToMessageBody();
            // A unique name keeps the containers of separate tests apart under Root.
            string file = Path.Combine(Running.Root, Guid.NewGuid().ToString("N"));
            inner.WriteTo(file);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Nonzero offsets become absolute Unix seconds and 0 stays 0 (no limit); from: 3600
            // sets a window that opens an hour from now.
            if (encrypt)
                Assert.Equal(0, myRenroLor.GetInstance().FileEncrypt(file, Running.Account, from == 0 ? 0 : (int)(now + from),
                    to == 0 ? 0 : (int)(now + to), count, close, noReply, destroy, "", "", 0, 0));

            var outer = new MimeMessage();
            outer.From.Add(new MailboxAddress("Bob", "bob@example.org"));
            outer.To.Add(new MailboxAddress("Alice", Running.Account));
            outer.Subject = "Secret";
            var outerBody = new BodyBuilder { TextBody = "Encrypted." };
            outerBody.Attachments.Add(attachment, File.ReadAllBytes(file));
            outer.Body = outerBody.ToMessageBody();
            // The mail's EntryID becomes "Inbox/" plus this name, so parallel deliveries never
            // clash.
            string name = Guid.NewGuid().ToString("N") + ".eml";
            outer.WriteTo(Path.Combine(Running.Root, "outlook", "Inbox", name));
            return Running.Run(() =>
            {
                Outlook.MailItem mail = Running.Mail("Inbox/" + name);
                // The add-in follows the mail from delivery on, before any entry point acts on it.
                OpenedMailItems.GetInstance().GetOpenedMail(mail);
                return mail;
            });
        }

        /// <summary>
        /// This is null when no inspector is open.
        /// </summary>
        static Outlook.MailItem View { get { return (Outlook.MailItem)Running.Outlook.ActiveInspector()?.CurrentItem; } }

        static bool InInbox(Outlook.MailItem mail)
        {
            // A deleted or moved mail no longer has an EntryID under "Inbox/".
            return mail.EntryID != null && mail.EntryID.StartsWith("Inbox/");
        }

        [Theory]
        [InlineData("open")]
        [InlineData("encrypt click")]
        [InlineData("encrypt click in its window")]
        [InlineData("container attachment")]
        [InlineData("search hit")]
        public void EachEntryPointShowsTheDecryptedMailAsANewReceivedMail(string entry)
        {
            Outlook.MailItem mail = Deliver();
            OpenedMailItem opened = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(mail));
            // This is used to check that neither the container nor the decrypted attachment is
            // left in the add-in's temp folder.
            Func<string[]> temp = () => Directory.GetFiles(Constants.GetTempFolder(), "*", SearchOption.AllDirectories);
            Running.Run(() =>
            {
                switch (entry)
                {
                    case "open":
                        mail.Display();
                        break;
                    case "encrypt click":
                        Running.Outlook.ActiveExplorer().ClearSelection();
                        Running.Outlook.ActiveExplorer().AddToSelection(mail);
                        Assert.True(Running.Host.Click("EncryptButton", Running.Explorer));
                        break;
                    case "encrypt click in its window":
                        // Shown before the add-in followed the mail, so still encrypted.
                        opened.unregisterMailEvents();
                        mail.Display();
                        opened.registerMailEvents();
                        Assert.True(Running.Host.Click("EncryptButton", Running.Inspector));
                        break;
                    case "container attachment":
                        // Open returns false because the add-in opens the container itself instead
                        // of Outlook.
                        Assert.False(mail.Attachments[1].Open());
                        break;
                    case "search hit":
                        SearchEngineApp.Instance.CallOnEmailSelected(new FoundItem { EmailEntryId = mail.EntryID, IsWellemexEmail = true });
                        break;
                }
            });

            Outlook.MailItem view = View;
            // The decrypted view is a separate item, not the original mail changed in place.
            Assert.NotSame(mail, view);
            Assert.True(view.Sent);
            Assert.Equal("bob@example.org", view.SenderEmailAddress);
            Assert.Equal(Running.Account, view.Recipients[1].Address);
            Assert.Equal("Secret plan", view.Subject);
            Assert.Equal("The decrypted text.", view.Body.Trim());
            Assert.Equal("plan.txt", view.Attachments[1].FileName);
            // A single inspector means the decrypted view replaced the original's window rather
            // than opening next to it.
            Assert.Equal(1, Running.Outlook.Inspectors.Count);
            Assert.False(opened.IsButtonEncryptPressed);
            Assert.True(opened.IsEncryptedThread());
            Assert.DoesNotContain(temp(), f => Path.GetFileName(f) == Constants.mailAttachmentName || Path.GetFileName(f) == "plan.txt");

            OpenedMailItem viewOpened = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(view));
            Assert.True(viewOpened.IsOpenedSecured);
            // The view's ID maps back to the original mail until the view is closed.
            Assert.Equal(mail.EntryID, OpenedMailItems.GetInstance().GetOrigEntryID(viewOpened.GetID));
            Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
            Assert.False(OpenedMailItems.GetInstance().IsDecryptedEntryID(viewOpened.GetID));
        }

        /// <summary>Outlook's order on opening: the new inspector, where the add-in attaches to a mail it
        /// did not follow yet, then the mail's Open.</summary>
        [Fact]
        public void AMailOpenedInTheHostWithoutFollowingItFirstShowsDecrypted()
        {
            string id = Deliver().EntryID;
            // This runs in a separate process with its own temp folder, on the mailbox that
            // Deliver wrote into.
            string output = Running.HostProcess(Path.Combine(Running.Root, "outlook"), Path.Combine(Running.Root, "open-tmp"),
                "--pin", "1234", "select", id, "open", id, "show");
            Assert.Contains("body: The decrypted text.", output);
        }

        [Fact]
        public void DestroyDestroysTheMailAtTheEngineAndDeletesIt()
        {
            // A random ID makes the log line below belong to this test alone.
            string id = Guid.NewGuid().ToString("N");
            Outlook.MailItem mail = Deliver(destroy: id);
            Running.Run(() => mail.Display());
            Assert.Equal(true, Running.Run(() => Running.Host.Get("DestroyButton", Running.Inspector, "getVisible", null)));
            // This answers yes to the confirmation before destroying.
            Running.User.Yes = true;
            Assert.True(Running.Run(() => Running.Host.Click("DestroyButton", Running.Inspector)));
            Assert.Contains("DestroyEmail " + id + " bob@example.org", Running.Log());
            Assert.False(InInbox(mail));
            Assert.Null(Running.Outlook.ActiveInspector());
        }

        [Fact]
        public void DeletingTheDecryptedMailDeletesTheOriginal()
        {
            Outlook.MailItem mail = Deliver();
            Running.Run(() => mail.Display());
            Running.Run(() => View.Delete());
            Assert.False(InInbox(mail));
            Assert.Null(Running.Outlook.ActiveInspector());
        }

        [Fact]
        public void NoReplyMailCannotBeAnsweredAndHidesTheRespondGroup()
        {
            Outlook.MailItem mail = Deliver(noReply: 1);
            Running.Run(() => mail.Display());
            Assert.Equal(false, Running.Run(() => Running.Host.Get("GroupRespond", Running.Inspector, "getVisible", null)));
            Assert.Null(Running.Run(() => View.Reply()));
            Assert.Contains("MessageBoxForm: Wellemex | $cannot_answer_encrypted_email", Running.User.Dialogs);
        }

        /// <summary>The stand-in's FileDecrypt gives no signature message; the button shows the
        /// original mail's message once the engine has given one, and none once the original is
        /// no longer followed (as after its window closed).</summary>
        [Fact]
        public void SignatureButtonShowsTheOriginalsSignatureMessage()
        {
            Outlook.MailItem mail = Deliver();
            // VerifySignatureMsg is set on the original's entry, not on the view's.
            OpenedMailItem opened = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(mail));
            Running.Run(() => mail.Display());
            Assert.Equal(false, Running.Run(() => Running.Host.Get("SignButton", Running.Inspector, "getVisible", null)));
            opened.VerifySignatureMsg = "OK Bob";
            Assert.Equal(true, Running.Run(() => Running.Host.Get("SignButton", Running.Inspector, "getVisible", null)));
            Assert.Equal("Digitally signed", Running.Run(() => Running.Host.Get("SignButton", Running.Inspector, "getLabel", null)));
            // RemoveOpenedMail is repeated until it returns false, so no entry for the mail
            // remains.
            Running.Run(() => { while (OpenedMailItems.GetInstance().RemoveOpenedMail(mail)) { } });
            Assert.Equal(false, Running.Run(() => Running.Host.Get("SignButton", Running.Inspector, "getVisible", null)));
        }

        [Fact]
        public void DecryptedMailClosesAfterItsCloseWindowSeconds()
        {
            // The window closes after 2 s, within the 5 s that Until waits.
            Outlook.MailItem mail = Deliver(close: 2);
            Running.Run(() => mail.Display());
            Assert.NotNull(View);
            // The countdown form is open while the window waits to close.
            Assert.True(Running.Run(() => Application.OpenForms.OfType<FormCounter>().Any()));
            Assert.True(Running.Until(() => Running.Outlook.ActiveInspector() == null));
            Assert.False(Running.Run(() => Application.OpenForms.OfType<FormCounter>().Any()));
        }

        [Fact]
        public void PackedFileAttachmentGoesToTheClientProgram()
        {
            Outlook.MailItem mail = Deliver(attachment: "report.mtk");
            Assert.False(Running.Run(() => mail.Attachments[1].Open()));
            // The attachment is written to the add-in's temp folder under its own name and passed
            // to the client with --decrypt.
            Assert.Contains("RunWellemexClient \"" + Path.Combine(Constants.GetTempFolder(), "report.mtk") + "\" --decrypt", Running.Log());
            Assert.Null(Running.Outlook.ActiveInspector());
        }

        [Theory]
        [InlineData("no token", "err_no_token", false)]
        [InlineData("before the window", "err_decrypt_time", true)]
        [InlineData("after the window", "err_decrypt_time", false)]
        [InlineData("count spent", "err_decrypt_count", true)]
        [InlineData("not a container", "err_decrypt_21", false)]
        [InlineData("PIN prompt cancelled", null, false)]
        [InlineData("PIN window closed", "err_decrypt_21 (#3)", false)]
        public void FailureIsToldAndDeletesTheMailWhereTheCodeSays(string failure, string message, bool deleted)
        {
            // An hour-long window that opens in an hour or ended an hour ago; count: 1 allows only
            // one opening.
            Outlook.MailItem mail = failure == "before the window" ? Deliver(from: 3600, to: 7200)
                : failure == "after the window" ? Deliver(from: -7200, to: -3600)
                : failure == "count spent" ? Deliver(count: 1)
                : Deliver(encrypt: failure != "not a container");
            if (failure == "count spent")
            {
                // This spends the single allowed opening, so the next one fails.
                Running.Run(() => mail.Display());
                Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
            }
            if (failure == "no token")
                Running.NoToken();
            if (failure.StartsWith("PIN"))
            {
                // The fresh token has nobody logged in, so opening asks for the PIN.
                Running.Token("1234");
                Running.User.Act = form =>
                {
                    // Returning false leaves other forms to the default handling; true marks the
                    // PIN form as dealt with.
                    if (!(form is LanraDor.FormEnterPin))
                        return false;
                    if (failure == "PIN window closed") form.Close();
                    else ((Button)form.Controls.Find("butBack", true)[0]).PerformClick();
                    return true;
                };
            }
            // Dialogs from the setup openings are dropped, so only the failure's own dialogs are
            // compared.
            Running.User.Dialogs.Clear();

            Running.Run(() => mail.Display());
            Assert.Null(Running.Outlook.ActiveInspector());
            // Only message boxes count; a cancelled PIN prompt shows none.
            Assert.Equal(message == null ? new string[0] : new[] { "MessageBoxForm: Wellemex | " + message }, Running.User.Dialogs.Where(d => d.StartsWith("MessageBoxForm")));
            Assert.Equal(!deleted, InInbox(mail));
        }
    }
}
