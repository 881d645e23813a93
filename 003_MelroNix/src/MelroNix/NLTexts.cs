using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MelroNix
{
    /// <summary>
    /// All parts of program internal part !
    /// </summary>
    class NLTexts
    {
        /// <summary>
        /// Truncated integer percent, capped at 100. For example, 1 of 3 gives 33. A total of zero
        /// or below gives 0.
        /// </summary>
        public static int GetPercent(int cast, int total)
        {
            if (total <= 0) return 0;
            if (cast >= total) return 100;
            return (int)((cast * 100f) / total);
        }

        public static string RemoveHtmlTags(string htmlOrXml)
        {
            if (string.IsNullOrEmpty(htmlOrXml)) return string.Empty;
            // Removes every "<...>" span with nothing put in its place, so text on both sides of a
            // tag joins up. A "<" with no closing ">" is kept.
            Regex f = new Regex("<[^>]*>", RegexOptions.None);
            htmlOrXml = f.Replace(htmlOrXml, ""); 
            return htmlOrXml; 
        }

        /// <summary>
        /// Shrinks every run of spaces longer than allowSpaces down to allowSpaces. With
        /// allowSpaces 2, five spaces become two.
        /// </summary>
        public static string RemoveMultiSpaces(string text, int allowSpaces = 1, bool autoTrim = true)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            if (allowSpaces < 1) allowSpaces = 1;
            string ss = " ".PadLeft(allowSpaces + 1, ' ');
            string sp = " ".PadLeft(allowSpaces, ' ');
            bool needFinish = true;
            do
            {
                // A single Replace can leave runs that are still too long, so the loop repeats
                // until no run of allowSpaces + 1 spaces remains.
                if (text.Contains(ss)) text = text.Replace(ss, sp);
                else break;
            }
            while (needFinish);
            if (autoTrim) text = text.Trim();
            return text;
        }

        /// <summary>
        /// Vrati kusok textu na okoli od nejakeho indexu (napr. a-check)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="position"></param>
        /// <param name="show_after"></param>
        /// <returns></returns>
        public static string GetNearText(string text, int position, int show_before, int show_after = 0)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            if (show_before <= 0) show_before = 10;
            if (show_after <= 0) show_after = show_before;
            if (position < 0 || position >= text.Length) return string.Empty;
            int start = position - show_before;
            if (start < 0) start = 0;
            int end = position + show_after;
            if (end >= text.Length) end = text.Length;
            if (end <= start) return string.Empty;
            return text.Substring(start, end - start);
        }

        /// <summary>
        /// Vrati najde text ktory je medzi najblizsim '>' znakom a nasledujucim '<' znakom
        /// </summary>
        /// <param name="xmlOrHtmlText"></param>
        /// <returns></returns>
        public static string GetPureText(string xmlOrHtmlText)
        {
            if (string.IsNullOrEmpty(xmlOrHtmlText)) return string.Empty;
            int pos = 0;
            int pos2 = 0;
            int poz_len = 0;
            // Line breaks are dropped rather than turned into spaces, so text on separate lines
            // joins.
            string working_copy = xmlOrHtmlText.Replace("\r", "").Replace("\n", "");
            // cistenie word komentarov <! -- > - nedovolene pre vytiahnutie textu
            while (pos < working_copy.Length)
            {
                // "<!-" sections are removed before plain tags. A ">" inside a comment would
                // otherwise end the tag scan early.
                pos = working_copy.IndexOf("<!-", pos);
                if (pos == -1) break; // nie je tam viac komentov -
                pos2 = working_copy.IndexOf("->", pos);
                // An unclosed comment removes everything to the end.
                if (pos2 == -1) pos2 = working_copy.Length;
                poz_len = pos2 - pos + 2;
                if (pos + poz_len > working_copy.Length) poz_len = working_copy.Length - pos;
                working_copy = working_copy.Remove(pos, poz_len);
                // The scan restarts from 0 after each removal because the string has shifted.
                pos = 0;
            }

            pos = 0;
            pos2 = 0;
            // cistenie normalnych ALT, html, XML, XSL...
            while (pos < working_copy.Length)
            {
                pos = working_copy.IndexOf("<", pos);
                if (pos == -1) break; // nie je tam viac tagov <>
                pos2 = working_copy.IndexOf(">", pos);
                if (pos2 == -1) pos2 = working_copy.Length;
                poz_len = pos2 - pos + 1;
                if (pos + poz_len > working_copy.Length) poz_len = working_copy.Length - pos;
                working_copy = working_copy.Remove(pos, poz_len); // vymazem od '<' po A  '>'
                // Each tag is replaced by one space, so words in neighboring elements stay apart.
                working_copy = working_copy.Insert(pos, " ");
                pos -= poz_len;
                if (pos < 0) pos = 0;
            }

            working_copy = working_copy.Trim();
            return working_copy;
        }

        /// <summary>
        ///  Odstrani text medzi dvoma kaps slovami v poizicii ABypos 
        /// </summary>
        /// <param name="obsah"></param>
        /// <param name="beginWord"></param>
        /// <param name="endWord"></param>
        /// <param name="startPoz"></param>
        /// <param name="caseSensitive"></param>
        /// <returns></returns>
        public static string RemoveBetween(string obsah, string beginWord, string endWord, ref int startPoz, bool caseSensitive = false)
        {
            startPoz = 0; // nenaslo
            if (obsah == null || beginWord == null || endWord == null) return string.Empty;
            StringComparison c = getStringComparison(caseSensitive);
            int x = obsah.IndexOf(beginWord, c);
            startPoz = x;
            int len = 0;   // pocet co mam odstrania
            if (x != -1)
            {
                // The search for endWord starts after beginWord, so identical markers don't pair
                // with themselves. len holds an end index, not a length, as the Remove call shows.
                len = obsah.IndexOf(endWord, x + beginWord.Length, c);
                if (len != -1) len = len + endWord.Length;
                else len = obsah.Length;
                obsah = obsah.Remove(x, len - x);
                return obsah;
            }
            return obsah;
        }

        /// <summary>
        /// Odstrani len 1 vyskyt text medzi dvoma znakmi
        /// </summary>
        /// <param name="obsah"></param>
        /// <param name="beginWord"></param>
        /// <param name="endWord"></param>
        /// <param name="caseSensitive"></param>
        /// <returns></returns>
        public static string RemoveBetween(string obsah, string beginWord, string endWord, bool caseSensitive = false)
        {
            int poz = 0;
            return RemoveBetween(obsah, beginWord, endWord, ref poz, caseSensitive);
        }

        /// <summary>
        /// Odstranit vsetky vysjkyty medzi zvolenymi znakmi
        /// </summary>
        /// <param name="obsah"></param>
        /// <param name="beginWord"></param>
        /// <param name="endWord"></param>
        /// <param name="caseSensitive"></param>
        /// <returns></returns>
        public static string RemoveBetweenAll(string obsah, string beginWord, string endWord, bool caseSensitive = false)
        {
            // Repeats RemoveBetween until beginWord is no longer found.
            int poz = 0; // whatever bud do
            string cut = obsah; // pracujem s kopiou
            do
            {
                cut = RemoveBetween(cut, beginWord, endWord, ref poz, caseSensitive);
            }
            while (poz >= 0 && !string.IsNullOrEmpty(beginWord) && !string.IsNullOrEmpty(endWord));
            return cut;
        }

        /// <summary>
        /// Vrati text medzi 2 SLOVAMI (Alebo retazcami) (Vrati case sensitive v Utf-32, predpokladom je ze v zadanych slovach dokazem nespravit rozdiel CS
        /// </summary>
        /// <param name="obsah"></param>
        /// <param name="beginWord"></param>
        /// <param name="endWord"></param>
        /// <param name="slovaVcetne"></param>
        /// <param name="removeAfter"></param>
        /// <param name="caseSensitive"></param>
        /// <returns></returns>
        public static string GetBetween(string obsah, string beginWord, string endWord, bool slovaVcetne = false, bool removeAfter = false, bool caseSensitive = true)
        {
            return GetBetween(ref obsah, beginWord, endWord, slovaVcetne, removeAfter, caseSensitive);
        }

        /// <summary>
        /// Zistit text medzi dvoma slovami + parameter ref
        /// </summary>
        /// <param name="obsah"></param>
        /// <param name="beginWord"></param>
        /// <param name="endWord"></param>
        /// <param name="slovaVcetne"></param>
        /// <param name="removeAfter"></param>
        /// <param name="caseSensitive"></param>
        /// <returns></returns>
        public static string GetBetween(ref string obsah, string beginWord, string endWord, bool slovaVcetne = false, bool removeAfter = false, bool caseSensitive = true)
        {
            if (obsah == null || string.IsNullOrEmpty(beginWord) || string.IsNullOrEmpty(endWord)) return string.Empty;
            StringComparison c = getStringComparison(caseSensitive);
            string vysledek = string.Empty; // nenajdeno !!
            int p1 = obsah.IndexOf(beginWord, c);
            int p2 = 0;
            if (p1 != -1)
            {
                // The search for endWord starts after beginWord, so matching words that overlap
                // don't pair with themselves.
                p2 = obsah.IndexOf(endWord, p1 + beginWord.Length, c);
                if (p2 == -1) return vysledek;
                int p1del = p1;
                int p2del = p2;
                if (slovaVcetne) // fixed 27.1.2012 
                {
                    if (p2 != -1) p2 = p2 + endWord.Length;
                    p2del += endWord.Length;
                }
                else
                {
                    p1 = p1 + beginWord.Length;
                    p1del = p1 - beginWord.Length;
                    p2del = p2 + endWord.Length;
                }
                vysledek = obsah.Substring(p1, p2 - p1);
                if (removeAfter) obsah = obsah.Remove(p1del, p2del - p1del);
            }
            // tak nieje nikde
            return vysledek;
        }



        /// <summary>
        /// Zisti ci text a medzi nimi je text B (a bolo to nam posunute ... v texte Hovno X Hovno je dolezita "Hovno" lebo nie je prva)
        /// Zisti ci vstupny retazec je medzi nejakymi znakmi, prva je pozicia od kade to bude hladat, druhy je dlzak zvoleneho retazca
        /// Nevyuzitie napr. tag [mytag]DATA[/mytag], Zvolena DATA
        /// 
        /// </summary>
        /// <param name="obsah"></param>
        /// <param name="beginWord"></param>
        /// <param name="endWord"></param>
        /// <param name="myPoz"></param>
        /// <param name="myLength"></param>
        /// <returns></returns>
        public static bool IsBetween(string obsah, string beginWord, string endWord, int myPoz, int myLength, bool caseSensitive = true)
        {
            if (obsah == null || beginWord == null || endWord == null) return false; // ani by som nemal vstupit xD
            if (myPoz > obsah.Length) return false;
            if (myPoz + myLength > obsah.Length) return false;
            StringComparison c = getStringComparison(caseSensitive);
            // LastIndexOf searches backwards from myPoz.
            int x = obsah.LastIndexOf(beginWord, myPoz, c);  // naidene BW ktore je zaciatok viac ci to moje slovo aj konci na koniec   
            if (x == -1) return false;
            // A begin marker already closed before my text doesn't count.
            int z = obsah.IndexOf(endWord, x + beginWord.Length, c);
            if (z != -1 && z < myPoz) return false;
            int y = obsah.IndexOf(endWord, myPoz + myLength, c); // naidene EW v poradi ktore je koniec ale aj skonci za mojim slovom         
            if (y == -1) return false;
            return (x < myPoz && y >= myPoz + myLength - 1);
        }

        /// <summary>
        /// Returns
        /// </summary>
        /// <param name="case_sensitive"></param>
        /// <returns></returns>
        private static StringComparison getStringComparison(bool case_sensitive)
        {
            // Both choices are ordinal, so no culture rules apply. Ignoring case uses ordinal
            // upper-case mapping.
            if (case_sensitive) return StringComparison.Ordinal; // porovnavanie case sensitive nesedi v UTF a widechar, lebo sa neda zistit jaka strana je viac (ale je tam rozdiel)
            else return StringComparison.OrdinalIgnoreCase; // nezlova citlivost ma tu vyhodu ze ci hovno alebo HOVNO tak je to to iste XD, zatial to nacieplo, na plnu sirku a cez slasne jasno
        }
    }
}
