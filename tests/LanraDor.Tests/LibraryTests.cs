using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace LanraDor.Tests
{
    public class LibraryTests
    {
        public LibraryTests() { Installed.Ensure(); }

        [Fact]
        public void TextsComeFromTheEngineByKey()
        {
            Assert.Equal("enter_password", Langs.GetQtText("enter_password"));
            // %1 and %2 take the arguments in order: 1 and "x" give "a 1 b x".
            Assert.Equal("a 1 b x", Langs.StringFormatC("a %1 b %2", 1, "x"));
        }

        [Fact]
        public void PermissionsAreRefusedByTheLicence()
        {
            Assert.False(Permissions.IsPerm(Permissions.Functions.EMAIL_DESTROY));
        }

        [Fact]
        public void ExceptionsAreLogged()
        {
            Assert.Throws<TalkeyException>(() => TalkeyException.ThrowMe("logged#1"));
            Assert.Contains("logged#1", Installed.Log());
        }

        [Fact]
        public void SettingsAndThunderbirdRegistration()
        {
            TalkeyRegistry.SetLanguage("cs-CZ");
            Assert.Equal("cs-CZ", TalkeyRegistry.GetLanguage());
            // Path keeps its variable references and its kind.
            using (RegistryKey env = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment"))
            {
                env.SetValue("Path", @"%HOME%\bin", RegistryValueKind.ExpandString);
                TalkeyRegistry.RegisterThunderbirdPlugin();
                Assert.True(TalkeyRegistry.IsRegisteredThunderbirdPlugin());
                // Register appends ";" and the install path. DoNotExpandEnvironmentNames shows the
                // raw %HOME% kept unexpanded.
                Assert.Equal(@"%HOME%\bin;" + TalkeyRegistry.GetInstallPath(), env.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal(RegistryValueKind.ExpandString, env.GetValueKind("Path"));
                TalkeyRegistry.UnregisterThunderbirdPlugin();
                Assert.False(TalkeyRegistry.IsRegisteredThunderbirdPlugin());
                // Unregister removes the path but leaves the ";" it added.
                Assert.Equal(@"%HOME%\bin;", env.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            // The Outlook add-in is not registered here.
            Assert.Equal("", TalkeyRegistry.GetOutlookAddinPath("x64"));
            Assert.Equal("", TalkeyRegistry.GetOutlookAddinPath("x86"));
        }

        [Fact]
        public void BinaryBase64RoundTripsAndHashesReadEveryCharacter()
        {
            byte[] binary = { 0xFF, 0x00, 0x80, 0xC3 };
            // Four bytes are 32 bits, which need two 4-character groups. The last group holds one
            // byte, hence "==".
            Assert.Equal("/wCAww==", Encoding.ASCII.GetString(Lib.BytesToBase64(binary)));
            Assert.Equal(binary, Lib.BytesFromBase64(Lib.BytesToBase64(binary)));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Lib.CreateMD5Hash("abc"));
            // Under ASCII both letters would become "?", so different hashes show each non-ASCII
            // character is hashed as itself.
            Assert.NotEqual(Lib.CreateMD5Hash("č"), Lib.CreateMD5Hash("ř"));
        }

        [Fact]
        public void TaskCallerWaitsForAsyncWorkAndDelaysOffTheUiThread()
        {
            bool done = false;
            // This returns only after the whole async lambda, including the part after its await,
            // has run.
            TaskCaller.NewTaskAndWait(async () => { await Task.Delay(300); done = true; });
            Assert.True(done);
            int result = 0;
            TaskCaller.NewTaskAndWait<int>(async () => { await Task.Delay(300); return result = 7; });
            Assert.Equal(7, result);

            // A delayed call asked for by work that runs on the UI thread does not hold that thread.
            long waited = -1;
            var ui = new OneThread();
            ui.Post(state =>
            {
                var caller = new TaskCaller();
                caller.Call(() =>
                {
                    caller.CallDelay(() => { }, 2000);
                    Stopwatch clock = Stopwatch.StartNew();
                    caller.Call(() => { waited = clock.ElapsedMilliseconds; ui.Stop(); });
                });
            }, null);
            var thread = new Thread(ui.Run);
            thread.Start();
            // A hang fails after 10 s instead of stopping the run.
            Assert.True(thread.Join(10000));
            Assert.InRange(waited, 0, 1000);
        }

        /// <summary>A UI thread's context: what is posted runs in turn on the thread in Run.</summary>
        sealed class OneThread : SynchronizationContext
        {
            readonly System.Collections.Concurrent.BlockingCollection<Action> posted = new System.Collections.Concurrent.BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) { posted.Add(() => d(state)); }
            /// <summary>
            /// Posted actions see this context as current, so work started inside them posts back
            /// here. The loop ends when Stop completes adding.
            /// </summary>
            public void Run() { SetSynchronizationContext(this); foreach (Action action in posted.GetConsumingEnumerable()) action(); }
            public void Stop() { posted.CompleteAdding(); }
        }

        [Fact]
        public void OfficeVersionIsTheHighestInstalled()
        {
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Office\12.0").Close();
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Office\14.0").Close();
            // Both 12.0 and 14.0 are present, and the higher one decides.
            Assert.Equal(OfficeVersion.Office2010, OfficeVersions.GetOfficeVersion());
        }

        [Fact]
        public void MsgStructRoundTripsAndRefusesEmpty()
        {
            MsgStruct msg = new MsgStruct { Message = Encoding.UTF8.GetBytes("hello") };
            msg.RecipientAdd(new MsgRecipientStruct { CertificateHash = "AB12" });
            msg.SetNoReply();
            MsgStruct back = MsgStruct.Deserialize(msg.Serialize(true));
            Assert.Equal("hello", Encoding.UTF8.GetString(back.Message));
            Assert.Equal("AB12", back.GetRecipients()[0].CertificateHash);
            // SetNoReply shows after the round trip as Prefs "1".
            Assert.Equal("1", back.Prefs);
            Assert.Equal(TypeMsgStruct.MSG_10_SYMBOLS, back.TypeMsg);
            // An empty buffer throws instead of giving an empty message.
            Assert.Throws<TalkeyException>(() => MsgStruct.Deserialize(new byte[0]));
        }

        [Fact]
        public void PasswordStrength()
        {
            Assert.False(CheckPasswordStrengh.CheckPasswordLength("123"));
            // Four characters is the shortest accepted length.
            Assert.True(CheckPasswordStrengh.CheckPasswordLength("1234"));
            Assert.Equal(33, CheckPasswordStrengh.GetPasswordStrenghPerc("abcd"));
            Assert.Equal(100, CheckPasswordStrengh.GetPasswordStrenghPerc("Z@$edaCk@2014"));
        }

        [Fact]
        public void PanelPlacerStacksVisibleControls()
        {
            var parent = new System.Windows.Forms.Panel();
            var a = new System.Windows.Forms.Label { Top = 10, Height = 30 };
            var hidden = new System.Windows.Forms.Label { Top = 20, Height = 50, Visible = false };
            var b = new System.Windows.Forms.Label { Top = 100, Height = 40 };
            parent.Controls.AddRange(new System.Windows.Forms.Control[] { a, hidden, b });
            new PanelPlacer(parent.Controls).AutoArrange();
            Assert.Equal(10, a.Top);
            // The hidden label is skipped. a ends at 10 + 30 = 40, and b moves up from 100 to 56.
            Assert.Equal(56, b.Top);
        }

        [Fact]
        public void EngineWrapperEncryptsAndDecryptsAFile()
        {
            Installed.Token("1234");
            string file = Path.Combine(Installed.Engine, "a.txt");
            File.WriteAllText(file, "secret");
            myTalkeyLib lib = myTalkeyLib.GetInstance();
            Assert.Equal(0, lib.FileEncrypt(file, "a@b.cz", 0, 0, 1, 30, 1, "d-1", null, null, 0));
            Assert.True(lib.IsNoReply(file));
            // Decrypting needs a logged-in user, so the PIN is entered first.
            Assert.Equal(0, lib.TokenLogin("1234"));
            Assert.Equal(0, lib.FileDecrypt(file, out bool noReply, out int close, out string id, out int from, out int to, false));
            Assert.Equal("secret", File.ReadAllText(file));
            Assert.True(noReply);
            Assert.Equal(30, close);
            Assert.Equal("d-1", id);
        }
    }
}
