// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): a mail, one .eml file
// of the mailbox folder read and written with MimeKit, with its recipients, attachments, MAPI
// properties and the item events that Outlook raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_ReadCompleteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAutoSaveEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeCheckNamesEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_AttachmentReadEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeAttachmentReadEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAttachmentPreviewEventHandler(Attachment Attachment, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeAttachmentSaveEventHandler(Attachment Attachment, ref bool Cancel);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_ReadCompleteEventHandler ReadComplete;
        event ItemEvents_10_BeforeAutoSaveEventHandler BeforeAutoSave;
        event ItemEvents_10_BeforeCheckNamesEventHandler BeforeCheckNames;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_ReplyEventHandler Reply;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        event ItemEvents_10_AttachmentReadEventHandler AttachmentRead;
        event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        event ItemEvents_10_BeforeAttachmentPreviewEventHandler BeforeAttachmentPreview;
        event ItemEvents_10_BeforeAttachmentSaveEventHandler BeforeAttachmentSave;
    }

    public interface _MailItem
    {
        MailItem Reply();
        void Send();
    }

    public class MailItem : _MailItem, ItemEvents_10_Event
    {
        internal const string PR_SECURITY_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x6E010003";
        internal const string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";
        internal const string PR_SENDER_NAME = "http://schemas.microsoft.com/mapi/proptag/0x0C1A001F";
        internal const string PR_SENDER_EMAIL_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x0C1F001F";
        private string filePath, senderAddress, senderName;
        private bool sent;
        private MAPIFolder folder;
        private Account sendUsingAccount;
        private ItemEvents_10_ReplyEventHandler reply;
        internal Inspector inspector;

        /// <summary>A new, unsaved mail that will be saved into folder.</summary>
        internal MailItem(NameSpace session, MAPIFolder folder)
        {
            Session = session;
            this.folder = folder;
            Recipients = new Recipients(this);
            Attachments = new Attachments(this);
            PropertyAccessor = new PropertyAccessor();
            PropertyAccessor.SetProperty(PR_SECURITY_FLAGS, 0);
            // Outlook gives a new mail empty bodies, never null.
            Body = HTMLBody = string.Empty;
            ConversationIndex = "01" + DateTime.UtcNow.Ticks.ToString("X10").Substring(0, 10) + Guid.NewGuid().ToString("N").ToUpperInvariant();
            ReceivedTime = DateTime.Now;
        }

        /// <summary>A stored mail, read from its .eml file.</summary>
        internal MailItem(NameSpace session, MAPIFolder folder, string path) : this(session, folder)
        {
            filePath = path;
            var msg = MimeMessage.Load(path);
            Subject = msg.Subject;
            HTMLBody = msg.HtmlBody ?? string.Empty;
            Body = msg.TextBody ?? System.Text.RegularExpressions.Regex.Replace(msg.HtmlBody ?? "", "<[^>]*>", "");
            var from = msg.From.Mailboxes.FirstOrDefault();
            SenderEmailAddress = from?.Address;
            SenderName = from?.Name;
            ReceivedTime = msg.Date.LocalDateTime;
            if (msg.Headers.Contains("Thread-Index"))
                ConversationIndex = BitConverter.ToString(Convert.FromBase64String(msg.Headers["Thread-Index"])).Replace("-", "");
            foreach (var r in msg.To.Mailboxes) Recipients.Load(r.Name, r.Address, OlMailRecipientType.olTo);
            foreach (var r in msg.Cc.Mailboxes) Recipients.Load(r.Name, r.Address, OlMailRecipientType.olCC);
            foreach (var r in msg.Bcc.Mailboxes) Recipients.Load(r.Name, r.Address, OlMailRecipientType.olBCC);
            foreach (var part in msg.Attachments.OfType<MimePart>())
            {
                var bytes = new MemoryStream();
                part.Content.DecodeTo(bytes);
                Attachments.Load(part.FileName, bytes.ToArray());
            }
            Sent = !Store.IsDefault(folder, OlDefaultFolders.olFolderDrafts) && !Store.IsDefault(folder, OlDefaultFolders.olFolderOutbox);
            Saved = true;
        }

        private Store Store { get { return folder.Store; } }
        internal string FilePath { get { return filePath; } }
        public NameSpace Session { get; }
        public object Parent { get { return folder; } }
        /// <summary>Empty until the mail is saved; then its path in the mailbox, e.g. "Inbox/a.eml".</summary>
        public string EntryID { get { return filePath == null ? null : Store.EntryIdOf(filePath); } }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        /// <summary>
        /// Always null here; Outlook returns the RTF body as a byte array.
        /// </summary>
        public dynamic RTFBody { get { return null; } }
        /// <summary>
        /// Derived from HTMLBody and never olFormatRichText; in Outlook the format can also be set.
        /// </summary>
        public OlBodyFormat BodyFormat { get { return string.IsNullOrEmpty(HTMLBody) ? OlBodyFormat.olFormatPlain : OlBodyFormat.olFormatHTML; } }
        /// <summary>Also true for a new mail given PR_MESSAGE_FLAGS without MSGFLAG_UNSENT (8)
        /// before its first save, as a received mail is made.</summary>
        public bool Sent { get { return sent || (PropertyAccessor.Find(PR_MESSAGE_FLAGS) is int f && (f & 8) == 0); } private set { sent = value; } }
        public bool Saved { get; private set; }
        public DateTime ReceivedTime { get; private set; }
        public string SenderEmailAddress { get { return senderAddress ?? PropertyAccessor.Find(PR_SENDER_EMAIL_ADDRESS) as string; } private set { senderAddress = value; } }
        public string SenderName { get { return senderName ?? PropertyAccessor.Find(PR_SENDER_NAME) as string; } private set { senderName = value; } }
        public string ConversationIndex { get; private set; }
        public Recipients Recipients { get; }
        public Attachments Attachments { get; }
        public PropertyAccessor PropertyAccessor { get; }
        public string To { get { return Recipients.Names(OlMailRecipientType.olTo); } }
        public string CC { get { return Recipients.Names(OlMailRecipientType.olCC); } }
        public string BCC { get { return Recipients.Names(OlMailRecipientType.olBCC); } }
        public Inspector GetInspector { get { return inspector ?? (inspector = new Inspector(this)); } }

        public Account SendUsingAccount
        {
            get { return sendUsingAccount; }
            set { sendUsingAccount = value; RaisePropertyChange("SendUsingAccount"); }
        }

        public event ItemEvents_10_OpenEventHandler Open;
        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_ReadCompleteEventHandler ReadComplete;
        public event ItemEvents_10_BeforeAutoSaveEventHandler BeforeAutoSave;
        public event ItemEvents_10_BeforeCheckNamesEventHandler BeforeCheckNames;
        public event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        public event ItemEvents_10_AttachmentReadEventHandler AttachmentRead;
        public event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        public event ItemEvents_10_BeforeAttachmentPreviewEventHandler BeforeAttachmentPreview;
        public event ItemEvents_10_BeforeAttachmentSaveEventHandler BeforeAttachmentSave;
        event ItemEvents_10_ReplyEventHandler ItemEvents_10_Event.Reply { add { reply += value; } remove { reply -= value; } }

        internal void RaisePropertyChange(string name) { PropertyChange?.Invoke(name); }

        /// <summary>Opens the mail in an inspector as Outlook does: ReadComplete (may cancel), the new
        /// inspector (NewInspector), then Open, whose cancel takes the window away again. The window is
        /// shown once Open is done: closing it before raises no Close.</summary>
        public void Display(object Modal = null)
        {
            // Modal is ignored; in Outlook true keeps the window modal until it closes.
            var inspectors = Session.Application.Inspectors;
            if (inspector != null && inspectors.Cast<Inspector>().Contains(inspector))
            {
                inspectors.Activate(inspector);
                return;
            }
            bool cancel = false;
            ReadComplete?.Invoke(ref cancel);
            if (cancel) return;
            Inspector opening = GetInspector;
            inspectors.Add(opening);
            Open?.Invoke(ref cancel);
            opening.Shown = !cancel;
            if (cancel) opening.Close(OlInspectorClose.olDiscard);
        }

        /// <summary>Write may cancel; an unsaved mail gets a new file in its folder.</summary>
        public void Save()
        {
            bool cancel = false;
            Write?.Invoke(ref cancel);
            if (cancel) return;
            WriteTo(folder);
        }

        /// <summary>What Outlook's autosave timer does to an open, changed mail.</summary>
        public void AutoSave()
        {
            bool cancel = false;
            BeforeAutoSave?.Invoke(ref cancel);
            if (!cancel) Save();
        }

        /// <summary>Moves the mail to Deleted Items (removes it there); BeforeDelete may cancel.</summary>
        public void Delete()
        {
            bool cancel = false;
            BeforeDelete?.Invoke(this, ref cancel);
            if (cancel) return;
            if (inspector != null) inspector.Close(OlInspectorClose.olDiscard);
            var deleted = Store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (folder == deleted) Remove();
            else MoveTo(deleted);
        }

        /// <summary>Application.ItemSend may cancel; otherwise the mail goes to Sent Items.</summary>
        public void Send()
        {
            if (Recipients.Count == 0) throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            if (!Session.Application.RaiseItemSend(this)) return;
            Sent = true;
            ReceivedTime = DateTime.Now;
            if (inspector != null) inspector.Close(OlInspectorClose.olDiscard);
            if (filePath != null) Remove();
            // Written straight to Sent Items; Outlook passes the mail through the Outbox first.
            WriteTo(Store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        /// <summary>The reply, addressed to the sender, in the same conversation; null when a
        /// handler of Reply cancels it.</summary>
        public MailItem Reply()
        {
            // The reply body stays empty; Outlook quotes the original message in it.
            var response = new MailItem(Session, Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            response.Subject = "RE: " + Subject;
            response.ConversationIndex = ConversationIndex + DateTime.UtcNow.Ticks.ToString("X10").Substring(0, 10);
            if (SenderEmailAddress != null) response.Recipients.Add(SenderEmailAddress);
            bool cancel = false;
            reply?.Invoke(response, ref cancel);
            return cancel ? null : response;
        }

        /// <summary>The user opens the attachment: BeforeAttachmentRead may cancel, then
        /// AttachmentRead; returns whether it was read.</summary>
        internal bool ReadAttachment(Attachment attachment)
        {
            bool cancel = false;
            BeforeAttachmentRead?.Invoke(attachment, ref cancel);
            if (cancel) return false;
            AttachmentRead?.Invoke(attachment);
            return true;
        }

        internal void Remove()
        {
            File.Delete(filePath);
            folder.Mails.Remove(this);
            filePath = null;
        }

        internal void MoveTo(MAPIFolder target)
        {
            Remove();
            WriteTo(target);
        }

        private void WriteTo(MAPIFolder target)
        {
            if (filePath == null || folder != target)
            {
                folder = target;
                string name = DateTime.Now.ToString("yyyyMMdd-HHmmss-") + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml";
                filePath = Path.Combine(target.FolderPath, name);
                target.Mails.Add(this);
            }
            ToMime().WriteTo(filePath);
            Saved = true;
        }

        private MimeMessage ToMime()
        {
            var msg = new MimeMessage();
            string from = SenderEmailAddress ?? (SendUsingAccount ?? Session.Accounts[1]).SmtpAddress;
            msg.From.Add(new MailboxAddress(SenderName, from));
            foreach (Recipient r in Recipients)
            {
                var list = r.Type == (int)OlMailRecipientType.olCC ? msg.Cc : r.Type == (int)OlMailRecipientType.olBCC ? msg.Bcc : msg.To;
                list.Add(new MailboxAddress(r.Name, r.Address));
            }
            msg.Subject = Subject ?? "";
            msg.Date = ReceivedTime;
            if (!string.IsNullOrEmpty(ConversationIndex))
                msg.Headers["Thread-Index"] = Convert.ToBase64String(Enumerable.Range(0, ConversationIndex.Length / 2).Select(i => Convert.ToByte(ConversationIndex.Substring(i * 2, 2), 16)).ToArray());
            var body = new BodyBuilder { TextBody = Body, HtmlBody = string.IsNullOrEmpty(HTMLBody) ? null : HTMLBody };
            foreach (Attachment a in Attachments) body.Attachments.Add(a.FileName, a.Content);
            msg.Body = body.ToMessageBody();
            return msg;
        }
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> list = new List<Recipient>();
        private readonly MailItem item;
        internal Recipients(MailItem item) { this.item = item; }

        public int Count { get { return list.Count; } }
        public Recipient this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.ToArray().GetEnumerator(); }

        /// <summary>Name is an address, or "Name &lt;address&gt;"; the recipient is a To one.</summary>
        public Recipient Add(string Name)
        {
            var address = MailboxAddress.TryParse(Name, out var parsed) ? parsed : null;
            var r = Load(address?.Name, address?.Address ?? Name, OlMailRecipientType.olTo);
            item.RaisePropertyChange("To");
            return r;
        }

        public void Remove(int Index)
        {
            list.RemoveAt(Index - 1);
            item.RaisePropertyChange("To");
        }

        internal Recipient Load(string name, string address, OlMailRecipientType type)
        {
            var r = new Recipient(name, address, type);
            list.Add(r);
            return r;
        }

        internal string Names(OlMailRecipientType type)
        {
            var names = list.Where(r => r.Type == (int)type).Select(r => r.Name).ToArray();
            return names.Length == 0 ? null : string.Join("; ", names);
        }
    }

    public class Recipient
    {
        internal Recipient(string name, string address, OlMailRecipientType type)
        {
            Address = address;
            Name = string.IsNullOrEmpty(name) ? address : name;
            Type = (int)type;
            AddressEntry = new AddressEntry(address);
            PropertyAccessor = new PropertyAccessor();
            PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E", address);
        }
        public string Address { get; }
        public string Name { get; }
        public int Type { get; set; }
        public AddressEntry AddressEntry { get; }
        public PropertyAccessor PropertyAccessor { get; }
        /// <summary>An SMTP address resolves; anything else stays unresolved.</summary>
        public bool Resolved { get { return MailboxAddress.TryParse(Address ?? "", out var a) && a.Address.Contains("@"); } }
        public bool Resolve() { return Resolved; }
    }

    public class AddressEntry
    {
        internal AddressEntry(string address) { Address = address; }
        public string Address { get; }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> list = new List<Attachment>();
        private readonly MailItem item;
        internal Attachments(MailItem item) { this.item = item; }

        public int Count { get { return list.Count; } }
        public Attachment this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.ToArray().GetEnumerator(); }

        /// <summary>Source is the path of the file to attach.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Type, Position and DisplayName are ignored; the file's bytes are always copied in,
            // as by value.
            return Load(System.IO.Path.GetFileName((string)Source), File.ReadAllBytes((string)Source));
        }

        public void Remove(int Index) { list.RemoveAt(Index - 1); }

        internal Attachment Load(string name, byte[] content)
        {
            var a = new Attachment(item, name, content);
            list.Add(a);
            return a;
        }
    }

    public class Attachment
    {
        private readonly MailItem item;
        internal Attachment(MailItem item, string name, byte[] content)
        {
            this.item = item;
            FileName = name;
            Content = content;
        }
        internal byte[] Content { get; }
        public string FileName { get; }
        public string DisplayName { get { return FileName; } }
        public int Size { get { return Content.Length; } }
        public MailItem Parent { get { return item; } }
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, Content); }
        /// <summary>The user double-clicks the attachment; false when a handler cancels the read.</summary>
        public bool Open() { return item.ReadAttachment(this); }
    }

    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public dynamic GetProperty(string SchemaName)
        {
            // Only names given to SetProperty are found, so a stored mail's sender or flags read
            // this way throw, while Outlook returns them.
            if (!values.TryGetValue(SchemaName, out var value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }

        /// <summary>
        /// Any name and value is taken; Outlook refuses read-only properties.
        /// </summary>
        public void SetProperty(string SchemaName, object Value) { values[SchemaName] = Value; }

        internal object Find(string SchemaName) { return values.TryGetValue(SchemaName, out var value) ? value : null; }
    }
}
