/*
 * Draws a gradient button that flips a boolean on each press and shows "Yes" or "No" in its
 * bottom-right corner. A press first runs the base handler, which marks the button pressed and
 * invalidates it. It then toggles Value, whose setter invalidates again. Painting reads Value and
 * the pressed state to pick the word and its brush.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace EltaDor.SmoothUI
{
    /// <summary>
    /// Impelements a gradient button with with a Yes/No indicator.
    /// </summary>

    public class SmoothBooleanButton : SmoothButton
    {
        /// <summary>
        /// Parameterless consructor.
        /// </summary>
        public SmoothBooleanButton()
            : base("") 
        {
            TextVerticalAlign = VerticalAlign.Top;
            TextHorizontalAlign = HorizontalAlign.Left;
        }

        private bool value;
        /// <summary>
        /// Gets/sets the value.
        /// </summary>
        public bool Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Paints the button.
        /// </summary>
        /// <param name="g"></param>
        protected override void PaintSmooth(Graphics g)
        {
            base.PaintSmooth(g);
            String s = Value ? "Yes" : "No";
            SizeF size = g.MeasureString(s, Font);
            Rectangle r = ClientRectangle;
            // The word is anchored 10 px from the right edge and 5 px from the bottom. For
            // example, a 30 px wide word on a 100 px button starts at X = 60.
            r.X = Width - ((int)size.Width + 10);
            r.Y = Height - ((int)size.Height + 5);
            if (isPressed)
            {
                g.DrawString(s, Font, pressedBrushText, r);
                return;
            }
            g.DrawString(s, Font, brushText, r);
        }

        /// <summary>
        /// Used internally.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Toggling happens on press, not release, so every touch changes the value.
            Value = !Value;
        }
    }
}
