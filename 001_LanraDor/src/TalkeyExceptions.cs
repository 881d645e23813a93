/*
 * Collects exceptions and merges them into one. GetMessage joins every message, each followed by
 * CRLF, and GetListedException wraps that text in a plain Exception carrying no inner exception.
 */
using System;
using System.Text;

namespace LanraDor
{
    public class TalkeyExceptions : System.Collections.Generic.List<Exception>
    {
        internal string GetMessage()
        {
            if (this.Count == 0)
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

        internal Exception GetListedException()
        {
            Exception ex = new Exception(GetMessage());
            return ex;
        }
    }
}
