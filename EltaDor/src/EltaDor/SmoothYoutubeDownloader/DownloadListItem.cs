/*
 * Shows one download as a list row: the title trimmed to fit, a glossy progress bar filled to
 * CurrentFilePercentage, a status line and, while selected, a cached background with pause/resume
 * and cancel icons, or a single minus icon once done. OnResize recomputes the bar and button
 * rectangles and takes the bar bitmaps from the SharedResources cache, keyed by name and item
 * size. updateBackground builds or reuses the selected background for the current paused/done
 * state. OnPaint blits these pieces, and OnMouseDown turns taps on the button rectangles into
 * PauseResumeClicked or CancelClicked. Setting IsPaused or IsDone rebuilds the background and
 * repaints, so the icons follow the state.
 */
using System;
using EltaDor.SmoothUI;
using EltaDor.SmoothUI.Utility;
using System.Drawing;
using System.Reflection;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace EltaDor.SmoothYoutubeDownloader {
    public class DownloadListItem : SmoothListItem {
        #region "events"
        /// <summary>
        /// Raised from OnMouseDown for a tap inside pauseRect while the item is not done; the
        /// listener chooses between pausing and resuming.
        /// </summary>
        public event EventHandler PauseResumeClicked;
        public event EventHandler CancelClicked;

        #endregion
        /// <summary>
        /// Pixel height of the title in Font, set by the TrimmedText setter; OnPaint places the
        /// progress bar and status text below it.
        /// </summary>
        int fontHeight;
        /// <summary>
        /// Progress from 0 to 100 that OnPaint turns into the width of the red bar it copies; at
        /// zero or below, only the white back is drawn.
        /// </summary>
        public int CurrentFilePercentage = 0;
        /// <summary>
        /// Static, so every item shares one lock around the check-then-store of the shared bar
        /// bitmaps in OnResize.
        /// </summary>
        private static object barDrawingLock = new object();

        /// <summary>
        /// Shared bitmaps taken from SharedResources; this item only reads them and never disposes
        /// them.
        /// </summary>
        Bitmap progressFront;
        Bitmap progressBack;

        /// <summary>
        /// Tap areas for OnMouseDown, laid out in OnResize at the same spots where updateBackground
        /// draws the icons.
        /// </summary>
        Rectangle pauseRect;
        Rectangle cancelRect;
        /// <summary>
        /// Inner is the red fill area and outer the white frame, one pixel larger on each side; X
        /// and width are set on resize, Y on every paint.
        /// </summary>
        Rectangle percentRectInner;
        Rectangle percentRectOuter;
        Font smallFont;
        bool isPaused = false;
        public bool IsPaused {
            get { return isPaused; }
            // The background key includes the paused state, so the rebuild swaps the pause icon
            // for the resume icon.
            set { isPaused = value; updateBackground(); Invalidate(); }
        }
        string currentStatus;
        public string CurrentStatus {
            get { return currentStatus; }
            set { currentStatus = value; Invalidate(); }
        }

        bool isDone = false;
        public bool IsDone {
            get { return isDone; }
            set { isDone = true; updateBackground(); Invalidate(); }
        }

        public DownloadListItem(string text)
            : base(text) {
            this.SelectedColor = GlossyColor.GlossyOrange;
            Text = text;
            AllowHovering = false;
            // Unselected row height; OnFocusChanged grows it to 100 or 130 while the row is
            // selected.
            Height = SmoothDrawing.IsQVGA ? 70 : 100;
            if (SmoothDrawing.IsQVGA) {
                this.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
                smallFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            } else {
                this.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
                smallFont = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Regular);
            }

        }

        /// <summary>
        /// Re-trims the title for the new width first. With Width 240, the inner bar gets X+10 and
        /// width 220 and the outer bar X+9 and width 222, with heights 6 and 8.
        /// </summary>
        protected override void OnResize() {
            TrimmedText = Text;
            percentRectInner = percentRectOuter = Bounds;
            percentRectInner.X += 10;
            percentRectOuter.X += 9;
            percentRectInner.Width -= 20;
            percentRectOuter.Width -= 18;
            percentRectInner.Height = 6;
            percentRectOuter.Height = 8;

            int width = 50;
            if (SmoothDrawing.IsQVGA) width = 30;

            // Square buttons in the bottom-right corner: cancel sits 5 px from the right edge,
            // pause one button plus 5 px further left. With Width 240, Height 130 and size 50,
            // pause is at X 130 and cancel at X 185, both at Y 75.
            pauseRect = new Rectangle(Width - 2 * width - 10, Height - width - 5, width, width);
            cancelRect = new Rectangle(Width - 5 - width, Height - width - 5, width, width);

            // Items of the same size share one cached bitmap, and the lock keeps two items from
            // both building it.
            lock (barDrawingLock) {
                string progressBackKey = "ProgressBack";
                #region "progress back"
                if (SharedResources.Instance[progressBackKey, Width, Height] == null) {
                    // The back bitmap matches the outer frame, Width-18 by 8; the front bitmap is
                    // 6 px high to match the inner bar, and OnPaint copies only its left part.
                    Bitmap b = new Bitmap(Width-18, 8);
                    using (Graphics g = Graphics.FromImage(b)) {
                        SmoothDrawing.FillGlossy(g, 0, 0, Width-18, 8, GlossyColor.GlossyWhite);
                    }

                    SharedResources.Instance[progressBackKey, Width, Height] = b;
                }
                #endregion

                string progressFrontKey = "ProgressFront";
                #region "progress front"
                if (SharedResources.Instance[progressFrontKey, Width, Height] == null) {
                    Bitmap b = new Bitmap(Width - 18, 6);
                    using (Graphics g = Graphics.FromImage(b)) {
                        SmoothDrawing.FillGlossy(g, 0, 0, Width-18, 6, GlossyColor.GlossyRed);
                    }

                    SharedResources.Instance[progressFrontKey, Width, Height] = b;
                }
                #endregion

                // Read back from the cache after storing, so each item holds the shared instance.
                progressFront = SharedResources.Instance[progressFrontKey, Width, Height];
                progressBack = SharedResources.Instance[progressBackKey, Width, Height];
            }

            base.OnResize();
        }

     
        private string trimmedText = "";
        /// <summary>
        /// Measures on a 1×1 scratch bitmap. Text narrower than Width is kept as it is; otherwise
        /// characters are cut from the end until it fits, then the last three are replaced by
        /// "...", so if 30 characters fit the result is the first 27 plus "...". fontHeight is set
        /// before the early return, so it is updated on both paths.
        /// </summary>
        public string TrimmedText {
            get {
                return trimmedText;
            }
            set {
                trimmedText = value;
                using (Bitmap b = new Bitmap(1, 1)) {
                    using (Graphics g = Graphics.FromImage(b)) {
                        SizeF sizef = g.MeasureString(trimmedText, Font);
                        fontHeight = (int)sizef.Height;
                        if (sizef.Width < Width)
                            return;

                        while (sizef.Width > Width) {
                            trimmedText = trimmedText.Substring(0, trimmedText.Length - 1);
                            sizef = g.MeasureString(trimmedText, Font);
                        }

                        trimmedText = trimmedText.Substring(0, trimmedText.Length - 3) + "...";
                    }
                }
            }
        }

        protected override void OnFocusChanged(bool select) {
            if (select) {
                Height = SmoothDrawing.IsQVGA ? 100 : 130;
            } else {
                Height = SmoothDrawing.IsQVGA ? 70 : 100;
            }

            base.OnFocusChanged(select);
        }

        /// <summary>
        /// Builds the selected background once per key and size: the base background, then pause or
        /// resume plus cancel while downloading, or only minus when done. The key is
        /// "SelectedDownloadItemTrue", "SelectedDownloadItemFalse" or
        /// "SelectedDownloadItemCompleted".
        /// </summary>
        protected override void updateBackground() {
            base.updateBackground();

            string key = "";
            if (!isDone)
                key = "SelectedDownloadItem" + isPaused.ToString();
            else
                key = "SelectedDownloadItemCompleted";

            if (SharedResources.Instance[key, Width, Height] == null) {
                IImage icancel, iresume, ipause, iminus;
                if (SmoothDrawing.IsQVGA) {
                    icancel = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Cancel_QVGA.png");
                    iresume = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Resume_QVGA.png");
                    ipause = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Pause_QVGA.png");
                    iminus = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Minus_VGA.png");
                } else {
                    icancel = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Cancel_VGA.png");
                    iresume = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Resume_VGA.png");
                    ipause = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Pause_VGA.png");
                    iminus = IImaging.GetIImageFromResources(
                        Assembly.GetExecutingAssembly(),
                        "EltaDor.SmoothYoutubeDownloader.Resources.Minus_VGA.png");
                }
                Bitmap b = new Bitmap(Width, Height);
                using (Graphics g = Graphics.FromImage(b)) {
                    // Every icon is placed using the cancel image's size, so the layout relies on
                    // all icons having the same dimensions.
                    ImageInfo ii;
                    icancel.GetImageInfo(out ii);
                

                    AlphaBlending.BitBlt(g, background);

                    if (!isDone) {
                        if (isPaused)
                            IImaging.DrawIImage(g, iresume, Width - 2 * ii.Width - 10, Height - ii.Height - 5);
                        else
                            IImaging.DrawIImage(g, ipause, Width - 2 * ii.Width - 10, Height - ii.Height - 5);

                        IImaging.DrawIImage(g, icancel, Width - 5 - ii.Width, Height - ii.Height - 5);
                    } else
                        IImaging.DrawIImage(g, iminus, Width - 5 - ii.Width, Height - ii.Height - 5);

                    // The COM image objects are released after drawing, each in its own try so
                    // that one failure does not skip the others.
                    try { System.Runtime.InteropServices.Marshal.ReleaseComObject(ipause); } catch { }
                    try { System.Runtime.InteropServices.Marshal.ReleaseComObject(iresume); } catch { }
                    try { System.Runtime.InteropServices.Marshal.ReleaseComObject(icancel); } catch { }
                    try { System.Runtime.InteropServices.Marshal.ReleaseComObject(iminus); } catch { }
                }

                SharedResources.Instance[key, Width, Height] = b;
            }

            background = SharedResources.Instance[key, Width, Height];
        }
     
        #region Overrides
        /// <summary>
        /// Unselected rows are filled with brushBack; selected rows blit the cached background with
        /// its icons. Text starts 10 px in, and the bar follows 10 px below the title: with a
        /// client Y of 0 and fontHeight 12, the inner bar sits at Y 32 and the outer at Y 31.
        /// </summary>
        protected override void OnPaint(Graphics g) { 
            textRect = this.ClientRectangle;

            if (!isSelected)
                g.FillRectangle(brushBack, textRect);
            else
                AlphaBlending.BitBlt(g, background);


            textRect.X += 10;
            textRect.Y += 10;

            percentRectInner.Y = textRect.Y + fontHeight + 10;
            percentRectOuter.Y = textRect.Y + fontHeight + 9;
            
            AlphaBlending.BitBlt(g, progressBack, percentRectOuter.X, percentRectOuter.Y);
            // Copies only the left part of the red bitmap: 50 percent of an inner width of 220
            // gives 110 px.
            if (CurrentFilePercentage>0)
                AlphaBlending.BitBlt(g, percentRectInner.X, percentRectInner.Y,
                (int)(percentRectInner.Width * CurrentFilePercentage / 100.0), percentRectInner.Height,
                progressFront, 0, 0, AlphaBlending.TernaryRasterOperations.SRCCOPY);

            g.DrawString(
                TrimmedText,
                Font,
                brushText,
                textRect);
            // The status text goes 3 px below the outer bar, in smallFont, in a box two title
            // lines tall.
            g.DrawString(CurrentStatus,
                smallFont,
                brushText,
                new Rectangle(percentRectOuter.X, percentRectOuter.Y+percentRectOuter.Height+3, this.Width, fontHeight*2));

        }
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // Both checks run, but the two rectangles do not overlap, so one tap raises at most
            // one event. A finished item shows no pause button.
            if (!isDone && pauseRect.Contains(e.X, e.Y) && PauseResumeClicked != null) 
                PauseResumeClicked(this, EventArgs.Empty);
            if (cancelRect.Contains(e.X, e.Y) && CancelClicked != null) 
                CancelClicked(this, EventArgs.Empty);

        }
        #endregion
    }
}
