/*
 * Helpers for an Outlook add-in that work on Outlook MailItems and Redemption RDOMail objects.
 * They read recipient SMTP addresses through the MAPI PR_SMTP_ADDRESS property, either directly
 * from each Recipient or by matching display names from an RDOMail's To/CC/BCC strings against the
 * MailItem's recipients. IsReadyEmail probes an item before address lookups, and IsEncrypted and
 * CheckDecryptingBeforeSent look for encrypted attachments or marker text before sending. The
 * class also picks the current mail from an inspector or explorer, deletes or tests RDOMails for
 * emptiness, and caches the local PST inbox EntryID in localInboxId, the only shared state here.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Outlook;

using Redemption;

using System.Windows;
using Exception = System.Exception;

namespace MelroNix
{
    public class Shared
    {
        
        // defined in http://blogs.msdn.com/stephen_chapman/archive/2009/01/24/smtp-addresses-in-outlook-2007-items.aspx
        private const string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        private const string PR_SECURITY_FLAGS = @"http://schemas.microsoft.com/mapi/proptag/0x6E010003";
        
        /// <summary>
        /// Filled by GetLocalInboxId only once a PST store is found; until then it stays null, so
        /// every call repeats the store scan.
        /// </summary>
        private static string localInboxId;

        /// <summary>
        /// Builds one text block per account, ends it with a blank line, and shows them all in one
        /// info box; any COM error is logged and nothing is shown.
        /// </summary>
        public static void DisplayAccountInformation(Microsoft.Office.Interop.Outlook.Accounts accounts)
        {
            try {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                foreach (Microsoft.Office.Interop.Outlook.Account acc in accounts) {
                    sb.AppendFormat("DisplayName: {0}\n", acc.DisplayName);
                    sb.AppendFormat("UserName: {0}\n", acc.UserName);
                    sb.AppendFormat("SmtpAddress: {0}\n", acc.SmtpAddress);
                    sb.Append("AccountType: ");

                    // Account types outside these five cases add no text, and the AppendLine below
                    // still ends the "AccountType: " line.
                    switch (acc.AccountType) {
                        case OlAccountType.olExchange: sb.AppendLine("Exchange"); break;
                        case OlAccountType.olHttp: sb.AppendLine("Http"); break;
                        case OlAccountType.olImap: sb.AppendLine("Imap"); break;
                        case OlAccountType.olOtherAccount: sb.AppendLine("Other"); break;
                        case OlAccountType.olPop3: sb.AppendLine("Pop3"); break;
                    }

                    sb.AppendLine();
                }

                Gui.LibGui.ShowInfoNoWnd(sb.ToString());

            } catch (Exception e) {
                RenroLor.myRenroLor.GetInstance().LogWrite("DisplayAccountInformation#594", e);
            }


        }
        
		/// <summary>
		/// A recipientType of -1 (or any negative value) keeps every recipient; otherwise only
		/// recipients whose Recipient.Type equals it are kept. Returns an empty list for a null or
		/// non-ready item.
		/// </summary>
		public static RenroLor.ListString GetSMTPAddressForRecipients( Microsoft.Office.Interop.Outlook.MailItem mail, int recipientType = -1) 
		{
            RenroLor.ListString list = new RenroLor.ListString();
            try {
                if( !IsReadyEmail(mail) ) {
                    return list;
                }

			    foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mail.Recipients ) {
                    // A failure on one recipient is swallowed so that recipient is skipped and the
                    // loop goes on with the rest.
                    try {
                        if( recipientType >= 0 ) {
                            if( recipient.Type != recipientType ) {
                                continue;
                            }
                        }

                        // A recipient with no address but with a name contributes its display name
                        // instead of an SMTP address.
                        if( (recipient.Address == null) && (recipient.Name != null) ) {
                            list.Add( recipient.Name );
                            continue;
                        }

                        // If the SMTP property cannot be read, the exception lands in the
                        // per-recipient catch and this recipient is left out of the list.
                        string sendToSMTP = GetSmtpAddress(recipient.PropertyAccessor);

                        list.Add( sendToSMTP );

                    } catch( Exception ) {
                    }

			    }
            } catch( Exception e ) {
                RenroLor.myRenroLor.GetInstance().LogWrite("GetSMTPAddressForRecipients#250", e);
            }

            return list;
		}

        public static string GetSMTPAddressForRecipientsStr( Microsoft.Office.Interop.Outlook.MailItem mail, int recipientType = -1, string sep = ";") 
		{
            RenroLor.ListString list = GetSMTPAddressForRecipients(mail, recipientType);

            if( list.Count == 0 ) {
                return string.Empty;
            }

            StringBuilder returnValue = new StringBuilder();
            
            foreach( string email in list ) {
                // The separator goes only before the second and later entries, so the result has
                // no leading or trailing sep.
                if( returnValue.Length != 0 ) {
                    returnValue.Append( sep );
                } 
                returnValue.Append(email);
            }
            
            return returnValue.ToString().ToLower();
		}
        
        /// <summary>
        /// Any exception from GetProperty or from a null result reaches the caller unhandled.
        /// </summary>
        public static string GetSmtpAddress(PropertyAccessor pa) {
            return pa.GetProperty(PR_SMTP_ADDRESS).ToString();
        }

        public static string RecipientFromRdoMail( Microsoft.Office.Interop.Outlook.MailItem mail, Redemption.RDOMail rdoMail ) 
        {
            StringBuilder result = new StringBuilder();
            if( rdoMail.To != null ) {
                result.AppendFormat( "To: {0}", EmailFromNames( mail, rdoMail.To.Split(';') ) );
            }

            if( rdoMail.CC != null ) {
                result.AppendFormat( "Cc: {0}", EmailFromNames( mail, rdoMail.CC.Split(';') ) );
            }

            if( rdoMail.BCC != null ) {
                result.AppendFormat( "Bcc: {0}", EmailFromNames( mail, rdoMail.BCC.Split(';') ) );
            }
            
            return result.ToString();
        }

        /// <summary>
        /// Each name is trimmed, resolved and wrapped in angle brackets, with commas only between
        /// entries; the line ends with a newline.
        /// </summary>
        private static string EmailFromNames(Microsoft.Office.Interop.Outlook.MailItem mail, Array names) {
            StringBuilder result = new StringBuilder();
            bool needComa = false;
            foreach( string name in names ) {
                if( needComa ) {
                    result.Append(",");
                }
                result.AppendFormat( "<{0}>", EmailFromRecipientName( mail, name.Trim() ) );
                needComa = true;
            }
            result.AppendLine();
            return result.ToString();

        }

        /// <summary>
        /// Matches display names case-insensitively and returns the SMTP address of the first
        /// match, or null when none matches; AppendFormat then writes "&lt;&gt;" for that name.
        /// </summary>
        private static string EmailFromRecipientName( Microsoft.Office.Interop.Outlook.MailItem mail, string name ) {
            foreach( Microsoft.Office.Interop.Outlook.Recipient recipient in mail.Recipients ) {
                if( recipient.Name.Equals( name, StringComparison.OrdinalIgnoreCase ) ) {
                    Microsoft.Office.Interop.Outlook.PropertyAccessor pa = recipient.PropertyAccessor;
                    return pa.GetProperty(PR_SMTP_ADDRESS).ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Null gives false. Reading the security flags property works as a probe of whether the
        /// item is a mail.
        /// </summary>
        public static bool IsReadyEmail( Microsoft.Office.Interop.Outlook.MailItem mail) {

            if( mail == null ) {
                return false;
            }

            bool result = false;

            try {
                try  {
                    mail.PropertyAccessor.GetProperty(PR_SECURITY_FLAGS);  // tady projde jen neco, co je email
                    result = mail.PropertyAccessor.GetProperty(PR_SECURITY_FLAGS) == 35;

                    // Only checks that the attachment collection can be read; the count itself is
                    // not used.
                    int count = mail.Attachments.Count;  

                    // Reaching this line needs both property reads and the attachment count to
                    // succeed.
                    result = true;
                } catch( Exception ) {
                    // After a failed probe, an item with an EntryID returns false; an item without
                    // one keeps the value result had when the exception was raised.
                    if( !string.IsNullOrEmpty( mail.EntryID ) ) {
                        return false;
                    }
                }
            } catch {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Outlook attachment collections are 1-based, hence j runs from 1 to Count. A ".mtm"
        /// extension (any case) or the configured legacy attachment name marks the mail as
        /// encrypted; errors are logged and give false.
        /// </summary>
        public static bool IsEncrypted(Microsoft.Office.Interop.Outlook.MailItem mailItem) {
            try  {
                for( int j = 1; j <= mailItem.Attachments.Count; j++) {
                    if ((RenroLor.StringExtensions.Right(mailItem.Attachments[j].FileName, 4).ToLower() == ".mtm")
                        || (mailItem.Attachments[j].FileName.Equals( RenroLor.Constants.mailAttachmentOldName, StringComparison.OrdinalIgnoreCase ))
                    ) {
                        return true;
                    }
                }
            } catch( Exception e ) {
                RenroLor.myRenroLor.GetInstance().LogWrite("IsEncrypted#362", e);
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the mail looks encrypted, through an attachment or the marker
        /// sentence in the plain or HTML body, and the user does not choose yes; otherwise sending
        /// may go on.
        /// </summary>
        public static bool CheckDecryptingBeforeSent(Microsoft.Office.Interop.Outlook.MailItem mailItem) 
        {
            if( IsEncrypted(mailItem) ||
                    mailItem.Body.Contains("The sender of this e-mail " +
                        "encrypted its content with Talkey application") || mailItem.HTMLBody.Contains("The sender of this e-mail " +
                        "encrypted its content with Talkey application") ) {

                MelroNix.Gui.FormQuestionBox frm_qesionBox = new Gui.FormQuestionBox( RenroLor.Langs.GetQtText("Are you sure you want to send encrypted content?") );
                frm_qesionBox.ShowDialog();
                if( !frm_qesionBox.IsSelectedYes ) {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Writes 0 to the security flags property; errors are logged, not thrown.
        /// </summary>
        public static void UnsetEncryptButton(Microsoft.Office.Interop.Outlook.MailItem mailItem) {
            if( mailItem == null ) {
                return;
            }
            try {
                if( mailItem.PropertyAccessor.GetProperty(PR_SECURITY_FLAGS) != 0 ) {
                    mailItem.PropertyAccessor.SetProperty( PR_SECURITY_FLAGS, 0 );
                }
            } catch( Exception e ) {
                RenroLor.myRenroLor.GetInstance().LogWrite("UnsetEncryptButton#343", e);
            }
        }

        /// <summary>
        /// Case-insensitive; only "to" and "sendusingaccount" give true, and null or empty gives
        /// false.
        /// </summary>
        public static bool IsPropertyChanged( string name ) {
            if( string.IsNullOrEmpty( name ) ) {
                return false;
            }
            name = name.ToLower();
            if( name.Equals("to") || name.Equals("sendusingaccount") ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order of lookup: the explorer selection first only when explorerPriority is set, then
        /// the inspector's current item, then the explorer selection. The result is null when none
        /// yields a MailItem; after an error, whatever was found so far is returned.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.MailItem GetMailFrom( Microsoft.Office.Interop.Outlook.Inspector inspector, Microsoft.Office.Interop.Outlook.Explorer explorer, bool explorerPriority = false ) {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = null;

            try {
                if( explorerPriority ) {
                    if( mailItem == null ) {
                        if (explorer != null) {
                            mailItem = GetMailFromExplorer(explorer);
                        }

                    }
                }

                if( mailItem == null ) {
                    if ((inspector != null)) {
                        mailItem = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                    }
                }

                if( mailItem == null ) {
                    if (explorer != null) {
                        mailItem = GetMailFromExplorer(explorer);
                    }
                }
            } catch( Exception e ) {
                RenroLor.myRenroLor.GetInstance().LogWrite( "Shared:GetMailFrom#430", e );
            }

            return mailItem;
        }

        /// <summary>
        /// A failure reading Selection, an empty selection, or a first selected item that is not a
        /// MailItem all give null.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.MailItem GetMailFromExplorer( Microsoft.Office.Interop.Outlook.Explorer explorer ) 
        {
            Microsoft.Office.Interop.Outlook.Selection SEL = null;
            try {
                SEL = explorer.Selection;
            } catch {
                SEL = null;
            }

            if( SEL == null ) {
                return null;
            } 

            if( SEL.Count <= 0 ) {
                return null;
            }

            // Selection is 1-based, so this is the first selected item only.
            return SEL[1] as Microsoft.Office.Interop.Outlook.MailItem;
        }


        /// <summary>
        /// Except on Outlook 2007 a hard delete is tried first; when it fails or on 2007, a soft
        /// delete follows. False only for null or when every attempt fails.
        /// </summary>
        public static bool RdoMailDelete( Redemption.RDOMail rdo_mail ) 
        {
            if( rdo_mail == null ) {
                return false;
            }

            if( !SharedGlobals.IsOutlook2007 ) {
                try {
                    rdo_mail.Delete( redDeleteFlags.dfHardDelete );
                    return true;
                } catch( Exception e ) {
                    RenroLor.myRenroLor.GetInstance().LogWrite("Shared:RdoMailDelete#452", e);
                }
            }
            try {
                rdo_mail.Delete( redDeleteFlags.dfSoftDelete );
                return true;
            } catch {
                
            }

            return false;
        }

        /// <summary>
        /// Counts as empty only with no subject, a body whose GetTextLen is at most 3, and no To,
        /// CC or BCC. A null mail or any read error gives false.
        /// </summary>
        public static bool IsRdoMailEmpty( Redemption.RDOMail rdo_mail) 
        {
            if( rdo_mail == null ) {
                return false;
            }
            try {
                if (
                    (string.IsNullOrEmpty(rdo_mail.Subject))
                    && (RenroLor.Lib.GetTextLen(rdo_mail.Body) <= 3 )
                    && (string.IsNullOrEmpty( rdo_mail.To ))
                    && (string.IsNullOrEmpty( rdo_mail.CC ))
                    && (string.IsNullOrEmpty( rdo_mail.BCC ))
                ) {
                    return true;
                }

            } catch {     
            }
            return false;
        }

        /// <summary>
        /// defaultValue is returned for null or when reading Sent fails.
        /// </summary>
        public static bool IsMailSent( Microsoft.Office.Interop.Outlook.MailItem mail, bool defaultValue = false ) {
            if( mail == null ) {
                return defaultValue;
            }
            bool result = defaultValue;
            try  {
                result = mail.Sent;
            } catch {

            }

            return result;
        }

        /// <summary>
        /// Takes the first Unicode or ANSI PST store in the Redemption session, stores its Inbox
        /// EntryID, and stops scanning. With no PST store the result stays null.
        /// </summary>
        public static string GetLocalInboxId() {
            if( string.IsNullOrEmpty(localInboxId) ) {
                foreach( Redemption.RDOStore str in Globals.WellemexAddIn.GetRdoSession().Stores ) {
                    if ( str.StoreKind == TxStoreKind.skPstUnicode || str.StoreKind == TxStoreKind.skPstAnsi )
                    {
                        localInboxId = str.GetDefaultFolder(Redemption.rdoDefaultFolders.olFolderInbox).EntryID;
                        break;
                    }
                }
            }

            return localInboxId;
        }

    }
}
