/*
 * Extracts parts of a raw MIME message held as text: selected header lines, the sender address,
 * the subject, and the body after the header block. Each method reads line by line and stops or
 * switches at the first empty line, which ends the header. LeftEquals matches a field name by
 * case-insensitive prefix.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Mail;


namespace RenroLor
{
    public class MailMime
    {
        /// <summary>
        /// Collects the Subject, From, To, Cc and Bcc lines, each followed by Environment.NewLine;
        /// folded continuation lines start with whitespace and are not included.
        /// </summary>
        public static string GetMimeHeader(string mime)
        {
            string header = string.Empty;
            using (System.IO.StringReader sr = new System.IO.StringReader(mime))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line != null)
                    {
                        if (LeftEquals(line, "subject:") || LeftEquals(line, "from:") ||
                            LeftEquals(line, "to:") || LeftEquals(line, "cc:") ||
                            LeftEquals(line, "bcc:"))
                        {
                            header += line + Environment.NewLine;

                        }
                        if (line.Length == 0) break;
                    }
                    else break;
                }
            }
            return header;
        }

        public static string GetSenderFromHeader(string mime)
        {
            string sender = string.Empty;
            using (StringReader sr = new StringReader(mime))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line != null)
                    {
                        if (LeftEquals(line, "from:"))
                        {
                            // 5 is the length of "from:".
                            string from = line.Substring(5).Trim();

                            MailAddress fromAddr =
                                  new MailAddress(from);

                            sender = fromAddr.Address;
                        }
                        if (line.Length == 0) break;
                    }
                    else break;
                }

            }

            return sender;
        }

        public static string GetSubjectFromHeader(byte[] mimeByte)
        {
            // The bytes are decoded as UTF-8, and the raw text after "subject:" is returned as it
            // stands, with no decoding of encoded words.
            string mime = Lib.ByteToString(mimeByte);
            string subject = string.Empty;
            using (StringReader sr = new StringReader(mime))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line != null)
                    {
                        if (LeftEquals(line, "subject:"))
                        {
                            // 8 is the length of "subject:".
                            subject = line.Substring(8).Trim();
                        }
                        if (line.Length == 0) break;
                    }
                    else break;
                }

            }

            return subject;
        }

        /// <summary>
        /// Returns every line after the first empty line, each ending in Environment.NewLine. The
        /// empty line itself is left out because begin is set only after the check.
        /// </summary>
        public static string GetSmimeEncyptMessage(string mime)
        {
            bool begin = false;
            string msg = string.Empty;
            using (StringReader sr = new StringReader(mime))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null) break;
                    if (begin)
                        msg += line + Environment.NewLine;
                    if (line.Length == 0)
                    {
                        begin = true;
                    }
                }
            }
            return msg;
        }

        private static bool LeftEquals(string inStr, string compare)
        {
            // compare must be lowercase, because only inStr is lowercased before the comparison.
            if (inStr.Length < compare.Length)
            {
                return false;
            }
            if (inStr.Substring(0, compare.Length).ToLower().Equals(compare))
                return true;

            return false;
        }
    }
}
