namespace MelroNix.Gui {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using RenroLor;

    /// <summary>
    /// ready to use widgets and other GUI tools
    /// </summary>
    public class LibGui {
        
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(
            IntPtr hWnd
        );
        
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(
            IntPtr hWnd, 
            int nCmdShow
        );
        
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(
            IntPtr hWnd, 
            int nIndex
        );

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;

        private const int GWL_STYLE = -16;

        private const Int64 WS_MINIMIZE = 0x20000000L;

        /// <summary>
        /// MessageBox with "Not implemented" text
        /// </summary>
        /// <param name="wndHandler"></param>
        public static void ShowNotImplemented(IWin32Window wndHandler = null, TaskCaller tcaller = null) {
            if (tcaller == null) {
                MessageBox.Show(
                    wndHandler,
                    Langs.GetQtText("gui:NotImplemented")
                );
            } else {
                // Runs the message box through the task caller rather than directly from the
                // calling thread.
                tcaller.Call<DialogResult>(() => { // use this for message window
                    return MessageBox.Show(
                        wndHandler,
                        Langs.GetQtText("gui:NotImplemented")
                    );
                });
            }
        }

        /// <summary>
        /// show standard error window
        /// </summary>
        /// <param name="message"></param>
        /// <param name="wndHandler"></param>
        /// <param name="add_caption"></param>
        /// <param name="tcaller"></param> use filled reference when called in Task
        public static void ShowError(string message, IWin32Window wndHandler, string add_caption = null, TaskCaller tcaller = null) {
            string cap = "Wellemex";
            if (!string.IsNullOrEmpty(add_caption)) {
                // The extra caption is trimmed and appended after a space, e.g. "Wellemex" plus "
                // Setup " gives "Wellemex Setup".
                cap = string.Format("{0} {1}", cap, add_caption.Trim());
            }
            if (tcaller == null) {
                FormMessageBox.ShowMe(wndHandler, cap, message, true);
            } else {
                // Shown through the task caller, on the thread that made it (the UI thread), not
                // on the calling task's thread.
                tcaller.Call(() => FormMessageBox.ShowMe(wndHandler, cap, message, true));
            }
        }

        /// <summary>
        /// show error without wnd, in some situations is better to prevent window handle exceptions
        /// - for example calling from Task and not having window parent, etc (and it clearly says no parent
        /// in the message when shown with null instead of handler   :-\
        /// </summary>
        /// <param name="message"></param>
        /// <param name="add_caption"></param>
        public static void ShowErrorNoWnd(string message, string add_caption = null, TaskCaller tcaller = null) {
            ShowError(message, null, add_caption, tcaller);
        }

        /// <summary>
        /// show standard info window
        /// </summary>
        /// <param name="message"></param>
        /// <param name="wndHandler"></param>
        public static void ShowInfo(string message, IWin32Window wndHandler = null, TaskCaller tcaller = null) {
            if (tcaller == null) {
                FormMessageBox.ShowMe(wndHandler, "Wellemex", message, false);
            } else {
                tcaller.Call(() => FormMessageBox.ShowMe(wndHandler, "Wellemex", message, false));
            }
        }

        public static void ShowInfoNoWnd(string message, TaskCaller tcaller = null) {
            ShowInfo(message, null, tcaller);
        }

        /// <summary>
        /// show modal yes-no question
        /// </summary>
        /// <param name="question"></param>
        /// <param name="caption"></param>
        /// <param name="wndHandler"></param>
        /// <returns></returns>
        public static bool ShowQuestion(string question, string caption, IWin32Window wndHandler) {
            return System.Windows.Forms.DialogResult.Yes ==
                MessageBox.Show(wndHandler,
                    question,
                    caption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question
                );
        }

        /// <summary>
        /// show modal yes-no question
        /// </summary>
        /// <param name="question"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static bool ShowQuestion(string question, string caption) {
            return System.Windows.Forms.DialogResult.Yes ==
                MessageBox.Show(
                    null,
                    question,
                    caption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question
                );
        }

        public static bool OpenWebPage(string http) {
            // Null or empty input opens nothing and returns false.
            if (string.IsNullOrEmpty(http)) return false;
            string httpLow = http.ToLower();
            if (!httpLow.StartsWith("http://") && !httpLow.StartsWith("https://")) {
                http = "http://" + http;
            }
            // Process.Start with a URL hands it to the shell's default handler. Errors from that
            // handler surface as exceptions here, not as a false return.
            System.Diagnostics.Process.Start(http);
            return true;
        }

        /// <summary>
        /// if minimaized, WINDOW2 to SHOWORMAL, always uncovers the windows of the same group - TOP
        /// uses Win32 API, which is more complex but more flexible
        /// </summary>
        /// <param name="my_process"></param>
        internal static void showWindowTop(Process my_process) {
            // A null process means the current one. Its MainWindowHandle is the window that gets
            // raised.
            if (my_process==null) my_process = Process.GetCurrentProcess();
            IntPtr app_window_handle = my_process.MainWindowHandle;

            // GetWindowLong returns an int and WS_MINIMIZE is a long, so the style is widened
            // before masking. The bit is 0x20000000, which is positive, so the comparison holds.
            if ((GetWindowLong(app_window_handle, GWL_STYLE) & WS_MINIMIZE) == WS_MINIMIZE) {
                // Restores only a minimized window. SetForegroundWindow alone would not
                // un-minimize it.
                ShowWindow(app_window_handle, SW_SHOWNORMAL );
            }
            SetForegroundWindow(app_window_handle);
        }

        /// <summary>
        /// find my process and show it
        /// </summary>
        /// <param name="myProcessName">hardcoded process name</param>
        public static bool FindAndShowInstance(string myProcessName = null) {
            // More than one process can match the name. Only the first one returned is raised.
            Process[] p_array = Process.GetProcessesByName(myProcessName);
            if (p_array.Length == 0) return false;
            showWindowTop(p_array[0]);
            return true;
        }

        /// <summary>
        /// - if this window es minimalized, show it "fixed top" on all other windows
        /// - useful when you want to get to your program fast, such as running in system tray
        /// - uses Windows.Forms approach, simple but not that flexible
        /// </summary>
        /// <param name="myProcess">current process</param>
        /// <param name="formApp">the window form</param>
        public static void ShowWindowOnTop(Form formApp, Process my_process=null, bool stayTopMost=false) {
            // showWindowTop restores and raises the process main window. The TopMost toggle below
            // then puts this form above other top-level windows.
            if (my_process == null) my_process = Process.GetCurrentProcess();
            showWindowTop(my_process);
            if (formApp != null) { 
                formApp.TopMost = true;
                formApp.Focus();
                if (!stayTopMost) {
                    // Keeps TopMost on for a moment so the form is raised above other windows
                    // before it drops back to normal z-order. The calling thread is blocked for
                    // these 200 ms.
                    System.Threading.Thread.Sleep(200);
                    formApp.TopMost = false;
                }
            }
        }

        /// <summary>
        /// def+free block and try wait for cycling BGW
        /// </summary>
        /// <param name="bgw"></param>
        public static void WaitForBgWorker(BackgroundWorker bgw, int delay=50) {
            if (bgw == null) return;
            // IsBusy clears only after the worker's completion is dispatched back to the thread
            // that started it. DoEvents pumps that thread's messages so the loop can end when it
            // runs on the UI thread. Without it the loop would never exit.
            while (bgw.IsBusy) {
                System.Windows.Forms.Application.DoEvents();
                // A delay of zero or less spins without sleeping, using full CPU while messages
                // are pumped.
                if (delay > 0) Thread.Sleep(delay);
            }
        }

    }
}
