/*
 * Detects installed versions by probing per-version registry keys for major versions 7 to 15 in
 * the current user's 32-bit view, and reports the highest one found. CheckOfficeVersion does all
 * the registry work. Every other method calls it again and reads one of its outputs, so each query
 * rereads the registry. Bitness comes from a subkey of the same version path under
 * HKEY_LOCAL_MACHINE.
 */
using System;
using Microsoft.Win32;

namespace LanraDor
{
    public class OfficeVersions
    {
        public static OfficeVersion GetOfficeVersion()
        {
            // Only the enum output is kept.
            OfficeVersion version = OfficeVersion.Unknown;
            bool is64 = false;
            string result;
            CheckOfficeVersion(out result, out version, out is64);
            return version;
        }

        public static bool CheckOfficeVersion(out string result)
        {
            OfficeVersion version = OfficeVersion.Unknown;
            bool is64 = false;
            return CheckOfficeVersion(out result, out version, out is64);
        }

        /// <summary>
        /// The loop runs upward, so later matches overwrite earlier ones and the outputs end at the
        /// highest version found. It returns true only when major 12, 14 or 15 is present; older
        /// versions fill in the outputs but leave it false. Major 13 and other unmatched numbers
        /// change only the bitness flag.
        /// </summary>
        public static bool CheckOfficeVersion(out string result, out OfficeVersion maxVersion,
            out bool maxVersionIs64bit)
        {
            maxVersion = OfficeVersion.Unknown;
            maxVersionIs64bit = false;

            bool validVersion = false;
            result = string.Empty;
            int ver = 0;
            string value = null;
            for (ver = 7; ver <= 15; ver++)
            {
                using (RegistryKey key =
                    RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(
                        string.Format(@"SOFTWARE\Microsoft\Office\{0}.0", ver)))
                {
                    if (key != null)
                    {
                        // The current-user key name is rewritten to the local-machine path.
                        // Registry.GetValue returns null when that key is missing and "" when only
                        // Bitness is missing, so the null check keeps the earlier flag. Example:
                        // HKEY_CURRENT_USER\SOFTWARE\...\14.0 becomes
                        // HKEY_LOCAL_MACHINE\SOFTWARE\...\14.0\Outlook.
                        value = key.Name.Replace("HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE") + "\\Outlook";
                        string bitness = (string) Registry.GetValue(value, "Bitness", "");
                        if (bitness != null)
                        {
                            maxVersionIs64bit = bitness.ToLower().Contains("x64");
                        }

                        // get outlook bitness
                        // Bitness = x86 || x64

                        switch (ver)
                        {
                            case 7:
                                result = "Office 97 " + bitness;
                                maxVersion = OfficeVersion.Office97;
                                break;
                            case 8:
                                result = "Office 98 " + bitness;
                                maxVersion = OfficeVersion.Office98;
                                break;
                            case 9:
                                result = "Office 2000 " + bitness;
                                maxVersion = OfficeVersion.Office2000;
                                break;
                            case 10:
                                result = "Office XP " + bitness;
                                maxVersion = OfficeVersion.OfficeXP;
                                break;
                            case 11:
                                result = "Office 2003 " + bitness;
                                maxVersion = OfficeVersion.Office2003;
                                break;
                            case 12:
                                validVersion = true;
                                result = "Office 2007 " + bitness;
                                maxVersion = OfficeVersion.Office2007;
                                break;
                            case 14:
                                validVersion = true;
                                result = "Office 2010 " + bitness;
                                maxVersion = OfficeVersion.Office2010;
                                break;
                            case 15:
                                validVersion = true;
                                result = result + "Office 2013 " + bitness;
                                maxVersion = OfficeVersion.Office2013;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return validVersion;
        }


        public static bool IsOffice2007Installed()
        {
            string result;
            CheckOfficeVersion(out result);

            // Tests the result text rather than the enum, so it depends on the labels that
            // CheckOfficeVersion writes.
            return result.Contains("Office 2007");
        }


        /// <summary>
        /// return true if version is 2007 and bellow
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsVersion2007(string version)
        {
            // With no version text, the highest version found in the registry is compared instead.
            if (string.IsNullOrEmpty(version))
            {
                string result = null;
                OfficeVersion ver = OfficeVersion.Unknown;
                bool is64 = false;
                CheckOfficeVersion(out result, out ver, out is64);
                return ver <= OfficeVersion.Office2007;
            }

            // Only the major part before the first dot is compared, so "14.0.1" gives 14 and
            // false. Non-numeric text parses to 0 and so counts as 2007 or below.
            string[] arr = version.Split('.');
            int v = Lib.GetInt(arr[0]);

            return v <= 12;
        }


        /// <summary>
        /// return true if version is 2013 and upper
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool IsVersion2013(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                string result = null;
                OfficeVersion ver = OfficeVersion.Unknown;
                bool is64 = false;
                CheckOfficeVersion(out result, out ver, out is64);
                return ver >= OfficeVersion.Office2013;
            }

            // Major 15 or higher counts, so "16.0" gives true; text that does not parse gives 0
            // and false.
            string[] arr = version.Split('.');
            int v = Lib.GetInt(arr[0]);

            return v >= 15;
        }


        public static bool Is64bitOffice()
        {
            string result = null;
            OfficeVersion ver = OfficeVersion.Unknown;
            bool is64 = false;
            CheckOfficeVersion(out result, out ver, out is64);

            // The flag reflects the last version key found, as left by CheckOfficeVersion.
            return is64;
        }


        public static string GetPathToDiagnosticExe()
        {
            // Only a file name is returned, chosen by the bitness flag; no folder is added.
            string exeName = "Diagnostics32.exe";
            if (Is64bitOffice())
            {
                exeName = "Diagnostics64.exe";
            }

            return exeName;
        }
    }
}
