/*
 * Debug helpers: GetPureText strips markup down to its text, ComputeDebugHashCode gives a cheap
 * position-weighted checksum, and GetObjectAsString renders any object for logging without letting
 * null or a throwing ToString escape. The methods are independent and keep no state.
 */
using System;
using System.Web;

namespace LanraDor
{
    public class LibDebug
    {
        /// <summary>
        /// get pure text:
        /// all html or xml tags replaced by ' '.
        /// all comments removed
        /// \r \n removed
        /// </summary>
        /// <param name="xmlOrHtmlText"></param>
        /// <returns></returns>
        public static string GetPureText(string xmlOrHtmlText)
        {
            if (string.IsNullOrEmpty(xmlOrHtmlText))
            {
                return string.Empty;
            }

            int pos = 0;
            int pos2 = 0;
            int howRemove = 0;

            // CR and LF are dropped first, so text on separate lines joins without a space.
            string cln = xmlOrHtmlText.Replace("\r", "").Replace("\n", "");

            while (true)
            {
                if (pos >= cln.Length)
                {
                    break;
                }

                pos = cln.IndexOf("<!-", pos);
                if (pos == -1)
                {
                    break;
                }

                pos2 = cln.IndexOf("->", pos);
                if (pos2 == -1)
                {
                    pos2 = cln.Length;
                }

                // The +2 covers the two characters of "->", and an unclosed comment runs to the
                // end. Example: in "a<!--x-->b", pos 1 and pos2 7 give howRemove 8, leaving "ab";
                // the search then restarts at 0.
                howRemove = pos2 - pos + 2;
                if (pos + howRemove > cln.Length)
                {
                    howRemove = cln.Length - pos;
                }
                cln = cln.Remove(pos, howRemove);

                pos = 0; // reset to beginning
            }

            pos = 0;
            pos2 = 0;
            while (true)
            {
                if (pos >= cln.Length)
                {
                    break;
                }

                pos = cln.IndexOf("<", pos);
                if (pos == -1)
                {
                    break;
                }

                pos2 = cln.IndexOf(">", pos);
                if (pos2 == -1)
                {
                    pos2 = cln.Length;
                }

                howRemove = pos2 - pos + 1;
                if (pos + howRemove > cln.Length)
                {
                    howRemove = cln.Length - pos;
                }
                cln = cln.Remove(pos, howRemove);
                // Each tag becomes one space so words on either side stay apart: "a<b>c" becomes
                // "a c".
                cln = cln.Insert(pos, " ");

                // repeat from beggining
                pos -= howRemove;
                // Stepping back and clamping to 0 resumes at or before the inserted space; no tag
                // remains before it, so the next IndexOf finds the following tag.
                if (pos < 0)
                {
                    pos = 0;
                }
            }

            // Trimming removes the spaces left where tags stood at either end.
            cln = cln.Trim();
            return cln;
        }

        /// <summary>
        /// compute debug hash code from string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int ComputeDebugHashCode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return -1;
            }

            // Each character code is weighted by its position, cycling 1 to 20, so "ab" gives 97*1
            // + 98*2 = 293. The sum is not unique, and -1 marks null or empty.
            int result = 0;
            int j = 0;
            for (int i = 0; i < str.Length; i++)
            {
                j += 1;
                if (j > 20)
                {
                    j = 1;
                }

                result += str[i] * j;
            }

            return result;
        }
        
        public static string GetObjectAsString(object obj, string resultIfNull = "[null]")
        {
            if (obj == null)
            {
                return resultIfNull;
            }

            string result = string.Empty;

            try
            {
                result = obj.ToString();
            }
            catch (Exception ex)
            {
                // A throwing ToString is reported as "[exc:message]" so the failure shows up in
                // the debug output.
                result = string.Format("[exc:{0}]", ex.Message);
            }

            return result;
        }
    }
}
