using System;
using EltaDor.SmoothUI.Utility;
using System.Drawing;
using System.Windows.Forms;
namespace EltaDor.SmoothUI
{
    /// <summary>
    /// A gradient button.
    /// </summary>

    public class SmoothButton : SmoothLabel
    {
        #region Variables

        #region Attributes
        /// <summary>
        /// Comes from the SharedResources cache and is shared by every button with the same pressed
        /// color and size. It is not owned by one button.
        /// </summary>
        protected Bitmap backDown;//bg image for down state
        protected bool isPressed;

        private Size lastSize;
        #endregion
        #region Properties

        #region External types
        /// <summary>
        /// Color of text when button is down
        /// </summary>
        protected SolidBrush pressedBrushText = new SolidBrush(Color.White);
        /// <summary>
        /// BackColor when button is down
        /// </summary>
        private GlossyColor pressedBackColor = GlossyColor.GlossyBlue;
        #endregion
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SmoothButton()
        {
            // QVGA screens get a smaller font. The text constructor below uses 10 pt on every
            // screen.
            if (SmoothDrawing.IsQVGA)
                Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
            else
                Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);

        }

        /// <summary>
        /// Constructs the SmoothButton.
        /// </summary>
        /// <param name="text"></param>
        public SmoothButton(string text)
            : base(text) 
        {
            Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
        }
        #endregion

        #region Properties
        #region External types

        /// <summary>
        /// Color of text when button is down.
        /// </summary>
        public Color PressedTextColor
        {
            get
            {
                return pressedBrushText.Color;
            }
            set
            {
                pressedBrushText.Color = value;
            }
        }

        /// <summary>
        /// BackColor when button is down.
        /// </summary>
        public GlossyColor PressedBackColor
        {
            get
            {
                return pressedBackColor;
            }
            set
            {
                // Skips rebuilding the pressed bitmap when the color is unchanged.
                if (pressedBackColor == value)
                    return;
                pressedBackColor = value;
                // Before the first sizing there is nothing to rebuild; OnResize builds it.
                if (Width > 0 && Height > 0)
                    updateBackground();
            }
        }
        #endregion
        #endregion

        #region Overriden Methods

        /// <summary>
        /// Refreshes the cached backgrounds when the size changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // A zero-sized Bitmap cannot be created, and an unchanged size would only rebuild the
            // same bitmaps.
            if (Size == lastSize || Width == 0 || Height == 0)
                return;
            lastSize = Size;
            base.OnResize(e);
            updateBackground();
        }
        /// <summary>
        /// Used to update the backdowncolor.
        /// </summary>
        protected override void updateBackground()
        {
            // Base runs first so the normal background is refreshed along with the pressed one.
            base.updateBackground();
            

            // The cache key is color name plus width and height, so each combination is drawn once
            // and then reused.
            string key = PressedBackColor.ToString();

            if (SharedResources.Instance[key, Width, Height] == null)
            {
                Bitmap buffer = new Bitmap(Width, Height);
                using (Graphics g = Graphics.FromImage(buffer))
                {
                    SmoothDrawing.FillGlossy(g, 0, 0, Width, Height, PressedBackColor);
                }
                SharedResources.Instance[key, Width, Height] = buffer;
            }
            backDown = SharedResources.Instance[key, Width, Height];
        }
        /// <summary>
        /// Called when the user touches the button.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            isPressed = true;
            Invalidate();
        }
        /// <summary>
        /// Called when the user releases the button.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            isPressed = false;
            Invalidate();
        }

        /// <summary>
        /// Paints the surface of the button (optimized)
        /// </summary>
        /// <param name="g"></param>
        protected override void PaintSmooth(Graphics g)
        {
            // While pressed, both the background and the text brush switch to the pressed
            // variants.
            if (isPressed) //if button is down, use alternate brush and background
            {
                AlphaBlending.BitBlt(g, backDown);
                g.DrawString(text, Font, pressedBrushText, textRect);
            }
            else
            { 
                AlphaBlending.BitBlt(g, background);
                g.DrawString(text, Font, brushText, textRect);
            }
            // Drawn at Width - 1 and Height - 1 so the right and bottom border pixels stay inside
            // the surface.
            g.DrawRectangle(borderPen, new Rectangle(0, 0, Width - 1, Height - 1));
        }
       
        #endregion
    }
    
}
