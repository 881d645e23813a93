/*
 * Defines the common contract of the hardware and software security tokens and keeps one shared
 * instance of whichever kind the registry selects. GetInstance builds and caches that instance,
 * ReloadInstance and DestroyToken clear it, and static helpers forward to TokenHw or TokenSw by
 * the same registry value. Subclasses raise the declared events through the protected helpers.
 * GetTempKeyFromHeader recovers a message's symmetric key with temporary certificates stored
 * through the data layer, which ImportTempCertificate fills from the server.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto.Parameters;

namespace RenroLor
{
    public abstract class Token
    {
        public enum TokenType
        {
            GD,
            SafeNet
        }
      
        internal enum TokenVersion
        {
            HW,
            SW
        }
        
        /// <summary>
        /// Cached instance returned by GetInstance; it stays the same kind of token until
        /// ReloadInstance or DestroyToken clears it, even if SetSw later changes the registry
        /// value.
        /// </summary>
        private static Token that = null;

        public abstract void SetTokenPassword(string psw);
        public abstract string GetTokenPassword();
        public abstract bool IsUserLogged(bool autoLogin = false, bool throwNoPinException = false);
        public abstract License GetLicense();


        public abstract string SerialNumber
        {
            get;
            protected set;
        }

        public abstract bool IsConnected
        {
            get;
        }
        public abstract bool IsDriverInstalled { get; protected set; }

        internal abstract void setDisconnect();
        public abstract bool SaveLicense(string licenseStr);
        public abstract int GetLeftLoginAttempts
        {
            get;
        }
        public abstract bool NextAttempt();
        public abstract int TokenLogin(string pin);
        public abstract bool IsEmpty();
        public abstract bool UserPasswordRequired();
        public abstract TokenError ImportPrivateCertificate(X509Certificate2Item certificate, string pin, string backupFilename);
        public abstract X509Certificate2Item GetPrivateCertificate(string email);
        public abstract bool ExistsPrivateCertificate(string email);
        public abstract X509Certificate2List GetAllPrivateCertificates();
        public abstract X509Certificate2List GetValidPrivateCertificates();
        public abstract bool ValidDestroyPassword(String password);

        public abstract void InitToken(String password, bool saveLicense);
        public abstract void InitToken(String puk_str, String pin_str, bool saveLicense);
        public abstract void Dispose();
//The returned byte[] contains everything but encrypted msg.
//The encrypted message will be placed below the returned byte[]
        public abstract byte[] CreateMsgHeader(TypeMsgStruct typeMsg, X509Certificate2List recipientCerts, out byte[] symetricKey, string timeKeyId, byte[] signature = null, bool noReply = false);
        public abstract byte[] CreateSignature(byte[] msg, X509Certificate2Item signerCert);
        public abstract byte[] EncryptRaw(byte[] msg, byte[] symetricKey);
        public abstract byte[] Decrypt(byte[] data, X509Certificate2List recipientCerts, X509Certificate2Item signerCert, out int signVerify);
        public abstract byte[] Decrypt(byte[] data, X509Certificate2List recipientCerts);
        /// <summary>
        /// Extrai a chave simetrica a partir do header.
        /// Extrai a chave temporal sem encriptar
        /// </summary>
        /// <param name="data">Dados a desencriptar</param>
        /// <param name="timeKey">Chave temporal a ser extraída</param>
        /// <returns></returns>
        public abstract byte[] GetKeyFromHeader(byte[] data, X509Certificate2List recipientCerts, out byte[] timeKey, out bool noreply, out int closeWindow, out int status);

        public abstract byte[] DecryptRaw(byte[] msg, byte[] symetricKey);

        public int MtkVersion { get; set; }


        /// <summary>
        /// With the registry value unchanged between the two checks, exactly one branch runs
        /// because IsHw is the negation of IsSw; later calls return the cached object without
        /// reading the registry.
        /// </summary>
        public static Token GetInstance(bool useBackgroundInit = true, bool loadDriver = true)
        {
            if (that != null)
            {
                    return that;
            }

            if (IsHw())
            {
                that = new TokenHw(useBackgroundInit);
            }

            if (IsSw())
            {
                that = new TokenSw();
            }
                   
            return that;
        }

        public static Token ReloadInstance(bool useBackgroundInit = true)
        {
            // Drops the cached instance without calling Dispose, unlike DestroyToken, and builds a
            // new one with loadDriver left at its default.
            that = null;
            return GetInstance(useBackgroundInit);
        }

        public event EventHandler OnPasswordRequired;
        public event EventHandler OnUserLogged;
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler OnConnectedTokenError;

        /// <summary>
        /// Only this helper checks for subscribers itself; the call_ helpers below invoke their
        /// event directly and throw NullReferenceException when nothing is attached, so subclasses
        /// check the matching is_..._null method first.
        /// </summary>
        protected void call_onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                 PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        protected bool is_OnPasswordRequired_null()
        {
            return (OnPasswordRequired == null);
        }

        protected void call_OnPasswordRequired(object sender, EventArgs e)
        {
            OnPasswordRequired(sender, e);
        }

        protected bool is_OnUserLogged_null()
        {
            return (OnUserLogged == null);
        }

        protected void call_OnUserLogged(object sender, EventArgs e)
        {
            OnUserLogged(sender, e);
        }

        protected bool is_OnConnectedTokenError_null()
        {
            return (OnConnectedTokenError == null);
        }

        protected void call_OnConnectedTokenError(object sender, EventArgs e)
        {
            OnConnectedTokenError(sender, e);
        }

        public static bool FormPinIsOpened = false;
        public static IntPtr FormPinHandler = IntPtr.Zero;

        public static void DestroyToken()
        {
            if (that != null)
            {
                that.Dispose();
                that = null;
            }
        }


        public static bool IsHw()
        {
            return !IsSw();
        }


        /// <summary>
        /// Only a stored value equal to TokenVersion.SW (1) selects software; any other value,
        /// including 0, counts as hardware.
        /// </summary>
        public static bool IsSw()
        {
            return TalkeyRegistry.GetTokenVersion() == (int)TokenVersion.SW;
        }


        /// <summary>
        /// Writes SW (1) or HW (0) to the registry; call ReloadInstance afterwards for GetInstance
        /// to return the other kind.
        /// </summary>
        public static void SetSw(bool sw)
        {
            int ver = (int)TokenVersion.HW;
            if(sw) ver = (int)TokenVersion.SW;
            TalkeyRegistry.SetTokenVersion(ver);
        }
        

        public static TokenType TOKEN_TYPE = TokenType.GD;

        /// <summary>
        /// The software token has no device, so it reports connected; only the hardware check uses
        /// ignoreWmiCheck.
        /// </summary>
        public static bool IsTokenConnected( bool ignoreWmiCheck = false)
        {
            if (IsHw())
            {
                return TokenHw.IsTokenConnected(ignoreWmiCheck);
            }
            else if (IsSw())
                return true;

            return false;
        }

        /// <summary>
        /// Each token kind has its own PIN error codes, so the same error number is judged by the
        /// class matching the current registry value.
        /// </summary>
        public static bool IsBadPin(int error)
        {
            if (IsHw())
                return TokenHw.IsBadPin(error);
            else if (IsSw())
                return TokenSw.IsBadPin(error);

            return true;
        }

    #region server communications
        
        /// <summary>
        /// Stores the downloaded certificate data only when the server reported TokenError.OK;
        /// returns (int)TokenError.OK after a successful insert and 99 otherwise, including a
        /// refused insert. The backup is parsed before that check, so unreadable data throws out of
        /// this method.
        /// </summary>
        public static int ImportTempCertificate(string email)
        {
            var certInfo = WebConnect.GetTempCertificate(email);
            var inserted = false;
            RsaKeyParameters privKey;
            var certificate = TokenSw.LoadCertFromBackup(Lib.StringToByte(certInfo.Data), "", out privKey);

            if (certInfo.ErrCode == TokenError.OK)
                inserted = DAL.GetInstance(null).InsertKeyToToken(certInfo.Serial, certInfo.Email, certInfo.Data, 9);

            if (inserted)
                return (int) (TokenError.OK);
                        
            return 99;
        }

        /// <summary>
        /// Gets the temporary keys in order to be able to unenvelope packets configured for closed digital windows
        /// </summary>
        /// <param name="data">The message</param>
        /// <returns></returns>        
        public byte[] GetTempKeyFromHeader(byte[] data)
        {
            try
            {
                // Stored keys are tried in order; with three keys where only the second matches a
                // recipient, the first is skipped, the second's decrypted key is returned and the
                // third is never loaded.
                var certInfos = DAL.GetInstance(null).GetTempKeys();
                if (certInfos.Count == 0)
                    return null;
                var msgStruct = MsgStruct.Deserialize(data);
                foreach (var certInfo in certInfos)
                {
                    RsaKeyParameters privKey;
                    // Each entry is loaded as a backup with an empty password; an entry with an
                    // error code or without a certificate or private key is skipped rather than
                    // ending the search.
                    var certificate = TokenSw.LoadCertFromBackup(Lib.StringToByte(certInfo.Data), "", out privKey);
                    if (certInfo.ErrCode != TokenError.OK || privKey == null || certificate == null)
                        continue;
                    // A recipient matches when its CertificateHash equals the certificate's hash
                    // string exactly, by ordinal string comparison.
                    var msgRecipient = msgStruct.GetRecipients().FirstOrDefault(recipient => recipient.CertificateHash == certificate.GetCertificate.GetCertHashString());
                    if (msgRecipient == null)
                        continue;
                    // Init(false, ...) sets the PKCS#1 v1.5 RSA engine to decrypt, turning the
                    // recipient's wrapped key into the raw symmetric key with the temporary
                    // private key.
                    var rsaEngine = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
                    rsaEngine.Init(false, privKey);
                    byte[] decodedKey = null;
                    decodedKey = rsaEngine.ProcessBlock(msgRecipient.Key, 0, msgRecipient.Key.Length);
                    return decodedKey;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a malformed message or a key that does not decrypt, is
                // logged and ends the search with null instead of trying the remaining keys.
                Log.Write("GetTempKeyFromHeader#233", LogErrorLevel.Error, e);
            }
            return null;
        }
    #endregion
    }
}
