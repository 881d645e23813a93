/*
 * Static helpers used across the program: UTF-8 conversion between strings, bytes and Base64,
 * joining byte arrays and padding them to 8-byte blocks, uppercase-hex MD5 digests, command-line
 * argument lookup, lenient parsing of objects into int, DateTime and string, path and e-mail
 * normalisation, timing checks and environment queries. Every method is static and stands alone,
 * and USE_ENCODING is the only shared value, so the string and Base64 helpers all read and write
 * UTF-8. Most helpers turn null or empty input into String.Empty, false or a supplied default
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;

using System.Net;

using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Web;

namespace RenroLor
{
    public class Lib
    {
        /// <summary>
        /// StringToByte, ByteToString and all four Base64 helpers use this encoding, so their
        /// output round-trips only with each other or with other UTF-8 text.
        /// </summary>
        public static readonly Encoding USE_ENCODING = Encoding.UTF8;
       
        #region Base64, String, Bytes
        public static byte[] StringToByte(string str)
        {
            return USE_ENCODING.GetBytes(str);
        }
        public static string ByteToString(byte[] bytes)
        {
            return USE_ENCODING.GetString(bytes);
        }
        /// <summary>
        /// конвертирует string в string64, USE_ENCODING - utf8
        /// </summary>
        public static string StringToBase64(string str)
        {
            if (String.IsNullOrEmpty(str)) return String.Empty;
            return Convert.ToBase64String(USE_ENCODING.GetBytes(str));
        }

        public static string StringFromBase64(string str64)
        {
            // Non-empty input must be valid Base64, otherwise Convert.FromBase64String throws a
            // FormatException.
            if (String.IsNullOrEmpty(str64)) return String.Empty;
            return USE_ENCODING.GetString(Convert.FromBase64String(str64));
        }

   
        /// <summary>
        /// Returns the Base64 text itself as UTF-8 bytes, so {1,2,3} becomes the bytes of "AQID";
        /// BytesFromBase64 reverses this.
        /// </summary>
        public static byte[] BytesToBase64(byte[] bytes)
        {
            var s = Convert.ToBase64String(bytes);
            return USE_ENCODING.GetBytes(s);
        }
        public static byte[] BytesFromBase64(byte[] bytes_b64)
        {
            var s = USE_ENCODING.GetString(bytes_b64);
            return Convert.FromBase64String(s);
        }

        #endregion

        

        /// <summary>
        /// Puts first and then second into a new array: for lengths 3 and 2 the result has 5 bytes,
        /// and second starts at index 3.
        /// </summary>
        public static byte[] CombineBytes(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        #region MD5

        public static string CreateMD5Hash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Only the ASCII bytes of the string are hashed, so every non-ASCII character is
            // replaced by '?' before hashing; the byte[] overload hashes exactly the bytes it is
            // given.
            byte[] _in = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(_in);

            return ByteToHexString(hash);
        }

        public static string CreateMD5Hash(byte[] input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(input);

            return ByteToHexString(hash);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so the byte 10 becomes "0A" and a 16-byte
        /// MD5 digest becomes 32 characters.
        /// </summary>
        private static string ByteToHexString(byte[] input)
        {
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sb = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < input.Length; i++)
            {
                sb.Append(input[i].ToString("X2"));
            }

            return sb.ToString();
        }

      

        #endregion


        

        /// <summary>
        /// True only when the private key is exposed as an RSACryptoServiceProvider whose CSP
        /// container reports HardwareDevice. A certificate without a private key, another key type
        /// or a software key gives false. An exception raised while reading the key is logged
        /// through Log.Write and then thrown on to the caller.
        /// </summary>
        public static bool CertOnToken(X509Certificate2 cert)
        {
            if (cert.HasPrivateKey)
            {
                try
                {
                    AsymmetricAlgorithm key = cert.PrivateKey;
                    RSACryptoServiceProvider key2 = key as RSACryptoServiceProvider;
                    if (key2 != null)
                    {
                        if (key2.CspKeyContainerInfo.HardwareDevice)
                        {
                            return true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex.Message);
                    throw ex;
                }
            }

            return false;
        }

        /// <summary>
        /// для идентифакации адрес электронной почты должен быть только в нижем регистре
        /// </summary>
        /// <param name="email"></param>
        public static string GetEmail(string email)
        {
            if (String.IsNullOrEmpty(email)) return String.Empty;
            // The address is lowercased first and then trimmed.
            return email.ToLower().Trim();
        }
   
        /// <summary>
        /// Maps any non-negative i into printable ASCII 33..125: i=100 gives 100%93+33 = 40, which
        /// is '(', and i=92 gives 125, which is '}'.
        /// </summary>
        public static char RandomChar(int i)
        {
            int j = i % 93 + 33;
            return (char)j;
        }
   
        /// <summary>
        /// Clamps in place; with the defaults, 150 becomes 100 and -5 becomes 0. If min is greater
        /// than max, the max check runs last, so the result is always max.
        /// </summary>
        public static void ClampInt(ref int i, int min = 0, int max = 100)
        {
            if (i < min) i = min;
            if (i > max) i = max;
        }

        #region get console args

        //ex: key=-msg
        //return "value"
        public static string GetArg(string[] args, string key, string defaultValue = "")
        {
            if (args == null) return defaultValue;
            // An empty key returns String.Empty rather than defaultValue, while a null args array
            // returns defaultValue.
            if (String.IsNullOrEmpty(key)) return String.Empty;
            key = key.ToLower();
            // A null element in args makes ToLower throw, and the empty catch then falls through
            // to defaultValue.
            try
            {
                // Uses a case-insensitive prefix test, and the first matching argument wins. The
                // value is cut from the original argument, so its case is kept: key "-msg" with
                // argument "-MSG=Hi" returns "=Hi". A shorter key such as "-m" also matches
                // "-msg".
                foreach (string s in args)
                    if (s.ToLower().StartsWith(key))
                        return s.Remove(0, key.Length);
            }
            catch { }
            return defaultValue;
        }

        /// <summary>
        /// Only tests whether an argument is present. Each argument is lowercased and stripped of
        /// CR, LF and surrounding spaces, then compared by prefix, or by full equality when
        /// fullKeyTest is true, so "-debug" matches "-debugx" only in prefix mode.
        /// </summary>
        public static bool IsArg(string[] args, string key, bool fullKeyTest = false)
        {
            if (args == null) return false;
            if (String.IsNullOrEmpty(key)) return false;
            key = key.ToLower();
            try
            {
                foreach (string s in args)
                {
                    string arg = s.ToLower().Replace("\r", "").Replace("\n", "").Trim();
                    if (!fullKeyTest)
                    {
                        if (arg.StartsWith(key)) return true;
                    }
                    else
                    {
                        if (arg == key) return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Applies the same CR/LF removal and trimming that IsArg applies before comparing.
        /// </summary>
        public static string GetArgClear(string arg)
        {
            if (String.IsNullOrEmpty(arg)) return String.Empty;
            arg = arg.Replace("\r", "").Replace("\n", "").Trim();
            return arg;
        }

        #endregion

        public static int GetInt(object o, int defaultValue = 0)
        {
            if (o == null) return defaultValue;
            int i = 0;
            // Parses the text of o, so "12" gives 12, while "12.5", "abc" or a value beyond int
            // range gives defaultValue.
            if (int.TryParse(o.ToString(), out i)) return i;
            return defaultValue;
        }
        public static DateTime GetDate(object o)
        {
            if (o == null) return DateTime.MinValue;
            DateTime dt = DateTime.MinValue;
            // Parses with the current culture; failure gives DateTime.MinValue, which
            // GetMilisecondsTo and IsTimeElapsed treat as an unset time.
            if (!DateTime.TryParse(o.ToString(), out dt))
            {
                dt = DateTime.MinValue;
            }
            return dt;
        }

        public static string GetPathWithoutPart(string path, string removePart)
        {
            if (String.IsNullOrEmpty(path)) return String.Empty;
            if (String.IsNullOrEmpty(removePart)) return path;
            // One trailing backslash is dropped before the search and again after the removal:
            // "C:\App\bin\" without "\bin" gives "C:\App".
            path = RemoveEndBackSlash(path);

            // The first case-insensitive occurrence anywhere in the path is removed, not only one
            // at the end.
            int firstIndex = path.ToLower().IndexOf(removePart.ToLower());
            if (firstIndex == -1) return path;
            path = path.Remove(firstIndex, removePart.Length);
            path = RemoveEndBackSlash(path);
            return path;
        }

        public static string RemoveEndBackSlash(string path)
        {
            if (String.IsNullOrEmpty(path)) return String.Empty;
            // Only one trailing backslash is removed, so a path ending in two backslashes keeps
            // one of them.
            if (path.EndsWith("\\")) path = path.Substring(0, path.Length - 1);
            return path;
        }

        /// <summary>
        /// Strips at most one backslash from each end: "\share\" becomes "share".
        /// </summary>
        public static string RemoveBackSlashes(string path)
        {
            if (String.IsNullOrEmpty(path)) return String.Empty;
            if (path.EndsWith("\\")) path = path.Substring(0, path.Length - 1);
            if (path.StartsWith("\\")) path = path.Remove(0, 1);
            return path;
        }

        #region Exception to string

        public static string GetDetailException(Exception ex)
        {
            if (ex == null) return String.Empty;
            // Joins the message, source and stack trace with " / "; Log.Write places this text
            // after "EXC=".
            string MessageWithStatItens = string.Format("{0} / {1} / {2}", ex.Message, ex.Source, ex.StackTrace);
            return MessageWithStatItens;
        }

        #endregion

        #region application specific code

        public static string GetAssemblyVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.ToString();
        }

        public static bool IsOs64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool IsProcess64()
        {
            // A pointer size of 8 bytes means a 64-bit process, so a 32-bit process on a 64-bit OS
            // gives false here while IsOs64 gives true.
            return IntPtr.Size == 8;
        }
        
        public static bool IsOutlookPlugin()
        {
            // The plugin is detected only by whether the named DLL exists in the install folder
            // that TalkeyRegistry reports.
            return File.Exists(Path.Combine(TalkeyRegistry.GetInstallPath(), "MelroNix.dll"));
        }

        #endregion


        #region Block enc 8 bytes

        /// <summary>
        /// Pads to a multiple of 8, and every pad byte equals the pad count, so at least one byte
        /// is always added: length 5 becomes 8 and ends in three 3s, and length 8 becomes 16 and
        /// ends in eight 8s. Array.Resize makes a new array, so the caller's array is left
        /// unchanged.
        /// </summary>
        public static byte[] Pkcs5Padding(byte[] src)
        {
            // Rounds up to the next multiple of 8: (5+7)/8*8 = 8, and (8+7)/8*8 = 8.
            int len = (src.Length + 7) / 8 * 8;            
            int offset = len - src.Length;

            // Input that is already aligned still gets a full block of padding, so the pad count
            // can always be read from the last byte.
            if (offset == 0)
            {
                offset = 8;
                len += offset;
            }

            Array.Resize(ref src, len);

            byte d = (byte)offset;
            for (int i = 0; i < offset; i++)
            {
                src.SetValue(d, len - 1 - i);                
            }
            
            return src;
        }

        /// <summary>
        /// Trims every trailing zero byte: {1,0,2,0,0} gives {1,0,2}, and an all-zero array gives
        /// an empty array. The input must hold at least one byte.
        /// </summary>
        public static byte[] RemoveTrailingNull(byte[] src)
        {
            int lenNull = src.Length - 1;

            while (src[lenNull] == 0)
            {
                lenNull--;
                if (lenNull < 0) break;
            }

            byte[] ret = new byte[lenNull + 1];
            Array.Copy(src, ret, lenNull + 1);

            return ret;
        }

        /// <summary>
        /// Removes exactly countNulls bytes, and only when all of them are zero; otherwise data is
        /// left as it was and the method returns false. For example, {7,0,0} with 2 gives {7} and
        /// true, while with 3 it gives false.
        /// </summary>
        public static bool RemoveTrailingNull(ref byte[] data, int countNulls)
        {
            if (data == null)
                return false;

            if (data.Length < countNulls)
                return false;

            for (int i = 0; i < countNulls; i++)
                if (data[data.Length - i - 1] != 0)
                    return false;

            Array.Resize(ref data, data.Length - countNulls);
            
            return true;
        }

        #endregion
   
        public static bool HasExtension(string filename, string extension)
        {
            if (String.IsNullOrEmpty(filename) || String.IsNullOrEmpty(extension)) return false;
            // Path.GetExtension keeps the dot, and only the file name side is lowercased, so
            // extension must be passed in lowercase with its dot, such as ".txt".
            filename = Path.GetExtension(filename).ToLower();
            return filename == extension;
        }

        public static bool IsEqualFolders(string folder1, string folder2)
        {
            if (String.IsNullOrEmpty(folder1) || String.IsNullOrEmpty(folder2)) return false;
            // This is a plain text comparison that ignores case and surrounding spaces; separators
            // are not normalised, so "C:\A" and "C:\A\" differ.
            return folder1.ToLower().Trim() == folder2.ToLower().Trim();
        }

        /// <summary>
        /// Returns the milliseconds elapsed from time until now; an unset time (MinValue) reports
        /// int.MaxValue.
        /// </summary>
        public static int GetMilisecondsTo(DateTime time)
        {
            if (time == DateTime.MinValue) return int.MaxValue;
            return (int)((DateTime.Now - time).TotalMilliseconds);
        }

        /// <summary>
        /// time holds the moment of the last pass. An unset time passes at once; after that, a call
        /// passes only when miliseconds have elapsed, and each pass resets time to now. With 1000,
        /// a call 400 ms after the last pass returns false.
        /// </summary>
        public static bool IsTimeElapsed(ref DateTime time, int miliseconds)
        {
            if (time == DateTime.MinValue)
            {
                time = DateTime.Now;
                return true;
            }
            if (GetMilisecondsTo(time) < miliseconds) return false;
            time = DateTime.Now;
            return true;
        }

        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // The epoch is converted to local time, so a local dateTime gives seconds since the
            // Unix epoch, with fractions kept.
            return (dateTime - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds;
        }

        public static string GetString(object o, string default_string = "")
        {
            if (o == null) return default_string;
            string s = String.Empty;
            // If ToString throws, default_string is used instead.
            try
            {
                s = o.ToString();
            }
            catch
            {
                s = default_string;
            }
            return s;
        }

        public static int GetTextLen(object o)
        {
            if (o == null) return 0;
            return GetString(o, "").Length;
        }

        public static bool IsValidEmail(string strIn)
        {
            return Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }

        public static string GetUrlEncoded(string url)
        {
            if (String.IsNullOrEmpty(url)) return String.Empty;
            return HttpUtility.UrlEncode(url);
        }

        public static string LocalIPAddress()
        {

            IPHostEntry host;
            string localIP = "";
            // Returns the first IPv4 address listed for the host name, skipping IPv6 entries; the
            // result is an empty string if there is none.
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            return localIP;
        }

        public static Stream StringToStream(string s)
        {
            // Writes s with the StreamWriter's default UTF-8 encoding and rewinds the stream to
            // position 0 so the caller reads from the start. The writer is not disposed, which
            // keeps the MemoryStream open, and the caller owns the stream.
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            sw.Write(s);
            sw.Flush();
            ms.Position = 0;
            return ms;
        }

        public static bool IsFileLocked(string file)
        {
            if (String.IsNullOrEmpty(file)) return false;
            try
            {
                // Opens the file for read and write with no sharing and closes it at once; any
                // IOException counts as locked, while other exceptions, such as access denied,
                // reach the caller.
                using (FileStream stream = File.Open(file, System.IO.FileMode.Open))
                { }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }

            //file is not locked
            return false;
        }
    } 
}
