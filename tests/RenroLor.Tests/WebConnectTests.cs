using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RenroLor.Tests
{
    // Starts the CA web service stand-in (stubs/CaServer) on port 443 with a hosts entry pointing
    // ca.certservice.example at this machine, trusts its CA in the tests' own HOME (cert-sync --user),
    // and requests one certificate for the software token (CertificateStorePkcs11.Request).
    public class CaStandIn : IDisposable
    {
        public const string Email = "owner@ca.test", Pin = "ca-pin-1";
        public readonly string Dir = Path.Combine(TestEnv.Work, "ca");
        public string Data { get { return Path.Combine(Dir, "server"); } }
        public string Backups { get { return Path.Combine(Dir, "backups"); } }
        public string Calls { get { return File.ReadAllText(Path.Combine(Data, "calls.log")); } }
        public X509Certificate2List Own { get; private set; }
        private readonly Process server;

        public CaStandIn()
        {
            TestEnv.Init();
            Directory.CreateDirectory(Backups);
            string exe = TestEnv.BuiltExe("stubs/CaServer", "CaServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + Data + "\" --hosts")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // A null first line means the server exited before writing anything. The fallback text
            // turns that into a readable assertion failure instead of a null argument.
            Assert.StartsWith("listening", server.StandardOutput.ReadLine() ?? "CaServer did not start");
            // WaitForExit keeps the CA trust in place before the certificate request below reaches
            // the server.
            Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(Data, "ca.pem") + "\"") { UseShellExecute = false }).WaitForExit();

            Token.SetSw(true);
            // The software token is selected first, so the certificate lands on it.
            CertificateStorePkcs11.GetInstance().Request(Email, "question", "answer", Pin, Backups, false);
            // The token is reloaded after the request so it sees the new certificate before the
            // PIN is set and Own is read.
            Token.ReloadInstance().SetTokenPassword(Pin);
            Own = Token.GetInstance().GetAllPrivateCertificates();
        }

        public string NewFile(string text)
        {
            // A GUID name stops tests that share Dir from overwriting each other's files.
            string file = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            // Closing standard input is the only stop signal sent. The 10 second cap keeps a
            // server that stays up from hanging the run.
            server.StandardInput.Close();
            server.WaitForExit(10000);
        }
    }

    /// <summary>Runs when the stand-in is not started (its class fixture starts it for its own class only).</summary>
    public class WebConnectWithoutServerTests
    {
        [Fact]
        public void CallsGetNothingWhenTheServerCannotBeReached()
        {
            TestEnv.Init();
            Assert.Null(WebConnect.GetInfo());
        }
    }

    public class WebConnectTests : IClassFixture<CaStandIn>
    {
        private readonly CaStandIn ca;

        public WebConnectTests(CaStandIn ca)
        {
            this.ca = ca;
            Token.SetSw(true);
            // xUnit builds this class once per test, so every test starts from the software token
            // with the fixture's PIN.
            Token.ReloadInstance().SetTokenPassword(CaStandIn.Pin);
        }

        private string Open(string mtk)
        {
            return File.ReadAllText(new FileCrypting(mtk, ca.Own, openInFolder: Directory.CreateDirectory(Path.Combine(ca.Dir, "out")).FullName).Decrypt());
        }

        [Fact]
        public void RequestedCertificateIsSignedByTheCaBackedUpAndOnTheToken()
        {
            var own = Assert.Single(ca.Own);
            Assert.Equal(CaStandIn.Email, own.Email);
            Assert.Contains("CN=Stand-in Test CA", own.GetCertificate.Issuer);
            // The backup name uses the serial without leading zeros and in lower case, e.g.
            // "00AB12" becomes "myWellemex_ab12.bac".
            Assert.Single(Directory.GetFiles(ca.Backups, "myWellemex_" + own.SerialNumber.TrimStart('0').ToLower() + ".bac"));
            // The server logs the serial as the token reports it, untrimmed.
            Assert.Contains("confirmCertificate serialNumber=" + own.SerialNumber, ca.Calls);
        }

        [Fact]
        public void EachRequestMakesItsOwnKey()
        {
            var first = new Request();
            first.CreatePkcs10Request("same@ca.test");
            var second = new Request();
            second.CreatePkcs10Request("same@ca.test");
            Assert.NotEqual(first.GetPrivateKeyString(), second.GetPrivateKeyString());
            // nor does the same seed make the same key
            first = new Request { Seed = new byte[] { 1, 2, 3 } };
            first.CreatePkcs10Request("same@ca.test");
            second = new Request { Seed = new byte[] { 1, 2, 3 } };
            second.CreatePkcs10Request("same@ca.test");
            Assert.NotEqual(first.GetPrivateKeyString(), second.GetPrivateKeyString());
        }

        [Fact]
        public void TrialRequestThroughCapiGoesToThePersonalStore()
        {
            var pfx = CertificateStoreCapi.GetInstance().Request("trial@ca.test", "question", "answer", "trial-pin", ca.Backups, true);
            var store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(X509FindType.FindBySubjectName, "trial@ca.test", false);
            store.Close();
            // The returned serial is already trimmed and lower-cased, so the store's serial is
            // normalised the same way.
            Assert.Equal(pfx.SerialNumber, Assert.Single(found.Cast<X509Certificate2>()).GetSerialNumberString().TrimStart('0').ToLower());
            // Unlike the token backup, this backup name has no ".bac" suffix.
            Assert.True(File.Exists(Path.Combine(ca.Backups, "myWellemex_" + pfx.SerialNumber)));
            Assert.True(CertificateStoreCapi.GetInstance().RemovePrivateCertificate(found[0]));
            store.Open(OpenFlags.ReadOnly);
            Assert.Empty(store.Certificates.Find(X509FindType.FindBySubjectName, "trial@ca.test", false));
            store.Close();
        }

        [Fact]
        public void StandInCertificatesFailTheRootCheckWhenDownloadedAndWhenCached()
        {
            var store = CertificateManager.GetInstance();
            // The cache is cleared first so that this lookup downloads the certificate.
            store.ClearCertificateCache();
            Assert.StartsWith("Bad certificate", Assert.Throws<TalkeyException>(() => store.GetUserCertificate(CaStandIn.Email)).Message);
            int downloads = Regex.Matches(ca.Calls, " getCertificate ").Count;
            Assert.Throws<TalkeyException>(() => store.GetUserCertificate(CaStandIn.Email));
            // The failing certificate stays cached, so a second lookup causes no further
            // getCertificate call.
            Assert.Equal(downloads, Regex.Matches(ca.Calls, " getCertificate ").Count);
            Assert.Single(store.GetAllUserCertificates());
            // An address the server does not know fails with JsonException rather than
            // TalkeyException.
            Assert.Throws<JsonException>(() => store.GetUserCertificate("nobody@ca.test"));
            store.ClearCertificateCache();
            Assert.Empty(store.GetAllUserCertificates());
        }

        [Fact]
        public void RevokedCertificateLeavesTheCache()
        {
            var store = CertificateManager.GetInstance();
            var request = new Request();
            request.CreatePkcs10Request("renew@ca.test");
            WebConnect.GenerateCertificate(request.GetRequestString(), "question", "answer", "");
            // The failed root check still leaves the certificate in the cache, as the next
            // assertion shows.
            Assert.Throws<TalkeyException>(() => store.GetUserCertificate("renew@ca.test"));
            Func<bool> cached = () => store.GetAllUserCertificates().Cast<X509Certificate2>().Any(c => c.Subject.Contains("renew@ca.test"));
            Assert.True(cached());
            // Issuing again for the same request is what this test relies on to revoke the cached
            // certificate.
            WebConnect.GenerateCertificate(request.GetRequestString(), "question", "answer", "");
            store.DeleteRevokedCertificates();
            Assert.False(cached());
        }

        [Fact]
        public void ImportRootCertificateTrustsTheProductRoot()
        {
            CertificateManager.GetInstance().ImportRootCertificate();
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            Assert.NotEmpty(store.Certificates.Find(X509FindType.FindByThumbprint, CertificateStore.GetRootCertificate().Thumbprint, false));
            store.Close();
        }

        [Fact]
        public void FileSentToATempCertificateOpensWithTheImportedTempKey()
        {
            var temp = WebConnect.GenerateTempCertificate("guest@ca.test");
            Assert.True(temp.IsTrial());
            // Zero is the success result here.
            Assert.Equal(0, Token.ImportTempCertificate("guest@ca.test"));
            Assert.True(CertificateStore.TempCertExists("guest@ca.test"));
            string file = ca.NewFile("for the guest");
            new FileCrypting(file, new X509Certificate2List { temp }).Encrypt();
            // No recipient list is given, so opening relies on the temp key imported above.
            Assert.Equal("for the guest", File.ReadAllText(new FileCrypting(file + ".mtk", new X509Certificate2List()).Decrypt()));
        }

        [Fact]
        public void TimeWindowFileOpensInsideTheWindowAndIsRefusedAfterIt()
        {
            string file = ca.NewFile("until soon");
            DateTime end = DateTime.Now.AddSeconds(5);
            var crypting = new FileCrypting(file, ca.Own);
            // The window starts a minute back so the first open is clearly inside it.
            crypting.SetDecryptTime(DateTime.Now.AddMinutes(-1), end, true);
            crypting.Encrypt();
            Assert.Equal("until soon", Open(file + ".mtk"));
            // The loop waits until a second past the end, so the second open is clearly outside
            // the window.
            while (DateTime.Now < end.AddSeconds(1))
                Thread.Sleep(200);
            Assert.Equal(TalkeyException.EXC_TIME_KEY_EXPIRED, Assert.Throws<TalkeyException>(() => Open(file + ".mtk")).GetExceptionNumber);
        }

        [Fact]
        public void CountFileIsRefusedOnceItsOpensAreSpent()
        {
            string file = ca.NewFile("once");
            var crypting = new FileCrypting(file, ca.Own);
            // With a count of 1, the first open uses up the allowance for this .mtk.
            crypting.SetDecryptCount(1, true);
            crypting.Encrypt();
            Assert.Equal("once", Open(file + ".mtk"));
            Assert.Equal(TalkeyException.EXC_COUNT_KEY_EXPIRED, Assert.Throws<TalkeyException>(() => Open(file + ".mtk")).GetExceptionNumber);
        }

        [Fact]
        public void SubscriptionsComeForTheOwnCertificates()
        {
            Assert.True(Assert.Single(WebConnect.GetSubscriptions().GetByEmail(CaStandIn.Email)).IsValid());
        }

        [Fact]
        public void LicenceIsRefused()
        {
            var licence = new License();
            Assert.Equal(0, licence.VerifyKey("AAAA-BBBB-CCCC"));
            Assert.Equal(0, licence.PairKeyWithToken("AAAA-BBBB-CCCC"));
            Assert.False(licence.IsValid());
            // An edition of "0" means no licence for the owner.
            Assert.Equal("0", WebConnect.CheckKeysCount(CaStandIn.Email, "")["edition"]);
        }

        [Fact]
        public void UpdateIsOfferedAndDownloadedFromTheServersFiles()
        {
            // A file named "<version>.bin" in the server's files folder is what checkVersion
            // offers.
            File.WriteAllText(Path.Combine(ca.Data, "files", "99.0.0.1.bin"), "package");
            string xml = WebConnect.checkVersion("1.0.0.0");
            Assert.Contains("<version>99.0.0.1</version>", xml);
            string hash = Regex.Match(xml, "<hash>(.*)</hash>").Groups[1].Value;
            // The hash from the XML is lower-cased before download. A hash of 32 zeros must be
            // refused.
            Assert.Equal("package", Encoding.UTF8.GetString(WebConnect.downloadFile("99.0.0.1", hash.ToLower())));
            Assert.Throws<TalkeyException>(() => WebConnect.downloadFile("99.0.0.1", new string('0', 32)));
            // An empty string means no newer version exists.
            Assert.Equal("", WebConnect.checkVersion("99.0.0.1"));
        }

        [Fact]
        public void SendInfoToLogAndTheOtherCallsReachTheServer()
        {
            Log.SendInfoToLog("9.8.7", "ca test");
            Assert.Equal("1", WebConnect.CheckEmail(CaStandIn.Email, "en", "")["used"]);
            Assert.Equal("0", WebConnect.CheckEmailTest("new@ca.test", "en")["used"]);
            Assert.NotNull(WebConnect.VerifyOtp(CaStandIn.Email));
            Assert.NotNull(WebConnect.GetInfo());
            Assert.NotNull(WebConnect.LogPayment("", "reader", "model"));
            WebConnect.SendToLog("log line");
            // The SendInfoToLog call may reach the server after the method returns, so the log is
            // polled for up to 10 s (100 × 100 ms).
            for (int i = 0; i < 100 && !ca.Calls.Contains("versionApp=9.8.7"); i++)
                Thread.Sleep(100);
            // Values arrive form-encoded, so the space in "ca test" shows as "+".
            foreach (var call in new[] { "desc=ca+test", "verifyOtp", "getInfo", "logPayment", "sendToLog data=log+line" })
                Assert.Contains(call, ca.Calls);
        }

        [Fact]
        public void CallsWithoutTheServersAccountGetNothing()
        {
            string account = Path.Combine(ca.Data, "account");
            string kept = File.ReadAllText(account);
            // Credentials that do not match make the server turn calls away, which GetInfo reports
            // as null.
            File.WriteAllText(account, "other:secret");
            try
            {
                Assert.Null(WebConnect.GetInfo());
            }
            finally
            {
                // The account is restored so the later tests sharing this fixture can still reach
                // the server.
                File.WriteAllText(account, kept);
            }
        }
    }
}
