// Example of RenroLor (002) with the software token: imports a key backup (.bac), lists the own
// certificates, encrypts a file to <file>.mtk (the original is wiped and deleted) and decrypts the
// .mtk into an output folder (the .mtk is kept). With --hw first, the hardware token (PKCS#11; here
// SoftHSM2 through the NCryptoki stand-in) holds the key instead.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RenroLor;

namespace RenroLorExample
{
    class Program
    {
        static int Main(string[] args)
        {
            bool hw = args.Length > 0 && args[0] == "--hw";
            if (hw) args = args.Skip(1).ToArray();
            if (args.Length < 4)
            {
                Console.WriteLine("usage: mono RenroLorExample.exe [--hw] <backup.bac> <pin> <file> <output folder>");
                return 1;
            }
            string backup = args[0], pin = args[1], file = args[2], outFolder = args[3];

            Token.SetSw(!hw);
            Token token = Token.GetInstance(useBackgroundInit: false);
            Console.WriteLine("token: {0}", Token.IsSw() ? "software" : "hardware");

            // The hardware token takes the key and certificate themselves: the PFX in the backup.
            X509Certificate2Item key = hw ? new X509Certificate2Item(new X509Certificate2(Convert.FromBase64String(
                CertificateManager.GetInstance().LoadBackupCertFromFile(backup).Data), pin, X509KeyStorageFlags.Exportable)) : null;
            TokenError imported = token.ImportPrivateCertificate(key, pin, backup);
            Console.WriteLine("import {0}: {1}", backup, imported);
            token.SetTokenPassword(pin);

            X509Certificate2List certs = token.GetAllPrivateCertificates();
            foreach (X509Certificate2Item cert in certs)
                Console.WriteLine("certificate: {0} serial {1} valid to {2:yyyy-MM-dd}", cert.Email, cert.SerialNumber, cert.NotAfter);
            // The hardware token lists only certificates issued by the product's root CA.
            if (hw && certs.Count == 0 && imported == TokenError.OK)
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
    }
}
