// Example of LanraDor (001): shows the PIN dialog and prints the result, then the "insert your
// key" dialog. With a PIN argument it types that PIN into the dialog and presses OK in the second
// one, as a user would (for a run under xvfb-run, which has no window manager to send keys to); run.sh prepares the engine stand-in's state.
using System;
using System.Windows.Forms;
using LanraDor;

namespace LanraDorExample
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string pin = args.Length > 0 ? args[0] : null;
            if (pin != null)
            {
                Timer typist = new Timer { Interval = 500 };
                typist.Tick += (s, e) => TypeInto(Application.OpenForms[Application.OpenForms.Count - 1], pin);
                typist.Start();
            }

            TokenHelper.EnterTokenResults result = TokenHelper.EnterTokenPassword();
            Console.WriteLine("PIN dialog: {0}", result);
            if (result == TokenHelper.EnterTokenResults.TokenError || result == TokenHelper.EnterTokenResults.TokenBlocked)
                Console.WriteLine("error {0}: {1}, attempts left {2}", TokenHelper.GetLastTokenErrorCode(),
                    TokenHelper.GetLastTokenError(), myTalkeyLib.GetInstance().GetTokenAttempts());
            Console.WriteLine("logged in: {0}", myTalkeyLib.GetInstance().IsUserLogged());

            bool connected = FormPlugToken.ShowTokenForm(true);
            Console.WriteLine("insert-your-key dialog: key connected {0}", connected);
            return result == TokenHelper.EnterTokenResults.Ok ? 0 : 2;
        }

        /// <summary>
        /// Types the PIN into the PIN dialog's box and clicks Login; clicks OK in the key dialog.
        /// </summary>
        static void TypeInto(Form form, string pin)
        {
            if (form is FormEnterPin)
            {
                form.Controls.Find("tbPin", true)[0].Text = pin;
                ((Button)form.Controls.Find("butLogin", true)[0]).PerformClick();
            }
            else if (form is FormPlugToken)
                ((Button)form.Controls.Find("butClose", true)[0]).PerformClick();
        }
    }
}
