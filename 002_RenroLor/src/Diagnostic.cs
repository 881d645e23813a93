/*
 * Builds a plain-text support report: the email, machine and user, install path, add-in library
 * path, Windows, Office and .NET versions, and the token serial, one item per line. Each Check
 * method writes its description into an out string and returns a bool, and PrepareData uses only
 * the strings. The library path comes from the public static RedemptionLibLoadedFrom when it is
 * set, and is otherwise worked out from the install folder and process bitness. The .NET check
 * reads the 32-bit registry view under HKLM.
 */
using System;
using System.Text;
using System.Management;
using Microsoft.Win32;

namespace RenroLor
{
    public class Diagnostic
    {
        /// <summary>
        /// Empty means "not known", in which case getRedemptionPath reports a computed path marked
        /// "(emulated)".
        /// </summary>
        public static string RedemptionLibLoadedFrom = String.Empty;

        /// <summary>
        /// Each item ends with AppendLine except the last, so the report has no trailing newline.
        /// </summary>
        public static string PrepareData(string email)
        {
            //сбор различной логической информации о пользователе для подачи в сервис технической поддержки 
            string result;
            var sb = new StringBuilder();
            sb.AppendFormat("Email: {0}", email);
            sb.AppendLine();

            //пользователь/компьютер 
            sb.AppendFormat("User: {0}/{1}", Environment.MachineName, Environment.UserName);
            sb.AppendLine();

            //InstallPath
            sb.AppendFormat("InstallPath: {0}", TalkeyRegistry.GetInstallPath());
            sb.AppendLine();

            //Redemption и где она?
            sb.AppendFormat("Redemption: {0}", getRedemptionPath());
            sb.AppendLine();

            ///Windows 
            CheckWindowsVersion(out result);
            sb.AppendFormat("OS: {0}", result);
            sb.AppendLine();

            //Outlook 
            OfficeVersions.CheckOfficeVersion(out result);
            sb.AppendFormat("Office: {0}", result);
            sb.AppendLine();

            //NET 
            CheckNETVersion(out result);
            sb.AppendFormat(".NET: {0}", result);
            sb.AppendLine();

            //кейдоступ
            string tSN = Token.GetInstance(true, true).SerialNumber;
            // Null and empty serials both show as "-", so the report line is never blank.
            if (String.IsNullOrEmpty(tSN))
            {
                tSN = "-";
            }

            sb.AppendFormat("myTalkey: {0}", tSN);

            return sb.ToString();


        }

        /// <summary>
        /// "(real)" marks a path that was actually recorded and "(emulated)" one derived from the
        /// install folder. IntPtr.Size of 8 means a 64-bit process, so it gets OutlookLib64.dll,
        /// for example "C:\App\OutlookLib64.dll (emulated)"; otherwise it gets OutlookLib.dll.
        /// </summary>
        private static string getRedemptionPath()
        {
            if (!String.IsNullOrEmpty(RedemptionLibLoadedFrom))
            {
                //Это надо знать для расследования причин сбоев
                return String.Format("{0} (real)", RedemptionLibLoadedFrom);
            }
            var installPath = TalkeyRegistry.GetInstallPath();
            var x64Lib = System.IO.Path.Combine(installPath, "OutlookLib64.dll");
            var x32Lib = System.IO.Path.Combine(installPath, "OutlookLib.dll");
            var emulatedLib = x32Lib;
            if (IntPtr.Size == 8)
                emulatedLib = x64Lib;

            return String.Format("{0} (emulated)", emulatedLib);
        }

        /// <summary>
        /// Returns false for the 9x family, NT 3 and 4, and 2000 (5.0). It returns true for XP,
        /// Vista and later, and also for any platform or major version the switches do not list,
        /// which only get the bare "Windows " prefix. Example: 6.1 on 64-bit with "Service Pack 1"
        /// gives "Windows 7 Service Pack 1 x64".
        /// </summary>
        public static bool CheckWindowsVersion(out string result)
        {
            //this check is targeted for Vista and above and won't work on WinNT/98/95


            System.OperatingSystem os_info = Environment.OSVersion;
            Version vs_info = os_info.Version;

            result = "Windows ";
            bool status = true;

            switch (os_info.Platform)
            {
                case PlatformID.Win32Windows:
                    switch (vs_info.Minor)
                    {
                        case 0:
                            result += "95 ";
                            break;
                        case 10:
                            if (vs_info.Revision.ToString() == "2222A")
                                result += "98SE ";
                            else
                                result += "98 ";
                            break;
                        case 90: //4.90
                            result += "Me ";
                            break;
                        default:
                            break;
                    }
                    status = false;
                    break;

                case PlatformID.Win32NT:
                    switch (vs_info.Major)
                    {
                        case 3:
                            result += "NT 3.51 ";
                            status = false;
                            break;
                        case 4:
                            result += "NT 4.0 ";
                            status = false;
                            break;
                        case 5:
                            if (vs_info.Minor == 0)
                            {
                                status = false;
                                result += "2000 ";
                            }
                            else
                            {
                                result += "XP ";
                            }
                            break;
                        case 6:
                            switch (vs_info.Minor)
                            {
                                case 0:
                                    result += "Vista ";
                                    break;
                                case 1:
                                    result += "7 ";
                                    break;
                                // Every 6.x minor version above 1 is labelled "8".
                                default:
                                    result += "8 ";
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }

            string servicepack = "";

            if (Lib.IsOs64())
                servicepack = " x64";
            else servicepack = " x86";


            // The service pack string comes straight from OSVersion and may be empty, leaving
            // "Windows 7  x64".
            result = result + os_info.ServicePack + servicepack;

            return status;

        }


        /// <summary>
        /// Lists each "v"-prefixed key under the NDP registry key with its Version value. If a key
        /// has no Version of its own, the method lists that key's subkeys instead. It returns true
        /// only when the gathered text contains "4.0" or "4.5" anywhere.
        /// </summary>
        public static bool CheckNETVersion(out string result) // Диагностика инсталлированного .NET Framework 
        {
            result = string.Empty;

            const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";

            // Forcing the 32-bit view makes 32-bit and 64-bit processes read the same keys. If the
            // key is missing, result stays empty and the method returns false.
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(subkey))
            {
                if (ndpKey != null)
                {
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                    {
                        if (!versionKeyName.StartsWith("v"))
                        {
                            continue;
                        }

                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);

                        if (versionKey == null)
                        {
                            continue;
                        }

                        string name = (string)versionKey.GetValue("Version", "");
                        string sp = versionKey.GetValue("SP", "").ToString();
                        string install = versionKey.GetValue("Install", "").ToString();
                        // A key with no Install value is always listed. With Install "1" it is
                        // listed only when an SP value exists, so an installed top-level key
                        // without SP adds no line.
                        if (install == "")
                            result += (versionKeyName + "  " + name + Environment.NewLine);
                        else
                        {
                            if (sp != "" && install == "1")
                            {
                                result += (versionKeyName + "  " + name + "  SP" + sp + Environment.NewLine);
                            }
                        }
                        // A key with its own Version is complete; only keys without one, such as a
                        // version split into subkeys, are searched further.
                        if (name != "")
                        {
                            continue;
                        }
                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            if (subKey != null)
                            {
                                // A subkey without its own Version keeps the parent's SP. If
                                // OpenSubKey returns null, the previous name and Install values
                                // are reused.
                                name = (string)subKey.GetValue("Version", "");
                                if (name != "")
                                    sp = subKey.GetValue("SP", "").ToString();
                                install = subKey.GetValue("Install", "").ToString();
                            }
                            if (install == "")
                                result += (versionKeyName + "  " + name + Environment.NewLine);
                            else
                            {
                                if (sp != "" && install == "1")
                                {
                                    result += ("  " + subKeyName + "  " + name + "  SP" + sp + Environment.NewLine);
                                }
                                else if (install == "1")
                                {
                                    result += ("  " + subKeyName + "  " + name + Environment.NewLine);
                                }
                            }
                        }
                    }
                }
            }
            // This is a plain substring test, so a match inside a key name or a longer version
            // number also counts.
            if (!result.Contains("4.0") && !result.Contains("4.5"))
            {
                return false;
            }
            return true;
        }
    }
}
