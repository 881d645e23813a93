/*
 * ComboBox that paints its own one-pixel border and the selected text: user painting is switched
 * on, and the drawing happens in OnPaintBackground, using a rectangle recomputed whenever the size
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace LanraDor
{
    public class TalkeyComboBox : ComboBox
    {
        private Rectangle myRect;
        public TalkeyComboBox()
        {
            pen_border = new Pen(Color.FromArgb(193, 200, 206));
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SizeChanged += new EventHandler(TalkeyComboBox_SizeChanged);
        }

        void TalkeyComboBox_SizeChanged(object sender, EventArgs e)
        {
            Size myNewSize = this.Size;
            // DrawRectangle covers width + 1 pixels, so a 120 x 21 box uses a 119 x 20 rectangle
            // to keep the right and bottom edges visible.
            myNewSize.Width -= 1;
            myNewSize.Height -= 1;
            myRect = new Rectangle(DisplayRectangle.Location, myNewSize);
        }
        #region "Graficke vylepseni"
        #region Border design
        [EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
        public Color BorderColor
        {
            get
            {
                if (pen_border == null)
                    return Color.Transparent;
                return pen_border.Color;
            }
            set
            {
                // Each color change creates a new pen and disposes the previous one.
                if (pen_border != null) pen_border.Dispose();
                pen_border = new Pen(value);
            }
        }
        private Pen pen_border;
        #endregion
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            System.Drawing.Graphics g = pevent.Graphics;
            g.DrawRectangle(pen_border, myRect);
            // With no selection only the border is drawn; otherwise the selected item's text goes
            // at a fixed 4, 4 offset in ForeColor.
            if (this.SelectedIndex >= 0)
            {
                using (SolidBrush brush = new SolidBrush(ForeColor))
                    g.DrawString(Items[SelectedIndex].ToString(), Font, brush, 4, 4);
            }
        }
        #endregion
    }
}
