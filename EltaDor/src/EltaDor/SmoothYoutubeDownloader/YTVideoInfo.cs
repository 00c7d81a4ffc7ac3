/*
 * Holds the data for one video: identifiers, text, thumbnail URLs, chosen format and a download
 * path that a resumed download reuses.
 */
using System;
using System.Collections.Generic;

namespace EltaDor.SmoothYoutubeDownloader {
    public class YTVideoInfo {
        public string ID;
        public string Title;
        public string Description;
        public List<string> ImageUrls = new List<string>();
        /// <summary>
        /// Path to download this video to. If null, will generate one
        /// based on the app config and stuff. This is used when resuming a download
        /// </summary>
        public string DownloadPath = "";
        public string RTSPUrl = "";
        public string FMT;
        string duration;
        public string FileFormat;
        public YTVideoInfo(){}
        public YTVideoInfo(YTVideoInfo videoInfo) {
            ID = videoInfo.ID;
            Title = videoInfo.Title;
            Description = videoInfo.Description;
            // The list is copied rather than shared, so adding thumbnails to a copy does not
            // change the source.
            ImageUrls = new List<string>(videoInfo.ImageUrls);
            this.duration = videoInfo.duration;
            DownloadPath = videoInfo.DownloadPath;
            FMT = videoInfo.FMT;
            FileFormat = videoInfo.FileFormat;
            RTSPUrl = videoInfo.RTSPUrl;
        }
        /// <summary>
        /// Turns a count of seconds into TimeSpan text: "3725" becomes hours 1, minutes 2, seconds
        /// 5, shown as "01:02:05". Text that is not a number makes int.Parse throw.
        /// </summary>
        public void SetDuration(string duration) {
            int durInSecs = int.Parse(duration);
            TimeSpan ts = new TimeSpan(durInSecs/3600, (durInSecs/60)%60, durInSecs%60);
            this.duration = ts.ToString();
        }
        public string Url {
            get{ return "http://www.youtube.com/watch?v="+ID; }
        }
        public string Duration {
            get { return duration; }
        }
    }
}
