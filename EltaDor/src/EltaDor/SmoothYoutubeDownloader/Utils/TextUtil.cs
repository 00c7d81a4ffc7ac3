using System.IO;

namespace EltaDor.SmoothYoutubeDownloader.Utils
{
    public static class TextUtil
    {
        /// <summary>
        /// The text after the first start up to the next end, or to the end of the text when no end
        /// follows. Returns "" when start is absent.
        /// </summary>
        public static string JustAfter(string text, string start, string end)
        {
            int begin = text.IndexOf(start);
            if (begin < 0)
            {
                return "";
            }
            begin += start.Length;
            int stop = text.IndexOf(end, begin);
            return stop < 0 ? text.Substring(begin) : text.Substring(begin, stop - begin);
        }

        /// <summary>
        /// The path itself when no file has it, else the same name with the first free number
        /// added before the extension: "a.mp4" becomes "a (2).mp4".
        /// </summary>
        public static string GetUniqueFilePath(string path)
        {
            string extension = Path.GetExtension(path);
            string stem = path.Substring(0, path.Length - extension.Length);
            string result = path;
            for (int i = 2; File.Exists(result); i++)
            {
                result = stem + " (" + i + ")" + extension;
            }
            return result;
        }
    }
}
