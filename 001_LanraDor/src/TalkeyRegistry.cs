/*
 * Static helpers that keep application settings and plug-in registrations in the Windows registry.
 * Settings live under Software\MyTalkey\Talkey in both the current-user and local-machine hives;
 * most getters try current user first, and GetInstallPath tries local machine first. Settings
 * reads go through readFromFix64, which falls back to the Wow6432Node view on 64-bit systems and
 * copies a value found there back to the plain key. Its errors go into a shared static string that
 * GetInstallPath logs. Mail-client registration also edits the machine Path variable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace LanraDor
{
    /**
     * Class, handling talkey application registry settings.
     * 
     * Base location is LOCAL_MACHINE/Software/MyTalkey/Talkey
     * and CURRENT_USER/Software/MyTalkey/Talkey.
     * 
     */
    public class TalkeyRegistry
    {
        /// <summary>
        /// Full paths that include the hive name, as Registry.GetValue and Registry.SetValue
        /// expect.
        /// </summary>
        const string regKeyPath_LocalMachine = "HKEY_LOCAL_MACHINE\\Software\\MyTalkey\\Talkey";
        const string regKeyPath_CurrentUser = "HKEY_CURRENT_USER\\Software\\MyTalkey\\Talkey";
        const string regKeyPath_myTalkeyRoot = @"Software\MyTalkey";

        const string regKeyLanguage = "Language";
        const string regKeyInstallPath = "InstallPath";

        const string regTokenVersion = "TokenVersion";

        // Outlook installation
        const string regOutlookPathFmt = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\{0}.0\";
        const string regOutlookValue = "InstallPath";

        /// <summary>
        /// The relative form serves CurrentUser.OpenSubKey and the composed full form serves
        /// Registry.GetValue, so both always name the same key.
        /// </summary>
        const string regAddinPathPart = @"Software\Microsoft\Office\Outlook\Addins\myTalkey";
        const string regAddinPath = @"HKEY_CURRENT_USER\" + regAddinPathPart;

        // Thunderbird
        const string regThundPlugin_Key = @"HKEY_CURRENT_USER\Software\Mozilla\Thunderbird\Extensions";
        const string regThundPlugin_Name = @"myTalkey.Thunderbird@myTalkey.com";
        const string regEnvVar_Path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";   //env vars for thunderbird

        const string regAddinDescriptionValue = "Description";
        const string regAddinFriendlyNameValue = "FriendlyName";
        const string regAddinLoadBehaviorValue = "LoadBehavior";
        const string regAddinManifestValue = "Manifest";

        #region Private methods

        /// <summary>
        /// Makes a full path relative to its hive, case-insensitively:
        /// "HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet" becomes "SYSTEM\CurrentControlSet". Null
        /// or empty gives empty, and a path without either hive prefix only loses a leading
        /// backslash.
        /// </summary>
        private static string getWithoutPrefix(string reg_key)
        {
            if (string.IsNullOrEmpty(reg_key)) { return string.Empty; }
            string[] keys = new string[] 
            { 
                "HKEY_CURRENT_USER",
                "HKEY_LOCAL_MACHINE",
            };
            foreach (string key in keys)
            {
                if (reg_key.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    reg_key = reg_key.Remove(0, key.Length);
                }
            }
            
            if(reg_key.StartsWith("\\"))
            {
                reg_key = reg_key.Remove(0, 1);
            }

            return reg_key;
        }
        /// <summary>
        /// When Lib.IsOs64 is true, inserts "Wow6432Node\" after the first "SOFTWARE\", matched
        /// case-insensitively. In "HKEY_LOCAL_MACHINE\Software\MyTalkey\Talkey" the match is at
        /// index 19, so the insert goes at 28, giving "...\Software\Wow6432Node\MyTalkey\Talkey".
        /// Paths without "SOFTWARE\", and all paths when the check is false, come back unchanged.
        /// </summary>
        private static string Fix64KeyTo32(string key)
        {
            if(Lib.IsOs64())
            {
                int index = key.ToUpper().IndexOf("SOFTWARE\\");
                if (index >= 0)
                {
                    return key.Insert(index + "SOFTWARE\\".Length, @"Wow6432Node\");
                }
            }

            return key;
        }
        /// <summary>
        /// Error text from the latest readFromFix64 call only; each call clears it first.
        /// </summary>
        private static String readFromFix64_exception;

        /// <summary>
        /// Reads the plain key with an empty default. Registry.GetValue gives null for a missing
        /// key and the default for a missing value, and the string cast throws for non-string kinds
        /// such as DWORD. Each of these leads to a second read in the Wow6432Node view, which uses
        /// the caller's default. Any non-empty second result, including that default when only the
        /// value was missing, is written back to the plain key. The result is null when neither key
        /// exists.
        /// </summary>
        private static string readFromFix64(string key, string read_value, string default_value)
        {
            string rd = null;
            readFromFix64_exception = string.Empty;
            try
            {
                rd = (string)Microsoft.Win32.Registry.GetValue(key, read_value, string.Empty);
            }
            catch (Exception ex)
            {
                // The numbered prefixes show which of the three steps failed when the text is
                // logged.
                readFromFix64_exception = "#84: " + ex.Message;
            }

            if (string.IsNullOrEmpty(rd))
            {
                try
                {
                    string key32 = Fix64KeyTo32(key);
                    rd = (string)Microsoft.Win32.Registry.GetValue(key32, read_value, default_value);
                }
                catch (Exception ex)
                {
                    readFromFix64_exception += ", #97: " + ex.Message;
                }

                //nakopiruj to,u nas je s Wow6432Node
                if (!string.IsNullOrEmpty(rd))
                {
                    try
                    {
                        Microsoft.Win32.Registry.SetValue(key, read_value, rd);
                    }
                    catch (Exception ex)
                    {
                        readFromFix64_exception += ", #109: " + ex.Message;
                    }
                }
               
            }
            return rd;
        }

        /// <summary>
        /// Stores value.ToString() as a string value, so numbers become text (42 becomes "42"), and
        /// null is stored as an empty string. Registry.SetValue creates the key when it is absent.
        /// Returns false for an empty value name or on any exception.
        /// </summary>
        private static bool setRegValue(string where, string key, object value)
        {
            if(string.IsNullOrEmpty(key))           { return false; }
            if(value == null)                       { value = string.Empty; }
            try
            {
                Registry.SetValue(where, key, value.ToString());
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// readFromFix64 catches its own exceptions, so the result may still be null; callers test
        /// it with IsNullOrEmpty.
        /// </summary>
        private static string getRegValue(string where, string key, string default_value)
        {
            string value = string.Empty;
            try
            {
                value = readFromFix64(@where, key, default_value);
            }
            catch (Exception)
            {
                value = default_value;
            }
            return value;
        }

        #endregion // Private methods

        #region // deletes

        /// <summary>
        /// DeleteSubKey throws when the key is missing or still has subkeys; both cases return
        /// false.
        /// </summary>
        private static bool deleteSubKey_CurrentUser(string key)
        {
            try
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(key);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Language

        /// <summary>
        /// With no name, the current UI culture is stored, e.g. "en-US". Only the current-user hive
        /// is written.
        /// </summary>
        public static void SetLanguage(string langName = null)
        {
            if(string.IsNullOrEmpty(langName))
            {
                langName = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            }
            setRegValue(regKeyPath_CurrentUser, regKeyLanguage, langName);
        }
        /// <summary>
        /// A current-user value overrides the machine-wide one; the result is empty or null when
        /// neither is set.
        /// </summary>
        public static string GetLanguage()
        {
            string lang = getRegValue(regKeyPath_CurrentUser, regKeyLanguage, string.Empty);
            if (string.IsNullOrEmpty(lang))
            {
                lang = getRegValue(regKeyPath_LocalMachine, regKeyLanguage, string.Empty);
            }
            return lang;
        }
        #endregion // Language

        #region Plugin registration
        /// <summary>
        /// The value name is the extension id, and its data is the "extension" folder under the
        /// install path. This write is not wrapped, so its exceptions reach the caller. The install
        /// directory is then added to the machine Path.
        /// </summary>
        public static void RegisterThunderbirdPlugin()
        {
            string path = Path.Combine(GetInstallPath(), "extension");
            Microsoft.Win32.Registry.SetValue(regThundPlugin_Key, regThundPlugin_Name, path);

            UpdateThunderBirdEnvVars(true);
        }
        /// <summary>
        /// Opens the extensions key writable under HKEY_CURRENT_USER and deletes the extension-id
        /// value. DeleteValue throws when the value is absent, which is only logged, and the Path
        /// cleanup runs in every case.
        /// </summary>
        public static void UnregisterThunderbirdPlugin()
        {
            string local_key = Path.Combine(regThundPlugin_Key, regThundPlugin_Name);
            try
            {
                
                local_key = regThundPlugin_Key;
                local_key = getWithoutPrefix(local_key);
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(local_key, true);
                if(key != null)
                {
                    key.DeleteValue(regThundPlugin_Name);
                }
            }
            catch(Exception ex)
            {
                myTalkeyLib.GetInstance().LogWrite("UnregisterThunderbirdPlugin#248", ex);
            }

            UpdateThunderBirdEnvVars(false);
        }
        /// <summary>
        /// Registered means a non-empty value under the extension id; any exception counts as not
        /// registered.
        /// </summary>
        public static bool IsRegisteredThunderbirdPlugin()
        {
            string key = Path.Combine(regThundPlugin_Key, regThundPlugin_Name);
            
            string path = string.Empty;
            try
            {
                path = Lib.GetString(Microsoft.Win32.Registry.GetValue(regThundPlugin_Key, regThundPlugin_Name, string.Empty), string.Empty);
                if (!string.IsNullOrEmpty(path))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Adds or removes the install directory in the machine Path environment variable. Entries
        /// are compared lower-cased without a leading or trailing backslash. Path is read unexpanded
        /// and written back with its own value kind, so references such as %SystemRoot% stay.
        /// Returns true when nothing needed changing, and false when Path is empty or an error occurs.
        /// </summary>
        internal static bool UpdateThunderBirdEnvVars(bool add)
        {
            try
            {
                // If the Environment key is missing, envKey is null, and the exception that
                // follows is caught and gives false.
                RegistryKey envKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(getWithoutPrefix(regEnvVar_Path));
                string path = Lib.GetString(envKey.GetValue("Path", string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames), string.Empty);
                RegistryValueKind pathKind = envKey.GetValueKind("Path");
                envKey.Close();
                if (string.IsNullOrEmpty(path)) { return false; }

                string[] paths = path.Split(';');
                bool regPresent = false;
                string talkeyPath = GetInstallPath().ToLower();
                talkeyPath = Lib.RemoveEndBackSlash(talkeyPath);
                foreach (string p in paths)
                {
                    if (Lib.RemoveBackSlashes(p.ToLower()) == talkeyPath)
                    {
                        regPresent = true;
                        break;
                    }
                }
                string newpath = null;
                if (!add)
                {
                    if(!regPresent) { return true; }
                    StringBuilder sb = new StringBuilder();
                    // Every kept entry gets a trailing ';': "C:\Windows;C:\App\" without "C:\App"
                    // becomes "C:\Windows;". If the install directory was the only entry, the
                    // result is empty, nothing is written, and true is still returned.
                    foreach (string p in paths)
                    {
                        if (Lib.RemoveBackSlashes(p.ToLower()) == talkeyPath) { continue; }
                        sb.AppendFormat("{0};", p);
                    }
                    newpath = sb.ToString();
                }
                else
                {
                    if (regPresent) { return true; }
                    // Appends the install path as GetInstallPath returns it, not lower-cased: with
                    // "C:\App\", a Path of "C:\Windows" becomes "C:\Windows;C:\App\".
                    if(!path.EndsWith(";"))
                    {
                        path += ";";
                    }
                    newpath = path + GetInstallPath();
                }
                if (!string.IsNullOrEmpty(newpath))
                {
                    Microsoft.Win32.Registry.SetValue(regEnvVar_Path, "Path", newpath, pathKind);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        #region Outlook plugin registration

        /// <summary>
        /// Returns the directory of the add-in Manifest value with "file:\" removed. Only "x86"
        /// also looks in the Wow6432Node view. Without a Manifest value the result is empty.
        /// </summary>
        public static string GetOutlookAddinPath(string bitness)
        {
            // This branch reads through readFromFix64, so it also copies a Wow6432Node Manifest
            // into the plain key. The directory is taken before the "file:\" text is removed.
            if (string.Compare(bitness, "x86", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string path = readFromFix64(regAddinPath, regAddinManifestValue, string.Empty);               
                if (string.IsNullOrEmpty(path)) { return string.Empty; }
                return System.IO.Path.GetDirectoryName(path).Replace("file:\\", "");
            }
            //still here? return generic / x64 addin
            string _path = (string)(Microsoft.Win32.Registry.GetValue(regAddinPath, regAddinManifestValue, string.Empty));
            // Other bitness values read only the plain key; a non-string Manifest makes the cast
            // above throw, and this method does not catch it.
            if (string.IsNullOrEmpty(_path)) { return string.Empty; }
            return System.IO.Path.GetDirectoryName(_path).Replace("file:\\", "");
        }
        /// <summary>
        /// Only the key's existence is checked, not its values.
        /// </summary>
        public static bool IsRegisteredOutlookPlugin()
        {
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regAddinPathPart);
            if (key == null) { return false; }
            return true;
        }
        /// <summary>
        /// True when either of two other add-in keys exists under the current user.
        /// </summary>
        private static bool isRegisteredOutlookOlderVersions()
        {
            const string ol2010 = @"Software\Microsoft\Office\Outlook\Addins\MelroNix";
            const string ol2013 = @"Software\Microsoft\Office\Outlook\Addins\TalkeyOutlook2013";

            if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ol2010) != null ||
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ol2013) != null) { return true; }
            return false;
        }
        /// <summary>
        /// Deletes both keys; failures such as a missing key or one with subkeys are ignored.
        /// </summary>
        private static void removeOutlookOldies()
        {
            const string ol2010 = @"Software\Microsoft\Office\Outlook\Addins\MelroNix";
            const string ol2013 = @"Software\Microsoft\Office\Outlook\Addins\TalkeyOutlook2013";
            deleteSubKey_CurrentUser(ol2010);
            deleteSubKey_CurrentUser(ol2013);
        }

        #endregion

        #endregion // Plugin registration

        #region Plugin2013 positions
        /// <summary>
        /// Empty data is ignored, so this method cannot clear a stored position. It writes
        /// Tlb2007pos in the current-user hive only.
        /// </summary>
        public static void SavePlugin2007Position(string data)
        {
            if(string.IsNullOrEmpty(data)) { return;  }
            setRegValue(regKeyPath_CurrentUser, "Tlb2007pos", data);
        }
        /// <summary>
        /// Returns null when neither the key nor its Wow6432Node form exists.
        /// </summary>
        public static string LoadPlugin2007Position()
        {
            return getRegValue(regKeyPath_CurrentUser, "Tlb2007pos", string.Empty);

        }
        #endregion

        #region MISC

        /// <summary>
        /// Order is the machine-wide value, then the current-user value, then the default folder.
        /// </summary>
        public static string GetInstallPath()
        {
            string install = getRegValue(regKeyPath_LocalMachine, regKeyInstallPath, string.Empty);
            if (string.IsNullOrEmpty(install))
            {
                install = getRegValue(regKeyPath_CurrentUser, regKeyInstallPath, string.Empty);
            }
            if (string.IsNullOrEmpty(install))
            {
                // readFromFix64_exception holds only the errors of the last read here, which is
                // the current-user one.
                myTalkeyLib.GetInstance().LogWrite("GetInstallPath#375", "REG_VALUE [{0} / {1} ] is null! EXC=[{2}]",
                    regKeyPath_LocalMachine, regKeyInstallPath,
                    readFromFix64_exception
                    );
            }

            //still not found ? default inst path
            if (string.IsNullOrEmpty(install))
            {
                try
                {
                    // The fallback is the Program Files folder plus "myTalkey\", e.g. "C:\Program
                    // Files\myTalkey\", ending with a backslash.
                    install = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"myTalkey\");
                }
                catch (Exception ex)
                {
                    myTalkeyLib.GetInstance().LogWrite("GetInstallPath#383", ex);
                }
            }
            return install;
        }

        /// <summary>
        /// A current-user value wins, and only the exact string "1" means true, so "true" or "01"
        /// give false. When only the Wow6432Node key exists, readFromFix64 can copy the machine
        /// read's default "0" into the plain key.
        /// </summary>
        public static bool IsSecureEveryMail()
        {
            string val = getRegValue(regKeyPath_CurrentUser, "SecureEveryMail", string.Empty);
            if (string.IsNullOrEmpty(val))
            {
                val = getRegValue(regKeyPath_LocalMachine, "SecureEveryMail", "0");
            }

            //compare to "1"
            return val == "1";            
        }

        /// <summary>
        /// The count is stored as text, e.g. 250 becomes "250"; returns false on any registry
        /// error.
        /// </summary>
        public static bool SetContactsCount(int count)
        {
            return setRegValue(regKeyPath_CurrentUser, "ContactsCount", count);     
        }
        #endregion Misc

    }//class
}//namespace
