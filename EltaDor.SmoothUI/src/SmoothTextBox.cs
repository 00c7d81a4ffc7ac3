/*
 * A labelled text entry control: a borderless native TextBox hosted on a SmoothLabel surface that
 * paints a background, an optional label and a white rounded frame around the box. OnResize sizes
 * the box's font and position, then builds unfocused and focused framed images through
 * updateBackground and the textBoxRect setter; PaintSmooth picks one of them by the box's focus.
 * Focus changes toggle the soft input panel, Enter raises DoAction, and PaintForTransition copies
 * the native box's pixels into a bitmap for transitions. SmoothActionBox narrows the box by 35
 * pixels for a tappable icon that also raises DoAction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EltaDor.SmoothUI.Utility;
using Microsoft.WindowsCE.Forms;

namespace EltaDor.SmoothUI
{
    /// <summary>
    /// A greate looking TextBox component
    /// </summary>
    public class SmoothTextBox : SmoothLabel
    {
        #region "Members"
        /// <summary>
        /// Title drawn above the text box; when empty, OnResize lays out the box alone, centred
        /// vertically.
        /// </summary>
        private string label = "";

        /// <summary>
        /// Label color while the text box has focus; textFocusedBrush holds a brush of this color.
        /// </summary>
        private Color textColorFocused = Color.White;
        /// <summary>
        /// Glossy fill used while focused; its name is part of the SharedResources key built in
        /// updateBackground.
        /// </summary>
        private GlossyColor backColorFocused = GlossyColor.GlossyBlue;
        /// <summary>
        /// The native edit control that does the actual text entry; as a child window it paints
        /// itself, and PaintSmooth only draws the frame around it.
        /// </summary>
        protected TextBox textBox = new TextBox();

        /// <summary>
        /// Soft input panel, enabled while the text box has focus and disabled when it loses it.
        /// </summary>
        private InputPanel inputPanel = new InputPanel();

        /// <summary>
        /// Full-size focused glossy fill taken from the SharedResources cache and shared by every
        /// control with the same color and size, so Dispose leaves it alone.
        /// </summary>
        protected Bitmap backFocused;
        /// <summary>
        /// Whole-control images with the white rounded frame already drawn: this one over
        /// backFocused, backTextBox over the unfocused background. PaintSmooth blits one of them on
        /// each paint.
        /// </summary>
        protected Bitmap backFocusedTextBox;
        protected Bitmap backTextBox;

        /// <summary>
        /// Snapshot of the text box's pixels at the box's size, drawn by PaintForTransition; it is
        /// white until a capture fills it and is cleared to white whenever Text changes.
        /// </summary>
        protected Bitmap textBitmap;

        /// <summary>
        /// Brush for the label while focused; created in the constructor and replaced by the
        /// TextColorFocused setter.
        /// </summary>
        private SolidBrush textFocusedBrush;

        /// <summary>
        /// Text box bounds in control coordinates; written through the textBoxRect property so the
        /// framed backgrounds are rebuilt.
        /// </summary>
        protected Rectangle _textBoxRect = Rectangle.Empty;

        /// <summary>
        /// Raised by Enter in the text box and, in SmoothActionBox, by a tap on the icon; see
        /// OnDoAction.
        /// </summary>
        public event EventHandler DoAction;

        #endregion

        /// <summary>
        /// Get the BaseTextBox, for eaxample for changing the BaseTextBox font .....
        /// </summary>
        public TextBox BaseTextBox
        {
            get { return textBox; }
        }

        /// <summary>
        /// Get/Set the label or title of the textbox
        /// </summary>
        public string Label
        {
            get { return label; }
            set
            {
                // Only stored: nothing calls OnResize here, so the label's layout changes at the
                // next resize to a different size.
                label = value;
            }
        }

        /// <summary>
        /// Get/Set the textcolor when textbox has the focus
        /// </summary>
        public Color TextColorFocused
        {
            get
            {
                return this.textColorFocused;
            }
            set
            {
                // An equal color keeps the current brush instead of disposing and recreating it.
                if (this.textColorFocused == value)
                    return;
                this.textColorFocused = value;
                // The constructor always creates a brush, so there is always one to dispose here.
                this.textFocusedBrush.Dispose();
                this.textFocusedBrush = new SolidBrush(this.textColorFocused);
            }
        }

        /// <summary>
        /// Get/Set the backgroundcolor when textbox has the focus
        /// </summary>
        public GlossyColor BackColorFocused
        {
            get
            {
                return this.backColorFocused;
            }
            set
            {
                if (this.backColorFocused == value)
                    return;
                this.backColorFocused = value;
                // Clearing lastSize makes OnResize skip its unchanged-size early return, so the
                // focused background is rebuilt in the new color without the control changing
                // size. SmoothActionBox checks this lastSize as well as its own.
                lastSize = new Size();
                OnResize(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SmoothTextBox()
        {
            // Font for the label; the text box's own font is chosen by OnResize.
            Font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Regular);
            // Built from the initial focused color so the TextColorFocused setter always finds a
            // brush to dispose.
            this.textFocusedBrush = new SolidBrush(TextColorFocused);

            this.TextHorizontalAlign = HorizontalAlign.Left;
            this.TextVerticalAlign = VerticalAlign.Top;

            // No native border: the rounded frame drawn into the background images surrounds the
            // box instead.
            textBox.BorderStyle = BorderStyle.None;

            #region "Handlers"
            // The focus handlers switch the input panel and repaint; KeyPress turns Enter into
            // DoAction.
            textBox.GotFocus += new System.EventHandler(textBox_GotFocus);
            textBox.LostFocus += new System.EventHandler(textBox_LostFocus);
            textBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(textBox_KeyPress);
            #endregion

            #region "Create & add base context menu"
            // The control's own context menu with Cut, Copy, Paste and Delete, all working on
            // textBox's selection and the clipboard.
            textBox.ContextMenu = new ContextMenu();

            MenuItem itemPaste = new MenuItem();
            itemPaste.Text = "Paste";
            itemPaste.Click += new System.EventHandler(pasteItem_Click);

            MenuItem itemCopy = new MenuItem();
            itemCopy.Text = "Copy";
            itemCopy.Click += new System.EventHandler(copyItem_Click);

            MenuItem itemDelete = new MenuItem();
            itemDelete.Text = "Delete";
            itemDelete.Click += new System.EventHandler(deleteItem_Click);

            MenuItem itemCut = new MenuItem();
            itemCut.Text = "Cut";
            itemCut.Click += new System.EventHandler(cutItem_Click);


            // The menu shows the items in this order, not in the order they were built above.
            textBox.ContextMenu.MenuItems.Add(itemCut);
            textBox.ContextMenu.MenuItems.Add(itemCopy);
            textBox.ContextMenu.MenuItems.Add(itemPaste);
            textBox.ContextMenu.MenuItems.Add(itemDelete);
            #endregion

            #region "Add textbox to controls"
            // Added as a child so the native box sits over the painted surface; OnResize sets its
            // size and position.
            Controls.Add(textBox);
            #endregion
        }

        #region "Popup menu clicks (delete, cut, copy, paste)"
        /// <summary>
        /// Rebuilds Text without the selected range; with no selection nothing changes. Example:
        /// "abcdef" with start 2 and length 2 becomes "abef".
        /// </summary>
        private void deleteItem_Click(object sender, EventArgs e)
        {
            if (textBox.SelectionLength > 0)
                textBox.Text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
        }

        private void cutItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Replacing Text in the delete step does not keep the caret, so it is set back to
                // where the selection began. Errors from either step are swallowed.
                int oldSel = textBox.SelectionStart;
                copyItem_Click(sender, e);
                this.deleteItem_Click(sender, e);
                textBox.SelectionStart = oldSel;
            }
            catch { }
        }

        private void copyItem_Click(object sender, EventArgs e)
        {
            // Only a non-empty selection reaches the clipboard, so copying nothing leaves its
            // previous content in place.
            if (!string.IsNullOrEmpty(textBox.SelectedText))
                Clipboard.SetDataObject(textBox.SelectedText);
        }

        private void pasteItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A clipboard without a string form gives null here; any exception, such as a
                // missing data object, ends in the empty catch.
                string insertText = (string)Clipboard.GetDataObject().GetData(typeof(string));
                // Without text on the clipboard the selection stays as it is.
                if (insertText == null)
                    return;
                // The selection start is still the insertion point after deleteItem_Click removes
                // the selection. Example: "abcdef" with "cd" selected and "XY" on the clipboard
                // becomes "abef", then "abXYef" with the caret at 4.
                int curPos = textBox.SelectionStart;
                deleteItem_Click(sender, e);

                string text = textBox.Text;

                textBox.Text = text.Substring(0, curPos) + insertText + text.Substring(curPos, text.Length - curPos);
                textBox.SelectionStart = curPos + insertText.Length;
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Size at which OnResize last ran its layout; an equal size skips the whole layout.
        /// SmoothActionBox reads it too.
        /// </summary>
        protected Size lastSize;
        /// <summary>
        /// Reisize event calculates the region, font size, height of textbox
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // Zero sizes are skipped as well, since the bitmaps below can't be created with a
            // width or height of 0.
            if (Size == lastSize || Width == 0 || Height == 0)
                return;
            // Recorded before any Height change below, so a nested OnResize raised by that change
            // compares against this size, and size keeps it for the check after the height
            // adjustment.
            Size size = lastSize = Size;
            base.OnResize(e);
            int targetHeight;
            // Target text box heights: 19 pixels on QVGA screens, 29 otherwise.
            if (SmoothDrawing.IsQVGA)
                targetHeight = 19;
            else
                targetHeight = 29;
            // Grows the font from 3 points one step at a time until the box is at least
            // targetHeight tall, relying on the box's height following its font. Once a layout has
            // reached the target the loop no longer runs, so later resizes keep that font.
            int fontSize = 3;
            while (textBox.Height < targetHeight)
            {
                textBox.Font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
                fontSize++;
            }
            // The control stays at least 30 pixels taller than the box; a 29 px box gives a
            // minimum of 59.
            int minHeight = textBox.Height + 30;
            Height = Height < minHeight ? minHeight : Height;
            // A changed Height raised OnResize again, and that call has laid out the new size.
            if (Size != size)
                return;

            try
            {
                // The empty catch covers the first layout, before these exist.
                bmp.Dispose();
                g.Dispose();
            }
            catch { }
            bmp = new Bitmap(Width, Height);
            g = Graphics.FromImage(bmp);

            if (string.IsNullOrEmpty(label))
            {
                // 10 px margins on both sides.
                textBox.Width = Width - 20;

                // Without a label the height becomes exactly box plus 30, which can also shrink
                // the control; a changed value re-enters OnResize, and this call then finishes the
                // same layout at the final size. Centring then gives, for a 29 px box, Height 59
                // and a top of 15.
                Height = textBox.Height + 30;
                textBox.Location = new Point(10, (Height - textBox.Height) / 2);
            }
            else
            {
                // Labelled layout: the box is Width - 55 wide at x 15, placed 10 px under the
                // estimated label height, with 20 px left below it.
                textBox.Width = Width - 10 - 45;
                SizeF lblSize = g.MeasureString(label, Font);
                // Estimates how many lines the wrapped label takes and multiplies by the line
                // height. For example, a label measuring 300x14 in a 240 px control gives 2 lines,
                // so labelHeight is 28.
                int labelHeight = (int)(lblSize.Height * ((int)(lblSize.Width / Width) + 1));
                textBox.Location = new Point(15, textRect.Y + labelHeight + 10);
                Height = textBox.Location.Y + textBox.Height + 20;
            }
            // The textBoxRect assignment that follows calls updateBackground again and draws the
            // frames over the fresh backgrounds.
            updateBackground();
            textBoxRect = textBox.Bounds;

            // The snapshot follows the box's size and starts white, like the box's own fill.
            if (textBitmap != null)
                textBitmap.Dispose();
            textBitmap = new Bitmap(textBoxRect.Width, textBoxRect.Height);
            using (Graphics graphicsText = Graphics.FromImage(textBitmap))
            {
                graphicsText.Clear(Color.White);
            }
        }

        /// <summary>
        /// Adds the focused glossy fill to the base backgrounds. It is drawn only the first time a
        /// color name and size occur, under a key such as "GlossyBlue,240,59", and read back from
        /// SharedResources afterwards.
        /// </summary>
        protected override void updateBackground()
        {
            base.updateBackground();

            //Focused Background
            string bckFocused = BackColorFocused.ToString();
            if (SharedResources.Instance[bckFocused, Width, Height] == null)
            {

                Bitmap bckFocusedBmp = new Bitmap(Width, Height);
                using (Graphics graphics = Graphics.FromImage(bckFocusedBmp))
                {
                    SmoothDrawing.FillGlossy(graphics, 0, 0, Width, Height, BackColorFocused);
                }
                SharedResources.Instance[bckFocused, Width, Height] = bckFocusedBmp;
            }
            backFocused = SharedResources.Instance[bckFocused, Width, Height];
        }
        /// <summary>
        /// Setting the rect rebuilds both framed backgrounds, with no check for an unchanged value.
        /// The frame reaches 5 px beyond the box on every side: bounds (10, 15, 220, 29) give a
        /// frame at (5, 10, 230, 39). The empty catches cover the first call, when no earlier
        /// images exist.
        /// </summary>
        protected virtual Rectangle textBoxRect
        {
            get
            {
                return _textBoxRect;
            }
            set
            {
                _textBoxRect = value;
                updateBackground();
                Rectangle rect = new Rectangle(textBoxRect.X - 5, textBoxRect.Y - 5, 5 + textBoxRect.Width + 5, textBoxRect.Height + 10);
                try { backTextBox.Dispose(); }
                catch { }

                backTextBox = new Bitmap(Width, Height);
                // Each framed image starts as a copy of the matching background, then gets the
                // white rounded box with a gray outline.
                using (Graphics graphics = Graphics.FromImage(backTextBox))
                using (Pen frame = new Pen(Color.Gray))
                {
                    AlphaBlending.BitBlt(graphics, background);
                    SmoothDrawing.FillRoundedRectangle(graphics, frame, Color.White, rect, new Size(5, 5));
                }

                try { backFocusedTextBox.Dispose(); }
                catch { }

                backFocusedTextBox = new Bitmap(Width, Height);
                using (Graphics graphicsFocused = Graphics.FromImage(backFocusedTextBox))
                using (Pen frame = new Pen(Color.Gray))
                {
                    AlphaBlending.BitBlt(graphicsFocused, backFocused);
                    SmoothDrawing.FillRoundedRectangle(graphicsFocused, frame, Color.White, rect, new Size(5, 5));
                }
            }
        }

        /// <summary>
        /// Enable the custom action (for another appareance of the control)
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDoAction(EventArgs e)
        {
            // Nothing happens without subscribers. Focusing the parent first takes focus from the
            // text box, so textBox_LostFocus disables the input panel before the handlers run.
            if (DoAction != null)
            {
                Parent.Focus();
                DoAction(this, e);
            }
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (character 13) raises DoAction and is marked handled so the text box does not
            // receive it.
            if (e.KeyChar == Convert.ToChar(Keys.Enter))
            {
                this.OnDoAction(EventArgs.Empty);
                e.Handled = true;
            }
        }

        #region "Events"
        private void textBox_LostFocus(object sender, EventArgs e)
        {
            // The repaint switches PaintSmooth to the unfocused frame and label brush;
            // textBox_GotFocus below does the reverse.
            inputPanel.Enabled = false;
            Invalidate();
        }

        private void textBox_GotFocus(object sender, System.EventArgs e)
        {
            inputPanel.Enabled = true;
            Invalidate();
        }
        #endregion

        #region "Transition helper"
        /// <summary>
        /// SmoothTextBox's PaintForTransition
        /// </summary>
        /// <param name="p"></param>
        public override void PaintForTransition(PaintEventArgs p)
        {
            // The native child window is not part of OnPaint, so the text box is drawn from
            // textBitmap afterwards. A focused box first hands focus to the parent.
            OnPaint(p);
            if (textBox.Focused)
                Parent.Focus();
            try
            {
                // Walks up the parents until a Form; the box is captured only when
                // SmoothPage.CurrentPage is among them. Otherwise the last snapshot, or its white
                // fill, is drawn.
                bool isOK = false;
                Control c = Parent;
                while (c != null && !(c is Form))
                {
                    if (c == SmoothPage.CurrentPage)
                    {
                        isOK = true;
                        break;
                    }
                    try
                    {
                        // A failing Parent lookup ends the walk without a capture.
                        c = c.Parent;
                    }
                    catch { c = null; }
                }
                if (isOK)
                {
                    using (Graphics g = Graphics.FromImage(textBitmap))
                    {
                        // Copies the text box's window pixels into textBitmap with SRCCOPY. Both
                        // device contexts are released after the copy, the bitmap's before the
                        // window's.
                        IntPtr hdcSrc = AlphaBlending.GetDC(textBox.Handle);
                        IntPtr hdcDest = g.GetHdc();
                        AlphaBlending.BitBlt(hdcDest, 0, 0, textBoxRect.Width, textBoxRect.Height, hdcSrc, 0, 0, AlphaBlending.TernaryRasterOperations.SRCCOPY);
                        g.ReleaseHdc(hdcDest);
                        AlphaBlending.ReleaseDC(textBox.Handle, hdcSrc);
                    }
                }
                // Any error while capturing or drawing is swallowed, and the frame goes on without
                // the box.
                p.Graphics.DrawImage(textBitmap, textBoxRect.X, textBoxRect.Y);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Get/Set the text of the textbox
        /// </summary>
        public string Text
        {
            get
            {
                // Reads and writes the hosted text box rather than the control's own Text.
                return textBox.Text;
            }
            set
            {
                // An unchanged value leaves the snapshot alone; otherwise it is cleared to white
                // so a transition does not show the old text.
                if (value == textBox.Text)
                    return;
                else
                {
                    if (textBitmap != null)
                    {
                        using (Graphics graphicsText = Graphics.FromImage(textBitmap))
                        {
                            graphicsText.Clear(Color.White);
                        }
                    }
                    textBox.Text = value;
                }
            }
        }

        /// <summary>
        /// Chooses the framed background and the label brush by the text box's focus; the label is
        /// drawn into textRect.
        /// </summary>
        protected override void PaintSmooth(Graphics g)
        {
            if (textBox.Focused)
            {
                AlphaBlending.BitBlt(g, backFocusedTextBox);
                if (!string.IsNullOrEmpty(label))
                    g.DrawString(label, Font, textFocusedBrush, textRect);
            }
            else
            {
                AlphaBlending.BitBlt(g, backTextBox);
                if (!string.IsNullOrEmpty(label))
                    g.DrawString(label, Font, brushText, textRect);
            }
        }

        /// <summary>
        /// Releases the bitmaps and brush this control owns; backFocused belongs to SharedResources
        /// and is kept. The catches cover bitmaps never created because no layout ran.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try { backFocusedTextBox.Dispose(); }
            catch { }
            try { backTextBox.Dispose(); }
            catch { }
            try{ textBitmap.Dispose();}
            catch{}
            textFocusedBrush.Dispose();
            base.Dispose(disposing);
        }
    }


    /// <summary>
    /// An action enabled smoothtextbox
    /// </summary>
    public class SmoothActionBox : SmoothTextBox
    {
        /// <summary>
        /// The icon available : search or go ..
        /// </summary>
        public ActionIcon Icon;
        /// <summary>
        /// Tap area: everything right of the text box across the full control height, set in
        /// OnResize.
        /// </summary>
        private Rectangle IconRect;
        /// <summary>
        /// True from a press inside IconRect until the next release; PaintSmooth draws the icon 3
        /// px further right and down while it is set.
        /// </summary>
        private bool IsDown;

        /// <summary>
        /// Bitmap chosen by OnResize from Icon and the screen size and loaded from embedded
        /// resources.
        /// </summary>
        private Bitmap icon;

        /// <summary>
        /// Get/Set the textbox rect ...
        /// </summary>
        protected override Rectangle textBoxRect
        {
            get
            {
                return _textBoxRect;
            }
            set
            {
                // Unlike the base setter, an unchanged rect skips the rebuild.
                if (_textBoxRect == value)
                    return;
                _textBoxRect = value;
                updateBackground();
                Rectangle rect = new Rectangle(textBoxRect.X - 5, textBoxRect.Y - 5, 5 + textBoxRect.Width + 5, textBoxRect.Height + 10);
                // The frame is widened by 35 px so it also encloses the icon. A 185 px box at x 10
                // gives a frame from x 5 to x 235.
                rect.Width += 35;

                //Backgrounds
                try { backTextBox.Dispose(); }
                catch { }

                backTextBox = new Bitmap(Width, Height);
                using (Graphics graphics = Graphics.FromImage(backTextBox))
                using (Pen frame = new Pen(Color.Gray))
                {
                    AlphaBlending.BitBlt(graphics, background);
                    SmoothDrawing.FillRoundedRectangle(graphics, frame, Color.White, rect, new Size(5, 5));
                }

                try { backFocusedTextBox.Dispose(); }
                catch { }

                backFocusedTextBox = new Bitmap(Width, Height);
                using (Graphics graphicsFocused = Graphics.FromImage(backFocusedTextBox))
                using (Pen frame = new Pen(Color.Gray))
                {
                    AlphaBlending.BitBlt(graphicsFocused, backFocused);
                    SmoothDrawing.FillRoundedRectangle(graphicsFocused, frame, Color.White, rect, new Size(5, 5));
                }
            }
        }
        /// <summary>
        /// This is a separate field from the base class's lastSize. Each class guards its own
        /// OnResize; a base lastSize cleared by BackColorFocused lets this one through as well.
        /// </summary>
        new Size lastSize;
        /// <summary>
        /// Resize event ,to calc the icon rect
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            if ((Size == lastSize && Size == base.lastSize) || Width == 0 || Height == 0)
                return;
            Size size = lastSize = Size;
            base.OnResize(e);
            // A Height set by the base layout raised OnResize again, and that call has laid out
            // the new size and given the icon its space.
            if (Size != size)
                return;
            // Icon is read at each layout, so a new Icon value appears only after the next layout;
            // any value other than Search or Go gets FolderClock.
            if (SmoothDrawing.IsQVGA)
            {
                if (Icon == ActionIcon.Search)
                    icon = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.Search_QVGA.png");
                else
                    if (Icon == ActionIcon.Go)
                        icon = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.Go_QVGA.png");
                    else
                        icon = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.FolderClock_QVGA.png");
            }
            else
            {
                if (Icon == ActionIcon.Search)
                    icon = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.Search_VGA.png");
                else
                    if (Icon == ActionIcon.Go)
                        icon = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.Go_VGA.png");
                    else
                        icon = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.FolderClock_VGA.png");
            }
            // Takes 35 px from the width base.OnResize has just set, then sets textBoxRect again
            // so the frames and IconRect use the narrower box. Example: Width 240 without label
            // gives a 220 px box, narrowed to 185; IconRect then starts at x 195 and is 45 wide.
            textBox.Width -= 35;
            textBoxRect = textBox.Bounds;
            IconRect = new Rectangle(textBoxRect.X + textBoxRect.Width, 0, Width - (textBoxRect.X + textBoxRect.Width), Height);
            // The snapshot is remade at the narrowed box size, white until a capture fills it.
            textBitmap.Dispose();
            textBitmap = new Bitmap(textBoxRect.Width, textBoxRect.Height);
            using (Graphics graphicsText = Graphics.FromImage(textBitmap))
            {
                graphicsText.Clear(Color.White);
            }
        }

        #region Transparent Mouse Events
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Presses outside the icon area are ignored.
            if (IconRect.Contains(e.X, e.Y))
            {
                IsDown = true;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // DoAction fires only when both press and release fall inside the icon; any release
            // clears the pressed state and repaints.
            if (IsDown)
                if (IconRect.Contains(e.X, e.Y))
                    OnDoAction(EventArgs.Empty);
            IsDown = false;
            Invalidate();
        }
        #endregion

        protected override void PaintSmooth(Graphics g)
        {
            // The icon sits 5 px right of the text box, with a gray separator 1 px right of the
            // box spanning its height.
            base.PaintSmooth(g);
            if (!IsDown)
                AlphaBlending.BitBlt(g, icon, textBoxRect.X + textBoxRect.Width+5, textBoxRect.Y);
            else
                AlphaBlending.BitBlt(g, icon, textBoxRect.X + textBoxRect.Width+8, textBoxRect.Y+3);
            using (Pen separator = new Pen(Color.Gray, 1))
                g.DrawLine(separator, textBoxRect.X + textBoxRect.Width + 1, textBoxRect.Y, textBoxRect.X + textBoxRect.Width + 1, textBoxRect.Y + textBoxRect.Height);
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SmoothActionBox() { }

    }
}
