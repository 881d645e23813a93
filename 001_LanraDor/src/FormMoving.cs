/*
 * Lets a control drag a window: on a left mouse press it releases mouse capture and sends a
 * caption-press message, so Windows runs its own window-move loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LanraDor
{
    public class FormMoving
    {
        /// <summary>
        /// pro prutah   
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [DllImportAttribute("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();

        public static void Moving(IntPtr handle, MouseEventArgs e)
        {
            if (e == null)
                return;
            if (e.Button == MouseButtons.Left)
            {
                // The pressed control holds the mouse capture; releasing it lets the caption-press
                // message sent next start the system move.
                ReleaseCapture();
                SendMessage(handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }
        public FormMoving(IntPtr handle)
        {
        }
        public static void  AddMovingEvent(Control c)
        {
            if (c == null)
                return;
            c.MouseDown += new MouseEventHandler(c_MouseDown);
        }

        /// <summary>
        /// Uses the sender's own handle, so the message goes to that control rather than to its
        /// form.
        /// </summary>
        private static void c_MouseDown(object sender, MouseEventArgs e)
        {
            Control c = sender as Control;
            if (c == null)
                return;
            Moving(c.Handle, e);
        }
    }
}
