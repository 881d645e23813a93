/*
 * Issues, backs up and looks up user certificates, using the current user's personal Windows store
 * and a hardware token. Request normalizes the email and lets the base class produce a PKCS#12
 * store. It writes that store to the backup folder as a raw PFX file and as an XML backup from
 * CreateXmlBackup. It then installs the certificate on the token, or in the store for trial
 * requests, confirms it with the web service and downloads the user certificate. The lookup
 * methods read certificates under the inherited issuerName and keep those that HasPrivateKey
 * accepts, each opening and closing the store itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;

namespace RenroLor
{
    /// <summary>
    /// Class that provides access to the certificate store
    /// </summary>
    public class CertificateStoreCapi: CertificateStore
    {
        /// <summary>
        /// store certificate
        /// </summary>
        protected static String storeName = "MY";

        /// <summary>
        /// Shared instance, created lazily by GetInstance and never reset, so every caller after
        /// the first gets the same object.
        /// </summary>
        private static CertificateStoreCapi instance;
        /// <summary>
        /// constructor
        /// </summary>
        private CertificateStoreCapi()
        {
        }

        /// <summary>
        /// Returns the cached instance or creates it on first use; with the constructor private,
        /// this is the only way to obtain one.
        /// </summary>
        public static CertificateStoreCapi GetInstance()
        {
            if (instance != null)
            {
                return instance;
            }
            instance = new CertificateStoreCapi();
            return instance;
        }

        /// <summary>
        /// request a new certificate
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="revokeQuestion"></param>
        /// <param name="revokeAnswer"></param>
        /// <param name="pfxPassword"></param>
        /// <param name="backupFolder">Folder that receives the backup files.</param>
        /// <returns></returns>
        public override Pkcs12StoreSerializer Request(String emailAddress, String revokeQuestion, String revokeAnswer, String pfxPassword, String backupFolder, bool trial)
        {
            // The email is normalized first so the backup, token import and web confirmation all
            // use the same form, and the folder is checked before base.Request so a missing folder
            // fails before any certificate is produced.
            emailAddress = Lib.GetEmail(emailAddress);
            UsbDisk usb = UsbDisk.GetInstance();
            if (!Directory.Exists(backupFolder))
            {
                throw new TalkeyException("Backup folder " + backupFolder + " not exists", null, true);
            }
            Pkcs12StoreSerializer pkcs12Store = base.Request(emailAddress, revokeQuestion, revokeAnswer, pfxPassword, backupFolder, trial);

            // Both files are named from the fixed prefix plus the serial number: the PFX copy has
            // no extension, the XML copy ends in .bac, and both use pfxPassword. They are written
            // before the install step, so they stay on disk even if the token import below throws.
            string pkcs12Filename = backupFolder + "\\myWellemex_" + pkcs12Store.SerialNumber;
            string xmlBackupFileName = backupFolder + "\\myWellemex_" + pkcs12Store.SerialNumber + ".bac";
            pkcs12Store.Save(pkcs12Filename, pfxPassword);
            CreateXmlBackup(xmlBackupFileName, pkcs12Store, emailAddress, pfxPassword);

            // Rebuilt from the default serialization, which is protected with Constants.PfxPwd()
            // rather than the user's password. Exportable keeps the key extractable for the token
            // import; in trial mode PersistKeySet keeps the private key in its container so the
            // store entry added below stays usable.
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(pkcs12Store.Serialize(), Constants.PfxPwd(), X509KeyStorageFlags.Exportable | (trial ? X509KeyStorageFlags.PersistKeySet : X509KeyStorageFlags.DefaultKeySet));
            if (!trial)
            {
                X509Certificate2Item x509CertItem = new X509Certificate2Item(cert);
                // The token gets the user's password and the backup path; any result other than OK
                // is logged and thrown as a TalkeyException, which skips confirmation and
                // download.
                TokenError ret = Token.GetInstance(useBackgroundInit: true, loadDriver: true).ImportPrivateCertificate(x509CertItem, pfxPassword, xmlBackupFileName);
                if (ret != TokenError.OK)
                {
                    string err = "Import certificate error: " + ret.ToString();
                    Log.Write(err, LogErrorLevel.Error, (Exception)null);
                    throw new TalkeyException(err, null, true);
                }
            }
            else
            {
                // Trial certificates go to the current user's personal store in place of the
                // token.
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
            }
            // Runs for both branches and always sends the token's serial number, so the token
            // instance is obtained even in trial mode.
            WebConnect.ConfirmCertificate(cert.GetSerialNumberString(), Token.GetInstance(true, true).SerialNumber, emailAddress);
            DownloadUserCertificate(emailAddress);
            //success to insert, xml to disk and db is secure (because token is primary)
            return pkcs12Store;
        }

        /// <summary>
        /// Writes the root element with serial, normalized email, validity start and end in the "u"
        /// sortable format, and the PKCS#12 data serialized with pfxPassword as Base64. An existing
        /// file at fileName is overwritten.
        /// </summary>
        public void CreateXmlBackup(string fileName, Pkcs12StoreSerializer pkcs12Store, string emailAddress, string pfxPassword)
        {
            emailAddress = Lib.GetEmail(emailAddress);
            //file looks like this (new style)
            //<myWellemexFile>
            //  <serial>90929EA0</serial>
            //  <email>...</email>
            //  <from>2011-10-11 20:15:16Z</from>
            //  <to>2012-10-10 20:15:16Z</to>
            //  <data>
            //    MIAGCSqGSIb3DQEHAaCAJIAEggJQMIAwgAYJKoZI..
            //  </data>
            //</myWellemexFile>

            XmlWriter writer = XmlWriter.Create(fileName);
            writer.WriteStartDocument();
            writer.WriteStartElement("myWellemexFile", "");
            writer.WriteStartElement("serial", "");
            writer.WriteString(pkcs12Store.SerialNumber);
            writer.WriteEndElement();
            writer.WriteStartElement("email", "");
            writer.WriteString(emailAddress);
            writer.WriteEndElement();
            writer.WriteStartElement("from", "");
            writer.WriteString(pkcs12Store.ValidFrom.ToString("u"));
            writer.WriteEndElement();
            writer.WriteStartElement("to", "");
            writer.WriteString(pkcs12Store.ValidTo.ToString("u"));
            writer.WriteEndElement();
            writer.WriteStartElement("data", "");
            byte[] pfxData = pkcs12Store.Serialize(pfxPassword);
            writer.WriteBase64(pfxData, 0, pfxData.Length);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
            // xml not encrypted - only pfx data (because of master password)
        }

        /// <summary>
        /// Returns the latest-expiring certificate for the email whose private key HasPrivateKey
        /// accepts, or null when none qualifies; expired certificates are not excluded.
        /// </summary>
        public override X509Certificate2 GetPrivateCertificate(String email)
        {
            email = Lib.GetEmail(email);
            // Open the store of personal certificates.
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            // Place all certificates in an X509Certificate2Collection object.
            X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByIssuerName, issuerName, false);

            // filter by email
            X509Certificate2Collection emailCollection = collection.Find(X509FindType.FindBySubjectName, email, false);
            // FindBySubjectName matches subjects that contain the email as a substring, so the
            // loop below can see several certificates per address.
            store.Close();
            // new DateTime() is DateTime.MinValue, so the first candidate with a usable key always
            // passes the comparison. HasPrivateKey is only asked for certificates that expire
            // later than the current best: if A expires after B but has no usable key, A is
            // skipped and B is kept.
            DateTime maxExpireDate = new DateTime();
            X509Certificate2 certificate = null;
            foreach (X509Certificate2 cert in emailCollection)
            {
                if (cert.NotAfter.CompareTo(maxExpireDate) > 0)
                {
                    if (HasPrivateKey(cert))
                    {
                        maxExpireDate = cert.NotAfter;
                        certificate = cert;
                    }
                }
            }
            return certificate;
        }

        /// <summary>
        /// Keeps certificates under issuerName that are valid at the current local time and pass
        /// HasPrivateKey; yields an empty list when none do.
        /// </summary>
        public override X509Certificate2List GetValidPrivateCertificates()
        {
            // Open the store of personal certificates.
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            // Place all certificates in an X509Certificate2Collection object.
            X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByIssuerName, issuerName, false);

            // search valid only
            X509Certificate2Collection validCollection = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            store.Close();
            X509Certificate2Collection privateCollection = new X509Certificate2Collection();
            foreach (X509Certificate2 cert in validCollection)
            {
                if (HasPrivateKey(cert))
                {
                    privateCollection.Add(cert);
                }
            }
            return new X509Certificate2List(privateCollection);
        }

        /// <summary>
        /// Like GetValidPrivateCertificates but without the time filter, so expired and
        /// not-yet-valid certificates with a usable key are included.
        /// </summary>
        public override X509Certificate2List GetAllPrivateCertificates()
        {
            // Open the store of personal certificates.
            X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            // Place all certificates in an X509Certificate2Collection object.
            X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByIssuerName, issuerName, false);
            store.Close();

            X509Certificate2Collection privateCollection = new X509Certificate2Collection();
            foreach (X509Certificate2 cert in collection)
            {
                if (CertificateStoreCapi.HasPrivateKey(cert))
                {
                    privateCollection.Add(cert);
                }
            }
            return new X509Certificate2List(privateCollection);
        }

        /// <summary>
        /// Returns true once Remove has been called for a non-null certificate, and false for null
        /// without opening the store.
        /// </summary>
        public override bool RemovePrivateCertificate(X509Certificate2 cert)
        {
            if (cert != null)
            {
                // Open the store of personal certificates.
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
                return true;
            }
            return false;
        }

        // Method to check if a client has a private key or not in the cert store

        public static bool HasPrivateKey(X509Certificate2 cert)
        {
            // A key counts only if reading PrivateKey succeeds and yields an
            // RSACryptoServiceProvider; any other key type or no key gives false. Exceptions also
            // give false and are logged, except the one HResult the condition excludes, which is
            // dropped silently.
            if (cert.HasPrivateKey) //.HasPrivateKey can be used to see if a certificate has a private key
            {
                try
                {
                    System.Security.Cryptography.AsymmetricAlgorithm key = cert.PrivateKey;
                    System.Security.Cryptography.RSACryptoServiceProvider rsa = key as System.Security.Cryptography.RSACryptoServiceProvider;
                    // Attempt to access the private key.
                    if (rsa != null)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    if (!TalkeyException.GetHResult(e).Equals(0x80090019u))//errore che viene chiamato quando provo ad estrarre la chiave della firma
                    {
                        Log.Write("HasPrivateKey error: " + e.Message, LogErrorLevel.Unknown, (Exception)null);
                    }
                }
            }
            return false;
        }
    }
}
