// Example of RenroLor (002) with the software token: imports a key backup (.bac), lists the own
// certificates, encrypts a file to <file>.mtk (the original is wiped and deleted) and decrypts the
// .mtk into an output folder (the .mtk is kept). With --hw first, the hardware token (PKCS#11; here
// SoftHSM2 through the NCryptoki stand-in) holds the key instead. With --ca, it requests a certificate
// from the CA web service instead and encrypts the file with a time window (ca-example.sh runs it
// against the stand-in in stubs/CaServer).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using RenroLor;

namespace RenroLorExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 5 && args[0] == "--ca")
                return RequestAndEncryptForAWhile(args[1], args[2], args[3], int.Parse(args[4]));
            bool hw = args.Length > 0 && args[0] == "--hw";
            if (hw) args = args.Skip(1).ToArray();
            if (args.Length < 4)
            {
                Console.WriteLine("usage: mono RenroLorExample.exe [--hw] <backup.bac> <pin> <file> <output folder>");
                Console.WriteLine("   or: mono RenroLorExample.exe --ca <email> <pin> <file> <window seconds>");
                return 1;
            }
            string backup = args[0], pin = args[1], file = args[2], outFolder = args[3];

            Token.SetSw(!hw);
            Token token = Token.GetInstance(useBackgroundInit: false);
            Console.WriteLine("token: {0}", Token.IsSw() ? "software" : "hardware");

            // The hardware token takes the key and certificate themselves: the PFX in the backup.
            X509Certificate2Item key;
            try
            {
                key = hw ? new X509Certificate2Item(new X509Certificate2(Convert.FromBase64String(
                    CertificateManager.GetInstance().LoadBackupCertFromFile(backup).Data), pin, X509KeyStorageFlags.Exportable)) : null;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("no certificate (wrong PIN?): {0}", e.Message);
                return 2;
            }
            TokenError imported = token.ImportPrivateCertificate(key, pin, backup);
            Console.WriteLine("import {0}: {1}", backup, imported);
            token.SetTokenPassword(pin);

            X509Certificate2List certs = token.GetAllPrivateCertificates();
            foreach (X509Certificate2Item cert in certs)
                Console.WriteLine("certificate: {0} serial {1} valid to {2:yyyy-MM-dd}", cert.Email, cert.SerialNumber, cert.NotAfter);
            // The hardware token lists only certificates issued by the product's root CA; a key that
            // is already on the token (an earlier run) is used as it is.
            if (hw && certs.Count == 0 && (imported == TokenError.OK || imported == TokenError.KEY_ALREADY_EXISTS))
                certs = new X509Certificate2List { key };
            if (certs.Count == 0)
            {
                Console.WriteLine("no certificate (wrong PIN?)");
                return 2;
            }

            FileCrypting encrypting = new FileCrypting(file, certs);
            encrypting.Encrypt();
            string mtk = encrypting.GetEncryptedFileName;
            Console.WriteLine("encrypted: {0} (container: {1}, original left: {2})", mtk, FileCrypting.IsTalkey(mtk), File.Exists(file));

            Directory.CreateDirectory(outFolder);
            string decrypted = new FileCrypting(mtk, certs, openInFolder: outFolder).Decrypt();
            Console.WriteLine("decrypted: {0}", decrypted);
            return string.IsNullOrEmpty(decrypted) ? 3 : 0;
        }

        /// <summary>
        /// Requests a certificate for the address into the software token (its backup goes next to the
        /// file), then encrypts the file so that it opens only for the given seconds: it is opened
        /// inside the window and refused after it.
        /// </summary>
        static int RequestAndEncryptForAWhile(string email, string pin, string file, int seconds)
        {
            Token.SetSw(true);
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Pkcs12StoreSerializer requested = CertificateStorePkcs11.GetInstance().Request(email, "question", "answer", pin, folder, false);
            Console.WriteLine("requested: serial {0}, valid to {1:yyyy-MM-dd}, backup in {2}", requested.SerialNumber, requested.ValidTo, folder);
            Token token = Token.GetInstance(useBackgroundInit: false);
            token.SetTokenPassword(pin);
            X509Certificate2List certs = token.GetAllPrivateCertificates();

            DateTime end = DateTime.Now.AddSeconds(seconds);
            FileCrypting encrypting = new FileCrypting(file, certs);
            encrypting.SetDecryptTime(DateTime.Now, end, true);
            encrypting.Encrypt();
            string mtk = encrypting.GetEncryptedFileName;
            Console.WriteLine("encrypted: {0}, opens until {1:HH:mm:ss}", mtk, end);
            Console.WriteLine("inside the window: {0}", new FileCrypting(mtk, certs, openInFolder: Directory.CreateDirectory(Path.Combine(folder, "inside")).FullName).Decrypt());
            while (DateTime.Now <= end)
                Thread.Sleep(200);
            try
            {
                new FileCrypting(mtk, certs, openInFolder: Directory.CreateDirectory(Path.Combine(folder, "after")).FullName).Decrypt();
                Console.WriteLine("after the window: opened");
                return 3;
            }
            catch (TalkeyException e)
            {
                Console.WriteLine("after the window: refused (exception code {0})", e.GetExceptionNumber);
                return 0;
            }
        }
    }
}
