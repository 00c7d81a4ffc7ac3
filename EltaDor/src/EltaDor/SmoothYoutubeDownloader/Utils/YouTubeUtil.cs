/*
 * Wraps the remote calls behind search and download. Search reads a GData video feed into
 * YTVideoInfo objects; GetVideoUrls queries get_video_info and returns each stream URL with
 * ",<itag>" appended. ResolveVideoURL picks from that list the URL whose itag matches and removes
 * the suffix, or for itag "0" asks GetMP3Url, which calls an MP3 conversion service twice and
 * builds a link from the hash in its second reply. Errors are swallowed: Search returns null, the
 * other methods an empty string or list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Net;
using System.Threading;

namespace EltaDor.SmoothYoutubeDownloader.Utils
{
    public static class YouTubeUtil
    {
        public static List<YTVideoInfo> Search(string query, int startIndex, int maxResult)
        {
            List<YTVideoInfo> list = new List<YTVideoInfo>();

            // Bad arguments give an empty list, unlike a failed request, which gives null;
            // startIndex is 1-based.
            if (string.IsNullOrEmpty(query) || startIndex < 1 || maxResult < 1)
            {
                return list;
            }

            string url = "https://gdata.youtube.com/feeds/api/videos?q=" + Uri.EscapeDataString(query) + "&start-index=" + startIndex + "&max-results=" + maxResult + "&safeSearch=none&v=2";

            XmlTextReader reader = null;

            XmlDocument doc = null;

            try
            {
                reader = new XmlTextReader(url);
                // No resolver, so the parser fetches no external DTDs or entities.
                reader.XmlResolver = null;
                doc = new XmlDocument();

                doc.Load(reader);

                XmlNodeList entryList = doc.GetElementsByTagName("entry");
                for (int i = 0; i < entryList.Count; i++)
                {
                    // Each entry is reparsed on its own so the tag lookups below search only that
                    // entry.
                    XmlDocument entry = new XmlDocument();
                    entry.LoadXml(entryList[i].OuterXml);
                    YTVideoInfo vi = new YTVideoInfo();

                    string entryId = entry.GetElementsByTagName("id")[0].InnerText;
                    int index = entryId.LastIndexOf(':');
                    // Keeps what follows the last colon of the entry id, e.g. "a:b:XYZ" gives
                    // "XYZ".
                    vi.ID = entryId.Substring(index + 1, entryId.Length - index - 1);
                    vi.Title = entry.GetElementsByTagName("title")[0].InnerText;
                    vi.Description = entry.GetElementsByTagName("media:description")[0].InnerText;

                    var images = entry.GetElementsByTagName("media:thumbnail");

                    // Takes thumbnails 2, 3 and 4, the three SearchListItem cycles through; an
                    // entry with fewer than five makes the whole search fail.
                    for (int j = 2; j < 5; j++)
                    {
                        vi.ImageUrls.Add(images[j].Attributes["url"].Value);
                    }

                    vi.SetDuration(entry.GetElementsByTagName("yt:duration")[0].Attributes["seconds"].Value);

                    // The first media:content with yt:format 6 supplies RTSPUrl; without one the
                    // field is left unset.
                    foreach (XmlNode node in entry.GetElementsByTagName("media:content"))
                    {
                        // 6 is for RTSP
                        if (node.Attributes["yt:format"].Value == "6")
                        {
                            vi.RTSPUrl = node.Attributes["url"].Value;
                            break;
                        }
                    }

                    list.Add(vi);
                }
            }
            catch
            {
                // Any failure discards the entries already read and returns null.
                list = null;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return list;
        }

        public static string ResolveVideoURL(string videoId, string fmt)
        {
            string result = "";

            if (fmt == "0")
            {
                result = GetMP3Url(videoId);
            }
            else
            {
                // Each entry carries ",<itag>" at its end; a fmt found nowhere leaves the result
                // empty.
                List<string> urls = GetVideoUrls(videoId);
                if (urls.Count > 0)
                {
                    foreach (string url in urls)
                    {
                        if (WebUtil.GetUrlParam(url, "itag") == fmt)
                        {
                            // Cuts the "," and the itag that GetVideoUrls appended.
                            result = url.Substring(0, url.Length - fmt.Length - 1);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public static string GetMP3Url(string videoId)
        {
            string result = "";

            HttpWebRequest request = null;
            
            try
            {
                string text = "";

                // The first call's reply is not used; it is overwritten by the second, whose text
                // holds the hash.
                string url = "http://www.youtube-mp3.org/api/pushItem/?item=http%3A//www.youtube.com/watch%3Fv%3D" + videoId + "&xy=true&r=" + WebUtil.GetJSTime().ToString();
                request = (HttpWebRequest)WebRequest.Create(url);

                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        text = reader.ReadToEnd();
                    }
                }

                request = (HttpWebRequest)WebRequest.Create("http://www.youtube-mp3.org/api/itemInfo/?video_id=" + videoId + "&adloc=&r=" + WebUtil.GetJSTime().ToString());

                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        text = reader.ReadToEnd();
                    }
                }

                if (!string.IsNullOrEmpty(text))
                {
                    // The hash is the text between ',  "h" : "' and the next quote; an empty
                    // second reply leaves the result empty.
                    result = "http://www.youtube-mp3.org/get?video_id=" + videoId + "&h=" + TextUtil.JustAfter(text, ",  \"h\" : \"", "\"");
                }
            }
            catch
            {
            }
            finally
            {
                if (request != null)
                {
                    // Aborts the last request created, on success and on failure alike.
                    request.Abort();
                }
            }

            return result;
        }

        public static List<string> GetVideoUrls(string videoId)
        {
            List<string> urls = new List<string>();

            HttpWebRequest httpWebRequest = null;

            WebResponse webResponse = null;

            try
            {
                // Variants are tried in order and the loop stops at the first reply that has a
                // stream map; an exception ends every remaining attempt and returns what urls
                // holds.
                string[] els = new string[] { "", "&el=detailpage", "&el=embedded", "&el=vevo" };

                foreach (string el in els)
                {
                    httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Format("http://www.youtube.com/get_video_info?&video_id={0}{1}&ps=default&eurl=&gl=US&hl=en", videoId, el));
                    // Each attempt may wait up to 20 seconds.
                    httpWebRequest.Timeout = 20000;
                    webResponse = httpWebRequest.GetResponse();
                    string info = null;


                    using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        info = reader.ReadToEnd();
                    }

                    // The reply is unescaped once to find the map, and each url= entry is
                    // unescaped again below.
                    info = Uri.UnescapeDataString(info);

                    string streamMap = TextUtil.JustAfter(info, "&url_encoded_fmt_stream_map=", "&=");

                    if (!string.IsNullOrEmpty(streamMap))
                    {
                        urls = new List<string>();

                        foreach (string stream in streamMap.Split(','))
                        {
                            if (stream.StartsWith("url="))
                            {
                                string val = Uri.UnescapeDataString(stream.Substring(4, stream.Length - 4));
                                // Cuts at the last "&itag", then appends "," and the itag after
                                // the first remaining "&itag=": "H?p=1&itag=22&q=2&itag=22"
                                // becomes "H?p=1&itag=22&q=2,22".
                                val = val.Substring(0, val.LastIndexOf("&itag"));
                                val = val + "," + TextUtil.JustAfter(val, "&itag=", "&");
                                urls.Add(val);
                            }
                        }

                        break;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }

                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }

            return urls;
        }
    }
}
