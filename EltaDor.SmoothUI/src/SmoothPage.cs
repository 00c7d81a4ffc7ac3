/*
 * Switches between full-window pages with a sliding animation. GoTo on the target page asks the
 * static CurrentPage to start the transition: both pages render themselves and their children into
 * off-screen bitmaps, the outgoing page hides its children, and a 20-ms timer slides the two
 * bitmaps across the screen until the old one has moved a full width or height. EndTransition then
 * hides the old page, restores its children, frees every bitmap and Graphics, and makes the target
 * current.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothUI
{
    public class SmoothPage : Control
    {
        private Bitmap bmp;
        private Graphics g;
        private Graphics gPage;
        /// <summary>
        /// Shared by all pages: the first page constructed becomes current, and StartTransition
        /// runs only on this page.
        /// </summary>
        public static SmoothPage CurrentPage;
        private const int TimerInterval = 20; 

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetViewportOrgEx(IntPtr hDC, int x, int y, out Point lpPoint);

        private float X, Y;
        private SmoothPage targetPage;
        private bool inTransition;
        private Timer TransitionTimer = new Timer();

        public SmoothPage()
            : base()
        {
            Dock = DockStyle.Fill;
            TransitionTimer.Enabled = false;
            TransitionTimer.Interval = TimerInterval;
            TransitionTimer.Tick += new EventHandler(TransitionTick);
            if (CurrentPage == null)
            {
                CurrentPage = this;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // During the slide, erasing the background would wipe the frames blitted by
            // TransitionTick.
            if (inTransition)
            {
                return;
            }
            base.OnPaintBackground(e);
        }

        private void InitializeTransition()
        {
            bmp = new Bitmap(Width, Height);
            g = Graphics.FromImage(bmp);
            g.Clear(BackColor);
            // Wrapping the bitmap's HDC in a second Graphics lets the native viewport call and the
            // managed drawing act on one device context; g must not be used until ReleaseHdc.
            IntPtr hdc = g.GetHdc();
            using (Graphics hdcGraphics = Graphics.FromHdc(hdc))
            {
                OnPaint(new PaintEventArgs(hdcGraphics, Bounds));
                PaintControl(hdcGraphics, hdc, this, Bounds.X, Bounds.Y);
            }
            g.ReleaseHdc(hdc);
        }
        private Point oldPoint;

        private void PaintControl(Graphics gx, IntPtr gxHdc, Control control, int dx, int dy)
        {
            if (!control.Visible)
            {
                return;
            }
            Control.ControlCollection controls = control.Controls;
            for (int i = 0; i < controls.Count; i++)
            {
                Control child = controls[i];
                if (child.Visible)
                {
                    // A child that does not implement ITransition throws at the cast, and the
                    // empty catch then skips it along with its descendants.
                    try
                    {
                        Rectangle r = new Rectangle(child.Bounds.X + dx, child.Bounds.Y + dy, child.Width, child.Height);

                        // Moves the viewport origin to the child's accumulated offset, so the
                        // child paints in its own client coordinates: a page at (0,0), a child at
                        // (10,20) and a grandchild at (5,5) give the grandchild an origin of
                        // (15,25).
                        SetViewportOrgEx(gxHdc, r.X, r.Y, out oldPoint);
                        PaintEventArgs pea = new PaintEventArgs(gx, child.ClientRectangle);

                        ((ITransition)child).PaintForTransition(pea);

                        dx += child.Bounds.X;
                        dy += child.Bounds.Y;
                        PaintControl(gx, gxHdc, child, dx, dy);
                        // Undoing the offset restores the parent's values of dx and dy for the
                        // next sibling.
                        dx -= child.Bounds.X;
                        dy -= child.Bounds.Y;
                    }
                    catch { }
                }
            }
        }

        private void ShowControls(bool State)
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                Controls[i].Visible = State;
            }
        }

        public virtual void GoTo(TransitionDirection Direction)
        {
            // Runs on the page currently shown, so the outgoing page drives the animation.
            CurrentPage.StartTransition(this, Direction);
        }

        private void StartTransition(SmoothPage TargetPage, TransitionDirection Direction)
        {
            if (TargetPage.Parent != CurrentPage.Parent || CurrentPage.Parent == null)
                throw new ArgumentException("Both Pages Must Have the same Form Parent");
            targetPage = TargetPage;
            // Silently ignores a null target, a transition already running on either page, a jump
            // to itself, or a hidden current page.
            if (targetPage == null || inTransition || targetPage.inTransition || this == targetPage || !Visible) return;
            targetPage.inTransition = inTransition = true;
            if (Parent != null)
            {
                // Index 0 is the top of the z-order, so the outgoing page stays in front while the
                // target becomes visible behind it.
                Parent.Controls.SetChildIndex(this, 0);
                Parent.Controls.SetChildIndex(targetPage, 1);
            }
            targetPage.Visible = true;
            targetPage.Bounds = Bounds;
            targetPage.InitializeTransition();
            InitializeTransition();
            // Children are hidden only after both captures, so they appear in the bitmaps but are
            // not drawn over the sliding frames.
            ShowControls(false);
            gPage = CreateGraphics();
            switch (Direction)
            {
                case TransitionDirection.LeftToRight:
                    X = -2;
                    Y = 0;
                    break;
                case TransitionDirection.RightToLeft:
                    X = 2;
                    Y = 0;
                    break;
                case TransitionDirection.TopToBottom:
                    X = 0;
                    Y = -2;
                    break;
                case TransitionDirection.BottomToTop:
                    X = 0;
                    Y = 2;
                    break;
            }
            CurrentPage = this;
            TransitionTimer.Enabled = true;
        }

        private void TransitionTick(object sender, EventArgs e)
        {
            // The offset grows by a factor of 1.3 each tick: starting from 2, a width of 240 is
            // passed after 19 ticks (2.6, 3.38, ... 224.9, 292.4).
            X *= 1.3f;
            Y *= 1.3f;
            if (Math.Abs(X) >= Width || Math.Abs(Y) >= Height)
            {
                AlphaBlending.BitBlt(gPage, targetPage.bmp);
                EndTransition();
            }
            else
            {
                AlphaBlending.BitBlt(gPage, bmp, (int)X, (int)Y);
                // The target is drawn one width or height away, on the opposite side of the
                // offset, so the two edges meet. Math.Sign(0) is 0, so the unused axis is not
                // shifted. Example: with Width 240 and X 30, the target is drawn at -210.
                AlphaBlending.BitBlt(gPage, targetPage.bmp, (int)(X + Math.Sign(-X) * Width), (int)(Y + Math.Sign(-Y) * Height));
            }
        }

        private void EndTransition()
        {
            targetPage.inTransition = inTransition = false;
            Visible = false;
            // The old page's children are shown again while the page itself is hidden, ready for
            // the next time it is displayed.
            ShowControls(true);
            TransitionTimer.Enabled = false;
            CurrentPage = targetPage;
            bmp.Dispose();
            g.Dispose();
            targetPage.bmp.Dispose();
            targetPage.g.Dispose();
            gPage.Dispose();
        }
    }
}
