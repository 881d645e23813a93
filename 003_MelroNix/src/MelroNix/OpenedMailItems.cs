/*
 * Keeps the process-wide registry of tracked mail items and their side tables. OpenedMailItems,
 * reached through GetInstance, holds the OpenedMailItem list and maps from decrypted copy ids to
 * original entry ids. It also maps item ids to destroy ids and keeps a set of conversation index
 * prefixes. Items are found by EntryID or, for unsaved items, by an ObjectIDGenerator id of the
 * form ID_n; GetOpenedMail creates and registers an item when none matches. ListEntryID is the
 * dictionary behind both id maps: it ignores empty keys and keeps the first value added for a key.
 */
namespace MelroNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Runtime.Serialization;
    using RenroLor;

    public class OpenedMailList : List<OpenedMailItem>
    {
        /// <summary>
        /// Compares by GetID; an exception while reading an id counts as not found.
        /// </summary>
        public bool ContainsById(OpenedMailItem opened)
        {
            if (opened == null)
                return false;
            OpenedMailItem found = null;
            try
            {
                found = this.FirstOrDefault(s => (s.GetID == opened.GetID));
            }
            catch (Exception)
            {
            }
            return found != null;
        }
    }
    public class OpenedMailItems
    {
        private List<OpenedMailItem> mails = null;
        private ListEntryID entryIDs = null;
        private ListEntryID destroyableIds = null;
        private HashSet<string> conversationIndexes = null;

        /// <summary>
        /// Numbers objects by reference, so the same COM wrapper object gets the same id on every
        /// call.
        /// </summary>
        private ObjectIDGenerator idGenerator = null;

        private static OpenedMailItems me = null;

        /// <summary>
        /// Created on first call and shared afterwards.
        /// </summary>
        public static OpenedMailItems GetInstance()
        {
            if (me == null)
                me = new OpenedMailItems();
            return me;
        }

        internal OpenedMailItems()
        {
            this.mails = new List<OpenedMailItem>();
            this.entryIDs = new ListEntryID();
            this.destroyableIds = new ListEntryID();
            idGenerator = new ObjectIDGenerator();
            conversationIndexes = new HashSet<string>();
        }

        /// <summary>
        /// The first call for an object returns ID_1 with newObject true; later calls for the same
        /// object return ID_1 with newObject false.
        /// </summary>
        public string GetObjectId(object obj, out bool newObject)
        {
            newObject = false;
            if (obj == null)
                return "";
            long id = idGenerator.GetId(obj, out newObject);
            return string.Format("ID_{0}", id);
        }

        /// <summary>
        /// Finds the tracked item for a mail without creating one. It returns null for a null or
        /// not-ready mail, and drops a found entry whose own Mail is no longer ready.
        /// </summary>
        private OpenedMailItem getMailFromItems(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            if (mail == null)
                return null;
            if (!Shared.IsReadyEmail(mail))
                return null;
            OpenedMailItem opened_mail = null;
            string mail_id = null;
            try
            {
                bool isNewObj = false;
                string tmp_id = GetObjectId(mail, out isNewObj);

                // The generated id is used when the mail is unsaved or this object was numbered
                // before. For example, a saved mail seen for the first time uses its EntryID, and
                // the same object seen again uses ID_n; the EntryID search below still finds it.
                if ( string.IsNullOrEmpty(mail.EntryID) || ( !string.IsNullOrEmpty(tmp_id) && !isNewObj ) )
                {
                    mail_id = tmp_id;
                }
                else
                    mail_id = mail.EntryID;
            }
            catch(Exception ex) {
                Log.WriteLog(Log.LogLevel.Error, "getMailFromItems#65", Lib.GetDetailException(ex) );
            }
            try
            {
                if (opened_mail == null && !string.IsNullOrEmpty(mail.EntryID))
                {
                    opened_mail = mails.FirstOrDefault(s => s.GetID == mail.EntryID);
                }
                if (opened_mail == null && !String.IsNullOrEmpty(mail_id))
                {
                    opened_mail = mails.FirstOrDefault(s => s.GetID == mail_id);
                }
            }
            catch (Exception)
            {
            }
            if (opened_mail != null && !Shared.IsReadyEmail(opened_mail.Mail))
            {
                mails.RemoveAll(s => s.GetID == mail_id);
                opened_mail = null;
            }
            return opened_mail;
        }

        public OpenedMailItem GetOpenedMail(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            bool newMail = false;

            return GetOpenedMail(mail, out newMail);
        }

        /// <summary>
        /// Appends without a duplicate check and registers the item's mail events.
        /// </summary>
        internal bool AddOpenedMailItem(OpenedMailItem item)
        {
            if (item == null)
                return false;
            this.mails.Add(item);
            item.registerMailEvents();
            return true;
        }
        /// <summary>
        /// Creates a tracked item when none matches. A new item whose id comes out empty is
        /// returned without being added to the list. Mail events are registered again on every
        /// lookup.
        /// </summary>
        public OpenedMailItem GetOpenedMail(Microsoft.Office.Interop.Outlook.MailItem mail, out bool isNewMail)
        {
            OpenedMailItem opened_mail = getMailFromItems(mail);

            isNewMail = false;
            if (opened_mail == null)
            {
                isNewMail = true;
                opened_mail = new OpenedMailItem(mail);
                if ( string.IsNullOrEmpty( opened_mail.GetID ) )
                    return opened_mail;
                mails.Add(opened_mail);
            }
            opened_mail.registerMailEvents();
            return opened_mail;
        }

        /// <summary>
        /// Exact match on GetID; null when nothing is tracked or no id matches.
        /// </summary>
        public OpenedMailItem GetOpenedMail(string entry_id)
        {
            if ( mails == null || mails.Count == 0 )
                return null;
            return mails.FirstOrDefault(s => s.GetID == entry_id);
        }

        /// <summary>
        /// Works only for saved mails with an EntryID; it unregisters the item's events before
        /// dropping it from the list.
        /// </summary>
        public bool RemoveOpenedMail(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            try
            {
                if (mail == null || string.IsNullOrEmpty(mail.EntryID))
                    return false;
            }
            catch
            {
                return false;
            }

            OpenedMailItem op_mail = GetOpenedMail(mail.EntryID);
            if (op_mail == null)
                return false;

            op_mail.unregisterMailEvents();
            this.mails.Remove(op_mail);
            return true;
        }

        /// <summary>
        /// Maps a decrypted copy's id to the id of its original; the first mapping for an id is
        /// kept.
        /// </summary>
        internal bool AddDecryptedEntryID(string entryID, string origEntryID)
        {
            return this.entryIDs.__Add(entryID, origEntryID);
        }
        internal bool RemoveDecryptedEntryID(OpenedMailItem opened)
        {
            if (opened == null)
                return false;
            if (!this.entryIDs.ContainsKey(opened.GetID))
                return false;
            this.entryIDs.Remove(opened.GetID);
            return true;
        }
        internal bool IsDecryptedEntryID(string entryID)
        {
            return this.entryIDs.__IsContains(entryID);
        }

        internal string GetOrigEntryID(string entryID)
        {
            return this.entryIDs.__GetItem(entryID);
        }


        internal bool AddDestroyableItem(string entryId, string destroyId)
        {
            return this.destroyableIds.__Add(entryId, destroyId);
        }

        internal bool IsDestroyableItem(string entryId)
        {
            return this.destroyableIds.__IsContains(entryId);
        }

        internal string GetDestroyId(string entryId)
        {
            return this.destroyableIds.__GetItem(entryId);
        }

        internal void AddConversationIndex(string id)
        {
            this.conversationIndexes.Add(id);
        }

        /// <summary>
        /// Prefix match, so a registered index also covers longer indexes that start with it; id
        /// must not be null.
        /// </summary>
        internal bool IsConversationIndex(string id)
        {
            foreach (string val in conversationIndexes)
            {
                if (id.StartsWith(val))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// __Add returns false for an empty or existing key instead of throwing, and __GetItem returns
    /// null for an empty or missing key.
    /// </summary>
    internal class ListEntryID : Dictionary<string, string>
    {
        internal bool __Add(string entryId, string data)
        {
            if (String.IsNullOrEmpty(entryId))
                return false;
            if (this.ContainsKey(entryId))
                return false;
            this.Add(entryId, data);
            return true;
        }
        internal bool __IsContains(string entryId)
        {
            if (String.IsNullOrEmpty(entryId))
                return false;
            return this.ContainsKey(entryId);
        }
        internal string __GetItem(string entryId)
        {
            if (String.IsNullOrEmpty(entryId))
                return null;
            if (this.ContainsKey(entryId))
                return this[entryId];
            return null;
        }
    }
}
