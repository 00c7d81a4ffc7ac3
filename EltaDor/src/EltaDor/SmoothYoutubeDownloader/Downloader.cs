/*
 * Downloads one video to disk on a background thread, with pause, resume and cancel, and reports
 * through events. BeginDownload starts download(), which resolves the URL, picks or reuses a file
 * under "Incomplete\", requests from the existing length when resuming, writes 16 KB blocks, and
 * moves a finished file into the download folder under the video title. A one-second timer on
 * another thread smooths the speed and raises ProgressChanged from the m_Read and updated fields
 * the worker sets. Pause and Cancel set a flag and abort the thread; failures go through Error,
 * which raises ConnectionError and throws a plain Exception to unwind download().
 */
using System;
using System.Net;
using System.Threading;
using System.IO;
using EltaDor.SmoothYoutubeDownloader.Utils;

namespace EltaDor.SmoothYoutubeDownloader {
    /// <summary>
    /// Event data carrying one value; ConnectionError uses it for the error message.
    /// </summary>
    public class EventArgs<T> : EventArgs {
        private T m_value;

        public EventArgs(T value) {
            m_value = value;
        }

        public T Value {
            get { return m_value; }
        }
    }

    public class Downloader {
        private const int BufferSize = 16384;

        #region fields
        private Thread mainThread;
        /// <summary>
        /// Removed from the title before it becomes part of a file name.
        /// </summary>
        readonly string[] InvalidChars = new string[] { "\\", "/", ":", "?", "*", "|", "\"", "<", ">" };
        #endregion

        #region events
        /// <summary>
        /// Raised on the worker or timer thread, not the UI thread, so UI handlers have to marshal
        /// themselves.
        /// </summary>
        public event EventHandler ProgressChanged;
        public event EventHandler DownloadComplete;
        public event EventHandler DownloadStarted;
        public event EventHandler<EventArgs<string>> ConnectionError;
        #endregion

        public Downloader(YTVideoInfo videoInfo) {
            this.videoInfo = videoInfo;
        }


        #region Accessors
        public YTVideoInfo VideoInfo {
            get {
                return videoInfo;
            }
        }
        public Thread Thread {
            get {
                return mainThread;
            }
        }

        public string ID {
            get {
                return videoInfo.ID;
            }
        }

        public bool IsRunning {
            get { return isRunning; }
        }

        public bool IsPaused {
            get { return paused; }
        }

        public bool IsCompleted {
            // Needs a known size, so before the first response, when m_FileSize is 0, this is
            // false.
            get { return m_FileSize != 0 && m_Read == m_FileSize; }
        }
        #endregion
        public string Path {
            get { return path; }
        }
        /// <summary>
        /// The flag is set before the abort so that download()'s catch and finally see canceled and
        /// delete the partial file.
        /// </summary>
        public void Cancel() {
            canceled = true;
            try {
                mainThread.Abort();
            } catch {
            }
            // A running thread deletes the file itself in its finally block. A paused download, or
            // one stopped by an error, has no thread left, so the file is deleted here.
            if (IsPaused || (IsRunning && !mainThread.IsAlive))
                try {
                    File.Delete(path);
                } catch { }
        }
        /// <summary>
        /// Truncated percentage of bytes read: 3.5 MB of 10 MB gives 35.
        /// </summary>
        public int CurrentFilePercentage {
            get {
                return (int)(m_Read * 100.0 / m_FileSize);
            }
        }
        public double Read {
            get {
                return Math.Round(m_Read / 1024.0 / 1024.0, 2);
            }
        }
        public double FileSize {
            get {
                return Math.Round(m_FileSize / 1024.0 / 1024.0, 2);
            }
        }
        /// <summary>
        /// currentSpeed holds bytes per one-second timer tick, so this is in KB per second.
        /// </summary>
        public double CurrentSpeed {
            get {
                return Math.Round(currentSpeed / 1024.0, 2);
            }
        }

        /// <summary>
        /// The partial file stays on disk; ResumeDownload continues from its length.
        /// </summary>
        public void Pause() {
            paused = true;
            try {
                mainThread.Abort();
            } catch { }
        }

        /// <summary>
        /// The resume flag makes download() read the existing file length and request only the
        /// rest.
        /// </summary>
        public void ResumeDownload() {
            resume = true;
            BeginDownload();
        }

        public void BeginDownload() {
            canceled = paused = false;
            // Running from here, so KeepAlive's first poke, which can come before the thread
            // starts, already counts this download.
            isRunning = true;
            mainThread = new Thread(download);
            mainThread.Start();
        }
        /// <summary>
        /// Runs only if a block arrived since the last tick. Speed climbs with weight 1/3 and falls
        /// with weight 1/5: at 300 KB, a 600 KB tick gives 400 and a 100 KB tick gives 260.
        /// </summary>
        private void processTimerEvent(object obj) {
            if (!updated || paused || canceled) return;
            updated = false;

            double newBytes = m_Read - m_LastRead;
            m_LastRead = m_Read;

            if (newBytes > currentSpeed)
                currentSpeed = (2.0 * currentSpeed + newBytes) / 3.0;
            else
                currentSpeed = (4.0 * currentSpeed + newBytes) / 5.0;
            try {
            if (ProgressChanged != null)
                ProgressChanged(this,EventArgs.Empty); 
            }catch { }
        }


        public object Tag;

        private void download() {
            // Created stopped; it starts only after the response and the file are ready, so no
            // ticks fire while connecting.
            Timer timer = new Timer(processTimerEvent, null, Timeout.Infinite, 1000);
            
            Stream stream = null;
            FileStream fileStream = null;
            HttpWebResponse resp = null;
            HttpWebRequest req = null;
            try {
                isRunning = true;
                string videoUrl = YouTubeUtil.ResolveVideoURL(videoInfo.ID, videoInfo.FMT);

                if (String.IsNullOrEmpty(videoUrl)) Error("Can't download video!");


                //remove unfriendly characters from Title, because we'll use it as the filename.
                for (int i = 0; i < InvalidChars.Length; ++i) {
                    videoInfo.Title = videoInfo.Title.Replace(InvalidChars[i], "");
                }

                if (!Directory.Exists(AppConfig.DownloadPath)) {
                    Error("Specified download directory doesn't exist!");
                }

                // A stored DownloadPath that still exists is reused for resuming; otherwise a new
                // Incomplete path of the form Title_ID_FMT.ext is built and stored back into
                // videoInfo so that a later resume finds it.
                if (string.IsNullOrEmpty(videoInfo.DownloadPath) || !File.Exists(videoInfo.DownloadPath)) {
                    string directory = AppConfig.DownloadPath + "Incomplete\\";
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    path = directory + videoInfo.Title + "_" + videoInfo.ID + "_" + videoInfo.FMT + "." + videoInfo.FileFormat;

                    videoInfo.DownloadPath = path;
                    try {
                        // Removes any stale file with the same name so a fresh download starts
                        // empty.
                        File.Delete(path);
                    } catch { Error("Can't delete existing file on disk!"); }

                } else
                    path = videoInfo.DownloadPath; //resuming

                long existLen = 0;
                if (resume)
                    try {
                        existLen = new FileInfo(path).Length;
                    } catch { }

                req = (HttpWebRequest)HttpWebRequest.Create(videoUrl);
                req.Timeout = 20000;
                // Asks for bytes from existLen to the end; with 0 that is the whole file.
                req.AddRange(existLen);

                try {
                    resp = (HttpWebResponse)req.GetResponse();
                } catch {
                    Error();
                }


                // A server that ignores the range sends the whole file, which then replaces the
                // partial one.
                if (resp.StatusCode != HttpStatusCode.PartialContent)
                    existLen = 0;
                stream = resp.GetResponseStream();

                try {
                    if (existLen == 0)
                        fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
                    else
                        fileStream = File.Open(path, FileMode.Append, FileAccess.Write, FileShare.None);
                } catch {
                    Error("Can't access file on disk!");
                }
                //// Download and write to file
                byte[] buffer = new byte[BufferSize];
                int read = 0;
                // A partial response's ContentLength is the remaining part, so adding existLen
                // gives the full size: 4 MB on disk plus 6 MB remaining gives 10 MB, with m_Read
                // starting at 4 MB.
                m_FileSize = resp.ContentLength + existLen;
                m_Read = m_LastRead = existLen;
                if (DownloadStarted != null)
                    DownloadStarted(this, EventArgs.Empty);

                timer.Change(0, 1000);

                // Ends when Read returns 0 at the end of the stream. An abort caught here is
                // rethrown by the runtime at the end of the catch, so it still unwinds to finally.
                do {
                    try {
                        read = stream.Read(buffer, 0, BufferSize);
                        fileStream.Write(buffer, 0, read);
                        m_Read += read;
                        updated = true;
                    } catch {
                        // The counters are reset so that IsCompleted is false and finally neither
                        // deletes nor moves the file.
                        m_Read = m_LastRead = 0;
                        Error();
                    }
                } while (read > 0);


                if (ProgressChanged != null)
                    ProgressChanged(this, EventArgs.Empty);
                if (DownloadComplete != null)
                    DownloadComplete(this, EventArgs.Empty);

            } catch (Exception e) {
                // Error has already reported its own failures, and a pause or cancel is no failure.
                if (e.GetType() != typeof(Exception) && !canceled && !paused)
                    try { Error(e.Message); } catch { }
            } finally {
                updated = false;
                // isRunning stays true after a pause or an error; Cancel uses this with a dead
                // thread to know it must delete the file itself.
                if (canceled || IsCompleted)
                    isRunning = false;
                if (timer != null)
                    timer.Dispose();
                if (req != null)
                    req.Abort();
                if (resp != null)
                    resp.Close();
                if (stream != null)
                    stream.Close();
                if (fileStream != null)
                    fileStream.Close();

                // A canceled download's partial file is deleted; a completed one is moved out of
                // Incomplete to the download folder as Title.ext, with the path passed through
                // TextUtil.GetUniqueFilePath.
                if (canceled) {
                    try {
                        File.Delete(path);
                    } catch { }
                } else if (IsCompleted) {
                    // rename to filename_id_format.type  to actual title
                    string newName = AppConfig.DownloadPath + videoInfo.Title + "." + videoInfo.FileFormat;
                    newName= TextUtil.GetUniqueFilePath(newName);
                    try {
                        File.Move(path, newName);
                    } catch (Exception e) {
                        try { Error(e.Message); } catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Returns silently when paused or canceled, so failures caused by an abort report nothing.
        /// </summary>
        private void Error() {
            if (canceled || paused)
                return;
          
            Error("Connection Error!");

           
        }

        /// <summary>
        /// Raises ConnectionError with an "Error: " prefix, then throws a plain Exception, whose
        /// exact type download()'s outer catch uses to avoid reporting it twice.
        /// </summary>
        private void Error(string msg) {
            if (ConnectionError != null)
                ConnectionError(this, new EventArgs<string>("Error: " + msg));
            
            throw new Exception();
        }

        #region Fields
        private double currentSpeed;
        private bool paused;
        private bool updated;
        private bool canceled;
        private bool resume;
        string path;
        long m_Read;
        long m_LastRead;
        long m_FileSize;
        protected YTVideoInfo videoInfo;

        private bool isRunning = false;
        #endregion
    }
}
