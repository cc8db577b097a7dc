/*
 * Draws a custom push button as a rounded or square-cornered shape whose fill color follows a
 * three-way mouse state, with centered text, an optional centered image and an optional
 * rectangular border. The mouse overrides update the private state field and call Invalidate, and
 * OnPaint reads that field to choose the fill, so each visual change happens through a repaint.
 * The Click event is passed on only while the state is Clicked. A companion designer hides
 * inherited properties from the design-time property grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SamplesBrowser
{
    [ToolboxBitmap(typeof(Button))]
    [Designer(typeof(ColorButtonDesigner))]
    internal class ColorButton : Control
    {
        #region Simple ColorButton Class
        /// <summary>
        /// Mouse-driven visual state: OnPaint maps Normal, MouseOver and Clicked to normalColor,
        /// hoverColor and pressedColor, while a disabled control ignores the state and uses
        /// disabledColor.
        /// </summary>
        private enum State
        {
            Normal,
            MouseOver,
            Clicked
        }

        private State state = State.Normal;

        private Image _image;
        private bool _drawBorder = false;

        /// <summary>
        /// Corner radius in pixels; each corner arc is drawn inside a square of side radius * 2,
        /// and zero or a negative value gives square corners.
        /// </summary>
        private int radius = 14;
        Color normalColor = Color.Pink;
        Color hoverColor = Color.Red;
        Color pressedColor = Color.DarkRed;
        Color disabledColor = Color.DarkGray;
        Color _borderColor = Color.FromArgb(122, 122, 122);

        public ColorButton()
        {
            Size = new Size(200, 40);
            Font = DefaultFont;
            // ResizeRedraw is needed because the outline is rebuilt from ClientRectangle on every
            // paint, so a resize must repaint. DoubleBuffer with AllPaintingInWmPaint paints
            // off-screen in one pass, Selectable lets the control take focus and UserMouse sends
            // mouse handling to the overrides below.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        public Color NormalColor
        {
            get { return normalColor; }
            set
            {
                normalColor = value;
                Invalidate();
            }
        }

        public Color HoverColor
        {
            get { return hoverColor; }
            set
            {
                hoverColor = value;
            }
        }

        public Color PressedColor
        {
            get { return pressedColor; }
            set
            {
                pressedColor = value;
            }
        }

        public Color DisabledColor
        {
            get { return disabledColor; }
            set
            {
                disabledColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Overridden so that a text change repaints, because the text is drawn by OnPaint.
        /// </summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        public int Radius
        {
            get => radius;
            set
            {
                radius = value;
                Invalidate();
            }
        }

        public Image Image
        {
            get => _image;
            set
            {
                _image = value;
                Invalidate();
            }
        }

        public bool DrawBorder
        {
            get => _drawBorder;
            set
            {
                _drawBorder = value;
                Invalidate();
            }
        }

        public Color BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            var sf = new StringFormat(StringFormat.GenericTypographic);
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            Rectangle r = ClientRectangle;
            var gp = new GraphicsPath();
            // Builds the outline clockwise from the top-left corner: each arc sweeps 90 degrees
            // and each line joins two arc ends. With the default 200x40 size and radius 14, the
            // top-left arc sits in the box (0,0,28,28) and the top edge runs from x=14 to x=186.
            if (radius > 0)
            {
                gp.AddArc(r.Left, r.Top, radius * 2, radius * 2, 180, 90);
                gp.AddLine(r.Left + radius, r.Top, r.Right - radius, r.Top);
                gp.AddArc(r.Right - radius * 2, r.Top, radius * 2, radius * 2, 270, 90);
                gp.AddLine(r.Right, r.Top + radius, r.Right, r.Bottom - radius);
                gp.AddArc(r.Right - radius * 2, r.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);
                gp.AddLine(r.Right - radius, r.Bottom, r.Left + radius, r.Bottom);
                gp.AddArc(r.Left, r.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);
                gp.AddLine(r.Left, r.Bottom - radius, r.Left, r.Top + radius);
            }
            else
            {
                gp.AddLine(r.Left, r.Top, r.Right, r.Top);
                gp.AddLine(r.Right, r.Top, r.Right, r.Bottom);
                gp.AddLine(r.Right, r.Bottom, r.Left, r.Bottom);
                gp.AddLine(r.Left, r.Bottom, r.Left, r.Top);
            }

            // Text is laid out 3 pixels inside each edge, so a 200x40 button centers its text in
            // (3,3,194,34).
            var textBounds = ClientRectangle;
            textBounds.Inflate(-3, -3);

            if (Enabled)
            {
                switch (state)
                {
                    case State.Normal:
                        using (var fill = new SolidBrush(normalColor)) e.Graphics.FillPath(fill, gp);
                        using (var text = new SolidBrush(ForeColor)) e.Graphics.DrawString(Text, Font, text, textBounds, sf);
                        break;
                    case State.MouseOver:
                        using (var fill = new SolidBrush(hoverColor)) e.Graphics.FillPath(fill, gp);
                        using (var text = new SolidBrush(ForeColor)) e.Graphics.DrawString(Text, Font, text, textBounds, sf);
                        break;
                    case State.Clicked:
                        using (var fill = new SolidBrush(pressedColor)) e.Graphics.FillPath(fill, gp);
                        using (var text = new SolidBrush(ForeColor)) e.Graphics.DrawString(Text, Font, text, textBounds, sf);
                        break;
                }
            }
            else
            {
                using (var fill = new SolidBrush(disabledColor)) e.Graphics.FillPath(fill, gp);
                // Disabled text uses the system gray text color instead of ForeColor.
                using (var text = new SolidBrush(SystemColors.GrayText)) e.Graphics.DrawString(Text, Font, text, textBounds, sf);
            }

            if (Image != null)
            {
                // Centered with integer division and drawn at the image's own size, so a 32x32
                // image on a 200x40 button lands at (84,4); an image larger than the button gets a
                // negative offset and is clipped at the edges.
                var point = new Point(Width / 2 - Image.Width / 2, Height / 2 - Image.Height / 2);
                e.Graphics.DrawImageUnscaled(Image, point);
            }

            // The border follows the full client rectangle rather than the rounded path, so its
            // corners stay square even when Radius is positive.
            if (DrawBorder)
            {
                using (var borderPen = new Pen(BorderColor))
                {
                    e.Graphics.DrawRectangle(borderPen, ClientRectangle);
                }
            }

            gp.Dispose();
            sf.Dispose();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // In this and the other three mouse overrides, a disabled control keeps its state and
            // skips the base call, so the matching mouse event is not raised to listeners.
            if (Enabled)
            {
                state = State.Normal;
                Invalidate();
                base.OnMouseLeave(e);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (Enabled)
            {
                state = State.MouseOver;
                Invalidate();
                base.OnMouseEnter(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (Enabled)
            {
                // Releasing the button returns the state to MouseOver; only leaving the control
                // resets it to Normal.
                state = State.MouseOver;
                Invalidate();
                base.OnMouseUp(e);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (Enabled)
            {
                state = State.Clicked;
                Invalidate();
                base.OnMouseDown(e);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Click is forwarded only while enabled and in the Clicked state, which only
            // OnMouseDown sets; OnMouseUp and OnMouseLeave move the state away from it.
            if (Enabled && state == State.Clicked)
                base.OnClick(e);
        }
        #endregion
    }

    /// <summary>
    /// Attached to ColorButton through its Designer attribute; PostFilterProperties removes the
    /// listed names from the property dictionary the designer shows.
    /// </summary>
    public class ColorButtonDesigner : System.Windows.Forms.Design.ControlDesigner
    {
        protected override void PostFilterProperties(System.Collections.IDictionary properties)
        {
            //remove unneede properties for this custom control
            properties.Remove("AllowDrop");
            properties.Remove("BackColor");
            properties.Remove("BackgroundImage");
            properties.Remove("ContextMenu");
            properties.Remove("FlatStyle");
            properties.Remove("ImageAlign");
            properties.Remove("ImageIndex");
            properties.Remove("ImageList");
            properties.Remove("TextAlign");
        }
    }

}
