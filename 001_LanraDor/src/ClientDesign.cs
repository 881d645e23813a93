using System.Windows.Forms;

namespace LanraDor
{
    /// <summary>
    /// Common look of the client's forms: window parameters and the default panel design.
    /// </summary>
    public static class ClientDesign
    {
        const int CS_DROPSHADOW = 0x20000;

        /// <summary>
        /// Adds a drop shadow to the window class when dropShadow is set.
        /// </summary>
        public static CreateParams ApplyParams(CreateParams cp, bool dropShadow)
        {
            if (dropShadow)
                cp.ClassStyle |= CS_DROPSHADOW;
            return cp;
        }

        /// <summary>
        /// Default (non-Kestrel) design: the header gets the gradient and the side panel the line.
        /// </summary>
        public static void ApplyDefaultDesign(Panel left, Panel top)
        {
            if (left != null)
                left.BackgroundImage = Icons.back_line_opacity;
            if (top != null)
                top.BackgroundImage = Icons.back_gradient;
        }
    }
}
