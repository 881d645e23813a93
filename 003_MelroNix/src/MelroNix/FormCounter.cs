/*
 * Shows one large number on a see-through background, since white is the TransparencyKey; SetText
 * replaces it.
 */
namespace MelroNix
{
    using System.Windows.Forms;

    public partial class FormCounter : Form
    {
        public FormCounter()
        {
            this.InitializeComponent();
        }

        public void SetText(string text)
        {
            label1.Text = text;
        }
    }
}
