using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Xunit;

namespace RenroLor.Tests
{
    /// <summary>
    /// The hardware-token jobs on a SoftHSM2 token that each test initialises in its own folder
    /// (SOFTHSM2_CONF), reached through TokenHw and the NCryptoki stand-in.
    /// </summary>
    public class TokenHwTests : IDisposable
    {
        private const string Module = "/usr/lib/softhsm/libsofthsm2.so";
        private const string Puk = "12345678", Pin = "1234";
        private readonly string dir;
        private readonly bool wasSw;
        private TokenHw token;

        public TokenHwTests()
        {
            TestEnv.Init();
            // Each test gets its own token folder, so keys and PINs never carry over.
            dir = Path.Combine(Path.GetTempPath(), "tokenhw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "tokens"));
            File.WriteAllText(Path.Combine(dir, "softhsm2.conf"),
                "directories.tokendir = " + Path.Combine(dir, "tokens") + "\nobjectstore.backend = file\nlog.level = ERROR\n");
            // Set before softhsm2-util runs and before the token loads the module, because both
            // read it then.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(dir, "softhsm2.conf"));
            Environment.SetEnvironmentVariable("NCRYPTOKI_MODULE", Module);
            var init = Process.Start(new ProcessStartInfo("softhsm2-util",
                "--init-token --free --label myWellemex --so-pin " + Puk + " --pin " + Pin) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading stdout before WaitForExit keeps a full pipe from blocking the child.
            init.StandardOutput.ReadToEnd();
            init.WaitForExit();
            Assert.Equal(0, init.ExitCode);

            // Kept so Dispose can restore the token type for the other test classes.
            wasSw = Token.IsSw();
            // Drops the cached instance so the next GetInstance connects to the SoftHSM token just
            // made.
            Token.DestroyToken();
            Token.SetSw(false);
            token = Connect();
        }

        public void Dispose()
        {
            Token.DestroyToken();
            Token.SetSw(wasSw);
            Directory.Delete(dir, true);
        }

        private static TokenHw Connect()
        {
            Token.DestroyToken();
            // Without background init the connection is made on this thread, so the returned
            // instance is ready.
            return (TokenHw)Token.GetInstance(useBackgroundInit: false);
        }

        private static X509Certificate2Item MakeCertificate(string email)
        {
            string serial;
            return new X509Certificate2Item(new X509Certificate2(TestEnv.MakePfx(email, Pin, out serial), Pin, X509KeyStorageFlags.Exportable));
        }

        private static X509Certificate2List PublicPart(X509Certificate2Item cert)
        {
            // Holds only the DER certificate, no private key. Decryption must find the key on the
            // token.
            return new X509Certificate2List { new X509Certificate2Item(cert.GetCertificate.RawData) };
        }

        [Fact]
        public void ConnectsToTheDeviceTokenNamedInTheRegistry()
        {
            Assert.True(Token.IsHw());
            Assert.True(token.IsDriverInstalled);
            Assert.True(token.IsConnected);
            Assert.False(string.IsNullOrEmpty(token.SerialNumber));
            // PKCS#11 pads labels with spaces to 32 bytes, hence Trim.
            Assert.Equal("myWellemex", token.GetLabel.Trim());
            // The USB check asks WMI, which Mono lacks: it fails closed unless the caller skips it.
            Assert.False(Token.IsTokenConnected());
            Assert.True(Token.IsTokenConnected(ignoreWmiCheck: true));
        }

        /// <summary>Logs in with the PIN set, or else the one the handler gives, on another thread: waiting fails the test.</summary>
        private bool LoginAsking()
        {
            var login = Task.Run(() => token.UserPasswordRequired());
            Assert.True(login.Wait(10000), "waits for a PIN");
            return login.Result;
        }

        [Fact]
        public void LogsInWithThePinAndRefusesAWrongOne()
        {
            int bad = token.TokenLogin("9999");
            // 0xA0 is the code Token.IsBadPin accepts.
            Assert.Equal(0xA0, bad);
            Assert.True(Token.IsBadPin(bad));
            Assert.False(token.IsUserLogged());

            // a refused PIN is forgotten; then, with nobody to ask or a PIN window closed without a PIN, nothing waits
            token.SetTokenPassword("9999");
            Assert.False(LoginAsking());
            Assert.Equal("", token.GetTokenPassword());
            Assert.False(LoginAsking());
            token.OnPasswordRequired += (s, e) => { };
            Assert.False(LoginAsking());

            token.SetTokenPassword(Pin);
            Assert.True(token.UserPasswordRequired());
            Assert.True(token.IsUserLogged());
            Assert.True(token.CheckLoggedPin(Pin));
            Assert.False(token.CheckLoggedPin("9999"));
        }

        [Fact]
        public void ThreeBadPinsSpendTheAttemptsAndTheRightPinRestoresThem()
        {
            for (int i = 1; i <= 3; i++)
            {
                Assert.Equal(0xA0, token.TokenLogin("999" + i));
                // NextAttempt is true after the first and second bad PIN and false after the
                // third.
                Assert.Equal(i < 3, token.NextAttempt());
            }
            // Zero attempts left still lets the right PIN in, and a success resets the count to 3.
            Assert.Equal(0, token.GetLeftLoginAttempts);
            Assert.Equal(0, token.TokenLogin(Pin));
            Assert.Equal(3, token.GetLeftLoginAttempts);
        }

        [Fact]
        public void ImportsAKeyOnceAndListsOnlyCertificatesOfTheRoot()
        {
            var cert = MakeCertificate("bob@example.test");
            // bob's certificate is in the recipients' cache, so no CA is asked; the embedded root
            // did not issue it, so it is not offered as an own one.
            DAL.GetInstance().ReplaceIntoCertificates(cert.GetCertificate.RawData, cert.GetCertificate.SerialNumber, cert.Email, cert.NotAfter, DateTime.Now);
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(cert, Pin, null));
            // Reconnecting makes the second import see the key on the device, not in the old
            // instance.
            token = Connect();
            Assert.Equal(TokenError.KEY_ALREADY_EXISTS, token.ImportPrivateCertificate(cert, Pin, null));
            Assert.False(token.IsEmpty());
            // The token holds a key, yet nothing is listed, because the root did not issue it.
            Assert.Empty(token.GetAllPrivateCertificates());
        }

        [Fact]
        public void EncryptsAFileToMtkAndDecryptsItWithTheTokenKey()
        {
            var cert = MakeCertificate("bob@example.test");
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(cert, Pin, null));
            string file = Path.Combine(dir, "report.txt");
            byte[] data = new byte[70000];
            // A fixed seed gives the same 70000 bytes each run.
            new Random(5).NextBytes(data);
            File.WriteAllBytes(file, data);

            Assert.True(new FileCrypting(file, PublicPart(cert)).Encrypt());
            Assert.False(File.Exists(file));
            Assert.True(FileCrypting.IsTalkey(file + ".mtk"));
            Assert.Equal(file, new FileCrypting(file + ".mtk", PublicPart(cert)).Decrypt());
            Assert.Equal(data, File.ReadAllBytes(file));
        }

        [Fact]
        public void DoesNotDecryptAFileForAKeyThatIsNotOnTheToken()
        {
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(MakeCertificate("bob@example.test"), Pin, null));
            var other = MakeCertificate("eve@example.test");
            string file = Path.Combine(dir, "secret.txt");
            File.WriteAllText(file, "not for bob");
            Assert.True(new FileCrypting(file, PublicPart(other)).Encrypt());
            // eve's key is not on the token. The decrypted file must not appear.
            var failure = Assert.Throws<TalkeyException>(() => new FileCrypting(file + ".mtk", PublicPart(other)).Decrypt());
            Assert.Equal(TalkeyException.EXC_KEY_NOT_OPENED, failure.GetExceptionNumber);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ChangesPukAndPinAndReinitialisesTheToken()
        {
            Assert.Equal(0, token.ChangePuk(Puk, "87654321"));
            // The first change took effect, so the old PUK is refused.
            Assert.Equal(0xA0, token.ChangePuk(Puk, "87654321"));
            // Each change is followed by a new connection, so the next step reads the token anew.
            token = Connect();
            Assert.Equal(0, token.ChangePin(Pin, "5678"));
            token = Connect();
            Assert.Equal(0xA0, token.TokenLogin(Pin));
            Assert.Equal(0, token.TokenLogin("5678"));
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(MakeCertificate("bob@example.test"), "5678", null));

            // 0xA0 is 160, which the exception message carries in decimal.
            var wrongPuk = Assert.Throws<TalkeyException>(() => token.InitToken(Puk, Pin, false));
            Assert.Contains("160", wrongPuk.Message);
            // Reinitialising with the new PUK sets the PIN to 4321 and removes bob's key (IsEmpty
            // below).
            token.InitToken("87654321", "4321", false);
            Assert.True(token.IsConnected);
            Assert.Equal(0, token.TokenLogin("4321"));
            Assert.True(token.IsEmpty());
        }

        [Fact]
        public void ChecksTheDestroyPasswordKeptOnTheToken()
        {
            Assert.False(token.ValidDestroyPassword("erase-all"));
            // The instance is dropped before the direct session and recreated after it, so the new
            // one sees the object written here.
            Token.DestroyToken();
            using (var lib = new Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Pkcs11InteropFactories(), Module, AppType.MultiThreaded))
            using (var session = lib.GetSlotList(SlotsType.WithTokenPresent)[0].OpenSession(SessionType.ReadWrite))
            {
                var a = session.Factories.ObjectAttributeFactory;
                session.Login(CKU.CKU_USER, Pin);
                // The object as ValidDestroyPassword looks it up: public data labelled DPasswd for
                // application myWellemex, holding the MD5 of the password.
                session.CreateObject(new List<IObjectAttribute> {
                    a.Create(CKA.CKA_CLASS, CKO.CKO_DATA), a.Create(CKA.CKA_TOKEN, true), a.Create(CKA.CKA_PRIVATE, false), a.Create(CKA.CKA_LABEL, "DPasswd"),
                    a.Create(CKA.CKA_APPLICATION, "myWellemex"), a.Create(CKA.CKA_VALUE, Lib.CreateMD5Hash("erase-all")) });
            }
            token = Connect();
            Assert.True(token.ValidDestroyPassword("erase-all"));
            Assert.False(token.ValidDestroyPassword("erase-none"));
        }

        [Fact]
        public void KeepsTheLicenceOnTheTokenAndRefusesOneNotSignedByTheVendor()
        {
            Assert.False(token.GetLicense().IsValid());
            // The PIN is set before each save, since the licence is written to the token.
            token.SetTokenPassword(Pin);
            Assert.True(token.SaveLicense("FREE"));
            token = Connect();
            Assert.True(token.GetLicense().IsEditionFree());

            // A fresh key signs the fields, so the signature cannot match the vendor's key. The
            // saved form is Base64 of "signature|fields".
            var rsa = new RSACryptoServiceProvider(1024);
            string fields = "3|KEY-1|" + token.SerialNumber + "|20250101";
            string signature = Convert.ToBase64String(rsa.SignData(Lib.StringToByte(fields), "SHA1"));
            token.SetTokenPassword(Pin);
            Assert.True(token.SaveLicense(Convert.ToBase64String(Lib.StringToByte(signature + "|" + fields))));
            token = Connect();
            Assert.False(token.GetLicense().IsValid());
        }

        [Fact]
        public void DropsTheTokenWhenItIsRemoved()
        {
            Assert.Equal(0, token.TokenLogin(Pin));
            // Deleting the token folders makes SoftHSM report the token as gone.
            foreach (string folder in Directory.GetDirectories(Path.Combine(dir, "tokens")))
                Directory.Delete(folder, true);
            // Slot events are polled by a pool thread that starts behind those of earlier tokens.
            for (int i = 0; i < 300 && token.IsConnected; i++) Thread.Sleep(100);
            Assert.False(token.IsConnected);
            // -1 is the result for a token that is no longer connected.
            Assert.Equal(-1, token.TokenLogin(Pin));
            Assert.False(token.IsUserLogged());
        }

        [Fact]
        public void ASessionThatCannotBeReopenedForTheRemovedTokenGivesAnErrorCode()
        {
            Cryptware.NCryptoki.Slot slot = new Cryptware.NCryptoki.Cryptoki("aetpkss1.dll").ActiveSlots[0];
            var session = new TalkeySession(slot, token);
            Assert.Equal(0, session.Login(1, Lib.StringToByte(Pin)));
            // Closing all sessions invalidates the handle TalkeySession holds, so Logout has to
            // reopen one, which fails once the token is removed.
            slot.CloseAllSessions();
            foreach (string folder in Directory.GetDirectories(Path.Combine(dir, "tokens")))
                Directory.Delete(folder, true);
            for (int i = 0; i < 300 && token.IsConnected; i++) Thread.Sleep(100);
            Assert.Equal(0xB3, session.Logout());  // CKR_SESSION_HANDLE_INVALID
        }
    }
}
