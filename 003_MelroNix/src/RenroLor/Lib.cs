/*
 * Static helpers shared across the library: UTF-8 and Base64 conversions, MD5 hashing to uppercase
 * hex, command-line argument lookup, lenient conversions that fall back to defaults, path
 * trimming, byte-array padding and trimming, time arithmetic and environment checks. The class
 * keeps no state, and every text-to-byte step goes through USE_ENCODING so both directions match.
 * Some helpers call myRenroLor for logging and WellemexRegistry for the install folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace RenroLor
{
    public class Lib
    {
        /// <summary>
        /// One encoding, UTF-8, is used for every string/byte conversion in this class, so bytes
        /// from StringToByte decode correctly with ByteToString.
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
        /// Null or empty input gives an empty string instead of an exception. Otherwise the UTF-8
        /// bytes are Base64 encoded, so "A" becomes "QQ==".
        /// </summary>
        public static string StringToBase64(string str)
        {
            if (string.IsNullOrEmpty(str)) { return string.Empty; }
            return Convert.ToBase64String(Lib.USE_ENCODING.GetBytes(str));
        }

        public static string StringFromBase64(string str64)
        {
            if (string.IsNullOrEmpty(str64)) { return string.Empty; }
            return Lib.USE_ENCODING.GetString(Convert.FromBase64String(str64));
        }

        /// <summary>
        /// Base64 of the bytes themselves, as UTF-8 text bytes; any binary data round-trips.
        /// </summary>
        public static byte[] BytesToBase64(byte[] bytes)
        {
            string str = Convert.ToBase64String(bytes);
            return Lib.USE_ENCODING.GetBytes(str);
        }

        /// <summary>
        /// Reverse of BytesToBase64; the decoded bytes are returned as they are.
        /// </summary>
        public static byte[] BytesFromBase64(byte[] bytes_b64)
        {
            string str = Lib.USE_ENCODING.GetString(bytes_b64);
            return Convert.FromBase64String(str);
        }

        /// <summary>
        /// Returns a new array holding first followed by second; for example, {1,2} and {3} give
        /// {1,2,3}.
        /// </summary>
        public static byte[] CombineBytes(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input. The result is always 32 uppercase hex characters,
        /// because MD5 yields 16 bytes.
        /// </summary>
        public static string CreateMD5Hash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = Lib.USE_ENCODING.GetBytes(input);
            return ByteToHexString(md5.ComputeHash(inputBytes));
        }

        public static string CreateMD5Hash(byte[] input)
        {
            return ByteToHexString(MD5.Create().ComputeHash(input));
        }

        static string ByteToHexString(byte[] input)
        {
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sb = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < input.Length; i++)
            {
                // X2 gives two uppercase digits per byte with a leading zero, so 10 becomes 0A and
                // 255 becomes FF.
                sb.Append(input[i].ToString("X2"));
            }

            // Return the hexadecimal string.
            return sb.ToString();
        }

        /// <summary>
        /// Returns true only for a certificate whose private key is an RSACryptoServiceProvider
        /// kept on a hardware device. No private key, or any other key class, gives false. Errors
        /// reading the key are logged and rethrown.
        /// </summary>
        public static bool CertOnToken(X509Certificate2 cert)
        {
            if (cert.HasPrivateKey)
            {                
                try
                {
                    System.Security.Cryptography.RSACryptoServiceProvider rsa = (cert.PrivateKey as RSACryptoServiceProvider);
                    if (rsa != null && rsa.CspKeyContainerInfo.HardwareDevice)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    myRenroLor.GetInstance().LogWrite(string.Empty, ex);
                    throw ex;
                }
            }

            return false;
        }
                
        /// <summary>
        /// Lower case trimmed email address
        /// </summary>
        public static string GetEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) { return string.Empty; }
            return email.ToLower().Trim();
        }

        /// <summary>
        /// Return Char mapped to ASCII 33..125
        /// </summary>
        public static char RandomChar(int i)
        {
            // For non-negative i the remainder is 0..92, so the char falls in 33..125; for
            // example, 100 gives 7 + 33 = 40, which is '('. Negative i gives a negative remainder
            // and lower codes.
            return (char)((i % 93) + 33);
        }

        /// <summary>
        /// min is applied first, so if min exceeds max the value ends at max. Example: with the
        /// defaults, 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public static void ClampInt(ref int i, int min = 0, int max = 100)
        {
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
        /// Returns the rest of the first argument that starts with key (ignoring case), keeping its
        /// original case: args {"--Lang=cs"} with key "--lang=" give "cs". Null args give
        /// defaultValue, but an empty key gives an empty string. Any exception is swallowed and
        /// defaultValue returned.
        /// </summary>
        public static string GetArg(string[] args, string key, string defaultValue = "")
        {
            if (args == null) { return defaultValue; }

            if (string.IsNullOrEmpty(key)) { return string.Empty; }
            key = key.ToLower();

            try
            {
                foreach (string s in args)
                {
                    if (s.ToLower().StartsWith(key))
                    {
                        return s.Remove(0, key.Length);
                    }
                }
            }
            catch { }
            return defaultValue;
        }

        /// <summary>
        /// Unlike GetArg, each argument is first stripped of CR and LF and trimmed. With
        /// fullKeyTest the cleaned argument must equal key; otherwise a prefix is enough, so
        /// "--encrypt" also matches "--encryptmulti".
        /// </summary>
        public static bool IsArg(string[] args, string key, bool fullKeyTest = false)
        {
            if (args == null) { return false; }

            if (string.IsNullOrEmpty(key)) { return false; }
            key = key.ToLower();

            try
            {
                string s = null;
                foreach (string a in args)
                {
                    s = a.ToLower().Replace("\r", "").Replace("\n", "").Trim();

                    if (fullKeyTest)
                    {
                        if (s == key) { return true; }
                    }
                    else
                    {
                        if (s.StartsWith(key)) { return true; }
                    }
                }
            }
            catch { }
            return false;
        }


        public static string GetArgClear(string arg)
        {
            if (string.IsNullOrEmpty(arg)) { return string.Empty; }
            return arg.Replace("\r", "").Replace("\n", "").Trim();
        }

        /// <summary>
        /// Parses the object's text form, so "42" and a boxed 42 both give 42, while "12.5", "abc"
        /// or null give defaultValue.
        /// </summary>
        public static int GetInt(object o, int defaultValue = 0)
        {
            if (o == null) { return defaultValue; }

            int i = 0;
            if (!int.TryParse(o.ToString(), out i))
            {
                return defaultValue;
            }
            return i;
        }

        /// <summary>
        /// Parses ToString() with DateTime.TryParse under the current culture. Null or unparsable
        /// input gives DateTime.MinValue, which GetMilisecondsTo and IsTimeElapsed treat as unset.
        /// </summary>
        public static DateTime GetDate(object o)
        {
            if (o == null) { return DateTime.MinValue; }

            DateTime dt = DateTime.MinValue;
            if (!DateTime.TryParse(o.ToString(), out dt))
            {
                dt = DateTime.MinValue;
            }

            return dt;
        }

        /// <summary>
        /// Removes the first case-insensitive occurrence of removePart, then one trailing
        /// backslash. Example: "C:\App\Bin\" with "\bin" becomes "C:\App\Bin", the match is found
        /// at index 6, and removing it leaves "C:\App".
        /// </summary>
        public static string GetPathWithoutPart(string path, string removePart)
        {
            if (string.IsNullOrEmpty(path)) { return string.Empty; }

            if (string.IsNullOrEmpty(removePart)) { return path; }

            path = RemoveEndBackSlash(path);
            int index = path.ToLower().IndexOf(removePart.ToLower());
            if (index == -1) { return path; }
            path = path.Remove(index, removePart.Length);
            path = RemoveEndBackSlash(path);
            return path;
        }

        public static string RemoveEndBackSlash(string path)
        {
            if (string.IsNullOrEmpty(path)) { return string.Empty; }
            if (path.EndsWith("\\"))
            {
                path = path.Substring(0, path.Length - 1);
            }

            return path;
        }

        public static string RemoveBackSlashes(string path)
        {
            if (string.IsNullOrEmpty(path)) { return string.Empty; }

            if (path.EndsWith("\\"))
            {
                path = path.Substring(0, path.Length - 1);
            }

            if (path.StartsWith("\\"))
            {
                path = path.Remove(0, 1);
            }

            return path;
        }

        public static string GetDetailException(Exception ex)
        {
            if (ex == null) { return string.Empty; }
            return string.Format("{0} / {1} / {2}", ex.Message, ex.Source, ex.StackTrace);
        }

        public static string GetAddInName()
        {
            return System.IO.Path.GetFileNameWithoutExtension(Constants.FILENAME_OUTLOOK_PLUGIN);
        }

        public static string GetAssemblyVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static bool IsOs64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool IsProcess64()
        {
            // Pointer size is 8 bytes only in a 64-bit process, so a 32-bit process on 64-bit
            // Windows gets false here but true from IsOs64.
            return (IntPtr.Size == 8);
        }

        public static bool IsOutlookPlugin()
        {
            return File.Exists(Path.Combine(WellemexRegistry.GetInstallPath(), Constants.FILENAME_OUTLOOK_PLUGIN));
        }

        /// <summary>
        /// Pads to the next multiple of 8 with bytes equal to the pad count, and adds a full block
        /// of eight 8s when the length is already aligned. Example: 5 bytes become 8 ending in
        /// 3,3,3, and 8 bytes become 16. The result is a new array.
        /// </summary>
        public static byte[] Pkcs5Padding(byte[] src)
        {
            int number = ((src.Length + 8 - 1) / 8) * 8;
            int pad = number - src.Length;
            if (pad == 0)
            {
                pad = 8;
                number += pad;
            }

            Array.Resize(ref src, number);

            byte padByte = (byte)pad;
            for (int i = 0; i < pad; i++)
            {
                src.SetValue(padByte, number - 1 - i);
            }

            return src;
        }

        /// <summary>
        /// Strips every trailing zero byte: {1,0,2,0,0} gives {1,0,2}, and an all-zero array gives
        /// an empty one because i ends at -1.
        /// </summary>
        public static byte[] RemoveTrailingNull(byte[] src)
        {
            int i = src.Length - 1;
            while (src[i] == 0)
            {
                --i;
                if (i < 0)
                {
                    break;
                }
            }
            byte[] data = new byte[i + 1];
            Array.Copy(src, data, i + 1);
            return data;
        }

        /// <summary>
        /// Removes exactly countNulls bytes, and only when all of them are zero; otherwise it
        /// returns false and leaves data as it was. Example: {7,0,0} with 2 becomes {7}.
        /// </summary>
        public static bool RemoveTrailingNull(ref byte[] data, int countNulls)
        {
            if(data == null){ return false;}
            if(data.Length < countNulls){ return false;}

            for (int i = 0; i < countNulls; i++)
            {
                if (data[data.Length - i - 1] != 0) { return false; }
            }

            Array.Resize(ref data, data.Length - countNulls);

            return true;
        }

        /// <summary>
        /// Only the file's extension is lower-cased, so extension must be passed in lowercase with
        /// its dot, like EXTENSION_MYTALKEY_FILE.
        /// </summary>
        public static bool HasExtension(string filename, string extension)
        {
            if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(extension)) { return false; }
            filename = Path.GetExtension(filename).ToLower();
            return (filename == extension);
        }

        public static bool IsEqualFolders(string folder1, string folder2)
        {
            if (string.IsNullOrEmpty(folder1) || string.IsNullOrEmpty(folder2)) { return false; }

            return (folder1.ToLower().Trim() == folder2.ToLower().Trim());
        }

        /// <summary>
        /// Milliseconds elapsed since time, negative for a future time. MinValue counts as never
        /// set and returns int.MaxValue.
        /// </summary>
        public static int GetMilisecondsTo(DateTime time)
        {
            if (time == DateTime.MinValue) { return int.MaxValue; }
            return (int)(DateTime.Now - time).TotalMilliseconds;
        }

        /// <summary>
        /// Vrací zda je čas uplynulý, pokud je uplynulý, nastaví se na dnešní čas, pokud je 'time' prázdné, nastavi se na dnešní čas
        /// </summary>
        public static bool IsTimeElapsed(ref DateTime time, int miliseconds)
        {
            // Example: with time set 5 s ago and miliseconds 3000, this returns true and moves
            // time to now; a second call right after returns false.
            if (time == DateTime.MinValue) 
            { 
                time = DateTime.Now;
                return true; 
            }

            if (GetMilisecondsTo(time) < miliseconds) { return false; }

            time = DateTime.Now;
            return true;
        }

        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            double ts = (dateTime - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds;
            if (dateTime.IsDaylightSavingTime()) { ts -= 3600; }
            return ts;
        }

        /// <summary>
        /// Adds the seconds to the UTC epoch and converts the result to local time, so 0 gives the
        /// epoch as a local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);            
            dt = dt.AddSeconds(unixTimeStamp).ToLocalTime();
            return dt;
        }

        public static string GetString(object o, string default_string = "")
        {
            if (o == null) { return default_string; }

            string s = string.Empty;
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
            if (o == null) { return 0; }
            return Lib.GetString(o, "").Length;
        }

        public static bool IsValidEmail(string strIn)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }

        public static string LocalIPAddress()
        {
            string localIP = "";
            foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            return localIP;
        }

        /// <summary>
        /// The writer is flushed but not disposed, so the MemoryStream stays open. Position is
        /// reset so a reader starts at the first byte.
        /// </summary>
        public static Stream StringToStream(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// File.Open with only a mode asks for read-write access with no sharing, so an open handle
        /// elsewhere, a missing file or denied access all report true.
        /// </summary>
        public static bool IsFileLocked(string file)
        {
            if (string.IsNullOrEmpty(file)) { return false; }

            try
            {
                using (FileStream stream = File.Open(file, FileMode.Open)) { }
            }
            catch
            {
                return true;
            }

            return false;
        }
    }
} //ns
