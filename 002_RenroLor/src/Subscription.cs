/*
 * Date-bounded subscriptions keyed by email, plus a list type that filters and groups them by
 * email.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenroLor
{
    public class Subscription
    {
        public string email;
        public DateTime from;
        public DateTime to;

        /// <summary>
        /// The int cast truncates: 2.9 days left gives 2, and an expired subscription gives zero or
        /// less.
        /// </summary>
        public int RemainingDays()
        {
            return (int)(this.to - DateTime.Now).TotalDays;
        }
        /// <summary>
        /// Compares dates only, with both ends inclusive, so the last day counts in full.
        /// </summary>
        public bool IsValid()
        {
            var now = DateTime.Now.Date;
            return now >= from.Date && now <= to.Date;
        }
    }
    public class SubscriptionList : List<Subscription>
    {
        public SubscriptionList() : base() { }
        public SubscriptionList(Subscription[] collection) : base()
        {
            if (collection == null) return;
            foreach (Subscription s in collection)
                this.Add(s);
        }
        /// <summary>
        /// Returns each distinct email once, in first-seen order.
        /// </summary>
        public string[] GetEmailsGroup()
        {
            var groups = this.GroupBy(s => s.email);
            var listMails = new List<string>();
            foreach (var g in groups)
                listMails.Add(g.Key);

            return listMails.ToArray();
        }
        /// <summary>
        /// Only the argument passes through Lib.GetEmail; stored emails are compared as they are.
        /// An empty normalized email gives an empty list.
        /// </summary>
        public SubscriptionList GetByEmail(string email)
        {
            var retValue = new SubscriptionList();
            email = Lib.GetEmail(email);
            if (string.IsNullOrEmpty(email)) return retValue;

            retValue.AddRange(this.Where(s => s.email == email).ToList().Cast<Subscription>());

            return retValue;
        }

    }
}
