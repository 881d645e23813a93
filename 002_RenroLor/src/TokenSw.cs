/*
 * Implements a software-only token. Key backups live as PKCS#12 records in the local data store
 * (DAL), are unlocked with a PIN supplied through the OnPasswordRequired event, and are cached as
 * a certificate list. Message headers are built by wrapping a fresh triple-DES key with each
 * recipient's RSA public key. GetKeyFromHeader reverses this with the private key read back from
 * the matching backup record, and EncryptRaw and DecryptRaw apply that key to the body. The PIN
 * field and the certificate cache are shared state: changing the PIN or importing a key clears the
 * cache, so the next lookup decrypts the records again.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Pkcs;
using System.IO;
using Org.BouncyCastle.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using RenroLor;

namespace RenroLor
{
    class TokenSw : Token
    {
        /// <summary>
        /// Built in the constructor from the stored license string; GetLicense returns it, and
        /// GetAllPrivateCertificates reads its edition and validity to cap how many certificates it
        /// loads.
        /// </summary>
        private License license;
        public override string SerialNumber { get; protected set; }
        public override bool IsDriverInstalled { get; protected set; }
        /// <summary>
        /// A software token has no device to unplug, so it reports itself as connected on every
        /// read.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return true;
            }
        }
        public override int GetLeftLoginAttempts
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Current PIN. It starts empty, is set by SetTokenPassword or by the wait in
        /// checkTokenSwLogin, and is the password used to open the PKCS#12 backups read in this
        /// class.
        /// </summary>
        private string pin = null;

        /// <summary>
        /// Cache of the certificates decrypted by GetAllPrivateCertificates; null means not loaded
        /// yet. SetTokenPassword and ImportPrivateCertificate reset it so the next call reloads
        /// with the current PIN and key set.
        /// </summary>
        private X509Certificate2List loaded_certs_all = null;

        public TokenSw()
        {
            // The serial comes from machine and user, e.g. machine WS01 and user admin give
            // "SW-WS01-admin"; it is only passed to License.Load, and the SerialNumber property is
            // left unset here.
            string SERIAL = string.Format("SW-{0}-{1}",
                        System.Environment.MachineName, System.Environment.UserName);

            this.pin = string.Empty;
            this.IsDriverInstalled = true;
            
            this.license = new License();
            // getLicenseString yields null if reading the data store failed, so Load can receive
            // null here.
            this.license.Load(this.getLicenseString(), SERIAL);
        }
        public override void SetTokenPassword(string psw)
        {
            this.pin = psw;
            // Certificates cached under the old PIN are dropped so they are decrypted again with
            // the new one.
            this.loaded_certs_all = null;
        }
        public override string GetTokenPassword()
        {
            return this.pin;
        }
        
        /// <summary>
        /// Reports no login regardless of its arguments; PIN handling goes through
        /// checkTokenSwLogin instead.
        /// </summary>
        public override bool IsUserLogged(bool autoLogin = false, bool throwNoPinException = false)
        {
            return false;
        }

        public override License GetLicense()
        {
            return this.license;
        }

        private string getLicenseString()
        {
            string licenseString = null;
            try
            {
                licenseString = DAL.GetInstance().GetLicenseString();
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so construction continues with a null
                // license string.
                Log.Write("GetLicense#799", LogErrorLevel.CriticalError, ex);
            }

            return licenseString;
        }

        internal override void setDisconnect()
        {
        }
        public override bool SaveLicense(string licenseStr)
        {
            return false;
        }
        public override bool NextAttempt()
        {
            return false;
        }
        public override int TokenLogin(string pin)
        {
            return 0;
        }
        /// <summary>
        /// Empty means the data store holds no key records at all; no PIN is needed because the
        /// records are only counted.
        /// </summary>
        public override bool IsEmpty()
        {
            List<RestoreInfoCert> restoreInfoCerts = DAL.GetInstance().GetKeys();
            return (restoreInfoCerts.Count <= 0);
        }
        public override bool UserPasswordRequired()
        {
            return true;
        }
        public override TokenError ImportPrivateCertificate(X509Certificate2Item certificate, string pin, string backupFilename)
        {
            bool ok = false;
            // The backup file supplies serial, email and data. An empty serial is treated as a
            // failed read: nothing is stored and UNKNOWN_ERROR is returned.
            RestoreInfoCert restoreInfo = CertificateManager.GetInstance().LoadBackupCertFromFile(backupFilename);

            if (!string.IsNullOrEmpty(restoreInfo.Serial))
            {
                ok = DAL.GetInstance().InsertKeyToToken(restoreInfo.Serial, restoreInfo.Email, restoreInfo.Data, (int)TokenVersion.SW);
                // Cleared so the newly inserted key appears in the next certificate lookup.
                this.loaded_certs_all = null;
            }

            if (ok)
                return TokenError.OK;
            else
                return TokenError.UNKNOWN_ERROR;
        }
        /// <summary>
        /// Searches the list from GetAllPrivateCertificates, so it may prompt for the PIN and only
        /// sees certificates within the license cap; null for an empty email, no PIN or no match.
        /// </summary>
        public override X509Certificate2Item GetPrivateCertificate(string email)
        {
            if (string.IsNullOrEmpty(email)) return null;
            X509Certificate2List certs = GetAllPrivateCertificates();
            if (certs == null) return null;
            return certs.FirstOrDefault(s => s.IsEmail(email));
        }
        /// <summary>
        /// Works on the stored records without the PIN: emails are compared after both pass through
        /// Lib.GetEmail, and the first match returns true.
        /// </summary>
        public override bool ExistsPrivateCertificate(string email)
        {
            List<RestoreInfoCert> restoreInfoCerts = DAL.GetInstance().GetKeys();

            foreach (RestoreInfoCert restoreInfo in restoreInfoCerts)
            {
                if (Lib.GetEmail(email).Equals(Lib.GetEmail(restoreInfo.Email)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A PIN counts as entered only when non-empty and accepted by CheckPasswordLength, so a
        /// too-short stored PIN is treated like no PIN.
        /// </summary>
        private bool isEnteredPin(string pin)
        {
            if (string.IsNullOrEmpty(pin)) return false;
            return CheckPasswordStrengh.CheckPasswordLength(pin);
        }

        /// <summary>
        /// Returns true at once when a usable PIN is held, and with login false it returns false
        /// without prompting. Otherwise it blocks in waitForPassword; a failed wait leaves the PIN
        /// empty and returns false or throws NoPinException, depending on throwNoPinException.
        /// </summary>
        private bool checkTokenSwLogin(bool login = true, bool throwNoPinException = true)
        {
            if (this.isEnteredPin(this.pin))
            {
                return true;
            }
            if (!login) return false;

            // Without a subscriber nobody can supply a PIN; the wait below then returns empty at
            // once, so the call fails either way.
            if (this.is_OnPasswordRequired_null())
            {
                Log.Write("tokensw:checkTokenSwLogin#130", LogErrorLevel.CriticalError, new Exception("OnPasswordRequired is NULL!"));
                if (throwNoPinException) throw new NoPinException();
            }

            // The PIN field is overwritten with the result, so a cancelled or invalid entry resets
            // it to empty.
            this.pin = this.waitForPassword();
            if (!this.isEnteredPin(this.pin))
            {
                if (throwNoPinException) throw new NoPinException();
                return false;
            }
            return true;
                
        }

        /// <summary>
        /// Raises OnPasswordRequired, then polls the pin field every 400 ms and returns it once
        /// something stores a value there (SetTokenPassword writes that field).
        /// </summary>
        private string waitForPassword()
        {
            String s = String.Empty;
            // If a PIN form is already flagged open with a non-zero window handle, this call
            // returns empty instead of raising a second request; a zero handle means the flag is
            // stale, so it is reset.
            if (Token.FormPinIsOpened)
            {
                if (Token.FormPinHandler == System.IntPtr.Zero)
                    Token.FormPinIsOpened = false;
                else
                    return String.Empty;
            }

            if (!this.is_OnPasswordRequired_null())
            {
                this.call_OnPasswordRequired(this, EventArgs.Empty);
            }
            while (true)
            {
                // A non-empty value that fails the length check ends the wait with an empty
                // result; this happens at once if a short PIN was already stored before the wait
                // began.
                if (!string.IsNullOrEmpty(this.pin))
                {
                    if (!this.isEnteredPin(this.pin))
                        return string.Empty;
                    else
                    {
                        s = this.pin;
                        break;
                    }
                }
                //nobody asks, or the PIN form was closed without a PIN: none will come
                if (this.is_OnPasswordRequired_null() || !Token.FormPinIsOpened)
                    return string.Empty;
                // Blocks the calling thread; the loop ends only on a PIN, a missing subscriber or
                // the form flag dropping.
                Thread.Sleep(400);
            }

            return s;
        }
        /// <summary>
        /// Decodes a stored backup: keyData becomes a Base64 string, which is decoded into PKCS#12
        /// bytes and opened twice with psw, by .NET for the certificate and by BouncyCastle for the
        /// RSA private key. A wrong password or corrupt data makes an open throw, giving a null
        /// certificate.
        /// </summary>
        public static X509Certificate2Item LoadCertFromBackup(byte[] keyData, string psw, out RsaKeyParameters rsa)
        {
            X509Certificate2Item cert = null;
            rsa = null;
            string t = Lib.ByteToString(keyData);
            if (t != null)
            {
                byte[] certData = Convert.FromBase64String(t);
                cert = null;
                try
                {
                    X509Certificate2 x509cert = new X509Certificate2(certData, psw, X509KeyStorageFlags.Exportable);
                    cert = new X509Certificate2Item(x509cert); 
                                       
                    MemoryStream ms = new MemoryStream(certData, false);
                    Pkcs12Store pkcs12Store = new Pkcs12StoreBuilder().Build();
                    pkcs12Store.Load(ms, psw.ToCharArray());
                    String alias = null;
                    // Only the first alias that holds a private key is used; other entries in the
                    // store are ignored.
                    foreach (string aliasEntry in pkcs12Store.Aliases)
                    {
                        if (pkcs12Store.IsKeyEntry(aliasEntry))
                        {
                            alias = aliasEntry;
                            break;
                        }
                    }

                    AsymmetricKeyEntry privKey = pkcs12Store.GetKey(alias);
                    rsa = privKey.Key as RsaKeyParameters;
                }
                catch (Exception)
                {
                    cert = null;
                }
            }
            // Certificates without an email are returned as null, but rsa keeps any key already
            // extracted, and getPrivateKey reads only that out value.
            if (cert != null && string.IsNullOrEmpty(cert.Email))
            {
                cert = null;
            }
            return cert;
        }

        /// <summary>
        /// Returns the cache when present. Otherwise it needs a usable PIN, asking for one without
        /// throwing; when none comes it returns an empty, uncached list, so the next call asks
        /// again.
        /// </summary>
        public override X509Certificate2List GetAllPrivateCertificates()
        {
            if (this.loaded_certs_all != null)
            {
                return this.loaded_certs_all;
            }

            X509Certificate2List certs = new X509Certificate2List();
            List<RestoreInfoCert> restoreInfoCerts = DAL.GetInstance().GetKeys();

            if (!this.checkTokenSwLogin(true, false))
                return certs; //vrati prazdny list

            X509Certificate2Item cert = null;
            int int_counter = 0;
            // Cap on loaded certificates: 3, or 1 for a free edition or an invalid license. With
            // five stored records on a free edition, the loop stops after the first record that
            // decrypts; records that fail to load do not count.
            int int_counter_limit = 3;


            if (this.GetLicense().IsEditionFree() || !this.GetLicense().IsValid())
            {
                int_counter_limit = 1;
            }

            foreach (RestoreInfoCert restoreInfo in restoreInfoCerts)
            {
                RsaKeyParameters r2;
                cert = TokenSw.LoadCertFromBackup(Lib.StringToByte(restoreInfo.Data), this.pin, out r2);

                if (cert == null)
                {
                    continue;
                }

                certs.Add(cert);

                // Pre-increment counts this certificate before the comparison, so a limit of 1
                // stops right after the first addition.
                if (++int_counter >= int_counter_limit)
                    break;
            }

            // The cache is a separate list holding the same items, so callers changing the
            // returned list leave the cache unchanged.
            this.loaded_certs_all = new X509Certificate2List();
            certs.ForEach(s => this.loaded_certs_all.Add(s));


            return certs;
        }

        /// <summary>
        /// Scans stored records whose email matches after Lib.GetEmail and decrypts each with the
        /// current PIN until one yields a key; null when none matches or the PIN fails.
        /// </summary>
        private RsaKeyParameters getPrivateKey(X509Certificate2Item cert)
        {
            RsaKeyParameters key = null;
            List<RestoreInfoCert> restoreInfoCerts = DAL.GetInstance().GetKeys();

            foreach (RestoreInfoCert restoreInfo in restoreInfoCerts)
            {

                if (Lib.GetEmail(restoreInfo.Email).Equals(Lib.GetEmail(cert.Email)))
                {
                    TokenSw.LoadCertFromBackup(Lib.StringToByte(restoreInfo.Data), this.pin, out key);
                    if (key == null) continue;
                    break;
                }
            }
            return key;
        }

        /// <summary>
        /// No separate validity filter is applied; the valid set is the same list
        /// GetAllPrivateCertificates returns.
        /// </summary>
        public override X509Certificate2List GetValidPrivateCertificates()
        {
            return this.GetAllPrivateCertificates();
        }

        public override bool ValidDestroyPassword(string password)
        {
            return false;
        }

        public override void InitToken(string password, bool saveLicense)
        {
        }
        public override void InitToken(string puk_str, string pin_str, bool saveLicense)
        {
        }


        public override void Dispose()
        {
        }

        /// <summary>
        /// Builds the serialized header. A new triple-DES key is returned through symetricKey for
        /// EncryptRaw, and a copy encrypted with each recipient's RSA public key is stored under
        /// that certificate's hash so GetKeyFromHeader can find its entry.
        /// </summary>
        public override byte[] CreateMsgHeader(TypeMsgStruct typeMsg, X509Certificate2List recipientCerts, out byte[] symetricKey, string timeKeyId, byte[] signature = null, bool noReply = false)
        {
            try
            {
                if (recipientCerts.Count == 0)
                {
                    throw new TalkeyException("no keys for encrypt");
                }

                SecureRandom sr = new SecureRandom();
                // A strength of 192 bits makes DesEdeKeyGenerator produce a 24-byte three-key
                // triple-DES key.
                KeyGenerationParameters par = new KeyGenerationParameters(sr, 192);
                DesEdeKeyGenerator keyGen = new DesEdeKeyGenerator();
                keyGen.Init(par);
                symetricKey = keyGen.GenerateKey();


                MsgStruct msgStr = new MsgStruct();
                msgStr.TypeMsg = typeMsg;

                // An empty id leaves TimeKeyId unset, so GetKeyFromHeader will not fetch a time
                // key for this message.
                if (timeKeyId.Length > 0)
                {
                    msgStr.TimeKeyId = timeKeyId;
                }

                //filling recipiets
                foreach (X509Certificate2Item cert in recipientCerts)
                {
                    AsymmetricAlgorithm key = cert.GetCertificate.PublicKey.Key;
                    RSAParameters keyInfo = ((RSA)key).ExportParameters(false);
                    // The .NET key's modulus and exponent are rebuilt as BouncyCastle parameters;
                    // sign 1 reads the big-endian bytes as a positive number.
                    RsaKeyParameters pkparams = new RsaKeyParameters(false, new BigInteger(1, keyInfo.Modulus), new BigInteger(1, keyInfo.Exponent));
                    if (pkparams == null)
                    {
                        continue;
                    }

                    IAsymmetricBlockCipher eng1 = new Pkcs1Encoding(new RsaEngine());

                    eng1.Init(true, pkparams);
                    // PKCS#1 v1.5 wraps the 24-byte key into one RSA block, e.g. 256 bytes for a
                    // 2048-bit key.
                    byte[] encKey = eng1.ProcessBlock(symetricKey, 0, symetricKey.Length);

                    MsgRecipientStruct mrs = new MsgRecipientStruct();
                    // GetCertHashString gives the hex SHA-1 thumbprint; the receiver finds its
                    // entry by computing the same string from its own certificate.
                    mrs.CertificateHash = cert.GetCertificate.GetCertHashString();
                    mrs.Key = encKey;
                    msgStr.RecipientAdd(mrs);
                }

                if (signature != null)
                {
                    msgStr.Signature = signature;
                }

                return msgStr.Serialize();
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so callers still see the failure.
                RenroLor.Log.Write("CreateMsgStructheader#116", LogErrorLevel.Error, ex);
                throw ex;
            }
        }

        public override byte[] CreateSignature(byte[] msg, X509Certificate2Item signerCert)
        {
            return null;
        }

        /// <summary>
        /// Encrypts the body with the header's key using PKCS7-padded triple DES in 8-byte blocks;
        /// a 20-byte message gives 24 bytes, and a 16-byte one also gives 24 because a full padding
        /// block is added.
        /// </summary>
        public override byte[] EncryptRaw(byte[] msg, byte[] symetricKey)
        {
            byte[] ret = null;
            PaddedBufferedBlockCipher encryptCipher = new PaddedBufferedBlockCipher(new DesEdeEngine());
            encryptCipher.Init(true, new KeyParameter(symetricKey));
            
            // ProcessBytes may return null when it outputs no complete block, so an empty array
            // keeps the concatenation with DoFinal's output working.
            ret = encryptCipher.ProcessBytes(msg) ?? new byte[0];
            byte[] tmp = encryptCipher.DoFinal();
            ret = Lib.CombineBytes(ret, tmp);
            
            return ret;
        }

        public override byte[] Decrypt(byte[] data, X509Certificate2List recipientCerts, X509Certificate2Item signerCert, out int signVerify)
        {            
            signVerify = 0;
            return null;
        }

        public override byte[] Decrypt(byte[] data, X509Certificate2List recipientCerts)
        {
            return null;
        }

        /// <summary>
        /// Recovers the body key from a header. A no-reply header returns null with noreply set. A
        /// time key id triggers a fetch whose result goes out through timeKey while the search
        /// below still runs. The first recipient certificate with a matching entry and a loadable
        /// private key decrypts the key; otherwise GetTempKeyFromHeader is used.
        /// </summary>
        public override byte[] GetKeyFromHeader(byte[] data, X509Certificate2List recipientCerts, out byte[] timeKey, out bool noreply, out int closeWindow, out int status)
        {            
            timeKey = null;            
            noreply = false;
            closeWindow = 0;
            status = 0;

            try
            {
                MsgStruct msgStr = MsgStruct.Deserialize(data);
                if (msgStr.IsNoReply())
                {
                    noreply = true;
                    return null;
                }
                if (!string.IsNullOrEmpty(msgStr.TimeKeyId))
                {
                    timeKey = WebConnect.GetTimeKey(msgStr.TimeKeyId, out noreply, out closeWindow, out status);
                    if (noreply)
                    {
                        return null;
                    }
                    // An empty time key becomes a TalkeyException: code 6 when status is 2, code 5
                    // otherwise.
                    if (timeKey.Length == 0)
                    {
                        if (status == 2)
                        {
                            TalkeyException.ThrowMe(6);
                        }
                        else
                        {
                            TalkeyException.ThrowMe(5);
                        }
                    }
                }
                foreach (X509Certificate2Item cert in recipientCerts)
                {
                    // Entries are matched by the same certificate hash string that CreateMsgHeader
                    // stored.
                    MsgRecipientStruct recipient = msgStr.GetRecipients().FirstOrDefault(recip => recip.CertificateHash == cert.GetCertificate.GetCertHashString());
                    if (recipient == null || cert == null)
                    {
                        continue;
                    }

                    // Needs the current PIN; a certificate whose backup cannot be decrypted is
                    // skipped rather than failing the whole header.
                    RsaKeyParameters key = getPrivateKey(cert);
                    if (key == null)
                    {
                        continue;
                    }


                    IAsymmetricBlockCipher eng1 = new Pkcs1Encoding(new RsaEngine());
                    eng1.Init(false, key);

                    byte[] symKey = null;
                    // A padding mismatch during decryption throws, and the catch below logs and
                    // rethrows it.
                    symKey = eng1.ProcessBlock(recipient.Key, 0, recipient.Key.Length);

                    return symKey;
                }
                return this.GetTempKeyFromHeader(data);
            }
            catch (Exception ex)
            {
                RenroLor.Log.Write("GetKeyFromHeader#233", LogErrorLevel.CriticalError, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Chooses the body format by the token's MtkVersion: version 2 and above expect PKCS7
        /// padding. Older versions, or a version-2 body whose padding check fails in DoFinal, are
        /// decrypted again from the start without padding removal.
        /// </summary>
        public override byte[] DecryptRaw(byte[] msg, byte[] symetricKey)
        {
            byte[] ret = null;
            bool mtk2_old = false;

            if (this.MtkVersion >= 2)
            {
                PaddedBufferedBlockCipher encryptCipher = new PaddedBufferedBlockCipher(new DesEdeEngine());
                encryptCipher.Init(false, new KeyParameter(symetricKey));
                ret = encryptCipher.ProcessBytes(msg) ?? new byte[0];
                try
                {
                    byte[] tmp = encryptCipher.DoFinal();
                    ret = RenroLor.Lib.CombineBytes(ret, tmp);
                }
                catch (Exception)
                {
                    mtk2_old = true;
                }
            }

            // The fallback builds a fresh unpadded cipher and replaces ret, discarding the output
            // of the padded attempt; only ProcessBytes is called here, with no DoFinal.
            if (this.MtkVersion < 2 || mtk2_old)
            {
                BufferedBlockCipher encryptCipher = new BufferedBlockCipher(new DesEdeEngine());
                encryptCipher.Init(false, new KeyParameter(symetricKey));
                ret = encryptCipher.ProcessBytes(msg);

            }
            return ret;
        }

        public static bool IsBadPin(int error)
        {
            return true;
        }

    }
}
