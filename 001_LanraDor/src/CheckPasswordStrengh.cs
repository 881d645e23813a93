/*
 * Scores a password from 0 to 100 by counting character classes and neighbouring-character
 * patterns in one pass. It then averages five sub-scores. GetPasswordStrenghPerc returns 0 for
 * null, empty or out-of-range input. Otherwise it turns each tally into a percentage with getPerc,
 * reshapes it with addWeight, and scales the mean with mulInt. The length checks share the bounds
 * constants, and TestMe runs the scorer over sample strings and discards the results.
 */
using System;
using System.Linq;

namespace LanraDor
{
    public class CheckPasswordStrengh
    {
        private const int PASSWORD_MIN_CHARS_NEW = 4;
        private const int PASSWORD_MIN_CHARS = 4;
        public const int PASSWORD_MAX_CHARS = 15;

        /// <summary>
        /// Truncating percentage of cast against total, so 3 of 8 gives 37. The result is passed to
        /// Lib.ClampInt with bounds 0 and 120, which lets a value above target, such as a long
        /// password's length score, exceed 100.
        /// </summary>
        private static int getPerc(int cast, int total)
        {
            int p = (int)((float)(100) * (float)cast / (float)total);
            Lib.ClampInt(ref p, 0, 120);
            return p;
        }

        /// <summary>
        /// A score of 100 or more skips the division and keeps any value up to 120. Other scores
        /// are divided by weight: a weight below 1 raises them (50 / 0.6 = 83), a weight above 1
        /// lowers them (75 / 1.5 = 50). They are then bounded to 0..100.
        /// </summary>
        private static void addWeight(ref int perc, float weight)
        {
            if (perc >= 100)
                return;

            perc = (int)((float)perc / weight);
            Lib.ClampInt(ref perc, 0, 100);
        }

        private static void mulInt(ref int i, float x)
        {
            i = (int)((float)i * x);
        }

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

        /// <summary>
        /// Both bounds are inclusive, 4 to 15 characters. A null pass throws on Length.
        /// </summary>
        public static bool CheckPasswordLength(string pass)
        {
            return (pass.Length >= PASSWORD_MIN_CHARS) && (pass.Length <= PASSWORD_MAX_CHARS);
        }

        public static bool CheckNewPasswordLength(string pass)
        {
            return (pass.Length >= PASSWORD_MIN_CHARS_NEW) && (pass.Length <= PASSWORD_MAX_CHARS);
        }

        /// <summary>
        /// Trace for "abcdefhi": length 72 / 1.4 = 51, no repeats 100, six one-step neighbours 100
        /// - 75 = 25 / 1.5 = 16, no uppercase 0, no digits 0. (51+100+16+0+0) / 5 = 33, times 1.2 =
        /// 39.
        /// </summary>
        public static int GetPasswordStrenghPerc(string pass)
        {
            if (string.IsNullOrEmpty(pass))
            {
                return 0;
            }

            // Passing this check means pass.Length is at least 4, so the pass.Length / 3 divisor
            // in the p5 score is never zero.
            if (!CheckPasswordLength(pass))
            {
                return 0;
            }

            int const_UpperCount = 0;
            int const_LowerCount = 0;
            int const_LetterCount = 0;
            int const_NumberCount = 0;
            int const_InvalidCount = 0;
            int const_Dupes = 0;
            int const_DupesOrder = 0;

            // prev starts at 0, so the first character is compared with code 0 and counts only if
            // its code is 0 or 1.
            int prev = 0;
            int charInt = 0;

            for (int i = 0; i < pass.Length; i++)
            {
                char c = pass[i];
                charInt = (int)c;

                if (charInt == prev)
                {
                    const_Dupes++;
                }

                // Counts steps of exactly one code point in either direction, so "abc" and "cba"
                // each add 2.
                if ((charInt == prev + 1) || (charInt == prev - 1))
                {
                    const_DupesOrder++;
                }
                prev = c;

                // Letters without case add only to the letter count. Characters that are neither
                // letter nor number, such as spaces or punctuation, fall to the last branch.
                if (char.IsLetter(c))
                {
                    if (char.IsUpper(c))
                    {
                        const_UpperCount++;
                    }
                    if (char.IsLower(c))
                    {
                        const_LowerCount++;
                    }
                    const_LetterCount++;
                }
                else if (char.IsNumber(c))
                {
                    const_NumberCount++;
                }
                else
                {
                    const_InvalidCount++;
                }
            }

            int p1_len = getPerc(pass.Length, 11);
            addWeight(ref p1_len, 1.4f);

            int p2_dupes = (100 - getPerc(const_Dupes, pass.Length));
            addWeight(ref p2_dupes, 1.5f);

            int p3_dupesorder = (100 - getPerc(const_DupesOrder, pass.Length));
            addWeight(ref p3_dupesorder, 1.5f);

            // Ratio of the rarer case to the commoner. 3 upper and 6 lower give 50, weighted to
            // 83; a single-case password gives 0.
            int p4_upper_lower = (int)((float)(100) * (float)Math.Min(const_UpperCount, const_LowerCount) / (float)Math.Max(const_UpperCount, const_LowerCount));
            addWeight(ref p4_upper_lower, 0.6f);

            // Digits count once and other symbols twice, measured against a third of the length.
            // "abcdefhi123" has 3 digits against 11 / 3 = 3, so 100.
            int p5_num_syn = getPerc(const_NumberCount + const_InvalidCount*2, pass.Length / 3);
            addWeight(ref p5_num_syn, 0.8f);

            int res = p3_dupesorder + p5_num_syn + p1_len + p2_dupes + p4_upper_lower;

            // The mean is multiplied by 1.2 and bounded, so a mean of 84 or more reaches 100,
            // while 83 gives 99.
            res /= 5;
            mulInt(ref res, 1.2f);
            Lib.ClampInt(ref res, 0, 100);

            return res;
        }
    }
}
