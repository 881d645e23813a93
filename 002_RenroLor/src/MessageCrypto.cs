/*
 * Signs, verifies, encrypts and decrypts byte messages with X.509 certificates. SignMsg and
 * VerifyMsg create and check CMS SignedData with the content embedded, while EncryptMsg and
 * DecryptMsg wrap and unwrap CMS EnvelopedData. The public Encrypt and Decrypt pair use a
 * MsgStruct container in which one symmetric key, wrapped with RSA PKCS#1 once per recipient
 * certificate, protects a single ciphertext. The private overloads pack a wrapped key, an IV and
 * ciphertext into one array for a single RSA key; each pair reads only what its own counterpart
 * writes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

namespace RenroLor
{
    public class MessageCrypto
    {
        const string ENCRYPT_ALGORITHM = "RSA_DES_EDE3_CBC";
        /// <summary>
        /// Passed to Oid as a friendly name, which resolves to the SHA-1 digest identifier.
        /// </summary>
        const string SIGN_ALGORITHM = "SHA1";

        public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert)
        {
            ContentInfo contentInfo = new ContentInfo(msg);
            // SignedCms is built without the detached flag, so the content is embedded in the
            // encoded output.
            SignedCms signedCms = new SignedCms(contentInfo);
            CmsSigner cmsSigner = new CmsSigner(signerCert)
            {
                DigestAlgorithm = new Oid(SIGN_ALGORITHM)
            };
            // false is the silent flag, which lets the key provider show a prompt such as a token
            // PIN dialog.
            signedCms.ComputeSignature(cmsSigner, false);
            return signedCms.Encode();
        }

        public static byte[] VerifyMsg(byte[] encodedSignedCms, X509Certificate2 signerCert)
        {
            X509Certificate2Collection certificateCollection =
    new X509Certificate2Collection(){signerCert};

            SignedCms signedCms = new SignedCms();
            signedCms.Decode(encodedSignedCms);
            // signerCert is offered as an extra store for messages that carry no certificate, and
            // true checks only the signature, with no chain or revocation validation.
            signedCms.CheckSignature(certificateCollection, true);
            //the signature is checked with the certificate that the message carries: it must be the signer's
            if (signedCms.SignerInfos.Cast<SignerInfo>().Any(s => s.Certificate != null && s.Certificate.Thumbprint != signerCert.Thumbprint))
                throw new CryptographicException("The message is not signed by " + signerCert.Subject);

            // Returning the content works because SignMsg embeds it.
            return signedCms.ContentInfo.Content;
        }

        public static byte[] EncryptMsg(byte[] msg, X509Certificate2Collection recipientCerts)
        {
            ContentInfo contentInfo = new ContentInfo(msg);
            AlgorithmIdentifier encryptionAlgorithm =
                new AlgorithmIdentifier(new Oid(ENCRYPT_ALGORITHM));

            EnvelopedCms envelopedCms = new EnvelopedCms(contentInfo);
            // Each certificate in recipientCerts is identified by its issuer and serial number.
            CmsRecipientCollection recipients =
                new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber, recipientCerts);
            envelopedCms.Encrypt(recipients);
            return envelopedCms.Encode();
        }


        public static byte[] DecryptMsg(byte[] encodedEnvelopedCms,
            X509Certificate2Collection recipientCerts)
        {
            EnvelopedCms envelopedCms = new EnvelopedCms();
            envelopedCms.Decode(encodedEnvelopedCms);
            // recipientCerts is passed as an extra store in which to find the recipient
            // certificate with its private key, along with the user's certificate stores.
            envelopedCms.Decrypt(recipientCerts);

            return envelopedCms.ContentInfo.Content;
        }

        #region МультиКоды
        /// <summary>
        /// Encrypts data once with a new default symmetric algorithm that has a random key and IV.
        /// For each certificate it then wraps that key with the certificate's RSA public key and
        /// stores the wrapped key with the certificate hash and the shared IV. The public key must
        /// be an RSACryptoServiceProvider for the cast to succeed. Errors are logged and then
        /// thrown on.
        /// </summary>
        public static byte[] Encrypt(byte[] data, X509Certificate2Collection recipientCerts)
        {
            try
            {
                var msgStruct = new MsgStruct();
                var algo = SymmetricAlgorithm.Create();
                var enc = algo.CreateEncryptor();
                byte[] dataEnc = enc.TransformFinalBlock(data, 0, data.Length);
                msgStruct.Message = dataEnc;

                var keyEnumerator = recipientCerts.GetEnumerator();

                while (keyEnumerator.MoveNext())
                {
                    var cert = keyEnumerator.Current;

                    var recipient = new MsgRecipientStruct();
                    var enCs = (RSACryptoServiceProvider)cert.PublicKey.Key;
                    var fmt = new RSAPKCS1KeyExchangeFormatter(enCs);
                    byte[] key = fmt.CreateKeyExchange(algo.Key);

                    recipient.CertificateHash = cert.GetCertHashString();
                    recipient.Key = key;
                    recipient.IV = algo.IV;
                    msgStruct.RecipientAdd(recipient);
                }

                return msgStruct.Serialize(false);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Tries certificates in collection order; the first one that has both a matching recipient
        /// hash and a private key decrypts the message, and null means no certificate matched.
        /// </summary>
        public static byte[] Decrypt(byte[] data, X509Certificate2Collection recipientCerts)
        {
            try
            {
                var msgStruct = MsgStruct.Deserialize(data);

                var keyEnumerator = recipientCerts.GetEnumerator();

                while (keyEnumerator.MoveNext())
                {
                    var cert = keyEnumerator.Current;

                    var recipient = msgStruct.GetRecipients().FirstOrDefault(r => r.CertificateHash == cert.GetCertHashString());

                    var key = (RSACryptoServiceProvider)cert.PrivateKey;

                    // A certificate with no recipient entry or no private key is skipped instead
                    // of failing the whole call.
                    if (recipient == null || key == null)
                        continue;

                    // The new instance only fixes the cipher type, since the key and IV come from
                    // the recipient entry, so both sides must resolve SymmetricAlgorithm.Create()
                    // to the same algorithm.
                    var algo = SymmetricAlgorithm.Create();

                    var dfmt = new RSAPKCS1KeyExchangeDeformatter(key);

                    byte[] dkey = recipient.Key;

                    byte[] dkey2 = dfmt.DecryptKeyExchange(dkey);

                    var dec = algo.CreateDecryptor(dkey2, recipient.IV);

                    byte[] outdata = dec.TransformFinalBlock(msgStruct.Message, 0, msgStruct.Message.Length);
                    return outdata;
                }

                return null; //no decrypting
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                throw ex;
            }
        }
        #endregion


        #region Мои коды, не совместимы ни с чем

        /// <summary>
        /// The output layout is [RSA-wrapped key | IV | ciphertext], and Decrypt reads it back by
        /// position.
        /// </summary>
        private static byte[] Encrypt(byte[] input, RSA rsa)
        {
            SymmetricAlgorithm sa = SymmetricAlgorithm.Create();
            ICryptoTransform ct = sa.CreateEncryptor();
            byte[] res1 = ct.TransformFinalBlock(input, 0, input.Length);
            RSAPKCS1KeyExchangeFormatter fmt = new RSAPKCS1KeyExchangeFormatter(rsa);
            byte[] res2 = fmt.CreateKeyExchange(sa.Key);
            byte[] retByte = new byte[res2.Length + sa.IV.Length + res1.Length];
            Buffer.BlockCopy(res2, 0, retByte, 0, res2.Length);
            Buffer.BlockCopy(sa.IV, 0, retByte, res2.Length, sa.IV.Length);
            Buffer.BlockCopy(res1, 0, retByte, res2.Length + sa.IV.Length, res1.Length);
            return retByte;
        }

        private static byte[] Decrypt(byte[] input, RSA rsa)
        {
            SymmetricAlgorithm sa = SymmetricAlgorithm.Create();
            // The wrapped key is as long as the RSA modulus in bytes: a KeySize of 2048 gives
            // 2048>>3 = 256 bytes.
            byte[] tBuf = new byte[rsa.KeySize >> 3];
            Buffer.BlockCopy(input, 0, tBuf, 0, tBuf.Length);
            RSAPKCS1KeyExchangeDeformatter fmt = new RSAPKCS1KeyExchangeDeformatter(rsa);
            byte[] key = fmt.DecryptKeyExchange(tBuf);
            // The IV length comes from a new instance of the default algorithm, which matches what
            // Encrypt wrote.
            byte[] IV = new byte[sa.IV.Length];
            Buffer.BlockCopy(input, tBuf.Length, IV, 0, IV.Length);
            ICryptoTransform ct = sa.CreateDecryptor(key, IV);
            // The ciphertext is everything after the key and IV: with a 256-byte key part, a
            // 16-byte IV and 336 bytes of input, it is 64 bytes starting at offset 272.
            byte[] retByte = ct.TransformFinalBlock(input, tBuf.Length + IV.Length,
                input.Length - (tBuf.Length + IV.Length));
            return retByte;
        }

        #endregion
    }
}
