/*
 * Answers two kinds of question: whether a numbered function is permitted, which is forwarded to
 * the myRenroLor instance, and which Office release is installed and its bitness, read from the
 * registry. CheckOfficeVersion performs the registry scan. The other OfficeVersions methods call
 * it and keep one of its outputs, so each query repeats the whole scan and nothing is cached.
 */
namespace RenroLor
{
    using Microsoft.Win32;
    using System;
    using LanraDor;

    public class Permissions
    {
        /// <summary>
        /// IsPerm passes these numeric values on as ints, so renumbering a member changes which
        /// permission is queried.
        /// </summary>
        public enum Functions
        {
            NOT_DEFINED = 0,
            EMAILS = 1,
            TEN_S_MESSAGE = 2,
            INVITE_GDPR = 6,

            EMAIL_PREFERENCES = 10,
            EMAIL_PREF_TIME_LIMIT = 11,
            EMAIL_PREF_COUNT_LIMIT = 12,
            EMAIL_PREF_CLOSE_WINDOW = 13,
            EMAIL_PREF_NO_REPLY = 14,
            EMAIL_PREF_DESTROY_EMAIL = 15,
            EMAIL_PREF_MOBILE_DECRYPT = 16,
            EMAIL_PREF_DENIABLE = 17,
            CONTACT_SEARCH = 18,
        }
        /// <summary>
        /// Int aliases of two enum members for callers that work with plain numbers; EMAIL_INVITE
        /// equals 6.
        /// </summary>
        public const int EMAIL_INVITE = (int)Functions.INVITE_GDPR;
        public const int CONTACT_SEARCH = (int)Functions.CONTACT_SEARCH;
        public static bool IsPerm(Functions func)
        {
            return myRenroLor.GetInstance().__IsPerm((int)func);

        }

    }

    /// <summary>
    /// OfficeVersions
    /// </summary>
    public class OfficeVersions
    {
        public static OfficeVersion GetOfficeVersion()
        {
            OfficeVersion ov = OfficeVersion.Unknown;
            string s; bool b;
            CheckOfficeVersion(out s, out ov, out b);
            return ov;
        }

        /// <summary>
        /// Probes release keys 12.0 to 16.0 in ascending order under the 32-bit view of the current
        /// user hive. Each key that is found overwrites the outputs, so they describe the newest
        /// one. Example: with 14.0 and 16.0 present and Bitness "x64", result is "Office 365 x64",
        /// maxVersion is Office365, the 64-bit flag is true and the method returns true. With no
        /// key found it returns false, Unknown and an empty result.
        /// </summary>
        public static bool CheckOfficeVersion(out string result, out OfficeVersion maxVersion, out bool maxVersionIs64bit)
        {
            maxVersion = OfficeVersion.Unknown;
            maxVersionIs64bit = false;
            bool ret = false;

            result = string.Empty;

            for (int ver = 12; ver <= 16; ver++)
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(string.Format("SOFTWARE\\Microsoft\\Office\\{0}.0", ver)))
                {
                    if (key == null) continue;

                    // Bitness is read from the Outlook subkey of the same release in the local
                    // machine hive, whose path is built by swapping the hive name. A missing key
                    // gives null and leaves the earlier flag as it was.
                    string key_in = key.Name.Replace("HKEY_CURRENT_USER", @"HKEY_LOCAL_MACHINE") + "\\Outlook";
                    var kkkk = (string)Registry.GetValue(key_in, "Bitness", "");
                    if (kkkk != null) maxVersionIs64bit = kkkk.ToLower().Contains("x64");

                    switch (ver)
                    {
                        case 12:
                            ret = true;
                            result = "Office 2007 " + kkkk;
                            maxVersion = OfficeVersion.Office2007;
                            continue;

                        case 14:
                            ret = true;
                            result = "Office 2010 " + kkkk;
                            maxVersion = OfficeVersion.Office2010;
                            continue;

                        case 15:
                            ret = true;
                            result = "Office 2013 " + kkkk;
                            maxVersion = OfficeVersion.Office2013;
                            continue;

                        case 16:
                            ret = true;
                            result = "Office 365 " + kkkk;
                            maxVersion = OfficeVersion.Office365;
                            break;

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// With a version string, only the part before the first dot counts, so "12.0.6606" gives
        /// true and "16.0" gives false. Without one, the numeric value of the detected enum member
        /// is compared with 12.
        /// </summary>
        public static bool IsVersion2007(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                string s; OfficeVersion ov; bool b;
                OfficeVersions.CheckOfficeVersion(out s, out ov, out b);
                return (int)ov <= 12;
                
            }
            return Lib.GetInt(version.Split('.')[0], 0) <= 12;
        }

        public static bool Is64bitOffice()
        {
            string r;
            OfficeVersion ov;
            bool is64bit;
            CheckOfficeVersion(out r, out ov, out is64bit);

            return is64bit;
        }

        /// <summary>
        /// Returns a bare file name, not a full path, chosen by the bitness of the newest release
        /// that was detected.
        /// </summary>
        public static string GetPathToDiagnosticExe()
        {
            string diagSoftwareFilename = "Diagnostics32.exe";
            if (Is64bitOffice()) diagSoftwareFilename = "Diagnostics64.exe";

            return diagSoftwareFilename;
        }

    }
}
