/*
 * A string list with set-like adding, comma-joined output and copying. ToString keeps insertion
 * order, while GetStringCode sorts and trims first, so lists holding the same entries in any order
 * give the same code.
 */
using System;
using System.Text;
using System.Linq;

namespace LanraDor
{
    public class ListString : System.Collections.Generic.List<string>, ICloneable
    {
        /// <summary>
        /// add string to string-list if not yet present
        /// </summary>
        /// <param name="add"></param>
        /// <returns></returns>
        public bool AddIfNotExist(string add)
        {
            // Contains uses case-sensitive ordinal equality, so "A" and "a" are both added.
            if (this.Contains(add))
            {
                return false;
            }

            this.Add(add);
            return true;
        }

        // string-list to string with ','
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in this)
            {
                sb.Append(key);
                // Every entry, the last included, is followed by a comma: {"a","b"} gives "a,b,",
                // and an empty list gives "".
                sb.Append(",");
            }
            
            return sb.ToString();
        }
        
        // generate string with OrderBy method
        public string GetStringCode()
        {
            StringBuilder sb = new StringBuilder();
            // Sorting runs before trimming, so leading spaces still affect the order.
            var orderByOur = this.OrderBy(s => s);
            string[] _sx = orderByOur.ToArray();
            foreach (string key in _sx)
            {
                sb.Append(key.Trim());
                sb.Append(",");
            }
            return sb.ToString();
        }


        public object Clone()
        {
            // Strings are immutable, so copying the references yields an independent list.
            ListString ls = new ListString();
            foreach (string s in this)
            {
                ls.Add(s);
            }
            return ls;
        }
    }
}
