/*
 * Checks that WebUtil.GetUrlParam finds a value between other parameters and at the end of the
 * query, and gives an empty string for an absent name.
 */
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
    }
}
