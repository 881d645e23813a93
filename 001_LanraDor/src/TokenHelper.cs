/*
 * Shows the PIN dialog when a token is connected but no user is logged in. The dialog's last error
 * code is kept in static state for the getters and for GetTokenError, which turns a code into
 * localized text. A static flag stops a second dialog from opening while one is open.
 */
using System;
using System.Windows.Forms;

namespace LanraDor
{
    public class TokenHelper
    {
        static bool formPinIsOpened = false;
        public enum EnterTokenResults { Ok = 0, Cancel, TokenError, TokenNotConnected, IgnoredError, TokenBlocked };

        /// <summary>
        /// Owner window passed to ShowDialog.
        /// </summary>
        public static IWin32Window WndHandler = null;
        static IntPtr formPinHandler = IntPtr.Zero;
        static int lastTokenError = 0;

        /// <summary>
        /// Checks run in this order: an open dialog returns IgnoredError, a missing token returns
        /// TokenNotConnected, and a logged-in user returns Ok. Only then is the modal dialog shown,
        /// blocking until it closes. Later checks override earlier ones: a "!" password gives
        /// Cancel, any nonzero error gives TokenError, and 0x0A4 (164) gives TokenBlocked, so a
        /// cancel with error 160 ends as TokenError.
        /// </summary>
        public static EnterTokenResults EnterTokenPassword(string fileName = "")
        {
            EnterTokenResults ret = EnterTokenResults.IgnoredError;
            if (formPinIsOpened) { return ret; }

            if (!myTalkeyLib.GetInstance().TokenConnected())
            {
                return EnterTokenResults.TokenNotConnected;
            }

            if (myTalkeyLib.GetInstance().IsUserLogged(fileName))
            {
                return EnterTokenResults.Ok;
            }

            // Cleared only here, so the early returns above leave the previous error readable.
            lastTokenError = 0;
            FormEnterPin fenter = new FormEnterPin();
            fenter.TopMost = true;
            fenter.TopLevel = true;
            formPinIsOpened = true;

            formPinHandler = fenter.Handle;

            LibGui.ShowWindowOnTop(fenter);
            fenter.Focus();
            fenter.ShowDialog(WndHandler);

            lastTokenError = fenter.GetLastTokenError;

            formPinHandler = IntPtr.Zero;
            formPinIsOpened = false;
            ret = EnterTokenResults.Ok;
            if (fenter.GetPassword == "!")
            {
                ret = EnterTokenResults.Cancel;
            }
            if (lastTokenError != 0)
            {
                ret = EnterTokenResults.TokenError;
            }
            if (lastTokenError == 0x0A4)
            {
                ret = EnterTokenResults.TokenBlocked;
            }
            return ret;
        }
        public static string GetLastTokenError()
        {
            return GetTokenError(lastTokenError);
        }
        public static int GetLastTokenErrorCode()
        {
            return lastTokenError;
        }
        /// <summary>
        /// Zero gives empty text and -1 or -2 the no-token text. 48 and 98 give the token-error
        /// text followed by the decimal code, 160 the bad-password text with GetTokenAttempts, and
        /// 164 the blocked text. Any other code gives its hexadecimal digits, e.g. 255 gives "FF".
        /// </summary>
        public static string GetTokenError(int error)
        {
            if (error == 0) { return string.Empty; }

            string str = error.ToString("X");

            switch (error)
            {
                case 0:     return string.Empty;
                case -1:    return Langs.GetQtText("err_no_token");
                case -2:    return Langs.GetQtText("err_no_token");
                case 48:    str = Langs.GetQtText("err_token") + error.ToString(); break;
                case 98:    str = Langs.GetQtText("err_token") + error.ToString(); break;
                case 160:   str = Langs.GetQtText("err_bad_password", myTalkeyLib.GetInstance().GetTokenAttempts()); break;
                case 164: str = Langs.GetQtText("err_token_blocked"); break;
            }
            return str;
        }
    }
}
