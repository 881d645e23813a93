namespace LanraDor
{
    /// <summary>
    /// String slicing helpers that do not throw on null or out-of-range lengths.
    /// </summary>
    public static class StringExtensions
    {
        public static string Left(this string sValue, int left)
        {
            // Null gives an empty string, and a length of at least the string's length returns the
            // whole string. A negative left still throws.
            if (string.IsNullOrEmpty(sValue))
            {
                return string.Empty;
            }

            if (sValue.Length <= left)
            {
                return sValue;
            }
            
            return sValue.Substring(0, left);
        }

        public static string Right(this string sValue, int iMaxLength)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = string.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                // Keeps the last iMaxLength characters: "abcdef".Right(2) gives "ef".
                sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
            }
            return sValue;
        }
        
        /// <summary>
        /// left substring - similar to "Left" method - EXCEPT if length of string
        /// is bellow 'length' returns string.Empty 
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string LeftRemove(this string sValue, int length)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return string.Empty;
            }

            if (sValue.Length <= length)
            {
                return string.Empty;
            }

            // Removes the first length characters: "abcdef".LeftRemove(2) gives "cdef".
            sValue = sValue.Substring(length);
            return sValue;
        }
        
        /// <summary>
        /// right substring - similar to "Right" method - EXCEPT if length of string
        /// is bellow 'length' returns sValue without changes 
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string RightRemove(this string sValue, int length)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return string.Empty;
            }

            if (sValue.Length <= length)
            {
                return sValue;
            }

            // Removes the last length characters: "abcdef".RightRemove(2) gives "abcd".
            sValue = sValue.Substring(0, sValue.Length - length);
            return sValue;
        }
    }
}
