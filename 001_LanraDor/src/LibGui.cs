using System.Windows.Forms;

namespace LanraDor
{
    public static class LibGui
    {
        /// <summary>
        /// Brings the form above other windows: TopMost set, then activated.
        /// </summary>
        public static void ShowWindowOnTop(Form form)
        {
            if (form == null) return;
            form.TopMost = true;
            form.Activate();
            form.Focus();
        }
    }
}
