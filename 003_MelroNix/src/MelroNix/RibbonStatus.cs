/*
 * Supplies the state and click handling for each button the add-in puts on the Outlook ribbon: its
 * label, image, pressed state, enabled state, visibility and tooltip. Most buttons come in pairs
 * of methods. The ribbon callback turns the IRibbonControl into an OpenedMailItem with CreateFrom
 * and, where needed, works out read mode with isReadMode. It then hands both to a Get_ or Make_
 * method that takes the item directly, so the same logic can run without a ribbon control. Nearly
 * every method first checks WellemexAddIn.InitingAddIn and returns a neutral value while the
 * add-in is starting. The encrypt button's pressed getter and click handler both write flags such
 * as IsButtonEncryptPressed on the OpenedMailItem, and its text and tooltip methods read those
 * flags back.
 */
using System;
using RenroLor;
using MelroNix;
using MelroNix.Gui;
using MelroNix.Properties;
using Office = Microsoft.Office.Core;
using System.Drawing;

namespace MelroNix
{
    /// <summary>
    /// Declares no fields and only static members, so all state lives in the OpenedMailItem, the
    /// add-in globals and the myRenroLor instance.
    /// </summary>
    public class RibbonStatus
    {
        /// <summary>
        /// A null item counts as read mode. That value reaches the Get_ methods, which return at
        /// their own null check before read mode is consulted.
        /// </summary>
        private static bool isReadMode(OpenedMailItem opened, Office.IRibbonControl ribbon)
        {
            if (opened== null) 
            {
                return true;
            }

            return opened.IsReadMode(ribbon);
        }

        /// <summary>
        /// Writes the tag name into Bitmap.Tag and returns the same instance; a null bitmap is
        /// passed back untouched.
        /// </summary>
        private static Bitmap getTaggedBmp(Bitmap bmp, string tag)
        {
            if (bmp == null)
            {
                return bmp;
            }

            bmp.Tag = tag;
            return bmp;
        }

        // ===================================================================
        // !!! ENCRYPT BUTTON !!!
        public static string EncryptButton_GetText(Office.IRibbonControl ribbon)
        {
            // A placeholder label is shown while the add-in starts, before token or mail state is
            // read.
            if (WellemexAddIn.InitingAddIn)
            {
                return "...";
            }

            // The token is tested here, before the mail is resolved, so with no token the label
            // asks for a key even on a received mail; that is why Get_ is called below with
            // token_test left false.
            if (!myRenroLor.GetInstance().TokenConnected())
            {
                return Langs.GetQtText("insert_key");
            }

            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            return Get_EncryptButton_GetText(opened, isReadMode(opened, ribbon));
        }
        /// <summary>
        /// The checks run in a fixed order: start-up, optional token, null item, read mode,
        /// license, token, sender certificate, then the SecureEveryMail policy, and the first one
        /// that matches picks the label. token_test lets callers without a ribbon get the early key
        /// prompt; in compose mode the token is tested again after the license. Example: compose
        /// mode, valid license, connected token, sender certificate present, SecureEveryMail false,
        /// button not pressed, not toggled manually, encrypted thread, which gives "email_secured".
        /// </summary>
        public static string Get_EncryptButton_GetText(OpenedMailItem opened, bool is_read_mode, bool token_test = false)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "...";
            }

            if (token_test && !myRenroLor.GetInstance().TokenConnected())
            {
                return Langs.GetQtText("insert_key");
            }

            if (opened == null)
            {
                return Langs.GetQtText("email_not_secured");
            }

            // In read mode the label reports whether the mail is locked, from either the Wellemex
            // check or the opened-secured flag. It never reports whether the user can encrypt.
            if (is_read_mode)
            {
                if (opened.IsWellemexSecured())
                {
                    return Langs.GetQtText("email_is_locked");
                }
                else
                {
                    if (!opened.IsOpenedSecured)
                    {
                        return Langs.GetQtText("email_is_not_locked");
                    }
                    else
                    {
                        return Langs.GetQtText("email_is_locked");
                    }
                }
            }

            // From here on only compose mode is handled, and each failed precondition yields its
            // own error label rather than a status.
            if (!Globals.WellemexAddIn.isLicense)
            {
                return Langs.GetQtText("license_not_valid");
            }

            if (!myRenroLor.GetInstance().TokenConnected())
            {
                return Langs.GetQtText("err_no_token");
            }

            if (!opened.HasSenderCert)
            {
                return Langs.GetQtText("account_not_secured");
            }
            // Without the secure-every-mail policy the label follows the button: pressed, or a
            // reply in an encrypted thread that the user has not toggled by hand, reads as
            // secured.
            if (!opened.SecureEveryMail)
            {
                if (opened.IsButtonEncryptPressed)
                {
                    return Langs.GetQtText("email_secured");
                }
                if (!opened.IsButtonEncryptManual && opened.IsEncryptedThread())
                {
                    return Langs.GetQtText("email_secured");
                }
                return Langs.GetQtText("email_not_secured");
            }
            // Under the policy the label shows the key search until the item's status check has
            // finished.
            if (!opened.IsStatusChecked)
            {
                return Langs.GetQtText("key_searching");
            }
            // HasSenderCert is already known to be true at this point, so the outcome rests on
            // HasCert.
            if (opened.HasSenderCert && opened.HasCert)
            {
                return Langs.GetQtText("email_secured");
            }
            else
            {
                return Langs.GetQtText("email_not_secured");
            }
        }



        public static Bitmap EncryptButton_GetImage(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return getTaggedBmp(Resources.not_secured_disabled, "not_secured_disabled");
            }

            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            return Get_EncryptButton_GetImage(opened, isReadMode(opened, ribbon));
        }
        /// <summary>
        /// Picks one of three images. Unlike the text, the token is tested before read mode, so
        /// with no token even a locked received mail shows the disabled image. In compose mode with
        /// a license the secured image is returned whatever the pressed state.
        /// </summary>
        public static Bitmap Get_EncryptButton_GetImage(OpenedMailItem opened, bool is_read_mode)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return getTaggedBmp(Resources.not_secured_disabled, "not_secured_disabled");
            }

            if (opened == null)
            {
                return getTaggedBmp(Resources.not_secured_disabled, "not_secured_disabled");
            }
            if (!myRenroLor.GetInstance().TokenConnected())
            {
                return getTaggedBmp(Resources.not_secured_disabled, "not_secured_disabled");
            }
            if (is_read_mode)
            {
                if (opened.IsWellemexSecured())
                {
                    return getTaggedBmp(Resources.secured, "secured");
                }
                else
                {
                    if (!opened.IsOpenedSecured)
                    {
                        return getTaggedBmp(Resources.not_secured, "not_secured");
                    }
                    else
                    {
                        return getTaggedBmp(Resources.secured, "secured");
                    }
                }
            }
            if (!Globals.WellemexAddIn.isLicense)
            {
                return getTaggedBmp(Resources.not_secured_disabled, "not_secured_disabled");
            }
            return getTaggedBmp(Resources.secured, "secured");
        }

        public static bool EncryptButton_GetPressed(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            return Get_EncryptButton_GetPressed(opened, isReadMode(opened, ribbon));
        }

        /// <summary>
        /// Computes the pressed state and writes it back to IsButtonEncryptPressed, which the text,
        /// tooltip and click handler then read. Without a license or token the flag is cleared.
        /// Under SecureEveryMail it is reset from HasSenderCert and HasCert on every call,
        /// overwriting any earlier value.
        /// </summary>
        public static bool Get_EncryptButton_GetPressed(OpenedMailItem opened, bool is_read_mode)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            if (opened == null)
            {
                return false;
            }

            if (!Globals.WellemexAddIn.isLicense)
            {
                opened.IsButtonEncryptPressed = false;
                return false;
            }

            if (!myRenroLor.GetInstance().TokenConnected())
            {
                opened.IsButtonEncryptPressed = false;
                return false;
            }

            // Read mode reports unpressed and leaves the stored flag as it is.
            if (is_read_mode)
            {
                return false;
            }

            if (!opened.SecureEveryMail)
            {
                // A reply in an encrypted thread is pressed automatically only while the user has
                // not toggled the button. Make_EncryptButton_OnAction sets IsButtonEncryptManual,
                // which stops this branch from firing again.
                if (!opened.IsButtonEncryptPressed && !opened.IsButtonEncryptManual && opened.IsEncryptedThread())
                {
                    opened.IsButtonEncryptPressed = true;
                }
                return opened.IsButtonEncryptPressed;
            }
            if (opened.HasSenderCert && opened.HasCert)
            {
                opened.IsButtonEncryptPressed = true;
            }
            else
            {
                opened.IsButtonEncryptPressed = false;
            }
            return opened.IsButtonEncryptPressed;
        }


        public static bool EncryptButton_GetEnabled(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            // The token is required only on this ribbon path; Get_EncryptButton_GetEnabled does
            // not test it.
            if (!myRenroLor.GetInstance().TokenConnected())
            {
                return false;
            }

            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            return Get_EncryptButton_GetEnabled(opened, isReadMode(opened, ribbon));
        }
        /// <summary>
        /// The is_read_only argument receives the read-mode flag from the ribbon wrapper.
        /// </summary>
        public static bool Get_EncryptButton_GetEnabled(OpenedMailItem opened, bool is_read_only)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            if (opened == null)
            {
                return false;
            }

            // In read mode the button stays enabled regardless of license or certificate, so a
            // click can open a secured received mail.
            if (is_read_only)
            {
                return true;
            }
            if (!Globals.WellemexAddIn.isLicense)
            {
                return false;
            }
            if (opened.HasSenderCert)
            {
                return true;
            }
            return false;
        }

        public static bool EncryptButton_OnAction(Office.IRibbonControl ribbon, bool pressed)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            // The pressed argument from the ribbon is not passed on; the new state comes from the
            // flags on the OpenedMailItem.
            return Make_EncryptButton_OnAction(opened, isReadMode(opened, ribbon));
        }

        /// <summary>
        /// Returns true only when the compose-mode toggle actually runs; every read-mode path and
        /// the Ctrl path return false.
        /// </summary>
        public static bool Make_EncryptButton_OnAction(OpenedMailItem opened, bool is_read_mode)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            if (opened == null) {
                return false; }

            // In read mode, only a Wellemex-secured mail that has not yet been opened as secured
            // is handed to OpenEncryptedMail. Any other read-mode mail returns without changes.
            if (is_read_mode)
            {
                if (opened.IsWellemexSecured())
                {
                    if (opened.IsOpenedSecured)
                    {
                        return false;
                    }
                    SharedGlobals.OpenEncryptedMail(opened, true, "EncryptButton_OnAction#195");
                    return false;
                }
                else
                {
                    return false;
                }
            }

            // The equality test matches Control alone, so Ctrl+Shift does not take this path. With
            // only Ctrl held the ribbon is repainted and no flag changes.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                opened.TaskRepaintRibbon();
                return false;
            }
            // The click is marked as manual before toggling, which stops the pressed getter from
            // re-applying the encrypted-thread default.
            opened.IsButtonEncryptManual = true;
            opened.ButtonEncryptToggle = true;
            opened.ToggleButtonClicked();
            // Once encryption is off, send-and-destroy is switched off too, and the ribbon is
            // repainted so both buttons redraw.
            if (!opened.IsButtonEncryptPressed && opened.IsButtonSendAndDestroyPressed)
            {
                opened.IsButtonSendAndDestroyPressed = false;
                opened.RepaintRibbon();
            }
            return true;
        }

        public static string EncryptButton_GetSuperTip(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }
            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            return Get_EncryptButton_GetSuperTip(opened, isReadMode(opened, ribbon));
        }

        /// <summary>
        /// Follows the same order as the label logic but returns an empty string wherever the label
        /// would show an error, and has no key-search step. During start-up or with no item it
        /// falls back to the not-secured tooltip.
        /// </summary>
        public static string Get_EncryptButton_GetSuperTip(OpenedMailItem opened, bool is_read_mode)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return Langs.GetQtText("email_not_secured_tooltip");
            }

            if (opened == null)
            {
                return Langs.GetQtText("email_not_secured_tooltip");
            }
            if (is_read_mode)
            {
                return "";
            }

            if (!Globals.WellemexAddIn.isLicense)
            {
                 return  "";
            }

            if (!myRenroLor.GetInstance().TokenConnected())
            {
                return "";
            }

            if (!opened.HasSenderCert)
            {
                return "";
            }

            if (!opened.SecureEveryMail)
            {
                if (opened.IsButtonEncryptPressed)
                {
                    return Langs.GetQtText("email_secured_tooltip");
                }
                if (!opened.IsButtonEncryptManual && opened.IsEncryptedThread())
                {
                    return Langs.GetQtText("email_secured_tooltip");
                }
                return Langs.GetQtText("email_not_secured_tooltip");
            }
            if (opened.HasSenderCert && opened.HasCert)
            {
                return Langs.GetQtText("email_secured_tooltip");
            }
            else
            {
                return Langs.GetQtText("email_not_secured_tooltip");
            }
        }

        // ===================================================================
        // !!! SEARCH BUTTON!!!
        public static string SearchButton_GetText(Office.IRibbonControl ribbon)
        {
            // The ribbon control is not used; null is passed and the Get_ method ignores it.
            return Get_SearchButton_GetText(null);
        }
        public static string Get_SearchButton_GetText(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }

            return Langs.GetQtText("Advanced search");
        }

        public static string SearchButton_GetSuperTip(Office.IRibbonControl ribbon)
        {
            return Get_SearchButton_GetSuperTip(null);
        }
        public static string Get_SearchButton_GetSuperTip(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }

            return Langs.GetQtText("$advanced_search_help");
        }

        public static bool SearchButton_GetEnabled(Office.IRibbonControl ribbon)
        {
            return Get_SearchButton_GetEnabled();
        }
        /// <summary>
        /// Enabled only when the current token grants CONTACT_SEARCH, and disabled while starting.
        /// </summary>
        public static bool Get_SearchButton_GetEnabled()
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            return myRenroLor.GetInstance().__IsPerm(Permissions.CONTACT_SEARCH);
        }

        public static void SearchButton_OnAction(Office.IRibbonControl ribbon)
        {
            Make_SearchButton_OnAction(null);
        }
        public static void Make_SearchButton_OnAction(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return;
            }
            try
            {
                // The permission is checked again at click time. Without it a message is shown
                // instead of the search form.
                if (!myRenroLor.GetInstance().__IsPerm(Permissions.CONTACT_SEARCH))
                {
                    LibGui.ShowInfoNoWnd(Langs.GetQtText("No permission for this function!"), null);
                    return;
                }

                Globals.WellemexAddIn.StartSearchForm();
            }
            catch { }
        }

        public static Bitmap SearchButton_GetImage(Office.IRibbonControl ribbon)
        {
            return Get_SearchButton_GetImage(null);
        }
        public static Bitmap Get_SearchButton_GetImage(OpenedMailItem opened)
        {
            return getTaggedBmp(Resources.searching, "Advanced search");
        }


        // ===================================================================
        // !!! INVITE BUTTON!!!
        public static string InviteButton_GetText(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }
            return Get_InviteButton_GetText(null);
        }
        public static string Get_InviteButton_GetText(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }


            // The key is looked up through Langs like every other label in this class.
            return Langs.GetQtText("Invite to GDPR");


        }
        public static Bitmap InviteButton_GetImage(Office.IRibbonControl ribbon)
        {
            return Get_InviteButton_GetImage(null);
        }
        public static Bitmap Get_InviteButton_GetImage(OpenedMailItem opened)
        {
            return getTaggedBmp(Resources.users, "users");
        }
        public static void InviteButton_OnAction(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return;
            }

            // The resolved item is passed on but Make_InviteButton_OnAction does not use it.
            Make_InviteButton_OnAction(OpenedMailItem.CreateFrom(ribbon, true));
        }
        public static void Make_InviteButton_OnAction(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return;
            }

            myRenroLor.GetInstance().RunWellemexInvite();
        }

        public static bool InviteButton_GetVisible(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            return Get_InviteButton_GetVisible(null);
        }
        public static bool Get_InviteButton_GetVisible(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            // Hidden whenever IsKestrelInstallation reports true, and hidden during start-up.
            return !myRenroLor.GetInstance().IsKestrelInstallation();
        }

        public static bool InviteButton_GetEnabled(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            // The token is required on the ribbon path only; the Get_ method checks just the
            // EMAIL_INVITE permission.
            if (!myRenroLor.GetInstance().TokenConnected())
            {
                return false;
            }

            return Get_InviteButton_GetEnabled();

        }

        public static bool Get_InviteButton_GetEnabled()
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }

            return myRenroLor.GetInstance().__IsPerm(Permissions.EMAIL_INVITE);
        }

        public static string InviteButton_GetSuperTip(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }

            return Get_InviteButton_GetSuperTip(OpenedMailItem.CreateFrom(ribbon, true));
        }

        /// <summary>
        /// Yields an empty tooltip in every case, with or without start-up.
        /// </summary>
        public static string Get_InviteButton_GetSuperTip(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }
            return String.Empty;
        }

        // ===================================================================
        // !!! HELP BUTTON !!!
        public static string HelpButton_GetText(Office.IRibbonControl ribbon)
        {
            // The help button has no start-up guard, so its label, image and click work while the
            // add-in is still starting.
            return Langs.GetQtText("Customer support");
        }
        public static Bitmap HelpButton_GetImage(Office.IRibbonControl ribbon)
        {
            return getTaggedBmp(Resources.help, "help");
        }
        public static void HelpButton_OnAction(Office.IRibbonControl ribbon)
        {
            // The help page address is fixed and does not depend on the mail or the token.
            string sUrl = "http://help.vendor.example";
            LibGui.OpenWebPage(sUrl);
        }

        // ===================================================================
        // !!! ABOUT BUTTON !!!
        public static string AboutButton_GetText(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }
            return Get_AboutButton_GetText(OpenedMailItem.CreateFrom(ribbon, true));
        }
        public static string Get_AboutButton_GetText(OpenedMailItem opened)
        {
            string mytalkey;

            // Check if the AddIn is initializing,
            // if so we get no (MyKestrelIsGarrovexInstalled)
            // and should not trigger a read task here,
            // since it's just a default return value
            // when init is finished its not being called anymore
            if (WellemexAddIn.InitingAddIn)
            {
                mytalkey = "Wellemex";
            }
            else
            {
                // Uses the same two-way name choice as the tooltip; only the first of the two
                // names is returned during start-up.
                mytalkey = myRenroLor.GetInstance().IsKestrelInstallation() ? "Garrovex" : "Wellemex";
            }
            return mytalkey;
        }
        public static string AboutButton_GetSuperTip(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }
            return Get_AboutButton_GetSuperTip(null);
        }
        public static string Get_AboutButton_GetSuperTip(OpenedMailItem opened)
        {

            if (WellemexAddIn.InitingAddIn)
            {
                return "";
            }

            // Builds three lines, for example "Wellemex library: <version>", then "<add-in name>
            // AddIn version: <version> (64 bit)", then "Windows: 64 bit". The lines are separated
            // by CRLF.
            string mytalkey = myRenroLor.GetInstance().IsKestrelInstallation() ? "Garrovex" : "Wellemex";
            String str = "";
            str += mytalkey + " library: " + myRenroLor.GetInstance().GetWellemexVersion();
            str += "\r\n";

            // Reports the Office bitness from OfficeVersions, separate from the Windows bitness on
            // the third line.
            string AddInBit = RenroLor.OfficeVersions.Is64bitOffice() ? "64" : "32";
            str += RenroLor.Lib.GetAddInName() + " AddIn version: " + RenroLor.Lib.GetAssemblyVersion() + " (" + AddInBit + " bit)";

            string OSBit = RenroLor.Lib.IsOs64() ? "64" : "32";
            str += "\r\n";
            str += "Windows: " + OSBit + " bit";

            return str;
           
        }
        public static Bitmap AboutButton_GetImage(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                // During start-up the default image is returned without querying the installation
                // type.
                return getTaggedBmp(Resources.mytalkey, "mytalkey");
            }
            return Get_AboutButton_GetImage(null);
        }
        public static Bitmap Get_AboutButton_GetImage(OpenedMailItem opened)
        {
            // Check if the AddIn is initializing,
            // if so we get no (MyKestrelIsGarrovexInstalled)
            // and should not trigger a read task here,
            // since it's just a default return value
            // when init is finished its not being called anymore
            if (WellemexAddIn.InitingAddIn)
            {
                return getTaggedBmp(Resources.mytalkey, "mytalkey");
            }

            // The installation type is read only after start-up, and the default image is used
            // unless IsKestrelInstallation is true.
            if (!myRenroLor.GetInstance().IsKestrelInstallation())
            {
                return getTaggedBmp(Resources.mytalkey, "mytalkey");
            }
            return getTaggedBmp(Resources.kestrel, "kestrel");
        }
        public static bool AboutButton_GetVisible(Office.IRibbonControl ribbon)
        {
            // Hidden during start-up, shown in every other case.
            if (WellemexAddIn.InitingAddIn)
            {
                return false;
            }
            return true;    // always visible!

        }
        public static void AboutButton_OnAction(Office.IRibbonControl ribbon)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return;
            }

            // CreateFrom may give null; the diagnostic path then skips to the normal client
            // launch.
            Make_AboutButton_OnAction(OpenedMailItem.CreateFrom(ribbon));
        }
        public static void Make_AboutButton_OnAction(OpenedMailItem opened)
        {
            if (WellemexAddIn.InitingAddIn)
            {
                return;
            }

            // With Shift and Ctrl held and an item open, a modal Diagnostic dialog is shown for
            // opened.Mail and the method returns. Without those keys, with no item, or if the
            // dialog throws, control falls through to RunWellemexClient.
            try
            {
                // SHIFT + CTRL
                if (System.Windows.Forms.Control.ModifierKeys == (System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control))
                {
                    if (opened != null)
                    {
                        Diagnostic f = new Diagnostic();
                        f.Initialize(opened.Mail);
                        f.ShowDialog();
                        return;
                    }
                }
            }
            catch { }

            // normal program flow        
            myRenroLor.GetInstance().RunWellemexClient(string.Empty);
            return;
        }

        // ===================================================================
        // !!! SETTING BUTTON !!!
        public static string SettingButton_GetText(Office.IRibbonControl ribbon)
        {
            return Langs.GetQtText("button_setting");
        }
        public static string SettingButton_GetSuperTip(Office.IRibbonControl ribbon)
        {
            // Without the EMAIL_PREFERENCES permission the tooltip explains the missing permission
            // instead of naming the button.
            if (!Permissions.IsPerm(Permissions.Functions.EMAIL_PREFERENCES))
            {
                return Langs.GetQtText("No permission for this function!");
            }

            return Langs.GetQtText("button_setting");
        }
        public static Bitmap SettingButton_GetImage(Office.IRibbonControl ribbon)
        {
            return Get_SettingButton_GetImage(null);
        }
        public static Bitmap Get_SettingButton_GetImage(OpenedMailItem opened)
        {
            return getTaggedBmp(Resources.setting, "setting");
        }
        public static void SettingButton_OnAction(Office.IRibbonControl ribbon)
        {
            Make_SettingButton_OnAction(OpenedMailItem.CreateFrom(ribbon));
        }
        /// <summary>
        /// Has no start-up guard, and with no item it does nothing. The token is checked before the
        /// permission, each with its own error dialog, and only then is the modal SettingForm
        /// opened for the item.
        /// </summary>
        public static void Make_SettingButton_OnAction(OpenedMailItem opened)
        {
            if (opened != null)
            {
                if (!myRenroLor.GetInstance().TokenConnected())
                {
                    LibGui.ShowError(Langs.GetQtText("err_no_token"), null, null, null);
                    return;
                }

                if (!Permissions.IsPerm(Permissions.Functions.EMAIL_PREFERENCES))
                {
                    LibGui.ShowError(Langs.GetQtText("No permission for this function!"), null, null, null);
                    return;
                }


                SettingForm openWnd = new SettingForm(opened);
                openWnd.ShowDialog();
                return;
            }
            else
            {
                return;
            }
        }

        // ===================================================================
        // !!!! DESTROY BUTTON !!!!
        public static string DestroyButton_GetText(Office.IRibbonControl ribbon)
        {
            return Langs.GetQtText("button_destroy");
        }
        public static Bitmap DestroyButton_GetImage(Office.IRibbonControl ribbon)
        {
            return getTaggedBmp(Resources.destroy_email, "destroy_email");
        }
        /// <summary>
        /// This overload returns no image for a null item; otherwise it gives the same tagged image
        /// as the ribbon callback.
        /// </summary>
        public static Bitmap DestroyButton_GetImage(OpenedMailItem opened, bool is_read_mode)
        {
            if (opened == null)
            {
                return null;
            }

            return getTaggedBmp(Resources.destroy_email, "destroy_email");
        }
        /// <summary>
        /// Pressed and enabled are fixed values; whether the button is shown is governed by
        /// DestroyButton_GetVisible.
        /// </summary>
        public static bool DestroyButton_GetPressed(Office.IRibbonControl ribbon)
        {
            return false;
        }
        public static bool DestroyButton_GetEnabled(Office.IRibbonControl ribbon)
        {
            return true;
        }

        public static bool DestroyButton_OnAction(Office.IRibbonControl ribbon)
        {
            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            if (opened == null)
            {
                return false; // this is not an outlook mail!
            }

            // The user must confirm; declining returns false and leaves the mail untouched.
            bool really = LibGui.ShowQuestion(Langs.GetQtText("really_destroy_email"), Langs.GetQtText("really_destroy_email_title"));
            if (!really)
            {
                return false;
            }

            // Returns true once the destroy call has been made on the item.
            opened.DestroyThisEmail();
            return true;
        }

        public static bool DestroyButton_GetVisible(Office.IRibbonControl ribbon)
        {
            OpenedMailItem opened = OpenedMailItem.CreateFrom(ribbon);
            if (opened == null)
            {
                return false; // this is not an outlook mail!
            }
            string id = opened.GetID;

            // Visibility is decided by OpenedMailItems.IsDestroyableItem for the item's ID, so
            // only items that collection marks as destroyable show the button.
            return ((bool)OpenedMailItems.GetInstance().IsDestroyableItem(id));
        }

        /// <summary>
        /// Yields an empty tooltip for every item.
        /// </summary>
        public static string DestroyButton_GetSuperTip(Office.IRibbonControl ribbon)
        {
            return string.Empty;
        }
        // ===================================================================
    }
}
