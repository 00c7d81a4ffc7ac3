/*
 * Shows which download qualities exist for one video and queues the one the user picks.
 * UpdateFormats reads the itag of each stream URL and adds a row for every entry of the fixed
 * itag-to-label table found among them, plus the MP3 row, which is always offered. Each row's Tag
 * holds its stream URL, except the MP3 row, whose Tag stays null. Clicking a row or Download
 * writes the chosen file format and itag into the video info stored by UpdateFormats, queues it
 * with Downloads and returns to Search, so UpdateFormats must run first. Copy Url puts the
 * selected row's URL on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaDor.SmoothUI;
using System.Reflection;
using EltaDor.SmoothUI.Utility;
using EltaDor.SmoothYoutubeDownloader.Utils;
using System.Windows.Forms;
using System.Drawing;

namespace EltaDor.SmoothYoutubeDownloader.Pages
{
    public class FormatsPage : SmoothPage
    {
        private YTVideoInfo currentVideoInfo;
        /// <summary>
        /// Itag-to-label table, built on first use by the formats property and shared by all
        /// instances.
        /// </summary>
        private static Dictionary<string, string> _formats;
        private static FormatsPage instance;
        private SmoothTopLabel topLabel = new SmoothTopLabel("Video Quality", IImaging.GetIImageFromResources(Assembly.GetExecutingAssembly(), "EltaDor.SmoothYoutubeDownloader.Resources.ArrowLeft.png"), ImgAlign.Left);
        private SmoothSplitPanel panelButtons = new SmoothSplitPanel();
        private SmoothButton btnDownload = new SmoothButton("Download");
        private SmoothButton btnCopyUrl = new SmoothButton("Copy Url");
        private SmoothList list = new SmoothList();

        public FormatsPage()
        {
            list.Dock = DockStyle.Fill;

            btnDownload.Click += new EventHandler(btnDownload_Click);
            btnCopyUrl.Click += new EventHandler(btnCopyUrl_Click);

            panelButtons.Add(btnCopyUrl);
            panelButtons.Add(btnDownload);

            panelButtons.Dock = DockStyle.Bottom;

            this.Controls.Add(list);
            this.Controls.Add(panelButtons);

            topLabel.Click += new EventHandler(topLabel_Click);
            this.Controls.Add(topLabel);
        }

        void btnCopyUrl_Click(object sender, EventArgs e)
        {
            if (list.SelectedItem == null)
            {
                MessageBoxSmooth.Show("Please, select a format first");
                return;
            }

            // The MP3 row has no URL in its Tag, so it is recognised by its label and refused
            // here.
            if (((SmoothListItem)list.SelectedItem).Text.Contains("MP3"))
            {
                MessageBoxSmooth.Show("Can't copy MP3 url");
                return;
            }

            string url = (string)list.SelectedItem.Tag;
            // Keeps only what precedes the first "&fallback_host="; a URL without it is copied
            // whole.
            int index = url.IndexOf("&fallback_host=");
            if (index >= 0)
            {
                url = url.Substring(0, index);
            }
            Clipboard.SetDataObject(url);
        }

        void btnDownload_Click(object sender, EventArgs e)
        {
            // Download reuses the row-click path; item_Click reads only the list's selection, not
            // these synthetic mouse arguments.
            item_Click(sender, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));  
        }

        void topLabel_Click(object sender, EventArgs e)
        {
            Search.Instance.GoTo(TransitionDirection.TopToBottom);
        }

        private static Dictionary<string, string> formats
        {
            get
            {
                if (_formats == null)
                {
                    _formats = new Dictionary<string, string>(11);
                    // The leading space splits this label into an empty part and "MP3", so
                    // item_Click's Split(' ')[1] yields "MP3" just as "360p MP4" yields "MP4".
                    _formats.Add("0", " MP3");
                    _formats.Add("18", "360p MP4");
                    _formats.Add("22", "720p MP4");
                    _formats.Add("37", "1080p MP4");
                    _formats.Add("38", "3072p MP4");
                    _formats.Add("5", "240p FLV");
                    _formats.Add("34", "360p FLV");
                    _formats.Add("35", "480p FLV");
                    _formats.Add("43", "360p WebM");
                    _formats.Add("44", "480p WebM");
                    _formats.Add("45", "720p WebM");
                    _formats.Add("17", "144p 3GP");
                }

                return _formats;
            }
        }

        public static FormatsPage Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FormatsPage();
                }

                return instance;
            }
        }

        public void UpdateFormats(YTVideoInfo videoInfo, List<string> urls)
        {
            // Parallel to urls: urlFormats[i] is the itag of urls[i], so IndexOf on an itag finds
            // its URL; with duplicate itags the first URL wins.
            List<string> urlFormats = new List<string>(urls.Count);

            foreach (string url in urls)
            {
                urlFormats.Add(WebUtil.GetUrlParam(url, "itag"));
            }

            // "0" is appended after the real itags, so the MP3 row appears for every video and its
            // index never maps into urls.
            urlFormats.Add("0");

            currentVideoInfo = videoInfo;

            // Rebuilds the shared Instance's list with layout suspended until all rows are added.
            instance.SuspendLayout();
            instance.list.Clear();

            bool alt = false;

            // Rows follow the table's enumeration order, not the order of urls; itags missing from
            // the table are not shown.
            foreach (string fmt in formats.Keys)
            {
                if (urlFormats.Contains(fmt))
                {
                    SmoothListItem item = new SmoothListItem(formats[fmt]);

                    if (fmt != "0")
                    {
                        item.Tag = urls[urlFormats.IndexOf(fmt)];
                    }

                    // Rows alternate white and light grey, starting with white.
                    if (alt)
                    {
                        item.BackColor = Color.FromArgb(230, 230, 230); 
                    }
                    else
                    {
                        item.BackColor = Color.White;
                    }

                    alt = !alt;

                    item.Click += new MouseEventHandler(item_Click);
                    instance.list.AddItem(item);
                }
            }

            instance.ResumeLayout();
        }

        void item_Click(object sender, MouseEventArgs e)
        {
            if (list.SelectedItem == null)
            {
                MessageBoxSmooth.Show("Please, select a format first");
                return;
            }

            SmoothListItem item = (SmoothListItem)list.SelectedItem;
            // Takes the second space-separated word of the label, lower-cased: "720p MP4" becomes
            // "mp4", " MP3" becomes "mp3".
            Instance.currentVideoInfo.FileFormat = item.Text.Split(' ')[1].ToLower();

            // A null Tag marks the MP3 row; FMT "0" is what YouTubeUtil.ResolveVideoURL treats as
            // MP3.
            if (item.Tag == null)
            {
                Instance.currentVideoInfo.FMT = "0";
            }
            else
            {
                Instance.currentVideoInfo.FMT = WebUtil.GetUrlParam((string)item.Tag, "itag");
            }

            Downloads.Instance.AddDownload(Instance.currentVideoInfo);
            Search.Instance.GoTo(TransitionDirection.TopToBottom);
        }
    }
}
