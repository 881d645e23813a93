using System.IO;
using System.Windows.Forms;
using Xunit;

namespace LanraDor.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Touching Installed runs its static set-up before the first test.
        /// </summary>
        public DialogTests() { Installed.Ensure(); }

        static TokenHelper.EnterTokenResults EnterPin(string pin)
        {
            // The timer acts while the modal dialog is open. Disposing it when EnterTokenPassword
            // returns stops it acting on later dialogs.
            using (Installed.User((form, tick) =>
            {
                Installed.Find(form, "tbPin").Text = pin;
                ((Button)Installed.Find(form, "butLogin")).PerformClick();
            }))
                return TokenHelper.EnterTokenPassword();
        }

        [Fact]
        public void RightPinLogsIn()
        {
            Installed.Token("1234");
            Assert.Equal(TokenHelper.EnterTokenResults.Ok, EnterPin("1234"));
            Assert.True(myTalkeyLib.GetInstance().IsUserLogged());
            // Logged in already: no dialog.
            Assert.Equal(TokenHelper.EnterTokenResults.Ok, TokenHelper.EnterTokenPassword());
        }

        [Fact]
        public void WrongPinGivesBadPinAndAttemptsLeft()
        {
            Installed.Token("1234");
            Assert.Equal(TokenHelper.EnterTokenResults.TokenError, EnterPin("9999"));
            Assert.Equal(160, TokenHelper.GetLastTokenErrorCode());
            Assert.Equal("err_bad_password", TokenHelper.GetLastTokenError());
            // Three attempts less one wrong PIN leaves 2.
            Assert.Equal(2, myTalkeyLib.GetInstance().GetTokenAttempts());
            Assert.False(myTalkeyLib.GetInstance().IsUserLogged());
        }

        [Fact]
        public void LastWrongPinBlocksTheToken()
        {
            // With one attempt left, one wrong PIN blocks the token. After that, even the right
            // PIN gives TokenBlocked.
            Installed.Token("1234", attempts: 1);
            Assert.Equal(TokenHelper.EnterTokenResults.TokenBlocked, EnterPin("9999"));
            Assert.Equal("err_token_blocked", TokenHelper.GetLastTokenError());
            Assert.Equal(TokenHelper.EnterTokenResults.TokenBlocked, EnterPin("1234"));
        }

        [Fact]
        public void NoTokenShowsNoDialog()
        {
            Installed.NoToken();
            Assert.Equal(TokenHelper.EnterTokenResults.TokenNotConnected, TokenHelper.EnterTokenPassword());
            Assert.Equal("err_no_token", TokenHelper.GetTokenError(-1));
            Assert.Equal("err_token48", TokenHelper.GetTokenError(48));
            // As asserted here, 255 comes back as "FF".
            Assert.Equal("FF", TokenHelper.GetTokenError(255));
        }

        [Fact]
        public void BackCancelsAndLoginStaysOffBelowFourCharacters()
        {
            Installed.Token("1234");
            bool loginEnabled = true;
            TokenHelper.EnterTokenResults result;
            using (Installed.User((form, tick) =>
            {
                Installed.Find(form, "tbPin").Text = "123";
                // Three characters are one short of the four that enable Login.
                loginEnabled = Installed.Find(form, "butLogin").Enabled;
                ((Button)Installed.Find(form, "butBack")).PerformClick();
            }))
                result = TokenHelper.EnterTokenPassword();
            Assert.False(loginEnabled);
            Assert.Equal(TokenHelper.EnterTokenResults.Cancel, result);
            // Back cancels without spending an attempt, so all 3 remain.
            Assert.Equal(3, myTalkeyLib.GetInstance().GetTokenAttempts());
        }

        [Fact]
        public void KeyDialogClosesOnceTheTokenIsConnected()
        {
            Installed.NoToken();
            bool result;
            using (Installed.User((form, tick) =>
            {
                // First OK without the key: the dialog stays; then the key goes in.
                if (tick == 1)
                    Installed.Token("1234");
                ((Button)Installed.Find(form, "butClose")).PerformClick();
            }))
                result = FormPlugToken.ShowTokenForm(true);
            // ShowTokenForm returns true only after a click made with the token connected.
            Assert.True(result);
        }

        [Fact]
        public void WaitFormShowsLabelAndPercent()
        {
            using (FormWait wait = new FormWait())
            {
                wait.SetLabel("Working");
                wait.StartShow();
                wait.Show();
                wait.SetLabelPercent(40);
                Control percent = Installed.Find(wait, "labProgress");
                Assert.True(percent.Visible);
                // The percent text carries a space before the sign: 40 gives "40 %".
                Assert.Equal("40 %", percent.Text);
                Assert.Equal("Working", Installed.Find(wait, "waitFormLabel").Text);
                wait.CloseShow();
                wait.Hide();
            }
        }

        [Fact]
        public void DraggingTheHeaderGoesThroughUser32()
        {
            using (Form form = new Form())
            {
                form.Show();
                // The test only requires that this call returns without throwing.
                FormMoving.Moving(form.Handle, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            }
        }
    }
}
