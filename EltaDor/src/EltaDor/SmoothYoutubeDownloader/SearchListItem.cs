/*
 * A search-result row that, while focused, grows from 100 to 150 high, fetches three thumbnails of
 * its video on a background thread and shows them in turn once a second. Losing focus shrinks it,
 * aborts the fetch and stops the cycling; thumbnails fetched so far are kept for the next focus
 * and released only in Dispose. A threading timer advances imageCount and has the list's UI thread
 * repaint, and OnPaint draws the current thumbnail, the duration under it and the title beside it.
 */
using System;
using System.Collections.Generic;
using EltaDor.SmoothUI;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using EltaDor.SmoothYoutubeDownloader.Utils;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothYoutubeDownloader
{
    public class SearchListItem : SmoothListItem
    {
        private void fetchImages()
        {
            // All three cached: refocusing costs no download.
            if ((images != null) && (images[0] != null) && (images[1] != null) && (images[2] != null))
            {
                return;
            }

            try
            {
                if (images == null)
                {
                    images = new Bitmap[3];
                }

                // Only empty slots are fetched, so a fetch cut short by Abort resumes at the first
                // missing thumbnail; a failure such as fewer than three ImageUrls is swallowed and
                // leaves slots null.
                for (int i = 0; i < 3; i++)
                {
                    if (images[i] == null)
                    {
                        images[i] = WebUtil.FetchImage(VideoInfo.ImageUrls[i]);
                    }
                }
            }
            catch
            {
            }
        }

        private Bitmap[] images;
        private Thread tImages;
        public YTVideoInfo VideoInfo;
        /// <summary>
        /// Index of the thumbnail being shown, cycling 0, 1, 2.
        /// </summary>
        private int imageCount;

        public SearchListItem()
        {
            init();
        }

        public SearchListItem(string text)
            : base(text)
        {
            init();
        }

        System.Threading.Timer timer;

        private void init()
        {
            // Created with an infinite due time, so it stays idle until startTimer; the callback
            // runs on a pool thread, hence Invalidate goes through List.Invoke, and an
            // ObjectDisposedException from a disposed list is ignored.
            timer = new System.Threading.Timer(delegate(object obj)
            {
                imageCount = (imageCount + 1) % 3;

                try
                {
                    this.List.Invoke(new MethodInvoker(delegate()
                    {
                        this.Invalidate();
                    }));
                }
                catch (ObjectDisposedException)
                {
                }
            }, new object(), Timeout.Infinite, 1000);
        }

        public void startTimer()
        {
            timer.Change(0, 1000);
        }

        public void stopTimer()
        {
            timer.Change(Timeout.Infinite, 1000);
        }

        protected override void OnFocusChanged(bool select)
        {
            if (select)
            {
                this.Height = 150;

                tImages = new Thread(new ThreadStart(fetchImages));
                tImages.Start();

                startTimer();
            }
            else
            {
                this.Height = 100;
                try
                {
                    // tImages is null if the row never had focus; the catch absorbs that as well
                    // as abort failures.
                    tImages.Abort();
                }
                catch
                {
                }

                stopTimer();

                // Undoes the dark green that OnClick sets.
                this.SelectedColor = GlossyColor.GlossyOrange;
            }

            base.OnFocusChanged(select);
        }

        protected override void OnPaint(Graphics g)
        {
            textRect = this.ClientRectangle;

            if (isSelected)
            {
                AlphaBlending.BitBlt(g, background);
            }
            else
            {
                g.FillRectangle(brushBack, this.ClientRectangle);
            }

            SizeF size = g.MeasureString(this.Text, this.Font);
            // Estimated text block height: line height times (whole row widths the text spans plus
            // one); text 250 wide in a 100-wide row with 12-high lines gives 12 × 3 = 36, which is
            // then centred vertically.
            int height = (int)(size.Height * ((int)(((double)size.Width / this.Width) + 1)));
            textRect.X += 5;
            textRect.Y += (this.Height - height) / 2;

            // Skips the thumbnail while the current slot is still empty, e.g. during a fetch.
            if ((images != null) && (images[imageCount] != null))
            {
                int w = images[imageCount].Width;
                int h = images[imageCount].Height;

                int x = 5;
                int y = (this.Height - h) / 2;
                // Text moves right past the thumbnail plus a 5-pixel gap and narrows by its new
                // left offset.
                textRect.X += w + 5;
                AlphaBlending.BitBlt(g, images[imageCount], x, y);

                textRect.Width -= textRect.X;

                // draw duration
                g.DrawString(VideoInfo.Duration, this.Font, brushText, new Rectangle(x, (y + h), this.Width, this.Height));
            }

            g.DrawString(this.Text, this.Font, brushText, textRect);
        }

        protected override void OnClick(MouseEventArgs e)
        {
            base.OnClick(e);
            this.SelectedColor = GlossyColor.GlossyGreenDark;
        }

        /// <summary>
        /// Stops the timer, aborts any fetch still running and disposes the thumbnails.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (timer != null)
            {
                timer.Dispose();
            }

            try
            {
                tImages.Abort();
            }
            catch
            {
            }

            if (images != null)
            {
                foreach (Bitmap img in images)
                {
                    if (img != null)
                    {
                        img.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }
    }
}
