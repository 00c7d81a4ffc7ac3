/*
 * Shows the download queue as a single page and drives one Downloader per row. Each Downloader and
 * its DownloadListItem sit at the same index in downloaders and listDownloads.Items, and the
 * Downloader's Tag holds that index so events from download threads can find their row.
 * AddDownload appends to both lists together, and removeFromList removes from both, shifts later
 * Tags down and recolours the rows. The downloaders list is also the lock object for adding,
 * cancelling and connection errors. Save pauses running downloads, waits for their threads and
 * writes their video info to Downloads.xml next to the executable, and Load reads that file back
 * and resumes each entry.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Threading;
using EltaDor.SmoothYoutubeDownloader.Utils;
using System.Collections.Generic;
using EltaDor.SmoothUI;
using System.Drawing;
using System.Reflection;
using EltaDor.SmoothUI.Utility;
using System.Xml;
using System.Xml.Serialization;

namespace EltaDor.SmoothYoutubeDownloader.Pages
{
    public class Downloads : SmoothPage
    {
        private static Downloads instance;
        /// <summary>
        /// Created on first access and reused after that, so every caller shares one page and one
        /// downloaders list.
        /// </summary>
        public static Downloads Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Downloads();
                }
                return instance;
            }
        }
        /// <summary>
        /// True as soon as any downloader reports IsRunning, paused ones included, and false for an
        /// empty list.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                foreach (Downloader d in downloaders)
                {
                    if (d.IsRunning)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Like IsRunning, but a running downloader that is paused doesn't count.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                foreach (Downloader d in downloaders)
                {
                    if (d.IsRunning && (!d.IsPaused))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public int RunningDownloadsCount
        {
            get
            {
                int count = 0;
                foreach (Downloader d in downloaders)
                {
                    if (d.IsRunning)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Downloaders that report IsPaused are skipped, and every other one gets Cancel whether it
        /// is running or not.
        /// </summary>
        public void AbortAll()
        {
            foreach (Downloader d in downloaders)
            {
                if (!d.IsPaused)
                {
                    d.Cancel();
                }
            }
        }
        public void AddDownload(YTVideoInfo videoInfo)
        {
            AddDownload(videoInfo, false);
        }

        /// <summary>
        /// A download counts as a duplicate only when both ID and FMT match, so the same video can
        /// be queued once per format. A duplicate shows a message and adds nothing, and this
        /// applies to entries restored by Load too.
        /// </summary>
        public void AddDownload(YTVideoInfo videoInfo, bool resume)
        {
            lock (downloaders)
            {
                foreach (Downloader d in downloaders)
                {
                    if((d.VideoInfo.ID==videoInfo.ID)&&(d.VideoInfo.FMT==videoInfo.FMT))
                    {
                        MessageBoxSmooth.Show("Video already exists in Downloads list.");
                        return;
                    }
                }
                // The row label is the title plus the file format, for example "Clip.mp4".
                DownloadListItem dli = new DownloadListItem(string.Format("{0}.{1}", videoInfo.Title, videoInfo.FileFormat));
                Downloader downloader = new Downloader(videoInfo);

                // Count is read before the Add below, so the Tag equals the index this downloader
                // and its row will have. For example, with two entries already present the new one
                // gets Tag 2.
                downloader.Tag = downloaders.Count;

                // Rows alternate colours. If the last row isn't white the new one is white, and
                // otherwise, or when the list is empty, it is grey.
                if ((listDownloads.Items.Count > 0) && (((DownloadListItem)listDownloads.Items[listDownloads.Items.Count - 1]).BackColor != Color.White))
                {
                    dli.BackColor = Color.White;
                }
                else
                {
                    dli.BackColor = Color.FromArgb(230, 230, 230);
                }

                dli.PauseResumeClicked += new EventHandler(dli_PauseResumeClicked);
                dli.CancelClicked += new EventHandler(dli_CancelClicked);

                // The handlers are attached before the download starts, so events raised as soon
                // as it begins already reach this page.
                downloader.ProgressChanged += new EventHandler(downloader_ProgressChanged);
                downloader.ConnectionError += new EventHandler<EventArgs<string>>(downloader_ConnectionError);
                downloader.DownloadComplete += new EventHandler(downloader_DownloadComplete);

                // The row and the downloader are appended together, which keeps the shared index
                // that every handler relies on.
                listDownloads.AddItem(dli);
                downloaders.Add(downloader);
                // resume is true only for entries restored by Load, which continue through
                // ResumeDownload and not BeginDownload.
                if(!resume)
                {
                    dli.CurrentStatus = "Starting Download...";
                    downloader.BeginDownload();
                }
                else
                {
                    dli.CurrentStatus = "Fetching Progress...";
                    downloader.ResumeDownload();
                }
                // Device sleep is turned off with every added download. MainForm turns it back on
                // while closing.
                KeepAlive.DisableDeviceSleep();
            }
        }

        /// <summary>
        /// The row is found through Tag, which removeFromList keeps current. The UI is changed
        /// through BeginInvoke, so the download thread never waits for the UI thread, which may be
        /// joining it or waiting for the lock.
        /// </summary>
        private void downloader_DownloadComplete(object sender, EventArgs e)
        {
            Downloader downloader = (Downloader)sender;
            int index = (int)downloader.Tag;
            DownloadListItem dli = (DownloadListItem)listDownloads.Items[index];
            this.BeginInvoke(new MethodInvoker(delegate()
            {
                dli.IsDone = true;
                dli.CurrentFilePercentage = 100;
                dli.CurrentStatus = "Completed";
            }));
        }

        /// <summary>
        /// Marks the row as paused and shows the error text sent by the downloader. The lock keeps
        /// the Tag lookup from running at the same time as an add or a cancel that reorders the
        /// lists.
        /// </summary>
        private void downloader_ConnectionError(object sender, EventArgs<string> e)
        {
            lock (downloaders)
            {
                Downloader downloader = (Downloader)sender;
                int index = (int)downloader.Tag;
                DownloadListItem dli = (DownloadListItem)listDownloads.Items[index];
                this.BeginInvoke(new MethodInvoker(delegate()
                {
                    dli.IsPaused = true;
                    dli.CurrentStatus = e.Value;
                }));
            }
        }

        /// <summary>
        /// The percentage is set directly on the calling thread, while the status text is set
        /// through BeginInvoke. A status reads like "Speed: 120 KB/s, Downloaded: 3/10 MB", using
        /// the downloader's CurrentSpeed, Read and FileSize.
        /// </summary>
        private void downloader_ProgressChanged(object sender, EventArgs e)
        {
                Downloader downloader = (Downloader)sender;
                int index = (int)downloader.Tag;
                DownloadListItem dli = (DownloadListItem)listDownloads.Items[index];
                dli.CurrentFilePercentage = downloader.CurrentFilePercentage;
                this.BeginInvoke(new MethodInvoker(delegate()
                {
                    dli.CurrentStatus = string.Format("Speed: {0} KB/s, Downloaded: {1}/{2} MB", downloader.CurrentSpeed, downloader.Read, downloader.FileSize);
                }));
        }

        /// <summary>
        /// The row's position in listDownloads.Items picks the downloader at the same index.
        /// Pausing calls Pause and then Join, so this call returns only after the download thread
        /// has ended.
        /// </summary>
        private void dli_PauseResumeClicked(object sender, EventArgs e)
        {
            DownloadListItem dli = (DownloadListItem)sender;
            int index = listDownloads.Items.IndexOf(dli);
            
            if (dli.IsPaused)
            {
                dli.IsPaused = false;
                dli.CurrentStatus = "Fetching Progress...";
                downloaders[index].ResumeDownload();
            }
            else
            {
                dli.IsPaused = true;
                downloaders[index].Pause();
                downloaders[index].Thread.Join();
            }
        }

        /// <summary>
        /// A running download is removed only after the user answers Yes, and it is cancelled
        /// before it is removed. A download that isn't running is removed without asking.
        /// </summary>
        private void dli_CancelClicked(object sender, EventArgs e)
        {
            lock (downloaders)
            {

                DownloadListItem dli = (DownloadListItem)sender;
                int index = listDownloads.Items.IndexOf(dli);
                Downloader downloader = downloaders[index];
                if (downloader.IsRunning)
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        DialogResult dr = MessageBoxSmooth.Show("Warning", "Are you sure you want to cancel this download?", MessageBoxSmoothButtons.YesCancel);
                        if (dr == DialogResult.Yes)
                        {
                            downloader.Cancel();
                            removeFromList(index);
                        }
                    }));
                }
                else
                {
                    this.Invoke(new MethodInvoker(delegate()
                    {
                        removeFromList(index);
                    }));
                }
            }
        }

        /// <summary>
        /// Clicking this header label goes back to the Search page.
        /// </summary>
        private SmoothTopLabel lblDownload = new SmoothTopLabel("Downloads", IImaging.GetIImageFromResources(Assembly.GetExecutingAssembly(), "EltaDor.SmoothYoutubeDownloader.Resources.ArrowLeft.png"), ImgAlign.Left);
        private SmoothList listDownloads = new SmoothList();
        /// <summary>
        /// Kept parallel to listDownloads.Items by index, and also used as the lock object.
        /// </summary>
        private List<Downloader> downloaders = new List<Downloader>();
        private Downloads()
        {
            this.lblDownload.Click += new EventHandler(lblDownload_Click);
            this.listDownloads.Dock = DockStyle.Fill;
            this.Controls.Add(listDownloads);
            this.Controls.Add(lblDownload);
        }

        private void lblDownload_Click(object sender, EventArgs e)
        {
            Search.Instance.GoTo(TransitionDirection.RightToLeft);
        }

        /// <summary>
        /// The state file sits next to the executable. CodeBase is a URI, so its local path is taken.
        /// </summary>
        private static string programPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        /// <summary>
        /// Combined with a backslash, giving Downloads.xml in the program folder.
        /// </summary>
        private static string path = programPath + "\\Downloads.xml";
        /// <summary>
        /// Only downloads that were running when Save began are written. Finished downloads and
        /// ones already paused are left out of the file, so Load won't restore them.
        /// </summary>
        public void Save()
        {
            // first pause everything, since it's going to get hard to find elegant way for a midway termination
            List<Downloader> pausedList = new List<Downloader>();
            for (int i = 0; i < downloaders.Count; i++)
            {
                Downloader d = downloaders[i];
                if (d.IsRunning)
                {
                    d.Pause();
                    pausedList.Add(d);
                }
            }
            // wait for them so save on proper state
            for (int i = 0; i < pausedList.Count; i++)
            {
                pausedList[i].Thread.Join();
            }

            // this is an excellent article: http://www.developer.com/xml/article.php/3383971
            XmlSerializer xmlFormatter = new XmlSerializer(typeof(YTVideoInfo));
            using (XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                // Writes one root element holding a YTVideoInfo element for each paused download.
                // If nothing was running, the root element is written empty.
                writer.WriteStartElement("Downloads");
                foreach (Downloader d in pausedList)
                {
                    xmlFormatter.Serialize(writer, d.VideoInfo);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns without doing anything when the file is missing. Any exception is swallowed, and
        /// entries added before the failure stay in the list.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(path)) return;
            try
            {
                XmlSerializer xmlFormatter = new XmlSerializer(typeof(YTVideoInfo));
                List<YTVideoInfo> resultList = new List<YTVideoInfo>();

                YTVideoInfo obj;
                using (XmlTextReader reader = new XmlTextReader(path))
                {
                    // With no resolver, the reader doesn't load external DTDs or entities named in
                    // the file.
                    reader.XmlResolver = null;
                    // Deserialize leaves the reader on the node after the element it consumed. If
                    // that node is another YTVideoInfo, Read is skipped so that element isn't
                    // passed over.
                    while (reader.Name == "YTVideoInfo" || reader.Read())
                    {
                        if (reader.Name == "YTVideoInfo")
                        {
                            // Ensure that this is what you expect the type to be!!!
                            obj = (YTVideoInfo)xmlFormatter.Deserialize(reader);
                            resultList.Add(obj);
                            AddDownload(obj, true);
                        }
                    }
                }
                if (resultList.Count > 0)
                {
                    // The restored videos are also shown in the Search list. Load runs on the UI
                    // thread, from MainForm's constructor, before any window handle exists.
                    Search.Instance.updateResult(resultList);
                }
            }
            catch { }
        }

        /// <summary>
        /// Tags after index are lowered by one before the removal. For example, removing index 1 of
        /// four entries turns Tags 2 and 3 into 1 and 2.
        /// </summary>
        private void removeFromList(int index)
        {
            for (int i = index + 1; i < downloaders.Count; i++)
            {
                downloaders[i].Tag = i - 1;
            }
            downloaders.RemoveAt(index);

            listDownloads.RemoveItem(listDownloads.Items[index]);

            // Colouring starts grey when the count is odd, so the last row always ends up grey.
            // The next AddDownload then makes its row white, which keeps the alternation going.
            bool colored = (listDownloads.Items.Count & 1) == 1;
            foreach (SmoothListItem item in listDownloads.Items)
            {
                if (colored)
                {
                    item.BackColor = Color.FromArgb(230, 230, 230);
                }
                else
                {
                    item.BackColor = Color.White;
                }
                colored = !colored;
            }
        }
    }
}
