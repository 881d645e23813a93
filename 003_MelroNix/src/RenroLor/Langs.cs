using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

namespace RenroLor
{
    public class Langs
    {
        /// <summary>
        /// Two parallel lists indexed alike. If their counts ever differ, both are reset.
        /// </summary>
        static List<string> cached_key = null;
        static List<string> cached_text = null;                         

        /// <summary>
        /// Get Qt localization text in format "CONTEXT", "IdOfText", arg1, arg2, arg3 ...
        /// </summary>
        /// <param name="context"></param>
        /// <param name="key"></param>
        /// <param name="strs"></param>
        public static string GetQtTextContext(string context, string key, params object[] strs)
        {
            if (string.IsNullOrEmpty(key)) { return string.Empty; }

            // test is cached list isset
            if (cached_key == null || cached_text == null ||
                cached_key.Count != cached_text.Count)
            {
                cached_key = new List<string>();
                cached_text = new List<string>();
            }

            string str = string.Empty;
            int i = cached_key.IndexOf(context + "|" + key);
            if (i >= 0 && i < cached_text.Count)
            {
                str = cached_text[i];
            }

            // An empty resource text is added again on every call, so keys that are missing pile
            // up duplicate entries.
            if (string.IsNullOrEmpty(str))
            {
                // The cache is keyed by context and key, so each context gets its own text.
                str = myRenroLor.GetInstance().GetResourceText(context, key);
                cached_key.Add(context + "|" + key);
                cached_text.Add(str);
            }

            if (strs.Length > 0) { str = StringFormatC(str, strs); }

            return str;
        }


        public static string GetQtText(string key, params object[] strs)
        {
            return GetQtTextContext("Email", key, strs);
        }

        /// <summary>
        /// Turns Qt-style %1..%10 into {0}..{9}. It stops at the first missing number, so "%1 %3"
        /// leaves %3 untouched. Literal braces in the text make string.Format throw.
        /// </summary>
        public static string StringFormatC(string key, params object[] arg)
        {
            if (string.IsNullOrEmpty(key)) { return string.Empty; }

            string s = null;
            for (int i = 0; i < 10; i++)
            {
                s = "%" + (i + 1).ToString();
                if (!key.Contains(s)) { break; }
                // A marker followed by a digit is a longer one ("%1" in "%10"), left to its own turn.
                key = System.Text.RegularExpressions.Regex.Replace(key, s + "(?![0-9])", "{" + i.ToString() + "}");
            }

            key = string.Format(key, arg);

            return key;
        }

    } //class
} //ns
