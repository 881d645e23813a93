using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace RenroLor
{
    /// <summary>
    /// Exception type carrying a numeric code; every constructor writes the message to the log
    /// through myRenroLor before the exception is thrown, unless saveLog is false.
    /// </summary>
    public class WellemexException : Exception
    {
        public const int EXC_OK = 0;
		public const int EXC_TOKEN_IS_NOT_CONNECTED = 1;
        public const int EXC_UNKNOWN = 10;

        public const int EXC_KEY_NOT_FOUND  = 2;
        public const int EXC_KEY_NOT_OPENED = 3;
        public const int EXC_KEY_REMOVED    = 4;

        /// <summary>
        /// Codes are plain ints and are not contiguous, so callers must compare against these
        /// constants rather than ranges.
        /// </summary>
        public const int EXC_DECRYPT_21         = 21;   // bajty zpravy jsou skoro prazdne - pouze 0x00
        public const int EXC_DECRYPT_22         = 22;   // bajty zpravy se na vstupu nemeni
        public const int EXC_DECRYPT_22b        = 179;  // bajty zpravy jsou v intervalu <33>-<126> (ct. ASCII) - zprava je ASCII text
        public const int EXC_TIME_KEY_EXPIRED   = 23;   // casovy klic ma 'validUntil' mimo cas
        public const int EXC_TIME_KEY_NOT_YET   = 231;  // casovy klic ma 'validFrom' mimo cas
        public const int EXC_COUNT_KEY_EXPIRED  = 24;   // cetnostni klic je jiz pouzit
        public const int EXC_DECRYPT_25         = 25;   // zprava je prilis kratka (pod 32 bajtu)

        public const int EXC_DECRYPT_WEB        = 901;   // nepodarilo se dekryptovat 
        public const int WEB_CONNECTION_FAILED  = 903;   // chyba ve webcall

        public enum Keys
        {
            NoToken = EXC_TOKEN_IS_NOT_CONNECTED,
            DecryptFromTime = EXC_TIME_KEY_NOT_YET,
            DecryptToTime = EXC_TIME_KEY_EXPIRED,
            DecryptCount = EXC_COUNT_KEY_EXPIRED,
            DecryptCount2 = EXC_KEY_REMOVED,
            UnknownMail = EXC_DECRYPT_21,
            BadParameters = EXC_DECRYPT_22,
            NoTalkeyInstalled = EXC_DECRYPT_22b,
            SmtpMailNullError = EXC_DECRYPT_WEB,
            SmtpMailNullError2 = WEB_CONNECTION_FAILED,
        }


        /// <summary>
        /// Defaults to EXC_UNKNOWN when only a message is given.
        /// </summary>
        public int GetExceptionNumber { get; private set; }
        
        /// <summary>
        /// Chains to the message constructor, which sets EXC_UNKNOWN and writes the log (unless
        /// saveLog is false), then overwrites the code. Example: code 23 logs "Exception code: 23".
        /// </summary>
        public WellemexException(int exceptionNumber, Exception ex = null, bool saveLog = true)
            : this(string.Format("Exception code: {0}", exceptionNumber), ex, saveLog) { GetExceptionNumber = exceptionNumber;  }

        /// <summary>
        /// False for saveLog leaves the message out of the log.
        /// </summary>
        public WellemexException(string message, Exception ex = null, bool saveLog = true)
            : base(message, ex)
        {
            GetExceptionNumber = WellemexException.EXC_UNKNOWN;
            if (saveLog)
                myRenroLor.GetInstance().LogWrite(message, ex);
        }


        public WellemexException(int exceptionNumber, string message, Exception ex = null, bool saveLog = true)
            : base(message, ex)
        {
            GetExceptionNumber = exceptionNumber;
            if (saveLog)
                myRenroLor.GetInstance().LogWrite(message, ex);
        }

        /// <summary>
        /// Always throws; the void return means callers still need their own return path after the
        /// call for the compiler.
        /// </summary>
        public static void ThrowMe(string message, Exception inner_exc = null)
        {
            throw new WellemexException(message, inner_exc);
        }

        public static void ThrowMe(int exceptionNumber, Exception inner_exc = null)
        {
            throw new WellemexException(exceptionNumber, inner_exc);
        }        

        /// <summary>
        /// Returns the HRESULT reinterpreted as unsigned, so failure codes show as values of
        /// 0x80000000 and above.
        /// </summary>
        public static uint GetHResult(Exception ex)
        {
            return (uint)Marshal.GetHRForException(ex);
        }
    }

    
    /// <summary>
    /// Multiple exception are listed in this list
    /// </summary>
    public class WellemexExceptions : List<Exception>
    {
        /// <summary>
        /// One message per line, each ended with CRLF; an empty list gives an empty string.
        /// </summary>
        internal string GetMessage()
        {
            if (Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (Exception ex in this)
            {
                sb.AppendFormat("{0}\r\n", ex.Message);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Wraps only the joined messages; the listed exceptions' types and stack traces are not
        /// kept.
        /// </summary>
        internal Exception GetListedException()
        {
            return new Exception(GetMessage());
        }
    }


    public class NoPinException : Exception
    {
        public NoPinException() { }
    }


}
