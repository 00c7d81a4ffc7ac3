using System.IO;
using EltaDor.SmoothYoutubeDownloader.Utils;
using Xunit;

namespace EltaDor.Tests
{
    public class TextUtilTests
    {
        [Fact]
        public void GetUrlParam_ReadsAMiddleParamALastParamAndNothingForAnAbsentOne()
        {
            string url = "http://stream.example/videoplayback?id=abc&itag=22&fallback_host=tc.example&sig=1";
            Assert.Equal("22", WebUtil.GetUrlParam(url, "itag"));
            Assert.Equal("1", WebUtil.GetUrlParam(url, "sig"));
            Assert.Equal("", WebUtil.GetUrlParam(url, "quality"));
        }

        [Fact]
        public void GetUniqueFilePath_NumbersATakenName()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "clip.mp4");
            Assert.Equal(path, TextUtil.GetUniqueFilePath(path));
            File.WriteAllText(path, "");
            Assert.Equal(Path.Combine(dir, "clip (2).mp4"), TextUtil.GetUniqueFilePath(path));
            Directory.Delete(dir, true);
        }
    }
}
