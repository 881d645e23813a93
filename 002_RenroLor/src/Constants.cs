/*
 * Holds application-wide paths, file names, registry value names, format strings and PKCS#12
 * algorithm identifiers, plus helpers that turn names into full paths. Data folders are static
 * fields built from the per-user local application data folder. CertificateStore reads them during
 * its own type initialisation, which forces these initialisers to run first. Install-relative
 * paths come from TalkeyRegistry.GetInstallPath, and temp paths are computed on first use and
 * cached in static fields.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace RenroLor
{
    public class Constants
    {
        #region install
        /// <summary>
        /// Being a const, any test of this value is fixed when the code is compiled.
        /// </summary>
        public const bool IS_RELEASE_MODE = false;
        #endregion

        #region fields
        /// <summary>
        /// Ends with a backslash; the folders below and CertificateStore append to it by plain
        /// concatenation, and those fields need this one declared first because static initialisers
        /// run in textual order.
        /// </summary>
        public static string defaultDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\myWellemex\";
        public static string swTokenFolder = Constants.defaultDataFolder + @"\token\";
        public static string backupTrialFolder = Constants.defaultDataFolder + @"\backup\";
        public static string usbDataFolder = @"\myWellemex\";
        public static string mailAttachmentOldName = "myWellemex.dat";
        public static string mailAttachmentName = "myWellemex.mtm";

        #endregion

        #region constructor

        /// <summary>
        /// CertificateStore.GeneratePfx uses these: the key bag is encrypted with SHA and three-key
        /// triple DES, and the certificate bag with SHA and 40-bit RC2.
        /// </summary>
        private static readonly DerObjectIdentifier keyAlgorithm = PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc;
        private static readonly DerObjectIdentifier certAlgorithm = PkcsObjectIdentifiers.PbewithShaAnd40BitRC2Cbc;

        /// <summary>
        /// Editions 1 to 3 pick a suffix; any other number leaves the suffix empty, so the result
        /// is the prefix followed by a trailing space.
        /// </summary>
        public static string GetServiceFullName(int edition)
        {
            string s = string.Empty;

            if (edition == 1) { s = SERVICE_1_DATA; }
            else if (edition == 2) { s = SERVICE_2_DATAPLUS; }
            else if (edition == 3) { s = SERVICE_3_MAIL; }

            return string.Format("Wellemex {0}", s);

        }

        /// <summary>
        /// Joins both culture codes with a semicolon and a space, which GetResourceLanguageFolders
        /// splits apart and trims.
        /// </summary>
        public static string FOLDER_LANG_RESOURCES {
            get { 
            return Constants.LANGUAGE_CZ + "; " + Constants.LANGUAGE_EN;
            }
        }

        public const string SERVICE_1_DATA = "Data";
        public const string SERVICE_2_DATAPLUS = "DataPlus";
        public const string SERVICE_3_MAIL = "Mail";

        public static string GetSystemTemp()
        {
            return Path.GetTempPath();
        }
        private static string tmp_folder;

        /// <summary>
        /// Caches the base path under the system temp folder on first use; no folder is created
        /// here, and a sub_folder is appended only when it is non-empty.
        /// </summary>
        public static string GetTempFolder(string sub_folder = null)
        {
            if (string.IsNullOrEmpty(tmp_folder))
            {
                tmp_folder = Path.Combine(GetSystemTemp(), "myWellemex");
            }
            string temp = tmp_folder;
            if (!string.IsNullOrEmpty(sub_folder))
            {
                temp = Path.Combine(temp, sub_folder);
            }
            return temp;
        }

        private static string tmp_common_folder;

        /// <summary>
        /// Uses the same base path as GetTempFolder but keeps its own cache. It creates only a
        /// named subfolder, never the base, and a creation failure is logged while the path is
        /// still returned.
        /// </summary>
        public static string GetCommonTempFolder(string sub_folder = null, bool createIfNotExist = true)
        {
            if (string.IsNullOrEmpty(tmp_common_folder))
            {
                tmp_common_folder = Path.Combine(GetSystemTemp(), "myWellemex");
            }
            string temp = tmp_common_folder;
            if (!string.IsNullOrEmpty(sub_folder))
            {
                temp = Path.Combine(temp, sub_folder);
                if (createIfNotExist)
                {
                    if (!Directory.Exists(temp))
                    {
                        try
                        {
                            Directory.CreateDirectory(temp);
                        }catch (Exception ex)
                        {
                            Log.Write("GetCommonTempFolder#182", LogErrorLevel.CriticalError, ex);
                        }
                    }
                }
            }
            return temp;
        }
        #endregion

        #region properties

        public const string FILENAME_UPDATER = "WellemexUpdater.exe";
        public const string FILENAME_CLIENT = "Wellemex.exe";
        public const string FILENAME_MAIL_CLIENT = "WellemexMail.exe";
        public const string FILENAME_OUTLOOK_PLUGIN = "MelroNix.dll";
        public const string FILENAME_DIAGNOSTICS = "Diagnostics.exe";
        public const string FILENAME_DIAGNOSTICS_32BIT = "Diagnostics32.exe";
        public const string FILENAME_DIAGNOSTICS_64BIT = "Diagnostics64.exe";
        public const string FILENAME_UNINSTALLER = "WellemexUninstaller.exe";
        public const string FILENAME_SERVICE_CONTROLLER = "WellemexServiceController.exe";

        public const string FILENAME_ICON = "WellemexIcon.ico";
        public const string FILENAME_ICON_CONTEXTMENU = "WellemexIconInv.ico";
        public const string FILENAME_ICON_MTK = "WellemexIconDoc.ico";
        public const string FILENAME_ICON_MTD = "WellemexIconDir.ico";

        /// <summary>
        /// Joins the install folder from TalkeyRegistry with the client file name; GetAnyFile does
        /// the same for any name passed in.
        /// </summary>
        public static string GetFileClientExe()
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), Constants.FILENAME_CLIENT);
        }

        public static string GetAnyFile(string fileExe)
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), fileExe);
        }

        /// <summary>
        /// With path C:\App the result is C:\App\cs-CZ, C:\App\en-US and platforms. Empty entries
        /// are skipped, and platforms is always added last without the path.
        /// </summary>
        public static string[] GetResourceLanguageFolders(string path)
        {
            string[] folderArray = Constants.FOLDER_LANG_RESOURCES.Split(';');
            List<string> ret = new List<string>();
            string folder;
            foreach (var f in folderArray)
            {
                folder = f.Trim();
                if (string.IsNullOrEmpty(folder))
                {
                    continue;
                }
                if(!string.IsNullOrEmpty(path))
                folder = Path.Combine(path,folder);
                ret.Add(folder);
            }
            ret.Add("platforms");
            return ret.ToArray();
        }

        public static DerObjectIdentifier KeyAlgorithm { get { return keyAlgorithm; } }

        public static DerObjectIdentifier CertAlgorithm { get { return certAlgorithm; } }

        /// <summary>
        /// The {0} placeholder takes the database file path.
        /// </summary>
        public const string connectionStringFormat = "Data Source={0};Version=3;UseUTF16Encoding=False;";
        public const string RegistryCompanyName = "MyWellemex";
        public const string RegistryProductName_ClientApp = "MyWellemex";
        public const string RegistryProductName_Message = "MyWellemexMessage";
        public const string RegistryProductName_Folder = "MyWellemexFolder";
        public const string FileAssociation_MTD_Title = "Wellemex locked folder";
        public const string FileAssociation_MTK_Title = "Wellemex locked file";
        public const string FileAssociation_MTM_Title = "Wellemex locked message";

        public static string ConnectionStringFormat { get { return connectionStringFormat; } }

        public const string databaseFilename = "myWellemex.db";
        public const string storeFilename = "myWellemex.dat";
        public const string UPDATER_FOLDER_TEMP = "tmp_updater";
        public const string FOLDER_TEMP_UNINSTALL = "tmp_uninstall";
        public const string FILE_REDEPMTION_LIB_32 = "OutlookLib.dll";
        public const string FILE_REDEPMTION_LIB_64 = "OutlookLib64.dll";

        public const string installerPackage = "installdata.gz";
        public const string directoryToCompress = "Release";
        public const string directoryToDecompress = "Wellemex";

        public const string databaseFilenameUnitTest = "wellemex_unittest.db";
        public static string DatabaseFilename { get { return databaseFilename; } }

        #region strings
        public const string LANGUAGE_CZ = "cs-CZ";
        public const string LANGUAGE_EN = "en-US";


        public const int certificateExpirationWarningInDays = 30;
        
        //common registry strings
        public const string registrySecureEveryMail = "SecureEveryMail";
        public const string registryLanguageKey = "Language";
        public const string registryContactsCount = "ContactsCount";
        public const string registryContactsTotal = "ContactsTotal";
        
        
        public const string registryLastUpdate = "AppLastUpdate";
        public const string registryCachedInfo = "CachedInfo";
        public const string registryUpdateBeta = "UpdateBeta";
        
        public const string registryLastCheckVersion = "CheckVersionLast";
        public const string registryLicense = "Wellemex";
        public const string registrySendDebuggingInfo = "SendDebuggingInfo";
        public const string labelDestroyPassword = "DPasswd";

        public const string registryPlugin2007Position = "Tlb2007pos";
        public const string registryInstallerKeyStore = "KeyStore";

        public const string AppTitle = "myWellemex";
        public const string AppTitleFull = "myWellemex";
        public const string AppPublisher = "myWELLEMEX s.r.o.";

        public const string EXTENSION_MYTALKEY_FOLDER = ".mtd";
        public const string EXTENSION_MYTALKEY_FILE = ".mtk";
        public const string EXTENSION_MYTALKEY_MESSAGE_FILE = ".mtm";
        public const string TOKEN_LICENSE_LABEL = "Wellemex";
        public const string FOLDER_STARTMENU = "\\Wellemex\\";
        public const string FOLDER_TEMP_FILES = "files";

        /// <summary>
        /// Together these describe 5 groups of 5 characters, 25 in all.
        /// </summary>
        public const int ACTCODE_CHARS_PER_GROUP = 5;
        public const int ACTCODE_GROUPS = 5;

        #endregion
        #endregion
        #region urls

        public const string helpdeskURL = "http://help.securemail.example";
        public const string GuideMyWellemexURL = helpdeskURL;
        public const string eshopURL = "http://www.securemail.example/koupit/";
        /// <summary>
        /// The format placeholder takes an email address.
        /// </summary>
        public const string URL_Subscription_Prolong = "http://www.securemail.example/muj-ucet/?email={0}";
        public const string URL_ChangeLog = "http://www.securemail.example/changelog";
        public const string caURL = "https://ca.securemail.example/rest/";
        public const string caHomeURL = "https://ca.securemail.example/";
        #endregion

        private const string pfxPwd = "wellemex";

        #region methods
        /// <summary>
        /// Returns Lib.CreateMD5Hash of a private constant, recomputed on each call instead of
        /// being stored.
        /// </summary>
        public static string PfxPwd()
        {
            return Lib.CreateMD5Hash(pfxPwd);
        }

        /// <summary>
        /// Reads the file version resource of the executing assembly's file on disk, not the
        /// assembly version attribute.
        /// </summary>
        public static string getProjectVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        public const string FILENAME_INVITE_OFT = "invite.oft";
        public static string GetFileInviteOft()
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), FILENAME_INVITE_OFT);     
        }

        public const string FILENAME_ENCRYPTED_OFT = "encrypted.msg";
        public static string GetTemplateEncryptedMail()
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), FILENAME_ENCRYPTED_OFT);    
        }

        #endregion
    }
}
