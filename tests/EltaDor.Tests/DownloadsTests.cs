/*
 * Drives the Downloads page end to end against the web services that the test command serves
 * through the proxy. Each test queues videos, waits for the partial file under Incomplete to grow,
 * then pauses, resumes, cancels or saves. It then checks the finished file byte for byte against
 * StreamBytes. Each instance works in its own temporary folder, which the constructor sets as
 * AppConfig.DownloadPath. Dispose cancels every row still listed, so the shared Downloads.Instance
 * is empty for the next test. Rows and Downloaders read the page's private lists, and the tests
 * expect row i and downloader i to stay paired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothYoutubeDownloader;
using EltaDor.SmoothYoutubeDownloader.Pages;
using EltaDor.SmoothYoutubeDownloader.Utils;
using Xunit;

namespace EltaDor.Tests
{
    /// <summary>Downloads through the Downloads page and Downloader from the web services stand-in.</summary>
    public class DownloadsTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder under the temp directory for each test instance, so finished files
        /// and the Incomplete subfolder of one test never meet those of another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DownloadsTests()
        {
            Directory.CreateDirectory(folder);
            // Downloads.Instance and AppConfig are shared between tests, so the path must be set
            // before any row is added. Partial and AssertDownloaded build their paths from the
            // same folder.
            AppConfig.DownloadPath = folder;
        }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                // A cancelled row leaves the list, as the cancel test checks, so the loop keeps
                // taking Rows[0] until none remain. Yes answers the confirmation that a running
                // download asks for.
                while (Rows.Count > 0)
                    Ui.AnswerMessageBox(DialogResult.Yes, () => Ui.Call(Downloads.Instance, "dli_CancelClicked", Rows[0], EventArgs.Empty));
            });
        }

        /// <summary>
        /// The page's private list control; its Items are the DownloadListItem rows in the order
        /// they were added.
        /// </summary>
        static List<SmoothItem> Rows { get { return ((SmoothList)Ui.Field(Downloads.Instance, "listDownloads")).Items; } }

        /// <summary>
        /// The page's private Downloader list, kept in row order; the connection-error test also
        /// locks on it.
        /// </summary>
        static List<Downloader> Downloaders { get { return (List<Downloader>)Ui.Field(Downloads.Instance, "downloaders"); } }

        /// <summary>The bytes the stand-in serves for a stream: SHA-256 of "key:block" for each 32 bytes.</summary>
        static byte[] StreamBytes(string key, int size)
        {
            // Block n fills bytes n×32 onward. Math.Min trims the last hash when size is not a
            // multiple of 32: for size 50, block 0 gives all 32 bytes and block 1 only its first
            // 18.
            var bytes = new byte[size];
            using (SHA256 sha = SHA256.Create())
                for (int block = 0; block * 32 < size; block++)
                    Array.Copy(sha.ComputeHash(Encoding.ASCII.GetBytes(key + ":" + block)), 0, bytes, block * 32, Math.Min(32, size - block * 32));
            return bytes;
        }

        static YTVideoInfo Video(string query, string fmt, string fileFormat)
        {
            // Takes the first result of a one-item search, then overrides the format code and
            // extension so the test chooses which stream and file extension the download uses.
            YTVideoInfo video = YouTubeUtil.Search(query, 1, 1).Single();
            video.FMT = fmt;
            video.FileFormat = fileFormat;
            return video;
        }

        string Partial(YTVideoInfo video)
        {
            // The in-progress file is Title_ID_FMT.FileFormat in the Incomplete subfolder. Tests
            // use its size to know a download is running and its absence to know a cancel removed
            // it.
            return Path.Combine(folder, "Incomplete", video.Title + "_" + video.ID + "_" + video.FMT + "." + video.FileFormat);
        }

        static DownloadListItem Add(YTVideoInfo video)
        {
            Downloads.Instance.AddDownload(video);
            // AddDownload appends, so the last row is the one just added.
            return (DownloadListItem)Rows.Last();
        }

        static void WaitForSize(string path, long size, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            // CallerLineNumber fills line with the calling test's line, which is handed on to
            // PumpUntil along with the wait condition.
            Ui.PumpUntil(() => File.Exists(path) && new FileInfo(path).Length >= size, line: line);
        }

        static void PauseOrResume(DownloadListItem row)
        {
            // One handler toggles both ways: a running row is paused and a paused row is resumed.
            Ui.Call(Downloads.Instance, "dli_PauseResumeClicked", row, EventArgs.Empty);
        }

        /// <summary>Waits for the row to complete and its file to hold what the stand-in serves.</summary>
        void AssertDownloaded(DownloadListItem row, string name, string stream, int size)
        {
            string final = Path.Combine(folder, name);
            // Waits for both the Completed status and the file under its final name, then compares
            // every byte with what StreamBytes derives for the stream key.
            Ui.PumpUntil(() => row.CurrentStatus == "Completed" && File.Exists(final));
            Assert.Equal(StreamBytes(stream, size), File.ReadAllBytes(final));
        }

        [Fact]
        public void CompletedDownloadMovesUnderItsCleanedTitle_ATakenNameGetsANumber_TheSameFormatTwiceIsRefused()
        {
            Ui.Run(() =>
            {
                YTVideoInfo video = Video("mountain river", "17", "3gp");
                // The colon, slash and question mark cannot appear in a file name. The expected
                // final name shows they are dropped while the spaces stay.
                video.Title = "Mountain: River/Timelapse?";
                // Takes the cleaned name first, so the download must fall back to the numbered
                // name "(2)".
                File.WriteAllText(Path.Combine(folder, "Mountain RiverTimelapse.3gp"), "taken");
                DownloadListItem row = Add(video);
                // A running download is expected to have started the keep-awake timer.
                Assert.NotNull(Ui.Field(typeof(KeepAlive), "preventSleepTimer"));

                AssertDownloaded(row, "Mountain RiverTimelapse (2).3gp", "kX3rTm9pQ2a:17", 300000);
                // The partial file is moved to the final name, not left behind, so Incomplete ends
                // empty.
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Incomplete")));
                Assert.True(row.IsDone);
                Assert.True(Downloaders.Last().IsCompleted);
                Assert.False(Downloaders.Last().IsRunning);

                // With nothing left downloading, one poke of the keep-awake timer is expected to
                // clear it.
                Ui.Call(typeof(KeepAlive), "PokeDeviceToKeepAwake", (object)null);
                Assert.Null(Ui.Field(typeof(KeepAlive), "preventSleepTimer"));

                // The same video in the same format is refused with a message box, and no second
                // row is added.
                Assert.Equal("Video already exists in Downloads list.", Ui.AnswerMessageBox(DialogResult.OK, () => Downloads.Instance.AddDownload(Video("mountain river", "17", "3gp"))));
                Assert.Single(Rows);
            });
        }

        [Fact]
        public void Mp3DownloadsThroughTheMp3Service()
        {
            Ui.Run(() =>
            {
                // Format code 0 with mp3 takes the MP3 route; the expected stream key ends in :mp3
                // rather than an itag.
                DownloadListItem row = Add(Video("maintenance basics", "0", "mp3"));
                AssertDownloaded(row, "Guitar Maintenance Basics.mp3", "Hy6qP1sLc7k:mp3", 1000000);
            });
        }

        [Fact]
        public void PausedDownloadResumesWithARangeToTheWholeFile()
        {
            Ui.Run(() =>
            {
                YTVideoInfo video = Video("ocean waves", "43", "webm");
                DownloadListItem row = Add(video);
                // Waits for 300000 bytes, so the pause lands well inside the 2100000-byte stream.
                WaitForSize(Partial(video), 300000);
                PauseOrResume(row);
                // A paused downloader keeps its thread alive (IsRunning) but stops writing.
                Assert.True(row.IsPaused && Downloaders[0].IsPaused && Downloaders[0].IsRunning);
                long paused = new FileInfo(Partial(video)).Length;
                // Half a second with an unchanged length shows that nothing is written while
                // paused.
                Thread.Sleep(500);
                Assert.Equal(paused, new FileInfo(Partial(video)).Length);

                PauseOrResume(row);
                // Resuming must fetch exactly the rest of the file. The comparison over all
                // 2100000 bytes fails if the tail lands at a wrong offset or the start is fetched
                // again.
                AssertDownloaded(row, "Ocean Waves for Sleep.webm", "Vd1cN4jGx6p:43", 2100000);
            });
        }

        [Fact]
        public void ResumeWithTheServiceUnreachableShowsTheErrorAndStaysPaused_LaterItCompletes()
        {
            Ui.Run(() =>
            {
                YTVideoInfo video = Video("solo practice", "5", "flv");
                DownloadListItem row = Add(video);
                WaitForSize(Partial(video), 100000);
                PauseOrResume(row);

                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // Routes every web request through a proxy the test expects to refuse the
                // connection, so the resume fails.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                try
                {
                    PauseOrResume(row);
                    // The failure shows in the row status, and the row stays paused so it can be
                    // resumed again.
                    Ui.PumpUntil(() => row.CurrentStatus.StartsWith("Error: "));
                    Assert.True(row.IsPaused);
                }
                finally
                {
                    // Restored in finally, so a failed assertion does not leave later tests
                    // without the proxy.
                    WebRequest.DefaultWebProxy = proxy;
                }
                // Waits for the thread of the failed resume to end, so the next resume does not
                // overlap it.
                Downloaders[0].Thread.Join();
                PauseOrResume(row);
                AssertDownloaded(row, "Guitar Solo Practice.flv", "Rt8nB3kWq5g:5", 800000);
            });
        }

        /// <summary>
        /// A proxy on this machine that answers the video info with one stream, and sends that
        /// stream whole whatever range is asked.
        /// </summary>
        static TcpListener ServeIgnoringRanges(byte[] body)
        {
            // Port 0 lets the system choose a free port; the test reads it back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A single stream entry for itag 18. The URL is escaped inside the map, and the whole
            // map is escaped again as a query value.
            string map = "url=" + Uri.EscapeDataString("http://r1.googlevideo.com/videoplayback?id=wholeVideo1&itag=18&sig=1") + "&itag=18";
            byte[] info = Encoding.ASCII.GetBytes("status=ok&url_encoded_fmt_stream_map=" + Uri.EscapeDataString(map));
            // A background thread serves one connection at a time. When Stop makes AcceptTcpClient
            // throw, the catch ends the thread.
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            // Only the request line matters. The header lines are read up to the
                            // blank line and discarded.
                            string request = reader.ReadLine(), header;
                            while (!string.IsNullOrEmpty(header = reader.ReadLine())) { }
                            // get_video_info gets the stream map. Any other request, with or
                            // without a Range header, gets the whole body as 200 OK rather than a
                            // partial answer.
                            byte[] content = request.Contains("get_video_info") ? info : body;
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(content, 0, content.Length);
                        }
                }
                catch (Exception) { } // stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ResumeFromAServerThatIgnoresTheRangeKeepsOnlyTheWholeFile()
        {
            // A 40000-byte body keyed "whole"; the 1000-byte partial file written below makes the
            // resume ask for a range this server ignores.
            TcpListener server = ServeIgnoringRanges(StreamBytes("whole", 40000));
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                Ui.Run(() =>
                {
                    var video = new YTVideoInfo { ID = "wholeVideo1", Title = "Whole", FMT = "18", FileFormat = "mp4" };
                    video.DownloadPath = Partial(video);
                    Directory.CreateDirectory(Path.GetDirectoryName(video.DownloadPath));
                    File.WriteAllBytes(video.DownloadPath, new byte[1000]);
                    // Added with the second argument true over the existing 1000-byte file. The
                    // finished file must equal the 40000-byte body exactly, so those stale bytes
                    // must not remain in front of it.
                    Downloads.Instance.AddDownload(video, true);
                    AssertDownloaded((DownloadListItem)Rows.Single(), "Whole.mp4", "whole", 40000);
                });
            }
            finally
            {
                // Runs even on failure; stopping the listener also ends the serving thread.
                WebRequest.DefaultWebProxy = proxy;
                server.Stop();
            }
        }

        [Fact]
        public void ConnectionErrorLeavesTheListFreeWhileItsRowIsUpdated()
        {
            Ui.Run(() =>
            {
                DownloadListItem row = Add(Video("city lights", "34", "flv"));
                PauseOrResume(row);
                // Raises the connection-error handler from another thread, as a downloader's
                // worker would.
                var worker = new Thread(() => Ui.Call(Downloads.Instance, "downloader_ConnectionError", Downloaders[0], new EventArgs<string>("Error: Connection Error!")));
                worker.Start();
                Thread.Sleep(300);
                // Tries the Downloaders lock for three seconds while the handler is updating the
                // row. If the handler held the lock during that update, free would be false.
                bool free = Monitor.TryEnter(Downloaders, 3000);
                if (free)
                    Monitor.Exit(Downloaders);
                Assert.True(free);
                Ui.PumpUntil(() => row.CurrentStatus == "Error: Connection Error!");
            });
        }

        [Fact]
        public void CancelAsksWhileRunningAndDeletesThePartialFile_TheOtherRowsKeepTheirOrder()
        {
            Ui.Run(() =>
            {
                YTVideoInfo first = Video("mountain river", "17", "3gp"), second = Video("jazz guitar", "45", "webm"), third = Video("city lights", "34", "flv");
                DownloadListItem firstRow = Add(first);
                // The first download finishes before the others are queued, so only later rows are
                // still in flight when one is cancelled.
                Ui.PumpUntil(() => firstRow.CurrentStatus == "Completed");
                DownloadListItem secondRow = Add(second), thirdRow = Add(third);
                // 50000 bytes in the second partial file show it is running, which is when
                // cancelling asks first.
                WaitForSize(Partial(second), 50000);

                Func<DialogResult, string> cancelSecond = answer => Ui.AnswerMessageBox(answer, () => Ui.Call(Downloads.Instance, "dli_CancelClicked", secondRow, EventArgs.Empty));
                // Answering Cancel keeps all three rows.
                Assert.Equal("Are you sure you want to cancel this download?", cancelSecond(DialogResult.Cancel));
                Assert.Equal(3, Rows.Count);
                Assert.Equal("Are you sure you want to cancel this download?", cancelSecond(DialogResult.Yes));
                // After Yes the second video's partial file is deleted.
                Ui.PumpUntil(() => !File.Exists(Partial(second)));

                Assert.Equal(new SmoothItem[] { firstRow, thirdRow }, Rows);
                // The remaining downloaders keep their order and carry Tags 0 and 1, matching
                // their new row positions.
                Assert.Equal(new object[] { 0, 1 }, Downloaders.Select(d => d.Tag));
                Assert.Equal(new[] { "kX3rTm9pQ2a", "bQ7vLw2nR8c" }, Downloaders.Select(d => d.ID));
                // The old third row, now second, takes a background different from the first
                // row's.
                Assert.NotEqual(firstRow.BackColor, thirdRow.BackColor);

                // Pausing the old third row must reach Downloaders[1], so rows map to downloaders
                // by their updated positions.
                PauseOrResume(thirdRow);
                Assert.True(Downloaders[1].IsPaused);
                Assert.True(thirdRow.IsPaused);
            });
        }

        [Fact]
        public void DefaultFormatQueues360pMp4FromASelectedResult()
        {
            Ui.Run(() =>
            {
                // With DownloadDefaultFormat on, a chosen search result is queued directly as 360p
                // MP4 (FMT 18).
                AppConfig.DownloadDefaultFormat = true;
                try
                {
                    SmoothList list = WebServicesTests.SearchFor("first chords");
                    Ui.Tap(list, list.Items[0]);
                    Ui.Tap(list, list.Items[0]);
                }
                finally
                {
                    // Reset in finally because AppConfig is shared with the other tests.
                    AppConfig.DownloadDefaultFormat = false;
                }
                Downloader queued = Downloaders.Single();
                Assert.Equal("Zp4mH6tYs1e", queued.ID);
                Assert.Equal("18", queued.VideoInfo.FMT);
                Assert.Equal("mp4", queued.VideoInfo.FileFormat);
            });
        }

        [Fact]
        public void ExitAsksWhileDownloading_SaveAndLoadResumeTheDownloadAndListItInSearch()
        {
            Ui.Run(() =>
            {
                YTVideoInfo video = Video("ocean waves", "18", "mp4");
                Add(video);
                WaitForSize(Partial(video), 200000);
                // Exiting while a download runs asks first; answering Cancel keeps the form open.
                string question = Ui.AnswerMessageBox(DialogResult.Cancel, () => Ui.Call(Ui.Form, "menuItemExit_Click", null, EventArgs.Empty));
                Assert.StartsWith("Exiting, are you sure?", question);
                Assert.True(Ui.Form.Visible);

                // Save pauses the running downloader and writes it, with its ID, into the
                // saved-downloads file.
                Downloads.Instance.Save();
                Assert.True(Downloaders[0].IsPaused);
                Assert.Contains("<ID>Vd1cN4jGx6p</ID>", File.ReadAllText(Ui.SavedDownloads));
                // Removes the row, so Load below must recreate it from the file.
                Ui.Call(Downloads.Instance, "removeFromList", 0);

                // The search page's start index is set to 1 before Load, which also lists the
                // restored video among the search results.
                Ui.SetField(Search.Instance, "startIndex", 1);
                Downloads.Instance.Load();
                // The saved file is deleted once loaded, so later tests start with no saved
                // downloads.
                File.Delete(Ui.SavedDownloads);
                DownloadListItem row = (DownloadListItem)Rows.Single();
                var results = (SmoothList)Ui.Field(Search.Instance, "listSearch");
                Assert.Equal("Ocean Waves for Sleep", ((SmoothListItem)results.Items.Single()).Text);

                // The loaded download resumes and completes with all 2400000 bytes.
                AssertDownloaded(row, "Ocean Waves for Sleep.mp4", "Vd1cN4jGx6p:18", 2400000);
            });
        }

        [Fact]
        public void SpeedRisesFasterThanItFalls()
        {
            // The downloader is never started. Each tick sets the total bytes read and the updated
            // flag, runs one timer step, then reads the smoothed speed.
            var downloader = new Downloader(new YTVideoInfo());
            Func<long, double> tick = read =>
            {
                Ui.SetField(downloader, "m_Read", read);
                Ui.SetField(downloader, "updated", true);
                Ui.Call(downloader, "processTimerEvent", (object)null);
                return (double)Ui.Field(downloader, "currentSpeed");
            };
            // A rise averages as (2 × old + new) / 3, where new is the bytes read since the
            // previous tick. Starting from 0, 3072 new bytes give 1024.
            Assert.Equal(3072 / 3.0, tick(3072), 6);
            // Then 6144 new bytes give (2 × 1024 + 6144) / 3 ≈ 2730.67.
            Assert.Equal((2 * 1024 + 6144) / 3.0, tick(3072 + 6144), 6);
            double before = (double)Ui.Field(downloader, "currentSpeed");
            // No new bytes is a fall, averaged as (4 × old + 0) / 5. Speed rises by a third of the
            // gap per tick but falls by only a fifth.
            Assert.Equal(4 * before / 5, tick(3072 + 6144), 6);
            Assert.False(downloader.IsCompleted);
        }
    }
}
