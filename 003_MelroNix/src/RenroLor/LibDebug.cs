/*
 * Debug-side text helpers: stripping markup from HTML or XML down to plain text, a cheap
 * position-weighted checksum of a string, and a ToString wrapper that never throws. None of them
 * keeps state.
 */
using System;
using System.Collections.Generic;


namespace RenroLor
{
    public class LibDebug
    {
        /// <summary>
        /// Skryj HTML/XML implicitní prvky z textu
        /// </summary>
        public static string GetPureText(string xmlOrHtmlText)
        {
            if (string.IsNullOrEmpty(xmlOrHtmlText)) { return string.Empty; }

            int index1 = 0;
            int index2 = 0;
            int removeLen = 0;

            string data = xmlOrHtmlText.Replace("\r", "").Replace("\n", "");

            #region <!-- -->
            // The first pass drops comments from "<!-" through "->" inclusive, or to the end of
            // the text when unclosed; the search restarts from the start after each removal.
            int i = 0;
            while (i < data.Length)
            {
                index1 = data.IndexOf("<!-", i);
                if (index1 == -1) { break; }

                index2 = data.IndexOf("->", index1);
                if (index2 == -1) { index2 = data.Length; }

                removeLen = index2 - index1 + 2;
                if (index1 + removeLen > data.Length) { removeLen = data.Length - index1; }

                data = data.Remove(index1,removeLen );
                i = 0;
            } // while
            #endregion

            #region <A>
            // The second pass replaces each tag from < to > with one space, so words on either
            // side stay apart: "a<b>c" becomes "a c". The loop ends once no < remains.
            i = 0;
            while (i < data.Length)
            {
                index1 = data.IndexOf("<", i);
                if (index1 == -1) { break; }

                index2 = data.IndexOf(">", index1);
                if (index2 == -1) { index2 = data.Length; }

                removeLen = index2 - index1 + 1;
                if (index1 + removeLen > data.Length) { removeLen = data.Length - index1; }

                data = data.Remove(index1, removeLen);
                data = data.Insert(index1, " ");    // 1 mezera nezastineva

                index1 -= removeLen;
                if (index1 < 0) { index1 = 0; }
            } // while
            #endregion

            data = data.Trim();
            return data;
        }

        /// <summary>
        /// Sums each char code times a weight cycling from 1 to 20, so "AB" gives 65*1 + 66*2 =
        /// 197; null or empty input gives -1.
        /// </summary>
        public static int ComputeDebugHashCode(string str)
        {
            if (string.IsNullOrEmpty(str)) { return -1; }

            int hash = 0;
            int i = 0;
            for (int j = 0; j < str.Length; j++)
            {
                i++;
                if (i > 20) { i = 1; }
                hash += str[j] * i;
            }
            return hash;
        }

        public static string GetObjectAsString(object obj, string resultIfNull = "[null]")
        {
            if (obj == null) { return resultIfNull; }

            string s = string.Empty;
            try
            {
                s = obj.ToString();
            }
            catch (Exception ex)
            {
                s = string.Format("[exc:{0}]", ex.Message);
            }
            
            return s;
        }
    } // class LibDebug
}
