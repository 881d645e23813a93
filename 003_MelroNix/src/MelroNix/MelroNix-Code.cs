/*
 * Ties the add-in to Outlook. OutlookManager subscribes to explorer selection, new-inspector,
 * item-send and search-result events. It drives two WinForms timers: one polls the selected mail
 * and checks open inspectors, the other flushes queued ribbon repaints. The constructor only wires
 * events and timers; Init then creates the Redemption session, purges empty drafts, schedules a
 * daily temp cleanup and starts the timers, and StartInspectorManaging switches on the per-second
 * inspector checks. Selection changes flow through checkSelectedMail into OnMailSelected, and
 * token changes run on the main thread via mt_caller before fanning out to three events.
 * RibbonResource picks and loads the ribbon XML embedded in the assembly for a ribbon id.
 */
using Redemption;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using RenroLor;
using MelroNix.Gui;
using MelroNix.Searching;
using Microsoft.Office.Tools.Ribbon;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroNix
{
    public class OutlookManager : IDisposable
    {
        /// <summary>
        /// Explorer active at construction; its SelectionChange is hooked and it is handed to
        /// Shared.GetMailFrom on every selection lookup.
        /// </summary>
        private global::Microsoft.Office.Interop.Outlook.Explorer explorer;
      
        /// <summary>
        /// Inspector collection whose NewInspector is hooked and which inspectorManaging walks on
        /// each throttled pass.
        /// </summary>
        private global::Microsoft.Office.Interop.Outlook.Inspectors inspectors;
     
        /// <summary>
        /// Session created in Init and returned by GetRdoSession(false); null before Init or when
        /// creation failed.
        /// </summary>
        private Redemption.RDOSession rdoSession;
        /// <summary>
        /// MAPIOBJECT of Outlook's session, captured once and assigned to every RDO session created
        /// here so each attaches to Outlook's MAPI session.
        /// </summary>
        private object mapiObject;
        private SearchEngineApp searchApp;
        /// <summary>
        /// 500 ms UI-thread timer that polls the selection, runs inspector checks and saves the
        /// toolbar position.
        /// </summary>
        private System.Windows.Forms.Timer timerTest;
        private System.Windows.Forms.Timer timerRibbonRepaint;
        /// <summary>
        /// Cleared by CheckMailSelected during an explicit check so the polling tick skips
        /// checkSelectedMail meanwhile.
        /// </summary>
        private bool timerTestRunning;
        /// <summary>
        /// False until StartInspectorManaging; while false, timer ticks never run
        /// inspectorManaging.
        /// </summary>
        private bool timerInspecterEnabled;
        /// <summary>
        /// Mails already hooked for Open and ReadComplete; checked before subscribing so a mail
        /// gets each handler once.
        /// </summary>
        private List<global::Microsoft.Office.Interop.Outlook.MailItem> openedMails;
        /// <summary>
        /// EntryID of the last reported selection, null when nothing was selected; a tick raises
        /// OnMailSelected only when this differs.
        /// </summary>
        private string lastEntryId;
        private MainThreadCaller mt_caller;
        /// <summary>
        /// Reentrancy flag for checkInspector; set after the mail check and cleared on every later
        /// exit path.
        /// </summary>
        private bool new_inspector_running;
        /// <summary>
        /// Timestamp throttling inspectorManaging to once per 1000 ms.
        /// </summary>
        private DateTime dt_check_Inspector;
        private bool resendMails_running;
        private DateTime dt_resendMails;
        private DateTime dt_checkToolbarPosition;
        private int loggedExcInResend;
        /// <summary>
        /// Managed id of the constructing thread; Token_OnPasswordRequired compares against it to
        /// decide whether to marshal.
        /// </summary>
        private int threadId;
        /// <summary>
        /// Thread-pool timer, so removeAndCreateTempFolder runs off the UI thread when fired by it.
        /// </summary>
        private System.Threading.Timer deleteTempTimer;
        /// <summary>
        /// Ids passed to mt_caller.CallThisEvent and dispatched by call_mainthread_event.
        /// </summary>
        private const string CALLEVENT_Token = "token";
        private const string CALLEVENT_InspectorClose = "inspector_close";
        private const string CALLEVENT_Login = "login_window";
        /// <summary>
        /// Raised with the selected MailItem as sender, which may be null.
        /// </summary>
        public event EventHandler OnMailSelected;
        public event EventHandler OnRepaintRibbon;
        public event PropertyChangedEventHandler OnTokenPropertyChanged; 

        /// <summary>
        /// Created by the add-in's Startup, after the ribbon exists and before any OpenedMailItem.
        /// </summary>
        public OutlookManager()
        {
            // Set first so code reached from the handlers below can already use the static
            // instance.
            GetInstance = this;
            Outlook.Application application = Globals.WellemexAddIn.Application;
            explorer = application.ActiveExplorer();
            inspectors = application.Inspectors;
            mapiObject = application.Session.MAPIOBJECT;
            openedMails = new List<Outlook.MailItem>();

            timerTest = new System.Windows.Forms.Timer() { Interval = 500 };
            timerTest.Tick += timerTest_Elapsed;
            // The repaint queue is flushed at the same interval as OpenedMailItem.CACHE_STATUS_MS.
            timerRibbonRepaint = new System.Windows.Forms.Timer() { Interval = OpenedMailItem.CACHE_STATUS_MS };
            timerRibbonRepaint.Tick += timerRibbonRepaint_Tick;
            // Ids posted through CallThisEvent arrive back in call_mainthread_event.
            mt_caller = new MainThreadCaller() { CallEvent = call_mainthread_event };
            threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            ((Outlook.ExplorerEvents_10_Event)explorer).SelectionChange += explorer_SelectionChange;
            inspectors.NewInspector += inspectors_NewInspector;
            // Sending is handled by the static MailSend.Application_ItemSend, not by this
            // instance.
            application.ItemSend += MailSend.Application_ItemSend;
            searchApp = SearchEngineApp.Instance;
            searchApp.OnEmailSelected += SearchApp_OnEmailSelected;
            // This handler invalidates the whole ribbon, so OnRepaintRibbon has at least one
            // subscriber from construction on.
            OnRepaintRibbon += (sender, e) => Globals.WellemexAddIn.ribbon.Invalidate();
        }

        #region Properties
        public bool IsSecureEveryMail
        {
            get { return WellemexRegistry.IsSecureEveryMail(); }
        }

        internal static OutlookManager GetInstance
        {
            get;
            private set;
        }
        /// <summary>
        /// With createNewInstance the caller gets a fresh, unstored session it owns; otherwise the
        /// shared one from Init, possibly null.
        /// </summary>
        public Redemption.RDOSession GetRdoSession(bool createNewInstance = false)
        {
            if (createNewInstance == true)
            {
                return createRdoSession();
            }
            return rdoSession;
        }
        #endregion
        
        private string tcaller_test()
        {
            return "test";
        }
        /// <summary>
        /// Handles a search hit. The sender must be a FoundItem; its entry id is resolved in the
        /// MAPI namespace, and a non-mail item ends here. Items with IsWellemexEmail go through
        /// SharedGlobals.OpenEncryptedMail with their OpenedMailItem, others are simply displayed.
        /// </summary>
        private void SearchApp_OnEmailSelected(object sender, EventArgs e)
        {
            var found = sender as FoundItem;
            if (found == null) return;

            Outlook.MailItem omail = Globals.WellemexAddIn.Application.GetNamespace("MAPI").GetItemFromID(found.EmailEntryId) as Outlook.MailItem;
            if (omail == null) return;

            if (found.IsWellemexEmail == true)
            {
                OpenedMailItem opened = OpenedMailItems.GetInstance().GetOpenedMail(omail);
                SharedGlobals.OpenEncryptedMail(opened, false, "SearchApp_OnEmailSelected#89");
            }
            else
            {
                omail.Display();
            }         
        }
        /// <summary>
        /// Stops both UI timers first so no tick runs during teardown, then runs the temp cleanup
        /// once synchronously before disposing its timer. Ends with a forced collection and a wait
        /// for pending finalizers.
        /// </summary>
        public void Dispose()
        {
            if (mt_caller != null)
            {
                mt_caller.Dispose();
            }
            if (timerTest != null)
            {
                this.timerTest.Stop();
                this.timerTest.Dispose();
            }
            if (timerRibbonRepaint != null)
            {
                this.timerRibbonRepaint.Stop();
                this.timerRibbonRepaint.Dispose();
            }
            removeAndCreateTempFolder(null);
            if (deleteTempTimer != null)
            {
                deleteTempTimer.Dispose();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Must follow the constructor; polling does not start before this. Returns true whatever
        /// happens, and rdoSession may still be null because creation failures are only logged.
        /// </summary>
        public bool Init()
        {
            rdoSession = createRdoSession();
            // Draft purge uses its own new session, not the one just stored.
            removingDrafts();
            if (deleteTempTimer == null)
            {
                // First cleanup fires one second after Init, then once a day; the null check keeps
                // repeated Init calls from adding timers.
                deleteTempTimer = new System.Threading.Timer(new System.Threading.TimerCallback(removeAndCreateTempFolder), null, TimeSpan.FromSeconds(1), TimeSpan.FromDays(1.0));
            }
            
            this.timerTest.Start();
            this.timerRibbonRepaint.Start();
            this.timerTestRunning = true;         
            return true;
        }        
        /// <summary>
        /// Kept apart from Init so inspector checks start only when the caller asks; the flag is
        /// read on every timer tick.
        /// </summary>
        public void StartInspectorManaging()
        {
            timerInspecterEnabled = true;
        }
        /// <summary>
        /// Runs on the main thread for ids posted through mt_caller; ids without a case are
        /// ignored.
        /// </summary>
        private void call_mainthread_event(string id)
        {
            switch (id)
            {
                case CALLEVENT_Token:
                    call_token_PropertyChanged(null, null);
                    break;
                case CALLEVENT_Login:
                    TokenHelper.EnterTokenPassword("");
                    break;
            }
        }
        /// <summary>
        /// Prompts directly on the constructing thread; from any other thread it posts the login id
        /// so the prompt opens on the main thread.
        /// </summary>
        private void Token_OnPasswordRequired(object sender, EventArgs e)
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == this.threadId)
            {
                TokenHelper.EnterTokenPassword("");
            }
            else
            {
                mt_caller.CallThisEvent(CALLEVENT_Login);
            }
        }
        /// <summary>
        /// Notifies token listeners, then re-raises OnMailSelected for the current selection (null
        /// resolves through getSelectedMail), then repaints the ribbon, in that order.
        /// </summary>
        private void call_token_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OnTokenPropertyChanged != null)
            {
                OnTokenPropertyChanged(sender, e);
            }
            callMailSelected(null);
            callRepaintRibbon(null);
        }
        /// <summary>
        /// Does not run handlers itself; it posts the token id so call_token_PropertyChanged runs
        /// via call_mainthread_event.
        /// </summary>
        internal void UpdateMainRibbon()
        {
            mt_caller.CallThisEvent(OutlookManager.CALLEVENT_Token);
        }
        /// <summary>
        /// Expects a non-empty WellemexExceptions collection as sender; anything else is ignored.
        /// Shows a generic encryption error, then refreshes the selection event.
        /// </summary>
        private void token_OnConnectedTokenError(object sender, EventArgs e)
        {
            WellemexExceptions talkExceptions = sender as WellemexExceptions;
            if (talkExceptions == null || talkExceptions.Count == 0) return;

            LibGui.ShowErrorNoWnd(Langs.GetQtText("err_encrypt"), Langs.GetQtText("error"));

            callMailSelected(null);
        }

        // Create new session
        private RDOSession createRdoSession()
        {
            RDOSession ses = null;
            try
            {
                string dllPath = WellemexRegistry.GetInstallPath();

                // Loading of right bit version of ol lib
                RedemptionLoader.DllLocation64Bit = System.IO.Path.Combine(dllPath, "OutlookLib64.dll");
                RedemptionLoader.DllLocation32Bit = System.IO.Path.Combine(dllPath, "OutlookLib.dll");

                // Any exception is logged and null returned, so callers must check the session.
                ses = RedemptionLoader.new_RDOSession();
                ses.MAPIOBJECT = mapiObject;
            }
            catch (System.Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("CreateRdoSession#97", ex);
            }
            return ses;
        }
        /// <summary>
        /// The state parameter exists only to match TimerCallback and is ignored; Dispose passes
        /// null. Recreates the temp folder if missing, clears it, then deletes matching files under
        /// the Outlook content cache. Any exception is logged, for example DirectoryInfo.GetFiles
        /// throwing when the cache folder does not exist.
        /// </summary>
        private void removeAndCreateTempFolder(object state)
        {
            string tempDir;
            string tempDirFiles;

            try
            {
                tempDir = Constants.GetTempFolder(null);
                tempDirFiles = Constants.GetCommonTempFolder("files", false);
                if (!System.IO.Directory.Exists(tempDir))
                {
                    System.IO.Directory.CreateDirectory(tempDir);
                }
                myRenroLor.GetInstance().ClearTempFolder(tempDir, tempDirFiles);

                // Delete temp mail files in the Outlook content cache
                System.IO.DirectoryInfo dir2007 = new System.IO.DirectoryInfo(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache), "Content.Outlook"));
                removeWellemexTempFiles(dir2007);

            }
            catch (System.Exception ex)
            {
                RenroLor.myRenroLor.GetInstance().LogWrite("OutlookManager:removeAndCreateTempFolder#102", ex);
            }
        }

        /// <summary>
        /// Depth-first over a folder tree. A file is deleted when the last four characters of its
        /// name equal ".mtm", compared case-sensitively. A failed delete is skipped so the rest
        /// continue, while a listing failure propagates to the caller.
        /// </summary>
        private static void removeWellemexTempFiles(System.IO.DirectoryInfo directory)
        {
            foreach (System.IO.FileInfo wellemexFile in directory.GetFiles())
            {
                if (wellemexFile.Name.Right(4) == ".mtm")
                {
                    try
                    {
                        wellemexFile.Delete();
                    }
                    catch { }
                }
            }
            foreach (DirectoryInfo d in directory.GetDirectories())
            {
                removeWellemexTempFiles(d);
            }
        }
        /// <summary>
        /// Lazily created queue of opened mails awaiting a ribbon repaint, flushed by
        /// timerRibbonRepaint_Tick.
        /// </summary>
        OpenedMailList mails_to_repaint;
        /// <summary>
        /// Returns false for null or for an item already queued by ContainsById, true when newly
        /// queued.
        /// </summary>
        internal bool AddOpenedMailToRepaint(OpenedMailItem opened)
        {
            if (opened == null) return false;
            if (mails_to_repaint == null) mails_to_repaint = new OpenedMailList();

            if (mails_to_repaint.ContainsById(opened) == true) return false;

            mails_to_repaint.Add(opened);
            return true;
        }

        /// <summary>
        /// Repaints only items whose status is checked; the rest stay queued for a later tick.
        /// Example: queue [A checked, B unchecked] repaints A and leaves [B]. If an exception
        /// interrupts the loop, RemoveAll is skipped and the whole queue is retried next tick.
        /// </summary>
        private void timerRibbonRepaint_Tick(object sender, EventArgs e)
        {
            if (mails_to_repaint == null || mails_to_repaint.Count == 0) return;

            try
            {
                OpenedMailItem opflow = null;
                for (int i = 0; i < mails_to_repaint.Count; i++)
                {
                    opflow = mails_to_repaint[i];
                    if (opflow != null)
                    {
                        // Reset first so an item repainted earlier but no longer checked is not
                        // removed below.
                        opflow.IsRepainted = false;
                        if (opflow.IsStatusChecked == true)
                        {
                            opflow.RepaintRibbon();
                            opflow.IsRepainted = true;
                        }
                    }
                }
                mails_to_repaint.RemoveAll(s => s.IsRepainted == true);
            }
            catch (System.Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("timerRibbonRepaint_Tick#435", ex);
            }
        }

        /// <summary>
        /// Every 500 ms: polls the selection unless an explicit check is running, runs inspector
        /// checks at most every 1000 ms once enabled, and saves the toolbar position at most every
        /// 2000 ms.
        /// </summary>
        private void timerTest_Elapsed(object sender, EventArgs e)
        {
            if (timerTestRunning == true)
            {
                checkSelectedMail();
            }
            if (timerInspecterEnabled == true)
            {
                if (Lib.IsTimeElapsed(ref dt_check_Inspector, 1000))
                {
                    // Restamps so the next inspector pass waits a full interval from now.
                    dt_check_Inspector = DateTime.Now;
                    inspectorManaging();
                }
            }
            if (ToolBar2007.MyInstance != null && Lib.IsTimeElapsed(ref dt_checkToolbarPosition, 2000) == true)
            {
                ToolBar2007.MyInstance.SaveNowPosition();
            }
        }
        /// <summary>
        /// A null argument is replaced by the current selection, so listeners receive the mail that
        /// is actually selected.
        /// </summary>
        private void callMailSelected(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            if (mail == null)
            {
                mail = getSelectedMail();
            }
            if (OnMailSelected != null)
            {
                OnMailSelected(mail, EventArgs.Empty);
            }
            
        }
        private void callRepaintRibbon(object o)
        {            
            if (OnRepaintRibbon != null)
            {               
                OnRepaintRibbon(o, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Hooked only on decrypted mails; setting Cancel blocks the reply before the info message
        /// is shown.
        /// </summary>
        private void itemEvent_reply(object Response, ref bool Cancel)
        {
            Cancel = true;
            
            LibGui.ShowInfoNoWnd(Langs.GetQtText("$cannot_answer_encrypted_email"));
        }
        /// <summary>
        /// Reading finished may change what listeners show, so the selection event is re-raised.
        /// </summary>
        private void mail_ReadComplete(ref bool Cancel)
        {
            callMailSelected(null);
        }
        private void mail_Open(ref bool Cancel)
        {
            callMailSelected(null);
        }
        /// <summary>
        /// Selection changes give the explorer priority when resolving the selected mail.
        /// </summary>
        void explorer_SelectionChange()
        {
            CheckMailSelected(true);
        }
        /// <summary>
        /// Every window gets the close handler; a decrypted mail also gets the reply block.
        /// </summary>
        private void inspectors_NewInspector(Outlook.Inspector inspector)
        {
            ((Outlook.InspectorEvents_10_Event)inspector).Close += () => Inspector_Close(inspector);
            // A non-mail item yields null here.
            Outlook.MailItem mail = inspector.CurrentItem as Outlook.MailItem;
            OpenedMailItem opened = OpenedMailItems.GetInstance().GetOpenedMail(mail);
            // The reply block is added only when the mail's entry id is registered as decrypted.
            if (opened != null && OpenedMailItems.GetInstance().IsDecryptedEntryID(opened.GetID))
            {
                ((Outlook.ItemEvents_10_Event)mail).Reply += itemEvent_reply;
            }
        }
        /// <summary>
        /// The selected mail, from getSelectedMail. OnMailSelected is raised when it changes; its
        /// open and read-complete events are subscribed once.
        /// </summary>
        private Outlook.MailItem checkSelectedMail(bool explorerPriority = false)
        {
            Outlook.MailItem mail = getSelectedMail(explorerPriority);
            string entryId = (mail == null) ? null : mail.EntryID;
            // Example: selecting A twice raises one event; going from A to no selection raises one
            // with null.
            if (entryId == lastEntryId)
            {
                return mail;
            }
            lastEntryId = entryId;
            if (mail != null && !openedMails.Contains(mail))
            {
                ((Outlook.ItemEvents_10_Event)mail).Open += mail_Open;
                ((Outlook.ItemEvents_10_Event)mail).ReadComplete += mail_ReadComplete;
                openedMails.Add(mail);
            }
            callMailSelected(mail);
            return mail;
        }
        /// <summary>
        /// Sollte auf alle Fälle beachtet werden, da hier die Prüfung explizit aufgerufen wird
        /// und so der MailSelected-Timer gestoppt werden muss.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.MailItem CheckMailSelected(bool explorerPriority = false)
        {
            // The flag is set back to true afterwards even if polling had been off before.
            timerTestRunning = false;
            var result = checkSelectedMail(explorerPriority);
            timerTestRunning = true;
            return result;
        }
        /// <summary>
        /// Exceptions from Shared.GetMailFrom are logged and yield null, so callers treat errors
        /// like an empty selection.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MailItem getSelectedMail(bool explorerPriority = false)
        {
            Microsoft.Office.Interop.Outlook.MailItem mail = null;
            try
            {

                mail = Shared.GetMailFrom(Globals.WellemexAddIn.Application.ActiveInspector(), explorer, explorerPriority);
            }
            catch (System.Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("getSelectedMail#468", ex);
            }
            return mail;
        }
        /// <summary>
        /// Last TokenConnected value seen, starting false, so a token already connected on the
        /// first pass raises the event once.
        /// </summary>
        private bool token_status = false;
        /// <summary>
        /// Raises OnTokenPropertyChanged only when the token state flips, then checks every open
        /// inspector. Exceptions are swallowed without logging.
        /// </summary>
        private void inspectorManaging()
        {          
            try
            {
                bool tokenStatus = myRenroLor.GetInstance().TokenConnected();
                if (this.token_status != tokenStatus)
                {
                    this.token_status = tokenStatus;
                    this.OnTokenPropertyChanged(null, null);
                }
                foreach (Outlook.Inspector inspector in inspectors)
                {
                    checkInspector(inspector);
                }
            }
            catch (System.Exception ex)                
            {
                string test = ex.Message;
            }
        }
        /// <summary>
        /// Recipient string that last triggered a repaint, shared across all inspectors, so
        /// checking two windows with different recipients in turn repaints each time.
        /// </summary>
        string last_check_recips = null;
        /// <summary>
        /// Keeps the inner catch from logging more than the first failure for the object's
        /// lifetime.
        /// </summary>
        bool send_exception1 = false;
        /// <summary>
        /// For a mail window: compose windows get recipient checks, every mail gets destroyable and
        /// account checks, and a changed non-empty recipient string queues a ribbon repaint. With
        /// isClosed it also tears down the mail's decrypted state.
        /// </summary>
        private void checkInspector(Microsoft.Office.Interop.Outlook.Inspector inspector, bool isClosed = false)
        {
            try
            {
                try
                {            
                    Outlook.MailItem objMail = inspector.CurrentItem as Outlook.MailItem;
                    if (objMail == null)
                    {
                        return;
                    }
                    // A call arriving while another is in progress returns without doing any work.
                    if (this.new_inspector_running == true)
                    {
                        return;
                    }
                    this.new_inspector_running = true;
                    OpenedMailItems ops = OpenedMailItems.GetInstance();
                    bool isNewMail = false;
                    OpenedMailItem opened = ops.GetOpenedMail(objMail, out isNewMail);

                    // Mails without an OpenedMailItem are left alone; the flag must be cleared
                    // here because this return bypasses the end of the block.
                    if (opened == null)
                    {
                        this.new_inspector_running = false;
                        return;
                    }
                    if (OpenedMailItem.isReadModeByMail(objMail) == false)
                    {
                        opened.checkRecipients(objMail);
                    }
                    opened.CheckDestroyableEmail();

                    string rec_string = Shared.GetSMTPAddressForRecipientsStr(opened.Mail);
                    // An empty recipient string never triggers a repaint and does not overwrite
                    // the stored one.
                    if (!string.IsNullOrEmpty(rec_string) && this.last_check_recips != rec_string)
                    {
                        opened.TaskRepaintRibbon(false, true);
                        this.last_check_recips = rec_string;
                    }

                    opened.checkAccounts2007();

                    // Cleanup for a closing inspector (isClosed, from Inspector_Close) runs after
                    // the recipient and account checks:
                    // the certificate cache is dropped and the decrypted entry id is removed from
                    // the opened list.
                    if (isClosed == true && opened != null)
                    {
                        myRenroLor.GetInstance().DeleteCertsCache();

                        opened.ResetMailFrom();

                        opened.CheckSecuredOpened();                         

                        ops.RemoveDecryptedEntryID(opened);
                    }
                    this.new_inspector_running = false;
                }
                catch (System.Exception ex)
                {
                    // Cleared here too so a failure does not block all later checks.
                    this.new_inspector_running = false;
                    if (this.send_exception1 == false)
                    {
                        myRenroLor.GetInstance().LogWrite("checkInspector#661", ex);
                        this.send_exception1 = true;
                    }
                    
                }
            }
            catch (System.Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("TimerInspectorEventsTick#531", ex);
            }

        }

        /// <summary>
        /// Opens a separate session and deletes each draft that Shared.IsRdoMailEmpty reports as
        /// empty. A null session is logged through Log and any exception through LogWrite.
        /// </summary>
        private void removingDrafts()
        {
            try
            {
                RDOSession ses = createRdoSession();
                if (ses == null)
                {
                    Log.WriteLog(Log.LogLevel.Error, "removingDrafts#563", "rdo_session is null!");
                    return;
                }
                RDOFolder draftsFolder = ses.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);

                foreach (RDOMail rMail in draftsFolder.Items)
                {
                    if (Shared.IsRdoMailEmpty(rMail) == true)
                    {
                        Shared.RdoMailDelete(rMail);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RenroLor.myRenroLor.GetInstance().LogWrite("RemoveDraftMails#83", ex);
            }
        }
        /// <summary>
        /// A missing toolbar is ignored; failures are logged so closing continues.
        /// </summary>
        private void resetToolbar2007()
        {
            try
            {
                var toolbar = Globals.WellemexAddIn.toolbar2007;
                if (toolbar != null) toolbar.ResetToolBarStatus();                
            }
            catch (System.Exception ex)
            {
                myRenroLor.GetInstance().LogWrite("resetToolbar2007#754", ex);
            }
        }
        /// <summary>
        /// Order matters: the toolbar is reset, the closing cleanup in checkInspector runs while
        /// the opened entry still exists, and only then is it removed from OpenedMailItems.
        /// </summary>
        private void Inspector_Close(Outlook.Inspector ins)
        {
            resetToolbar2007();

            try
            {
                // The closing window's item (the active inspector may be another window).
                if (ins != null)
                {
                    Outlook.MailItem  item = ins.CurrentItem as Outlook.MailItem;
                    checkInspector(ins, true);
                    OpenedMailItems.GetInstance().RemoveOpenedMail(item);
                    item = null;
                    // Forces a collection and waits for finalizers after dropping the item
                    // reference.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (System.Exception ex)
            {
                RenroLor.myRenroLor.GetInstance().LogWrite("Inspector_Close#721", ex);
            }
        }
    }

    /// <summary>
    /// Maps Outlook ribbon ids to XML embedded under the MelroNix.Ribbons prefix.
    /// </summary>
    public class RibbonResource
    {
        /// <summary>
        /// The explorer ribbon uses the 2013 file unless the detected Office version is older;
        /// compose and read windows have fixed files. Unknown ids leave the file name empty.
        /// </summary>
        public static string GetRibbonXml(string ribbonId)
        {
            string xmlResult = string.Empty;
            const string resBase = "MelroNix.Ribbons.";
            string resFile = string.Empty;

            switch (ribbonId)
            {
                case "Microsoft.Outlook.Explorer":
                    resFile = "ExplorerRibbon2013.xml";
                    if (RenroLor.OfficeVersions.GetOfficeVersion() < LanraDor.OfficeVersion.Office2013) resFile = "ExplorerRibbon.xml"; // Keine eigene Oberfläche zu diesem Zeitpunkt!
                    break;
                case "Microsoft.Outlook.Mail.Compose":
                    resFile = "ComposeRibbon.xml";
                    break;
                case "Microsoft.Outlook.Mail.Read":
                    resFile = "ReadRibbon.xml";
                    break;
                default:
                    break;
            }

            xmlResult = getResourceText(resBase + resFile);
            
            // On this installation type every exact quoted occurrence of the first label is
            // replaced by the second, including the quotes.
            if (myRenroLor.GetInstance().IsKestrelInstallation() == true)
            {
                xmlResult = xmlResult.Replace("\"Wellemex\"", "\"Garrovex\"");
            }

            return xmlResult;
        }
        /// <summary>
        /// Filled on the first call and reused by every later lookup.
        /// </summary>
        private static string[] loaded_resource_names = null;
        private static System.Reflection.Assembly loaded_asm = null;
        /// <summary>
        /// Compares names ordinal and case-insensitively and returns the full text of the first
        /// match, or null when none matches. Example: "melronix.ribbons.readribbon.xml" matches
        /// "MelroNix.Ribbons.ReadRibbon.xml".
        /// </summary>
        private static string getResourceText(string resourceName)
        {
            if (loaded_resource_names == null)
            {
                loaded_asm = System.Reflection.Assembly.GetAssembly(typeof(MelroNix.Properties.Resources));
                loaded_resource_names = loaded_asm.GetManifestResourceNames();
            }

            for (int i = 0; i < loaded_resource_names.Length; ++i)
            {
                if (string.Compare(resourceName, loaded_resource_names[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Disposing the reader also closes the resource stream.
                    using (StreamReader resourceReader = new StreamReader(loaded_asm.GetManifestResourceStream(loaded_resource_names[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }
    }
}
