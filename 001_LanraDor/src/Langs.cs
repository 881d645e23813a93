/*
 * Looks up UI texts by key from myTalkeyLib resources, caching them in two parallel lists kept
 * index-aligned, and fills %1-style markers with arguments.
 */
using System;
using System.Collections.Generic;

namespace LanraDor
{
    public class Langs
    {
        static List<string> cached_key;
        static List<string> cached_text;
        public static string GetQtText(string key, params object[] strs)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            // pokud tam cache nemam, pouziji platny
            if(cached_key == null || cached_text == null ||  cached_key.Count != cached_text.Count)
            {
                // If either list is missing or their lengths differ, both are reset, because
                // lookups rely on the same index in each.
                cached_key = new List<string>();
                cached_text = new List<string>();
            }
            string text = string.Empty;
            int index = cached_key.IndexOf(key);
            if(index >= 0 && index < cached_text.Count)
                text = cached_text[index];

            // A key that is not cached, or is cached with empty text, is fetched again and
            // appended.
            if (string.IsNullOrEmpty(text))
            {
                text = myTalkeyLib.GetInstance().GetResourceText("Email", key);
                cached_key.Add(key);
                cached_text.Add(text);
            }

            if (strs.Length > 0)
                text = StringFormatC(text, strs);
            return text;
        }
        public static string StringFormatC(string key, params object[] arg)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;
            string number = null;
            // Markers are converted from %1 upward, and conversion stops at the first missing one:
            // "%1 and %3" becomes "{0} and %3". Any other braces in the text would be read by
            // string.Format as placeholders.
            for (int i = 0; i < 10; i++)
            {
                number = "%" + (i + 1).ToString();
                if (key.Contains(number) == false)
                    break;
                // A marker followed by a digit is a longer one ("%1" in "%10"), left to its own turn.
                key = System.Text.RegularExpressions.Regex.Replace(key, number + "(?![0-9])", "{" + i.ToString() + "}");
            }
            key = string.Format(key, arg);
            return key;
        }
    }
}
