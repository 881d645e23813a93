/*
 * Reads and writes the application's settings in the Windows registry and registers or removes its
 * Outlook add-in, Thunderbird extension and system PATH entry. Reads go through getRegValue and
 * readFromFix64, which try the given key and, if the value is empty or missing, the same path with
 * Wow6432Node inserted after Software on a 64-bit OS, copying a value found there back. Most
 * writes go through setRegValue, which stores each value as text and turns failures into a false
 * result. The static readFromFix64_exception keeps the error text of the latest read, which
 * GetInstallPath logs.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace RenroLor
{
    public class TalkeyRegistry
    {
        const string regKeyPath_LocalMachine = @"HKEY_LOCAL_MACHINE\Software\MyTalkey\Talkey";
        const string regKeyPath_CurrentUser = @"HKEY_CURRENT_USER\Software\MyTalkey\Talkey";
        /// <summary>
        /// Relative to the hive, for the Registry.CurrentUser methods; the two constants above
        /// carry the hive name that Registry.GetValue and SetValue need.
        /// </summary>
        const string regKeyPath_myTalkeyRoot = @"Software\MyTalkey";

        const string regKeyLanguage = "Language";

        const string regKeyInstallPath = "InstallPath";
        const string regTokenVersion = "TokenVersion";

        const string regOutlookPathFmt = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\{0}.0\";
        const string regOutlookValue = @"InstallPath";

        /// <summary>
        /// Relative form for Registry.CurrentUser.OpenSubKey and DeleteSubKey; regAddinPath below
        /// is the absolute form for Registry.SetValue.
        /// </summary>
        const string regAddinPathPart = @"Software\Microsoft\Office\Outlook\Addins\myTalkey";
        const string regAddinPath = @"HKEY_CURRENT_USER\" + regAddinPathPart;

        const string regThundPlugin_Key = @"HKEY_CURRENT_USER\Software\Mozilla\Thunderbird\Extensions";
        const string regThundPlugin_Name = @"myTalkey.Thunderbird@myTalkey.com";

        const string regEnvVar_Path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        /// <summary>
        /// Error text of the most recent readFromFix64 call: reset to empty at its start and
        /// extended with a tagged message for each failing read or write-back. Static, so every
        /// caller shares it.
        /// </summary>
        static string readFromFix64_exception = null;

        const string regAddinDescriptionValue = "Description";
        const string regAddinFriendlyNameValue = "FriendlyName";
        const string regAddinLoadBehaviorValue = "LoadBehavior";
        const string regAddinManifestValue = "Manifest";

        /// <summary>
        /// Strips a leading HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE, case-insensitively, and then
        /// one backslash, e.g. @"HKEY_CURRENT_USER\Software\Mozilla\Thunderbird\Extensions" becomes
        /// @"Software\Mozilla\Thunderbird\Extensions", the form the hive objects' OpenSubKey
        /// expects. Null or empty input returns empty; other text passes through unchanged.
        /// </summary>
        static string getWithoutPrefix(string reg_key)
        {
            if (String.IsNullOrEmpty(reg_key)) return String.Empty;
            string[] chest = { "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE" };
            foreach (var item in chest)
            {
                if (!reg_key.StartsWith(item, StringComparison.OrdinalIgnoreCase)) continue;
                reg_key = reg_key.Remove(0, item.Length);
            }
            if (reg_key.StartsWith(@"\")) reg_key = reg_key.Remove(0, 1);
            return reg_key;
        }

        /// <summary>
        /// On a 64-bit OS inserts Wow6432Node\ after the first Software\ segment, found
        /// case-insensitively; 9 is the length of "SOFTWARE\". Example:
        /// @"HKEY_CURRENT_USER\Software\MyTalkey\Talkey" becomes
        /// @"HKEY_CURRENT_USER\Software\Wow6432Node\MyTalkey\Talkey". On a 32-bit OS, or with no
        /// Software segment, the key is returned as given.
        /// </summary>
        static string Fix64KeyTo32(string key)
        {
            if (Lib.IsOs64())
            {
                int find = key.ToUpper().IndexOf(@"SOFTWARE\");
                if (find >= 0)
                {
                    return key.Insert(find + 9, @"Wow6432Node\");
                }
            }
            return key;
        }
        static string readFromFix64(string key, string read_value, string default_value)
        {
            string ret = null;
            readFromFix64_exception = String.Empty;
            try
            {
                // The first read passes an empty default so that a missing value, or a missing key
                // (GetValue then returns null), falls through to the 32-bit location. A value that
                // is not a string, such as a DWORD, fails the cast and is recorded instead.
                ret = (string)Registry.GetValue(key, read_value, String.Empty);
            }
            catch (Exception ex)
            {
                readFromFix64_exception = "#84: " + ex.Message;
            }

            if (String.IsNullOrEmpty(ret))
            {
                try
                {
                    // Here default_value applies only when the Wow6432Node key exists but lacks
                    // the value; if that key is missing too, null goes back to the caller. On a
                    // 32-bit OS this re-reads the same key.
                    ret = (string)Registry.GetValue(Fix64KeyTo32(key), read_value, default_value);
                }
                catch (Exception ex)
                {
                    readFromFix64_exception = readFromFix64_exception + ", #97: " + ex.Message;
                }

                if (!String.IsNullOrEmpty(ret))
                {
                    try
                    {
                        // Copies a value found only in the 32-bit location, or a non-empty
                        // default, back to the original key, so the next read succeeds on the
                        // first attempt. A failed copy is only recorded; the value is still
                        // returned.
                        Registry.SetValue(key, read_value, ret);
                    }
                    catch(Exception ex)
                    {
                        readFromFix64_exception = readFromFix64_exception + ", #109: " + ex.Message;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes value.ToString() as a string value, creating the key if needed, so numbers and
        /// ticks are stored as text, e.g. 1 as "1". An empty value name returns false without
        /// writing, null is stored as an empty string, and any exception, such as missing rights on
        /// HKLM, gives false.
        /// </summary>
        static bool setRegValue(string where, string key, object value)
        {
            if (String.IsNullOrEmpty(key)) return false;
            if (value == null) value = String.Empty;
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
        /// Besides default_value, the result can be null when neither location has the key; callers
        /// compare or parse it, e.g. IsSecureEveryMail then returns false.
        /// </summary>
        static string getRegValue(string where, string key, string default_value)
        {
            string value = String.Empty;
            try
            {
                value = readFromFix64(where, key, default_value);
            }
            catch
            {
                value = default_value;
            }
            return value;
        }

        /// <summary>
        /// False when the key is missing or still has subkeys, since DeleteSubKey throws in both
        /// cases; no exception leaves this method.
        /// </summary>
        static bool deleteSubKey_CurrentUser(string key)
        {
            try
            {
                Registry.CurrentUser.DeleteSubKey(key);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }


        #region Language setting

        public static void SetLanguage(string langName = null)
        {
            // Falls back to the current thread's UI culture name, e.g. "en-US".
            if (String.IsNullOrEmpty(langName))
                langName = Thread.CurrentThread.CurrentUICulture.ToString();

            setRegValue(regKeyPath_CurrentUser, regKeyLanguage, langName);
        }

        public static string GetLanguage()
        {
            return getRegValue(regKeyPath_CurrentUser, regKeyLanguage, "en-GB");
        }

        #endregion
        #region Browser plugins

        #region Thunderbird

        public static void RegisterThunderbirdPlugin()
        {
            // The value name is the extension identifier and the data is the extension folder
            // under the install path. Registry exceptions are not caught here, and the install
            // folder is then added to the system PATH.
            string value = Path.Combine(GetInstallPath(), "extension");
            Registry.SetValue(regThundPlugin_Key, regThundPlugin_Name, value);
            UpdateThunderBirdEnvVars(true);
        }

        public static void UnregisterThunderbirdPlugin()
        {
            string registryRemove = Path.Combine(regThundPlugin_Key, regThundPlugin_Name);
            try
            {
                registryRemove = regThundPlugin_Key;
                registryRemove = getWithoutPrefix(registryRemove);
                // Opens the Extensions key writable and deletes only this extension's value; a
                // missing value makes DeleteValue throw, which is logged. The PATH entry is
                // removed whether or not this step succeeded.
                RegistryKey pKey = Registry.CurrentUser.OpenSubKey(
                    registryRemove, true);
                if (pKey != null)
                {
                    pKey.DeleteValue(regThundPlugin_Name);
                }
            }
            catch (Exception exc)
            {
                Log.Write("UnregisterThunderbirdPlugin#248", LogErrorLevel.CriticalError, exc);
            }
            UpdateThunderBirdEnvVars(false);
        }

        public static bool IsRegisteredThunderbirdPlugin()
        {
            string registryRemove = Path.Combine(regThundPlugin_Key, regThundPlugin_Name);
            try
            {
                // Registered only if the value exists and is non-empty; any exception counts as
                // not registered.
                string value = Lib.GetString(Registry.GetValue(regThundPlugin_Key, regThundPlugin_Name, ""), "");
                if (!String.IsNullOrEmpty(value))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Adds the install folder to, or removes it from, the system PATH in HKLM. Comparison is
        /// case-insensitive and ignores a leading or trailing backslash. PATH is read unexpanded and
        /// written back with its own value kind, so references such as %SystemRoot% stay. Returns
        /// false if PATH is empty or unreadable, or if any error occurs, for example missing write rights.
        /// </summary>
        internal static bool UpdateThunderBirdEnvVars(bool add)
        {
            try
            {
                // A missing Environment key gives null here, and the resulting exception is caught
                // below as a false return.
                RegistryKey envKey = Registry.LocalMachine.OpenSubKey(getWithoutPrefix(regEnvVar_Path));
                string _value = Lib.GetString(envKey.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames), "");
                // Kept so that an expandable PATH is written back as expandable, not as a plain
                // string.
                RegistryValueKind pathKind = envKey.GetValueKind("Path");
                envKey.Close();
                if (String.IsNullOrEmpty(_value)) return false;
                string[] values = _value.Split(';');

                bool isAlready = false;
                string valLower = GetInstallPath().ToLower();
                valLower = Lib.RemoveEndBackSlash(valLower);

                foreach (var val in values)
                {
                    if (Lib.RemoveBackSlashes(val.ToLower()) == valLower)
                    {
                        isAlready = true;
                        break;
                    }
                }



                string newPath = null;
                if (!add)
                {
                    // REMOVE
                    if (!isAlready) return true;
                    // Rebuilds PATH from the other entries, each followed by ';':
                    // "C:\A;D:\App;C:\B" without D:\App gives "C:\A;C:\B;". If the install folder
                    // was the only entry the result is empty and nothing is written, yet true is
                    // returned.
                    StringBuilder sb = new StringBuilder();
                    foreach (var val in values)
                    {
                        if (Lib.RemoveBackSlashes(val.ToLower()) == valLower) continue;
                        sb.AppendFormat("{0};", val);
                    }
                    newPath = sb.ToString();
                }
                else
                {
                    // ADD
                    if (isAlready) return true;
                    // Ensures a separator first, e.g. "C:\A" becomes "C:\A;" plus the install
                    // path, appended as GetInstallPath returns it, trailing backslash included.
                    if (!_value.EndsWith(";")) { _value += ";";}
                    newPath = _value + GetInstallPath();
                }

                if (!String.IsNullOrEmpty(newPath))
                {
                    Registry.SetValue(regEnvVar_Path, "Path", newPath, pathKind);
                }
                
                return true;
            }
            catch 
            {
                return false;
            }

        }

        #endregion

        #endregion

        #region Microsoft Outlook Add-in configure


        public static string GetOutlookAddinPath(string bitness)
        {
            string path;

            // For "x86" the manifest is read through readFromFix64, so the Wow6432Node copy is
            // tried and copied back; any other bitness reads only the HKCU key. An empty or
            // missing manifest gives an empty string, otherwise the folder part with "file:\"
            // removed.
            if (String.Compare(bitness, "x86", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // FOR 64 BIT 

                string _path = readFromFix64(regAddinPath, regAddinManifestValue, String.Empty);
                // An empty manifest means the add-in is not registered: no path.
                if (String.IsNullOrEmpty(_path)) return String.Empty;
                return Path.GetDirectoryName(_path).Replace("file:\\", "");
            }
            else
            {
                // FOR 32 BIT

                path = (string)Registry.GetValue(regAddinPath, regAddinManifestValue, String.Empty);
                if (String.IsNullOrEmpty(path)) return String.Empty;
                return Path.GetDirectoryName(path).Replace("file:\\", "");
            }
        }

        /// <summary>
        /// Creates a new Key in registry which is needed for addin which is written with using VSTO technology for Microsoft Outlook
        /// </summary>
        /// <param name="path">Path of TalkeyOutlook.dll file</param>
        public static void RegisterOutlookPlugin(string path)
        {
            // When Lib.IsOutlookPlugin reports false, any registration is removed instead of
            // written, so calling this also cleans up.
            if (!Lib.IsOutlookPlugin())
            {
                UnregisterOutlookPlugin();
            }
            else
            {
                string description = "Plugin for encrypting email";
                string friendlyName = "myTalkey";
                OfficeVersion officeVersion = OfficeVersions.GetOfficeVersion();
                string yearVersion = "2010";

                string manifest = string.Format("file://{0}" + @"\TalkeyOutlook{1}.vsto|vstolocal",
                                                path, yearVersion);
                // Unlike setRegValue, these writes are typed: the int becomes a DWORD and the rest
                // strings. Office reads LoadBehavior 3 as load at startup. Exceptions from
                // SetValue reach the caller.
                int loadBehavior = 3;
                Registry.SetValue(regAddinPath, regAddinDescriptionValue, description);
                Registry.SetValue(regAddinPath, regAddinFriendlyNameValue, friendlyName);
                Registry.SetValue(regAddinPath, regAddinLoadBehaviorValue, loadBehavior);
                Registry.SetValue(regAddinPath, regAddinManifestValue, manifest);
            }
        }

        /// <summary>
        /// Also removes the legacy MelroNix and TalkeyOutlook2013 keys, and turns off
        /// SecureEveryMail so that setting does not remain active without the add-in.
        /// </summary>
        public static void UnregisterOutlookPlugin()
        {
            removeOutlookOldies();
            // Fails quietly if the key is missing or has subkeys.
            deleteSubKey_CurrentUser(regAddinPathPart);
            // disable automatic secure

            SetSecureEveryMail(false);
        }

        public static bool IsRegisteredOutlookPlugin()
        {
            // Only the key's existence is checked, not its values.
            if (Registry.CurrentUser.OpenSubKey(regAddinPathPart) == null)
                return false;
            return true;
        }

        private static bool isRegisteredOutlookOlderVersions()
        {
            if (Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\MelroNix") != null
                ||
                Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\TalkeyOutlook2013") != null)
                return true;
            return false;
        }

        private static void removeOutlookOldies()
        {
            deleteSubKey_CurrentUser(@"Software\Microsoft\Office\Outlook\Addins\MelroNix");
            deleteSubKey_CurrentUser(@"Software\Microsoft\Office\Outlook\Addins\TalkeyOutlook2013");
        }

        public static bool RepairOutlookRegistry()
        {
            // Acts only when the current or a legacy key exists: it then either removes the
            // registration or rewrites it with the present install path, refreshing a stale
            // manifest. Legacy keys are deleted in every case, and the result is always true.
            if (IsRegisteredOutlookPlugin() || isRegisteredOutlookOlderVersions())
            {
                if (!Lib.IsOutlookPlugin())
                {
                    UnregisterOutlookPlugin();
                }
                else
                {
                    string path = GetInstallPath();
                    RegisterOutlookPlugin(path);
                }
            }
            removeOutlookOldies();

            // we set again registry
            return true;
        }

        #endregion


        #region Plugin position

        public static void SavePlugin2007Position(string data)
        {
            // Empty data is ignored, so an existing position is never overwritten with nothing.
            if (String.IsNullOrEmpty(data)) return;
            setRegValue(regKeyPath_CurrentUser, "Tlb2007pos", data);
        }

        public static string LoadPlugin2007Position()
        {
            return getRegValue(regKeyPath_CurrentUser, "Tlb2007pos", String.Empty);
        }
        #endregion
        #region Registry 

        /// <summary>
        /// Removes registry path: CurrentUser/Software/MyTalkey
        /// WITH SUB-KEYS
        /// </summary>
        /// <returns></returns>
        public static bool RemoveRegistryApp()
        {
            // On a 64-bit OS this is Software\Wow6432Node\MyTalkey, deleted before
            // Software\MyTalkey; on a 32-bit OS both calls name the same tree and the second does
            // nothing. Missing trees do not throw; other errors reach the caller.
            string sub32 = Fix64KeyTo32(regKeyPath_myTalkeyRoot);
            // next part is the same in 32-bit as in 64-bit  //
            Registry.CurrentUser.DeleteSubKeyTree(sub32, false);

            // and the main too
            string subKey = regKeyPath_myTalkeyRoot;
            Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
            return true;
        }

        #endregion

        #region for Deployment and licencing
        /// <summary>
        /// Stores install path for updater.
        /// </summary>
        /// <param name="path"></param>
        public static void SetInstallPath(string path)
        {
            // HKLM writes need administrator rights; a failure is only a false result from
            // setRegValue and is ignored. A 64-bit process also writes the Wow6432Node copy, which
            // is where 32-bit processes read HKLM\Software.
            setRegValue(regKeyPath_LocalMachine, regKeyInstallPath, path);

            // and secondary in 32bit wow6432node, workaround for HKCU on x64 OS is required ....
            if (Lib.IsProcess64())
            {
                setRegValue(Fix64KeyTo32(regKeyPath_LocalMachine), regKeyInstallPath, path);
            }
        }

        /// <summary>
        /// Get install path for manual updater
        /// </summary>
        /// <returns></returns>
        public static string GetInstallPath()
        {
            // Tries HKLM, then HKCU, then Program Files\myTalkey\ with a trailing backslash; the
            // logged error text comes from the last readFromFix64 call, the HKCU one. A 32-bit
            // process on a 64-bit OS gets the x86 Program Files folder.
            string path = getRegValue(regKeyPath_LocalMachine, regKeyInstallPath, String.Empty);


            if (String.IsNullOrEmpty(path))
            {
                path = getRegValue(regKeyPath_CurrentUser, regKeyInstallPath, String.Empty);
            }

            if (String.IsNullOrEmpty(path))
            {
                Log.Write("GetInstallPath#375", LogErrorLevel.Error, "REG_VALUE [{0} / {1} ] is null! EXC=[{2}]", regKeyPath_LocalMachine, regKeyInstallPath, readFromFix64_exception);
            }

            if (String.IsNullOrEmpty(path))
            {
                try
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "myTalkey\\");
                }
                catch (Exception ex) { Log.Write("GetInstallPath#383", LogErrorLevel.Error, ex); }
            }
            return path;
        }

        /// <summary>
        /// Store version of Token version after import in updater
        /// </summary>
        /// <param name="version"></param>
        public static void SetTokenVersion(int version)
        {
            // Stored as text, e.g. 12 as "12", in both locations like the install path.
            setRegValue(regKeyPath_LocalMachine, regTokenVersion, version);

            // and secondary in 32bit wow6432node, workaround for HKCU on x64 OS is required ....
            if (Lib.IsProcess64())
            {
                setRegValue(Fix64KeyTo32(regKeyPath_LocalMachine), regTokenVersion, version);
            }
        }

        /// <summary>
        /// Returns version of Token version after import in updater
        /// </summary>
        /// <returns></returns>
        public static int GetTokenVersion()
        {
            string val = getRegValue(regKeyPath_LocalMachine, regTokenVersion, "0");
            int version = 0;
            try
            {
                // Parses as a 16-bit number: a null, non-numeric or above-32767 value throws and
                // leaves 0.
                version = Int16.Parse(val);
            }
            catch { }
            return version;
        }

        /// <summary>
        /// Returns registry path CurrentUser/Software/MyTalkey/Talkey
        /// </summary>
        /// <returns></returns>
        public static string __Registry_IsSecureEveryMail()
        {
            // Returns only the key path holding SecureEveryMail, not the setting.
            return regKeyPath_CurrentUser;
        }

        /// <summary>
        /// Sets CurrentUser/Software/MyTalkey/Talkey/SecureEveryMail (true/false)
        /// </summary>
        /// <param name="setTo"></param>
        /// <returns></returns>
        public static bool SetSecureEveryMail(bool setTo)
        {
            // Stored as "1" or "0"; IsSecureEveryMail accepts exactly "1".
            return setRegValue(regKeyPath_CurrentUser, "SecureEveryMail", setTo ? 1 : 0);
        }

        public static bool IsSecureEveryMail()
        {
            return getRegValue(regKeyPath_CurrentUser, "SecureEveryMail", "0") == "1";
        }

        public static bool SetContactsCount(int count)
        {
            return setRegValue(regKeyPath_CurrentUser, "ContactsCount", count);
        }

        /// <summary>
        /// Returned as the stored text, not parsed.
        /// </summary>
        public static string GetContactsCount()
        {
            return getRegValue(regKeyPath_CurrentUser, "ContactsCount", "0"); 
        }

        //-----------------------------------------

        public static bool SetContactsTotal(int count)
        {
            return setRegValue(regKeyPath_CurrentUser, "ContactsTotal", count);
        }

        public static string GetContactsTotal()
        {
            return getRegValue(regKeyPath_CurrentUser, "ContactsTotal", "0");
        }

        public static bool SetAppLastUpdate(DateTime time)
        {
            return setRegValue(regKeyPath_CurrentUser, "AppLastUpdate", time.Ticks);
        }
        public static DateTime GetAppLastUpdate()
        {
            long ticks = 0;
            // A missing or non-numeric value leaves ticks at 0, so the result is DateTime.MinValue
            // rather than an error.
            Int64.TryParse(getRegValue(regKeyPath_CurrentUser, "AppLastUpdate", ""), out ticks);
            return new DateTime(ticks);
        }
        //-----------------------------------------

        public static bool SetCachedInfo(string cached_info)
        {
            return setRegValue(regKeyPath_CurrentUser, "CachedInfo", cached_info);
        }
        public static string GetCachedInfo()
        {
            return getRegValue(regKeyPath_CurrentUser, "CachedInfo", "");
        }



        public static bool SetUpdateBeta(bool setTo)
        {
            return setRegValue(regKeyPath_CurrentUser, "UpdateBeta", (setTo ? 1 : 0));
        }

        public static bool IsUpdateBeta()
        {
            return getRegValue(regKeyPath_CurrentUser, "UpdateBeta", "0") == "1";
        }

        public static bool SetLastCheckVersion(DateTime time)
        {
            // Only the day of the year, 1 to 366, is kept.
            return setRegValue(regKeyPath_CurrentUser, "CheckVersionLast", (time.DayOfYear));
        }

        public static bool IsAllowCheckVersion()
        {
            int timeStart = Lib.GetInt(getRegValue(regKeyPath_CurrentUser, "CheckVersionLast", "0"), 0);
            // Nothing stored, or a non-positive value, allows a check. Otherwise only day numbers
            // are compared: stored 45 blocks checks on day 45 and allows them from day 46; the
            // year is not considered.
            if (timeStart <= 0) return true;
            return ((DateTime.Now.DayOfYear != timeStart));
        }

        public static bool SetSendDebuggingInfo(bool setTo)
        {
            return setRegValue(regKeyPath_CurrentUser, "SendDebuggingInfo", (setTo ? 1 : 0));
        }

        public static bool IsSendDebuggingInfo()
        {
            return getRegValue(regKeyPath_CurrentUser, "SendDebuggingInfo", "0") == "1";
        }

        public static bool SetLicense(string licenseString)
        {
            // The license text is kept under the value name "Talkey".
            return setRegValue(regKeyPath_CurrentUser, "Talkey", licenseString);
        }

        public static string GetLicense()
        {
            return getRegValue(regKeyPath_CurrentUser, "Talkey", "");
        }

        #region Keystore in registry
        // SPECIAL CHARACTER = "*"

        public static bool InstallerKeyStore_Add(params string[] addKey)
        {
            // No keys gives false without reading. Each new key is compared case-insensitively
            // with stored entries only, so a key repeated within addKey is added twice. Example:
            // stored "a*b", adding "B" and "c" writes "a*b*c"; adding only "A" returns false.
            if (addKey.Length == 0) return false;
            ListString addList = new ListString();

            string[] get = InstallerKeyStore_Get();

            foreach (var item in addKey)
            {
                bool any = false;
                foreach (var item2 in get)
                    if (String.Equals(item2, item, StringComparison.OrdinalIgnoreCase))
                    {
                        any = true;
                        break;
                    }

                if (!any) addList.Add(item);
            }

            if (addList.Count == 0) return false;

            // go from existing, and addList
            StringBuilder sb = new StringBuilder();
            foreach (var item in get)
            {
                if (String.IsNullOrEmpty(item)) continue;
                // Entries are joined with '*', so a key containing '*' reads back as several
                // entries; empty entries are dropped.
                sb.AppendFormat("{0}{1}", item, "*");
            }

            foreach (var item in addList)
            {
                if (String.IsNullOrEmpty(item)) continue;
                sb.AppendFormat("{0}{1}", item, "*");
            }

            string src = sb.ToString();
            // Drops the final separator left by the loops.
            if (src.EndsWith(@"*")) src = src.Substring(0, src.Length - "*".Length);
            return setRegValue(regKeyPath_CurrentUser, "KeyStore", src);
        }

        public static string[] InstallerKeyStore_Get()
        {
            string src = getRegValue(regKeyPath_CurrentUser, "KeyStore", "");
            if (String.IsNullOrEmpty(src))
            {
                return (new string[] { });
            }
            else
            {
                // "a*b" gives {"a", "b"}; nothing stored gives an empty array.
                string[] items = src.Split('*');
                return items;
            }
        }

        public static bool InstallerKeyStore_Clear()
        {

            // Stores an empty string, which InstallerKeyStore_Get reads as no entries.
            return setRegValue(regKeyPath_CurrentUser, "KeyStore", "");

        }

        #endregion
        #endregion
    }
}
