using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace DalvoVio.Tests {
    // Makes, once, a test root that cert-sync trusts in the test's own HOME, and copies of a small program:
    // signed by "CN=myTalkey", by "CN=mytalkey Test Signer", by "CN=Other Signer", unsigned, and the first one
    // altered after signing.
    public class SignedPrograms {
        /// <summary>
        /// The folder name is unique to each fixture, so parallel or repeated runs never share
        /// signed files or logs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dalvovio-tests-" + Guid.NewGuid().ToString("N"));
        public string EventLogDir => Path.Combine(Dir, "evlog");
        /// <summary>
        /// On Unix this backslash name is not rooted, so Path.Combine keeps it inside Dir like
        /// every other test file.
        /// </summary>
        public string Script => Path.Combine(Dir, @"C:\ProgramData\myWellemex\install\Wellemex\WellemexUpdate.dat");

        /// <summary>
        /// Order matters. HOME and XDG_CONFIG_HOME are set before cert-sync --user runs last, so
        /// the trusted root lands in the test's home and not the real one.
        /// </summary>
        public SignedPrograms() {
            Directory.CreateDirectory(Path.Combine(Dir, "home"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Dir, "home"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "home", ".config"));
            // Mono's EventLog then writes plain files under EventLogDir, which EventLogText reads
            // back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
            // Every relative name below, such as hello.cs, root.key and good.exe, resolves inside
            // Dir.
            Directory.SetCurrentDirectory(Dir);
            // a file of that literal name; with MONO_IOMAP=all its backslashes are folders
            Directory.CreateDirectory(Path.Combine(Dir, @"C:\ProgramData\myWellemex\install\Wellemex"));
            File.WriteAllText("hello.cs", "class P { static void Main(string[] a) { System.IO.File.WriteAllText(a[0], \"ran\"); } }");
            Run("mcs", "-out:hello.exe hello.cs");
            // The root must be a CA with keyCertSign, or the leaf certificates it signs below
            // would not chain to it.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.crt -days 30 -subj \"/CN=Test Root CA\" " +
                "-addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign");
            // The code-signing usage on each leaf makes its signature one made for code.
            File.WriteAllText("ext.cnf", "basicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature\nextendedKeyUsage=codeSigning\n");
            Sign("good", "/CN=myTalkey/O=Test");
            Sign("lookalike", "/CN=mytalkey Test Signer/O=Test");
            Sign("other", "/CN=Other Signer/O=Test");
            File.Copy("hello.exe", "unsigned.exe");
            var altered = File.ReadAllBytes("good.exe");
            // ASCII decoding gives one char per byte, so the string index is the byte offset. The
            // DOS stub text is covered by the signature's digest, so changing "D" to "d" breaks it
            // while the signature block stays in place.
            altered[System.Text.Encoding.ASCII.GetString(altered).IndexOf("DOS mode")] = (byte)'d';
            File.WriteAllBytes("altered.exe", altered);
            Run("cert-sync", "--quiet --user root.crt");
        }

        private void Sign(string name, string subject) {
            Run("openssl", $"req -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.csr -subj \"{subject}\"");
            Run("openssl", $"x509 -req -in {name}.csr -CA root.crt -CAkey root.key -CAcreateserial -out {name}.crt -days 30 -extfile ext.cnf");
            // -ac embeds the root next to the leaf, so the chain travels inside the signed file.
            Run("osslsigncode", $"sign -certs {name}.crt -ac root.crt -key {name}.key -h sha256 -in hello.exe -out {name}.exe");
        }

        /// <summary>
        /// A non-zero exit fails the fixture, with the tool's stderr in the message.
        /// </summary>
        private static void Run(string file, string args) {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            p.StandardOutput.ReadToEnd();
            var err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, file + " " + args + ": " + err);
        }
    }

    public class UpdateServiceTests : IClassFixture<SignedPrograms> {
        private readonly SignedPrograms env;

        public UpdateServiceTests(SignedPrograms env) {
            this.env = env;
            // The working directory is process-wide, so each test sets it back to Dir.
            Directory.SetCurrentDirectory(env.Dir);
        }

        /// <summary>
        /// OnStart, OnStop and OnTimer are non-public instance methods, reached by reflection. A
        /// wrong name makes GetMethod return null and the call throw.
        /// </summary>
        private static void Call(DalvoVio service, string method, params object[] args) {
            typeof(DalvoVio).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        // The service's own path: each timer tick counts, and CheckUpdate acts on the sixth.
        private static void Tick(DalvoVio service, int times) {
            for (var i = 0; i < times; i++) {
                // The two nulls stand for the timer's sender and event arguments.
                Call(service, "OnTimer", null, null);
            }
        }

        private string EventLogText() {
            var dir = Path.Combine(env.EventLogDir, "Wellemex Update");
            return string.Join("\n", Directory.GetFiles(dir, "*.log").Select(File.ReadAllText));
        }

        private static bool WaitFor(string file) {
            // This polls up to 100 × 100 ms, about 10 s, because the started program runs in its
            // own process.
            for (var i = 0; i < 100 && !File.Exists(file); i++) {
                Thread.Sleep(100);
            }
            return File.Exists(file);
        }

        [Fact]
        public void StartAndStopAreWrittenToTheEventLog() {
            var service = new DalvoVio();
            // The string[] is wrapped in an object[]. Passed bare, it would itself be taken as the
            // (empty) argument array.
            Call(service, "OnStart", new object[] { new string[0] });
            Call(service, "OnStop");
            var log = EventLogText();
            Assert.Contains("Service start", log);
            Assert.Contains("Service stop", log);
        }

        [Fact]
        public void SignedProgramRunsOnTheSixthTickAndTheScriptIsDeleted() {
            var marker = Path.Combine(env.Dir, "good.ran");
            // A script line is a command, then the program, then its argument. Here the argument
            // is the marker the program writes.
            File.WriteAllText(env.Script, $"RI {Path.Combine(env.Dir, "good.exe")} {marker}\n");
            var service = new DalvoVio();

            Tick(service, 5);
            // After five ticks nothing has acted yet, so the script is still there.
            Assert.True(File.Exists(env.Script));

            Tick(service, 1);
            Assert.True(WaitFor(marker));
            Assert.False(File.Exists(env.Script));
            var log = EventLogText();
            Assert.Contains("Command: RI " + Path.Combine(env.Dir, "good.exe"), log);
            Assert.Contains("Process good.exe started, return: True", log);
        }

        [Theory]
        [InlineData("other")]
        [InlineData("lookalike")]
        [InlineData("unsigned")]
        [InlineData("altered")]
        public void ProgramNotSignedByTheVendorIsNotStarted(string program) {
            var marker = Path.Combine(env.Dir, program + ".ran");
            File.WriteAllText(env.Script, $"RI {Path.Combine(env.Dir, program + ".exe")} {marker}\n");
            var service = new DalvoVio();

            Tick(service, 6);
            // This gives a wrongly started program time to write its marker before the check.
            Thread.Sleep(1000);
            Assert.False(File.Exists(marker));
            // A refused program leaves the script in place, so it is removed for the next test.
            Assert.True(File.Exists(env.Script));
            File.Delete(env.Script);
        }

        [Fact]
        public void RasLineRunsOnlyOnTheFirstPass() {
            var marker = Path.Combine(env.Dir, "ras.ran");
            var line = $"RAS {Path.Combine(env.Dir, "good.exe")} {marker}\n";

            var later = new DalvoVio();
            Tick(later, 1);             // a pass with no script ends the first pass
            File.WriteAllText(env.Script, line);
            Tick(later, 6);
            Thread.Sleep(1000);
            Assert.False(File.Exists(marker));

            Tick(new DalvoVio(), 6);    // the script was there from the start
            Assert.True(WaitFor(marker));
        }
    }
}
