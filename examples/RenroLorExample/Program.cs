// Example of RenroLor (002) with the software token: imports a key backup (.bac), lists the own
// certificates, encrypts a file to <file>.mtk (the original is wiped and deleted) and decrypts the
// .mtk into an output folder (the .mtk is kept).
using System;
using System.IO;
using RenroLor;

namespace RenroLorExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: mono RenroLorExample.exe <backup.bac> <pin> <file> <output folder>");
                return 1;
            }
            string backup = args[0], pin = args[1], file = args[2], outFolder = args[3];

            Token.SetSw(true);
            Token token = Token.GetInstance();
            Console.WriteLine("token: {0}", Token.IsSw() ? "software" : "hardware");

            TokenError imported = token.ImportPrivateCertificate(null, pin, backup);
            Console.WriteLine("import {0}: {1}", backup, imported);
            token.SetTokenPassword(pin);

            X509Certificate2List certs = token.GetAllPrivateCertificates();
            foreach (X509Certificate2Item cert in certs)
                Console.WriteLine("certificate: {0} serial {1} valid to {2:yyyy-MM-dd}", cert.Email, cert.SerialNumber, cert.NotAfter);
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
