/*
 * Static helpers used across the library: UTF-8 and Base64 conversion, MD5 hex digests,
 * command-line argument lookup, tolerant parsing of objects into ints, dates and strings, trimming
 * of paths and byte arrays, 8-byte block padding, interval checks and a few environment probes.
 * The only shared state is USE_ENCODING, which every text-to-byte conversion here goes through.
 * Many methods return an empty or default value for null or empty input instead of throwing. The
 * byte-array helpers, StringToByte and IsValidEmail have no such guard.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace LanraDor
{
    public class Lib
    {
        /// <summary>
        /// Every string/byte conversion in this class uses this encoding, so changing it changes
        /// the bytes fed to Base64 and MD5 and therefore their output for non-ASCII text.
        /// </summary>
        public static readonly System.Text.Encoding USE_ENCODING = System.Text.Encoding.UTF8;
        
        public static byte[] StringToByte(string str)
        {
            return USE_ENCODING.GetBytes(str);
        }
        
        public static string ByteToString(byte[] bytes)
        {
            return USE_ENCODING.GetString(bytes);
        }
        
        /// <summary>
        /// Null and empty both give an empty string, so they cannot be told apart after a round
        /// trip through StringFromBase64. Example: "Hi" is UTF-8 bytes 48 69, encoded as "SGk=".
        /// </summary>
        public static string StringToBase64(string str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            return Convert.ToBase64String(USE_ENCODING.GetBytes(str));
        }
        
        /// <summary>
        /// Text that is not valid Base64 makes Convert.FromBase64String throw FormatException, and
        /// nothing here catches it.
        /// </summary>
        public static string StringFromBase64(string str64)
        {
            if (string.IsNullOrEmpty(str64))
                return string.Empty;
            return USE_ENCODING.GetString(Convert.FromBase64String(str64));
        }
        
        public static byte[] BytesToBase64(byte[] bytes)
        {
            // The bytes themselves are encoded, so any binary data round-trips; the result is the
            // Base64 text as UTF-8 bytes.
            string str = Convert.ToBase64String(bytes);
            return USE_ENCODING.GetBytes(str);
        }
        
        public static byte[] BytesFromBase64(byte[] bytes_b64)
        {
            // The decoded Base64 payload is returned as it is, byte for byte.
            string str = USE_ENCODING.GetString(bytes_b64);
            return Convert.FromBase64String(str);
        }
        
        /// <summary>
        /// Builds a new array holding first and then second, leaving both inputs unchanged; {1,2}
        /// and {3} give {1,2,3}.
        /// </summary>
        public static byte[] CombineBytes(byte[] first, byte[] second)
        {
            byte[] bytes = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, bytes, 0, first.Length);
            Buffer.BlockCopy(second, 0, bytes, first.Length, second.Length);
            return bytes;
        }
        
        /// <summary>
        /// base for preventing asymmetric digital signature exploits
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CreateMD5Hash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = MD5.Create();
            // The string is hashed as its UTF-8 bytes, so the result equals
            // CreateMD5Hash(StringToByte(input)): 16 digest bytes rendered as 32 uppercase hex
            // characters.
            byte[] inputBytes = USE_ENCODING.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            
            return ByteToHexString(hash);
        }
        
        /// <summary>
        /// base for preventing asymmetric digital signature exploits
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CreateMD5Hash(byte[] input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Hashes the bytes exactly as given, with no text encoding step.
            byte[] hash = md5.ComputeHash(input);
            
            return ByteToHexString(hash);
        }
        
        static string ByteToHexString(byte[] input)
        {
            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                // "X2" gives two uppercase hex digits with a leading zero (10 becomes "0A"), so
                // the output is always twice as long as the input.
                sb.Append(input[i].ToString("X2"));
            }
            
            return sb.ToString();
        }
        
        /// <summary>
        /// True only when the certificate has a private key that is an RSACryptoServiceProvider
        /// whose key container reports a hardware device. Any other key type, or no private key,
        /// gives false. An exception while reading the key is logged and rethrown, not turned into
        /// false.
        /// </summary>
        public static bool CertOnToken(X509Certificate2 cert)
        {
            if (cert.HasPrivateKey)
            {
                try
                {
                    AsymmetricAlgorithm key = cert.PrivateKey;
                    // The as-cast yields null for keys that are not CSP-based RSA keys, and those
                    // fall through to false.
                    RSACryptoServiceProvider rsaKey = key as RSACryptoServiceProvider;
                    if (rsaKey != null && rsaKey.CspKeyContainerInfo.HardwareDevice)
                        return true;
                }
                catch (Exception ex)
                {
                    // Logs the message with an empty first argument; the original exception is
                    // then rethrown with its stack intact.
                    myTalkeyLib.GetInstance().LogWrite("", ex.Message);
                    // Future changes to .NET Framework might replace CryptoKeyProviders with
                    // CryptoKeyHandles, forcing a redesign of this method.
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// create identical email address - for OpenSSL compatibility 
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static string GetEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            return email.ToLower().Trim();
        }

        public static char RandomChar(int i)
        {
            // For non-negative i the code falls in 33..125, i.e. '!' to '}'. For example i = 100
            // gives 100 % 93 = 7 and 7 + 33 = 40, which is '('. A negative i gives a negative
            // remainder and a code below 33.
            int ascii_code = (i % 93) + 33; // 33 = EXLAM (!)
            char c = (char)ascii_code;
            
            return c;
        }
        
        /// <summary>
        /// clamp integer between min and max
        /// </summary>
        /// <param name="i"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void ClampInt(ref int i, int min = 0, int max = 100)
        {
            // If min is greater than max, the second test wins: with i = 7, min 10 and max 5, i
            // becomes 10 and then 5.
            if (i < min)
            {
                i = min;
            }
            if (i > max)
            {
                i = max;
            }
        }
        
        /// <summary>
        /// Returns the rest of the first argument that starts with key, compared
        /// case-insensitively, in its original case; key "/user=" with "/USER=Bob" returns "Bob".
        /// Null args gives defaultValue, but an empty key gives an empty string. A null element
        /// throws in the loop, and the empty catch turns that into defaultValue.
        /// </summary>
        public static string GetArg(string[] args, string key, string defaultValue = "")
        {
            if (args == null)
            {
                return defaultValue;
            }
            
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            
            key = key.ToLower();
            try
            {
                foreach (string arg in args)
                {
                    if (arg.ToLower().StartsWith(key))
                    {
                        string ret = arg.Remove(0, key.Length);
                        return ret;
                    }
                }
            }
            catch
            {
            }
            
            return defaultValue;
        }
        
        /// <summary>
        /// Each argument is lower-cased, stripped of CR and LF, and trimmed before comparison. With
        /// fullKeyTest false a prefix is enough, so key "/v" also matches "/verbose"; with true the
        /// whole cleaned argument must equal the lowered key.
        /// </summary>
        public static bool IsArg(string[] args, string key, bool fullKeyTest = false)
        {
            if (args == null)
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            
            key = key.ToLower();
            try
            {
                string a2 = null;
                foreach (string arg in args)
                {
                    a2 = arg.ToLower().Replace("\r", "").Replace("\n", "").Trim();

                    if (fullKeyTest == false)
                    {
                        if (a2.StartsWith(key))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (a2 == key)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }
        
        public static string GetArgClear(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return string.Empty;
            }

            // Applies the same CR/LF removal and trimming that IsArg applies before comparing.
            arg = arg.Replace("\r", "").Replace("\n", "").Trim();
            return arg;
        }
        
        public static int GetInt(object o, int defaultValue = 0)
        {
            if (o == null)
            {
                return defaultValue;
            }

            int i = 0;
            // Parses the ToString text, so boxed ints and numeric strings both work. Text such as
            // "3.5", or a number outside int range, yields defaultValue rather than a truncated
            // value.
            if (int.TryParse(o.ToString(), out i) == false)
            {
                return defaultValue;
            }

            return i;
        }
        
        /// <summary>
        /// DateTime.MinValue stands for missing or unparsable input, the same value
        /// GetMilisecondsTo and IsTimeElapsed treat as not set. Parsing follows the current
        /// culture.
        /// </summary>
        public static DateTime GetDate(object o)
        {
            if (o == null)
            {
                return DateTime.MinValue;
            }

            DateTime result = DateTime.MinValue;
            if (DateTime.TryParse(o.ToString(), out result) == false)
            {
                result = DateTime.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Drops one trailing backslash, removes the first case-insensitive occurrence of
        /// removePart, then drops one more trailing backslash. Example: "C:\App\bin\" with "bin"
        /// first becomes "C:\App\bin", the match at index 7 is cut to give "C:\App\", and the
        /// result is "C:\App".
        /// </summary>
        public static string GetPathWithoutPart(string path, string removePart)
        {
            if ((string.IsNullOrEmpty(path)))
            {
                return string.Empty;
            }

            if ((string.IsNullOrEmpty(removePart)))
            {
                return path;
            }

            path = RemoveEndBackSlash(path);
            int pos = path.ToLower().IndexOf(removePart.ToLower());
            if (pos == -1)
            {
                return path;
            }

            path = path.Remove(pos, removePart.Length);
            path = RemoveEndBackSlash(path);
            return path;
        }

        public static string RemoveEndBackSlash(string path)
        {
            if ((string.IsNullOrEmpty(path)))
            {
                return string.Empty;
            }

            // Only one trailing backslash is removed; a path ending in two keeps one.
            if (path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);
            return path;
        }

        /// <summary>
        /// Strips at most one backslash from each end, the trailing one first; a lone "\" becomes
        /// empty after the first step.
        /// </summary>
        public static string RemoveBackSlashes(string path)
        {
            if ((string.IsNullOrEmpty(path)))
            {
                return "";
            }

            if (path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);
            if (path.StartsWith("\\"))
                path = path.Remove(0, 1);
            return path;
        }

        public static string GetDetailException(Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            // Only the outer exception is described; inner exceptions are not included.
            string detail = string.Format("{0} / {1} / {2}", ex.Message, ex.Source, ex.StackTrace);
            return detail;
        }

        public static string GetAssemblyVersion()
        {
            // GetExecutingAssembly is the assembly containing this class, so this is the library's
            // version, not the calling application's.
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return ver.ToString();
        }

        public static bool IsOs64() { return Environment.Is64BitOperatingSystem; }

        /// <summary>
        /// Pointer size is 8 only in a 64-bit process, so this is false for a 32-bit process on a
        /// 64-bit OS, where IsOs64 is still true.
        /// </summary>
        public static bool IsProcess64() { return IntPtr.Size == 8; }

        public static bool IsOutlookPlugin()
        {
            // Decided only by whether the named DLL exists in the folder returned by
            // TalkeyRegistry.GetInstallPath; nothing is loaded.
            return File.Exists(System.IO.Path.Combine(TalkeyRegistry.GetInstallPath(), "MelroNix.dll"));
        }
        
        public static byte[] Pkcs5Padding(byte[] src)
        {
            // Rounds up to a multiple of 8 and fills the gap with bytes equal to the gap size. A
            // length already on a boundary gets a full extra block of eight 8s, so the last byte
            // always gives the pad length. Example: 13 bytes round to 16 and bytes 13 to 15 become
            // 3; 16 bytes grow to 24.
            int fillLength = (src.Length + 8 - 1) / 8 * 8; // to 8 byte blocks
            int count = fillLength - src.Length;
            if (count == 0)
            {
                count = 8;
                fillLength += count;
            }
            // Array.Resize allocates a new array here, because the size always grows, so the
            // caller's array is left unchanged.
            Array.Resize(ref src, fillLength);
            byte padding = (byte)count;
            for (int i = 0; i < count; i++)
            {
                src.SetValue(padding, fillLength - 1 - i);
            }
            return src;
        }
        
        public static byte[] RemoveTrailingNull(byte[] src)
        {
            // Steps back from the last byte past every zero and copies what remains into a new
            // array: {5,0,0} gives {5}, and an all-zero array gives an empty one once c reaches
            // -1.
            int c = src.Length - 1;
            while (src[c] == 0)
            {
                c--;
                if (c < 0)
                    break;
            }
            byte[] arr = new byte[c + 1];
            Array.Copy(src, arr, c + 1);
            return arr;
        }
        
        /// <summary>
        /// Removes exactly countNulls bytes, and only if every one of them is zero; otherwise data
        /// is untouched and false is returned. Example: {7,0,0} with 2 becomes {7}, while with 3
        /// the 7 fails the check.
        /// </summary>
        public static bool RemoveTrailingNull(ref byte[] data, int countNulls)
        {
            if (data == null)
            {
                return false;
            }

            if (data.Length < countNulls)
            {
                return false;
            }

            for (int i = 0; i < countNulls; i++)
            {
                if (data[data.Length - i - 1] != 0)
                {
                    return false;
                }
            }

            Array.Resize(ref data, data.Length - countNulls);
            return true;
        }
        
        /// <summary>
        /// filename: filename or fullpath to file
        /// extension: example: '.txt'
        /// check if file has specified extension (.txt, .xml ...)
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static bool HasExtension(string filename, string extension)
        {
            if ((string.IsNullOrEmpty(filename)) || (string.IsNullOrEmpty(extension)))
            {
                return false;
            }

            // Only the file's extension is lowered, so extension must be passed in lower case with
            // its dot: "a.TXT" matches ".txt" but not ".TXT".
            filename = System.IO.Path.GetExtension(filename).ToLower();

            return filename == extension;
        }

        public static bool IsEqualFolders(string folder1, string folder2)
        {
            if ((string.IsNullOrEmpty(folder1)) || (string.IsNullOrEmpty(folder2)))
            {
                return false;
            }

            // This is a plain string comparison after lowering and trimming, with no path
            // normalization, so "C:\a" and "C:\a\" differ.
            return (folder1.ToLower().Trim()) == (folder2.ToLower().Trim());
        }

        /// <summary>
        /// Returns the milliseconds elapsed since time (now minus time), positive for past moments.
        /// MinValue returns int.MaxValue, meaning long ago.
        /// </summary>
        public static int GetMilisecondsTo(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return int.MaxValue;
            }

            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now - time;
            int miliseconds = (int)timeSpan.TotalMilliseconds;
            return miliseconds;
        }

        /// <summary>
        /// Acts as a throttle. It returns true and restamps time to now on the first call, when
        /// time is MinValue, and whenever at least miliseconds have passed; otherwise time is
        /// unchanged and it returns false. Example: stamped 300 ms ago with 1000 gives false, and a
        /// call 800 ms later gives true and resets time.
        /// </summary>
        public static bool IsTimeElapsed(ref DateTime time, int miliseconds)
        {
            if (time == DateTime.MinValue)
            {
                time = DateTime.Now;
                return true;
            }

            int actual = GetMilisecondsTo(time);
            if (actual < miliseconds)
            {
                return false;
            }

            time = DateTime.Now;
            return true;
        }
 
        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // set base time
            DateTime baseTime = new DateTime(1970, 1, 1).ToLocalTime();

            // The epoch has Kind Unspecified, so ToLocalTime treats it as UTC and shifts it to the
            // machine's zone before the difference is taken.
            double time1 = (dateTime - baseTime).TotalSeconds;

            // if DST, substract hour
            if (dateTime.IsDaylightSavingTime())
            {
                time1 = time1 - 3600;
            }

            return time1;
        }

        /// <summary>
        /// convert unix time
        /// </summary>
        /// <param name="unixTimeStamp"></param>
        /// <returns></returns>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // Seconds are added to a UTC epoch and the result is converted, so the returned value
            // has Kind Local; 0 gives the epoch expressed in local time.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();

            return dtDateTime;
        }

        /// <summary>
        /// Null, or a ToString that throws, yields default_string; GetObjectAsString reports the
        /// exception text instead.
        /// </summary>
        public static string GetString(object o, string default_string = "")
        {
            if (o == null)
            {
                return default_string;
            }

            string str = string.Empty;
            try
            {
                str = o.ToString();
            }
            catch
            {
                str = default_string;
            }

            return str;
        }

        public static int GetTextLen(object o)
        {
            if (o == null)
            {
                return 0;
            }

            // Null, or an object whose ToString throws, counts as length 0 through GetString's
            // fallback.
            return GetString(o, "").Length;
        }

        public static bool IsValidEmail(string strIn)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(strIn,
                @"^([\w-\.]+)@((\[[0-9]{1,3}\." +
                @"[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }


        public static String LocalIPAddress()
        {
            string localIP = "";

            System.Net.IPHostEntry host;
            // Takes the first IPv4 address listed for this machine's host name and skips IPv6
            // entries; the result stays empty if none is found, and lookup errors propagate.
            host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            return localIP;
        }


        public static Stream StringToStream(string s)
        {
            MemoryStream memoryStream = new MemoryStream();
            // StreamWriter writes UTF-8 without a byte-order mark. The writer is not disposed
            // because that would close the MemoryStream. The position is reset to 0 so the caller
            // reads from the start.
            StreamWriter streamWriter = new StreamWriter(memoryStream);
            streamWriter.Write(s);
            streamWriter.Flush();
            memoryStream.Position = 0;
            return memoryStream;
        }


        public static bool IsFileLocked(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            try
            {
                // File.Open with FileMode.Open requests read/write access with no sharing and
                // closes at once. Any failure counts as locked, including a missing file or denied
                // access.
                using (System.IO.File.Open(file, System.IO.FileMode.Open))
                {
                }

            }
            catch
            {
                return true;

            }
            return false;
        }
    }
}
