using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;
using RenroLor;
using Xunit;

namespace RenroLor.Tests
{
    /// <summary>CMS and mail helpers, registry settings, Office detection, diagnostics and the error log.</summary>
    public class HelperTests
    {
        /// <summary>
        /// Touching TestEnv runs its static constructor, which wipes HOME, the registry and the
        /// work folder once per process, so every test starts after that setup.
        /// </summary>
        public HelperTests() { TestEnv.Init(); }

        static X509Certificate2 Cert(string email, string password)
        {
            string serial;
            return new X509Certificate2(TestEnv.MakePfx(email, password, out serial), password, X509KeyStorageFlags.Exportable);
        }

        [Fact]
        public void CmsSignsAndEnvelopesForTheRecipient()
        {
            X509Certificate2 alice = Cert("alice@example.test", TestEnv.Pin);
            byte[] msg = Encoding.UTF8.GetBytes("Hello Bob");
            var recipients = new X509Certificate2Collection(alice);

            byte[] signed = MessageCrypto.SignMsg(msg, alice);
            Assert.Equal(msg, MessageCrypto.VerifyMsg(signed, alice));
            // Code page 28591 maps each byte to one char, so the string index is also the byte
            // offset of the text inside the signed message. If the text were not embedded in
            // clear, at would be -1 and the next line would throw IndexOutOfRangeException.
            int at = Encoding.GetEncoding(28591).GetString(signed).IndexOf("Hello Bob");
            signed[at] ^= 1;  // the signed text altered
            Assert.ThrowsAny<CryptographicException>(() => MessageCrypto.VerifyMsg(signed, alice));
            // A signature that is valid but made by another key must fail against alice's
            // certificate too, not only a tampered one.
            Assert.ThrowsAny<CryptographicException>(() => MessageCrypto.VerifyMsg(MessageCrypto.SignMsg(msg, Cert("eve@example.test", TestEnv.Pin)), alice));

            Assert.Equal(msg, MessageCrypto.DecryptMsg(MessageCrypto.EncryptMsg(msg, recipients), recipients));
            Assert.Equal(msg, MessageCrypto.Decrypt(MessageCrypto.Encrypt(msg, recipients), recipients));
            // Decrypt reports a recipient set without the key by returning null, where VerifyMsg
            // throws.
            Assert.Null(MessageCrypto.Decrypt(MessageCrypto.Encrypt(msg, recipients), new X509Certificate2Collection(Cert("eve@example.test", TestEnv.Pin))));
        }

        [Fact]
        public void MailMimeReadsTheHeaderAndTheBody()
        {
            string mime = "From: Alice <alice@example.test>\r\nTo: bob@example.test\r\nX-Mailer: test\r\nSubject: Report\r\n\r\nMIAGCSqG\r\nSIb3DQEH\r\n";
            // The X-Mailer line is dropped: only From, To and Subject are kept, in that order.
            // Lines come back ended by Environment.NewLine, hence the Replace.
            Assert.Equal("From: Alice <alice@example.test>\r\nTo: bob@example.test\r\nSubject: Report\r\n", MailMime.GetMimeHeader(mime).Replace(Environment.NewLine, "\r\n"));
            // Only the address inside the angle brackets is returned, without the display name.
            Assert.Equal("alice@example.test", MailMime.GetSenderFromHeader(mime));
            Assert.Equal("Report", MailMime.GetSubjectFromHeader(Encoding.UTF8.GetBytes(mime)));
            // The body is everything after the blank line, with each line re-ended by
            // Environment.NewLine.
            Assert.Equal("MIAGCSqG" + Environment.NewLine + "SIb3DQEH" + Environment.NewLine, MailMime.GetSmimeEncyptMessage(mime));
        }

        [Fact]
        public void CipherEncryptsForTheCertificateAndDecryptsWithItsPfx()
        {
            X509Certificate2 cert = Cert("alice@example.test", "test");
            var cipher = new Cipher();
            cipher.LoadCertificates(cert.RawData, cert.Export(X509ContentType.Pkcs12, "test"));
            Assert.Equal("secret text", cipher.DecryptMessage(cipher.EncryptMessage("secret text")));
        }

        [Fact]
        public void RegistrySettingsAreStoredAndReadBack()
        {
            TalkeyRegistry.SetInstallPath("/opt/mytalkey");
            Assert.Equal("/opt/mytalkey", TalkeyRegistry.GetInstallPath());
            TalkeyRegistry.SetUpdateBeta(true);
            Assert.True(TalkeyRegistry.IsUpdateBeta());
            TalkeyRegistry.SetUpdateBeta(false);
            Assert.False(TalkeyRegistry.IsUpdateBeta());

            // Clearing first makes the list independent of earlier runs. The later add of "K1"
            // returns false because "k1" is already stored in another case.
            TalkeyRegistry.InstallerKeyStore_Clear();
            Assert.True(TalkeyRegistry.InstallerKeyStore_Add("k1", "k2"));
            Assert.False(TalkeyRegistry.InstallerKeyStore_Add("K1"));
            Assert.Equal(new[] { "k1", "k2" }, TalkeyRegistry.InstallerKeyStore_Get());

            // The Thunderbird plugin's PATH entry: PATH keeps its variable references and its kind.
            using (RegistryKey env = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment"))
            {
                // ExpandString plus a DoNotExpandEnvironmentNames read proves that %HOME% is kept
                // as a reference, not expanded, when the plugin rewrites PATH.
                env.SetValue("Path", @"%HOME%\bin", RegistryValueKind.ExpandString);
                TalkeyRegistry.RegisterThunderbirdPlugin();
                Assert.Equal(@"%HOME%\bin;/opt/mytalkey", env.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                Assert.Equal(RegistryValueKind.ExpandString, env.GetValueKind("Path"));
                TalkeyRegistry.UnregisterThunderbirdPlugin();
                // Unregistering removes the install path but leaves the ';' it appended.
                Assert.Equal(@"%HOME%\bin;", env.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            // The Outlook add-in is not registered here.
            Assert.Equal("", TalkeyRegistry.GetOutlookAddinPath("x64"));
            Assert.Equal("", TalkeyRegistry.GetOutlookAddinPath("x86"));
        }

        [Fact]
        public void Base64OfBinaryDataRoundTrips()
        {
            byte[] binary = { 0xFF, 0x00, 0x80, 0xC3 };
            // 4 bytes are one 3-byte group (4 chars) plus one byte (2 chars and "=="), so 8 chars.
            // 0x00 and bytes above 0x7F would not survive a text round trip.
            Assert.Equal("/wCAww==", Encoding.ASCII.GetString(Lib.BytesToBase64(binary)));
            Assert.Equal(binary, Lib.BytesFromBase64(Lib.BytesToBase64(binary)));
        }

        [Fact]
        public void NewTaskAndWaitWaitsForTheAsyncWork()
        {
            bool done = false;
            // The 300 ms delay makes a return at the first await leave done false, so this proves
            // the call blocks until the lambda completes.
            TaskCaller.NewTaskAndWait(async () => { await System.Threading.Tasks.Task.Delay(300); done = true; });
            Assert.True(done);
            int result = 0;
            TaskCaller.NewTaskAndWait<int>(async () => { await System.Threading.Tasks.Task.Delay(300); return result = 7; });
            Assert.Equal(7, result);
        }

        [Fact]
        public void OfficeIsDetectedFromItsRegistryKeys()
        {
            // This must run before the keys below are written: with no Office keys, detection
            // gives Unknown.
            Assert.Equal(OfficeVersion.Unknown, OfficeVersions.GetOfficeVersion());
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Office\15.0\Outlook", "Bitness", "x64");
            // Both keys name 15.0, which must give Office2013. The Bitness value x64 gives is64
            // and the " x64" suffix.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Office\15.0").Close();
            try
            {
                string result;
                OfficeVersion version;
                bool is64;
                Assert.True(OfficeVersions.CheckOfficeVersion(out result, out version, out is64));
                Assert.Equal(OfficeVersion.Office2013, version);
                Assert.True(is64);
                Assert.Equal("Office 2013 x64", result);
            }
            finally
            {
                // Removes the current user's Office tree so later tests see no version there.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office");
            }
        }

        [Fact]
        public void DiagnosticDataNamesUserInstallPathAndToken()
        {
            TalkeyRegistry.SetInstallPath("/opt/mytalkey");
            string data = Diagnostic.PrepareData("alice@example.test");
            Assert.Contains("Email: alice@example.test", data);
            Assert.Contains("InstallPath: /opt/mytalkey", data);
            Assert.Contains("myTalkey: -", data);
        }

        [Fact]
        public void LogWritesToTheErrorLogInTheDataFolder()
        {
            Log.Write("disk is full", LogErrorLevel.Error, new IOException("no space"));
            // The log sits in the data folder TestEnv creates. It is not cleared first, so only
            // Contains is asserted.
            string log = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "share", "myWellemex", "error.log"));
            Assert.Contains("ERROR: ", log);
            Assert.Contains("disk is full EXC=", log);
            Assert.Contains("no space", log);
        }
    }
}
