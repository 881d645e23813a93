/*
 * Rates a password from 0 to 100 and checks its length against fixed bounds.
 * GetPasswordStrenghPerc first rejects empty or out-of-range input through CheckPasswordLength. It
 * then counts character classes, repeats and neighbouring codes in one pass. Five measures are
 * turned into percentages with getPerc, reshaped with addWeight and averaged, and mulInt scales
 * the average up before the final clamp.
 */
using System;

namespace RenroLor
{
    public class CheckPasswordStrengh
    {
        /// <summary>
        /// Both minimums are 4, so new and existing passwords currently share the 4 to 15 character
        /// range.
        /// </summary>
        private const int PASSWORD_MIN_CHARS_NEW = 4;
        private const int PASSWORD_MIN_CHARS = 4;
        public const int PASSWORD_MAX_CHARS = 15;

        /// <summary>
        /// Scores sample inputs and discards each result.
        /// </summary>
        public static void TestMe()
        {
            GetPasswordStrenghPerc("abc");
            GetPasswordStrenghPerc("abcd");
            GetPasswordStrenghPerc("abcdef");
            GetPasswordStrenghPerc("abcdefhi");
            GetPasswordStrenghPerc("abcdefhi123");
            GetPasswordStrenghPerc("abcdefhi45879");
            GetPasswordStrenghPerc("abcSefAi458Q9");
            GetPasswordStrenghPerc("aaabbbb458Q9");
            GetPasswordStrenghPerc("aaaa");
            GetPasswordStrenghPerc("aaaabbbb");
            GetPasswordStrenghPerc("abccccccccc");
            GetPasswordStrenghPerc("dddddddddd");
            GetPasswordStrenghPerc("ahoj");
            GetPasswordStrenghPerc("ahoj, jak se mas");
            GetPasswordStrenghPerc("Ahoj12nec091tuJG8");
            GetPasswordStrenghPerc("Ahoj$1ne0!1tuJ.G8");
            GetPasswordStrenghPerc("Z@$edaCk@2014");
        }

        public static bool CheckPasswordLength(string pass)
        {
            if (pass.Length < PASSWORD_MIN_CHARS)
                return false;
            if (pass.Length > PASSWORD_MAX_CHARS)
                return false;
            return true;
        }

        public static bool CheckNewPasswordLength(string pass)
        {
            if (pass.Length < PASSWORD_MIN_CHARS_NEW)
                return false;
            if (pass.Length > PASSWORD_MAX_CHARS)
                return false;
            return true;
        }

        public static int GetPasswordStrenghPerc(string pass)
        {
            // Input of 1 to 3 characters or more than 15 scores 0, so "abc" gives 0.
            if (String.IsNullOrEmpty(pass)) return 0;
            if (!CheckPasswordLength(pass)) return 0;
            int LowerCase = 0, UpperCase=0, HasNumber=0, HasSymbol=0, Letters=0;
            int HasSequence = 0, RepeatChars = 0, PrevChar = 0, Char;


            int i;
            for (i = 0; i < pass.Length; i++)
            {
                char c = pass[i];
                Char = c;
                // Each character code is compared with the previous one, so "aaaa" counts 3
                // repeats and "abcd" counts 3 sequence steps.
                if (Char == PrevChar)
                    RepeatChars++;

                if (Char == PrevChar + 1 || Char == PrevChar - 1)
                    HasSequence += 1;
                PrevChar = Char;

                if (char.IsLetter(c))
                {
                    if (char.IsUpper(c))
                        UpperCase++;
                    if (char.IsLower(c))
                        LowerCase++;
                    Letters++;
                }
                else if (char.IsNumber(c))
                    HasNumber++;
                else
                    HasSymbol++;
            }

            // Worked example for "abcd": length gives 36, weighted to 25; repeats give 100;
            // sequence gives 100 - 75, weighted to 16; case mix and digits give 0. The sum of 141
            // divided by 5 is 28, and times 1.2 it is 33.
            int perc_len = getPerc(pass.Length, 11);
            addWeight(ref perc_len, 1.4f);
            int perc_rep = 100 - getPerc(RepeatChars, pass.Length);
            addWeight(ref perc_rep, 1.5f);
            int perc_seq = 100 - getPerc(HasSequence, pass.Length);
            addWeight(ref perc_seq, 1.5f);


            int perc_up_low = (int)(100f * Math.Min(UpperCase,LowerCase) / Math.Max(UpperCase,LowerCase));
            addWeight(ref perc_up_low, 0.6f);
            // Each symbol counts double, and the target is a third of the length, so 3 digits in 9
            // characters already reach 100.
            int perc_num_sym = getPerc(HasNumber + HasSymbol*2, pass.Length / 3);
            addWeight(ref perc_num_sym, 0.8f);

            int result = (perc_seq + perc_num_sym + perc_len + perc_rep + perc_up_low );
            result /= 5;
            mulInt(ref result, 1.2f);
            Lib.ClampInt(ref result, 0, 100);
            return result;
        }
        /// <summary>
        /// Returns cast as a truncated whole percent of total, bounded by Lib.ClampInt to 0..120,
        /// so lengths over 11 can exceed 100.
        /// </summary>
        private static int getPerc(int cast, int total)
        {
            int v = (int)(100f * cast / total);
            Lib.ClampInt(ref v, 0, 120);
            return v;
        }

        /// <summary>
        /// Values at or above 100 pass unchanged. Lower values are divided by the weight, so 75
        /// with weight 1.5 becomes 50, while weights 0.6 and 0.8 raise a value.
        /// </summary>
        private static void addWeight(ref int perc, float weight)
        {
            if (perc >= 100) return;
            perc = (int)(perc / weight);
            Lib.ClampInt(ref perc, 0, 100);
        }


        /// <summary>
        /// The cast truncates, so 28 times 1.2 gives 33.
        /// </summary>
        private static void mulInt(ref int i, float x )
        {
           i =(int) (i * x);
        }
    }
}
