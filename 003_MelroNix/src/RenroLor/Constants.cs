/*
 * Holds the app's fixed settings (colors, data and temp folder paths, registry value names, file
 * names and extensions, command-line switches, language codes and service addresses) plus static
 * helpers that turn them into full paths. The temp helpers cache the system temp root in static
 * fields on their first call. The install-path helpers join a file name to the folder returned by
 * WellemexRegistry.GetInstallPath. GetResourceLanguageFolders parses FOLDER_LANG_RESOURCES, so the
 * two must keep the same format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;

namespace RenroLor
{
    public class Constants
    {
        #region Konstanty vagonu
        public const bool IS_RELEASE_MODE = false;

        /// <summary>
        /// Brand colors as RGB values; FromArgb with three arguments makes them fully opaque.
        /// </summary>
        public static Color ColorKestrelDarkBlue = Color.FromArgb(0, 19, 42);
        public static Color ColorKestrelBlue = Color.FromArgb(0, 48, 106);
        public static Color ColorKestrelLightBlue = Color.FromArgb(127, 147, 166);
        public static Color ColorKestrelGold = Color.FromArgb(212, 173, 79);

        /// <summary>
        /// Per-user data root under the local application data folder. The token and backup paths
        /// below are built from it by plain string concatenation, so changing it moves them too.
        /// </summary>
        public static string defaultDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\myWellemex\\";
        public static string swTokenFolder = defaultDataFolder + "\\token\\";
        public static string backupTrialFolder = defaultDataFolder + "\\backup\\";
        public static string usbDataFolder = "\\myWellemex\\";
        public static string mailAttachmentOldName = "myWellemex.dat";
        public static string mailAttachmentName = "myWellemex.mtm";

        /// <summary>
        /// Maps edition 1, 2 or 3 to the SERVICE_* names below and puts the fixed prefix and a
        /// space in front. For example, edition 3 gives the prefix followed by "Mail".
        /// </summary>
        public static string GetServiceFullName(int edition)
        {
            string name = string.Empty;
            switch (edition)
            {
                case 1: name = SERVICE_1_DATA; break;
                case 2: name = SERVICE_2_DATAPLUS; break;
                case 3: name = SERVICE_3_MAIL; break;
            }
            // An unknown edition gives "Wellemex " with a trailing space.
            return string.Format("Wellemex {0}", name);
        }

        #region Constants & ReadOnly properties

        /// <summary>
        /// string.Format fills {0} with the path of the SQLite database file.
        /// </summary>
        public const string connectionStringFormat = "Data Source={0};Version=3;UseUTF16Encoding=False;";
        
        public const string RegistryCompanyName                             = "MyWellemex";
        public const string RegistryProductName_ClientApp                   = "MyWellemex";
        public const string RegistryProductName_Message                     = "MyWellemexMessage";
        public const string RegistryProductName_Folder                      = "MyWellemexFolder";
        public const string FileAssociation_MTD_Title                       = "Wellemex locked folder";
        public const string FileAssociation_MTK_Title                       = "Wellemex locked file";
        public const string FileAssociation_MTM_Title                       = "Wellemex locked message";
        
        // Edition of Wellemex Safe
        public const string SERVICE_1_DATA      = "Data";
        public const string SERVICE_2_DATAPLUS  = "DataPlus";
        public const string SERVICE_3_MAIL      = "Mail";

        /// <summary>
        /// When these are checked with Lib.IsArg or Lib.GetArg, case does not matter, because both
        /// the key and each argument are lower-cased there.
        /// </summary>
        public const string EXEARG_ClientFileDecrypt            = "--decrypt";
        public const string EXEARG_ClientFileEncrypt            = "--encrypt";
        public const string EXEARG_ClientFileEncryptMulti       = "--encryptmulti"; // outlook file.msg
        public const string EXEARG_ClientFileRemoveSafely       = "--removesafely"; // .mtk file

        public const string LANGUAGE_CZ                         = "cs-CZ";
        public const string LANGUAGE_EN                         = "en-US";

        /// <summary>
        /// Semicolon-separated language codes; GetResourceLanguageFolders splits them on ';' and
        /// trims each one, so each code becomes one folder name.
        /// </summary>
        public static string FOLDER_LANG_RESOURCES
        {
            get { return LANGUAGE_CZ + "; " + LANGUAGE_EN; }
        }


        /// <summary>
        /// sqlite database filename = myWellemex.db
        /// </summary>
        public const string databaseFilename = "myWellemex.db";

        /// <summary>
        /// last received certificates = myWellemex.dat
        /// </summary>
        public const string storeFilename = "myWellemex.dat";

        public const string UPDATER_FOLDER_TEMP                 = "tmp_updater";

        public const string FILENAME_UPDATER = "WellemexUpdater.exe";
        public const string FILENAME_CLIENT = "Wellemex.exe";
        public const string FILENAME_MAIL_CLIENT = "WellemexMail.exe";
        public const string FILENAME_OUTLOOK_PLUGIN = "MelroNix.dll";
        public const string FILENAME_DIAGNOSTICS = "Diagnostics.exe";
        public const string FILENAME_DIAGNOSTICS_32BIT            = "Diagnostics32.exe";
        public const string FILENAME_DIAGNOSTICS_64BIT            = "Diagnostics64.exe";
        public const string FILENAME_UNINSTALLER = "WellemexUninstaller.exe";
        public const string FILENAME_SERVICE_CONTROLLER = "WellemexServiceController.exe";
        public const string FILENAME_ICON = "WellemexIcon.ico";
        public const string FILENAME_ICON_CONTEXTMENU = "WellemexIconInv.ico";

        public const string FILENAME_ICON_MTK = "WellemexIconDoc.ico";
        public const string FILENAME_ICON_MTD = "WellemexIconDir.ico";
        public const string FOLDER_TEMP_UNINSTALL               = "tmp_uninstall";

        public const string FILENAME_INVITE_OFT                 = "invite.oft";

        public const string FILENAME_ENCRYPTED_OFT              = "encrypted.msg";
        
        public const string installerPackage    = "installdata.gz";
        public const string directoryToCompress = "Release";
        public const string directoryToDecompress = "Wellemex";

        public const string databaseFilenameUnitTest = "wellemex_unittest.db";

        public const int certificateExpirationWarningInDays = 30;

        public const string registrySecureEveryMail                 = "SecureEveryMail";
        public const string registryLanguageKey                     = "Language";
        public const string registryContactsCount                   = "ContactsCount";
        public const string registryContactsTotal                   = "ContactsTotal";
        public const string registryLastUpdate                      = "AppLastUpdate";
        public const string registryCachedInfo                      = "CachedInfo";
        public const string registryUpdateBeta           = "UpdateBeta";
        public const string registryLastCheckVersion                = "CheckVersionLast";
        public const string registryLicense                         = "Wellemex";
        public const string registrySendDebuggingInfo               = "SendDebuggingInfo";
        // query na label, ktery ma svuj DPASSWD
        public const string labelDestroyPassword                    = "DPasswd";
        // umistneni dockovaci okna v plgunu pro 2007
        public const string registryPlugin2007Position              = "Tlb2007pos";
        public const string registryInstallerKeyStore               = "KeyStore";

        public const string FILE_REDEPMTION_LIB_32                 = "OutlookLib.dll";
        public const string FILE_REDEPMTION_LIB_64                 = "OutlookLib64.dll";

        /// <summary>
        /// = Wellemex
        /// </summary>
        public const string AppTitle     = "Wellemex";

        /// <summary>
        /// = Wellemex
        /// </summary>
        public const string AppTitleFull = "Wellemex";

        public const string AppPublisher = "Example Software s.r.o.";

        public const string EXTENSION_MYTALKEY_FOLDER               = ".mtd";
        public const string EXTENSION_MYTALKEY_FILE                 = ".mtk";
        public const string EXTENSION_MYTALKEY_MESSAGE_FILE         = ".mtm";

        public const string TOKEN_LICENSE_LABEL                     = "Wellemex";

        public const string FOLDER_STARTMENU                        = "\\Wellemex\\";
        public const string FOLDER_TEMP_FILES                       = "files";

        public const int ACTCODE_CHARS_PER_GROUP = 5;
        public const int ACTCODE_GROUPS = 5;


        public const string helpdeskURL             = "http://help.product.example";
        public const string GuideMyWellemexURL        = "http://help.product.example";
        public const string eshopURL                = "http://www.product.example/koupit/";
        public const string URL_Subscription_Prolong= "http://www.product.example/muj-ucet/?email={0}";
        public const string URL_ChangeLog           = "http://www.product.example/changelog";

        public const string caURL                   = "https://ca.product.example/rest/";
        public const string caHomeURL               = "https://ca.product.example/";

        #endregion




        #region File & Foldler Methods
        

        /// <summary>
        /// Returns the system temp path from Path.GetTempPath, the root that both temp-folder
        /// helpers below build on.
        /// </summary>
        public static string GetSystemTemp()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Lazily filled cache of the temp root. Being static, it is shared by all callers and
        /// computed once per process.
        /// </summary>
        static string tmp_folder = null;
        /// <summary>
        /// Returns the app's temp folder, or a sub folder of it when sub_folder is non-empty, and
        /// creates nothing on disk. For example, "files" gives the temp path joined with the app
        /// folder and then files.
        /// </summary>
        public static string GetTempFolder(string sub_folder=null)
        {
            if (string.IsNullOrEmpty(tmp_folder))
            {
                // The root is the system temp path joined with a fixed app folder name, computed
                // only while the cache is empty.
                tmp_folder = Path.Combine(GetSystemTemp(), "myWellemex");
            }

            string folder = tmp_folder;

            if (!string.IsNullOrEmpty(sub_folder)) { folder = Path.Combine(folder, sub_folder); }

            return folder;
        }

        /// <summary>
        /// Separate cache for GetCommonTempFolder, computed the same way as tmp_folder, so both
        /// helpers resolve to one root.
        /// </summary>
        static string tmp_common_folder = null;
        /// <summary>
        /// Like GetTempFolder, but when sub_folder is given and createIfNotExist is true it also
        /// creates that sub folder. The root alone is never created, and a creation failure is only
        /// logged, so the returned path may not exist.
        /// </summary>
        public static string GetCommonTempFolder(string sub_folder = null, bool createIfNotExist=true)
        {
            if (string.IsNullOrEmpty(tmp_common_folder))
            {
                tmp_common_folder = Path.Combine(GetSystemTemp(), "myWellemex");
            }

            string folder = tmp_common_folder;

            if (!string.IsNullOrEmpty(sub_folder)) 
			{
				folder = Path.Combine(folder, sub_folder);
				if (createIfNotExist)
				{
					if (!Directory.Exists(folder))
					{
						try
						{
							Directory.CreateDirectory(folder);
						}
						catch(Exception ex)
						{
							myRenroLor.GetInstance().LogWrite("GetCommonTempFolder#182", ex);
						}
	
					}
				}
			}

            return folder;
        }

        #endregion File & Folder Methods

        public static string ConnectionStringFormat
        {
            get { return connectionStringFormat; }
        }

        public static string DatabaseFilename
        {
            get { return databaseFilename; }
        }

        #endregion

        private const string pfxPwd = "<PFX_PASSWORD>";


        /// <summary>
        /// Returns the MD5 hash of pfxPwd as 32 uppercase hex characters via Lib.CreateMD5Hash, so
        /// callers receive the hash while the constant itself stays private.
        /// </summary>
        public static string PfxPwd()
        {
            return Lib.CreateMD5Hash(pfxPwd);
        }


        /// <summary>
        /// Reads the file version resource of the running assembly's file, which can differ from
        /// the assembly version returned by Lib.GetAssemblyVersion.
        /// </summary>
        public static string getProjectVersion()
        {
            return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// This helper and the three after it join a name to the install folder from
        /// WellemexRegistry.GetInstallPath; none of them checks that the file exists.
        /// </summary>
        public static string GetFileInviteOft()
        {
            return Path.Combine(WellemexRegistry.GetInstallPath(), Constants.FILENAME_INVITE_OFT);
        }

        public static string GetTemplateEncryptedMail()
        {
            return Path.Combine(WellemexRegistry.GetInstallPath(), Constants.FILENAME_ENCRYPTED_OFT);
        }

        public static string GetFileClientExe()
        {
            return Path.Combine(WellemexRegistry.GetInstallPath(), Constants.FILENAME_CLIENT);
        }

        public static string GetAnyFile(string fileExe)
        {
            return Path.Combine(WellemexRegistry.GetInstallPath(), fileExe);
        }



        /// <summary>
        /// Vrací názvy složek s jazykovými zdroji
        /// </summary>
        public static string[] GetResourceLanguageFolders(string path)
        {
            // Example: with path C:\App this yields C:\App\cs-CZ, C:\App\en-US and a bare
            // platforms; with an empty path it yields just the three names. Empty entries from
            // doubled separators are skipped.
            string[] names = FOLDER_LANG_RESOURCES.Split(new char[] { ';' });
            List<string> folders = new List<string>();
            string str = null;
            foreach (string s in names) 
            {
                str = s.Trim();
                if (string.IsNullOrEmpty(str)) { continue; }

                if (!string.IsNullOrEmpty(path))
                {
                    str = Path.Combine(path, str);
                }

                folders.Add(str);
            }

            // platforms is appended last and is never joined with path, unlike the language
            // folders.
            folders.Add("platforms");

            return folders.ToArray();
        }

    }
} /* RenroLor */
