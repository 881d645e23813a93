/*
 * String helpers that take or drop characters from either end; null or empty input always yields
 * an empty string, and a negative count reaches Substring and throws.
 */
using System;

using System.Security.Cryptography;

namespace RenroLor
{
    public static class StringExtensions
    {
        public static string Left(this string sValue, int left)
        {
            if(String.IsNullOrEmpty(sValue)) {
                return String.Empty;                
            }
            if (sValue.Length <= left) return sValue;
            return sValue.Substring(0, left);
        }

        public static string Right(this string sValue, int iMaxLength)
        {
            if (String.IsNullOrEmpty(sValue))
            {
                sValue = String.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                // Keeps the last iMaxLength characters, e.g. "abcdef".Right(2) gives "ef".
                sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
            }
            return sValue;
        }

        public static string LeftRemove(this string sValue, int length)
        {
            if (String.IsNullOrEmpty(sValue))
            {
                return string.Empty;
            }
            else if (sValue.Length <= length)
            {
                // "abc".LeftRemove(3) gives an empty string, while "abcdef".LeftRemove(2) gives
                // "cdef".
                return string.Empty;
            }
            else
            {
                sValue = sValue.Substring(length);
                return sValue;
            }
        }

        public static string RightRemove(this string sValue, int length) 
        {
            if (String.IsNullOrEmpty(sValue))
            {
                return string.Empty;
            }
            else if (sValue.Length <= length)
            {
                // Unlike LeftRemove, removing as many characters as the string holds, or more,
                // returns the string unchanged; "abcdef".RightRemove(2) gives "abcd".
                return sValue;
            }
            else
            {
                sValue = sValue.Substring(0, sValue.Length - length);
                return sValue;
            }            
        }
    }
}
