using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using RenroLor;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroNix.Tests
{
    /// <summary>The host's whole run, as its own process: start, ribbon, shutdown.</summary>
    public class HostRunTests
    {
        public HostRunTests() { Running.Ensure(); }

        [Fact]
        public void StartGivesEachWindowItsRibbonAndTheButtonsTheirState()
        {
            // The host runs as a separate process with its own mailbox and temp folder, so its
            // start and shutdown leave no state in the shared Outlook of the other tests.
            string output = Running.HostProcess(Running.Mailbox("run1"), Path.Combine(Running.Root, "tmp1"),
                "ribbon", "select", "Inbox/secured.eml", "state", "EncryptButton", "explorer", "state", "AboutButton", "explorer");
            Assert.Contains("Microsoft.Outlook.Explorer:\n<customUI", output);
            Assert.Contains("<toggleButton id=\"EncryptButton\"", output);
            Assert.Contains("<group idMso=\"GroupRespond\" getVisible=\"GroupRespond_visible\" />", output);
            Assert.Contains("<button id=\"SettingButton\"", output);
            // secured.eml is selected, so the toggle's label key is the locked one.
            Assert.Contains("EncryptButton: label=\"email_is_locked\" enabled=True pressed=False visible=True", output);
            // AboutButton is no toggle, so it reports no pressed state ("-").
            Assert.Contains("AboutButton: label=\"Wellemex\" enabled=True pressed=- visible=True", output);
        }

        [Fact]
        public void StartRemovesEmptyDraftsAndShutdownEmptiesTheTempFolder()
        {
            string mailbox = Running.Mailbox("run2"), temp = Path.Combine(Running.Root, "tmp2");
            string old = Path.Combine(temp, "myWellemex", "old", "mail.mtm");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "x");
            Running.HostProcess(mailbox, temp);
            Assert.False(File.Exists(Path.Combine(mailbox, "Drafts", "empty.eml")));
            // Only the empty draft goes; a draft with content stays.
            Assert.True(File.Exists(Path.Combine(mailbox, "Drafts", "draft.eml")));
            Assert.False(Directory.Exists(Path.GetDirectoryName(old)));
            // Shutdown removes what is inside myWellemex but keeps the folder itself.
            Assert.True(Directory.Exists(Path.Combine(temp, "myWellemex")));
        }
    }

    /// <summary>The ribbon's jobs, in the one Outlook of these tests.</summary>
    public class RibbonTests
    {
        public RibbonTests() { Running.Ensure(); }

        static object Get(string control, object window, string callback)
        {
            return Running.Run(() => Running.Host.Get(control, window, callback, null));
        }

        [Fact]
        public void EncryptButtonShowsWhetherTheSelectedMailIsLocked()
        {
            // The selection is cleared first, so only this mail is selected.
            Running.Run(() => { Running.Outlook.ActiveExplorer().ClearSelection(); Running.Outlook.ActiveExplorer().AddToSelection(Running.Mail("Inbox/secured.eml")); });
            Assert.Equal("email_is_locked", Get("EncryptButton", Running.Explorer, "getLabel"));
            Running.Run(() => { Running.Outlook.ActiveExplorer().ClearSelection(); Running.Outlook.ActiveExplorer().AddToSelection(Running.Mail("Inbox/plain.eml")); });
            Assert.Equal("email_is_not_locked", Get("EncryptButton", Running.Explorer, "getLabel"));
            Assert.Equal(true, Get("EncryptButton", Running.Explorer, "getEnabled"));
        }

        [Fact]
        public void ComposeEncryptIsRefusedByTheLicence()
        {
            Running.Run(() => Running.Compose("bob@example.org"));
            Assert.Equal("license_not_valid", Get("EncryptButton", Running.Inspector, "getLabel"));
            Assert.Equal(false, Get("EncryptButton", Running.Inspector, "getEnabled"));
            // A refused click returns false and leaves the toggle unpressed.
            Assert.False(Running.Run(() => Running.Host.Click("EncryptButton", Running.Inspector)));
            Assert.Equal(false, Get("EncryptButton", Running.Inspector, "getPressed"));
            Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
        }

        [Fact]
        public void ComposeWithoutTokenAsksForTheKey()
        {
            Running.Run(() => Running.Compose("bob@example.org"));
            // The token is pulled after the window opens. The finally block plugs it back and
            // closes the window, so later tests in the same Outlook find the token.
            Running.NoToken();
            try
            {
                Assert.Equal("insert_key", Get("EncryptButton", Running.Inspector, "getLabel"));
                Assert.Equal(false, Get("EncryptButton", Running.Inspector, "getEnabled"));
            }
            finally
            {
                Running.Token("1234");
                Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
            }
        }

        [Fact]
        public void CertificatesOfSenderAndRecipientsAreLookedUp()
        {
            OpenedMailItem withCert = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(Running.Compose("bob@example.org")));
            OpenedMailItem without = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(Running.Compose("carol@example.org")));
            // The look-up is asynchronous, so the test polls until both windows are checked.
            Assert.True(Running.Until(() => withCert.IsStatusChecked && without.IsStatusChecked));
            Assert.True(withCert.HasSenderCert && withCert.HasCert);
            // Both windows have the same sender, who has a certificate. Only bob's recipient side
            // does.
            Assert.True(without.HasSenderCert);
            Assert.False(without.HasCert);
            Assert.True(without.HasNoCert);
            // Both compose windows opened above are closed.
            Running.Run(() => { Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard); Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard); });
        }

        [Fact]
        public void HelpdeskHandsTheHelpPageToTheShellWhichMonoLacks()
        {
            // The click's exception comes wrapped. Its innermost one is compared with what
            // Process.Start throws for a web address here.
            Exception e = Assert.ThrowsAny<Exception>(() => Running.Run(() => Running.Host.Click("HelpdeskButton", Running.Explorer)));
            while (e.InnerException != null) e = e.InnerException;
            var shell = Assert.Throws<Win32Exception>(() => System.Diagnostics.Process.Start("http://help.vendor.example"));
            Assert.Equal(shell.Message, Assert.IsType<Win32Exception>(e).Message);
            // The stack trace shows the shell call came from LibGui.OpenWebPage.
            Assert.Contains("LibGui.OpenWebPage", e.StackTrace);
        }

        [Fact]
        public void AboutStartsTheClientProgram()
        {
            Assert.True(Running.Run(() => Running.Host.Click("AboutButton", Running.Explorer)));
            Assert.Contains("RunWellemexClient", Running.Log());
        }

        /// <summary>The user's hand on Ctrl+Shift: Xvfb has no keyboard, so the keys are marked held
        /// in Mono's X11 keyboard state, which Control.ModifierKeys reads.</summary>
        static void HoldCtrlShift(bool held)
        {
            // Reflection reaches non-public members of Mono's Windows Forms. It runs through
            // Running.Run, on the same thread as the form code.
            var asm = typeof(Form).Assembly;
            var any = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
            object driver = asm.GetType("System.Windows.Forms.XplatUI").GetField("driver", any).GetValue(null);
            object keyboard = asm.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", any).GetValue(driver);
            byte[] keys = (byte[])keyboard.GetType().GetField("key_state_table", any).GetValue(keyboard);
            // The high bit, 0x80, marks a key as held; 0 releases it.
            keys[(int)Keys.ShiftKey] = keys[(int)Keys.ControlKey] = (byte)(held ? 0x80 : 0);
        }

        [Fact]
        public void AboutWithCtrlShiftShowsTheDiagnosticWindow()
        {
            Running.Run(() => Running.Mail("Inbox/plain.eml").Display());
            Running.User.Dialogs.Clear();
            // Client starts are counted first, to show that Ctrl+Shift opens the diagnostic window
            // instead of starting another client.
            int clients = Running.Log().Split('\n').Count(line => line.Contains("RunWellemexClient"));
            Running.Run(() => HoldCtrlShift(true));
            try
            {
                Assert.True(Running.Run(() => Running.Host.Click("AboutButton", Running.Inspector)));
            }
            finally
            {
                // The keys are released even on failure, or every later click would see Ctrl+Shift
                // held.
                Running.Run(() => HoldCtrlShift(false));
                Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
            }
            // Single requires exactly one dialog: the diagnostic one.
            Assert.StartsWith("Diagnostic:", Running.User.Dialogs.Single());
            Assert.Equal(clients, Running.Log().Split('\n').Count(line => line.Contains("RunWellemexClient")));
        }

        [Fact]
        public void InviteAndSearchAreShownButRefusedByTheLicence()
        {
            Assert.Equal(true, Get("InviteButton", Running.Explorer, "getVisible"));
            Assert.Equal(false, Get("InviteButton", Running.Explorer, "getEnabled"));
            Assert.Equal(false, Get("SearchButton", Running.Explorer, "getEnabled"));
            Assert.False(Running.Run(() => Running.Host.Click("InviteButton", Running.Explorer)));
            // A refused click must not start the invite program.
            Assert.DoesNotContain("RunWellemexInvite", Running.Log());
        }

        [Fact]
        public void SettingsAreRefusedByTheLicenceAndTheFormOffersNoOption()
        {
            OpenedMailItem opened = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(Running.Compose("bob@example.org")));
            Assert.Equal(false, Get("SettingButton", Running.Inspector, "getEnabled"));
            Running.User.Dialogs.Clear();
            // Calling the action directly, past the disabled button, still gets the no-permission
            // message.
            Running.Run(() => RibbonStatus.Make_SettingButton_OnAction(opened));
            Assert.Contains("MessageBoxForm: Wellemex | No permission for this function!", Running.User.Dialogs);

            bool[] enabled = null;
            Running.User.Act = form =>
            {
                // The six option checkboxes are read as the form shows them, before OK is pressed.
                enabled = new[] { "chbDecryptTime", "chbDecryptCount", "chbCloseWindow", "chbNoReply", "chbDestroyableMail", "chbDeniableMail" }
                    .Select(name => form.Controls.Find(name, true)[0].Enabled).ToArray();
                ((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
                return true;
            };
            try
            {
                Running.Run(() => new SettingForm(opened).ShowDialog());
            }
            finally
            {
                Running.User.Act = null;
            }
            // new bool[6] is six falses: no option can be turned on.
            Assert.Equal(new bool[6], enabled);
            // Pressing OK leaves every option off.
            Assert.False(opened.NoReply || opened.DecryptCountUse || opened.DecryptTimeUse);
            Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
        }
    }

    /// <summary>What the add-in does with the mails and windows of Outlook, and the token.</summary>
    public class TrackingTests
    {
        public TrackingTests() { Running.Ensure(); }

        /// <summary>Opens Inbox/decrypted.eml as the decrypted view of Inbox/secured.eml.</summary>
        static OpenedMailItem OpenDecrypted()
        {
            return Running.Run(() =>
            {
                Outlook.MailItem mail = Running.Mail("Inbox/decrypted.eml");
                // Inbox/secured.eml is recorded as the mail this one is decrypted from, then the
                // view is opened.
                OpenedMailItems.GetInstance().AddDecryptedEntryID(mail.EntryID, "Inbox/secured.eml");
                mail.Display();
                OpenedMailItem opened = OpenedMailItems.GetInstance().GetOpenedMail(mail);
                opened.CheckSecuredOpened();
                return opened;
            });
        }

        [Fact]
        public void ReplyToADecryptedMailIsCancelled()
        {
            OpenDecrypted();
            Running.User.Dialogs.Clear();
            // Reply returns null when the add-in cancels it.
            Assert.Null(Running.Run(() => ((Outlook.MailItem)Running.Outlook.ActiveInspector().CurrentItem).Reply()));
            Assert.Contains("MessageBoxForm: Wellemex | $cannot_answer_encrypted_email", Running.User.Dialogs);
            Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
        }

        [Fact]
        public void NoReplyMailHidesTheRespondGroup()
        {
            OpenedMailItem opened = OpenDecrypted();
            Assert.Equal(true, Running.Run(() => Running.Host.Get("GroupRespond", Running.Inspector, "getVisible", null)));
            // NoReply is set directly. The finally block clears it and closes the window for the
            // tests that share this Outlook.
            opened.NoReply = true;
            try
            {
                Assert.Equal(false, Running.Run(() => Running.Host.Get("GroupRespond", Running.Inspector, "getVisible", null)));
            }
            finally
            {
                opened.NoReply = false;
                Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
            }
        }

        [Fact]
        public void ClosingTheDecryptedViewForgetsIt()
        {
            OpenedMailItem opened = OpenDecrypted();
            Assert.True(OpenedMailItems.GetInstance().IsDecryptedEntryID(opened.GetID));
            Running.Run(() => Running.Outlook.ActiveInspector().Close(Outlook.OlInspectorClose.olDiscard));
            // Closing the window removes its entry from the decrypted set.
            Assert.False(OpenedMailItems.GetInstance().IsDecryptedEntryID(opened.GetID));
        }

        /// <summary>A compose window with Encrypt pressed (which only a valid licence does: the test
        /// sets the button's state, not the licence).</summary>
        [Fact]
        public void DraftIsNotSavedWhileEncryptIsPressed()
        {
            Outlook.MailItem mail = Running.Run(() => Running.Compose("bob@example.org"));
            OpenedMailItem opened = Running.Run(() => OpenedMailItems.GetInstance().GetOpenedMail(mail));
            opened.IsButtonEncryptPressed = true;
            Running.User.Dialogs.Clear();
            Running.Run(() => mail.AutoSave());
            Running.Run(() => mail.Save());
            // Neither AutoSave nor Save stores the draft while Encrypt is pressed.
            Assert.False(mail.Saved);
            Assert.Contains("MessageBoxForm: Wellemex | cannot_be_saved_to_drafts", Running.User.Dialogs);
            opened.IsButtonEncryptPressed = false;
            Running.Run(() => mail.AutoSave());
            // With Encrypt released, AutoSave saves. The mail is then deleted, so it does not
            // remain in the shared mailbox.
            Assert.True(mail.Saved);
            Running.Run(() => mail.Delete());
        }

        [Fact]
        public void SelectingOrOpeningAMailIsReported()
        {
            Outlook.MailItem reported = null;
            int reports = 0;
            EventHandler seen = (sender, e) => { reported = sender as Outlook.MailItem; reports++; };
            OutlookManager.GetInstance.OnMailSelected += seen;
            try
            {
                Running.Run(() => { Running.Outlook.ActiveExplorer().ClearSelection(); Running.Outlook.ActiveExplorer().AddToSelection(Running.Mail("Inbox/plain.eml")); });
                // In this mailbox a mail's EntryID is its path.
                Assert.Equal("Inbox/plain.eml", reported.EntryID);
                int selected = reports;
                Running.Run(() => reported.Display());
                // Opening the mail reports it again, on top of the selection.
                Assert.True(reports > selected);
                Running.Run(() => reported.GetInspector.Close(Outlook.OlInspectorClose.olDiscard));
            }
            finally
            {
                // OutlookManager is shared by all tests, so the handler is removed even on
                // failure.
                OutlookManager.GetInstance.OnMailSelected -= seen;
            }
        }

        [Fact]
        public void PullingAndPluggingTheTokenIsNoticed()
        {
            int changes = 0;
            PropertyChangedEventHandler seen = (sender, e) => changes++;
            WellemexAddIn.OnTokenPropertyChanged += seen;
            try
            {
                // The token is polled every second: after that the add-in knows it is connected.
                System.Threading.Thread.Sleep(1500);
                int before = changes;
                Running.NoToken();
                // Each pull or plug raises exactly one change: +1 for the pull, +2 after the plug.
                Assert.True(Running.Until(() => changes == before + 1));
                Running.Token("1234");
                Assert.True(Running.Until(() => changes == before + 2));
            }
            finally
            {
                WellemexAddIn.OnTokenPropertyChanged -= seen;
                // The token is restored even on failure, for the tests after this one.
                Running.Token("1234");
            }
        }

        /// <summary>An error and an information shown from a task, through a task caller made on
        /// Outlook's thread, are shown on that thread.</summary>
        [Fact]
        public void AMessageFromATaskIsShownOnOutlooksThread()
        {
            var onOutlooksThread = new System.Collections.Generic.List<bool>();
            Running.User.Act = form =>
            {
                // Each dialog records whether it runs on its form's thread. The final check
                // expects both to be true.
                onOutlooksThread.Add(!form.InvokeRequired);
                if (!form.InvokeRequired) return false;
                // Off the form's thread the dialog is closed through BeginInvoke, on its own
                // thread.
                form.BeginInvoke(new Action(form.Close));
                return true;
            };
            try
            {
                TaskCaller tcaller = Running.Run(() => new TaskCaller());
                // The message is shown from a pool thread. Only tcaller ties it to Outlook's
                // thread, and the wait is bounded at 10 s.
                System.Threading.Tasks.Task.Run(() => MelroNix.Gui.LibGui.ShowErrorNoWnd("failed", null, tcaller)).Wait(10000);
                Assert.True(Running.Until(() => onOutlooksThread.Count == 1));
                System.Threading.Tasks.Task.Run(() => MelroNix.Gui.LibGui.ShowInfoNoWnd("done", tcaller)).Wait(10000);
                Assert.True(Running.Until(() => onOutlooksThread.Count == 2));
            }
            finally
            {
                Running.User.Act = null;
            }
            Assert.Equal(new[] { true, true }, onOutlooksThread);
        }

        [Fact]
        public void PinPromptLogsTheUserIn()
        {
            Running.Token("1234");
            try
            {
                Running.User.Pin = "0000";
                Assert.Equal(TokenHelper.EnterTokenResults.TokenError, Running.Run(() => TokenHelper.EnterTokenPassword("")));
                // The wrong PIN spends one of three attempts.
                Assert.Equal(2, myRenroLor.GetInstance().GetTokenAttempts());
                Running.User.Pin = "1234";
                Assert.Equal(TokenHelper.EnterTokenResults.Ok, Running.Run(() => TokenHelper.EnterTokenPassword("")));
                Assert.True(myRenroLor.GetInstance().IsUserLogged(""));
            }
            finally
            {
                // Pin and token are reset even on failure, so later prompts are not answered by
                // this test.
                Running.User.Pin = null;
                Running.Token("1234");
            }
        }
    }

    /// <summary>Helpers of the add-in's client library.</summary>
    public class ClientLibraryTests
    {
        public ClientLibraryTests() { Running.Ensure(); }

        [Fact]
        public void MainThreadCallerKeepsARequestMadeWhileItsEventRunsAndTaskCallerWaitsForAsyncWork()
        {
            var events = new System.Collections.Concurrent.ConcurrentQueue<string>();
            MainThreadCaller caller = Running.Run(() => new MainThreadCaller(50));
            caller.CallEvent = id =>
            {
                events.Enqueue(id);
                // A worker asks for the next event while this one runs.
                var worker = new System.Threading.Thread(() => caller.CallThisEvent("second"));
                if (id == "first") { worker.Start(); worker.Join(); }
            };
            caller.CallThisEvent("first");
            // Both events must arrive: the request made during "first" is kept, not dropped.
            Assert.True(Running.Until(() => events.Count == 2));
            Running.Run(() => caller.Dispose());

            bool done = false;
            TaskCaller.NewTaskAndWait(async () => { await System.Threading.Tasks.Task.Delay(300); done = true; });
            Assert.True(done);
        }

        [Fact]
        public void ThunderbirdPathKeepsItsReferencesAndNoAddinGivesNoPath()
        {
            using (RegistryKey env = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment"))
            {
                env.SetValue("Path", @"%HOME%\bin", RegistryValueKind.ExpandString);
                WellemexRegistry.RegisterThunderbirdPlugin();
                // Register appends ";" and the install path while keeping the raw %HOME% reference
                // and the ExpandString kind.
                Assert.Equal(@"%HOME%\bin;" + WellemexRegistry.GetInstallPath(), env.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal(RegistryValueKind.ExpandString, env.GetValueKind("Path"));
                WellemexRegistry.UnregisterThunderbirdPlugin();
                // Unregister removes the path but leaves the ";" it added.
                Assert.Equal(@"%HOME%\bin;", env.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            Assert.Equal("", WellemexRegistry.GetOutlookAddinPath("x64"));
            Assert.Equal("", WellemexRegistry.GetOutlookAddinPath("x86"));
        }
    }
}
