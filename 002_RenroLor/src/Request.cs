using System;
using System.Collections;
using System.IO;

using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

namespace RenroLor
{
    /// <summary>
    /// Generates a 2048-bit RSA key pair on first use and builds a PKCS#10 request signed with
    /// SHA256withRSA.
    /// </summary>
    public class Request
    {
        private const int KEY_LENGTH = 2048;
        private const string SIGNATURE_ALGORITHM = "SHA256withRSA";

        private AsymmetricCipherKeyPair pair;
        private Pkcs10CertificationRequest request;

        /// <summary>
        /// Set seed for crypto
        /// </summary>
        public byte[] Seed { get; set; }

        /// <summary>
        /// Create request for key sign 
        /// </summary>
        /// <param name="email">E-mail address used as subject</param>
        public void CreatePkcs10Request(string email)
        {
            // Hashtable key order is not defined, so the order of CN and E in the subject may
            // vary.
            IDictionary attrs = new System.Collections.Hashtable();
            attrs.Add(X509Name.CN, email);
            attrs.Add(X509Name.EmailAddress, email);
            X509Name subject = new X509Name(new ArrayList(attrs.Keys), attrs);

            CreatePkcs10Request(subject);
        }

        /// <summary>
        /// Create request for key sign 
        /// </summary>
        /// <param name="subject">Type of X509Name</param>
        public void CreatePkcs10Request(X509Name subject)
        {
            if (pair == null)
            {
                GenerateKeyPair();
            }

            if (pair == null)
            {
                throw new ArgumentException("Request.CreatePkcs10Request(...): pair is null", "subject");
            }

            request = new Pkcs10CertificationRequest(
                    SIGNATURE_ALGORITHM, subject, pair.Public, null, pair.Private);
        }

        /// <summary>
        /// Return request for PKCS#10 as string
        /// </summary>
        /// <returns>Return string representation of request PKCS#10</returns>
        public string GetRequestString()
        {
            // Throws NullReferenceException if CreatePkcs10Request has not been called. The Base64
            // text is wrapped at 64 characters per line, as PEM requires.
            var val = request.GetEncoded();
            var x = SplitToChunk(Convert.ToBase64String(val), 64);
            x = "-----BEGIN CERTIFICATE REQUEST-----\n" + x + "-----END CERTIFICATE REQUEST-----";
            return x;
        }

        public AsymmetricKeyEntry GetPrivateKey()
        {
            return new AsymmetricKeyEntry(pair.Private);
        }

        public string GetPrivateKeyString()
        {
            StringWriter w = new StringWriter();
            PemWriter pm = new PemWriter(w);
            pm.WriteObject(pair.Private);
            pm.Writer.Flush();
            return w.ToString();
        }

        public AsymmetricKeyEntry GetPublicKey()
        {
            return new AsymmetricKeyEntry(pair.Public);
        }

        private void GenerateKeyPair()
        {
            IAsymmetricCipherKeyPairGenerator keyPairGen =
                    GeneratorUtilities.GetKeyPairGenerator("RSA");

            // fresh randomness for every request; a seed value only adds to it
            SecureRandom random = new SecureRandom();
            if (Seed != null) random.SetSeed(Seed);
            RsaKeyGenerationParameters paramsRsa =
                       new RsaKeyGenerationParameters(Org.BouncyCastle.Math.BigInteger.ValueOf(0x10001),
                               random, KEY_LENGTH, 25);

            // initialization of generator of key pair
            keyPairGen.Init(paramsRsa);

            pair = keyPairGen.GenerateKeyPair();
        }

        /// <summary>
        /// Split string to chunk
        /// </summary>
        /// <param name="inStr">String with undone chunk string</param>
        /// <param name="chunkSize">Size of chunk to split string</param>
        /// <returns>Return data splitted to lines with size of chunk (param: chunkSize)</returns>
        private static string SplitToChunk(string inStr, int chunkSize)
        {
            string outStr = "";
            int len = inStr.Length;

            for (int i = 0; i < len; i += chunkSize)
            {
                // The last chunk is shortened, so a 100-character input becomes a 64-character
                // line and a 36-character line, each ending in "\n".
                if (i + chunkSize > len) chunkSize = len - i;
                outStr = outStr + inStr.Substring(i, chunkSize) + "\n";
            }

            return outStr;
        }
    }
}
