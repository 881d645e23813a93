namespace RenroLor
{
    using System;

    public static class StringExtensions
    {
        /// <summary>
        /// Null or empty input gives an empty string; a count past the end returns the whole
        /// string.
        /// </summary>
        public static string Left(this string sValue, int left)
        {
            if (string.IsNullOrEmpty(sValue)) return string.Empty;

            return sValue.Substring(0, Math.Min(left, sValue.Length));
        }

        /// <summary>
        /// Keeps the last iMaxLength characters, so "abcdef" with 2 gives "ef"; null becomes empty.
        /// </summary>
        public static string Right(this string sValue, int iMaxLength)
        {
            //Check if the value is valid
            if (string.IsNullOrEmpty(sValue))
            {
                //Set valid empty string as string could be null
                sValue = string.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                //Make the string no longer than the max length
                sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
            }

            //Return the string
            return sValue;
        }

        /// <summary>
        /// LeftRemove
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string LeftRemove(this string sValue, int length)
        {
            if (string.IsNullOrEmpty(sValue)) return string.Empty;
            // Removing at least the whole length leaves nothing, e.g. "abc" with 5 gives "".
            if (sValue.Length <= length) return string.Empty;

            sValue = sValue.Substring(length);
            return sValue;
        }

        public static string RightRemove(this string sValue, int length)
        {
            if (string.IsNullOrEmpty(sValue)) return string.Empty;
            // Unlike LeftRemove, a count at or beyond the length returns the string unchanged
            // rather than empty.
            if (sValue.Length <= length) return sValue;

            sValue = sValue.Substring(0, sValue.Length - length);
            return sValue;
        }
    }
}
