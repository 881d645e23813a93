/*
 * Keeps the application's settings in the registry and registers its mail plugins. Settings sit
 * under one key in the current user hive and one in the local machine hive, and several getters
 * try one hive and then the other. Settings reads go through readFromFix64, which also tries the
 * Wow6432Node variant and copies a value found there back to the requested path. Writes go through
 * setRegValue and are stored as strings. The Thunderbird methods add or remove the extension value
 * and keep the install folder in the machine Path in step with it.
 */
namespace RenroLor
{
    using Microsoft.Win32;
    using System;
    using System.Text;
    using System.IO;
    using System.Threading;

    public class WellemexRegistry
    {
        /// <summary>
        /// Full paths that include the hive name, as Registry.GetValue and SetValue take them;
        /// OpenSubKey on a hive root needs the relative form.
        /// </summary>
        private const string regKeyPath_LocalMachine = @"HKEY_LOCAL_MACHINE\Software\MyWellemex\Wellemex"; //wellemexKey
        private const string regKeyPath_CurrentUser = @"HKEY_CURRENT_USER\Software\MyWellemex\Wellemex";
        private const string regKeyPath_myWellemexRoot = @"Software\MyWellemex";

        private const string regKeyLanguage = "Language";
        private const string regKeyInstallPath = "InstallPath";
        private const string regTokenVersion = "TokenVersion";

        private const string regOutlookPathFmt = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\{0}.0\"; //outlookKeyFormat
        private const string regOutlookValue = "InstallPath"; //outlookKeyValue
        /// <summary>
        /// The same add-in key as regAddinPath, relative to the current user hive for OpenSubKey.
        /// </summary>
        private const string regAddinPathPart = @"Software\Microsoft\Office\Outlook\Addins\myWellemex"; //fullkeyPath
        private const string regAddinPath = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Outlook\Addins\myWellemex"; //fullkeyPath

        /// <summary>
        /// The value named regThundPlugin_Name under this key holds the extension folder;
        /// IsRegisteredThunderbirdPlugin checks whether it is present.
        /// </summary>
        private const string regThundPlugin_Key = @"HKEY_CURRENT_USER\Software\Mozilla\Thunderbird\Extensions";
        private const string regThundPlugin_Name = @"myWellemex.Thunderbird@myWellemex.com";

        private const string regEnvVar_Path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        private const string regAddinDescriptionValue = "Description";
        private const string regAddinFriendlyNameValue = "FriendlyName";
        private const string regAddinLoadBehaviorValue = "LoadBehavior";
        private const string regAddinManifestValue = "Manifest";

        /// <summary>
        /// Error text of the latest readFromFix64 call. It is reset when that call starts and
        /// shared by every caller and thread, so it describes only the most recent read.
        /// </summary>
        private static string readFromFix64_exception = null;

        /// <summary>
        /// Makes a full path relative to its hive by dropping a leading HKEY_CURRENT_USER or
        /// HKEY_LOCAL_MACHINE (in any case) and one backslash. For example, regThundPlugin_Key
        /// becomes "Software\Mozilla\Thunderbird\Extensions". The hive is not reported, so the
        /// caller must open the matching root.
        /// </summary>
        private static string getWithoutPrefix(string reg_key)
        {
            if (string.IsNullOrEmpty(reg_key)) return string.Empty;

            string[] prefix = new string[] { @"HKEY_CURRENT_USER", @"HKEY_LOCAL_MACHINE" };

            foreach (string p in prefix)
                if (reg_key.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                    reg_key = reg_key.Remove(0, p.Length);

            if (reg_key.StartsWith(@"\")) reg_key = reg_key.Remove(0, 1);

            return reg_key;
        }

        /// <summary>
        /// Fix64KeyTo32
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string Fix64KeyTo32(string key)
        {
            // On a 64-bit system as reported by Lib.IsOs64, inserts "Wow6432Node\" after the first
            // "SOFTWARE\" found ignoring case; 9 is that segment's length. So
            // "HKEY_LOCAL_MACHINE\Software\MyWellemex\Wellemex" gains "Wow6432Node\" after
            // "Software\". A path without the segment comes back unchanged.
            if (Lib.IsOs64())
            {
                int i = key.ToUpper().IndexOf("SOFTWARE\\");
                if (i >= 0) return key.Insert(i+9, @"Wow6432Node\");
            }

            return key;
        }

        /// <summary>
        /// readFromFix64 - złożona funkcja czytania rejestru - sprawdza klucz z "Wow6432Node" i bez. W ten sposób funkcja działa dobrze na systemach 64bitowych
        /// </summary>
        /// <param name="key"></param>
        /// <param name="read_value"></param>
        /// <param name="default_value"></param>
        /// <returns></returns>
        private static string readFromFix64(string key, string read_value, string default_value)
        {
            // Can return null when neither key exists, because Registry.GetValue gives null for a
            // missing key and the default only for a missing value.
            string r = null;

            readFromFix64_exception = string.Empty;

            try
            {
                r = (string)Registry.GetValue(key, read_value, string.Empty);
            }
            catch (Exception ex) { readFromFix64_exception = "#84: " + ex.Message; }

            // Only an empty first read leads to the Wow6432Node lookup. That lookup uses
            // default_value, so a non-empty default returned for a missing value is also written
            // back below.
            if (string.IsNullOrEmpty(r))
            {
                try
                {
                    r = (string)Registry.GetValue(Fix64KeyTo32(key), read_value, default_value);
                }
                catch (Exception ex) { readFromFix64_exception += ", #97: " + ex.Message; }

                if (!string.IsNullOrEmpty(r))
                {
                    try
                    {
                        // Copying the value to the requested path lets later reads succeed on
                        // their first try. SetValue creates missing keys, and a failed write only
                        // adds to readFromFix64_exception.
                        Registry.SetValue(key, read_value, r);
                    }
                    catch (Exception ex) { readFromFix64_exception += ", #109: " + ex.Message; }
                }
            }

            return r;
        }

        /// <summary>
        /// setRegValue
        /// </summary>
        /// <param name="where"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool setRegValue(string where, string key, object value)
        {
            // Every value is stored through ToString, so SetContactsCount(42) writes the string
            // "42". Null becomes empty, an empty value name is refused, and any exception gives
            // false.
            if (string.IsNullOrEmpty(key)) return false;
            if (value == null) value = string.Empty;
            try
            {
                Registry.SetValue(where, key, value.ToString());
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// getRegValue
        /// </summary>
        /// <param name="where"></param>
        /// <param name="key"></param>
        /// <param name="default_value"></param>
        /// <returns></returns>
        private static string getRegValue(string where, string key, string default_value)
        {
            string res = string.Empty;
            try
            {
                res = readFromFix64(where, key, default_value);
            }
            catch { res = default_value; }
            return res;
        }

        /// <summary>
        /// deleteSubKey_CurrentUser
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static bool deleteSubKey_CurrentUser(string key)
        {
            try
            {
                // DeleteSubKey throws when the key is missing or still has subkeys, so both cases
                // return false.
                Registry.CurrentUser.DeleteSubKey(key);
            }
            catch (Exception) { return false; }

            return true;
        }

        /// <summary>
        /// SetLanguage <--> GetLanguage
        /// </summary>
        /// <param name="langName"></param>
        public static void SetLanguage(string langName = null)
        {
            // Defaults to the UI culture name, for example "pl-PL". The value goes only to the
            // current user key, which GetLanguage reads before the local machine key.
            if (string.IsNullOrEmpty(langName)) langName = Thread.CurrentThread.CurrentUICulture.ToString();

            setRegValue(regKeyPath_CurrentUser, regKeyLanguage, langName);
        }

        /// <summary>
        /// GetLanguage
        /// </summary>
        public static string GetLanguage()
        {
            string r = getRegValue(regKeyPath_CurrentUser, regKeyLanguage, "");
            if (string.IsNullOrEmpty(r))
            {
                r = getRegValue(regKeyPath_LocalMachine, regKeyLanguage, "");
            }

            return r;
        }

        public static void RegisterThunderbirdPlugin()
        {
            // Unlike unregistering, a failed registry write here is not caught; it reaches the
            // caller before the Path update runs.
            string s = Path.Combine(GetInstallPath(), "extension");
            Registry.SetValue(regThundPlugin_Key, regThundPlugin_Name, s);

            UpdateThunderBirdEnvVars(true);
        }

        public static void UnregisterThunderbirdPlugin()
        {
            string s = Path.Combine(regThundPlugin_Key, regThundPlugin_Name);
            try
            {
                s = regThundPlugin_Key;
                s = getWithoutPrefix(s);
                // The key is opened writable so DeleteValue can run. A missing value throws and is
                // only logged, and the Path update below runs in either case.
                RegistryKey k = Registry.CurrentUser.OpenSubKey(s, true);

                if (k != null) k.DeleteValue(regThundPlugin_Name);
            }
            catch (Exception ex) { myRenroLor.GetInstance().LogWrite("UnregisterThunderbirdPlugin#248", ex); }

            UpdateThunderBirdEnvVars(false);
        }

        public static bool IsRegisteredThunderbirdPlugin()
        {
            string s = Path.Combine(regThundPlugin_Key, regThundPlugin_Name);
            try
            {
                // Counts as registered only when the value exists with non-empty data; any read
                // error counts as not registered.
                string r = Lib.GetString(Registry.GetValue(regThundPlugin_Key, regThundPlugin_Name, ""), "");
                if (!string.IsNullOrEmpty(r)) return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Edits the machine-wide Path variable. Entries are compared in lower case without a
        /// leading or trailing backslash, and the result is true when nothing needs doing. Path is
        /// read unexpanded and written back with its own value kind, so references such as
        /// %SystemRoot% stay.
        /// </summary>
        internal static bool UpdateThunderBirdEnvVars(bool add)
        {
            try
            {
                // A missing Environment key leaves envKey null, so the next call throws and the
                // outer catch returns false.
                RegistryKey envKey = Registry.LocalMachine.OpenSubKey(getWithoutPrefix(regEnvVar_Path));
                string s = Lib.GetString(envKey.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames), "");
                RegistryValueKind pathKind = envKey.GetValueKind("Path");
                envKey.Close();

                // An empty Path is left untouched and reported as false.
                if (string.IsNullOrEmpty(s)) return false;

                string[] values = s.Split(';');
                bool found = false;

                string myWellemexPath = GetInstallPath().ToLower();
                myWellemexPath = Lib.RemoveEndBackSlash(myWellemexPath);

                foreach(string v in values)
                {
                    if (Lib.RemoveBackSlashes(v.ToLower()) == myWellemexPath) { found = true; break; }
                }

                string s_new = null;

                // Removal rebuilds Path from the entries that don't match, each followed by ';'.
                // With an install path of C:\App, "C:\A;C:\App\;C:\B" becomes "C:\A;C:\B;".
                if (!add)
                {
                    if (!found) return true;

                    StringBuilder sb = new StringBuilder();

                    foreach (string v in values)
                    {
                        if (Lib.RemoveBackSlashes(v.ToLower()) != myWellemexPath)
                        {
                            sb.AppendFormat("{0};", v);
                        }
                    }

                    s_new = sb.ToString();
                }

                else
                {
                    // Adding appends the install path in its stored case after a ';' separator, so
                    // "C:\A" becomes "C:\A;" followed by the path.
                    if (found) return true;
                    if (!s.EndsWith(";")) s += ";";
                    s_new = s + GetInstallPath();
                }

                // The write goes to the local machine hive; if it throws, the exception is
                // swallowed and the result is false.
                if (!String.IsNullOrEmpty(s_new)) Registry.SetValue(regEnvVar_Path, "Path", s_new, pathKind);

                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// GetOutlookAddinPath
        /// </summary>
        /// <param name="bitness"></param>
        public static string GetOutlookAddinPath(string bitness)
        {
            // x86
            if (string.Compare(bitness, "x86", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // For x86 the manifest is read with the Wow6432Node fallback. The manifest is
                // stored as a URI, so its directory carries a "file:\" prefix that is stripped.
                // Without a manifest the result is empty.
                string manifest = readFromFix64(regAddinPath, regAddinManifestValue, string.Empty);
                if (string.IsNullOrEmpty(manifest)) return string.Empty;
                return Path.GetDirectoryName(manifest).Replace("file:\\", "");
            }

            // x64
            string manifest64 = (string)Registry.GetValue(regAddinPath, regAddinManifestValue, string.Empty);
            // Any bitness other than "x86", null included, reads the value directly with no
            // Wow6432Node fallback or write-back.
            if (string.IsNullOrEmpty(manifest64)) return string.Empty;
            return Path.GetDirectoryName(manifest64).Replace("file:\\", "");
        }

        /// <summary>
        /// IsRegisteredPlugin
        /// </summary>
        /// <returns></returns>
        public static bool IsRegisteredOutlookPlugin()
        {
            // The add-in counts as registered when its key exists, whatever values the key holds.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(regAddinPathPart))
            {
                if (k == null) return false;
                return true;
            }
        }

        /// <summary>
        /// Checks the two earlier add-in key names in turn; either one existing is enough.
        /// </summary>
        private static bool isRegisteredOutlookOlderVersions()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\MelroNix"))
            {
                if (k != null) return true;
            }

            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\WellemexOutlook2013"))
            {
                if (k != null) return true;
            }

            return false;
        }

        /// <summary>
        /// removeOutlookOldies
        /// </summary>
        private static void removeOutlookOldies()
        {
            // Each delete stands alone, so a failure on the first still lets the second run;
            // neither result is reported.
            deleteSubKey_CurrentUser(@"Software\Microsoft\Office\Outlook\Addins\MelroNix");
            deleteSubKey_CurrentUser(@"Software\Microsoft\Office\Outlook\Addins\WellemexOutlook2013");
        }

        public static void SavePlugin2007Position(string data)
        {
            // An empty position is ignored, so this call cannot clear a stored one.
            if(string.IsNullOrEmpty(data)) return;
            
            setRegValue(regKeyPath_CurrentUser, "Tlb2007pos", data);
        }

        public static string LoadPlugin2007Position()
        {
            return getRegValue(regKeyPath_CurrentUser, "Tlb2007pos", string.Empty);
        }

        public static string GetInstallPath()
        {
            // Tries the local machine key first, then the current user key, then the Program Files
            // default. The error log names only the local machine key but carries the exceptions
            // of whichever read ran last.
            string s = getRegValue(regKeyPath_LocalMachine, regKeyInstallPath, string.Empty);
            if (string.IsNullOrEmpty(s))
            {
                s = getRegValue(regKeyPath_CurrentUser, regKeyInstallPath, string.Empty);
            }

            if (string.IsNullOrEmpty(s))
            {
                Log.WriteLog(Log.LogLevel.Error,
                    "GetInstallPath#375",
                    "REG_VALUE [{0} / {1} ] is null! EXC=[{2}]", new object[] {regKeyPath_LocalMachine, regKeyInstallPath, readFromFix64_exception});
            }

            if (string.IsNullOrEmpty(s))
            {
                try
                {
                    // SpecialFolder.ProgramFiles follows the process bitness, and the combined
                    // path ends with a backslash.
                    s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"myWellemex\");
                }
                catch (Exception ex) { myRenroLor.GetInstance().LogWrite("GetInstallPath#383", ex); }
            }


            return s;
        }

        public static bool IsSecureEveryMail()
        {
            string s = getRegValue(regKeyPath_CurrentUser, "SecureEveryMail", "");
            if (string.IsNullOrEmpty(s))
            {
                // Only the exact string "1" means on, so "true" or "01" read as off. The local
                // machine default "0" applies only when that key exists without the value.
                s = getRegValue(regKeyPath_LocalMachine, "SecureEveryMail", "0");
            }

            return s == "1";
        }

        public static bool SetContactsCount(int count)
        {
            bool r = setRegValue(regKeyPath_CurrentUser, "ContactsCount", count);
            return r;
        }

        /// <summary>
        /// The OLUI subkey of the current user settings key holds the list view column and control
        /// size values.
        /// </summary>
        private static string keyForOutlookUI = regKeyPath_CurrentUser + @"\OLUI";
        /// <summary>
        /// Always writes the generic LVC.&lt;lbName&gt; value. When the folder name is non-empty
        /// after NLDiacritics.ToCestina, it also writes LVC.&lt;lbName&gt;.&lt;folder&gt;. For
        /// lbName "lv" and a converted folder name F, that means "LVC.lv" and "LVC.lv.F". The
        /// result reflects the last write made.
        /// </summary>
        public static bool SetListViewCols(string lbName, string folderName, string value)
        {
            if (string.IsNullOrEmpty(lbName)) lbName = "any";
            folderName = NLDiacritics.ToCestina(folderName);

            bool r = setRegValue(keyForOutlookUI, string.Format("LVC.{0}", lbName), value);
            if (!string.IsNullOrEmpty(folderName)) r = setRegValue(keyForOutlookUI, string.Format("LVC.{0}.{1}", lbName, folderName), value);
            return r;
        }

        public static string GetListViewCols(string lbName, string folderName)
        {
            if (string.IsNullOrEmpty(lbName)) lbName = "any";
            folderName = NLDiacritics.ToCestina(folderName);

            string r = null;

            // The folder-specific value wins. Without it the generic value is returned; with an
            // empty folder name the first lookup is "LVC.lv.", which SetListViewCols never writes.
            r = getRegValue(keyForOutlookUI, string.Format("LVC.{0}.{1}", lbName, folderName), "");

            if (string.IsNullOrEmpty(r))
            {
                r = getRegValue(keyForOutlookUI, string.Format("LVC.{0}", lbName), "");
            }

            return r;
        }

        public static bool SetControlSize(string ctrlName, string value)
        {
            // Empty control names are refused: this returns false and GetControlSize returns an
            // empty string.
            if (string.IsNullOrEmpty(ctrlName)) return false;
            return setRegValue(keyForOutlookUI, string.Format("Size.{0}", ctrlName), value);
        }

        public static string GetControlSize(string ctrlName)
        {
            if (string.IsNullOrEmpty(ctrlName)) return string.Empty;
            return getRegValue(keyForOutlookUI, string.Format("Size.{0}", ctrlName), "");
        }
    }
}
