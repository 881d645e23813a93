/*
 * Central store of shared application settings: display colours, registry value names, file and
 * folder names, extensions, command-line switches, service titles and web addresses. It also holds
 * small helpers that build paths from them. Per-user data folders are fixed when the type
 * initializes. Temp folder bases are computed on first call and cached in static fields.
 * Install-folder files are combined with TalkeyRegistry.GetInstallPath on each call.
 * GetResourceLanguageFolders derives its list from FOLDER_LANG_RESOURCES, so the language
 * constants and that property must stay in step.
 */
using System.Security.Permissions;
using System.Collections.Generic;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Reflection;
using System.Diagnostics;
using System.Linq;

namespace LanraDor
{
    public class Constants
    {
        /// <summary>
        /// These are static fields rather than constants because C# does not allow a struct such as
        /// Color to be const. They are not readonly, so they can be reassigned at run time.
        /// </summary>
        public static Color ColorKestrelDarkBlue = Color.FromArgb(0, 19, 42);
        public static Color ColorKestrelBlue = Color.FromArgb(0, 48, 106);
        public static Color ColorKestrelLightBlue = Color.FromArgb(127, 147, 166);
        public static Color ColorKestrelGold = Color.FromArgb(212, 173, 79);

        public const bool IS_RELEASE_MODE = false;
        /// <summary>
        /// Holds one {0} placeholder for the data source; ConnectionStringFormat returns the same
        /// text as a property.
        /// </summary>
        public const string connectionStringFormat = "Data Source={0};Version=3;UseUTF16Encoding=False;";
        public const string RegistryCompanyName = "MivoNix";
        public const string RegistryProductName_ClientApp = "MivoNix";
        public const string RegistryProductName_Message = "MivoNixMessage";
        public const string RegistryProductName_Folder = "MivoNixFolder";
        public const string FileAssociation_MTD_Title = "Wellemex locked folder";
        public const string FileAssociation_MTK_Title = "Wellemex locked file";
        public const string FileAssociation_MTM_Title = "Wellemex locked message";
        public const string SERVICE_1_DATA = "Data";
        public const string SERVICE_2_DATAPLUS = "DataPlus";
        public const string SERVICE_3_MAIL = "Mail";

        public const string EXEARG_ClientFileDecrypt = "--decrypt";
        public const string EXEARG_ClientFileEncrypt = "--encrypt";
        public const string EXEARG_ClientFileEncryptMulti = "--encryptmulti";
        public const string EXEARG_ClientFileRemoveSafely = "--removesafely";

        /// <summary>
        /// Static initializers run in textual order, so swTokenFolder and backupTrialFolder capture
        /// this value as it stands at type initialization. Reassigning it later does not update
        /// them.
        /// </summary>
        public static string defaultDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\mivoNix\\";
        public static string swTokenFolder = defaultDataFolder + "\\token\\";
        public static string backupTrialFolder = defaultDataFolder + "\\backup\\";
        public static string usbDataFolder = "\\mivoNix\\";
        public static string mailAttachmentOldName = "mivoNix.dat";
        public static string mailAttachmentName = "mivoNix.mtm";

        public const string LANGUAGE_CZ = "cs-CZ";
        public const string LANGUAGE_EN = "en-US";

        /// <summary>
        /// Edition 1 to 3 selects the service name. Any other value gives "Wellemex " with an empty
        /// name after the space.
        /// </summary>
        public static string GetServiceFullName(int edition)
        {
            string s = string.Empty;
            switch (edition)
            {
                case 1:
                    s = SERVICE_1_DATA;
                    break;
                case 2:
                    s = SERVICE_2_DATAPLUS;
                    break;
                case 3:
                    s = SERVICE_3_MAIL;
                    break;
            }
            return string.Format("Wellemex {0}", s);
        }

        /// <summary>
        /// Semicolon-separated language tags, split and trimmed by GetResourceLanguageFolders. A
        /// new resource language must be added here to get a folder entry.
        /// </summary>
        public static string FOLDER_LANG_RESOURCES
        {
            get
            {
                return LANGUAGE_CZ + "; " + LANGUAGE_EN;
            }
        }

        public const string databaseFilename = "mivoNix.db";
        public const string storeFilename = "mivoNix.dat";
        public const string UPDATER_FOLDER_TEMP = "tmp_updater";

        // jednotlive soubory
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
        public const string FOLDER_TEMP_UNINSTALL = "tmp_uninstall";
        public const string FILENAME_INVITE_OFT = "invite.oft";
        public const string FILENAME_ENCRYPTED_OFT = "encrypted.msg";

        public const string installerPackage = "installdata.gz";
        public const string directoryToCompress = @"Release";
        public const string directoryToDecompress = "Wellemex";

        public static string GetSystemTemp()
        {
            return System.IO.Path.GetTempPath();
        }

        /// <summary>
        /// Cached base path, filled on the first GetTempFolder call from the system temp path and
        /// reused afterwards.
        /// </summary>
        static string tmp_folder;
        /// <summary>
        /// Only builds the path and creates neither the base folder nor the subfolder. With
        /// sub_folder "files", the result is the fixed folder under the system temp path combined
        /// with "files".
        /// </summary>
        public static string GetTempFolder(string sub_folder = null)
        {
            if (string.IsNullOrEmpty(tmp_folder))
            {
                tmp_folder = System.IO.Path.Combine(GetSystemTemp(), "mivoNix");
            }

            string path = tmp_folder;
            if (!string.IsNullOrEmpty(sub_folder))
            {
                path = System.IO.Path.Combine(path, sub_folder);
            }

            return path;
        }

        static string tmp_common_folder;
        /// <summary>
        /// Unlike GetTempFolder, this creates the subfolder when createIfNotExist is true and the
        /// folder is missing, and CreateDirectory also makes a missing base folder. With no
        /// sub_folder, nothing is created. A failed creation is logged through myTalkeyLib and the
        /// path is still returned, so callers cannot assume it exists.
        /// </summary>
        public static string GetCommonTempFolder(string sub_folder = null, bool createIfNotExist = true)
        {
            if (string.IsNullOrEmpty(tmp_common_folder))
            {
                tmp_common_folder = System.IO.Path.Combine(GetSystemTemp(), "mivoNix");
            }
            string path = tmp_common_folder;
            if (!string.IsNullOrEmpty(sub_folder))
            {
                path = System.IO.Path.Combine(path, sub_folder);

                if ((createIfNotExist) && (!System.IO.Directory.Exists(path)))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    catch(Exception ex)
                    {
                        myTalkeyLib.GetInstance().LogWrite("GetCommonTempFolder#182", ex);
                    }
                }
            }

            return path;
        }

        public static String ConnectionStringFormat
        {
            get { return connectionStringFormat; }
        }

        public static String DatabaseFilename
        {
            get { return databaseFilename; }
        }

        public const string databaseFilenameUnitTest = "wellemex_unittest.db";
        public const int certificateExpirationWarningInDays = 30;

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

        private const string pfxPwd = "PFX_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Callers receive the result of Lib.CreateMD5Hash applied to the private constant, never
        /// the constant itself.
        /// </summary>
        public static string PfxPwd()
        {
            return Lib.CreateMD5Hash(pfxPwd);
        }

        public const string FILE_REDEPMTION_LIB_32 = "OutlookLib.dll";
        public const string FILE_REDEPMTION_LIB_64 = "OutlookLib64.dll";

        public const string AppTitle = "Wellemex";
        public const string AppTitleFull = "Wellemex";
        public const string AppPublisher = "mivoNix s.r.o.";

        public const string EXTENSION_MIVONIX_FOLDER = ".mtd";
        public const string EXTENSION_MIVONIX_FILE = ".mtk";
        public const string EXTENSION_MIVONIX_MESSAGE_FILE = ".mtm";

        public const string TOKEN_LICENSE_LABEL = "Wellemex";

        public const string FOLDER_STARTMENU = "\\Wellemex\\";

        public const string FOLDER_TEMP_FILES = "files";

        /// <summary>
        /// Reads the file version resource of the assembly that contains this code, which may
        /// differ from the process's entry program.
        /// </summary>
        public static string getProjectVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Each install-folder helper calls TalkeyRegistry.GetInstallPath anew and combines the
        /// result with a fixed file name.
        /// </summary>
        public static string GetFileInviteOft()
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), FILENAME_INVITE_OFT);
        }

        public static string GetTemplateEncryptedMail()
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), FILENAME_ENCRYPTED_OFT);
        }

        public static string GetFileClientExe()
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), FILENAME_CLIENT);
        }

        /// <summary>
        /// Accepts any file name. If fileExe is already an absolute path, Path.Combine returns it
        /// unchanged and ignores the install path.
        /// </summary>
        public static string GetAnyFile(string fileExe)
        {
            return Path.Combine(TalkeyRegistry.GetInstallPath(), fileExe);
        }

        public const string GuideMivoNixURL = "http://help.vendor.example";
        public const string helpdeskURL = "http://help.vendor.example";
        public const string eshopURL = @"http://www.vendor.example/koupit/";
        public const string URL_Subscription_Prolong = @"http://www.vendor.example/muj-ucet/?email={0}";
        public const string URL_ChangeLog = @"http://www.vendor.example/changelog";

        public const string caURL = "https://ca.vendor.example/rest/";
        public const string caHomeURL = "https://ca.vendor.example/";

        /// <summary>
        /// Together these describe 5 groups of 5 characters, 25 characters in all.
        /// </summary>
        public const int ACTCODE_CHARS_PER_GROUP = 5;
        public const int ACTCODE_GROUPS = 5;

        /// <summary>
        /// Example: path "bin" yields "bin\cs-CZ", "bin\en-US" and "platforms"; a null or empty
        /// path leaves the tags bare. "platforms" is always added last and never combined with
        /// path.
        /// </summary>
        public static string[] GetResourceLanguageFolders(string path)
        {
            string[] langs = FOLDER_LANG_RESOURCES.Split(';');
            List<string> res = new List<string>();
            string s;

            foreach (string l in langs)
            {
                // Trim removes the space after each semicolon, and empty pieces, such as one after
                // a trailing separator, are skipped.
                s = l.Trim();
                if (!string.IsNullOrEmpty(s))
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        s = Path.Combine(path, s);
                    }
                    res.Add(s);
                }
            }
            res.Add("platforms");

            return res.ToArray();
        }
    }
}
