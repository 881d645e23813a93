/*
 * Tracks one Outlook mail item for the add-in's ribbon: whether it is an opened decrypted copy,
 * which encrypt, destroy and decrypt-limit options are set, and whether the sender and recipients
 * have certificates. The constructor computes an id (EntryID, or a generated object id for unsaved
 * items) and requests a ribbon repaint. It then reads global settings, subscribes to token changes
 * and registers mail events. Each repaint request runs checkEmailStatus, which either copies
 * certificate flags from a per-item cache keyed by the recipient list or starts a background
 * lookup that fills that cache and invalidates the ribbon. Mail event handlers step in when a
 * secured item is saved, opened, deleted or has an attachment read, and CreateFrom maps a ribbon
 * control's context to its tracked item.
 */
namespace MelroNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    using RenroLor;
    using MelroNix.Gui;

    public partial class OpenedMailItem
    {
        internal const int CACHE_STATUS_MS = 250;

        /// <summary>
        /// Null for instances made by the parameterless constructor, which serve as holders of
        /// certificate flags in the status cache; most members check it before use.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.MailItem Mail;
        public bool IsOpenedSecured { get; private set; }
        public bool IsEncryptedSent { get; set; }
        public bool IsButtonEncryptPressed = false;
        public bool IsButtonEncryptManual = false;
        /// <summary>
        /// Set by IsReadMode to the inverse of read mode; ToggleButtonClicked does nothing while it
        /// is false.
        /// </summary>
        public bool ButtonEncryptToggle = false;

        public bool IsButtonSendAndDestroyPressed = false;

        /// <summary>
        /// Set in Mail_BeforeDelete on both the decrypted copy and its original, so the delete
        /// chain there runs once per pair.
        /// </summary>
        public bool Deleted = false;

        /// <summary>
        /// Filled by checkCertificateStatus or copied from the cache. Both this and HasNoCert stay
        /// false until a recipient lookup finishes; after one, HasNoCert is the inverse of HasCert.
        /// </summary>
        public bool HasCert { get; private set; }

        public bool HasNoCert { get; private set; }
        public bool HasSenderCert { get; private set; }

        static bool activationCert = false;
        /// <summary>
        /// True while a background lookup runs; checkEmailStatus reads it to avoid starting a
        /// second lookup when asked to.
        /// </summary>
        bool checkCertificateStatusRunning = false;

        /// <summary>
        /// Reset to false at the start of each checkEmailStatus; stays false while a background
        /// lookup is pending.
        /// </summary>
        public bool IsStatusChecked { get; private set; }

        public bool IsRepainted { get; set; }

        public bool WaitForDelete { get; private set; }
        public event EventHandler OnButtonClicked;

        public bool DecryptTimeUse { get; set; }
        public DateTime DecryptTimeFrom { get; set; }
        public DateTime DecryptTimeTo { get; set; }
        public bool DecryptCountUse { get; set; }
        public int DecryptCount { get; set; }
        public bool DecryptCountForMe { get; set; }

        public bool NoReply { get; set; }
        public bool Destroyable { get; set; }
        public string DestroyId { get; set; }
        public bool ShowDestroyableButton { get; set; }
        public bool CloseWindowUse { get; set; }
        public int CloseWindow { get; set; }
        public bool DeniableMsgUse { get; set; }
        public string DeniableMsg { get; set; }
        public string DeniableMsgAtt { get; set; }
        public int SecurityProfile { get; set; }
        public string VerifySignatureMsg { get; set; }

        /// <summary>
        /// Cached by GetID; an empty value makes GetID compute it again.
        /// </summary>
        private string id;

        /// <summary>
        /// Set together with my_inspector by CreateFrom, from the first ribbon control that
        /// resolves to this item.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.Explorer my_explorer;
        private Microsoft.Office.Interop.Outlook.Inspector my_inspector;

        bool events_inited = false;

        Ribbon ribbon = null;
        /// <summary>
        /// Starts true, is then replaced by the manager's setting, and is cleared once the user
        /// toggles the encrypt button by hand.
        /// </summary>
        public bool SecureEveryMail = true;
        /// <summary>
        /// Sender address filled lazily by updateMailFrom; cleared on an account change so the next
        /// status check reads it again.
        /// </summary>
        string mail_from = null;

        bool ISFAILED_checkRecipients = false;
        DateTime last_check_time = DateTime.MinValue;
        /// <summary>
        /// Addresses already examined by checkRecipients, so each recipient is looked at once per
        /// item.
        /// </summary>
        ListString resolved_recips = new ListString();

        /// <summary>
        /// Certificate flags per recipient list for this item, so repeated repaints with unchanged
        /// recipients skip the certificate service.
        /// </summary>
        checkedCertStatusList cachedCertStatus = new checkedCertStatusList();

        DateTime dt_repainting = DateTime.MinValue;

        /// <summary>
        /// Last SendUsingAccount SMTP address seen by checkAccounts2007; starts null, so the first
        /// address seen counts as a change.
        /// </summary>
        string last_mail_sender = null;

        public OpenedMailItem(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            SecureEveryMail = true;

            Mail = mail;

            id = computeId(mail);

            // Requested before the settings below are read, so a status check it starts sees
            // SecureEveryMail still true.
            TaskRepaintRibbon(makeAlways: true);

            SecureEveryMail = OutlookManager.GetInstance.IsSecureEveryMail;

            this.NoReply = false;
            this.Destroyable = myRenroLor.GetInstance().IsEmailDestroyingEnabled();

            this.ribbon = Globals.WellemexAddIn.ribbon;
            this.SecurityProfile = Globals.WellemexAddIn.securityProfile;
            // Every token property change repaints this item's ribbon state.
            OutlookManager.GetInstance.OnTokenPropertyChanged += GetInstance_OnTokenPropertyChanged;

            this.registerMailEvents();

        }

        /// <summary>
        /// Leaves Mail, id and ribbon unset; checkedCertStatus uses such instances only to carry
        /// the three certificate flags.
        /// </summary>
        internal OpenedMailItem()
        {
        }

        public override string ToString()
        {
            if (Mail == null)
                return "NULL";
            // Debug text with a hash of the id, the encrypt button state, the id and the plain
            // body text from LibDebug.
            return String.Format("Hash={2}, Pressed=[{3}], {0}, Content=[{1}]", GetID, LibDebug.GetPureText(Mail.Body), LibDebug.ComputeDebugHashCode(GetID), IsButtonEncryptPressed);
        }

        /// <summary>
        /// Copies only the destroy settings; encrypt, decrypt-limit and certificate state stay as
        /// they are.
        /// </summary>
        internal void CreateCopy(OpenedMailItem copyFrom)
        {
            if (copyFrom == null)
                return;
            this.Destroyable = copyFrom.Destroyable;
            this.DestroyId = copyFrom.DestroyId;
            this.ShowDestroyableButton = copyFrom.ShowDestroyableButton;
        }

        internal string From
        {
            get
            {
                // Read on each access through GetOpenedMailItemSender, unlike mail_from, which is
                // cached and comes from GetNewMailItemSender.
                return SharedGlobals.GetOpenedMailItemSender(Mail);
            }
        }

        /// <summary>
        /// Looks up the destroy id registered for this item's id, asks myRenroLor to destroy it on
        /// behalf of the sender, then deletes the local item. It returns false when no destroy id
        /// is registered or the service call returns false, and true once the service succeeds,
        /// even if the local Delete throws.
        /// </summary>
        internal bool DestroyThisEmail()
        {
            if (Mail == null)
                return false;
            string destroyId = OpenedMailItems.GetInstance().GetDestroyId(this.GetID);
            if (String.IsNullOrEmpty(destroyId))
                return false;
            string mailFrom = this.From;
            if (!myRenroLor.GetInstance().DestroyEmail(destroyId, mailFrom))
                return false;
            try
            {
                this.Mail.Delete();
            }
            catch { }
            return true;
        }
        /// <summary>
        /// Flips the encrypt button only in compose mode (ButtonEncryptToggle) and turns off
        /// SecureEveryMail so the manual choice is kept, then raises OnButtonClicked. Returns false
        /// without changes otherwise.
        /// </summary>
        internal bool ToggleButtonClicked()
        {
            if (!this.ButtonEncryptToggle)
                return false;
            SecureEveryMail = false;
            this.IsButtonEncryptPressed = !this.IsButtonEncryptPressed;
            if (this.OnButtonClicked != null)
                this.OnButtonClicked.Invoke(this, EventArgs.Empty);
            return true;
        }
        public bool IsWellemexSecured()
        {
            if (Mail == null)
                return false;
            // Items in the Outbox count as not secured even when Shared.IsEncrypted would report
            // them encrypted.
            if (SharedGlobals.IsOutboxFolder(Mail))
                return false;
            return Shared.IsEncrypted(Mail);
        }
        /// <summary>
        /// Matches by prefix against the registered conversation indexes, so an index "X1"
        /// registered for a thread also matches a later item whose index is "X1Y2".
        /// </summary>
        public bool IsEncryptedThread()
        {
            if (Mail == null || String.IsNullOrEmpty(Mail.ConversationIndex))
                return false;
            return OpenedMailItems.GetInstance().IsConversationIndex(Mail.ConversationIndex);
        }

        public string GetID
        {
            get
            {
                // Recomputed while empty, so an item whose id could not be computed keeps retrying
                // on each access.
                if (String.IsNullOrEmpty(id))
                    id = computeId(this.Mail);
                return id;
            }
        }

        public int GetMailBodyHash
        {
            get
            {
                // -1 stands for no mail, an empty body or a failed read of the body.
                int hash_code = -1;
                try
                {
                    if (this.Mail == null)
                        return hash_code;
                    if (String.IsNullOrEmpty(this.Mail.Body))
                        return hash_code;
                    hash_code = Mail.Body.GetHashCode();
                }
                catch { }
                return hash_code;
            }
        }

        /// <summary>
        /// Saved items use their EntryID. Unsaved ones have an empty EntryID and get an id of the
        /// form ID_n from the shared ObjectIDGenerator. Since GetID caches the result, an item
        /// first seen unsaved keeps its ID_n id after Outlook gives it an EntryID. Any exception
        /// yields an empty id.
        /// </summary>
        internal string computeId(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            if (mail == null)
                return String.Empty;
            string mail_id = String.Empty;
            try
            {
                if (string.IsNullOrEmpty(mail.EntryID))
                {
                    bool isNewObject = false;
                    mail_id = OpenedMailItems.GetInstance().GetObjectId(this.Mail, out isNewObject);
                }
                else
                {
                    mail_id = mail.EntryID;
                }
            }
            catch
            {
                mail_id = String.Empty;
            }
            return mail_id;
        }

        /// <summary>
        /// Records each recipient address not seen before into resolved_recips. If the COM calls
        /// throw, the loop stops and ISFAILED_checkRecipients is set.
        /// </summary>
        internal void checkRecipients(Microsoft.Office.Interop.Outlook.MailItem mi)
        {
            if (mi == null)
                return;
            if (mi.Recipients == null || mi.Recipients.Count == 0)
                return;
            try
            {
                int ok = 0, bad = 0;
                int count = mi.Recipients.Count;
                string address = null;
                for (int m = 0; m < count; m++)
                {
                    // The Outlook Recipients collection is 1-based, so m + 1 walks indexes 1 to
                    // count.
                    address = mi.Recipients[m + 1].AddressEntry.Address;
                    if (!this.resolved_recips.Contains(address))
                    {
                        if (mi.Recipients[m + 1].Resolved)
                        {
                            ++ok;
                        }
                        else
                        {
                            ++bad;
                        }
                        this.resolved_recips.Add(address);
                    }
                }
            }
            catch (Exception)
            {
                ISFAILED_checkRecipients = true;
            }
        } //checkRecipients 

        /// <summary>
        /// Decides certificate flags for the current sender and recipients. It stops early, marking
        /// the status checked, when the item can't be read, is in read mode, or the token is not
        /// connected. Otherwise a cache hit for the recipient list copies the flags. A cache miss
        /// with fullUpdate starts a background lookup and leaves IsStatusChecked false. With
        /// checkIfTestingNow, no new lookup starts while one is running.
        /// </summary>
        internal void checkEmailStatus(bool fullUpdate = true, bool checkIfTestingNow = false)
        {
            this.IsStatusChecked = false;
            try
            {
                //sent
                bool ok = Mail.Sent;
            }
            catch (Exception)
            {
                this.IsStatusChecked = true;
                return;
            }
            if (isReadModeByMail(Mail) || Mail == null)
            {
                this.IsStatusChecked = true;
                return;
            }
            if (!myRenroLor.GetInstance().TokenConnected())
            {
                this.IsStatusChecked = true;
                return;
            }

            this.updateMailFrom();

            // This address list is both the cache key and the input to the background lookup.
            ListString recipientsAddress = Shared.GetSMTPAddressForRecipients(Mail, -1);

            if (!this.cachedCertStatus.UpdateOpenedMailData(recipientsAddress, this))
            {
                if (fullUpdate)
                {
                    if (checkIfTestingNow)
                    {
                        if (checkCertificateStatusRunning)
                            return;
                    }

                    // Runs on a thread-pool thread; checkCertificateStatus sets IsStatusChecked
                    // and repaints when it finishes.
                    Task.Factory.StartNew(() =>
                    {
                        checkCertificateStatus(recipientsAddress);
                    });
                    return;
                }
                else
                    this.IsStatusChecked = true;
            }
            this.IsStatusChecked = true;

        } //checkEmailStatus 

        void updateMailFrom()
        {
            if (!string.IsNullOrEmpty(this.mail_from))
                return;
            this.mail_from = SharedGlobals.GetNewMailItemSender(Mail);
        }

        /// <summary>
        /// Asks the certificate service about the sender first. Without a sender certificate,
        /// recipients are not queried: HasCert and HasNoCert keep their values and are cached with
        /// the sender flag. Otherwise the ribbon is repainted so the sender state shows early.
        /// Recipients are then queried as one comma-joined string, for example a@x and b@y become
        /// "a@x,b@y". A count above zero sets HasCert, and the result is cached and repainted
        /// again.
        /// </summary>
        void checkCertificateStatus(ListString recipientsAddress)
        {
            checkCertificateStatusRunning = true;
            this.HasSenderCert = myRenroLor.GetInstance().__HasSenderCert(mail_from, false) > 0;

            if (!this.HasSenderCert)
            {
                IsStatusChecked = true;
                cachedCertStatus.UpdateInList(recipientsAddress, this);
                checkCertificateStatusRunning = false;
                return;
            }

            // The repaint goes through the item registered for this Mail in OpenedMailItems, which
            // GetOpenedMail creates when none exists.
            OpenedMailItem opened = OpenedMailItems.GetInstance().GetOpenedMail(this.Mail);
            if (opened != null)
                opened.RepaintRibbon();

            string recips = String.Join( ",", recipientsAddress);

            HasCert = myRenroLor.GetInstance().__HasCert(recips, false) > 0;
            HasNoCert = !HasCert;

            cachedCertStatus.UpdateInList(recipientsAddress, this);
            IsStatusChecked = true;
            checkCertificateStatusRunning = false;

            if (opened != null)
                opened.RepaintRibbon();
        }

        internal void ResetMailFrom()
        {
            this.mail_from = null;
        }
        /// <summary>
        /// Reads whether this id is a registered decrypted copy and repaints only when that state
        /// changes.
        /// </summary>
        internal void CheckSecuredOpened()
        {
            bool was_opened = this.IsOpenedSecured;
            IsOpenedSecured = OpenedMailItems.GetInstance().IsDecryptedEntryID(GetID);
            if (was_opened != this.IsOpenedSecured)
            {
                TaskRepaintRibbon(makeAlways: true);
            }
        }

        internal void CheckDestroyableEmail()
        {
        }

        private void Mail_BeforeCheckNames(ref Boolean Cancel)
        {
        }

        private void Mail_BeforeAttachmentSave(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref Boolean Cancel)
        {
        }

        /// <summary>
        /// Returns true when the attachment is handled here, which makes Mail_BeforeAttachmentRead
        /// cancel Outlook's own read. A secured-mail payload attachment (current or old name) opens
        /// the item through Mail_Open. An .mtk file is saved to the temp folder and passed to the
        /// external client with --decrypt; it still returns true if saving or launching fails,
        /// after logging. Other attachments, or an exception, return false.
        /// </summary>
        private bool attachmentRead(Microsoft.Office.Interop.Outlook.Attachment att)
        {
            try
            {
                if (att == null || String.IsNullOrEmpty(att.FileName))
                    return false;

                if (att.FileName == Constants.mailAttachmentName || att.FileName == Constants.mailAttachmentOldName)
                {
                    bool cancel = false;
                    this.Mail_Open(ref cancel);
                    return true;
                }

                if (Lib.HasExtension(att.FileName, ".mtk")) //process wellemex packed
                {
                    string tmp_folder = "?";
                    try {
                        tmp_folder = Constants.GetTempFolder();
                        string tmp_file = System.IO.Path.Combine(tmp_folder, System.IO.Path.GetFileName(att.FileName));
                        att.SaveAsFile(tmp_file);

                        // The path is quoted so spaces survive: a file "x y.mtk" gives "\"<temp>\x
                        // y.mtk\" --decrypt".
                        string cmd_line = string.Format("\"{0}\" {1}", tmp_file, "--decrypt");

                        myRenroLor.GetInstance().RunWellemexClient(cmd_line);
                    }
                    catch ( Exception ex ) {
                        Log.WriteLog(Log.LogLevel.Error, "attachmentRead#489", "ATT_FILENAME=[{0}], FOLDER=[{1}], EX={2}", att.FileName, tmp_folder, Lib.GetDetailException(ex) );
                    }
                    return true;
                }

            }
            catch(Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("attachmentRead#424", ex);
                return false;
            }
            return false;
        }
        private void Mail_AttachmentRead(Microsoft.Office.Interop.Outlook.Attachment Attachment)
        {
        }
        private void Mail_BeforeAttachmentRead(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref Boolean Cancel)
        {
            if (!this.attachmentRead(Attachment))
                return;
            Cancel = true;
        }
        private void Mail_BeforeAttachmentPreview(Microsoft.Office.Interop.Outlook.Attachment Attachment, ref Boolean Cancel)
        {
        }

        private void Mail_BeforeAutoSave(ref Boolean Cancel)
        {
            // Blocks Outlook's automatic draft save while encryption is selected for this item.
            if (IsButtonEncryptPressed)
            {
                Cancel = true;
            }
        }

        /// <summary>
        /// Marks an item that is sent but not saved as waiting for delete; a COM exception leaves
        /// WaitForDelete as it was.
        /// </summary>
        private void Mail_Write_2007(ref bool Cancel)
        {
            if (Mail == null)
                return;


            try
            {
                if (Mail.Sent && !Mail.Saved)
                {
                    this.WaitForDelete = true;
                }
                else
                {
                    this.WaitForDelete = false;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// When SharedGlobals.IsOutlook2007 is set, only WaitForDelete is tracked and the save goes
        /// ahead. Otherwise a save is cancelled with a message while encryption is pressed. Saves
        /// made during the add-in's own send, or after the item was sent encrypted, still go
        /// through.
        /// </summary>
        private void Mail_Write(ref Boolean Cancel)
        {
            if (SharedGlobals.IsOutlook2007)
            {
                Mail_Write_2007(ref Cancel);
                return;
            }
            if (IsButtonEncryptPressed && !Globals.WellemexAddIn.isSendingNow && !IsEncryptedSent)
            {
                Cancel = true;
                LibGui.ShowInfoNoWnd(Langs.GetQtText("cannot_be_saved_to_drafts"));
            }
        }

        /// <summary>
        /// Secured items open through SharedGlobals.OpenEncryptedMail and Outlook's own open is
        /// cancelled; the ribbon is repainted either way.
        /// </summary>
        private void Mail_Open(ref Boolean Cancel)
        {
            if (IsWellemexSecured())
            {
                SharedGlobals.OpenEncryptedMail(this, true, "Mail_Open#464");
                Cancel = true;
            }
            TaskRepaintRibbon(makeAlways: true);
        }

        /// <summary>
        /// Deleting a decrypted copy deletes the original encrypted item it was made from, found
        /// via GetOrigEntryID. It then cancels the copy's own delete and closes the active
        /// inspector, discarding changes. Without an original entry or its mail the delete proceeds
        /// normally; exceptions are logged and the delete proceeds.
        /// </summary>
        private void Mail_BeforeDelete(object Item, ref Boolean Cancel)
        {
            OpenedMailItem openedItem = OpenedMailItems.GetInstance().GetOpenedMail(Item as Microsoft.Office.Interop.Outlook.MailItem);
            // GetOpenedMail creates an entry when none exists, but gives null for an item that is
            // not a mail or not ready; such an item is deleted as it is.
            if (openedItem != null && openedItem.IsOpenedSecured)
            {
                if (!openedItem.Deleted)
                {
                    try
                    {
                        string orig_entry_id = OpenedMailItems.GetInstance().GetOrigEntryID(this.GetID);
                        if (!string.IsNullOrEmpty(orig_entry_id))
                        {
                            OpenedMailItem origMail = OpenedMailItems.GetInstance().GetOpenedMail(orig_entry_id);
                            if ( origMail != null )
                            {
                                if (origMail.Mail != null)
                                {
                                    // Both flags are set before the delete call, so a repeated
                                    // BeforeDelete for either item skips this branch.
                                    openedItem.Deleted = true;
                                    origMail.Deleted = true;
                                    origMail.Mail.Delete();
                                    Cancel = true;
                                    (Globals.WellemexAddIn.Application.ActiveInspector() as Microsoft.Office.Interop.Outlook._Inspector).Close(Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard);
                                }
                            }
                        }
                    }
                    catch(Exception ex) {
                        Log.WriteLog(Log.LogLevel.Error, "Mail_BeforeDelete#841", Lib.GetDetailException(ex));
                    }
                }
            }
        }

        private void GetInstance_OnTokenPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TaskRepaintRibbon(makeAlways: true);
        }

        /// <summary>
        /// An account change drops the cached sender and every cached certificate result, since the
        /// sender flag is part of each cache entry. Any other accepted property records new
        /// recipients and requests a repaint. It then invalidates the ribbon of the item registered
        /// for this Mail and recomputes the encrypt button state; the returned value is not used
        /// here.
        /// </summary>
        private void Mail_PropertyChange(string name)
        {
            if (Shared.IsPropertyChanged(name))
            {
                // Compared case-insensitively, so the lowercase name passed by checkAccounts2007
                // also matches.
                if (name.ToLower().Equals("sendusingaccount"))
                {
                    this.mail_from = null;
                    lock (cachedCertStatus)
                        cachedCertStatus.Clear();
                    // makeAlways false means the repaint happens only while the add-in's
                    // refreshRibbon flag is set.
                    this.TaskRepaintRibbon(makeAlways: false);
                }
                else
                {
                    this.checkRecipients(Mail);
                    this.TaskRepaintRibbon(makeAlways: false);
                    OpenedMailItem opened = OpenedMailItems.GetInstance().GetOpenedMail((Microsoft.Office.Interop.Outlook.MailItem)Mail);
                    if (opened != null)
                    {
                        opened.RepaintRibbon();
                        RibbonStatus.Get_EncryptButton_GetPressed(opened, is_read_mode: false);
                    }
                }
            }
        }

        /// <summary>
        /// Outbox items are never repainted. Otherwise, when refreshRibbon or makeAlways is set, it
        /// runs a full status check and queues this item with OutlookManager for repainting.
        /// </summary>
        internal void TaskRepaintRibbon(bool makeAlways = false, bool checkIfTestingNow = false)
        {
            if (SharedGlobals.IsOutboxFolder(Mail))
                return;
            if (Globals.WellemexAddIn.refreshRibbon | makeAlways)
            {
                this.checkEmailStatus(fullUpdate: true, checkIfTestingNow: checkIfTestingNow);
                OutlookManager.GetInstance.AddOpenedMailToRepaint(this);
            }
        }

        /// <summary>
        /// When SharedGlobals.IsOutlook2007 is set, it detects a change of sending account by
        /// comparing SMTP addresses and replays it as a sendusingaccount property change. The first
        /// call with a non-null address always counts as a change.
        /// </summary>
        internal void checkAccounts2007()
        {
            if (!SharedGlobals.IsOutlook2007)
                return;
            if (Mail == null || Mail.SendUsingAccount == null)
                return;
            try
            {
                if (Mail.SendUsingAccount.SmtpAddress != last_mail_sender)
                {
                    last_mail_sender = Mail.SendUsingAccount.SmtpAddress;
                    this.Mail_PropertyChange("sendusingaccount");
                }
            }
            catch { }
        }

        internal void RepaintRibbon()
        {
            ribbon.Invalidate();
        }

        /// <summary>
        /// A context that is not an Inspector, such as an Explorer, counts as read mode, as does an
        /// inspector whose item is sent or not a mail. The result also sets ButtonEncryptToggle to
        /// its inverse; a null control returns false and leaves the toggle alone.
        /// </summary>
        public bool IsReadMode(Microsoft.Office.Core.IRibbonControl control)
        {
            bool readmode_flag = false;
            if (control == null)
                return false;
            Microsoft.Office.Interop.Outlook.Inspector insp = control.Context as Microsoft.Office.Interop.Outlook.Inspector;
            if (insp != null)
            {
                readmode_flag = isReadModeByMail(insp.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem);
            }
            else
                readmode_flag = true;
            this.ButtonEncryptToggle = !readmode_flag;
            return readmode_flag;
        }

        internal static bool isReadModeByMail(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            if (mail == null)
                return true;
            // A null mail and any case Shared.IsMailSent can't decide (fallback true) are treated
            // as read mode.
            return Shared.IsMailSent(mail, defaultValue: true);
        }

        /// <summary>
        /// Resolves the mail from the control's inspector or explorer, preferring the inspector,
        /// and gets or creates its tracked item. The window references are attached only while both
        /// are unset, so later controls from other windows don't replace them.
        /// </summary>
        public static OpenedMailItem CreateFrom(Microsoft.Office.Core.IRibbonControl control, bool checkActivationEmail = false)
        {
            Microsoft.Office.Interop.Outlook.Explorer exp = control.Context as Microsoft.Office.Interop.Outlook.Explorer;
            Microsoft.Office.Interop.Outlook.Inspector insp = control.Context as Microsoft.Office.Interop.Outlook.Inspector;
            Microsoft.Office.Interop.Outlook.MailItem mail = Shared.GetMailFrom(insp, exp, explorerPriority: false);
            OpenedMailItem item = OpenedMailItems.GetInstance().GetOpenedMail(mail);
            if (item == null)
                return item;
            if (item.my_explorer == null && item.my_inspector == null)
            {
                item.my_explorer = exp;
                item.my_inspector = insp;
            }
            return item;
        }
        /// <summary>
        /// Snapshot of the three certificate flags for one recipient list, keyed by its string
        /// code. Because it is a struct, a failed FirstOrDefault returns a default value whose
        /// MailData is null.
        /// </summary>
        private struct checkedCertStatus
        {
            internal checkedCertStatus(ListString recips, OpenedMailItem openedMail) : this()
            {
                this.Recipients = recips.GetStringCode();
                this.MailData = new OpenedMailItem();
                this.LastUpdate = DateTime.Now;
                this.MailData.HasCert = openedMail.HasCert;
                this.MailData.HasNoCert = openedMail.HasNoCert;
                this.MailData.HasSenderCert = openedMail.HasSenderCert;
            }
            internal string Recipients;
            internal OpenedMailItem MailData;
            internal DateTime LastUpdate;
            public override string ToString()
            {
                return String.Format("[{0}] Updated={1}", this.Recipients, this.LastUpdate);
            }
        }
        // Background certificate checks write it while the UI thread reads and clears it: each
        // use holds its lock.
        private class checkedCertStatusList : List<checkedCertStatus>
        {
            /// <summary>
            /// Replaces the entry with the same recipient code or appends a new one. Synchronized
            /// locks this list instance, the same lock Mail_PropertyChange takes before clearing.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            internal bool UpdateInList(ListString recips, OpenedMailItem opened)
            {
                if (opened == null)
                    return false;
                int foundIn = -1;
                string rcode = recips.GetStringCode();
                for (int m = 0; m < this.Count; m++)
                {
                    if (m >= this.Count)
                        break;
                    if (this[m].Recipients != rcode)
                        continue;
                    foundIn = m;
                    break;
                }
                checkedCertStatus creC = new checkedCertStatus(recips, opened);

                if (foundIn >= 0)
                    this[foundIn] = creC;
                else
                    this.Add(creC);
                return true;
            }
            /// <summary>
            /// Copies cached flags onto opened and returns true on a hit. A miss returns a default
            /// struct with null MailData, so the null check reports it; found is false only when
            /// the lookup throws.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            internal bool UpdateOpenedMailData(ListString recips, OpenedMailItem opened)
            {
                if (opened == null)
                    return false;
                checkedCertStatus cached_data = new checkedCertStatus();
                bool found = false;
                try {
                    string code = recips.GetStringCode();
                    cached_data = this.FirstOrDefault(s => s.Recipients == code);
                    found = true;
                }
                catch { }
                if (!found)
                    return false;
                OpenedMailItem copy = cached_data.MailData;
                if (copy == null)
                    return false;
                opened.HasCert = copy.HasCert;
                opened.HasNoCert = copy.HasNoCert;
                opened.HasSenderCert = copy.HasSenderCert;
                return true;
            }
        }
    }
}
