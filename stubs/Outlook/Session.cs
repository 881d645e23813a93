// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the application, its
// session, the store and its folders over a mailbox folder on disk (one subfolder per Outlook
// folder, one .eml file per mail, read and written with MimeKit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public class Application
    {
        private readonly Explorer explorer;

        /// <summary>Outlook started on the profile whose one account (accountAddress) delivers into
        /// mailboxFolder. version is what Outlook reports, e.g. "12.0.0.6425" for Outlook 2007.</summary>
        public Application(string mailboxFolder, string accountAddress, string version = "16.0.0.4266")
        {
            Version = version;
            Inspectors = new Inspectors();
            Session = new NameSpace(this, mailboxFolder, accountAddress);
            explorer = new Explorer(Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        public string Version { get; }
        public NameSpace Session { get; }
        public Inspectors Inspectors { get; }
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public NameSpace GetNamespace(string Type) { return Session; }
        public Explorer ActiveExplorer() { return explorer; }
        /// <summary>The most recently displayed inspector that is still open, or null.</summary>
        public Inspector ActiveInspector() { return Inspectors.Count == 0 ? null : Inspectors[Inspectors.Count]; }

        /// <summary>
        /// ItemType is ignored, so this stub always returns a new MailItem in Drafts, unlike
        /// Outlook, which creates an item of the type asked for.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(Session, Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
        }

        internal bool RaiseItemSend(MailItem item)
        {
            bool cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            return !cancel;
        }
    }

    public class NameSpace
    {
        private readonly Store store;

        internal NameSpace(Application application, string mailboxFolder, string accountAddress)
        {
            Application = application;
            store = new Store(this, mailboxFolder);
            Stores = new Stores(store);
            CurrentUser = new Recipient(null, accountAddress, OlMailRecipientType.olOriginator);
            Accounts = new Accounts(new Account(accountAddress, store));
        }

        public Application Application { get; }
        public Accounts Accounts { get; }
        public Stores Stores { get; }
        public Recipient CurrentUser { get; }
        /// <summary>The MAPI session object that Redemption logs on with.</summary>
        public object MAPIOBJECT { get { return this; } }
        /// <summary>The folder the user picks in the dialog of PickFolder (null: cancelled).</summary>
        public MAPIFolder PickedFolder { get; set; }

        public MAPIFolder PickFolder() { return PickedFolder; }
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) { return store.GetDefaultFolder(FolderType); }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            MailItem item = store.FindItem(EntryIDItem);
            if (item == null) throw new COMException("The operation failed. An object could not be found.");
            return item;
        }
    }

    public class Store
    {
        private static readonly Dictionary<OlDefaultFolders, string> defaultNames = new Dictionary<OlDefaultFolders, string>
        {
            { OlDefaultFolders.olFolderInbox, "Inbox" }, { OlDefaultFolders.olFolderDrafts, "Drafts" },
            { OlDefaultFolders.olFolderSentMail, "Sent Items" }, { OlDefaultFolders.olFolderOutbox, "Outbox" },
            { OlDefaultFolders.olFolderDeletedItems, "Deleted Items" },
        };
        private readonly Folder root;

        internal Store(NameSpace session, string path)
        {
            Session = session;
            FilePath = Path.GetFullPath(path);
            Directory.CreateDirectory(FilePath);
            root = new Folder(this, null, FilePath);
        }

        internal NameSpace Session { get; }
        public string FilePath { get; }
        public string DisplayName { get { return Path.GetFileName(FilePath); } }
        public string StoreID { get { return "store:" + FilePath; } }

        public MAPIFolder GetRootFolder() { return root; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            string name = defaultNames[FolderType];
            return root.Folders.Cast<Folder>().FirstOrDefault(f => f.Name == name) ?? root.AddFolder(name);
        }

        internal bool IsDefault(MAPIFolder folder, OlDefaultFolders type)
        {
            return folder.Parent == root && folder.Name == defaultNames[type];
        }

        internal MailItem FindItem(string entryId)
        {
            return root.AllMails().FirstOrDefault(m => m.EntryID == entryId);
        }

        internal string EntryIdOf(string fullPath)
        {
            return fullPath.Substring(FilePath.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }
    }

    public class MAPIFolder
    {
        private List<MailItem> mails;
        private readonly List<Folder> folders = new List<Folder>();

        internal MAPIFolder(Store store, MAPIFolder parent, string path)
        {
            Store = store;
            Parent = parent;
            FolderPath = path;
            foreach (string dir in Directory.GetDirectories(path).OrderBy(d => d))
                folders.Add(new Folder(store, this, dir));
        }

        internal string FolderPath { get; }
        public Store Store { get; }
        public object Parent { get; }
        public string Name { get { return Path.GetFileName(FolderPath); } }
        /// <summary>
        /// Entry IDs here are "folder:" plus the folder's path under the store, where Outlook gives
        /// opaque hex strings; code must not parse or build them.
        /// </summary>
        public string EntryID { get { return "folder:" + Store.EntryIdOf(FolderPath); } }
        public string StoreID { get { return Store.StoreID; } }
        public OlItemType DefaultItemType { get { return OlItemType.olMailItem; } }
        public Folders Folders { get { return new Folders(folders); } }
        /// <summary>A new collection on every call, as Outlook gives; Sort orders that one only.</summary>
        public Items Items { get { return new Items(Mails); } }

        internal List<MailItem> Mails
        {
            get
            {
                if (mails == null)
                    mails = new List<MailItem>();
                // Mails delivered into the folder since it was read appear, as new mail does.
                foreach (string f in Directory.GetFiles(FolderPath, "*.eml").OrderBy(f => f).Where(f => !mails.Any(m => m.FilePath == f)).ToList())
                    mails.Add(new MailItem(Store.Session, this, f));
                return mails;
            }
        }

        internal IEnumerable<MailItem> AllMails()
        {
            return Mails.Concat(folders.SelectMany(f => f.AllMails()));
        }

        internal Folder AddFolder(string name)
        {
            var folder = new Folder(Store, this, Directory.CreateDirectory(Path.Combine(FolderPath, name)).FullName);
            folders.Add(folder);
            return folder;
        }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Store store, MAPIFolder parent, string path) : base(store, parent, path) { }
    }

    public class Folders : IEnumerable
    {
        private readonly List<Folder> list;
        internal Folders(List<Folder> list) { this.list = list; }
        public int Count { get { return list.Count; } }
        public Folder this[object Index] { get { return Index is int i ? list[i - 1] : list.First(f => f.Name == (string)Index); } }
        public IEnumerator GetEnumerator() { return list.ToArray().GetEnumerator(); }
    }

    public class Items : IEnumerable
    {
        private readonly List<MailItem> list;
        internal Items(IEnumerable<MailItem> mails) { list = mails.ToList(); }
        public int Count { get { return list.Count; } }
        public dynamic this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

        /// <summary>Property is given in brackets, e.g. "[ReceivedTime]".</summary>
        public void Sort(string Property, object Descending = null)
        {
            var prop = typeof(MailItem).GetProperty(Property.Trim('[', ']'));
            list.Sort((a, b) => Comparer.Default.Compare(prop.GetValue(a), prop.GetValue(b)));
            if (Descending is bool d && d) list.Reverse();
        }
    }

    public class Stores : IEnumerable
    {
        private readonly Store[] list;
        internal Stores(params Store[] stores) { list = stores; }
        public int Count { get { return list.Length; } }
        public Store this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class Account
    {
        internal Account(string address, Store store)
        {
            SmtpAddress = address;
            DeliveryStore = store;
            CurrentUser = new Recipient(null, address, OlMailRecipientType.olOriginator);
        }
        /// <summary>
        /// Fixed at olPop3 in this stub, whatever the profile holds; Outlook reports each account's
        /// real type.
        /// </summary>
        public OlAccountType AccountType { get { return OlAccountType.olPop3; } }
        public string DisplayName { get { return SmtpAddress; } }
        public string UserName { get { return SmtpAddress; } }
        public string SmtpAddress { get; }
        public Recipient CurrentUser { get; }
        public Store DeliveryStore { get; }
    }

    public class Accounts : IEnumerable
    {
        private readonly Account[] list;
        internal Accounts(params Account[] accounts) { list = accounts; }
        public int Count { get { return list.Length; } }
        public Account this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public enum OlAccountType { olExchange = 0, olImap = 1, olPop3 = 2, olHttp = 3, olEas = 4, olOtherAccount = 5 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderDrafts = 16 }
    public enum OlItemType { olMailItem = 0 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
}
