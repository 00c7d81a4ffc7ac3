using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EltaDor.SmoothUI.Utility;
using System.Runtime.InteropServices;
namespace EltaDor.SmoothUI
{
    /// <summary>
    /// This is a container (like the ListBox) that handles SmoothItems. Must add items that inherit from SmoothItem.
    /// SmoothList can also act as a transition object between two forms. Note that elements don't really draw their own text, the list wraps them
    /// in a graphics object. But you are free to do all the drawing you wish since the drawing surface is still accessible
    /// </summary>
    public class SmoothList : Control, ITransition
    {
        #region Private Vars
        /// <summary>
        /// Finger travel in pixels before a press turns into a drag instead of a tap.
        /// </summary>
        private const int ClickThreshold = 30;
        private const int MaxSnap = 30;
        private const int TimerInterval = 5;
        private const int MinimumPixels = 5;
        private const int TimeOut = 200;
        private enum Limit { InLimits = 0, Top, Bottom }
        /// <summary>
        /// Velocity is multiplied by this on every tick and truncated. For example, 50 gives 48,
        /// then 46; below 25 it drops by 1 per tick until it reaches 0.
        /// </summary>
        private const float DeAccelFactor = 0.96F;
        /// <summary>
        /// Starting speed cap in pixels per tick.
        /// </summary>
        const int MaxVelocity = 120;
        /// <summary>
        /// Provides a backbuffer for the drawing surface. The BitBlt() method is called to draw the entire control on the surface in one operation.
        /// This is known as double buffering and gives a smooth non flickering effect. This can also be used to acquire the visual state of the control
        /// for transition effects.
        /// </summary>
        public Graphics g;
        #endregion

        #region Attributes
        #region internal types
        private bool isDown;
        private int lastY;
        /// <summary>
        /// 0 shows the first item; scrolling down makes it negative. The valid range is Bottom up
        /// to 0.
        /// </summary>
        private int topOffset;
        private SmoothItem selectedItem;
        private SmoothItem lastSelectedItem;
        /// <summary>
        /// Sum of the heights of the visible items.
        /// </summary>
        int itemsHeight;
        private Rectangle scrollBarRectangle;
        private bool scrollBarVisible;
        private Bitmap bmp;
        private Size lastSize;

        bool isWaiting;
        
        int waitFrame;
        Bitmap waitPic;

        int velocity, dy;
        internal int limitSpeed;
        #endregion
        #endregion

        #region External types
        /// <summary>
        /// The color used to clear the backbuffer.
        /// </summary>
        public new Color BackColor = Color.White;
        private SolidBrush grayBrush = new SolidBrush(Color.Gray);//used to paint the scrollbar graycolor

        private Bitmap waitCursor = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.WaitCursor.bmp");//loads the file from the resources folder
        private Bitmap waitCursorMask = IImaging.GetBitmapFromResources("EltaDor.SmoothUI.Resources.WaitCursorMask.bmp");//used as an alpha blending mask for overlay on the control to gray it out
        private Timer waitTimer = new Timer();//used to draw the wait cursor imges in order
        private Timer animationTimer = new Timer();
        #endregion

        #region Ctor
        /// <summary>
        /// Creates an empty SmoothList.
        /// </summary>
        public SmoothList()
        {
            

            items = new List<SmoothItem>();
            animationTimer.Enabled = false;
            animationTimer.Interval = TimerInterval;
            animationTimer.Tick += new EventHandler(AnimationTick);

            waitTimer.Enabled = false;
            // One wait-cursor frame per tick; the 8 frames loop about every 800 ms.
            waitTimer.Interval = 100;
            waitTimer.Tick += new EventHandler(WaitTick);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the items of the SmoothList.
        /// </summary>
        public List<SmoothItem> Items
        {
            get
            {
                return items;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Removes all the items from the list.
        /// </summary>
        public void Clear()
        {
            // Selection is cleared first so no reference to a disposed item remains.
            selectedItem = null;
            lastSelectedItem = null;
            for (int i = 0; i < items.Count; i++)
                items[i].Dispose();
            items.Clear();
            if (!suspended)
                RefreshItems();
        }

        /// <summary>
        /// Disposes the SmoothList.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    isWaiting = false;
                    animationTimer.Enabled = false;
                    waitTimer.Enabled = false;
                    Clear();
                    // bmp and g are still null when the list was never sized.
                    if (bmp != null)
                        bmp.Dispose();
                    if (g != null)
                        g.Dispose();
                    waitCursor.Dispose();
                    waitCursorMask.Dispose();
                    if (waitPic != null)
                        waitPic.Dispose();
                    grayBrush.Dispose();
                    waitTimer.Dispose();
                    animationTimer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Used for keyboard events.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down:
                    // Down gives a negative velocity, which moves the content up.
                    OnKeyDownScroll(-10);
                    break;
                case Keys.Up:
                    OnKeyDownScroll(10);
                    break;
            }
            base.OnKeyDown(e);
        }

        void WaitTick(object sender, EventArgs e)
        {
            Invalidate();
            // Paints immediately so each tick draws exactly one frame; the frame advances inside
            // OnPaint.
            Update();
        }
        #endregion

        #region Methods


        #region External types
        /// <summary>
        /// Gets a value indicating whether the SmoothList is waiting.
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return isWaiting;
            }
        }

        /// <summary>
        /// Sets the list into a waiting state, graying it out and also sets the visibility state of animation cursor.
        /// </summary>
        /// <param name="showCursor">True to begin waiting, false to stop waiting.</param>
        public void Wait(bool showCursor)
        {
            // A repeated start is ignored so the snapshot is not rebuilt.
            if (showCursor && isWaiting)//already waiting
                return;
            if (!showCursor)//stop waiting.
            {
                waitTimer.Enabled = false;
                isWaiting = false;
                Enabled = true;
                Invalidate();
                // waitPic is null if waiting is stopped before it ever started; the exception is
                // swallowed.
                try
                {
                    waitPic.Dispose();
                }
                catch{}
            }
            else
            {
                //gray it:
                waitPic = new Bitmap(Width, Height);//the backBuffer image
                using (Graphics gWait = Graphics.FromImage(waitPic))
                {
                    using (Bitmap layer = new Bitmap(Width, Height))
                    {
                        using (Graphics gLayer = Graphics.FromImage(layer))
                        {
                            PaintEventArgs p = new PaintEventArgs(gLayer, ClientRectangle);
                            // Renders the current content before isWaiting is set. Afterwards
                            // OnPaint would draw the wait screen instead.
                            OnPaint(p);
                            gWait.Clear(Color.White);//clears the hidden backbuffer with white since the control is desiabled it'll paint the gray color over white
                            // Content blended over white at constant alpha 150 gives the
                            // greyed-out look.
                            AlphaBlending.AlphaBlend(gWait, 0, 0, Width, Height, gLayer, 0, 0, Width, Height, 150);

                        }
                    }
                }
                waitFrame = 0;
                waitTimer.Enabled = true;
                isWaiting = true;
                // Disabling blocks touch and key input until Wait(false).
                Enabled = false;
            }
        }
        #endregion
        #endregion

        #region Internal types
        /// <summary>
        /// Rebuilds the backbuffer and resizes the items.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // A zero-sized Bitmap cannot be created, and an unchanged size needs no new
            // backbuffer.
            if (Size == lastSize || Width == 0 || Height == 0)
                return;
            lastSize = Size;
            base.OnResize(e);
            try
            {
                // bmp and g are null on the first resize; the catch covers that.
                bmp.Dispose();
            }
            catch{}
            try
            {
                g.Dispose();
            }
            catch { }
            try
            {
                bmp = new Bitmap(Width, Height);
                g = Graphics.FromImage(bmp);
            }catch{}
            for (int i = 0; i < items.Count; i++)
            {
                // Items always span the full width of the list.
                items[i].Width = Width;
            }
            RefreshItems();
        }
        internal void RefreshItems()
        {
            // Each item gets Y equal to the heights of the visible items before it. For example,
            // heights 70, hidden 70 and 100 give Y 0, 70, 70 and itemsHeight 170.
            itemsHeight = 0;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Y = itemsHeight;
                if (items[i].Visible)
                    itemsHeight += items[i].Height;
            }
            refreshScrollBar();
            Invalidate();
            // A list that is still moving (positive velocity) or now out of range is animated
            // back.
            if (velocity > 0 || isOutOfLimit)
                startAnimation();
        }
        private void refreshScrollBar()
        {
            if (itemsHeight > Height)
            {
                scrollBarVisible = true;
                // Thumb length is proportional to the part shown. For example, Height 300 and
                // itemsHeight 900 give 100 px, drawn 3 px wide near the right edge.
                scrollBarRectangle = new Rectangle(Width - 4, 0, 3, (int)((float)Height / itemsHeight * Height));
            }
            else
            {
                scrollBarVisible = false;
                scrollBarRectangle = Rectangle.Empty;
            }
        }
        /// <summary>
        /// Stops layout calculation. Must call this if adding many items to a list in order to improve performance.
        /// </summary>
        public void SuspendLayout()
        {
            // While suspended, AddItem and RemoveItem skip RefreshItems; ResumeLayout always does
            // one.
            suspended = true;
        }
        /// <summary>
        /// Add an item.
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(SmoothItem item)
        {
            // List must be set before Bounds so the Bounds setter can reach this list.
            item.List = this;
            item.Bounds = new Rectangle(0, itemsHeight, Width, item.Height);
            items.Add(item);
            if (!suspended)
                RefreshItems();
        }
        /// <summary>
        /// Removes an item and disposes it.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveItem(SmoothItem item)
        {
            items.Remove(item);
            if (lastSelectedItem == item)
                lastSelectedItem = null;
            item.Dispose();
            if (!suspended)
                RefreshItems();
        }
        /// <summary>
        /// Resumes layout calculations.
        /// </summary>
        public void ResumeLayout()
        {
            suspended = false;
            RefreshItems();
        }

        /// <summary>
        /// Scrolls up or down keeping the boundaries.
        /// </summary>
        /// <param name="distance">The distance to move in pixels.</param>
        public void OnKeyDownScroll(int distance)
        {
            // While a flick runs, key presses add to its speed. Otherwise they start a new one,
            // clamped to MaxVelocity.
            if (!animationTimer.Enabled)
            {
                velocity = distance;
                startAnimation();
            }
            else
                velocity += distance;
        }
        #region External types
        private List<SmoothItem> items;

        bool suspended;
        #endregion
        #region Overriden Methods

        /// <summary>
        /// Does nothing, to prevent flickering.
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            //Prevents flickering caused by VISTA systems (double buffering).
        }

        /// <summary>
        /// Constructs the backbuffer image and blts it onto the control's surface.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (isWaiting)
            {
                // Waiting frame: greyed snapshot, then the cursor sprite centered on it.
                g.Clear(BackColor);
                AlphaBlending.BitBlt(g, waitPic);
                //BLT into MASK
                AlphaBlending.BitBlt(g,
                    Width / 2 - 24,
                    Height / 2 - 24,
                    48,
                    48,
                    waitCursorMask,
                    0,
                    0,
                    AlphaBlending.TernaryRasterOperations.SRCPAINT);
                // The mask is ORed in first, then the frame is ANDed over it. Frames are 48 px
                // wide side by side, so frame n starts at x = n * 48.
                AlphaBlending.BitBlt(g,
                    Width / 2 - 24,
                    Height / 2 - 24,
                    48,
                    48,
                    waitCursor,
                    waitFrame * 48,
                    0,
                    AlphaBlending.TernaryRasterOperations.SRCAND);
                // Advances on every paint, so any extra repaint also advances the animation.
                waitFrame = (waitFrame + 1) % 8;
                AlphaBlending.BitBlt(e.Graphics, bmp);
                return;
            }
            
            // Within limits the items cover every pixel. Only overscroll, or a short list where
            // Bottom > 0 makes this true, leaves a gap to clear.
            if(isOutOfLimit)
                g.Clear(BackColor);
            bool painted = false, shouldPaint=false;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Visible)//only visible items
                {
                    // Items are stacked top to bottom, so the first miss after a painted item
                    // means the rest are below the clip.
                    shouldPaint = e.ClipRectangle.IntersectsWith(items[i].Bounds);
                    if (shouldPaint)
                    {
                        renderItem(g, i);
                        painted = true;
                    }
                    else if (painted)
                        break;
                }
            }
            if (scrollBarVisible)
            {
                // Position follows the scroll. For example, topOffset -300, itemsHeight 900 and
                // Height 300 give Y 100.
                scrollBarRectangle.Y = (int)((float)-topOffset / itemsHeight * Height);
                g.FillRectangle(grayBrush, scrollBarRectangle);
            }
            AlphaBlending.BitBlt(e.Graphics, bmp);


            
        }

        private void renderItem(Graphics g, int index)
        {
            // The item paints through the raw device context with the viewport origin moved to its
            // screen position. gr is disposed before the handle is released.
            IntPtr pHDC = g.GetHdc();//creates a handle for GDI funcrtions
            using (Graphics gr = Graphics.FromHdc(pHDC))
            {
                SetViewportOrgEx(pHDC, items[index].X, items[index].Y, out oldPoint);
                items[index].OnPaint(gr);
                // The origin goes back, so later drawing on the backbuffer, such as the scrollbar,
                // lands where it is meant.
                SetViewportOrgEx(pHDC, oldPoint.X, oldPoint.Y, out oldPoint);
            }
            g.ReleaseHdc(pHDC);
        }
        Point oldPoint;
        #endregion
        #endregion
        #region Attributes
        int Bottom
        {
            get
            {
                // Lowest allowed TopOffset. For example, Height 300 and itemsHeight 900 give -600;
                // a short list gives a positive value.
                return Height - itemsHeight;
            }
        }

        /// <summary>
        /// Gets/sets the offset of the items from the top.
        /// </summary>
        public int TopOffset
        {
            get
            {
                return topOffset;
            }
            set
            {
                if (topOffset == value)
                    return;
                topOffset = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets the SelectedItem property
        /// </summary>
        public SmoothItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
        }
        #endregion

        #region animation
        int CalculateDistance(int x, int y, Point startPoint)
		{
			int X = x - startPoint.X, Y = y - startPoint.Y;
			// Straight-line distance in pixels.
			return (int)Math.Sqrt(X * X + Y * Y);
        }

        bool VelocityInDirection(Limit limit)
        {
            // True when a flick faster than 30 px per tick is already heading back into range.
            // Normal deceleration then handles it instead of the snap-back.
            if (limit == Limit.Bottom && velocity > 30)
                return true;
            if (limit == Limit.Top && velocity < -30)
                return true;
            return false;
        }

        /// <summary>
        /// Used to apply friction and scroll check to make sure element moves in bounds.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AnimationTick(object sender, EventArgs e)
        {
            var limit = OutOfLimit();
            if (limit != Limit.InLimits && !VelocityInDirection(limit))//velocity not important and item is out of limits.
            {
                // Out of range, the move is limited to 30 px per tick before ScrollToDefault pulls
                // the list back.
                TopOffset += Math.Abs(velocity) > MaxSnap ? MaxSnap * Math.Sign(velocity) : velocity;
                ScrollToDefault(limit);
            }
            else
            {
                TopOffset += velocity;
                velocity = (int)(velocity * DeAccelFactor);
                if (velocity == 0)
                    StopAnimation();
                Update();
            }
        }

        void startAnimation()
		{
            // A running animation keeps its velocity, so the clamp and the limitSpeed reset apply
            // only at start.
            if (animationTimer.Enabled)
                return;
            limitSpeed = 0;
            // Clamps to ±120. For example, 200 gives 120 and -150 gives -120.
            velocity = (Math.Abs(velocity) > MaxVelocity ? Math.Sign(velocity) * MaxVelocity : velocity);
            animationTimer.Enabled = true;
        }
        void StopAnimation()
		{
			velocity = 0;
            animationTimer.Enabled = false;
        }
        /// <summary>
        /// Scrolls the list back into its limits.
        /// </summary>
        void ScrollToDefault(Limit limit)
        {
            // Snap-back grows 7 px per tick (7, 14, 21...) so the return accelerates.
            limitSpeed += 7;
            int yStep = 0;
			// A list shorter than the control always returns to offset 0.
			if (itemsHeight < Height)
			{
				if (TopOffset > 0)
				{
					//slowly return to 0
					yStep = TopOffset - limitSpeed;
					TopOffset = yStep < 0 ? 0 : yStep;
				}
				else if (TopOffset < 0)
				{
					yStep = TopOffset + limitSpeed;
					TopOffset = yStep > 0 ? 0 : yStep;
				}
				if (TopOffset == 0)
					StopAnimation();
			}
			else
			{
				switch (limit)
				{
					case (Limit.Bottom):
						yStep = TopOffset + limitSpeed;
                        // Moves up toward Bottom without passing it.
                        TopOffset = yStep < Bottom ? yStep : Bottom;
                        break;
					case (Limit.Top):
                        yStep = TopOffset - limitSpeed;
                        // Moves down toward 0 without passing it.
                        TopOffset = yStep < 0 ? 0 : yStep;
                        break;
				}
				Update();
				if (!isOutOfLimit)
				    StopAnimation();
            }
		}
        Limit OutOfLimit()
		{
            // Positive means pulled past the top; below Bottom means pulled past the last item.
            if(TopOffset > 0)
                return Limit.Top;
			if(TopOffset < Bottom)
                return Limit.Bottom;
            return Limit.InLimits;
		}
		bool isOutOfLimit
		{
			get
			{
				return topOffset > 0 || topOffset < Bottom;
			}
		}
        #endregion

        #region Transition
        /// <summary>
        /// Handles transition objec.t
        /// </summary>
        /// <param name="p"></param>
        public void PaintForTransition(PaintEventArgs p)
        {
            OnPaint(p);
        }
        #endregion
        #region Mouse events
        /// <summary>
        /// Called when the user touches the list.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
			if(!Focused)
				Focus();
			// Touches above the first item or below the last one start nothing.
			if (TopOffset > e.Y || e.Y > (itemsHeight + TopOffset))
				return;//clicking on white-space
            isDown = true;
            lastY = e.Y;
            if (animationTimer.Enabled)
            {//stops animation
                // A touch during a flick only stops it; it does not select. Treated as a drag, its
                // release neither changes the focus nor clicks the selected item.
                StopAnimation();
                thresholdExceeded = true;
                return;
            }
            
            startPoint = new Point(e.X, e.Y);
            selectedItem = getSelectedItem(e.X, e.Y);
            if (selectedItem != null)
            {
                // An item gets MouseDown only if it is already selected, so the first tap selects
                // and the next one activates.
                if (selectedItem == lastSelectedItem)
                {
                    // Converts to the item's own coordinates.
                    MouseEventArgs args = new MouseEventArgs(e.Button, 0, e.X - selectedItem.X, e.Y - selectedItem.Y, 0);
                    selectedItem.OnMouseDown(args);
                }
            }
        }
        Point startPoint = Point.Empty;
        bool thresholdExceeded = false;
        /// <summary>
        /// Called when the user drags over the list.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isDown)
            {
                if (!thresholdExceeded)
                {
					// Past the threshold the press becomes a drag: the pressed item gets MouseUp,
					// and the selection reverts so the release changes no focus.
					if (CalculateDistance(e.X, e.Y, startPoint) > ClickThreshold)
					{
						if (selectedItem != null)
						{
							MouseEventArgs args = new MouseEventArgs(e.Button, 0, e.X - selectedItem.X, e.Y - selectedItem.Y, 0);
							selectedItem.OnMouseUp(args);
						}
						thresholdExceeded = true;
						selectedItem = lastSelectedItem;
					}
                }
                else
                {
                    dy = e.Y - lastY;
                    // Only real movement updates velocity, so a pause at the end of a drag keeps
                    // the last speed.
                    if (dy != 0)
                        velocity = dy;
                    TopOffset += dy;
                    lastY = e.Y;
                }
            }
        }

        /// <summary>
        /// Called when the user releases the list.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!isDown)
                return;
            isDown = false;

            // Moving more than 5 px per event at release, or being out of range, starts the flick
            // or snap-back.
            if (velocity > MinimumPixels || velocity < -MinimumPixels || isOutOfLimit)
            {
                startAnimation();
            }
            if (selectedItem != null && !thresholdExceeded)
            {
                if (lastSelectedItem != selectedItem)
                {
                    if (lastSelectedItem != null && !lastSelectedItem.IsDisposed)
                        lastSelectedItem.OnFocusChanged(false);
                    selectedItem.OnFocusChanged(true);
                    lastSelectedItem = selectedItem;
                    // Selecting the last item of a long list scrolls fully to the bottom so that
                    // item is entirely visible.
                    if (items.IndexOf(selectedItem) == items.Count -1 && itemsHeight > Height)
                        TopOffset = Bottom;//scrolls to very bottom
                }
                else
                {
                    MouseEventArgs args = new MouseEventArgs(e.Button, 0, e.X - selectedItem.X, e.Y - selectedItem.Y, 0);
                    selectedItem.OnMouseUp(args);
                    selectedItem.OnClick(args);
                }
            }
            startPoint = Point.Empty;
            thresholdExceeded = false;
        }

		/// <summary>
		/// Hit test in screen coordinates through Bounds; the first visible match wins.
		/// </summary>
		private SmoothItem getSelectedItem(int x, int y)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Visible)
                {
                    if (items[i].Bounds.Contains(x, y))
                        return items[i];
				}
			}
			return null;
		}
        #endregion

        #region P/Invoke
        /// <summary>
        /// coredll.dll is the Windows CE system library.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SetViewportOrgEx", SetLastError = true)]
        static extern int SetViewportOrgEx(IntPtr hDC, int x, int y, out Point lpPoint);
        #endregion
    }
}
