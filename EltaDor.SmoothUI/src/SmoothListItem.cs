using System.Collections.Generic;
using EltaDor.SmoothUI.Utility;
using System.Drawing;
using System.Windows.Forms;

namespace EltaDor.SmoothUI
{
    /// <summary>
    /// This is a sub-item of the SmoothList that has Font, TextColor and HoverColor.
    /// </summary>

    public class SmoothListItem : SmoothItem
    {
        #region Variables

        #region Attributes
        /// <summary>
        /// The rectangle enclosing the text.
        /// </summary>
        protected Rectangle textRect;
        /// <summary>
        /// Brush used to paint Text.
        /// </summary>
        protected SolidBrush brushText;
        /// <summary>
        /// Brush used to paint the background.
        /// </summary>
        protected SolidBrush brushBack;
        /// <summary>
        /// The backgroun image bytmap.
        /// </summary>
        protected Bitmap background;
        /// <summary>
        /// Sets the alignment of the text.
        /// </summary>
        protected HorizontalAlign align;
        /// <summary>
        /// Stores the last selected color.
        /// </summary>
        private GlossyColor lastSelectedColor;

        /// <summary>
        /// Marks that this item saw the MouseDown, so only that press restores the saved color.
        /// </summary>
        private bool isDown;
        #endregion

        #region Properties


        #region Attributes
        Size lastSize;
        /// <summary>
        /// Font of the text
        /// </summary>
        public Font Font = new Font(FontFamily.GenericMonospace, 9, FontStyle.Regular);
        /// <summary>
        /// Text color.
        /// </summary>
        protected Color textColor = Color.Black;
        /// <summary>
        /// Unused.
        /// </summary>
        protected Color oldColor = Color.White;
        /// <summary>
        /// The item's backColor.
        /// </summary>
        protected Color backColor = Color.White;

        /// <summary>
        /// The glossy color of the background when the item is selected.
        /// </summary>
        protected GlossyColor selectedColor = GlossyColor.GlossyRed;

        /// <summary>
        /// The color of the item when it is under the user's finger.
        /// </summary>
        protected GlossyColor hoverColor = GlossyColor.GlossyOrange;

        /// <summary>
        /// Whether the item is currently selected by the user in the parent SmoothList.
        /// </summary>
        protected bool isSelected;
        #endregion
        #endregion

        #region External types
        /// <summary>
        /// The item's text
        /// </summary>
        protected string text = "";
        /// <summary>
        /// Whether to highlihgt the item when the user's finger is under it.
        /// </summary>
        public bool AllowHovering = true;
        #endregion
        #endregion

        #region Ctor
        /// <summary>
        /// Creates a SmoothItem.
        /// </summary>
        public SmoothListItem() 
        {
            // The list is still null here, so only the field changes; the background bitmap is
            // built when the list assigns Bounds.
            Height = SmoothDrawing.IsQVGA ? 70 : 100;
            brushText = new SolidBrush(TextColor);
            brushBack = new SolidBrush(BackColor);
        }
        #endregion

        #region Properties

        #region External Types
        /// <summary>
        /// Controls the alignment of the text in the item.
        /// </summary>
        public HorizontalAlign TextAlign
        {
            get
            {
                return align;
            }
            set
            {
                align = value;
            }
        }

        /// <summary>
        /// Gets/sets the item's SelectedColor.
        /// </summary>
        public GlossyColor SelectedColor
        {
            get
            {
                return selectedColor;
            }
            set
            {
                if (selectedColor == value)
                    return;
                selectedColor = value;
                // Without a list only the field changes; OnResize builds the bitmap later.
                if (List != null)
                {
                    updateBackground();
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets/sets the HoverColor value.
        /// </summary>
        public GlossyColor HoverColor
        {
            get
            {
                return hoverColor;
            }
            set
            {
                if (hoverColor == value)
                    return;
                hoverColor = value;
                if (List != null)
                {
                    updateBackground();
                }
            }
        }

        /// <summary>
        /// Refreshes the caching of the background bitmap.
        /// </summary>
        protected virtual void updateBackground()
        {
            // Cached by color name and size and shared between items, so an item never disposes
            // it.
            if (SharedResources.Instance[SelectedColor.ToString(), Width, Height] == null)
            {
                Bitmap buffer = new Bitmap(Width, Height);
                using (Graphics g = Graphics.FromImage(buffer))
                {
                    SmoothDrawing.FillGlossy(g, 0, 0, Width, Height, SelectedColor);
                }
                SharedResources.Instance[SelectedColor.ToString(), Width, Height] = buffer;
            }
            background = SharedResources.Instance[SelectedColor.ToString(), Width, Height];
        }
        /// <summary>
        /// Somple MouseDown handler to handle MouseHover property.
        /// </summary>
        /// <param name="e"></param>
        protected internal override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (AllowHovering)
            {
                isDown = true;
                // Hover works by swapping SelectedColor itself, so reading SelectedColor during a
                // press returns the hover color.
                lastSelectedColor = SelectedColor;
                SelectedColor = HoverColor;
            }
        }
        /// <summary>
        /// Simple MouseUp handler to handle MouseHover property.
        /// </summary>
        protected internal override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (AllowHovering)
            {
                // The list can send MouseUp without a preceding MouseDown, for example when a drag
                // starts. Restoring then would apply a stale saved color.
                if (isDown)
                {
                    SelectedColor = lastSelectedColor;
                    isDown = false;
                }
            }
        }
        #endregion
        #endregion

        #region IsSelected
        /// <summary>
        /// Whether the user has previously clicked the item.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
        }
        #endregion
        #region Ctors
        /// <summary>
        /// Creates a SmoothItem with Text already set.
        /// </summary>
        /// <param name="Text"></param>
        public SmoothListItem(string Text)
            : this()
        {
            this.Text = Text;
        }
        #endregion
        #region Text
        /// <summary>
        /// Gets/sets the Text property.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (value == text)
                    return;
                text = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// For internal use. Paints the item by filling in the background and calling PaintSmooth.
        /// </summary>
        /// <param name="g"></param>
        protected internal override void OnPaint(Graphics g)
        {
            textRect = ClientRectangle;
            // Unselected items get a flat fill; selected ones get the cached glossy bitmap.
            if (!isSelected)
                g.FillRectangle(brushBack, textRect);
            else AlphaBlending.BitBlt(g, background);
            SizeF textSize = g.MeasureString(text, Font);
            // Estimates wrapped lines to center the text. For example, text 250 px wide in a 100
            // px item gives 3 lines; at 12 px per line that is 36 px, so Height 70 adds 17 to Y.
            int lines = (int)((double)textSize.Width / textRect.Width) + 1;
            int textHeight = (int)(textSize.Height * lines);
            textRect.Y += ((Height - textHeight) / 2);

            // Left adds 5 px padding and Center uses the single-line width; any other value leaves
            // X at 0.
            if (TextAlign == HorizontalAlign.Left)
                textRect.X += 5;
            else if (TextAlign == HorizontalAlign.Center)
                textRect.X = (Width - (int)textSize.Width) / 2;
            g.DrawString(Text, Font, brushText, textRect);
        }
        #endregion
        #region Color Properties
        /// <summary>
        /// Gets/sets the BackColor property.
        /// </summary>
        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                if (value == backColor)
                    return;
                backColor = value;
                brushBack.Dispose();
                brushBack = new SolidBrush(backColor);
            }
        }

        /// <summary>
        /// Gets/sets TextColor.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                if (value == textColor)
                    return;
                textColor = value;
                brushText.Dispose();
                brushText = new SolidBrush(textColor);
            }
        }
        /// <summary>
        /// Calls updateBackground() to refresh the background image.
        /// </summary>
        protected override void OnResize()
        {
            base.OnResize();
            if (Size == lastSize || Width == 0 || Height == 0)
                return;
            lastSize = Size;
            updateBackground();
        }



        /// <summary>
        /// Must call base.Dispose().
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The font is disposed with the item, so a Font object shared by several items
                    // breaks once any of them is disposed.
                    if (Font != null)
                        Font.Dispose();
                    brushText.Dispose();
                    brushBack.Dispose();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
                base.Dispose(disposing);
        }
        #endregion
        #region Focus
        /// <summary>
        /// Notifies the item that it is selected/deselected. Do not use.
        /// </summary>
        protected internal override void OnFocusChanged(bool select)
        {
            base.OnFocusChanged(select);
            isSelected = select;
            // Selection forces white text and deselection black, replacing any TextColor set
            // before.
            if (select)
                TextColor = Color.White;
            else TextColor = Color.Black;
            Invalidate();
        }

        #endregion
    }
}
