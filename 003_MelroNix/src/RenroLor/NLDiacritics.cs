using System;
using System.Text;

namespace RenroLor
{
    /// <summary>
    /// Class for replacing diacritics chars.
    /// </summary>
    public class NLDiacritics
    {
        /// <summary>
        /// Lookup table built on the first call and indexed by UTF-16 code unit. Each entry holds
        /// the ASCII replacement, or 0 when there is none.
        /// </summary>
        static string[] __sada2;
        static int[] __sada2conv;//z UTF-32 do 7bit
        /// <summary>
        /// Hlavni convertor vsech typu. Je doporuceno pouzivat predevsim tuto fci:
        /// diak c -> ascii;
        /// utf16in (c#) -> en>cs
        /// utf8in(c) -> en
        /// </summary>
        /// <param name="str">vstupn text s diakritikou</param>
        /// <returns>text bez diakritiky v ascii</returns>
        internal static string ToCestina(string str)
        {
            if (string.IsNullOrEmpty(str)) return string.Empty;
            if (__sada2 == null)
            {
                string s = "áäčďéěíĺľňóôřŕšśťúůýž";
                string t = "aacdeeillnoorrsstuuyz";
                // Uppercase forms are appended so both letter cases map, and s and t stay equal in
                // length, position by position.
                s += s.ToUpper();
                t += t.ToUpper();

                int max = 0;
                for (int i = 0; i < s.Length; i++)
                {

                    if (s[i] > max)
                    {
                        max = s[i];
                    }
                }
                // Sized to the highest code unit in s, so any character above it falls outside the
                // table.
                // Filled before it is published, so another thread never sees an empty table.
                int[] conv = new int[max + 1];

                for (int i = 0; i < s.Length; i++)
                {
                    int index = s[i];
                    conv[index] = t[i];
                }
                __sada2conv = conv;
            }

            int ch = 0;
            int kod = 0;
            StringBuilder sb = new StringBuilder(str.Length);
            for (int i = 0; i < str.Length; i++)
            {
                ch = str[i];
                // ASCII passes through unchanged. Characters outside the table, or with no entry,
                // are also kept as they are. So "Příliš" becomes "Prilis", while letters not
                // listed in s stay accented.
                if (ch < 128)
                {
                    sb.Append(str[i]);
                }
                else
                {
                    if (ch >= __sada2conv.Length)
                    {
                        sb.Append(str[i]);//pokud si to neumime prelozit, tak to radsi vratime beze zmeny
                    }
                    else
                    {
                        kod = __sada2conv[ch];
                        if (kod == 0)
                        {
                            sb.Append(str[i]);//pokud si to neumime prelozit, tak to radsi vratime beze zmeny
                        }
                        else
                        {
                            sb.Append((char)kod);
                        }
                    }
                }
            }
            return sb.ToString();
        }
    }
}
