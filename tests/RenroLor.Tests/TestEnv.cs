using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using RenroLor;

// One token instance and one registry per process: the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenroLor.Tests
{
    /// <summary>
    /// The tests' own machine: HOME, TMPDIR and MONO_REGISTRY_PATH come from the runsettings that the
    /// build writes (bin/testenv); this wipes them, makes the data folder and registers the software
    /// token, and makes key backups (.bac holding a PFX with 3DES PBE, which Mono reads).
    /// </summary>
    static class TestEnv
    {
        public const string Pin = "test1234";
        public static readonly string Work;
        public static readonly string AliceBackup;

        static TestEnv()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            if (!home.EndsWith("testenv/home"))
                throw new InvalidOperationException("run with dotnet test: its runsettings set the tests' own HOME");
            string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Work = Path.Combine(Path.GetTempPath(), "work");
            foreach (string dir in new[] { Path.Combine(home, ".local"), Path.Combine(home, ".mono"), Path.Combine(home, ".config"), registry, Work, Path.Combine(Path.GetTempPath(), "myWellemex") })
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(home, ".local", "share", "myWellemex"));
            Directory.CreateDirectory(registry);
            Directory.CreateDirectory(Work);
            Token.SetSw(true);
            AliceBackup = MakeBackup("alice@example.test", Pin);
        }

        /// <summary>Called by each test class's constructor; the static constructor does the work once.</summary>
        public static void Init() { }

        /// <summary>The program that the solution's build put under the repository's folder (e.g. stubs/CaServer).</summary>
        public static string BuiltExe(string folder, string name)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, folder)))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            return Directory.GetFiles(Path.Combine(root, folder, "bin"), name, SearchOption.AllDirectories).First();
        }

        public static string NewFile(string name, byte[] content)
        {
            string path = Path.Combine(Work, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>Self-signed RSA certificate for the address, as a PFX with 3DES for key and certificate.</summary>
        public static byte[] MakePfx(string email, string password, out string serial)
        {
            var random = new SecureRandom();
            var keyGen = new RsaKeyPairGenerator();
            keyGen.Init(new KeyGenerationParameters(random, 1024));
            AsymmetricCipherKeyPair keys = keyGen.GenerateKeyPair();
            var name = new X509Name("CN=" + email + ",E=" + email);
            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            certGen.SetIssuerDN(name);
            certGen.SetSubjectDN(name);
            certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certGen.SetPublicKey(keys.Public);
            X509Certificate cert = certGen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));
            serial = cert.SerialNumber.ToString(16);

            Pkcs12Store store = new Pkcs12StoreBuilder()
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc).Build();
            store.SetKeyEntry(email, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
            var ms = new MemoryStream();
            store.Save(ms, password.ToCharArray(), random);
            return ms.ToArray();
        }

        /// <summary>A key backup file as the product writes it: serial, email and the PFX in Base64.</summary>
        public static string MakeBackup(string email, string password)
        {
            string serial;
            byte[] pfx = MakePfx(email, password, out serial);
            return NewFile(email + ".bac", System.Text.Encoding.UTF8.GetBytes(string.Format(
                "<myWellemexFile><serial>{0}</serial><email>{1}</email><from/><to/><data>{2}</data></myWellemexFile>",
                serial, email, Convert.ToBase64String(pfx))));
        }
    }
}
