/*
 * Shows a search page with a text box, a result list and a header label that leads to the other
 * pages. Searches and format lookups run on a worker thread stored in tSearch, which calls back to
 * the UI thread through Invoke. Results arrive in pages: startIndex tracks the next position, and
 * a "Show More..." row asks for the next page when it gains focus. Clicking a result either queues
 * a download in the default format on Downloads or fetches the video's URLs and opens FormatsPage.
 * Downloads.Load also calls updateResult to list restored videos.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using EltaDor.SmoothYoutubeDownloader.Utils;
using System.Drawing;
using EltaDor.SmoothUI;
using System.Reflection;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothYoutubeDownloader.Pages
{
    public class Search : SmoothPage
    {
        /// <summary>
        /// Holds the most recent worker thread, either a search or a format lookup. Each new start
        /// replaces it, and Dispose aborts the one stored here.
        /// </summary>
        private static Thread tSearch;
        private static Search instance;

        public static Search Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Search();
                }
                return instance;
            }
        }

        private SmoothTopLabel lblSearch = new SmoothTopLabel("Search", IImaging.GetIImageFromResources(Assembly.GetExecutingAssembly(), "EltaDor.SmoothYoutubeDownloader.Resources.ArrowRight.png"), ImgAlign.Right, IImaging.GetIImageFromResources(Assembly.GetExecutingAssembly(), "EltaDor.SmoothYoutubeDownloader.Resources.ArrowDown.png"), ImgAlign.Left);
        private SmoothActionBox tbSearch = new SmoothActionBox();
        private SmoothList listSearch = new SmoothList();
        /// <summary>
        /// Used as FMT, with "mp4" as the file format, when the setting to download in the default
        /// format is on.
        /// </summary>
        private readonly string DefaultFormat = "18";
        /// <summary>
        /// The 1-based position of the next page of results. A value of 1 means the next result set
        /// replaces the list.
        /// </summary>
        private int startIndex = 1;

        private Search()
        {
            this.listSearch.Dock = DockStyle.Fill;
            this.tbSearch.Dock = DockStyle.Top;
            this.Controls.Add(listSearch);
            this.Controls.Add(tbSearch);
            this.Controls.Add(lblSearch);
            this.tbSearch.DoAction += new EventHandler(tbSearch_DoSearch);
            this.lblSearch.MouseDown += new MouseEventHandler(lblSearch_MouseDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Empty text is rejected. A new search starts again from position 1.
        /// </summary>
        private void tbSearch_DoSearch(object sender, EventArgs e)
        {
            if (tbSearch.Text == "")
            {
                MessageBoxSmooth.Show("No Search Text!!!");
                return;
            }
            startIndex = 1;
            doSearch();
        }

        private void doSearch()
        {
            tSearch = new Thread(new ThreadStart(beginSearch));
            tSearch.Start();
        }

        /// <summary>
        /// The query is read and the wait indicator shown through Invoke, because the text box
        /// belongs to the UI thread. A null result is reported as a connection error. Exceptions
        /// are swallowed, but the finally block always resumes layout and hides the wait indicator,
        /// which balances SuspendLayout in updateResult.
        /// </summary>
        private void beginSearch()
        {
            try
            {
                string query="";
                this.Invoke(new MethodInvoker(delegate() { listSearch.Wait(true); query = tbSearch.Text; }));
                List<YTVideoInfo> list = YouTubeUtil.Search(query, startIndex, AppConfig.MaxResult);
                if (list != null)
                {
                    this.Invoke(new MethodInvoker(delegate() { updateResult(list); }));
                }
                else
                {
                    this.Invoke(new MethodInvoker(delegate() { MessageBoxSmooth.Show("Connection Error !"); }));
                }
            }
            catch { }
            finally
            {
                this.Invoke(new MethodInvoker(delegate() { listSearch.ResumeLayout(); listSearch.Wait(false); }));
            }
        }

        /// <summary>
        /// When startIndex is 1 the list is cleared. Otherwise the trailing "Show More..." row is
        /// removed and the new rows continue the colour pattern.
        /// </summary>
        public void updateResult(List<YTVideoInfo> list)
        {
            listSearch.SuspendLayout();

            bool colored = false;
            if (startIndex == 1)
            {
                listSearch.Clear();
            }
            else
            {
                listSearch.Items.RemoveAt(listSearch.Items.Count - 1);
                // If the last remaining row is white, the first new row is grey.
                colored = ((SmoothListItem)listSearch.Items[listSearch.Items.Count - 1]).BackColor == Color.White;
            }

            int count;
            for (count = 0; count < list.Count; count++)
            {
                YTVideoInfo vidInfo = list[count];
                SearchListItem sli = new SearchListItem(vidInfo.Title);
                sli.VideoInfo = vidInfo;
                if (colored)
                {
                    sli.BackColor = Color.FromArgb(230, 230, 230);
                }
                else
                {
                    sli.BackColor = Color.White;
                }
                sli.Click += new MouseEventHandler(item_Click);
                listSearch.AddItem(sli);
                colored = !colored;
            }
            // A full page means more results may exist. For example, with MaxResult 10 and
            // startIndex 1, ten results move startIndex to 11 and add the "Show More..." row,
            // while nine results add no such row.
            if (count == AppConfig.MaxResult) // we still have more results to show
            {
                startIndex += count;
                SmoothListItem sli = new SmoothListItem("Show More...");
                // Focusing this row fetches the next page from the current startIndex. The next
                // updateResult then removes this row.
                sli.GotFocus += new EventHandler(moreItem_GotFocus);
                sli.TextAlign = HorizontalAlign.Center;
                if (colored)
                {
                    sli.BackColor = Color.FromArgb(230, 230, 230);
                }
                else
                {
                    sli.BackColor = Color.White;
                }
                listSearch.AddItem(sli);
            }
        }

        private void moreItem_GotFocus(object sender, EventArgs e)
        {
            doSearch();
        }

        /// <summary>
        /// A new YTVideoInfo is built from the item's one, and FMT and FileFormat are set on that
        /// new object.
        /// </summary>
        private void item_Click(object sender, MouseEventArgs e)
        {
            SearchListItem sli = (SearchListItem)sender;
            YTVideoInfo vidInfo = new YTVideoInfo(sli.VideoInfo);
            if (AppConfig.DownloadDefaultFormat)
            {
                vidInfo.FMT = DefaultFormat;
                vidInfo.FileFormat = "mp4";
                Downloads.Instance.AddDownload(vidInfo);
            }
            else
            {
                tSearch = new Thread(delegate() { showFormats(vidInfo); });
                tSearch.Start();
            }
        }

        /// <summary>
        /// Runs on a worker thread. An empty URL list is reported as a connection error, and
        /// otherwise FormatsPage receives the URLs and is shown.
        /// </summary>
        private void showFormats(YTVideoInfo videoInfo)
        {
            this.Invoke(new MethodInvoker(delegate() { listSearch.Wait(true); }));
            List<string> urls = YouTubeUtil.GetVideoUrls(videoInfo.ID);
            if (urls.Count > 0)
            {
                this.Invoke(new MethodInvoker(delegate() { FormatsPage.Instance.UpdateFormats(videoInfo, urls); listSearch.Wait(false); FormatsPage.Instance.GoTo(TransitionDirection.LeftToRight); }));
            }
            else
            {
                this.Invoke(new MethodInvoker(delegate() { listSearch.Wait(false); MessageBoxSmooth.Show("Connection Error !"); }));
            }
        }

        /// <summary>
        /// A press on the left half of the label opens Settings, and a press on the right half
        /// opens Downloads.
        /// </summary>
        private void lblSearch_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.X < lblSearch.Width / 2)
            {
                Settings.Instance.GoTo(TransitionDirection.TopToBottom);
            }
            else
            {
                Downloads.Instance.GoTo(TransitionDirection.LeftToRight);
            }
        }

        /// <summary>
        /// Exceptions from Abort are ignored, including the case where no worker thread was ever
        /// started and tSearch is null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try { tSearch.Abort(); }
            catch { }
            base.Dispose(disposing);
        }
    }
}
