/*
 * Exception type carrying a numeric code from the EXC_ constants. Each constructor hands its
 * message and inner exception to myTalkeyLib.GetInstance().LogWrite when the object is built,
 * before any throw. ThrowMe builds and throws in one call, and GetHResult exposes any exception's
 * HRESULT as an unsigned value.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace LanraDor
{
    public class TalkeyException : Exception
    {
        /// <summary>
        /// Left at EXC_UNKNOWN when the exception is built from a message alone.
        /// </summary>
        public int GetExceptionNumber { get; private set; }

        public const int EXC_OK = 0;
        public const int EXC_TOKEN_IS_NOT_CONNECTED = 1;
        public const int EXC_UNKNOWN = 10;
        public const int EXC_KEY_NOT_FOUND = 2;
        public const int EXC_KEY_NOT_OPENED = 3;
        public const int EXC_KEY_REMOVED = 4;
        public const int EXC_DECRYPT_21 = 21;
        public const int EXC_DECRYPT_22 = 22;
        public const int EXC_DECRYPT_22b = 179;
        public const int EXC_TIME_KEY_EXPIRED = 23;
        public const int EXC_TIME_KEY_NOT_YET = 231;
        public const int EXC_COUNT_KEY_EXPIRED = 24;
        public const int EXC_DECRYPT_25 = 25;
        public const int EXC_DECRYPT_WEB = 901;

        /// <summary>
        /// Chains to the message constructor, which logs and sets EXC_UNKNOWN, then overwrites the
        /// code. Example: 23 gives the message "Exception code: 23" and GetExceptionNumber 23.
        /// </summary>
        public TalkeyException(int exceptionNumber, Exception ex = null, bool saveLog = true) :
            this(string.Format("Exception code: {0}", exceptionNumber), ex, saveLog)
        {
            this.GetExceptionNumber = exceptionNumber;
        }

        public TalkeyException(string message, Exception ex = null, bool saveLog = true) : base(message, ex)
        {
            GetExceptionNumber = EXC_UNKNOWN;

            // exception nahazeny a userovi zobrazen - i loguju
            myTalkeyLib.GetInstance().LogWrite(message, ex);
        }

        public TalkeyException(int exceptionNumber, string message, Exception ex = null, bool saveLog = true) :
            base(message, ex)
        {
            this.GetExceptionNumber = exceptionNumber;

            // exception nahazeny a userovi zobrazen - i loguju
            myTalkeyLib.GetInstance().LogWrite(message, ex);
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

        public static uint GetHResult(Exception ex)
        {
            // The signed HRESULT is reinterpreted as unsigned, so -1 reads as 4294967295
            // (0xFFFFFFFF).
            uint hr = (uint)(Marshal.GetHRForException(ex));
            return hr;
        }
    }
}
