using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenroLor
{
    /// <summary>
    /// List of string with some added functions
    /// </summary>
    public class ListString : List<string>, ICloneable
    {
        /// <summary>
        /// Add string only if not exists.
        /// </summary>
        /// <param name="add"></param>
        /// <returns>true if added.</returns>
        public bool AddIfNotExist(string add)
        {
            // Matching is exact and case-sensitive, so "A@x" and "a@x" can both be added.
            if (Contains(add))
            {
                return false;
            }
            Add(add);
            return true;
        }

        /// <summary>
        /// Entries are sorted before trimming and each is followed by a comma, e.g. {"b","a"} gives
        /// "a,b,". An empty list gives "".
        /// </summary>
        public string GetStringCode()
        {
            StringBuilder sb = new StringBuilder();
            string[] sorted = this.OrderBy(s => s).ToArray();
            foreach (string email in sorted)
            {
                sb.Append(email.Trim());
                sb.Append(",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Copies the entries into a new list, so later adds or removes do not affect this one.
        /// </summary>
        public object Clone()
        {
            ListString res = new ListString();
            foreach (string s in this) res.Add(s);
            return res;
        }
    }
}
