using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;


namespace RenroLor
{
    /// <summary>
    /// List of wellemex certificates
    /// </summary>
    public class X509Certificate2List : List<X509Certificate2Item>
    {
        public X509Certificate2List() : base()
        {

        }

        public X509Certificate2List(X509Certificate2Collection collection) : base()
        {
            if (collection == null)
                return;

            X509Certificate2Enumerator enumerator = collection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                // Null entries are skipped by AddCertificate.
                AddCertificate(current);
            }
        }

        /// <summary>
        /// Adds new certificate to the list
        /// </summary>
        /// <param name="add">Certifiacte to be added</param>
        /// <returns>true whein certificate is successfully added</returns>
        public bool AddCertificate(X509Certificate2 add)
        {
            if (add == null)
                return false;
            Add(new X509Certificate2Item(add));
            return true;
        }

        /// <summary>
        /// Gets the standart list of <see cref="X509Certificate2"/> certificates
        /// </summary>
        public X509Certificate2[] GetCertificates
        {
            get
            {
                var result = new List<X509Certificate2>();
                // Items without a certificate add null entries to the array.
                ForEach(delegate(X509Certificate2Item s) { result.Add(s.GetCertificate); });
                return result.ToArray();
            }
        }

        /// <summary>
        /// Finds certificate in list by email address
        /// </summary>
        /// <param name="email">Email address to find</param>
        /// <returns>X509Certificate2Item founded</returns>
        public X509Certificate2Item FindByEmail(string email)
        {
            email = Lib.GetEmail(email);
            if (string.IsNullOrEmpty(email))
                return null;
            // Exact, case-sensitive match after the input is normalised; returns the first match
            // only.
            return this.FirstOrDefault(s => s.Email == email);
        }

        /// <summary>
        /// Gets all email addreses in list
        /// </summary>
        /// <returns>Array of email addreses</returns>
        public string[] GetAllEmails()
        {
            return this.Select(c => c.Email).ToArray();
        }

        /// <summary>
        /// Gets list of emails (it contains duplicates) in string
        /// </summary>
        /// <returns>Sring of emails</returns>
        public string GetStringEmails()
        {
            var strb = new StringBuilder();
            // Each address is followed by ", ", so the result ends with a trailing separator.
            ForEach(delegate(X509Certificate2Item s) { strb.AppendFormat("{0}, ", s.Email); });
            return strb.ToString();
        }

        /// <summary>
        /// Returns each distinct e-mail once, in first-seen order, including an empty one for
        /// certificates without an address.
        /// </summary>
        public string[] GetEmailsGroup()
        {
            var groups = this.GroupBy(s => s.Email);
            var result = new List<string>();
            foreach (var group in groups)
                result.Add(group.Key);

            var arr = result.ToArray();
            return arr;
        }

        /// <summary>
        /// Finds all certificates in list by email address
        /// </summary>
        /// <param name="email">Email address to find</param>
        /// <returns>X509Certificate2List of founded certificates</returns>
        public X509Certificate2List GetByEmail(string email)
        {
            var res = new X509Certificate2List();

            email = Lib.GetEmail(email);
            if (string.IsNullOrEmpty(email))
                return res;

            // An empty result means either no match or an e-mail that normalises to empty.
            res.AddRange(this.Where(s => s.Email == email).ToList().Cast<X509Certificate2Item>());

            return res;
        }

        /// <summary>
        /// Computes an unique hashcode based on list of certificates added in
        /// </summary>
        /// <returns>Returns hashcode for list. Often using for checking changes in list</returns>
        public override int GetHashCode()
        {
            // A sum is unaffected by order, so the same certificates in any order give the same
            // value; int overflow wraps silently.
            int ret = 0;
            foreach(var item in this)
            {
                // Items without a certificate add nothing to the hash.
                if (item.RawData == null)
                    continue;
                {
                    ret += Lib.CreateMD5Hash(item.RawData).GetHashCode();
                }
            }
            return ret;
        }
    }
}
