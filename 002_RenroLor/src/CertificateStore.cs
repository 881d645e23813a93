/*
 * Caches other users' certificates in a local database, checks them against one embedded root, and
 * requests, backs up and restores the user's own certificate. A lookup by address reads the cache
 * first and downloads from the certificate service only on a miss, storing the result with its
 * download time. A certificate is accepted only when its address matches and its signature
 * verifies against the root, which the constructor loads into a static field shared by all
 * instances. Restores read XML backup files and import each verified PFX into the token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Web.Configuration;
using System.Xml;

using Org.BouncyCastle.Asn1.Pkcs;

using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.X509;
namespace RenroLor
{
    /// <summary>
    /// Derived classes supply the private-certificate queries, while the cache database, root
    /// verification, request and restore logic are shared by all of them.
    /// </summary>
    public abstract class CertificateStore
    {
        /// <summary>
        /// Folder and cache file name are fixed when the type is initialised;
        /// Constants.defaultDataFolder ends in a backslash, so plain concatenation gives a file
        /// path inside that folder.
        /// </summary>
        private static string databaseFolderUser = Constants.defaultDataFolder;
        private static string databaseFilenameUser = databaseFolderUser + "myWellemex.db";
        public string databaseFilenameUnitTest = Constants.defaultDataFolder + @"wellemex_unittest.db";
        #region fields

        protected const string issuerName = "Wellemex Test CA";
        private const string rootCertificateString =
              "-----BEGIN CERTIFICATE-----\n"
            + "MIIELTCCAxWgAwIBAgIJAJ7djAPgt/PTMA0GCSqGSIb3DQEBBQUAMGwxCzAJBgNV"
            + "BAYTAkNaMRAwDgYDVQQHEwdPc3RyYXZhMQ8wDQYDVQQKEwZUYWxrZXkxFzAVBgNV"
            + "BAMTDlRhbGtleSBUZXN0IENBMSEwHwYJKoZIhvcNAQkBFhJjYXRhbGtleUB2aWF2"
            + "aXMuY3owHhcNMTMxMDAzMDkzNzM0WhcNNDMwOTI2MDkzNzM0WjBsMQswCQYDVQQG"
            + "EwJDWjEQMA4GA1UEBxMHT3N0cmF2YTEPMA0GA1UEChMGVGFsa2V5MRcwFQYDVQQD"
            + "Ew5UYWxrZXkgVGVzdCBDQTEhMB8GCSqGSIb3DQEJARYSY2F0YWxrZXlAdmlhdmlz"
            + "LmN6MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAwUi6WLXDqFzKVFUE"
            + "3ayAWZXGweJ0yjq2TtmRGfYV2Ve3r/wJt0EzX8cdv1BaQL4Oza+3C6v9YuEMtz1x"
            + "+5mYzhzoxhLpcEEb7/eMa1uZAX2mr6LfANzytf2HW06ZYLBgIXfzjyyUfq5HHbmZ"
            + "W4pW0XsolTn7RKGhQBvMr4Yb2Gzk155m7awUlt4hkzJfXnl/5F1tthRE7xR8jM2E"
            + "rWJL6O4/DCMdyqx+3F2xUPZ3l8YVuZIIfO3xwd0xuc2DpnRPgKHYf8+22NG5FgEq"
            + "6kugkNBKZPVUZaEpxSznCH9QRnFY8IBJJLtoAdNzNwbl330/kNVRLGfrshjM1og0"
            + "gYs12QIDAQABo4HRMIHOMB0GA1UdDgQWBBTVCmQj5zRmOnTX3JmgaztGlxd8pTCB"
            + "ngYDVR0jBIGWMIGTgBTVCmQj5zRmOnTX3JmgaztGlxd8paFwpG4wbDELMAkGA1UE"
            + "BhMCQ1oxEDAOBgNVBAcTB09zdHJhdmExDzANBgNVBAoTBlRhbGtleTEXMBUGA1UE"
            + "AxMOVGFsa2V5IFRlc3QgQ0ExITAfBgkqhkiG9w0BCQEWEmNhdGFsa2V5QHZpYXZp"
            + "cy5jeoIJAJ7djAPgt/PTMAwGA1UdEwQFMAMBAf8wDQYJKoZIhvcNAQEFBQADggEB"
            + "AJ/7RGQF4Wriyn/Kt12EbKOjvYMiSO+/sWI+2FqJVfUpq2ck0JM9gIMA1kf5ekW2"
            + "qiUfsBGSdXLEJKQRcqRCDps4jN+x3ujRhW9namgmefeawU+6CPJQgiXORwITOFCM"
            + "lh4yECjowjrwxDWe8NesCh/0n2MbBqSA9MJRMACy5QILbxtJKKWV1O0kCGa2XeHV"
            + "u78Om5AYzsixfJMB9xPi8TAYEHA53OX4M6cDDLnOA6s2pFj6lgDZFB2rv6XJDq3c"
            + "lmtDMaJmnWOjsnL5pqfo6YsXoPs51Y1H0PdqZN63bnEeP77sDXfGLC5hBPRo2roz"
            + "1U8cXCN0GsE0tdQfCecejB4="
            + "\n-----END CERTIFICATE-----";

        /// <summary>
        /// Static, so every instance uses the copy parsed by the most recent constructor;
        /// VerifyCertificate and IsSignedByRoot read it, and it stays null until some instance has
        /// been constructed.
        /// </summary>
        protected static X509Certificate2 rootCertificate;
        public byte[] Seed { get; set; }
        #endregion

        #region constructor

        /// <summary>
        /// The cache folder and database are prepared before the root is parsed, so an exception
        /// from CreateDatabase leaves the root unset.
        /// </summary>
        protected CertificateStore()
        {
            this.CreateDatabase();
            rootCertificate = new X509Certificate2(Lib.StringToByte(rootCertificateString));
        }

        /// <summary>
        /// Parses a new certificate from the embedded PEM on each call, needs no instance, and
        /// hands callers their own object rather than the static one.
        /// </summary>
        public static X509Certificate2 GetRootCertificate() {
            return new X509Certificate2(Lib.StringToByte(rootCertificateString));
        }
        #endregion

        #region abstract methods

        public abstract X509Certificate2 GetPrivateCertificate(string email);
        public abstract X509Certificate2List GetValidPrivateCertificates();
        public abstract X509Certificate2List GetAllPrivateCertificates();
        #endregion

        #region public methods
        protected bool isTrial = false;
        /// <summary>
        /// Steps run in this order: list cached certificates through the PKCS#11 store, build a
        /// PKCS#10 request, ask the service to issue it with the revocation question, answer and
        /// serial, then pack the returned certificate with the generated private key into a PKCS#12
        /// store.
        /// </summary>
        public virtual Pkcs12StoreSerializer Request(string emailAddress, string revokeQuestion, string revokeAnswer, string pfxPassword, string backupFolder, bool trial)
        {
            var certList = CertificateManager.GetInstance().GetAllUserCertificates(); //pro overeni, ze token kod neni k dispozici, bude se hazet exception

            Request request = new Request();
            // Seed is copied into the request before the PKCS#10 request is built, so it has to be
            // set on this store beforehand.
            request.Seed = this.Seed;
            request.CreatePkcs10Request(emailAddress);
            String certificateRequest = request.GetRequestString();

            SSLValidator.OverrideValidation();
            // Trial requests send an empty serial and never open the token; otherwise the token
            // instance supplies its serial number.
            string serial = trial ? "" : Token.GetInstance(true, true).SerialNumber;
            JsonDictionary response = WebConnect.GenerateCertificate(certificateRequest, revokeQuestion, revokeAnswer, serial);

            String pemCert = JsonParser.ParsePEMFromGetCertificate(response);

            var certificateEntry = this.GetCertFromPem(pemCert);
            // The private key comes from the same Request object that produced the request string,
            // so the key and the issued certificate form a pair.
            Pkcs12StoreSerializer pfx = this.GeneratePfx(request.GetPrivateKey(), certificateEntry);
            return pfx;
        }

        public virtual bool RemovePrivateCertificate(X509Certificate2 cert)
        {
            return false;
        }


        /// <summary>
        /// Returns null for an address Lib.GetEmail reduces to null or empty; otherwise it returns
        /// a certificate that passed VerifyCertificate or throws.
        /// </summary>
        public X509Certificate2 GetUserCertificate(string email)
        {
            email = Lib.GetEmail(email);
            if (String.IsNullOrEmpty(email))
                return null;
            X509Certificate2Item x509pem = null;
            List<SqlCertificate> list = DAL.GetInstance(databaseFilenameUser).SelectCertificates(String.Format("emailAddress = '{0}'", email.Replace("'", "''")));
            SqlCertificate item = list.FirstOrDefault();
            // A cached row of any age suppresses the download; the row's age is looked at only
            // inside the WebException handler.
            bool download = true;
            if (item != null){
                download = false;
            }

            if (download)
            {
                try
                {
                    x509pem = this.DownloadUserCertificate(email);
                }
                catch (WebException ex)
                { //cannot connect certificate server
                    if (item != null)
                    {
                        // The cutoff is now minus 30 days: a row downloaded 10 days ago compares
                        // later than the cutoff and its PEM is reused, while one downloaded 40
                        // days ago makes the WebException propagate.
                        DateTime lastdate = DateTime.Now.Subtract(new TimeSpan(30, 0, 0, 0)); //30 dni
                        if (item.Downloaded.CompareTo(lastdate) > 0) { x509pem = new X509Certificate2Item(item.PEM); }
                        else{ throw ex; }
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }else{
                x509pem = new X509Certificate2Item(item.PEM);
            }

            // Cached and downloaded certificates both go through this check, so a cache row gets
            // the same treatment as a fresh download.
            if (!VerifyCertificate(x509pem, email))
            {
                throw new TalkeyException("Bad certificate " + x509pem.Email, null, true);
            }

            return x509pem.GetCertificate;
        }

        /// <summary>
        /// All three conditions must hold: the normalised addresses match, the issuer name string
        /// equals the root's subject string, and the signature verifies with the root's public key.
        /// </summary>
        private bool VerifyCertificate(X509Certificate2Item certificate, string email)
        {
            if (Lib.GetEmail(certificate.Email) != Lib.GetEmail(email)) return false;

            // The string comparison runs first, so certificates naming another issuer are rejected
            // without the signature check.
            if (certificate.GetCertificate.Issuer.Equals(rootCertificate.Subject))
            {
                return IsSignedByRoot(certificate.GetCertificate);
            }

            return false;
        }

        /// <summary>
        /// Converts both certificates to BouncyCastle form and lets Verify throw on a signature
        /// that does not match; any exception at all is turned into false.
        /// </summary>
        private static bool IsSignedByRoot(X509Certificate2 cert)
        {
            try
            {
                var issued = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cert);
                var root = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(rootCertificate);
                issued.Verify(root.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public X509Certificate2Collection GetAllUserCertificates()
        {
            return GetUserCertificates("");
        }

        /// <summary>
        /// Rows whose PEM cannot be parsed are printed to the console and skipped, so the
        /// collection can hold fewer items than the query returned.
        /// </summary>
        private X509Certificate2Collection GetUserCertificates(string where)
        {
            X509Certificate2Collection coll = new X509Certificate2Collection(); // all valid certs
            List<SqlCertificate> list = DAL.GetInstance(databaseFilenameUser).SelectCertificates(where);
            foreach (var item in list)
            {
                try
                {
                    X509Certificate2 cert = new X509Certificate2(item.PEM);
                    coll.Add(cert);
                }
                catch (Exception ex){
                    Console.WriteLine(ex.ToString());
                    continue;
                }
            }
            return coll;
        }

        /// <summary>
        /// A response that fails to parse throws before anything is written; otherwise the
        /// certificate is upserted into the cache with serial, address, expiry and the current
        /// time.
        /// </summary>
        protected X509Certificate2Item DownloadUserCertificate(string email)
        {
            SSLValidator.OverrideValidation();
            JsonDictionary response = WebConnect.GetCertificate(email);
            String pemCert = JsonParser.ParsePEMFromGetCertificate(response);
            X509Certificate2Item cert = new X509Certificate2Item(Lib.StringToByte(pemCert));
            //info
            string iEmail = cert.Email;
            string iSn = cert.SerialNumber;

            // The current time stored here is the Downloaded value that the 30-day cutoff in
            // GetUserCertificate compares against.
            DAL.GetInstance(databaseFilenameUser).ReplaceIntoCertificates(Lib.StringToByte(pemCert), cert.SerialNumber, iEmail, cert.NotAfter, DateTime.Now);

            return cert;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Reads only the first PEM object in the text and casts it to a BouncyCastle certificate;
        /// if a key or other object comes first, the cast throws InvalidCastException.
        /// </summary>
        protected Org.BouncyCastle.Pkcs.X509CertificateEntry GetCertFromPem(string pem)
        {
            StringReader stReader = new StringReader(pem);
            PemReader reader = new PemReader(stReader);
            var certEntry = new Org.BouncyCastle.Pkcs.X509CertificateEntry((Org.BouncyCastle.X509.X509Certificate)reader.ReadObject());
            return certEntry;
        }

        /// <summary>
        /// The PKCS#12 store encrypts keys and certificates with the algorithms from Constants, and
        /// its chain holds only the issued certificate, not the root.
        /// </summary>
        protected Pkcs12StoreSerializer GeneratePfx(Org.BouncyCastle.Pkcs.AsymmetricKeyEntry keyEntry, Org.BouncyCastle.Pkcs.X509CertificateEntry certificateEntry)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder()
                .SetKeyAlgorithm(Constants.KeyAlgorithm)
                .SetCertAlgorithm(Constants.CertAlgorithm)
                .Build();

            X509CertificateEntry[] chain = new X509CertificateEntry[] { certificateEntry };

            // The alias is the serial number in base 16, so a serial of 4660 gives alias 1234; the
            // same string becomes the serializer's SerialNumber.
            var alias = certificateEntry.Certificate.CertificateStructure.SerialNumber.Value.ToString(16);
            store.SetKeyEntry(alias, keyEntry, chain);

            var pfxStore = new Pkcs12StoreSerializer(store);
            pfxStore.SerialNumber = alias;
            pfxStore.ValidFrom = certificateEntry.Certificate.NotBefore;
            pfxStore.ValidTo = certificateEntry.Certificate.NotAfter;
            return pfxStore;
        }
        #endregion

        #region database

        /// <summary>
        /// Does nothing when no cache file name is set; otherwise the folder is created first so
        /// DAL.GetInstance receives a path inside an existing folder.
        /// </summary>
        private void CreateDatabase()
        {
            if (databaseFilenameUser != null)
            {
                if (!Directory.Exists(databaseFolderUser)) { Directory.CreateDirectory(databaseFolderUser);  }
                DAL.GetInstance(databaseFilenameUser);
            }
        }

        public void ClearCertificateCache()
        {
            DAL.GetInstance(databaseFilenameUser).DeleteAllCertificates();
        }
        #endregion

        public bool IsTrial{ get {return isTrial;} set { isTrial = value; } }
        #region usb token
        public bool IsUsbConnected { get { return isUsbConnected; } }
        protected bool isUsbConnected = false;
        #endregion




        /// <summary>
        /// Adds the static root loaded by the constructor to the current user's trusted root store,
        /// opening the store for writing and closing it afterwards.
        /// </summary>
        public void ImportRootCertificate()
        {
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(rootCertificate);
            store.Close();
        }

        /// <summary>
        /// Returns null when the USB disk is not connected, which callers must tell apart from an
        /// empty RestoreInfo.
        /// </summary>
        public RestoreInfo RestoreAllCertificates(string backupPassword, string tokenPassword)
        {
            if (!UsbDisk.GetInstance().IsConnected){ return null; }
            return RestoreAllCertificates(UsbDisk.GetInstance().DatabaseFolder(), backupPassword, tokenPassword);
        }

        /// <summary>
        /// Tries every file directly in the folder, without subfolders; an exception on one file is
        /// logged with its message and the loop moves on to the next.
        /// </summary>
        private RestoreInfo RestoreAllCertificates(string path, string backupPassword, string tokenPassword)
        { //certificate restorations
            RestoreInfo restoreInfo = new RestoreInfo();
            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                try
                {
                    this.RestoreCerticate(file, backupPassword, tokenPassword, restoreInfo);
                }
                catch (Exception ex) { Log.Write(ex.Message, LogErrorLevel.Unknown, (Exception)null); }
            }
            return restoreInfo;
        }

        /// <summary>
        /// Stops reading at the first data element, so an email element after it is ignored. XML
        /// errors are swallowed and the reader is closed in finally, and a file that lacks either
        /// value is skipped without being counted.
        /// </summary>
        private void RestoreCerticate(string fileName, string backupPassword, string tokenPassword, RestoreInfo info){
            string pfxEncoded = null;
            string email = null;
            XmlReader reader = XmlReader.Create(fileName);
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType.Equals(XmlNodeType.Element) && reader.Name.Equals("email"))
                    {
                        reader.Read();
                        email = reader.Value;
                    }
                    if (reader.NodeType.Equals(XmlNodeType.Element) && reader.Name.Equals("data"))
                    {
                        reader.Read();
                        pfxEncoded = reader.Value;
                        break;
                    }
                }
            }
            catch (Exception ex) { } finally { reader.Close(); }

            if (pfxEncoded != null && email != null)
            {
                // Total and the list entry are added before decoding and import, so Total counts
                // attempted files while Restored counts only those the token accepted.
                info.Total++;
                RestoreInfoCert c = new RestoreInfoCert();
                c.Email = email;
                info.Certs.Add(c);

                // Decoding sits outside the try, so invalid Base64 reaches the caller's loop and
                // is only logged, and the entry just added keeps its default ErrCode.
                Byte[] pfx = Convert.FromBase64String(pfxEncoded);
                try
                {
                    X509Certificate2 x509pfx = new X509Certificate2(pfx, backupPassword, X509KeyStorageFlags.Exportable);


                    // The backup's address must match the certificate and the root must have
                    // signed it before the token is touched.
                    if (VerifyCertificate(new X509Certificate2Item(x509pfx), email))
                    {
                        X509Certificate2Item certItem = new X509Certificate2Item(x509pfx);
                        TokenError error = Token.GetInstance(true, true).ImportPrivateCertificate(certItem, tokenPassword, fileName);

                        // Every token result, success or not, is stored in ErrCode, and only OK
                        // increments Restored.
                        if (error == TokenError.OK)
                        {
                            info.Restored++;
                        }
                        c.ErrCode = error;
                    }
                    else
                    {
                        c.ErrCode = TokenError.BAD_CERTIFICATE;
                        c.Message = "bad certificate";
                    }
                }
                catch (Exception ex) { c.ErrCode = TokenError.UNKNOWN_ERROR; c.Message = ex.Message; }            
                
            }

        }

        /// <summary>
        /// Parses a backup file the same way but also reads serial and imports nothing. The
        /// returned object is always new and non-null, its fields are filled only when both email
        /// and data were found, and serial can still be null.
        /// </summary>
        public RestoreInfoCert LoadBackupCertFromFile(string fileName)
        {
            string pfxEncoded = null;
            string email = null;
            String serial = null;
            XmlReader reader = XmlReader.Create(fileName);
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType.Equals(XmlNodeType.Element) && reader.Name.Equals("email"))
                    {
                        reader.Read();
                        email = reader.Value;
                    }
                    if (reader.NodeType.Equals(XmlNodeType.Element) && reader.Name.Equals("serial"))
                    {
                        reader.Read();
                        serial = reader.Value;
                    }
                    if (reader.NodeType.Equals(XmlNodeType.Element) && reader.Name.Equals("data"))
                    {
                        reader.Read();
                        pfxEncoded = reader.Value;
                        break;
                    }
                }
            }
            catch (Exception ex) { } finally { reader.Close(); }

            RestoreInfoCert c = new RestoreInfoCert();
            if (pfxEncoded != null && email != null)
            {
                c.Email = email;
                c.Serial = serial;
                c.Data = pfxEncoded;
            }
            return c;
            
        }

        /// <summary>
        /// Downloads the revocation list and deletes cached certificates by each entry's formatted
        /// serial; any exception is logged, and deletions already made are kept.
        /// </summary>
        public void DeleteRevokedCertificates() {
            try
            {
                JsonDictionary response = WebConnect.GetCrl();
                Crl[] crl = JsonParser.ParseCrl(response);
                foreach (var item in crl)
                {
                    DAL.GetInstance(databaseFilenameUser).DeleteCertificateBySerial(item.GetSerialFormat());
                }    
            }
            catch (Exception ex)
            {
                Log.Write("DeleteRevokedCertificates#491", LogErrorLevel.CriticalError, ex);
            }
            
        
        }


        /// <summary>
        /// Static and independent of the certificate cache: it scans the temporary keys from
        /// DAL.GetInstance(null), compares normalised addresses and stops at the first match.
        /// </summary>
        public static bool TempCertExists(string email)
        { 
            bool ret = false;
            List<RestoreInfoCert> list = DAL.GetInstance(null).GetTempKeys();
            foreach (var item in list)
            {
                if (Lib.GetEmail(item.Email).Equals(Lib.GetEmail(email))) { ret = true; break; }
            }
            
            return ret;
        }
    }
}
