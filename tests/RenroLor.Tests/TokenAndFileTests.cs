using System;
using System.IO;
using System.Linq;
using RenroLor;
using Xunit;

namespace RenroLor.Tests
{
    /// <summary>Token type, software token, .mtk encryption, secure delete and the temp-file sweeper.</summary>
    public class TokenAndFileTests
    {
        public TokenAndFileTests() { TestEnv.Init(); }

        /// <summary>
        /// 1048580 = 2 × 524288 + 4. The byte cast wraps i*7 mod 256, so neighbouring blocks hold
        /// different bytes.
        /// </summary>
        static readonly byte[] Content = Enumerable.Range(0, 1048580).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>A fresh software token holding alice's key, with the PIN set.</summary>
        static Token AliceToken(string pin = TestEnv.Pin)
        {
            // Must come before ReloadInstance so the new instance is a TokenSw.
            Token.SetSw(true);
            Token token = Token.ReloadInstance();
            // Only the backup path is given; certificate and password are null.
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(null, null, TestEnv.AliceBackup));
            token.SetTokenPassword(pin);
            return token;
        }

        [Fact]
        public void TokenTypeFollowsTheRegistry()
        {
            Token.SetSw(false);
            Assert.True(Token.IsHw());
            Assert.False(Token.IsSw());
            Token.SetSw(true);
            Assert.True(Token.IsSw());
            Assert.Equal("TokenSw", Token.ReloadInstance().GetType().Name);
            Assert.True(Token.IsTokenConnected());
        }

        [Fact]
        public void ImportedBackupsListOneCertificateWithoutLicence()
        {
            Token token = AliceToken();
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(null, null, TestEnv.MakeBackup("bob@example.test", TestEnv.Pin)));

            X509Certificate2List all = token.GetAllPrivateCertificates();
            Assert.Equal("alice@example.test", Assert.Single(all).Email);
            Assert.True(all[0].GetCertificate.HasPrivateKey);
            Assert.Single(token.GetValidPrivateCertificates());
            // The lookup ignores the case of the address.
            Assert.NotNull(token.GetPrivateCertificate("Alice@Example.test"));
            Assert.True(token.ExistsPrivateCertificate("bob@example.test"));
            Assert.Null(token.GetPrivateCertificate("carol@example.test"));
        }

        /// <summary>The example imports a backup in its own process, on a new data folder (XDG_DATA_HOME);
        /// a second process lists the software token's keys there (a new AppDomain: the library's statics
        /// start anew).</summary>
        [Fact]
        public void KeyImportedByTheExampleIsListedInTheNextProcess()
        {
            string exe = TestEnv.BuiltExe("examples/RenroLorExample", "RenroLorExample.exe");
            string backup = TestEnv.MakeBackup("erin@example.test", TestEnv.Pin), file = TestEnv.NewFile("erin.txt", Content.Take(10).ToArray());
            // Set before the child starts so it inherits the variable. Because the variable is
            // process-wide, the second AppDomain also reads Work/data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestEnv.Work, "data"));
            var example = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono",
                string.Format("\"{0}\" \"{1}\" {2} \"{3}\" \"{4}\"", exe, backup, TestEnv.Pin, file, Path.Combine(TestEnv.Work, "erin"))) { UseShellExecute = false });
            example.WaitForExit();
            Assert.Equal(0, example.ExitCode);

            AppDomain next = AppDomain.CreateDomain("next", null, AppDomain.CurrentDomain.SetupInformation);
            // The lambda captures no locals, so it can run in the other domain. The result crosses
            // back through SetData and GetData.
            next.DoCallBack(() => AppDomain.CurrentDomain.SetData("listed", Token.ReloadInstance().ExistsPrivateCertificate("erin@example.test")));
            bool listed = (bool)next.GetData("listed");
            AppDomain.Unload(next);
            // Reset before the assert so a failure does not leave it set for later tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Assert.True(listed);
        }

        [Fact]
        public void NoOrWrongPinListsNoCertificateUntilTheRightPinOrAKeyForIt()
        {
            // no PIN, and nobody to ask or a PIN window closed without one: nothing waits
            Token token = AliceToken("");
            Func<X509Certificate2List> listing = () =>
            {
                // Run on another thread so that a call waiting for a PIN fails the 10 s Wait
                // instead of hanging the run.
                var list = System.Threading.Tasks.Task.Run(() => token.GetAllPrivateCertificates());
                Assert.True(list.Wait(10000), "waits for a PIN");
                return list.Result;
            };
            Assert.Empty(listing());
            // A handler that supplies no PIN must not cause a wait either.
            token.OnPasswordRequired += (s, e) => { };
            Assert.Empty(listing());

            token.SetTokenPassword("wrong-pin");
            // alice's key was stored under test1234, so this PIN opens nothing.
            Assert.Empty(token.GetAllPrivateCertificates());
            // the list is made anew after an import of a key that this PIN opens, and after another PIN
            Assert.Equal(TokenError.OK, token.ImportPrivateCertificate(null, null, TestEnv.MakeBackup("frank@example.test", "wrong-pin")));
            Assert.Equal("frank@example.test", Assert.Single(token.GetAllPrivateCertificates()).Email);
            token.SetTokenPassword(TestEnv.Pin);
            // With the right PIN the single entry is alice's again: each PIN lists only the keys
            // it opens.
            Assert.NotEqual("frank@example.test", Assert.Single(token.GetAllPrivateCertificates()).Email);
        }

        [Theory]
        [InlineData(0)]        // empty file: one block of no bytes
        [InlineData(1048580)]  // two 512K blocks and a last block of 4 bytes
        public void FileEncryptsToMtkAndDecryptsBack(int length)
        {
            X509Certificate2List certs = AliceToken().GetAllPrivateCertificates();
            string file = TestEnv.NewFile("doc" + length + ".bin", Content.Take(length).ToArray());

            var encrypting = new FileCrypting(file, certs);
            Assert.True(encrypting.Encrypt());
            Assert.Equal(file + ".mtk", encrypting.GetEncryptedFileName);
            Assert.False(File.Exists(file));
            Assert.True(FileCrypting.IsTalkey(file + ".mtk"));
            // with no key for it, decryption fails and leaves a file of the same name alone
            File.WriteAllText(file, "other");
            Assert.Throws<TalkeyException>(() => new FileCrypting(file + ".mtk", new X509Certificate2List()).Decrypt());
            Assert.Equal("other", File.ReadAllText(file));

            var decrypting = new FileCrypting(file + ".mtk", certs);
            Assert.True(decrypting.IsTalkeyDocument());
            Assert.Equal(file, decrypting.Decrypt());
            Assert.Equal(Content.Take(length).ToArray(), File.ReadAllBytes(file));
            Assert.False(File.Exists(file + ".mtk"));
        }

        [Fact]
        public void AFileThatIsNoContainerIsLeftAlone()
        {
            string file = TestEnv.NewFile("plain.txt.mtk", System.Text.Encoding.ASCII.GetBytes("just some text"));
            Assert.False(FileCrypting.IsTalkey(file));
            // A file that is not a container gives string.Empty and stays as it was.
            Assert.Equal(string.Empty, new FileCrypting(file, AliceToken().GetAllPrivateCertificates()).Decrypt());
            Assert.Equal("just some text", File.ReadAllText(file));
        }

        [Fact]
        public void TheOldXmlFormatIsDetectedButTheSoftwareTokenCannotOpenIt()
        {
            string file = TestEnv.NewFile("old.txt.mtk", System.Text.Encoding.ASCII.GetBytes(
                "<myTalkeyFile><fileName>old.txt</fileName><data>AAECAwQFBgc=</data></myTalkeyFile>"));
            Assert.True(FileCrypting.IsTalkey(file));
            var e = Assert.Throws<TalkeyException>(() => new FileCrypting(file, AliceToken().GetAllPrivateCertificates()).Decrypt());
            // The old XML form is recognised, but the software token finds no key for it.
            Assert.Equal(TalkeyException.EXC_KEY_NOT_FOUND, e.GetExceptionNumber);
        }

        [Fact]
        public void SafetyDeleteOverwritesWithZerosBeforeDeleting()
        {
            string file = TestEnv.NewFile("secret.txt", Content.Take(1000).ToArray());
            string link = file + ".link";
            // A hard link shares the file's data, so after the delete the link shows what was
            // written before the unlink.
            System.Diagnostics.Process.Start("ln", "\"" + file + "\" \"" + link + "\"").WaitForExit();

            new FileCrypting().SafetyDelete(file);

            Assert.False(File.Exists(file));
            // new byte[1000] is 1000 zero bytes, the overwrite SafetyDelete must leave.
            Assert.Equal(new byte[1000], File.ReadAllBytes(link));
        }

        [Fact]
        public void SweeperDeletesTempFilesWhoseOwnerIsGoneOrThatAreUntrackedAndOld()
        {
            string folder = Path.Combine(Constants.GetCommonTempFolder("files"), "mail1");
            Directory.CreateDirectory(folder);
            Func<string, string> put = name => { string f = Path.Combine(folder, name); File.WriteAllText(f, name); return f; };
            string untrackedOld = put("untracked-old.txt"), untrackedNew = put("untracked-new.txt");
            string ownerGone = put("owner-gone.txt"), ownerAlive = put("owner-alive.txt");
            // Untracked files are judged by write time: 10 minutes is old, while untrackedNew
            // keeps its current time.
            File.SetLastWriteTime(untrackedOld, DateTime.Now.AddMinutes(-10));

            // true exits at once; after WaitForExit its id no longer names a running process.
            var ended = System.Diagnostics.Process.Start("true");
            ended.WaitForExit();
            OpenedTempFiles sweeper = OpenedTempFiles.GetInstance();
            Assert.True(sweeper.AddFileLock(ownerGone, ended.Id));
            // The test's own process is alive, so this file must stay.
            Assert.True(sweeper.AddFileLock(ownerAlive, System.Diagnostics.Process.GetCurrentProcess().Id));
            // both were opened 10 minutes ago, past the 120 seconds a new file is given
            var older = new System.Data.SQLite.SQLiteCommand("UPDATE LockedFiles SET time=@time WHERE filename<>'[system]'", DAL.GetInstance().GetConnection());
            older.Parameters.AddWithValue("@time", DateTime.Now.AddMinutes(-10));
            older.ExecuteNonQuery();

            // The checks follow straight after, so this pass must have finished when the call
            // returns.
            sweeper.StartFilesChecking(true);
            sweeper.CancelFileChecking();

            Assert.False(File.Exists(untrackedOld));
            Assert.False(File.Exists(ownerGone));
            Assert.True(File.Exists(untrackedNew));
            Assert.True(File.Exists(ownerAlive));
        }
    }
}
