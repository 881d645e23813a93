// Stand-in for Redemption (RDO), the extended-MAPI library that the add-in loads from
// OutlookLib(64).dll: a session logged on with the Outlook stand-in's MAPIOBJECT reads and
// changes the same mailbox folder, without raising Outlook's item events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public static class RedemptionLoader
    {
        public static string DllLocation64Bit { get; set; }
        public static string DllLocation32Bit { get; set; }
        public static RDOSession new_RDOSession() { return new RDOSession(); }
    }

    public class RDOSession
    {
        private Outlook.NameSpace session;

        /// <summary>Logs on with Outlook's MAPI session (NameSpace.MAPIOBJECT).</summary>
        public object MAPIOBJECT
        {
            get { return session; }
            set { session = (Outlook.NameSpace)value; }
        }

        private Outlook.NameSpace Session
        {
            get { return session ?? throw new COMException("Not logged on to a MAPI session."); }
        }

        /// <summary>
        /// This stub gives its own assembly's version, not a Redemption release number.
        /// </summary>
        public string Version { get { return typeof(RDOSession).Assembly.GetName().Version.ToString(); } }
        public string OutlookVersion { get { return Session.Application.Version; } }
        public RDOAddressEntry CurrentUser { get { return new RDOAddressEntry(Session.CurrentUser.Name, Session.CurrentUser.Address); } }
        public IEnumerable Stores { get { return Session.Stores.Cast<Outlook.Store>().Select(s => new RDOStore(s)).ToList(); } }
        public IEnumerable Accounts { get { return Session.Accounts.Cast<Outlook.Account>().Select(a => new RDOAccount(a)).ToList(); } }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOFolder(Session.GetDefaultFolder((Outlook.OlDefaultFolders)FolderType));
        }

        public RDOMail GetMessageFromID(string EntryID, object EntryIDStore = null, object Flags = null)
        {
            return new RDOMail((Outlook.MailItem)Session.GetItemFromID(EntryID));
        }
    }

    public class RDOStore
    {
        private readonly Outlook.Store store;
        internal RDOStore(Outlook.Store store) { this.store = store; }
        /// <summary>
        /// Fixed at skPstUnicode in this stub; Redemption reports the store's real kind, e.g. an
        /// Exchange mailbox.
        /// </summary>
        public TxStoreKind StoreKind { get { return TxStoreKind.skPstUnicode; } }
        public string EntryID { get { return store.StoreID; } }
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOFolder(store.GetDefaultFolder((Outlook.OlDefaultFolders)FolderType));
        }
    }

    public class RDOFolder
    {
        private readonly Outlook.MAPIFolder folder;
        internal RDOFolder(Outlook.MAPIFolder folder) { this.folder = folder; }
        public string EntryID { get { return folder.EntryID; } }
        public string Name { get { return folder.Name; } }
        /// <summary>A snapshot, so items may be deleted while it is walked.</summary>
        public IEnumerable Items { get { return folder.Mails.Select(m => new RDOMail(m)).ToList(); } }
    }

    public class RDOMail
    {
        private readonly Outlook.MailItem mail;
        internal RDOMail(Outlook.MailItem mail) { this.mail = mail; }
        public string EntryID { get { return mail.EntryID; } }
        public string Subject { get { return mail.Subject; } }
        public string Body { get { return mail.Body; } }
        public string To { get { return mail.To; } }
        public string CC { get { return mail.CC; } }
        public string BCC { get { return mail.BCC; } }
        public RDOAddressEntry Sender { get { return mail.SenderEmailAddress == null ? null : new RDOAddressEntry(mail.SenderName, mail.SenderEmailAddress); } }
        public RDOAttachments Attachments { get { return new RDOAttachments(mail.Attachments); } }

        /// <summary>dfMoveToDeletedItems moves the mail to Deleted Items; the other flags remove it.</summary>
        public void Delete(redDeleteFlags DeleteFlags = redDeleteFlags.dfSoftDelete)
        {
            if (DeleteFlags == redDeleteFlags.dfMoveToDeletedItems)
                mail.MoveTo(mail.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems));
            else
                mail.Remove();
        }
    }

    public class RDOAttachments : IEnumerable
    {
        private readonly Outlook.Attachments attachments;
        internal RDOAttachments(Outlook.Attachments attachments) { this.attachments = attachments; }
        public int Count { get { return attachments.Count; } }
        public RDOAttachment this[object Index] { get { return new RDOAttachment(attachments[Index]); } }
        public IEnumerator GetEnumerator() { return attachments.Cast<Outlook.Attachment>().Select(a => new RDOAttachment(a)).GetEnumerator(); }
    }

    public class RDOAttachment
    {
        private readonly Outlook.Attachment attachment;
        internal RDOAttachment(Outlook.Attachment attachment) { this.attachment = attachment; }
        public string FileName { get { return attachment.FileName; } }
        /// <summary>The attachment's bytes (a byte array).</summary>
        public dynamic AsArray { get { return (byte[])attachment.Content.Clone(); } }
    }

    public class RDOAddressEntry
    {
        internal RDOAddressEntry(string name, string address)
        {
            Name = name ?? address;
            SMTPAddress = address;
        }
        public string Name { get; }
        public string SMTPAddress { get; }
    }

    public class RDOAccount
    {
        private readonly Outlook.Account account;
        internal RDOAccount(Outlook.Account account) { this.account = account; }
        public string Name { get { return account.DisplayName; } }
        public RDOAddressEntry CurrentUser { get { return new RDOAddressEntry(account.UserName, account.SmtpAddress); } }
        /// <summary>
        /// Fixed at POP3 here, as AccountTypeStr is below, whatever the account is; Redemption
        /// reports its real type.
        /// </summary>
        public rdoAccountType AccountType { get { return rdoAccountType.atPOP3; } }
        public string AccountTypeStr { get { return "POP3"; } }
    }

    public enum rdoDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderDrafts = 16 }
    public enum redDeleteFlags { dfSoftDelete = 0, dfMoveToDeletedItems = 1, dfHardDelete = 2 }
    public enum TxStoreKind { skUnknown = 0, skPstAnsi = 1, skPstUnicode = 2, skPrimaryExchangeMailbox = 3 }
    public enum rdoAccountType { atExchange = 0, atPOP3 = 1, atIMAP = 2, atHTTP = 3, atOther = 4 }
}
