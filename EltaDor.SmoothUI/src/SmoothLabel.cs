/*
 * Draws a label off-screen: a cached background bitmap is blitted into a bitmap owned by the
 * control, the text is drawn over it at a precomputed rectangle, and the result is blitted to the
 * screen in one step. OnResize rebuilds that bitmap and its Graphics, then refreshes the
 * background and the text rectangle, so most setters only need to recompute one of these and call
 * Invalidate. Background bitmaps come from SharedResources, keyed by a name plus the control's
 * size, so labels with the same size and colour share one bitmap.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using EltaDor.SmoothUI;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothUI
{
    public class SmoothLabel : Control, ITransition
    {

        #region fields

        protected Color textColor;
        protected SolidBrush brushText;
        protected Rectangle textRect;
        protected Bitmap background;
        /// <summary>
        /// Off-screen surface sized to the control; g draws into it, and both are replaced on every
        /// real size change.
        /// </summary>
        protected Bitmap bmp;
        protected Graphics g;
        protected Pen borderPen;
        protected GlossyColor backColor;
        protected bool usePlainColor = false;
        /// <summary>
        /// Size for which bmp was last built; resetting it to Size.Empty makes OnResize rebuild
        /// even when the size has not changed.
        /// </summary>
        private Size lastSize;
        protected string text;

        #endregion

        public HorizontalAlign TextHorizontalAlign = HorizontalAlign.Center;

        public VerticalAlign TextVerticalAlign = VerticalAlign.Middle;

        /// <summary>
        /// The color doesn't change when the mouse hover button.
        /// </summary>
        public bool UsePlainColor
        {
            get { return usePlainColor; }
            // Resetting lastSize gets past the size guard in OnResize, so the background is
            // rebuilt at once along the other path.
            set { usePlainColor = value; lastSize = Size.Empty; OnResize(EventArgs.Empty); }
        }

        public SmoothLabel()
        {
            text = "";

            // IsQVGA is true when the primary screen is at most 320 pixels tall; such small
            // screens get the 9-point font.
            if (SmoothDrawing.IsQVGA)
            {
                Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
            }
            else
            {
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Regular);
            }

            textColor = System.Drawing.Color.White;
            brushText = new SolidBrush(textColor);
            borderPen = new Pen(System.Drawing.Color.FromArgb(90, 90, 90), 1);
            backColor = GlossyColor.GlossyBlack;

            textRect = Rectangle.Empty;
        }

        #region resize

        protected override void OnResize(EventArgs e)
        {
            // Skips calls where the size is unchanged or either dimension is zero, so the bitmaps
            // are built only for a real, non-empty size.
            if (Size == lastSize || Width == 0 || Height == 0) return;
            lastSize = Size;

            try
            {
                // On the first resize bmp and g are still null; the empty catch lets the method go
                // on to create them.
                bmp.Dispose();
                g.Dispose();
            }
            catch { }
            bmp = new Bitmap(Width, Height);
            g = Graphics.FromImage(bmp);

            updateBackground();
            updateTextRectangle();

            base.OnResize(e);
        }

        protected virtual void updateBackground()
        {
            // Plain mode draws a white to light-grey gradient with a one-pixel border and caches
            // it under one fixed id, so every plain label of the same size shares it.
            if (UsePlainColor)
            {
                var id = "SmoothLabelPlainColor";
                if (SharedResources.Instance[id, this.Width, this.Height] == null)
                {
                    var bmp = new Bitmap(Width, Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.FillGradient(ClientRectangle, System.Drawing.Color.FromArgb(255, 255, 255), System.Drawing.Color.FromArgb(225, 225, 225), SmoothDrawing.FillDirection.TopToBottom);
                        g.DrawRectangle(borderPen, new Rectangle(0, 0, Width - 1, Height - 1));
                    }
                    SharedResources.Instance[id, this.Width, this.Height] = bmp;
                }
                background = SharedResources.Instance[id, this.Width, this.Height];
            }
            else
            {
            // Glossy mode keys the cache on the GlossyColor's name, so each colour and size pair
            // is rendered once.
            string id = backColor.ToString();
            if (SharedResources.Instance[id, this.Width, this.Height] == null)
            {
                var bmp = new Bitmap(Width, Height);
                using (var g = Graphics.FromImage(bmp))
                {
                    // BackColor here is this class's GlossyColor property, not Control.BackColor.
                    g.FillGlossy(0, 0, Width, Height, BackColor);
                }
                SharedResources.Instance[id, this.Width, this.Height] = bmp;
            }
            background = SharedResources.Instance[id, this.Width, this.Height];
            }
        }

        protected virtual void updateTextRectangle()
        {
            // A 1x1 bitmap supplies a Graphics for measuring without touching the control's own
            // surface, so this works before bmp exists.
            using (var dummyBmp = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(dummyBmp))
                {
                    var sf = g.MeasureString(text, Font);
                    // Starting from the client rectangle means only X and Y change; width and
                    // height stay the control's, so the text may run past the right and bottom
                    // edges of the bitmap.
                    textRect = ClientRectangle;

                    if (TextHorizontalAlign == HorizontalAlign.Center)
                    {
                        // The cast applies to the difference before halving: Width 240 and text
                        // 100.6 wide give (int)139.4 = 139, then 139 / 2 = 69. Text wider than the
                        // control gives a negative X.
                        textRect.X = (int)(Width - sf.Width) / 2;
                    }
                    else if (TextHorizontalAlign == HorizontalAlign.Left)
                    {
                        textRect.X = 5;
                    }
                    else if (TextHorizontalAlign == HorizontalAlign.Right)
                    {
                        // Right alignment keeps a 5-pixel margin: Width 240 and text 100 wide give
                        // X = 240 - 105 = 135.
                        textRect.X = (int)(Width - (sf.Width + 5));
                    }

                    if (TextVerticalAlign == VerticalAlign.Middle)
                    {
                        textRect.Y = (int)(Height - sf.Height) / 2;
                    }
                    else if (TextVerticalAlign == VerticalAlign.Top)
                    {
                        textRect.Y = 5;
                    }
                    else if (TextVerticalAlign == VerticalAlign.Bottom)
                    {
                        textRect.Y = (int)(Height - (sf.Height + 5));
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides Control.BackColor. Setting it rebuilds the cached background and repaints.
        /// </summary>
        public GlossyColor BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                // The background is rebuilt here because OnResize will not run again unless the
                // size changes.
                backColor = value;
                updateBackground();
                Invalidate();
            }
        }

        public System.Drawing.Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                // A SolidBrush holds its own colour, so a new brush is needed; the early return
                // avoids replacing it for the same colour.
                if (textColor == value) return;
                textColor = value;
                brushText.Dispose();
                brushText = new SolidBrush(textColor);
            }
        }

        #endregion

        public SmoothLabel(string Text)
            : this()
        {
            // Goes through the Text property, so the text rectangle is measured at once against
            // the current, possibly zero, size.
            this.Text = Text;
        }

        /// <summary>
        /// Hides Control.Text. Setting it remeasures textRect and repaints.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                updateTextRectangle();
                Invalidate();
            }
        }

        /// <summary>
        /// Lets SmoothPage render this label into its transition bitmap by the same path as a
        /// normal paint.
        /// </summary>
        public virtual void PaintForTransition(PaintEventArgs p)
        {
            OnPaint(p);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The whole label is redrawn into bmp on each paint, then bmp is copied to the screen
            // in a single blit.
            PaintSmooth(g);
            AlphaBlending.BitBlt(e.Graphics, bmp);
        }

        protected virtual void PaintSmooth(Graphics g)
        {
            AlphaBlending.BitBlt(g, background);
            g.DrawString(text, Font, brushText, textRect);
        }

        /// <summary>
        /// Left empty because the blit in OnPaint covers the whole client area, so erasing it first
        /// is not needed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// The background is not disposed here because SharedResources owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // bmp and g are still null when the label was never sized.
            try
            {
                g.Dispose();
                bmp.Dispose();
            }
            catch { }
            // The pen and brush are created by this control in its constructor and setters, so it
            // disposes them.
            borderPen.Dispose();
            brushText.Dispose();
            base.Dispose(disposing);
        }
    }
}
