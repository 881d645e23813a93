/*
 * Add-in routines that open encrypted mail and find which address a mail is sent from or was
 * received from. OpenEncryptedMail checks the token, shows a shared wait window with ShowWait,
 * decrypts through MailConvert, and calls HideWait on every exit path. WellemexException codes are
 * turned into localized info or error messages, and some codes delete the mail. Sender lookups try
 * SendUsingAccount, then the account whose delivery store holds the active explorer folder, then
 * session-level addresses. IsOutlook2007 caches the version check that switches off the
 * store-based account and outbox logic.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using MelroNix.Gui;
using RenroLor;
using FormWait = LanraDor.FormWait;
using Exception = System.Exception;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroNix
{
    public class SharedGlobals
    {
        /// <summary>
        /// The one wait window shared by ShowWait and HideWait; null while none exists.
        /// </summary>
        private static FormWait formWait;
        
        /// <summary>
        /// Reuses the existing window unless it was disposed, hiding it first if it is visible; the
        /// label is set only when a new window is created.
        /// </summary>
        internal static void ShowWait() {
            if( formWait != null ) {
                if( formWait.Visible ) {
                    formWait.Hide();
                }
                if( formWait.IsDisposed ) {
                    formWait = null;
                }
            }

            if( formWait == null ) {
                formWait = new FormWait();
                formWait.SetLabel(Langs.GetQtText("wait_for_lock"));
            }
            formWait.StartShow();
            formWait.Show();
            formWait.Refresh();
        }

        /// <summary>
        /// Does nothing when no window exists, so the repeated calls in OpenEncryptedMail after a
        /// catch and at the end have no further effect.
        /// </summary>
        internal static void HideWait() {
            if( formWait == null ) {
                return;
            }
            formWait.CloseShow();
            formWait.Hide();
            formWait.Close();
            formWait.Dispose();
            formWait = null;
        }

        public static void OpenEncryptedMail( OpenedMailItem opened, bool closeOldInspector, string errorFrom = null ) {
            if( opened == null ) {
                return;
            }

            // defaultne bude true
            bool isLogged = true;

            try {
                
                // Missing token is raised as a WellemexException so it takes the same message path
                // as decrypt errors.
                if( !myRenroLor.GetInstance().TokenConnected() ) {
                    throw new RenroLor.WellemexException( (int)RenroLor.WellemexException.Keys.NoToken );
                }

                ShowWait();
                MailConvert mailItemConvert = new MailConvert( opened.Mail );
                mailItemConvert.MailItemDecrypt(opened);

                // Runs only after a successful decrypt; the old inspector is closed with
                // olDiscard, so unsaved changes in it are dropped.
                if( closeOldInspector && ( opened.Mail != null ) ) {
                    ((Outlook._Inspector)opened.Mail.GetInspector).Close( Outlook.OlInspectorClose.olDiscard ); 
                }

                HideWait();
            } catch( RenroLor.NoPinException ) {
                // nedelej nic, na to se spolieha
                HideWait();

            } catch( WellemexException e ) {
                HideWait();
                string keyLang = string.Empty;

                // removeMail deletes the encrypted mail for DecryptFromTime and the decrypt-count
                // codes; infoMessage picks an info box instead of an error box.
                bool removeMail = false;
                bool infoMessage = false;

                switch(e.GetExceptionNumber) {
                    case (int) RenroLor.WellemexException.Keys.NoToken:
                        isLogged = false;
                        keyLang = "err_no_token";
                        infoMessage = true;
                        break;

                    case (int) RenroLor.WellemexException.Keys.DecryptFromTime:
                        isLogged = false;
                        keyLang = "err_decrypt_time";
                        infoMessage = true;
                        removeMail = true;
                        break;
                    case (int)RenroLor.WellemexException.Keys.DecryptToTime:
                        isLogged = false;
                        keyLang = "err_decrypt_time";
                        infoMessage = true;
                        break;
                    case (int) RenroLor.WellemexException.Keys.DecryptCount:
                    case (int) RenroLor.WellemexException.Keys.DecryptCount2:
                        keyLang = "err_decrypt_count";
                        isLogged = false;
                        infoMessage = true;
                        removeMail = true;
                        break;

                    // Software-token users get the "err_decrypt_sw" text; others get a
                    // code-specific key.
                    case (int) RenroLor.WellemexException.Keys.UnknownMail:
                        keyLang = myRenroLor.GetInstance().IsTokenSw() ? "err_decrypt_sw" : "err_decrypt_21";
                        break;
                    case (int) RenroLor.WellemexException.Keys.BadParameters:
                    case (int) RenroLor.WellemexException.Keys.NoTalkeyInstalled:
                        keyLang = myRenroLor.GetInstance().IsTokenSw() ? "err_decrypt_sw" : "err_decrypt_22";
                        break;

                    case (int) RenroLor.WellemexException.Keys.SmtpMailNullError:
                    case (int) RenroLor.WellemexException.Keys.SmtpMailNullError2:
                        keyLang = "err_decrypt_web";
                        break;

                    // Unknown codes build an already translated message with a numeric suffix; for
                    // example code 77 appends " (#77)", while code 0 adds no suffix.
                    default:
                        keyLang = string.Empty;
                        if( e.GetExceptionNumber != 0 ) {
                            keyLang = string.Format(" (#{0})", e.GetExceptionNumber);
                        }

                        keyLang = Langs.GetQtText( (myRenroLor.GetInstance().IsTokenSw()) ? "err_decrypt_sw" : "err_decrypt_21") + keyLang;
                        break;
                }

                if( !string.IsNullOrEmpty( keyLang ) ) {
                    
                    string text = Langs.GetQtText( keyLang );
                    // Both time-window messages get DecryptTimeFrom and DecryptTimeTo formatted as
                    // "dd.MM.yyyy HH:mm".
                    if( keyLang ==  "err_decrypt_time" ) {    
                        text = Langs.StringFormatC(text, opened.DecryptTimeFrom.ToString("dd.MM.yyyy HH:mm"), opened.DecryptTimeTo.ToString("dd.MM.yyyy HH:mm"));
                    }

                    if( removeMail ) {
                        try {
                            // A failed delete is logged and the message below is still shown.
                            opened.Mail.Delete();
                        } catch( Exception e2 ) {
                            myRenroLor.GetInstance().LogWrite("OpenEncryptedMail#116", e2);
                        }
                    }

                    if( infoMessage ) {
                        MelroNix.Gui.LibGui.ShowInfoNoWnd( text );
                    } else {
                        MelroNix.Gui.LibGui.ShowErrorNoWnd( text );
                    }
                }

            } catch( Exception e ) {
                HideWait();
                
                // Non-Wellemex errors are logged under the errorFrom tag and always show the
                // generic decrypt error.
                if( isLogged ) {
                    myRenroLor.GetInstance().LogWrite( errorFrom, e );
                }
                MelroNix.Gui.LibGui.ShowErrorNoWnd( Langs.GetQtText("err_decrypt_21") );
            }

            HideWait();
        }

        // nehodi vyjimku
        public static string GetNewMailItemSender(Microsoft.Office.Interop.Outlook.MailItem mailItem) {
            string protoAccount = string.Empty;
            // Returns an empty string for a null or non-ready item; otherwise the result is
            // lower-cased.
            if( !MelroNix.Shared.IsReadyEmail(mailItem)) {
                return protoAccount;
            }

            try {
                Explorer explorer = Globals.WellemexAddIn.Application.ActiveExplorer();
                Outlook.Accounts accounts = Globals.WellemexAddIn.Application.Session.Accounts;

                // Without SendUsingAccount, the account is taken from the store of the active
                // explorer's folder; if none matches, the session user's address is used, and when
                // that is not a valid email, the Redemption current user's SMTP address is used.
                if( mailItem.SendUsingAccount == null ) {
                    Microsoft.Office.Interop.Outlook.Account ptrAccount = GetAccountForFolder((object)explorer.CurrentFolder as Microsoft.Office.Interop.Outlook.Folder, accounts);

                    if( ptrAccount == null ) {
                        protoAccount = mailItem.Session.CurrentUser.Address;
                        if( !RenroLor.Lib.IsValidEmail( protoAccount ) ) {
                            protoAccount = Globals.WellemexAddIn.GetRdoSession().CurrentUser.SMTPAddress;
                        }
                    } else {
                        // An account with no SMTP address falls back to its CurrentUser.Address.
                        if( ptrAccount.SmtpAddress == null ) {
                            protoAccount = ptrAccount.CurrentUser.Address;
                        } else {
                            protoAccount = ptrAccount.SmtpAddress;
                        }
                    }
                } else {

                        // An explicitly chosen sending account takes precedence over the
                        // folder-based lookup.
                        if( mailItem.SendUsingAccount.SmtpAddress == null ) {
                            protoAccount = mailItem.SendUsingAccount.CurrentUser.Address;
                        } else {
                            protoAccount = mailItem.SendUsingAccount.SmtpAddress;
                        }
                }
            } catch( Exception e ) {
                RenroLor.myRenroLor.GetInstance().LogWrite("MailItemSender#113", e);
            }

            return protoAccount.ToLower();
        }

        // nehodi vyjimku
        public static string GetOpenedMailItemSender(Microsoft.Office.Interop.Outlook.MailItem mailItem) {
            // Null gives an empty string; any later error keeps whatever address was read so far,
            // lower-cased.
            if( mailItem == null ) {
                return string.Empty;
            }
            string protoAccount = string.Empty;
            try {
                
                protoAccount = mailItem.SenderEmailAddress;
                if( protoAccount == null ) {
                    protoAccount = string.Empty;
                }
                if( !RenroLor.Lib.IsValidEmail( protoAccount ) ) {
                    // prisel z multifaxu e-mail v nasem profilu
                    string entryId = mailItem.EntryID;
                    // The item is reopened through Redemption by EntryID, and the Sender's SMTP
                    // address replaces an invalid SenderEmailAddress when the Sender exists.
                    Redemption.RDOAddressEntry aE = Globals.WellemexAddIn.GetRdoSession().GetMessageFromID(entryId).Sender;

                    if (aE != null)
                    {
                        protoAccount = aE.SMTPAddress;
                    } 
                } 
            } catch( Exception ) {
            
            }

            return protoAccount.ToLower();
        }

        
        /// <summary>
        /// Nullable caches: null means the version has not been checked yet.
        /// </summary>
        private static bool? is_outlook_2007;

        private static bool? is_outlook_2013;

        public static bool IsOutlook2007 {
            get {
                if( is_outlook_2007.HasValue ) {
                    return is_outlook_2007.Value;
                }

                // The check runs once, on the first read of the property, against
                // Application.Version, and the answer is kept for later reads.
                is_outlook_2007 = RenroLor.OfficeVersions.IsVersion2007(Globals.WellemexAddIn.Application.Version );
                return is_outlook_2007.Value;
            }
        }

        /// <summary>
        /// On Outlook 2007 the result is always null. Otherwise the first account whose
        /// DeliveryStore StoreID equals the folder's store StoreID is returned, or null when none
        /// matches.
        /// </summary>
        public static Account GetAccountForFolder(Outlook.Folder folder, Outlook.Accounts accounts) {
            accounts = Globals.WellemexAddIn.Application.Session.Accounts;
            if( IsOutlook2007 ) {
                return null;
            }
            Outlook.Store store = folder.Store;
            foreach( Outlook.Account acc in accounts) {
                if( acc.DeliveryStore.StoreID == store.StoreID ) {
                    return acc;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses SendUsingAccount when it is set; otherwise the account of the active explorer's
        /// folder store, which may be null.
        /// </summary>
        public static Outlook.Account GetMailItemAcount(Outlook.MailItem mailItem) {
            if( mailItem == null ) {
                return null;
            }
            Outlook.Explorer explorer = Globals.WellemexAddIn.Application.ActiveExplorer();
            Outlook.Accounts accounts = Globals.WellemexAddIn.Application.Session.Accounts;

            Outlook.Account useAccount = mailItem.SendUsingAccount;
            if( useAccount == null ) {
                useAccount = GetAccountForFolder((object)explorer.CurrentFolder as Outlook.Folder, accounts);
            }

            return useAccount;
        }

        /// <summary>
        /// True only when the active explorer's current folder is the default Outbox of its own
        /// store. A null mail, a mail with no EntryID, Outlook 2007, a current folder that is not a
        /// Folder, or any error gives false.
        /// </summary>
        public static bool IsOutboxFolder(Outlook.MailItem mailItem) {
            try {
                if( mailItem == null ) {
                    return false;
                }

                if( string.IsNullOrEmpty(mailItem.EntryID)) {
                    return false;
                }
            } catch {
                return false;
            }

            if( IsOutlook2007 ) {
                return false;
            }

            Outlook.MAPIFolder outboxFolder = null;
            Outlook.Folder currentFolder = null;

            try {
                currentFolder = (object)Globals.WellemexAddIn.Application.ActiveExplorer().CurrentFolder as Outlook.Folder;

                if( currentFolder == null ) {
                    return false;
                }
                
                outboxFolder = currentFolder.Store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);
            } catch {
                return false;
            }

            if( outboxFolder == null ) {
                return false;
            }

            // The check compares the explorer folder, not the mail's own parent folder, by
            // EntryID.
            return currentFolder.EntryID == outboxFolder.EntryID;
        }
    }
}
