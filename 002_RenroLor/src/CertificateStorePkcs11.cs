/*
 * Issues and looks up user certificates through the hardware token. Request follows the same steps
 * as the Windows-store variant, except that a null backup folder falls back to the USB disk's
 * database folder, only the XML backup is written, and the certificate is always imported into the
 * token whatever the trial flag. The lookup methods forward to the shared Token instance, and
 * GetInstance hands out one shared object.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;

namespace RenroLor
{
    /// <summary>
    /// Class that provides access to the certificate store
    /// </summary>
    public class CertificateStorePkcs11: CertificateStore
    {
        /// <summary>
        /// Lazily created shared instance; never reset once set.
        /// </summary>
        private static CertificateStorePkcs11 instance;
        /// <summary>
        /// constructor
        /// </summary>
        private CertificateStorePkcs11()
        {
        }

        public static CertificateStorePkcs11 GetInstance()
        {
            if (instance != null)
            {
                return instance;
            }
            instance = new CertificateStorePkcs11();
            return instance;
        }

        public override Pkcs12StoreSerializer Request(String emailAddress, String revokeQuestion, String revokeAnswer, String pfxPassword, String backupFolder, bool trial)
        {
            emailAddress = Lib.GetEmail(emailAddress);
            // Only null triggers the fallback; an empty or nonexistent path still fails the
            // existence check below with a TalkeyException.
            if (backupFolder == null)
            {
                backupFolder = UsbDisk.GetInstance().DatabaseFolder();
            }
            if (!Directory.Exists(backupFolder))
            {
                throw new TalkeyException("Backup folder " + backupFolder + " not exists", null, true);
            }
            Pkcs12StoreSerializer pkcs12Store = base.Request(emailAddress, revokeQuestion, revokeAnswer, pfxPassword, backupFolder, trial);

            // The .bac file is written before the token import, so it remains even if the import
            // fails and throws.
            string xmlBackupFileName = backupFolder + "\\myWellemex_" + pkcs12Store.SerialNumber + ".bac";
            CreateXmlBackup(xmlBackupFileName, pkcs12Store, emailAddress, pfxPassword);

            // Built from the default serialization protected with Constants.PfxPwd(); Exportable
            // lets the token import extract the private key, and no persistence flag is set
            // because the certificate is never added to a Windows store.
            X509Certificate2 cert = new X509Certificate2(pkcs12Store.Serialize(), Constants.PfxPwd(), X509KeyStorageFlags.Exportable);
            X509Certificate2Item x509CertItem = new X509Certificate2Item(cert);
            // Non-OK results are logged and thrown as TalkeyException, which skips the web
            // confirmation and the certificate download.
            TokenError ret = Token.GetInstance(useBackgroundInit: true, loadDriver: true).ImportPrivateCertificate(x509CertItem, pfxPassword, xmlBackupFileName);
            if (ret != TokenError.OK)
            {
                string err = "Import certificate error: " + ret.ToString();
                Log.Write(err, LogErrorLevel.Error, (Exception)null);
                throw new TalkeyException(err, null, true);
            }

            // Sends the certificate serial, the token serial and the normalized email;
            // DownloadUserCertificate then fetches the user certificate for that address.
            WebConnect.ConfirmCertificate(cert.GetSerialNumberString(), Token.GetInstance(true, true).SerialNumber, emailAddress);
            DownloadUserCertificate(emailAddress);

            //success to insert, xml to disk and db is secure (because token is primary)
            return pkcs12Store;
        }

        /// <summary>
        /// Writes serial, normalized email, validity range in "u" format and the PKCS#12 data
        /// serialized with pfxPassword as Base64; an existing file at fileName is overwritten.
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

        public override X509Certificate2 GetPrivateCertificate(String email)
        {
            // The email goes to the token without normalization; a null item yields null.
            X509Certificate2Item item = Token.GetInstance(true, true).GetPrivateCertificate(email);
            if (item == null) return null;
            return item.GetCertificate;
        }

        public override X509Certificate2List GetValidPrivateCertificates()
        {
            return Token.GetInstance(true, true).GetValidPrivateCertificates();
        }

        public override X509Certificate2List GetAllPrivateCertificates()
        {
            return Token.GetInstance(true, true).GetAllPrivateCertificates();
        }
    }
}
