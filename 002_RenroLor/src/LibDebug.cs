/*
 * Helpers for diagnostics: stripping markup from a string to leave plain text, a cheap
 * position-weighted checksum of a string, and a ToString that never throws. The static methods are
 * independent of one another.
 */
using System;
using System.Collections.Generic;

namespace RenroLor
{
    public class LibDebug
    {
        /// <summary>
        /// removes XML/HTML comments and tags and returns the remaining text
        /// </summary>
        /// <param name="xmlOrHtmlText"></param>
        /// <returns></returns>
        public static string GetPureText(string xmlOrHtmlText)
        {
            if( string.IsNullOrEmpty(xmlOrHtmlText) ) return string.Empty;
            int removePos = 0;
            int removePos2 = 0;
            int removeLen = 0;

            // Line breaks are dropped first, so text from separate lines joins with no space
            // between them.
            string s = xmlOrHtmlText.Replace("\r", "").Replace("\n", "");

            // remove <!--...-->
            while( removePos < s.Length )
            {
                removePos = s.IndexOf("<!-", removePos);
                if( removePos == -1 ) break;
                removePos2 = s.IndexOf("->", removePos);
                if( removePos2 == -1 ) removePos2 = s.Length;
                // The +2 takes in the closing "->"; with no closer the span runs to the end of the
                // string, and the search restarts from 0 after each cut.
                removeLen = (removePos2 - removePos) + 2;
                if( removePos + removeLen > s.Length ) removeLen = s.Length - removePos;
                s = s.Remove(removePos, removeLen);
                removePos = 0;
            }
            // remove <...>
            removePos = 0;
            removePos2 = 0;
            while( removePos < s.Length )
            {
                removePos = s.IndexOf("<", removePos);
                if( removePos == -1 ) break;
                removePos2 = s.IndexOf(">", removePos);
                if( removePos2 == -1 ) removePos2 = s.Length;
                removeLen = (removePos2 - removePos) + 1;
                if( removePos + removeLen > s.Length ) removeLen = s.Length - removePos;
                s = s.Remove(removePos, removeLen);
                // Each tag becomes one space, so "a<b>c" turns into "a c"; stepping back by the
                // removed length and clamping at 0 rescans from before the cut.
                s = s.Insert(removePos, " ");
                removePos -= removeLen;
                if( removePos < 0 ) removePos = 0;
            }

            s = s.Trim();
            return s;
        }
        public static int ComputeDebugHashCode(string str)
        {
            if( string.IsNullOrEmpty(str) ) return -1;
            int result = 0;
            int m = 0;
            for( int i = 0; i < str.Length; i++ )
            {
                m++;
                // Weights cycle 1..20, so "AB" gives 65*1 + 66*2 = 197; null or empty input
                // returns -1.
                if( m > 20 ) m = 1;
                result += str[i] * m;
            }
            return result;
        }

        public static string GetObjectAsString(object obj, string resultIfNull = "[null]")
        {
            if( obj == null ) return resultIfNull;
            string result = string.Empty;
            try
            {
                result = obj.ToString();
            }
            catch( Exception exc )
            {
                // A throwing ToString yields "[exc:...]" with the exception message instead of
                // propagating.
                result = string.Format("[exc:{0}]", exc.Message);
            }
            return result;
        }

    } // LibDebug class
} // namespace TalkeyLib
