using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookHost;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelroNix.Tests
{
    /// <summary>
    /// The tests' own machine (HOME from test.runsettings, Mono's HKLM registry and the engine
    /// stand-in's state in a temp folder, InstallPath registered as the installer would, a
    /// connected token with PIN 1234, certificates for alice and bob) and one Outlook with the
    /// add-in, started by the host's part on its own UI thread, where Run executes the tests' steps.
    /// </summary>
    public static class Running
    {
        public const string Account = "alice@example.org";
        public static readonly string Root, Engine;
        public static Outlook.Application Outlook;
        public static Host Host;
        public static User User;
        private static Form invoker;

        static Running()
        {
            string addinTemp = Path.Combine(Path.GetTempPath(), "myWellemex");
            if (Directory.Exists(addinTemp))
                Directory.Delete(addinTemp, true);
            Root = Path.Combine(Path.GetTempPath(), "melronix-tests-" + Guid.NewGuid().ToString("N"));
            Engine = Path.Combine(Root, "engine");
            Directory.CreateDirectory(Engine);
            string userRegistry = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry");
            if (Directory.Exists(userRegistry))
                Directory.Delete(userRegistry, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("ENGINE_STANDIN_DIR", Engine);
            foreach (string product in new[] { @"Software\MyWellemex\Wellemex", @"Software\MyTalkey\Talkey" })
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(product))
                    key.SetValue("InstallPath", AppDomain.CurrentDomain.BaseDirectory);
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook").Close();
            Token("1234");
            File.WriteAllText(Path.Combine(Engine, "certs"), Account + "\nbob@example.org\n");

        }

        /// <summary>Starts Outlook with the add-in once (the thread cannot run in the static
        /// constructor, which it would wait for).</summary>
        public static void Ensure()
        {
            lock (Engine)
            {
                if (Host != null)
                    return;
                Start();
            }
        }

        static void Start()
        {
            string mailbox = Mailbox("outlook");
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                invoker = new Form();
                IntPtr handle = invoker.Handle;
                Outlook = new Outlook.Application(mailbox, Account);
                Host = new Host(Outlook);
                User = new User();
                Host.Start();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        /// <summary>Runs a step on Outlook's UI thread; its exception is rethrown here.</summary>
        public static T Run<T>(Func<T> step)
        {
            return (T)invoker.Invoke(step);
        }

        public static void Run(Action step)
        {
            invoker.Invoke(step);
        }

        /// <summary>Waits (Outlook's thread keeps running its message loop) until done or 5 s.</summary>
        public static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        /// <summary>A mailbox folder: Inbox with a plain mail, a mail with a container attachment
        /// and one to stand for a decrypted view; Drafts with an empty draft and a real one.</summary>
        public static string Mailbox(string name)
        {
            string mailbox = Path.Combine(Root, name);
            Eml(mailbox, "Inbox/plain.eml", "Subject: Lunch\n\nSee you at noon.");
            Eml(mailbox, "Inbox/secured.eml", "Subject: Secret\nContent-Type: multipart/mixed; boundary=b\n\n--b\n\nEncrypted.\n--b\n"
                + "Content-Type: application/octet-stream\nContent-Disposition: attachment; filename=myWellemex.mtm\n\nXX\n--b--");
            Eml(mailbox, "Inbox/decrypted.eml", "Subject: Secret\n\nThe decrypted text.");
            Eml(mailbox, "Drafts/empty.eml", "Subject: \n\n");
            Eml(mailbox, "Drafts/draft.eml", "Subject: Plan\n\nTo be written.");
            return mailbox;
        }

        static void Eml(string mailbox, string path, string content)
        {
            Directory.CreateDirectory(Path.Combine(mailbox, Path.GetDirectoryName(path)));
            string header = path.StartsWith("Drafts") ? "From: " + Account : "From: Bob <bob@example.org>\nTo: Alice <" + Account + ">";
            File.WriteAllText(Path.Combine(mailbox, path), (header + "\nDate: Sun, 13 Dec 2026 10:00:00 +0000\n" + content).Replace("\n", "\r\n"));
        }

        /// <summary>A connected token with this PIN and these attempts left; nobody logged in.</summary>
        public static void Token(string pin, int attempts = 3)
        {
            File.WriteAllText(Path.Combine(Engine, "token"), pin);
            File.WriteAllText(Path.Combine(Engine, "attempts"), attempts.ToString());
            File.Delete(Path.Combine(Engine, "logged"));
        }

        public static void NoToken()
        {
            File.Delete(Path.Combine(Engine, "token"));
        }

        public static string Log()
        {
            string log = Path.Combine(Engine, "engine.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        public static Outlook.MailItem Mail(string entryId)
        {
            return (Outlook.MailItem)Outlook.Session.GetItemFromID(entryId);
        }

        /// <summary>A new mail to this address, open in its inspector.</summary>
        public static Outlook.MailItem Compose(string to)
        {
            var mail = (Outlook.MailItem)Outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            mail.Recipients.Add(to);
            mail.Subject = "Hello";
            mail.Display();
            return mail;
        }

        public static object Explorer { get { return Outlook.ActiveExplorer(); } }
        public static object Inspector { get { return Outlook.ActiveInspector(); } }

        /// <summary>OutlookHost.exe as its own process on a new mailbox, with TMPDIR temp; its output.</summary>
        public static string HostProcess(string mailbox, string temp, params string[] actions)
        {
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" --mailbox \"{1}\" --account {2} {3}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OutlookHost.exe"), mailbox, Account, string.Join(" ", actions)))
            { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["TMPDIR"] = temp;
            using (Process host = Process.Start(start))
            {
                string output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(60000));
                return output;
            }
        }
    }
}
