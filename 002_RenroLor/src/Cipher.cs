/*
 * Encrypts text with a public certificate's RSA key and decrypts it with the private key of a PFX
 * certificate, passing ciphertext as Base64 of UTF-8 bytes. LoadCertificates must run before
 * either method, and both keys must be RSACryptoServiceProvider instances or the casts throw.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RenroLor
{
    public class Cipher
    {
        protected X509Certificate2 privateCertificate;
        protected X509Certificate2 publicCertificate;

        protected RSACryptoServiceProvider rsa;

        public void LoadCertificates(byte[] crtData, byte[] keyData)
        {
            publicCertificate  = new X509Certificate2(crtData);
            privateCertificate = new X509Certificate2(keyData, "test");
        }

        public string EncryptMessage(string message)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)publicCertificate.PublicKey.Key;
            byte[] @in = utf8.GetBytes(message);
            // false selects PKCS#1 v1.5 padding instead of OAEP, which limits the UTF-8 message to
            // the key size in bytes minus 11, or 245 bytes for a 2048-bit key; DecryptMessage must
            // use the same padding.
            byte[] @out = rsaProvider.Encrypt(@in, false);  
            return Convert.ToBase64String(@out);
        }

        public string DecryptMessage(string encryptedMessage)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)privateCertificate.PrivateKey;
            byte[] @in = Convert.FromBase64String(encryptedMessage);
            byte[] @out = rsaProvider.Decrypt(@in, false);
            return utf8.GetString(@out);
        }
    }
}
