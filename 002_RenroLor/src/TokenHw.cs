#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Management;
using Cryptware.NCryptoki;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using System.Resources;
#endregion

namespace RenroLor
{
    /// <summary>
    /// myWellemex hardware token class
    /// </summary>
    public class TokenHw : Token, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Init connected value
        /// </summary>
        internal enum TokenConnected
        {
            /// <summary>
            /// Set by setDisconnect, which runs before every slot scan, when the slot in use
            /// becomes empty, and when no accepted token is found; IsNotConnected reads this state.
            /// </summary>
            Disconnected = 0,
            /// <summary>
            /// Starts in the constructor and lasts until checkToken's first setDisconnect; when the
            /// driver library fails to load, no scan runs and the state stays here.
            /// </summary>
            Initializing = 1,
            /// <summary>
            /// Set only in slotCheck after the token's manufacturer matches the accepted list;
            /// IsConnected and most token operations are gated on this state.
            /// </summary>
            Connected = 2,
        }

        /// <summary>
        /// Passed as the user type to session.Login and SetPin; the values 1 and 0 match the
        /// PKCS#11 user types for the normal user and the security officer.
        /// </summary>
        internal static readonly int TOKEN_PIN_USER = 1;
        /// <summary>
        /// Security-officer type, used by ChangePuk and by InitToken to log in with the PUK before
        /// setting the user PIN.
        /// </summary>
        internal static readonly int TOKEN_PUK_ADMIN = 0;

        /// <summary>
        /// Maximum log in attempts with wrong password
        /// </summary>
        private const int MAX_FAILED_ATTEMPTS = 3;

        /// <summary>
        /// Return values named after PKCS#11 CKR_ codes; they are compared with results from login,
        /// PIN and init calls and are used by the static classifiers below.
        /// </summary>
        private const int CKR_OK = 0x00;
        private const int CKR_GENERAL_ERROR = 0x05;
        private const int CKR_DEVICE_ERROR = 0x30;
        private const int CKR_OPERATION_ACTIVE = 0x90;
        private const int CKR_OPERATION_NOT_INITIALIZED = 0x91;
        private const int CKR_PIN_INCORRECT = 0xA0;
        private const int CKR_SESSION_HANDLE_INVALID = 0xB3;

        #region member vars
        /// <summary>
        /// True, if a OnConnectedTokenError was fired
        /// </summary>
        private bool show_token_error = false;
        /// <summary>
        /// Determines, is token initialized in background
        /// </summary>
        private bool useBackgroundInit = true;
        /// <summary>
        /// SDK manager
        /// </summary>
        private Cryptoki cryptoki = null;
        /// <summary>
        /// Token of Cryptoki class
        /// </summary>
        private Slot slot = null;
        /// <summary>
        /// Manufacturer IDs that slotCheck accepts, chosen in loadDriver by token type and compared
        /// for exact equality with the trimmed ManufacturerID that the token reports.
        /// </summary>
        private string[] manufacturers = null;
        /// <summary>
        /// Status of token connection
        /// </summary>
        private TokenConnected isConnected = TokenConnected.Initializing;
        /// <summary>
        /// init in process
        /// </summary>
        private bool initing = true;
        /// <summary>
        /// myPin or puk
        /// </summary>
        private string pin = null;
        /// <summary>
        /// Token session
        /// </summary>
        private TalkeySession session = null;
        /// <summary>
        /// pass wrong counter
        /// </summary>
        private int leftAttempts = MAX_FAILED_ATTEMPTS;
        /// <summary>
        /// Private certificates of token
        /// </summary>
        private X509Certificate2List privateCertificates = new X509Certificate2List();
        /// <summary>
        /// Token initialization is running
        /// </summary>
        private static bool tokenIniting = false;
        /// <summary>
        /// Licence object
        /// </summary>
        private License license;
        #endregion

        /// <summary>
        /// Set in slotCheck: false only when the token model equals one fixed model string, true
        /// for every other connected model; it is not reset on disconnect.
        /// </summary>
        public bool IsNewModel = false;
        /// <summary>
        /// Filled from the token info in slotCheck together with GetModel; setDisconnect leaves
        /// both values in place, so they keep the last token's data.
        /// </summary>
        public string GetLabel = "";
        public string GetModel = "";

        #region Static functions
        /// <summary>
        /// Determines is bad user PIN from error code
        /// </summary>
        /// <param name="error">Error code</param>
        /// <returns>True, if bad user PIN</returns>
        public static bool IsBadPin(int error)
        {
            // openSessionAndLogin uses this to drop a refused PIN, so the next login asks again
            // rather than reusing it.
            return (error == CKR_PIN_INCORRECT);
        }

        /// <summary>
        /// Determines, does need restart session
        /// </summary>
        /// <param name="error">Error code</param>
        /// <returns>True, if need restart session</returns>
        public static bool NeedRestartSession(int error)
        {
            // True only for the invalid session handle code; every other value, including OK,
            // gives false.
            return (error == CKR_SESSION_HANDLE_INVALID);
        }

        /// <summary>
        /// Determines, does need repeat action
        /// </summary>
        /// <param name="pin_result">Error code</param>
        /// <returns>True, if need repeat action</returns>
        public static bool NeedRepeatAction(int pin_result)
        {
            // Success needs no retry.
            if (pin_result == CKR_OK)
                return false;
            // Device, general and operation-state errors count as retryable; any other code, such
            // as an incorrect PIN, falls through to false.
            if (pin_result == CKR_DEVICE_ERROR ||
                pin_result == CKR_GENERAL_ERROR ||
                pin_result == CKR_OPERATION_ACTIVE ||
                pin_result == CKR_OPERATION_NOT_INITIALIZED ||
                pin_result == CKR_DEVICE_ERROR)
                return true;
            return false;
        }

        /// <summary>
        /// slotCheck uses this to keep one specific code out of the error log; every other code may
        /// be logged.
        /// </summary>
        public static bool CanWriteErrToLog(uint error)
        {
            if (error == 225u)
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Creates message header (not for TimeKey)
        /// </summary>
        /// <param name="typeMsg">Message type</param>
        /// <param name="recipientCerts">List with recipient certificates</param>
        /// <param name="timeKeyId">TimeKeyId</param>
        /// <param name="symetricKeyBytes">out value of IV key (IV some strong key)</param>
        /// <param name="signature">Signature (if use)</param>
        /// <param name="noReply">Determines, is noreply select</param>
        /// <returns>Message header</returns>
        private MsgStruct createMsgStructHeader(TypeMsgStruct typeMsg, 
            X509Certificate2List recipientCerts,
            out byte[] symetricKeyBytes,
            string timeKeyId = "",
            byte[] signature = null, 
            bool noReply = false)
        {
            // Any failure is logged under its own tag and rethrown to the caller.
            try
            {
                // With no recipients, the generated key could be wrapped for no one, so the call
                // stops before a key is created.
                if (recipientCerts.Count == 0)
                {
                    throw new TalkeyException("no keys for encrypt", null, true);
                }

                // The key template has CKA_TOKEN false, so the DES3 key exists only as a session
                // object and is not stored on the token.
                var template = new CryptokiCollection();
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_SECRET_KEY));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_DES3));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_TOKEN, false));
                var symetricKey = session.GenerateKey(Mechanism.DES3_KEY_GEN, template);
                // The raw key value goes back through the out parameter so the caller can encrypt
                // the body with EncryptRaw under the same key.
                symetricKeyBytes = symetricKey.KeyValue;

                MsgStruct msgStruct = new MsgStruct();
                msgStruct.TypeMsg = typeMsg;

                // TimeKeyId and the no-reply flag are recorded only when an id is given; with the
                // default empty id, noReply has no effect.
                if (timeKeyId.Length > 0)
                {
                    msgStruct.TimeKeyId = timeKeyId;
                    if (noReply)
                    {
                        msgStruct.SetNoReply();
                    }
                }

                var recipientNumber = 0;
                // Each recipient gets its own copy of the symmetric key, RSA-encrypted with PKCS#1
                // v1.5 under that recipient's public key and tagged with the certificate hash that
                // GetKeyFromHeader later matches against local certificates.
                foreach (var recipientCert in recipientCerts)
                {
                    // getPublicKey creates a session public-key object from the certificate's
                    // modulus and exponent rather than searching the token.
                    RSAPublicKey publicKey = getPublicKey(recipientCert);
                    byte[] encryptedRecipientKeyBytes = session.Encrypt(Mechanism.RSA_PKCS, publicKey, symetricKey.KeyValue);
                    MsgRecipientStruct recipient = new MsgRecipientStruct();
                    recipient.CertificateHash = recipientCert.GetCertificate.GetCertHashString();
                    recipient.Key = encryptedRecipientKeyBytes;
                    msgStruct.RecipientAdd(recipient);
                }

                if (signature != null)
                {
                    msgStruct.Signature = signature;
                }

                return msgStruct;
            }
            catch (Exception ex)
            {
                Log.Write("CreateMsgStructheader#116", LogErrorLevel.Error, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Creates signature
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="signerCert">Signer certificate</param>
        /// <returns>Signature</returns>
        public override byte[] CreateSignature(byte[] msg, X509Certificate2Item signerCert)
        {
            // With no signer certificate, null is returned and the token is not touched.
            byte[] signedBytes = null;
            if (signerCert != null)
            {
                // Finds the token private key whose modulus and exponent match the certificate's
                // public key; the session must already be logged in, or the private key is not
                // found and an exception is thrown.
                RSAPrivateKey privateKey = getPrivateKey(signerCert);
                if (privateKey == null)
                {
                    throw new TalkeyException("myWellemex key not found", null, saveLog: true);
                }
                // SHA-1 with RSA PKCS#1 v1.5 over the plain message bytes; Decrypt verifies with
                // the same mechanism against the decrypted body.
                signedBytes = session.Sign(Mechanism.SHA1_RSA_PKCS, privateKey, msg);
            }
            return signedBytes;
        }

        /// <summary>
        /// Create message header
        /// </summary>
        /// <param name="typeMsg">Message type</param>
        /// <param name="recipientCerts">List with recipient certificates</param>
        /// <param name="symetricKey">Message encrypted key (for DES3)</param>
        /// <param name="timeKeyId">TimeKeyId</param>
        /// <param name="signature">Signature (if use)</param>
        /// <param name="noReply">Determines, is noreply select</param>
        /// <returns>Message header</returns>
        public override byte[] CreateMsgHeader(TypeMsgStruct typeMsg,
            X509Certificate2List recipientCerts, 
            out byte[] symetricKey,
            string timeKeyId,
            byte[] signature = null,
            bool noReply = false)
        {
            // Only opens the session, without logging in: generating a session key and encrypting
            // with public keys uses no private objects.
            openingSession();
            MsgStruct msgStruct = createMsgStructHeader(typeMsg, recipientCerts, out symetricKey, timeKeyId, signature, noReply);
            // The serialized header is returned, and the symmetric key stays in the out parameter
            // for EncryptRaw.
            return msgStruct.Serialize(false);
        }

        /// <summary>
        /// Encrypt raw data use symetric (DES3) key
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="symetricKeyBytes">Message encrypted key (for DES3)</param>
        /// <returns>Encrypted data</returns>
        public override byte[] EncryptRaw(byte[] msg, byte[] symetricKeyBytes)
        {
            // With no session, null is returned instead of an exception, so callers must check for
            // null.
            if (session == null)
                return null;
            // DES3-ECB works on whole 8-byte blocks, so the body is padded first; DecryptRaw
            // strips this padding for MtkVersion 2 and later.
            msg = Lib.Pkcs5Padding(msg);
            // getSecretKey imports the raw key bytes as a new session DES3 key object for this
            // call.
            SecretKey publicKey = getSecretKey(symetricKeyBytes);
            return session.Encrypt(Mechanism.DES3_ECB, publicKey, msg);
        }

        /// <summary>
        /// Decrypts data
        /// </summary>
        /// <param name="data">Encrypted data</param>
        /// <param name="recipientCerts">List with recipient certificates</param>
        /// <param name="signerCert">Signer certificate</param>
        /// <param name="signVerify">Verification signature</param>
        /// <returns>Decrypted data</returns>
        public override byte[] Decrypt(byte[] data, X509Certificate2List recipientCerts, X509Certificate2Item signerCert, out int signVerify)
        {
            try
            {
                // -1 is what the caller receives when no key is recovered from the header; 0 means
                // no signer was given.
                signVerify = -1;
                // Logs in first because the recipient private keys are visible only in a logged-in
                // session.
                openSessionAndLogin();
                // The time-key outputs are taken here but not used; only the symmetric key matters
                // for decryption.
                byte[] symetricKeyBytes = this.GetKeyFromHeader(data, recipientCerts, out byte[] timeKey, out bool noreply, out int closeWindow, out int status);
                if (symetricKeyBytes != null)
                {
                    // The header is deserialized again to reach the encrypted body and the stored
                    // signature.
                    MsgStruct msg = MsgStruct.Deserialize(data);
                    byte[] decryptedMsgBytes = this.DecryptRaw(msg.Message, symetricKeyBytes);

                    // The signature is checked on the decrypted plaintext, matching
                    // CreateSignature, which signs the plain message.
                    if (signerCert != null)
                    {
                        signVerify = session.Verify(Mechanism.SHA1_RSA_PKCS, getPublicKey(signerCert), decryptedMsgBytes, msg.Signature);
                    }
                    else {
                        signVerify = 0;
                    }
                    return decryptedMsgBytes;
                }
                // Null when the header yields no key, for example for a no-reply message.
                return null;
            }
            catch (Exception ex)
            {
                Log.Write("Token.Decrypt#173", LogErrorLevel.CriticalError, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Decrypts data
        /// </summary>
        /// <param name="data">Encrypted data</param>
        /// <param name="recipientCerts">List with recipient certificates</param>
        /// <returns>Decrypted data</returns>
        public override byte[] Decrypt(byte[] data, X509Certificate2List recipientCerts)
        {
            int signVerify;

            // Passes no signer, so the signature is not checked, and the verify result is
            // discarded.
            return Decrypt(data, recipientCerts, null, out signVerify);
        }

        /// <summary>
        /// Gets decrypted key from header
        /// </summary>
        /// <param name="data">Encrypted data</param>
        /// <param name="recipientCerts">List with recipient certificates</param>
        /// <param name="timeKey">TimeKey</param>
        /// <param name="noreply">Determines, is noreply select</param>
        /// <param name="closeWindow">Result of check timekey</param>
        /// <param name="status">Result of check timekey</param>
        /// <returns>Decrypted key</returns>
        public override byte[] GetKeyFromHeader(byte[] data,
            X509Certificate2List recipientCerts,
            out byte[] timeKey,
            out bool noreply,
            out int closeWindow,
            out int status)
        {
            // The outs are set first so every return path leaves defined values.
            timeKey = null;
            noreply = false;
            closeWindow = 0;
            status = 0;
            try
            {
                MsgStruct msgStruct = MsgStruct.Deserialize(data);
                // A no-reply header returns at once with no key; noreply tells the caller why.
                if (msgStruct.IsNoReply())
                {
                    noreply = true;
                    //dont use TimeKeys
                    return null;
                }
                // A TimeKeyId makes WebConnect.GetTimeKey fetch the time key, which also fills
                // noreply, closeWindow and status.
                if (!string.IsNullOrEmpty(msgStruct.TimeKeyId))
                {
                    timeKey = WebConnect.GetTimeKey(msgStruct.TimeKeyId, out noreply, out closeWindow, out status);
                    if (noreply)
                    {
                        return null;
                    }
                    // An empty time key is an error: status 2 throws exception id 6, and any other
                    // status throws id 5.
                    if (timeKey.Length == 0)
                    {
                        if (status == 2) {
                            TalkeyException.ThrowMe(6, null);
                        } else {
                            TalkeyException.ThrowMe(5, null);
                        }
                    }
                }

                // Login comes after the header checks, so a no-reply message or a failed time-key
                // lookup never prompts for a PIN.
                openSessionAndLogin();

                // For each local certificate, the first header entry with the same certificate
                // hash is taken; certificates without an entry or without a private key on the
                // token are skipped, and the first usable one supplies the key.
                foreach (X509Certificate2Item cert in recipientCerts)
                {
                    MsgRecipientStruct msgRecipientStruct = msgStruct.GetRecipients().FirstOrDefault(recipient => recipient.CertificateHash == cert.GetCertificate.GetCertHashString());
                    if (msgRecipientStruct is null || cert is null)
                    {
                        continue;
                    }
                    RSAPrivateKey privateKey = getPrivateKey(cert);
                    if (privateKey == null)
                    {
                        continue;
                    }
                    // Unwraps the DES3 key with the recipient's RSA private key.
                    byte[] symetricKeyBytes = session.Decrypt(Mechanism.RSA_PKCS, privateKey, msgRecipientStruct.Key);

                    // The unwrapped bytes are imported as a session DES3 key object, and its
                    // KeyValue is returned.
                    CryptokiCollection template = new CryptokiCollection();
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_SECRET_KEY));
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_DES3));
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_TOKEN, false));
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_VALUE, symetricKeyBytes));
                    SecretKey symetricKey = (SecretKey)session.Objects.Create(template);
                    return symetricKey.KeyValue;
                }
                // When no local certificate yields a key, GetTempKeyFromHeader supplies the result
                // instead.
                byte[] symetricK = GetTempKeyFromHeader(data);
                return symetricK;
            }
            catch(Exception ex)
            {
                Log.Write("GetKeyFromHeader#233", LogErrorLevel.CriticalError, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Decrypt raw data use symetric (DES3) key
        /// </summary>
        /// <param name="msg">Encrypted data</param>
        /// <param name="symetricKeyBytes">Symetric key</param>
        /// <returns>Decrypted data</returns>
        public override byte[] DecryptRaw(byte[] msg, byte[] symetricKeyBytes)
        {
            // With no session, null is returned without an exception.
            if (session == null)
                return null;
            SecretKey symetricKey = getSecretKey(symetricKeyBytes);

            // DES3-ECB decrypts under a session key object created from the raw key bytes.
            byte[] decryptedMsgBytes = session.Decrypt(Mechanism.DES3_ECB, symetricKey, msg);
            //older message versions carry no padding
            if (MtkVersion >= 2)
            {
                // The last byte is read as the PKCS#5 pad length: a 16-byte result ending in 0x03
                // is cut to 13 bytes, and a value above 8 is treated as no padding and left in
                // place.
                int padding = decryptedMsgBytes[decryptedMsgBytes.Length - 1];
                if (padding <= 8)
                    Array.Resize(ref decryptedMsgBytes, decryptedMsgBytes.Length - padding);
            }

            return decryptedMsgBytes;
        }

        /// <summary>
        /// Gets SecretKey of token for encrypt/descrypt
        /// </summary>
        /// <param name="key">Key [des3]</param>
        /// <returns>SecretKey of token</returns>
        private SecretKey getSecretKey(byte[] key)
        {
            // Every call creates a new session key object (CKA_TOKEN false) from the raw bytes;
            // nothing is cached, so encrypt and decrypt each import their own copy.
            CryptokiCollection template = new CryptokiCollection();
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_SECRET_KEY));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_DES3));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_TOKEN, false));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_VALUE, key));
            SecretKey decryptskey = (SecretKey)session.Objects.Create(template);
            return decryptskey;
        }

        /// <summary>
        /// Imports private certificate to token
        /// [myWellemex]
        /// </summary>
        /// <param name="certificate">Certificate</param>
        /// <param name="pin">Password</param>
        /// <param name="backupFilename">Backup filename</param>
        /// <returns>Error code of operation</returns>
        public override TokenError ImportPrivateCertificate(X509Certificate2Item certificate, string pin, string backupFilename)
        {
            // The PIN is stored first, even when an early return follows, so openSessionAndLogin
            // can log in with it and does not need to raise the password prompt.
            this.pin = pin;

            X509Certificate2 cert = certificate.GetCertificate;
            // Only a certificate that carries its private key can be imported, because the key
            // material itself is written to the token.
            if (!cert.HasPrivateKey)
                return TokenError.CERT_HAS_NO_PRIVATE_KEY;

            // Without a loaded driver or a connected token, nothing is written.
            if (!IsDriverInstalled || !IsConnected)
            {
                return TokenError.TOKEN_IS_NOT_CONNECTED;
            }

            // Private keys are found only once logged in.
            openSessionAndLogin();

            // A private key that already exists with the same modulus and exponent stops the
            // import with KEY_ALREADY_EXISTS.
            if (keyExists(certificate))
            {
                return TokenError.KEY_ALREADY_EXISTS;
            }

            // Removes leftover key and certificate objects with the same CKA_ID, the certificate
            // serial number, so the import does not add a second pair.
            deleteKey(certificate);

            try
            {
                // A non-RSA private key skips the block and ends as UNKNOWN_ERROR.
                AsymmetricAlgorithm glob = cert.PrivateKey;
                if (glob is System.Security.Cryptography.RSA keyCsp)
                {
                    // Exports the full private parameters; a key that cannot be exported throws
                    // here, and that is caught and reported as UNKNOWN_ERROR.
                    RSAParameters privKey = keyCsp.ExportParameters(true);

                    // Persistent, private and non-modifiable RSA key object; CKA_ID holds the
                    // serial number so deleteKey can find it, and the CRT values P, Q, DP, DQ and
                    // InverseQ are stored with the exponents.
                    var privateKeyTemplate = new CryptokiCollection();
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_RSA));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_SUBJECT, cert.SubjectName.RawData));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_ID, cert.SerialNumber));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_LABEL, cert.GetNameInfo(X509NameType.DnsName, false)));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_TOKEN, true));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_MODULUS, privKey.Modulus));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_PUBLIC_EXPONENT, privKey.Exponent));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_PRIVATE_EXPONENT, privKey.D));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_PRIME_1, privKey.P));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_PRIME_2, privKey.Q));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_EXPONENT_1, privKey.DP));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_EXPONENT_2, privKey.DQ));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_COEFFICIENT, privKey.InverseQ));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_PRIVATE, true));
                    privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_MODIFIABLE, false));
                    CryptokiObject privateKey = session.Objects.Create(privateKeyTemplate);

                    // Certificate object with the same CKA_ID, subject and label, so the key and
                    // the certificate pair up by ID.
                    var certTemplate = new CryptokiCollection();
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_CERTIFICATE));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_CERTIFICATE_TYPE, CK_CERTIFICATE_TYPE.CKC_X_509));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_SUBJECT, cert.SubjectName.RawData));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_ISSUER, cert.Issuer));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_ID, cert.SerialNumber));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_LABEL, cert.GetNameInfo(X509NameType.DnsName, false)));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_TOKEN, true));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_VALUE, cert.RawData));
                    certTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_MODIFIABLE, false));

                    CryptokiObject publicKey = session.Objects.Create(certTemplate);

                    // The cached list is rebuilt so GetPrivateCertificate sees the new certificate
                    // at once.
                    clearPrivateCertificates();
                    loadPrivateCertificates();

                    return TokenError.OK;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as UNKNOWN_ERROR rather than rethrown.
                Log.Write("ImportPrivateCertificate", LogErrorLevel.CriticalError, ex);
            }
            // Reached for non-RSA keys and after any exception.
            return TokenError.UNKNOWN_ERROR;
        }
        /// <summary>
        /// Gets the private certificate
        /// </summary>
        /// <param name="email">Email of account</param>
        /// <returns>X509Certificate2Item instance</returns>
        public override X509Certificate2Item GetPrivateCertificate(string email)
        {
            // Opens the session so that a certificate load can read token objects.
            openingSession();
            X509Certificate2Item validCert = null;
            // With a missing slot or an empty email, the call is logged at debug level and returns
            // null.
            if (slot == null || string.IsNullOrEmpty(email))
            {
                Log.Write("Token:GetPrivateCertificate#843", LogErrorLevel.DebugError, 
                    "Slot={0}, Email={1}", LibDebug.GetObjectAsString(slot, "[null]"), email);
                return validCert;
            }
            // The connection check reads the shared Token.GetInstance object rather than this
            // object's own state field.
            if (Token.GetInstance(true, true).IsConnected)
            {
                // Loads the list only while it is empty; after that, the cached list is used until
                // a reload.
                if (privateCertificates.Count == 0)
                {
                    loadPrivateCertificates();
                }
                // Starts at DateTime's default value, the earliest date, so any real expiry is
                // later; among certificates with the same normalised email, the latest NotAfter
                // wins, and on a tie the first one found is kept.
                var notAfter = new DateTime();
                email = Lib.GetEmail(email);
                foreach (X509Certificate2Item cert in privateCertificates)
                {
                    if (Lib.GetEmail(cert.Email) == email)
                    {
                        if (cert.NotAfter.CompareTo(notAfter) > 0)
                        {
                            notAfter = cert.NotAfter;
                            validCert = cert;
                        }
                    }
                }
            }
            return validCert;
        }

        /// <summary>
        /// Determined, if private certitifcate exists
        /// Checks only existing in initial private certs list!
        /// </summary>
        /// <param name="email">Email of account</param>
        /// <returns>True, if private certitifcate exists</returns>
        public override bool ExistsPrivateCertificate(string email)
        {
            // Goes through GetPrivateCertificate, so it can open a session and load the
            // certificate list as a side effect.
            X509Certificate2Item cert = GetPrivateCertificate(email);
            return cert != null;
        }

        /// <summary>
        /// Gets all private certificates list
        /// </summary>
        /// <returns>X509Certificate2List with private certs</returns>
        public override X509Certificate2List GetAllPrivateCertificates()
        {
            // Loads only when a slot exists and the cache is empty.
            openingSession();
            if (slot != null && privateCertificates.Count == 0)
            {
                loadPrivateCertificates();
            }
            // Returns the cached list object itself: a reload puts a new list in the field, while
            // clearPrivateCertificates empties the object callers may be holding.
            return this.privateCertificates;
        }

        /// <summary>
        /// Gets all private and valid certificates list
        /// </summary>
        /// <returns>X509Certificate2List with valid private certs</returns>
        public override X509Certificate2List GetValidPrivateCertificates()
        {
            // Behaves like GetAllPrivateCertificates; the list holds only certificates that passed
            // verifyCertificate at load time, and no expiry date is checked here.
            openingSession();
            if (slot != null && privateCertificates.Count == 0)
            {
                loadPrivateCertificates();
            }
            return this.privateCertificates;
        }

        /// <summary>
        /// Loads private certificates to privateCertificates list
        /// </summary>
        private void loadPrivateCertificates()
        {
            // Built as a new list and assigned at the end, so when the token is not connected the
            // cache becomes empty.
            X509Certificate2List privCertList = new X509Certificate2List();
            if (IsConnected)
            {
                var template = new CryptokiCollection();
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_CERTIFICATE));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CERTIFICATE_TYPE, CK_CERTIFICATE_TYPE.CKC_X_509));

                CryptokiCollection collection = null;

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                bool findCompleted = false;
                Exception exLast = null;
                // Up to five tries, sleeping 50 + i*50 ms after each failure (50, 100, 150, 200,
                // then 250 ms) and collecting each message in sb; the first success breaks out of
                // the loop.
                for(var i = 0; i < 5; i++)
                {
                    try
                    {
                        // At most 100 certificate objects are read from the token.
                        collection = getSession().Objects.Find(template, 100);
                        findCompleted = true;
                    }
                    catch (Exception ex)
                    {
                        exLast = ex;
                        Thread.Sleep(50 + (i * 50));
                        sb.AppendFormat("i={0}: {1}, ", i, ex.Message);
                        continue;
                    }
                    break;
                }

                // After five failures the session is closed so the next call opens a fresh one,
                // the failure is logged, and the token error event fires at most once until
                // slotCheck resets show_token_error.
                if (!findCompleted)
                {
                    closeSession();
                    Exception exEx = new Exception("loadPrivateCertificates#966: " + sb.ToString(), exLast);
                    Log.Write("loadPrivateCertificates#951", LogErrorLevel.CriticalError, exEx);
                    if (!show_token_error && exLast != null)
                    {
                        if (!is_OnConnectedTokenError_null())
                        {
                            var wellemexExceptions = new TalkeyExceptions();
                            wellemexExceptions.Add(exLast);
                            show_token_error = true;
                            call_OnConnectedTokenError(wellemexExceptions, new EventArgs());
                        }
                    }
                    // Empties the list object already in the field and returns, so the field keeps
                    // that now-empty object rather than the new list.
                    clearPrivateCertificates();
                    return;
                }

                // Each found object is converted; a conversion failure is logged at debug level
                // and that certificate is skipped, and so is one that verifyCertificate rejects.
                foreach (CryptokiObject co in collection)
                {
                    Cryptware.NCryptoki.X509Certificate certObject = (Cryptware.NCryptoki.X509Certificate)co;
                    X509Certificate2Item cert2 = null;
                    try
                    {
                        cert2 = new X509Certificate2Item(Cryptware.NCryptoki.Utils.ConvertCertificate(certObject));
                    }
                    catch (Exception ex)
                    {
                        Log.Write("loadPrivateCertificates#254", LogErrorLevel.DebugError, ex);
                    }
                    if (cert2 != null && verifyCertificate(cert2))
                    {
                        privCertList.Add(cert2);
                    }
                }
                
            }

            // Replaces the cache with the filtered list.
            this.privateCertificates = privCertList;
        }

        /// <summary>
        /// Verifies certificate against installed public certificates
        /// </summary>
        /// <param name="certificate">Private certificate</param>
        /// <returns>True, if ok</returns>
        private bool verifyCertificate(X509Certificate2Item certificate)
        {
            try
            {
                // The result depends only on whether fetching and wrapping the installed user
                // certificate for the same email throws; any exception, such as none being found,
                // gives false.
                X509Certificate2Item pubCertificate = new X509Certificate2Item(CertificateManager.GetInstance().GetUserCertificate(certificate.Email));
                return true;
            }
            catch (Exception cannotFound)
            {
                Log.Write("verifyCertificate#274", LogErrorLevel.DebugError, cannotFound);
                return false;
            }
        }

        /// <summary>
        /// Determines is key exists
        /// </summary>
        /// <param name="cert">Certificate</param>
        /// <returns>Return true if Key exists</returns>
        private bool keyExists(X509Certificate2Item cert)
        {
            // The lookup goes by the certificate's public modulus and exponent, so it needs a
            // logged-in session to see private keys.
            RSAPrivateKey privateKey = getPrivateKey(cert);
            return privateKey != null ? true : false;
        }

        /// <summary>
        /// Delete key from Token
        /// </summary>
        /// <param name="cert">Certificate for delete</param>
        /// <returns>True, if slot exists</returns>
        private bool deleteKey(X509Certificate2Item cert)
        {
            // Logs in because private key objects are found and destroyed only in a logged-in
            // session.
            openSessionAndLogin();
            if (slot == null)
            {
                Log.Write("Token.DeleteKey: slot is null", LogErrorLevel.Warning, (Exception)null);
                return false;
            }
            // Destroys up to ten RSA private keys and then up to ten X.509 certificate objects
            // whose CKA_ID equals the certificate serial number, the same ID that
            // ImportPrivateCertificate writes.
            var template = new CryptokiCollection();
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_RSA));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_ID, cert.GetCertificate.SerialNumber));
            var collection = session.Objects.Find(template, 10);
            foreach (CryptokiObject co in collection)
            {
                session.Objects.Destroy(co);
            }

            template = new CryptokiCollection();
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_CERTIFICATE));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CERTIFICATE_TYPE, CK_CERTIFICATE_TYPE.CKC_X_509));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_ID, cert.GetCertificate.SerialNumber));
            collection = session.Objects.Find(template, 10);
            foreach (CryptokiObject co in collection)
            {
                session.Objects.Destroy(co);
            }
            // True whenever a slot exists, even if no matching objects were found.
            return true;
        }

        /// <summary>
        /// Gets private key
        /// </summary>
        /// <param name="cert">X509Certificate2Item instance</param>
        /// <returns>RSA private key</returns>
        private RSAPrivateKey getPrivateKey(X509Certificate2Item cert)
        {
            // The key is identified by the public modulus and exponent from the certificate, not
            // by CKA_ID; a certificate whose key is not RSA fails the cast.
            AsymmetricAlgorithm algo = cert.GetCertificate.PublicKey.Key;
            RSAParameters pbk = ((RSA)algo).ExportParameters(false);

            var privateKeyTemplate = new CryptokiCollection();
            privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
            privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_RSA));
            privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_PUBLIC_EXPONENT, pbk.Exponent));
            privateKeyTemplate.Add(new ObjectAttribute(CryptokiAttribute.CKA_MODULUS, pbk.Modulus));
            // getSession opens a session if needed; at most one match is read, and none gives
            // null.
            CryptokiCollection pkCollectionFind = getSession().Objects.Find(privateKeyTemplate, 1);
            if (pkCollectionFind.Count == 0)
            {
                return null;
            }

            return (RSAPrivateKey)pkCollectionFind[0];
        }

        /// <summary>
        /// Gets public key
        /// </summary>
        /// <param name="cert">X509Certificate2Item instance</param>
        /// <returns>RSA public key</returns>
        private RSAPublicKey getPublicKey(X509Certificate2Item cert)
        {
            AsymmetricAlgorithm algo = cert.GetCertificate.PublicKey.Key;
            RSAParameters pbk = ((RSA)algo).ExportParameters(false);

            // Rather than searching the token, a new public-key object is created from the
            // certificate's modulus and exponent; each call creates another one.
            var template = new CryptokiCollection();
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_PUBLIC_KEY));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_KEY_TYPE, CKK.CKK_RSA));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_MODULUS, pbk.Modulus));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_PUBLIC_EXPONENT, pbk.Exponent));
            RSAPublicKey publicKey = (RSAPublicKey)getSession().Objects.Create(template);
            return publicKey;
        }

        /// <summary>
        /// Check password for destroy
        /// </summary>
        /// <param name="password">Checked password</param>
        /// <returns>True, if password is OK</returns>
        public override bool ValidDestroyPassword(string password)
        {
            try
            {
                // Reads the data object labelled DPasswd for this application and compares its
                // text with Lib.CreateMD5Hash of the given password; a missing object, an empty
                // value or any exception gives false.
                var template = new CryptokiCollection();
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_DATA));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_LABEL, "DPasswd"));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_APPLICATION, "myWellemex"));
                var passwordCollectionFind = getSession().Objects.Find(template, 1);
                if (passwordCollectionFind.Count == 0)
                {
                    return false;
                }
                Data passwordData = (Data)passwordCollectionFind[0];
                var pswFromToken = Lib.ByteToString(passwordData.DataValue);
                if (string.IsNullOrEmpty(pswFromToken))
                {
                    return false;
                }
                // The comparison is exact and case-sensitive, so the stored text must match
                // CreateMD5Hash's output format.
                return pswFromToken.Equals(Lib.CreateMD5Hash(password));
            }
            catch (Exception ex)
            {
                Log.Write("ValidDestroyPassword#419", LogErrorLevel.CriticalError, ex);
            }
            return false;
        }

        /// <summary>
        /// Last serial number handled by callSerialNumberChanged; it starts empty, so a first
        /// disconnect with an empty serial raises no change.
        /// </summary>
        private string serialNumberLast = string.Empty;
        /// <summary>
        /// Last PIN value reported through OnUserLogged, used to report each change only once.
        /// </summary>
        private string pinLast = string.Empty;

        #region Main private functions
        /// <summary>
        /// Starts initial process of driver
        /// </summary>
        public TokenHw(bool useBackgroundInit)
        {
            // The state starts as initializing; loadDriver then scans the slots, which sets it to
            // disconnected or connected.
            initing = true;
            isConnected = TokenConnected.Initializing;
            // The license object must exist before loadDriver, because slotCheck loads into it
            // during the first scan.
            license = new License();
            loadDriver(useBackgroundInit);
        }

        /// <summary>
        /// Start initial process of driver
        /// </summary>
        private void loadDriver(bool useBackgroundInit)
        {
            Cryptoki.Licensee = "<NCRYPTOKI_LICENSEE>";
            Cryptoki.ProductKey = "<NCRYPTOKI_PRODUCT_KEY>";

            //dll name
            string dllName = "aetpkss1.dll";
            // Default driver library and accepted manufacturers; one token type replaces both with
            // another driver and another manufacturer.
            manufacturers = new string[] { "A.E.T. Europe B.V.", "Giesecke & Devrient GmbH StarSig" };
            if (TOKEN_TYPE == TokenType.SafeNet)
            {
                dllName = "ETOKEN.dll";
                manufacturers = new string[] { "SafeNet, Inc." };
            }

            try
            {
                // If the driver library fails to load, IsDriverInstalled stays false and the
                // method returns, so no scan or event loop starts and the state remains
                // Initializing.
                cryptoki = new Cryptoki(dllName);//Driver Initialization
                IsDriverInstalled = true;
            }
            catch (Exception ex)
            {
                Log.Write("Token#66", LogErrorLevel.CriticalError, ex);
                IsDriverInstalled = false;
                return;
            }

            this.useBackgroundInit = useBackgroundInit;
            // Initialize runs before tokenInit, which queries the slots.
            int result = cryptoki.Initialize();
            tokenInit();
        }

        /// <summary>
        /// Closes sessions and finalizes the driver
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // The shared session is closed first, then all sessions of each active slot when a
                // slot was in use, and the library is finalized last; failures are only logged.
                closeSession();
                int result = 0;
                if (slot != null)
                {
                    foreach (Slot sl in cryptoki.ActiveSlots)
                    {
                        if (sl == null)
                            continue;
                        result = sl.CloseAllSessions();
                    }
                }
                result = cryptoki.Finalize();
            }
            catch (Exception ex)
            {
                Log.Write("Token::Dispose#112", LogErrorLevel.CriticalError, ex);
            }
        }

        /// <summary>
        /// Background worker for the first scan, created only when background initialisation is
        /// chosen.
        /// </summary>
        private BackgroundWorker bgw_token_init;

        /// <summary>
        /// Waits for insert token
        /// </summary>
        private void tokenInit()
        {
            // tokenIniting is static, so while any instance is initializing, another call returns
            // without starting a second scan.
            if (tokenIniting)
                return;
            // Without background init, the slot scan runs on the calling thread and blocks it
            // until checkToken finishes.
            if(!useBackgroundInit)
            {
                tokenInitCore();
            }
            else
            {
                bgw_token_init = new BackgroundWorker();
                bgw_token_init.DoWork += bgw_token_init_DoWork;
                bgw_token_init.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Init token event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void bgw_token_init_DoWork(object sender, DoWorkEventArgs e)
        {
            tokenInitCore();
        }

        /// <summary>
        /// Init token, wait events
        /// </summary>
        private void tokenInitCore()
        {
            // Scans the present slots once, then starts waitForToken on a task without waiting for
            // it; both flags are reset right after the task starts, not when it ends.
            tokenIniting = true;
            //check if there is already a token inserted
            checkToken();

            //waiting for insert
            Task task = Task.Factory.StartNew(() => waitForToken());
            tokenIniting = false;
            initing = false;
        }

        /// <summary>
        /// Init changed values in GUI
        /// </summary>
        /// <param name="name">Changed value</param>
        private void onPropertyChanged(string name)
        {
            // Any property change while not connected drops the stored PIN and closes the session,
            // so a reinserted token needs the PIN again.
            if (!this.IsConnected && !string.IsNullOrEmpty(pin))
            {
                pinClear();
            }
            call_onPropertyChanged(name);
        }

        /// <summary>
        /// Show SerialNumber in GUI
        /// </summary>
        private void callSerialNumberChanged()
        {
            // Acts only on a real change: a new non-empty serial reloads the certificates, an
            // empty one clears them, and the SerialNumber change is then raised.
            if (SerialNumber == serialNumberLast)
                return;
            serialNumberLast = SerialNumber;
            if (!string.IsNullOrEmpty(SerialNumber))
            {
                loadPrivateCertificates();
            }
            else
                clearPrivateCertificates();
            onPropertyChanged("SerialNumber");
        }

        /// <summary>
        /// Call to button "Disable in this machine" in GUI
        /// </summary>
        private void callUserLogged()
        {
            // With no listener, nothing is tracked, so pinLast is not updated either.
            if (is_OnUserLogged_null()) 
                return;

            // Fires only when pin differs from the last reported value; a login and a later
            // pinClear that sets pin to null each fire once.
            if (pinLast == pin)
                return;
            pinLast = pin;
            call_OnUserLogged(this, new EventArgs());
        }
        #endregion

        #region Main public functions
        /// <summary>
        /// Sets user password
        /// </summary>
        /// <param name="psw">String user password</param>
        public override void SetTokenPassword(string psw)
        {
            // Only stores the PIN; waitForPassword polls this field, so setting it ends a pending
            // wait.
            pin = psw;
        }

        /// <summary>
        /// Gets user password
        /// </summary>
        /// <returns>String user password</returns>
        public override string GetTokenPassword()
        {
            // A null PIN is returned as an empty string.
            if (string.IsNullOrEmpty(pin))
                return string.Empty;
            return this.pin;
        }

        /// <summary>
        /// Get wrong attempts counter
        /// </summary>
        public override int GetLeftLoginAttempts
        {
            get
            {
                return leftAttempts;
            }
        }

        /// <summary>
        /// Applied when enter wrong password
        /// </summary>
        /// <returns>True, if attempts are left</returns>
        public override bool NextAttempt()
        {
            // Counts down from three: the first two wrong entries return true and the third
            // returns false; loginSafely and waitForPassword reset the count to three.
            leftAttempts--;
            if (leftAttempts <= 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Physically changes puk 
        /// </summary>
        /// <param name="oldPuk">Old puk</param>
        /// <param name="newPuk">New puk</param>
        /// <returns>Result code</returns>
        public int ChangePuk(string oldPuk, string newPuk)
        {
            // Changes the security-officer PIN, the PUK, through the shared helper.
            return changePin(TOKEN_PUK_ADMIN, oldPuk, newPuk);
        }

        /// <summary>
        /// Physically changes pin 
        /// </summary>
        /// <param name="oldPin">Old pin</param>
        /// <param name="newPin">New pin</param>
        /// <returns>Result code</returns>
        public int ChangePin(string oldPin, string newPin)
        {
            // Changes the normal user PIN through the shared helper.
            return changePin(TOKEN_PIN_USER, oldPin, newPin);
        }

        /// <summary>
        /// Physically changes pass 
        /// </summary>
        /// <param name="type">Type of password (puk or pin)</param>
        /// <param name="oldPin">Old password</param>
        /// <param name="newPin">New password</param>
        /// <returns>Result code</returns>
        private int changePin(int type, string oldPin, string newPin)
        {
            // -1 when the driver is missing or no token is connected; otherwise the token's result
            // code from SetPin.
            int pin_result = -1;
            if (IsDriverInstalled && IsConnected)
            {
                // The session is only opened here, not logged in, before the PIN change.
                if (session == null)
                    openingSession();
                pin_result = session.SetPin(type, Lib.StringToByte(oldPin), Lib.StringToByte(newPin));
            }
            return pin_result;
        }

        /// <summary>
        /// Determines is user logged inside
        /// </summary>
        /// <param name="autoLogin">Tries log if autologin is true</param>
        /// <param name="throwNoPinException">Throw error if autologin is true but pin is empty</param>
        /// <returns>True, if user is logged</returns>
        public override bool IsUserLogged(bool autoLogin = false, bool throwNoPinException = false)
        {
            // An already logged-in session answers at once, without prompting.
            if (session != null && session.IsLoggedIn)
            {
                return true;
            }
            //Log inside if autoLogin is true
            if (!autoLogin)
                return false;
            //logging inside
            openSessionAndLogin(throwNoPinException);
            // After the login attempt, only a logged-in session counts as true.
            return (session != null && session.IsLoggedIn);
        }

        /// <summary>
        /// Get SerialNumber
        /// </summary>
        public override string SerialNumber { get; protected set; }

        /// <summary>
        /// Get TokenCpnnectedResult
        /// </summary>
        public override bool IsConnected {
            get {
                // True only in the Connected state; Initializing counts as not connected.
                return (isConnected == TokenConnected.Connected);
            }
        }

        /// <summary>
        /// Get TokenNotCpnnectedResult
        /// </summary>
        public bool IsNotConnected {
            get {
                return (isConnected == TokenConnected.Disconnected);
            }
        }

        /// <summary>
        /// Get TokenInitializingResult
        /// </summary>
        public bool IsInitializing
        {
            get
            {
                return (isConnected == TokenConnected.Initializing);
            }
        }

        /// <summary>
        /// Token SDK is exists
        /// </summary>
        public override bool IsDriverInstalled { get; protected set; }
        
        /// <summary>
        /// InitToken
        /// </summary>
        /// <param name="puk_str">Puk string</param>
        /// <param name="pin_str">Pin string</param>
        /// <param name="saveLicense">Keep license on token</param>
        public override void InitToken(string puk_str, string pin_str, bool saveLicense)
        {
            // Does nothing when the driver is missing or no token is connected.
            if (IsDriverInstalled && IsConnected)
            {
                byte[] pinArr = Lib.StringToByte(pin_str);
                byte[] pukArr = Lib.StringToByte(puk_str);

                // The license is read before token initialisation, which in PKCS#11 erases the
                // token's objects, so it can be written back afterwards.
                string licenseStr = null;
                if (saveLicense)
                {
                    licenseStr = getLicenseString();
                }

                // pad the label with spaces
                string personMyWellemex = "myWellemex                        ";

                // Open sessions make token initialisation fail, so the shared session is closed;
                // the object stays in the field, and openingSession reopens it later.
                if(session != null)
                {
                    session.Close();
                }

                if (slot == null)
                {
                    throw new TalkeyException("Token slot error", null, true);
                }
                // Initialises the token with the PUK as the security-officer PIN and the padded
                // label.
                int ret = slot.InitToken(pukArr, personMyWellemex);
                if (ret != CKR_OK)
                {
                    throw new TalkeyException("Token init error " + ret.ToString(), null, true);
                }

                openingSession();

                // A security-officer login with the new PUK is needed to set the user PIN.
                ret = session.Login(TOKEN_PUK_ADMIN, pukArr);
                if (ret != CKR_OK)
                {
                    throw new TalkeyException("Token login error " + ret.ToString(), null, true);
                }

                // InitPIN, run as security officer, sets the user PIN.
                ret = session.InitPIN(pinArr);
                if (ret != CKR_OK)
                {
                    throw new TalkeyException("Token PIN error " + ret.ToString(), null, true);
                }
                Log.Debug(ret.ToString());
                // slotCheck reads the slot again so the serial number, license and certificates
                // reflect the fresh token.
                slotCheck(slot);

                // Logs out the security officer before the license is written as the user.
                session.Logout();

                // Writing the license needs a user login, so the new PIN is stored first and
                // SaveLicense logs in with it; the cached license is then reloaded for this
                // serial.
                if (saveLicense && !string.IsNullOrEmpty(licenseStr))
                {
                    pin = pin_str;
                    SaveLicense(licenseStr);
                    license.Load(licenseStr, SerialNumber);
                }
            }
        }

        /// <summary>
        /// Single-password form: the same value becomes both the PUK and the user PIN.
        /// </summary>
        public override void InitToken(string password, bool saveLicense)
        {
            this.InitToken(password, password, saveLicense);
        }

        /// <summary>
        /// Determines, is token no have keys
        /// </summary>
        /// <returns>True, if Token is empty</returns>
        public override bool IsEmpty()
        {
            // With no slot the answer is false, not true, and a warning is logged.
            if (slot == null)
            {
                Log.Write("Token.IsEmpty: slot is null", LogErrorLevel.Warning, (Exception)null);
                return false;
            }
            openingSession();
            // A missing session or object collection counts as empty.
            if(session == null)
                return true;

            var template = new CryptokiCollection();
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_CERTIFICATE));
            template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CERTIFICATE_TYPE, CK_CERTIFICATE_TYPE.CKC_X_509));

            if (session.Objects == null)
                return true;
            // One X.509 certificate object is enough to make the token non-empty.
            CryptokiCollection collection = session.Objects.Find(template, 1);
            if (collection == null)
                return true;
            return collection.Count == 0 ? true : false;
        }

        /// <summary>
        /// Fast check if there is a token connection
        /// </summary>
        /// <returns>False if no any token</returns>
        public static bool IsTokenConnected(bool ignoreWmiCheck = false)
        {
            // With ignoreWmiCheck the answer is true at once; otherwise WMI lists the Plug and
            // Play devices.
            if (ignoreWmiCheck)
                return true;
            bool conn = false;

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
                foreach (ManagementObject device in searcher.Get())
                {
                    string[] hardwareIDs = (string[])device.GetPropertyValue("HardwareID");
                    // Devices with fewer than two hardware IDs cannot match and are skipped.
                    if (hardwareIDs == null || hardwareIDs.Length < 2)
                    {
                        //no problem, have to check next devices
                        continue;
                    }

                    // The first ID must contain the full vendor, product and revision string and
                    // the second the vendor and product pair; the first device matching both ends
                    // the search, and WMI errors are logged and give false.
                    if (hardwareIDs[0].Contains(@"USB\VID_1059&PID_0017&REV_0120") &&
                        hardwareIDs[1].Contains(@"USB\VID_1059&PID_0017"))
                    {
                        conn = true;
                        break;
                    }
                    else
                    {
                        conn = false;
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Token.isTokenConnected", LogErrorLevel.CriticalError, ex);
            }
            return conn;
        }

        /// <summary>
        /// Login inside token
        /// </summary>
        /// <param name="pin">Pin string</param>
        /// <returns>Error code</returns>
        public override int TokenLogin(string pin)
        {
            // Negative codes come from local checks made before the token is touched: -3 no slot,
            // -2 empty PIN, -1 driver missing or not connected; 0 means already logged in, and any
            // other value is the token's login result.
            if (slot == null)
                return -3; //slot is null
            if (string.IsNullOrEmpty(pin))
                return -2; //empty pin
            if (!IsDriverInstalled || !IsConnected)
                return -1; //not authenticated

            if (session == null)
                openingSession();
            session.CheckSession(true);
            if (session.IsLoggedIn)
                return 0; //already authenticated

            return loginSafely(pin);
        }

        /// <summary>
        /// Check password in GUI in SetPinDialog form
        /// </summary>
        /// <param name="pin">String - current password</param>
        /// <returns>True, if password is ok</returns>
        public bool CheckLoggedPin(string pin)
        {
            // Compares with the stored PIN only; the token is not asked.
            if (string.IsNullOrEmpty(pin))
                return false;
            return this.pin == pin;
        }
        #endregion

        #region Internal private functions
        /// <summary>
        /// Enumerate slot list, find token
        /// </summary>
        private void checkToken()
        {
            // Starts from disconnected, which also clears the PIN and session, so a scan that
            // finds nothing leaves that state; the first slot that slotCheck accepts ends the
            // scan.
            setDisconnect();
            try
            {
                SlotList slots = cryptoki.Slots;
                if (slots.Count == 0)
                    return;

                foreach (Slot sl in slots)
                {
                    if (slotCheck(sl))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                setDisconnect();
                Log.Write("checkToken#457", LogErrorLevel.Error, ex);
            }
        }

        /// <summary>
        /// Waits for slot event
        /// return slot info data
        /// </summary>
        private void waitForToken()
        {
            try
            {
                // Blocks in WaitForSlotEvent and checks each slot it reports; the loop ends only
                // through an exception, which marks the token disconnected and clears the static
                // initialising flag.
                while (true)
                {
                    Slot sl = cryptoki.WaitForSlotEvent(0);
                    slotCheck(sl);
                }
            }
            catch (Exception ex)
            {
                setDisconnect();
                Log.Write("WaitForToken#280", LogErrorLevel.CriticalError, ex);
                tokenIniting = false;
            }
        }

        /// <summary>
        /// Check controlled slot info data
        /// </summary>
        /// <param name="sl">Slot info object</param>
        private bool slotCheck(Slot sl)
        {
            // An empty slot disconnects only when it is the slot in use, which also clears the
            // license; other empty slots are ignored.
            if (!sl.IsTokenPresent)
            {
                if (slot != null &&
                    sl.SlotID == slot.SlotID)
                {
                    setDisconnect();
                    license.Clear();
                }
                return false;
            }

            bool tokenConnected = false;
            bool firstError = false;
            var wellemexExceptions = new TalkeyExceptions();
            // Up to five tries to read the token info, waiting 500 ms after each failure and
            // stopping early if the token is removed; a read that succeeds leaves the loop whether
            // or not the manufacturer matches.
            for (int i = 1; i <= 5; i++)
            {
                try
                {
                    string manufacturer = sl.Token.Info.ManufacturerID.Trim();
                    // Exact match after trimming the reported manufacturer ID.
                    if (manufacturers.Any(s => s == manufacturer))
                    {
                        tokenConnected = true;
                        // The state is set before callSerialNumberChanged, because
                        // loadPrivateCertificates loads only while IsConnected is true.
                        isConnected = TokenConnected.Connected;
                        SerialNumber = sl.Token.Info.SerialNumber;
                        GetModel = sl.Token.Info.Model;
                        GetLabel = sl.Token.Info.Label;
                        slot = sl;
                        // The slot is stored first because getSession opens a new session for the
                        // stored slot when none exists; SetSlot is also called on an existing
                        // session.
                        getSession().SetSlot(sl);
                        // Resets the flag so a later certificate load failure can raise the token
                        // error event again.
                        show_token_error = false;
                        // The license read from the token is loaded against this token's serial
                        // number.
                        license.Load(getLicenseString(), SerialNumber);
                        callSerialNumberChanged();//loadPrivateCertificates
                        if (GetModel == "19C40906010D00C0")
                        {
                            IsNewModel = false;
                        }
                        else
                        {
                            IsNewModel = true;
                        }
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // One specific code ends the check quietly with a debug log, without an error
                    // event or a disconnect.
                    uint exHresult = TalkeyException.GetHResult(ex);
                    if (exHresult == 225u)
                    {
                        Log.Write("SlotCheck#673", LogErrorLevel.DebugInfo, ex);
                        return false;
                    }

                    // Every failed try is collected, but only the first error that
                    // CanWriteErrToLog allows is written to the log.
                    wellemexExceptions.Add(ex);
                    if (!firstError)
                    {
                        if (CanWriteErrToLog(exHresult))
                        {
                            Log.Write("SlotCheck#274", LogErrorLevel.Error, ex);
                            firstError = true;
                        }
                    }
                    Thread.Sleep(500);

                    if (!sl.IsTokenPresent)
                    {
                        break;
                    }
                    continue;
                }
                break;
            }
            // Reached only when no try succeeded; any collected error marks the token not
            // connected and raises OnConnectedTokenError with all of them.
            if (wellemexExceptions.Count > 0)
            {
                tokenConnected = false;
                if(!is_OnConnectedTokenError_null())
                    call_OnConnectedTokenError(wellemexExceptions, new EventArgs());
            }
            // A wrong manufacturer, a removed token or failed reads all disconnect.
            if (!tokenConnected)
            {
                setDisconnect();
            }
            // The license is cleared on every path that ends here.
            license.Clear();
            return false;
        }

        /// <summary>
        /// Gets session(TalkeySession instance)
        /// </summary>
        /// <returns>TalkeySession instance</returns>
        /// <see cref="TalkeySession"/>
        private TalkeySession getSession()
        {
            // Reuses the shared session while it has an object collection; otherwise opens one,
            // and session can still be null afterwards if creating it threw.
            if (session != null && session.Objects != null)
                return session;
            openingSession();
            return session;
        }

        /// <summary>
        /// Closes TalkeySession instance
        /// </summary>
        private void closeSession()
        {
            if (session == null)
                return;
            try
            {
                // If Close throws, session stays set and the exception is only logged.
                session.Close();
                session = null;
            }
            catch (Exception ex)
            {
                Log.Write("closeSession#576", LogErrorLevel.DebugError, ex);
            }
        }

        /// <summary>
        /// Opens Wellemex Session if need
        /// </summary>
        /// <returns>True, if OK</returns>
        private bool openingSession()
        {
            try
            {
                // Creates the shared session lazily for the current slot; later calls reuse it,
                // even after the slot changes, and only ask it to open.
                if (session == null)
                {
                    session = new TalkeySession(slot, this);
                }
                return session.OpeningSession();
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, so callers must check session or
                // the result.
                Log.Write("openingSession#765", LogErrorLevel.CriticalError, ex);
                return false;
            }
        }

        /// <summary>
        /// Is need to enter password
        /// </summary>
        /// <returns>True if sessition is logged</returns>
        public override bool UserPasswordRequired()
        {
            // Tries to log in without throwing when no PIN is available; true means the session is
            // logged in afterwards.
            openSessionAndLogin(false);
            return (session != null && session.IsLoggedIn);
        }

        /// <summary>
        /// Opens session with Token
        /// </summary>
        /// <param name="throwNoPinException">Throws exception if no pin</param>
        private void openSessionAndLogin(bool throwNoPinException = true)
        {
            // Does nothing when no slot is set or no token is connected; callers then fail on
            // their own token calls.
            if (slot == null || !IsConnected)
            {
                return;
            }

            if (session == null)
            {
                openingSession();
            }
            else
            {
                session.CheckSession(true);
            }
            // If opening failed and left no session, there is nothing to log into.
            if (session == null)
                return;

            if (!session.IsLoggedIn)
            {
                if (string.IsNullOrEmpty(pin))//if attribute was not initiated with password
                {
                    // Without a prompt handler, the caller gets NoPinException if it asked for
                    // one; otherwise waitForPassword still runs and returns empty at once.
                    if (is_OnPasswordRequired_null())
                    {
                        Log.Write("openSessionAndLogin#860", LogErrorLevel.CriticalError, new Exception("OnPasswordRequired is NULL!"));
                        if (throwNoPinException)
                        {
                            throw new NoPinException();
                        }
                    }
                    // Blocks the calling thread until the PIN form supplies a PIN or closes.
                    pin = waitForPassword();
                    if (!isEnteredPin(pin))//no one password was entered
                    {
                        if (throwNoPinException)
                        {
                            throw new NoPinException();
                        }
                        return;
                    }
                }
                bool firstLogin = false;
                if (!session.IsLoggedIn)
                {
                    // firstLogin is true only for a successful login made here, so OnUserLogged
                    // fires for fresh logins and not for an already logged-in session.
                    int ret = loginSafely(pin);
                    firstLogin = (ret == 0);
                    if (IsBadPin(ret))
                        pin = null; //a refused pin is not tried again
                }

                if (firstLogin)
                    callUserLogged();
            }
        }

        /// <summary>
        /// Logins token
        /// </summary>
        /// <param name="pin">Pin string</param>
        /// <returns>Login result</returns>
        private int loginSafely(string pin)
        {
            int ret = 0;
            // On success the attempt counter is reset to three; failures leave it unchanged.
            ret = session.Login(TOKEN_PIN_USER, Lib.StringToByte(pin));
            if (ret == 0)
            {
                leftAttempts = MAX_FAILED_ATTEMPTS;
            }
            return ret;
        }

        /// <summary>
        /// Waits for insert password 
        /// </summary>
        /// <returns>Pin string</returns>
        private string waitForPassword()
        {
            string ret = string.Empty;
            // If a PIN form is marked open but has no window handle, the flag is reset; if it has
            // a handle, another prompt is in progress and this call returns empty instead of
            // raising a second one.
            if (Token.FormPinIsOpened)
                if (Token.FormPinHandler == IntPtr.Zero)
                    Token.FormPinIsOpened = false;
                else
                    return string.Empty;


            // Raises the prompt with the token object and resets the attempt counter to three.
            if (!is_OnPasswordRequired_null())
            {
                leftAttempts = MAX_FAILED_ATTEMPTS;
                call_OnPasswordRequired(slot.Token, new EventArgs());
            }   

            // Polls every 400 ms until pin is set, for example through SetTokenPassword; a set PIN
            // that fails isEnteredPin gives an empty result.
            while (true)
            {
                if (!string.IsNullOrEmpty(this.pin))
                {
                    if (!isEnteredPin(this.pin))
                        return string.Empty;
                    ret = this.pin;
                    break;
                }
                //nobody asks, or the PIN form was closed without a PIN: none will come
                if (is_OnPasswordRequired_null() || !Token.FormPinIsOpened)
                    return string.Empty;
                System.Threading.Thread.Sleep(400);
                continue;
            }
            return ret;
        }

        /// <summary>
        /// Gets license string from token
        /// </summary>
        private string getLicenseString()
        {
            try
            {
                // Needs only an open session, not a login, because SaveLicense writes the license
                // as a public object (CKA_PRIVATE false).
                if(openingSession() && IsConnected)
                {
                    var template = new CryptokiCollection();
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_DATA));
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_LABEL, "Wellemex"));
                    template.Add(new ObjectAttribute(CryptokiAttribute.CKA_APPLICATION, "myWellemex"));
                    // At most one license object is read, and none gives null.
                    var licenseCollectionFind = getSession().Objects.Find(template, 1);
                    if (licenseCollectionFind.Count == 0)
                    {
                        return null;
                    }
                    Data licenseData = (Data)licenseCollectionFind[0];
                    return Lib.ByteToString(licenseData.DataValue);
                }
            }
            catch (Exception ex)
            {
                Log.Write("GetLicense#799", LogErrorLevel.CriticalError, ex);
            }
            return null;
        }

        /// <summary>
        /// Saves license to token
        /// </summary>
        /// <param name="licenseStr">License string</param>
        /// <returns>True, if no errors</returns>
        public override bool SaveLicense(string licenseStr)
        {
            try
            {
                // Logs in before writing the persistent license object.
                openSessionAndLogin();

                var template = new CryptokiCollection();
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_DATA));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_LABEL, "Wellemex"));
                template.Add(new ObjectAttribute(CryptokiAttribute.CKA_APPLICATION, "myWellemex"));
                // Up to ten old license objects are destroyed before the new one is created, so
                // only one is left.
                var collection = session.Objects.Find(template, 10);
                foreach (CryptokiObject co in collection)
                {
                    session.Objects.Destroy(co);
                }

                // Persistent, public and modifiable, so getLicenseString can read it without a
                // login and later saves can replace it.
                var template3 = new CryptokiCollection();
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_CLASS, CKO.CKO_DATA));
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_LABEL, "Wellemex"));
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_APPLICATION, "myWellemex"));
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_TOKEN, true));
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_PRIVATE, false));
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_MODIFIABLE, true));
                template3.Add(new ObjectAttribute(CryptokiAttribute.CKA_VALUE, licenseStr));
                Data dataObject = (Data)getSession().Objects.Create(template3);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write("SetLicense#840", LogErrorLevel.CriticalError, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns cached instance of license
        /// </summary>
        /// <returns>License instance</returns>
        public override License GetLicense()
        {
            // Returns the cached instance, which slotCheck and InitToken reload and which
            // disconnects clear.
            return license;
        }

        /// <summary>
        /// Clear pass string
        /// </summary>
        private void pinClear()
        {
            // Drops the PIN and closes the session so the token is no longer logged in;
            // callUserLogged then reports the change to a null PIN.
            pin = null;
            if (session != null)
            {
                session.Close();
                session = null;
            }
            callUserLogged();
        }

        /// <summary>
        /// Clears privat certificates list
        /// </summary>
        private void clearPrivateCertificates()
        {
            // Empties the list object in place, so lists already handed out by
            // GetAllPrivateCertificates become empty too.
            if (privateCertificates == null)
                return;
            privateCertificates.Clear();
        }

        /// <summary>
        /// Marks token as disconnected
        /// </summary>
        internal override void setDisconnect()
        {
            // State and serial change first, so callSerialNumberChanged sees an empty serial and
            // clears the certificates, raising SerialNumber only if it was non-empty before.
            isConnected = TokenConnected.Disconnected;
            SerialNumber = string.Empty;
            pinClear();
            callSerialNumberChanged();
        }

        /// <summary>
        /// Checks is enter strong password
        /// </summary>
        /// <param name="pin">Pin string</param>
        /// <returns>True, if pin is acceptable</returns>
        private bool isEnteredPin(string pin)
        {
            // An empty PIN fails; otherwise acceptance depends only on
            // CheckPasswordStrengh.CheckPasswordLength.
            if (string.IsNullOrEmpty(pin))
                return false;

            return CheckPasswordStrengh.CheckPasswordLength(pin);
        }
        #endregion
    }
}
