/*
 * Detects the installed Microsoft Office release and its bitness from the Windows registry.
 * CheckOfficeVersion does the work by scanning the per-user Office keys 7.0 to 15.0 and reporting
 * the highest one found as an enum, a display text and an x64 flag. The other methods call it
 * again and use one of those outputs, so each call re-reads the registry.
 */
using System;
using Microsoft.Win32;

namespace RenroLor
{
    public class OfficeVersions
    {
        public static OfficeVersion GetOfficeVersion()
        {
            OfficeVersion maxVersion = OfficeVersion.Unknown;
            bool maxVersion64 = false;
            string result = null;
            CheckOfficeVersion(out result, out maxVersion, out maxVersion64);
            return maxVersion;
        }

        public static bool CheckOfficeVersion(out string result)
        {
            OfficeVersion maxVersion = OfficeVersion.Unknown;
            bool maxVersion64 = false;
            return CheckOfficeVersion(out result, out maxVersion, out maxVersion64);
        }

        /// <summary>
        /// check available office version
        /// </summary>
        /// <param name="result"></param>
        /// <param name="maxVersion">max version : OfficeXP, Office2003, Office2007,...</param>
        public static bool CheckOfficeVersion(out string result, out OfficeVersion maxVersion, out bool maxVersionIs64bit)
        {
            maxVersion = OfficeVersion.Unknown;
            maxVersionIs64bit = false;
            bool oversionOk = false;
            result = string.Empty;
            // The ascending loop lets each found release overwrite the earlier outputs, so
            // maxVersion ends as the highest one; 13 has no case, so a 13.0 key changes only the
            // bitness flag.
            for (int i = 7; i <= 15; i++)
            {
                using( RegistryKey subkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Office\{0}.0", i)) )
                {
                    if (subkey != null)
                    {
                        // Bitness is read from the same path under HKEY_LOCAL_MACHINE plus
                        // "\Outlook"; Registry.GetValue gives null when that key is absent,
                        // keeping the flag from an earlier release, and "" when only the value is
                        // missing, which clears it.
                        string tmpKeyName = subkey.Name.Replace("HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE") + "\\Outlook";
                        string bitness = (string)Registry.GetValue(tmpKeyName, "Bitness", "");
                        if (bitness != null)
                        {
                            maxVersionIs64bit = bitness.ToLower().Contains("x64");
                        }
                        switch (i)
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
                                // Only 12, 14 and 15 make the method return true; older releases
                                // alone give false even though result and maxVersion are filled.
                                oversionOk = true;
                                result = "Office 2007 " + bitness;
                                maxVersion = OfficeVersion.Office2007;
                                break;
                            case 14:
                                oversionOk = true;
                                result = "Office 2010 " + bitness;
                                maxVersion = OfficeVersion.Office2010;
                                break;
                            case 15:
                                oversionOk = true;
                                // Unlike the other cases this appends, so with 14.0 and 15.0 both
                                // present and Bitness x64, result reads "Office 2010 x64Office
                                // 2013 x64".
                                result += "Office 2013 " + bitness;
                                maxVersion = OfficeVersion.Office2013;
                                break;
                        }
                    }
                }
            }
            return oversionOk;
        }

        public static bool IsOffice2007Installed()
        {
            string result;
            CheckOfficeVersion(out result);
            // True when 2007 is the highest release among 12 and 14, since 14.0 overwrites the
            // text while 15.0 only appends to it.
            return result.Contains("Office 2007");
        }

        public static bool IsVersion2007(string version)
        {
            if( string.IsNullOrEmpty(version) )
            {
                string result = null;
                OfficeVersion maxVersion = OfficeVersion.Unknown;
                bool maxVersion64 = false;
                CheckOfficeVersion(out result, out maxVersion, out maxVersion64);
                // Without a version string the registry result is compared by enum order;
                // otherwise only the major number counts, so "12.0.6" gives true and "14.0.7015"
                // gives false.
                return (maxVersion <= OfficeVersion.Office2007);
            }
            else
            {
                string[] arr = version.Split('.');
                return (Lib.GetInt(arr[0], 0) <= 12);
            }
        }

        public static bool IsVersion2013(string version)
        {
            if( string.IsNullOrEmpty(version) )
            {
                string result = null;
                OfficeVersion maxVersion = OfficeVersion.Unknown;
                bool maxVersion64 = false;
                CheckOfficeVersion(out result, out maxVersion, out maxVersion64);
                return (maxVersion >= OfficeVersion.Office2013);
            }
            else
            {
                string[] arr = version.Split('.');
                // "15.0.4420" splits to major 15, which passes; a string without dots is used
                // whole as the major part.
                return (Lib.GetInt(arr[0], 0) >= 15);
            }
        }

        public static bool Is64bitOffice()
        {
            string result;
            OfficeVersion maxVersion;
            bool maxVersion64;
            CheckOfficeVersion(out result, out maxVersion, out maxVersion64);
            return maxVersion64;
        }

        /// <summary>
        /// get name of the Diagnostics exe matching the bitness of the installed Office
        /// </summary>
        /// <returns>returns the path</returns>
        public static string GetPathToDiagnosticExe()
        {
            // Only a bare file name is returned, chosen by the bitness of the last detected
            // release.
            string candidate = "Diagnostics32.exe";
            if( OfficeVersions.Is64bitOffice() ) candidate = "Diagnostics64.exe";
            return candidate;
        }


    } // class OfficeVersions
} // namespace TalkeyLib
