/*
 * A string list with a duplicate-free add, comma-joined text forms and a Clone that copies into a
 * new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenroLor
{
    public class ListString : List<string>, ICloneable
    {
        public bool AddIfNotExist(string add)
        {
            if (this.Contains(add)) { return false; }
            this.Add(add);
            return true;
        }


        /// <summary>
        /// Each item is followed by a comma, so {"a","b"} gives "a,b," and an empty list gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in this) { sb.Append(s); sb.Append(","); }
            return sb.ToString();
        }

        /// <summary>
        /// Sorts and trims the items first, so lists holding the same items in any order produce
        /// the same text.
        /// </summary>
        public string GetStringCode()
        {
            StringBuilder s = new StringBuilder();
            foreach (string sr in this.OrderBy(m => m).ToArray())
            {
                 s.Append(sr.Trim());
                 s.Append(",");
            }

            return s.ToString();
        }

        #region ICloneable Members

        public object Clone()
        {
            ListString ls = new ListString();
            foreach (string s in this)
            {
                ls.Add(s);
            }

            return ls;
        }

        #endregion
    }
}
