/*
 * Defines the application's error type, which carries a numeric code from a fixed set of constants
 * and writes its message to the log when it is built, plus a list type that merges several
 * exceptions into one. ThrowMe builds and throws in one call, and GetHResult reports the HRESULT
 * the runtime maps to any exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace RenroLor
{
    public class TalkeyException : Exception
    {
        public const int EXC_OK = 0;
        public const int EXC_UNKNOWN = 1;
        public const int EXC_KEY_NOT_FOUND = 2;
        public const int EXC_KEY_NOT_OPENED = 3;
        public const int EXC_KEY_REMOVED = 4;
        public const int EXC_TIME_KEY_EXPIRED = 5;
        public const int EXC_COUNT_KEY_EXPIRED = 6;

        public int GetExceptionNumber { get; private set; }

        /// <summary>
        /// Chains to the message constructor, which logs "Exception code: 5" for code 5 and sets
        /// the code to EXC_UNKNOWN; the body then overwrites it, so the code is only right once the
        /// chained call has finished.
        /// </summary>
        public TalkeyException(int exceptionNumber, Exception ex = null, bool saveLog = true)
            : this(String.Format("Exception code: {0}", exceptionNumber), ex, saveLog)
        {
            this.GetExceptionNumber = exceptionNumber;
        }

        public TalkeyException(string message, Exception ex = null, bool saveLog = true)
            : base(message, ex)
        {
            GetExceptionNumber = EXC_UNKNOWN;
            // save LOG
            Log.Write(message, LogErrorLevel.Unknown);
        }

        public static void ThrowMe(string message, Exception inner_exc = null)
        {
            TalkeyException exc = new TalkeyException(message, inner_exc);
            throw exc;
        }

        public static void ThrowMe(int exceptionNumber, Exception inner_exc = null)
        {
            TalkeyException exc = new TalkeyException(exceptionNumber, inner_exc);
            throw exc;
        }

        /// <summary>
        /// The cast reinterprets negative HRESULTs, e.g. -2147467259 becomes 2147500037
        /// (0x80004005).
        /// </summary>
        public static uint GetHResult(Exception ex)
        {
            return (uint)Marshal.GetHRForException(ex);
        }
    }


    /// <summary>
    /// Exception Messages list for ex: IMAP
    /// </summary>
    public class TalkeyExceptions : List<Exception>
    {
        internal string GetMessage()
        {
            // Each message is followed by CRLF, so messages "A" and "B" give "A\r\nB\r\n"; an
            // empty list gives an empty string.
            if (this.Count == 0) return String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (var item in this)
                sb.AppendFormat("{0}\r\n", item.Message);
            return sb.ToString();
        }

        internal Exception GetListedException()
        {
            // The merged text becomes the message; the listed exceptions are not attached as inner
            // exceptions.
            return new Exception(GetMessage());
        }
    }


}
