/*
 * Panel drawn like a group box: a caption near the top left and a border whose top edge runs
 * through the middle of the caption, broken where the caption sits. The Designer shows the plain
 * Panel painting. At run time OnPaint draws the caption first and then uses its measured size to
 * place the gap in the top line. The border color lives in one pen kept by the BorderColor
 * property.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

namespace LanraDor
{
    public class TalkeyGroupBox : Panel
    {
        #region Border design
        [EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
        [Description("Color of group box border.")]
        [Category("Custom")]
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
                // Setting a color disposes the previous pen and creates a new one, which the next
                // paint uses.
                if (pen_border != null) pen_border.Dispose();
                pen_border = new Pen(value);
            }
        }
        #endregion
        #region background
        [EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
        public Image BackgroundImage { get; set; }
        #endregion
        [EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
        public string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }
        [EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
        public int CornerRadius = 10;

        private Pen pen_border;
        public TalkeyGroupBox()
        {
            pen_border = new Pen(Color.FromArgb(193, 200, 206));
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
            {
                base.OnPaint(e);
                return;
            }
            DrawGroupBox(e);
        }
        private void DrawGroupBox(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle tBounds = ClientRectangle;
            int padding = 8;
            Color disabledTextColor = Color.Silver;
            Color disabledShadowColor = disabledTextColor;
            // The caption area is inset 8 pixels from both sides, so on a box 200 pixels wide it
            // spans x 8 to 192.
            tBounds.X += padding;
            tBounds.Width -= 2 * padding;
            Size tSize;
            using (Brush brush = new SolidBrush(ForeColor))
            {
                using (StringFormat format = new StringFormat())
                {
                    format.HotkeyPrefix = ShowKeyboardCues ? System.Drawing.Text.HotkeyPrefix.Show : System.Drawing.Text.HotkeyPrefix.Hide;
                    if (RightToLeft == RightToLeft.Yes)
                    {
                        format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                    }

                    // The measured size, wrapped to the caption area's width, decides where the
                    // top line stops and starts again.
                    tSize = Size.Ceiling(g.MeasureString(this.Text, this.Font, tBounds.Width, format));
                    if (Enabled == true)
                    {
                        g.DrawString(Text, Font, brush, tBounds, format);
                    }
                    else
                    {
                        // A disabled box draws its caption etched in silver instead of in
                        // ForeColor.
                        ControlPaint.DrawStringDisabled(g, Text, Font, disabledShadowColor, tBounds, format);
                    }
                }
            }

            int labelX = padding; //x-postion of the label text
            if (RightToLeft == RightToLeft.Yes)
            {
                // Right-to-left captions are drawn at the right of the caption area, so the gap
                // moves there: a width of 200 and a caption of 50 give labelX = 8 + (184 - 50) =
                // 142.
                labelX += (tBounds.Width - tSize.Width);
            }

            // The end of the gap, clamped to 6 pixels short of the right edge when the caption is
            // wider than the box.
            int labelW = Math.Min(labelX + tSize.Width, Width - 6); //width of caption, scaled as needed

            // Half the font height puts the top line level with the middle of the caption.
            int labelY = FontHeight / 2;

            // Draws the left edge, the bottom edge, the top segment before the caption, the top
            // segment after it, and the right edge. Left-to-right example: a width of 200 and a
            // caption of 50 leave the top line at x 1 to 8 and 58 to 199.
            g.DrawLine(pen_border, 0, labelY, 0, Height - 2);
            g.DrawLine(pen_border, 0, Height - 1, Width, Height - 1);
            g.DrawLine(pen_border, 1, labelY, labelX, labelY);
            g.DrawLine(pen_border, labelW, labelY, Width - 1, labelY);
            g.DrawLine(pen_border, Width - 1, labelY, Width - 1, Height - 1);


        }

        void drawRoundedRectangle(Graphics gfx, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor)
        {
            int StrokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
            Bounds = Rectangle.Inflate(Bounds, -StrokeOffset, -StrokeOffset);

            DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;
            GraphicsPath gfxPath = new GraphicsPath();
            gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gfxPath.CloseAllFigures();

            gfx.FillPath(new SolidBrush(FillColor), gfxPath);
            gfx.DrawPath(DrawPen, gfxPath);
        }
    }
}
