/*
 * Runs searches, video-URL lookups and the Search and Formats pages against the web services that
 * the test command serves through the proxy, so every expected title and ID is known ahead.
 * SearchFor types into the search box, runs the search handler and waits for the search thread to
 * end before returning the result list. WaitForSearchThread is also used after taps that load more
 * results. Tests that change AppConfig.MaxResult or the default proxy restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothYoutubeDownloader;
using EltaDor.SmoothYoutubeDownloader.Pages;
using EltaDor.SmoothYoutubeDownloader.Utils;
using Xunit;

namespace EltaDor.Tests
{
    /// <summary>Runs against the web services stand-in that the test command starts as the proxy.</summary>
    public class WebServicesTests
    {
        /// <summary>
        /// ID of the first guitar result, used by the URL, format and default-format checks.
        /// </summary>
        const string GuitarLesson = "Zp4mH6tYs1e";

        [Fact]
        public void SearchReadsEachEntry_PagesFromTheStartIndex_EmptyFeedGivesNone()
        {
            // Start index 1 and two results give the first two entries in feed order.
            List<YTVideoInfo> first = YouTubeUtil.Search("guitar", 1, 2);
            Assert.Equal(new[] { GuitarLesson, "Rt8nB3kWq5g" }, first.Select(v => v.ID));
            Assert.Equal("Learning Guitar: First Chords", first[0].Title);
            Assert.Equal("00:10:12", first[0].Duration);
            Assert.Equal(3, first[0].ImageUrls.Count);
            Assert.StartsWith("rtsp://", first[0].RTSPUrl);
            // Starting at 5 with two asked for leaves one entry, so "guitar" has five matches.
            Assert.Single(YouTubeUtil.Search("guitar", 5, 2));
            Assert.Empty(YouTubeUtil.Search("no such words", 1, 10));
        }

        [Fact]
        public void VideoUrlsCarryTheirItag_ResolveMatchesIt_UnknownVideoHasNone()
        {
            List<string> urls = YouTubeUtil.GetVideoUrls(GuitarLesson);
            // One URL per stream, in order, each carrying its itag parameter.
            Assert.Equal(new[] { "18", "22", "37", "140" }, urls.Select(u => WebUtil.GetUrlParam(u, "itag")));
            Assert.All(urls, u => Assert.Contains("&fallback_host=", u));
            string resolved = YouTubeUtil.ResolveVideoURL(GuitarLesson, "22");
            // The resolved URL for 22 is that entry cut at its last comma.
            Assert.Equal(urls[1].Substring(0, urls[1].LastIndexOf(',')), resolved);
            // A format the video does not have resolves to an empty string.
            Assert.Equal("", YouTubeUtil.ResolveVideoURL(GuitarLesson, "5"));
            Assert.Empty(YouTubeUtil.GetVideoUrls("unknownVid1"));
        }

        internal static SmoothList SearchFor(string text)
        {
            var box = (SmoothActionBox)Ui.Field(Search.Instance, "tbSearch");
            box.Text = text;
            Ui.Call(Search.Instance, "tbSearch_DoSearch", box, EventArgs.Empty);
            WaitForSearchThread();
            return (SmoothList)Ui.Field(Search.Instance, "listSearch");
        }

        static void WaitForSearchThread()
        {
            var thread = (Thread)Ui.Field(typeof(Search), "tSearch");
            // A null field means no search has started yet, which counts as finished.
            Ui.PumpUntil(() => thread == null || !thread.IsAlive);
        }

        [Fact]
        public void SearchPageListsAFullPageWithShowMore_FocusingItLoadsTheNext()
        {
            Ui.Run(() =>
            {
                // Two results per page, so each Show More loads two more.
                AppConfig.MaxResult = 2;
                try
                {
                    SmoothList list = SearchFor("guitar");
                    Assert.Equal(new[] { "Learning Guitar: First Chords", "Guitar Solo Practice", "Show More..." }, list.Items.Select(i => ((SmoothListItem)i).Text));
                    Ui.Tap(list, list.Items[2]);
                    WaitForSearchThread();
                    Assert.Equal(new[] { "Jazz Guitar Evening", "Guitar Maintenance Basics", "Show More..." }, list.Items.Skip(2).Select(i => ((SmoothListItem)i).Text));
                    // Result rows alternate white and light grey, and the pattern continues across
                    // pages.
                    Assert.Equal(new[] { Color.White, Color.FromArgb(230, 230, 230), Color.White, Color.FromArgb(230, 230, 230) }, list.Items.Take(4).Select(i => ((SmoothListItem)i).BackColor));
                    Ui.Tap(list, list.Items[4]);
                    WaitForSearchThread();
                    // The last page has one result, fewer than MaxResult, so no Show More follows
                    // it: 4 + 1 = 5 items.
                    Assert.Equal("Classical Guitar Recital", ((SmoothListItem)list.Items.Last()).Text);
                    Assert.Equal(5, list.Items.Count);
                }
                finally
                {
                    AppConfig.MaxResult = AppConfig.MaxResultDefault;
                }
            });
        }

        [Fact]
        public void SearchPageSaysWhenTheTextIsEmptyTheServiceUnreachableOrAVideoWithoutFormats()
        {
            Ui.Run(() =>
            {
                // Empty text is refused before any request is made.
                Assert.Equal("No Search Text!!!", Ui.AnswerMessageBox(DialogResult.OK, () => SearchFor("")));
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // Routes requests through a proxy the test expects to refuse the connection.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                try
                {
                    Assert.Equal("Connection Error !", Ui.AnswerMessageBox(DialogResult.OK, () => SearchFor("ocean")));
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
                // A video ID with no formats is also reported as a connection error, and the list
                // leaves its waiting state.
                var gone = new SearchListItem("Gone") { VideoInfo = new YTVideoInfo { ID = "unknownVid1" } };
                Assert.Equal("Connection Error !", Ui.AnswerMessageBox(DialogResult.OK, () => { Ui.Call(Search.Instance, "item_Click", gone, null); WaitForSearchThread(); }));
                Assert.False(((SmoothList)Ui.Field(Search.Instance, "listSearch")).IsWaiting);
            });
        }

        [Fact]
        public void SelectedResultGrowsAndCyclesItsThreeThumbnails()
        {
            Ui.Run(() =>
            {
                SmoothList list = SearchFor("ocean");
                var row = (SearchListItem)list.Items[0];
                Ui.Tap(list, row);
                // The selected row grows to 150.
                Assert.Equal(150, row.Height);
                Bitmap[] images = null;
                Ui.PumpUntil(() => (images = (Bitmap[])Ui.Field(row, "images")) != null && images.All(i => i != null));
                // The three thumbnails differ, and a change in imageCount shows the row cycles
                // through them.
                Assert.NotEqual(images[0].GetPixel(40, 35), images[1].GetPixel(40, 35));
                int frame = (int)Ui.Field(row, "imageCount");
                Ui.PumpUntil(() => (int)Ui.Field(row, "imageCount") != frame);
            });
        }

        [Fact]
        public void FormatsListKnownQualitiesAndMp3_CopyUrlCutsAtFallbackHost()
        {
            Ui.Run(() =>
            {
                FormatsPage page = FormatsPage.Instance;
                var video = YouTubeUtil.Search("first chords", 1, 1).Single();
                page.UpdateFormats(video, YouTubeUtil.GetVideoUrls(video.ID));
                var list = (SmoothList)Ui.Field(page, "list");
                // Streams 18, 22 and 37 map to 360p, 720p and 1080p MP4 and MP3 is added; 140 gets
                // no entry.
                Assert.Equal(new[] { " MP3", "360p MP4", "720p MP4", "1080p MP4" }, list.Items.Select(i => ((SmoothListItem)i).Text));

                Func<string> copy = () => Ui.AnswerMessageBox(DialogResult.OK, () => Ui.Call(page, "btnCopyUrl_Click", null, EventArgs.Empty));
                Assert.Equal("Please, select a format first", copy());
                Ui.Tap(list, list.Items[0]);
                Assert.Equal("Can't copy MP3 url", copy());
                Ui.Tap(list, list.Items[2]);
                // The 720p entry copies without a message. The clipboard URL keeps its parameters
                // up to fallback_host and drops the rest.
                Assert.Null(copy());
                string url = Clipboard.GetText();
                Assert.StartsWith("http://r1.googlevideo.com/videoplayback?id=" + GuitarLesson + "&itag=22&", url);
                Assert.DoesNotContain("fallback_host", url);
            });
        }
    }
}
