/*
 * Asks for the token PIN through a modal dialog and turns token error codes into display text.
 * EnterTokenPassword keeps static state. One part is a flag that blocks a second dialog while one
 * is open. The other is the last error code the dialog reported, which GetLastTokenError and
 * GetLastTokenErrorCode read back afterwards.
 */
namespace RenroLor
{
    using System;
    using FormEnterPin = LanraDor.FormEnterPin;
    using System.Windows.Forms;
    using MelroNix.Gui;

    /// <summary>
    /// TokenHelper
    /// </summary>
    public class TokenHelper
    {
        /// <summary>
        /// Owner window passed to ShowDialog; when it is null the dialog is shown without an owner.
        /// </summary>
        public static IWin32Window WndHandler = null;

        public enum EnterTokenResults
        {
            Ok = 0,
            Cancel = 1,
            TokenError = 2,
            TokenNotConnected = 3,
            IgnoredError = 4,
            TokenBlocked = 5
        }

        private static bool formPinIsOpened = false;
        private static IntPtr formPinHandler = IntPtr.Zero;
        private static int lastTokenError = 0;

        public static TokenHelper.EnterTokenResults EnterTokenPassword(string fileName="")
        {
            TokenHelper.EnterTokenResults res = EnterTokenResults.IgnoredError;

            // A call made while the dialog is open returns IgnoredError at once. This return and
            // the next two leave lastTokenError set from the previous attempt.
            if (formPinIsOpened) return res;

            if (!myRenroLor.GetInstance().TokenConnected()) return TokenHelper.EnterTokenResults.TokenNotConnected;
            if (myRenroLor.GetInstance().IsUserLogged(fileName)) return EnterTokenResults.Ok;

            lastTokenError = 0;

            FormEnterPin f = new FormEnterPin();
            f.TopMost = true;
            f.TopLevel = true;

            formPinIsOpened = true;
            // Reading Handle creates the window handle before the dialog is shown.
            formPinHandler = f.Handle;
            LibGui.ShowWindowOnTop(f, null, true);
            f.Focus();
            f.ShowDialog(WndHandler);
            lastTokenError = f.GetLastTokenError;

            formPinHandler = IntPtr.Zero;
            formPinIsOpened = false;

            // Later checks override earlier ones: Ok, then Cancel when the password is "!", then
            // TokenError for any nonzero code, then TokenBlocked for 164. So a cancel that reports
            // code 160 ends as TokenError.
            res = TokenHelper.EnterTokenResults.Ok;

            if (f.GetPassword == "!")
            {
                res = TokenHelper.EnterTokenResults.Cancel;
            }

            if (lastTokenError != 0)
            {
                res = TokenHelper.EnterTokenResults.TokenError;
            }

            if (lastTokenError == 164)
            {
                res = TokenHelper.EnterTokenResults.TokenBlocked;
            }

            return res;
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
        /// GetTokenError
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static string GetTokenError(int error)
        {
            // Code 0 means no error. Codes without a case come back as hexadecimal, so 255 gives
            // "FF". Codes 48 and 98 get their decimal number appended to the text, and 160 passes
            // GetTokenAttempts() as the text argument.
            if (error == 0) return string.Empty;

            string e = error.ToString("X");
            switch (error)
            {
                case -1:
                case -2:
                    e = Langs.GetQtText("err_no_token");
                    break;
                case 48:
                case 98:
                    e = Langs.GetQtText("err_token") + error.ToString();
                    break;
                case 160:
                    e = Langs.GetQtText("$wrong_password", myRenroLor.GetInstance().GetTokenAttempts());
                    break;
                case 164:
                    e = Langs.GetQtText("err_token_blocked");
                    break;
                case 0:
                    e = string.Empty;
                    break;
                default:
                    break;
            }

            return e;
        }
    }
}
