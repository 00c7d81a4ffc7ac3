using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace EltaDor.SmoothUI
{
	/// <summary>
	/// Provides fundemental functionality for all SmoothElements.
	/// </summary>
	public abstract class SmoothItem : IDisposable
    {
        #region Variables
        #region Attributes
        /// <summary>
        /// Stored in list content coordinates: Y counts from the top of the first item and ignores
        /// scrolling. New items start at 100 by 100 until the list assigns real bounds.
        /// </summary>
        Rectangle bounds = new Rectangle(0, 0, 100, 100);
		bool visible = true;
        #endregion
        #endregion
        
        #region Properties
        #region External types
        /// <summary>
        /// Scratch copy for the Bounds getter. Rectangle is a struct, so a caller changing the
        /// returned value never moves the item.
        /// </summary>
        Rectangle r;
		/// <summary>
		/// The SmoothList hosting this item.
		/// </summary>
		protected SmoothList list;
        #endregion
        #endregion

        #region Methods
        /// <summary>
		/// Provides painting functionality. Do not call this method.
		/// </summary>
		/// <param name="g">The Graphics object wrapping the SmoothList's device context.</param>
		protected internal virtual void OnPaint(Graphics g)
		{
		}

        /// <summary>
        /// Repaints the item in the SmoothList.
        /// </summary>
        public void Invalidate()
        {
            // Needs the item to be in a list. Bounds reads list.TopOffset, so this throws for an
            // item that was never added.
            list.Invalidate(Bounds);
        }

        /// <summary>
        /// Handles the Click event by raising it if required.
        /// </summary>
        protected internal virtual void OnClick(MouseEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }


        /// <summary>
        /// Handles the MouseDown event by raising it if required.
        /// </summary>
        protected internal virtual void OnMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
                MouseDown(this, e);
        }

        /// <summary>
        /// Handles the MouseUp event by raising it if required.
        /// </summary>
        protected internal virtual void OnMouseUp(MouseEventArgs e)
        {
            if (MouseUp != null)
                MouseUp(this, e);
        }

        /// <summary>
        /// Handles the notification of focused by raising the Got/LostFocus events if required.
        /// </summary>
        protected internal virtual void OnFocusChanged(bool select)
        {
            // true raises only GotFocus and false raises only LostFocus; no handler means nothing
            // happens.
            if (select && GotFocus != null)
                GotFocus(this, EventArgs.Empty);
            else if (!select && LostFocus != null)
                LostFocus(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the bounds have changed. The list must call this method if it changes the item's bounds.
        /// </summary>
        protected virtual void OnResize()
        {
        }
        #endregion
        
        /// <summary>
        /// Gets the drawable area of the List.
        /// </summary>
        public Rectangle ClientRectangle
        {
            get
            {
                // Origin is 0,0 because the list moves the viewport origin to the item before
                // calling OnPaint, so items draw in their own coordinates.
                return new Rectangle(0, 0, bounds.Width, bounds.Height);
            }
        }

        /// <summary>
        /// Gets or sets the size of the List.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
        }

        /// <summary>
        /// Gets/sets the boudaries of the item. The Height property acts like the SmoothList.ItemHeight property.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                // Screen position is the stored position plus the scroll offset. For example,
                // stored Y 200 with TopOffset -150 gives 50.
                r = bounds;
                r.Y += list.TopOffset;
                return r;
            }
            set
            {
                // Stored as given, without removing TopOffset. Only the getter applies the scroll
                // offset.
                bounds = value;
                if (list == null)
                    return;
                // RefreshItems restacks every item, so the Y passed here is replaced by the summed
                // heights of the visible items above this one.
                list.RefreshItems();    
                OnResize();
            }
        }

        /// <summary>
        /// Gets/sets the x-coordinate of the item.
        /// </summary>
        protected internal int X
        {
            get
            {
                return bounds.X;
            }
            set
            {
                if (bounds.X == value)
                    return;
                bounds.X = value;
            }
        }

        /// <summary>
        /// Gets/sets the y-coordinate of the item.
        /// </summary>
        protected internal int Y
        {
            get
            {
                // Returns the scrolled screen position, while the setter takes a content position.
                return bounds.Y + list.TopOffset;
            }
            set
            {
                if (bounds.Y == value)
                    return;
                // No RefreshItems here because RefreshItems itself sets Y on every item and would
                // recurse.
                bounds.Y = value;
            }
        }

        /// <summary>
        /// Gets/sets the height of the item. The Height property acts like the SmoothList.ItemHeight property.
        /// </summary>
        public int Height
        {
            get
            {
                return bounds.Height;
            }
            set
            {
                if (bounds.Height == value)
                    return;
                bounds.Height = value;
                // Before the item is in a list only the field changes; AddItem assigns Bounds
                // later, and that call does the layout.
                if (list == null)
                    return;
                list.RefreshItems();
                OnResize();
            }
        }

        /// <summary>
        /// Gets/sets the width of the item.
        /// </summary>
        public int Width
        {
            get
            {
                return bounds.Width;
            }
            set
            {
                if (bounds.Width == value)
                    return;
                bounds.Width = value;
                // Width does not change the vertical stacking, so there is no restack. The list
                // sets every item's width to its own when it resizes.
                OnResize();
            }
        }

        /// <summary>
        /// Gets/sets the item's visibility state.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                if (list == null)
                    return;
                // A hidden item keeps its place in Items but adds no height to the stack.
                list.RefreshItems();
            }
        }

        /// <summary>
        /// Gets/sets the list containg this item.
        /// </summary>
        public SmoothList List
        {
            get
            {
                return list;
            }
            set
            {
                list = value;
            }
        }

        #region Events
        /// <summary>
        /// Occurs when the user clicks in the boundaries.
        /// </summary>
        public event MouseEventHandler Click;
        
        /// <summary>
        /// Occurs when the user begins touching the screen.
        /// </summary>
        public event MouseEventHandler MouseDown;
        /// <summary>
        /// Occurs when the user has finished touching the screen.
        /// </summary>
        public event MouseEventHandler MouseUp;
        /// <summary>
        /// Occurs when the item has become selected.
        /// </summary>
        public event EventHandler GotFocus;
        /// <summary>
        /// Occurs when the item has lost the selection.
        /// </summary>
        public event EventHandler LostFocus;
        #endregion
        /// <summary>
        /// Gets a value indicating whether this smooth item is disposed.
        /// </summary>
		public bool IsDisposed
		{
			get
			{
				return disposed;
			}
		}

		private bool disposed;
        /// <summary>
        /// User data
        /// </summary>
        public object Tag;
		#region IDisposable Members

		/// <summary>
		/// Disposes the item.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Overriden in derived classes to dispose resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					//dispose managed objects
				}
				//dispose unmanaged objects
			}
			// Setting the flag after the check makes repeated Dispose calls do nothing further.
			disposed = true;
		}

		/// <summary>
		/// Disposes the item.
		/// </summary>
		~SmoothItem()
		{
			// Only runs when Dispose() was never called, because Dispose() suppresses
			// finalization.
			Dispose(false);
		}

		#endregion
	}
}
