/*
 * Scores a password from 0 to 100 using five sub-scores: length, identical neighbouring
 * characters, neighbouring characters whose codes differ by one, balance of upper and lower case,
 * and the share of digits and other symbols. Each sub-score is a clamped percentage that addWeight
 * divides by its weight unless it already reached 100. The average of the five is raised by a
 * fifth and clamped.
 */
using System;
using System.Linq;

namespace RenroLor
{
    public class CheckPasswordStrengh
    {
        private const int PASSWORD_MIN_CHARS_NEW = 4;
        private const int PASSWORD_MIN_CHARS = 4;
        public const int PASSWORD_MAX_CHARS = 15;

        /// <summary>
        /// Percentage of cast in total, clamped to 0..120, so a sub-score can exceed 100; for
        /// example, 15 characters against 11 gives 136, which is clamped to 120.
        /// </summary>
        static int getPerc(int cast, int total)
        {
            int ret = (int)(100f * cast / total); // rozpeti 0 .. 100%
            Lib.ClampInt(ref ret, 0, 120);
            return ret;
        }

        /// <summary>
        /// Dividing by a weight below 1 raises the score and a weight above 1 lowers it; values
        /// already at or above 100 are returned untouched, so they are not clamped back to 100.
        /// </summary>
        static void addWeight(ref int perc, float weight)
        {
            if (perc >= 100) return;
            perc = (int)(perc / weight); // rozpeti 0 .. 100%
            Lib.ClampInt(ref perc, 0, 100);
        }

        static void mulInt(ref int i, float x)
        {
            i = (int)(i * x);
        }

        /// <summary>
        /// Scores a list of sample passwords, each result overwriting the previous one; nothing is
        /// returned.
        /// </summary>
        public static void TestMe()
        {
            int perc = 0;
            perc = GetPasswordStrenghPerc("abc");
            perc = GetPasswordStrenghPerc("abcd");
            perc = GetPasswordStrenghPerc("abcdef");
            perc = GetPasswordStrenghPerc("abcdefhi");
            perc = GetPasswordStrenghPerc("abcdefhi123");
            perc = GetPasswordStrenghPerc("abcdefhi45879");
            perc = GetPasswordStrenghPerc("abcSefAi458Q9");
            perc = GetPasswordStrenghPerc("aaabbbb458Q9");
            perc = GetPasswordStrenghPerc("aaaa");
            perc = GetPasswordStrenghPerc("aaaabbbb");
            perc = GetPasswordStrenghPerc("abccccccccc");
            perc = GetPasswordStrenghPerc("dddddddddd");
            perc = GetPasswordStrenghPerc("ahoj");
            perc = GetPasswordStrenghPerc("ahoj, jak se mas");
            perc = GetPasswordStrenghPerc("Ahoj12nec091tuJG8");
            perc = GetPasswordStrenghPerc("Ahoj$1ne0!1tuJ.G8");

            perc = GetPasswordStrenghPerc("Z@$edaCk@2014");
        }

        /// <summary>
        /// Both limits are inclusive, so 4 to 15 characters pass; the check for new passwords uses
        /// the same limits while both minimums are 4.
        /// </summary>
        public static bool CheckPasswordLength(string pass)
        {
             return pass.Length >= PASSWORD_MIN_CHARS && pass.Length <= PASSWORD_MAX_CHARS;
        }

        public static bool CheckNewPasswordLength(string pass)
        {
             return pass.Length >= PASSWORD_MIN_CHARS_NEW && pass.Length <= PASSWORD_MAX_CHARS;
        }

        /// <summary>
        /// For abcd: p1 = 36 / 1.4 = 25, p2 stays 100 (no repeats), p3 = (100 - 75) / 1.5 = 16, and
        /// p4 and p5 are 0 (no capitals, digits or symbols). The average 141 / 5 = 28, times 1.2,
        /// gives 33.
        /// </summary>
        public static int GetPasswordStrenghPerc(string pass)
        {
            if (string.IsNullOrEmpty(pass)) { return 0; }
            // Rejecting lengths under 4 also keeps pass.Length / 3, the p5 divisor, at 1 or more.
            if (!CheckPasswordLength(pass)) { return 0; }
            int numLetter = 0;
            int numLeterLow = 0;
            int numLeterUp = 0;
            int numDigit = 0;
            int numOther = 0;

            int repeat1 = 0; // stejne znaky vedle sebe
            int repeat2 = 0; // seda po sobe
            int prevChar = 0;
            int curChar;

            for (int i = 0; i < pass.Length; i++)
            {
                char c = pass[i];
                curChar = (int)c;

                if (curChar == prevChar) repeat1++;
                // Counts neighbours whose codes differ by exactly one in either direction, as in
                // abc or cba.
                if (curChar == prevChar + 1 || curChar == prevChar - 1) repeat2++;
                
                prevChar = (int)c;

                if (Char.IsLetter(c))
                {
                    if (Char.IsUpper(c)) numLeterUp++;
                    if (Char.IsLower(c)) numLeterLow++;
                    numLetter++;
                }
                else if (Char.IsNumber(c)) { numDigit++; }
                else numOther++;
            }

            //sila hesla
            int p1 = getPerc(pass.Length, 11); addWeight(ref p1, 1.4f); // 11 chars
            int p2 = 100 - getPerc(repeat1, pass.Length); addWeight(ref p2, 1.5f);
            int p3 = 100 - getPerc(repeat2, pass.Length); addWeight(ref p3, 1.5f);

            int p4 = (int)( 100f * Math.Min(numLeterUp, numLeterLow) / Math.Max(numLeterUp, numLeterLow)); addWeight(ref p4, 0.6f);
            // Other symbols count double against a third of the length: 12 characters with 2
            // digits and 1 symbol give 4 out of 4, which is 100.
            int p5 = getPerc(numDigit + numOther * 2, pass.Length / 3); addWeight(ref p5, 0.8f); // 2 w counts just 1
                    
            int pSum = p3+p5+p1+p2+p4;
            pSum /= 5;
            mulInt(ref pSum, 1.2f);
            Lib.ClampInt(ref pSum, 0, 100);
            return pSum;
        }
    }
}
