/*
 * Checks page navigation, the Settings page and the main menu by calling their event handlers on
 * the shared page singletons. WaitForPage holds until the given page is both the current page and
 * visible, so the tests never assume a switch is finished when a handler returns. The settings and
 * menu tests read their values back after reloading AppConfig, which shows what was stored rather
 * than what is held in memory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothYoutubeDownloader.Pages;
using EltaDor.SmoothYoutubeDownloader.Utils;
using Xunit;

namespace EltaDor.Tests
{
    public class ScreenTests
    {
        static void WaitForPage(SmoothPage page)
        {
            Ui.PumpUntil(() => SmoothPage.CurrentPage == page && page.Visible);
        }

        [Fact]
        public void SearchHeaderHalvesOpenSettingsAndDownloads_AndTheirHeadersComeBack()
        {
            Ui.Run(() =>
            {
                Search search = Search.Instance;
                var header = (SmoothTopLabel)Ui.Field(search, "lblSearch");
                WaitForPage(search);

                // A press near the left edge of the search header opens Settings.
                Ui.Call(search, "lblSearch_MouseDown", header, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                WaitForPage(Settings.Instance);
                Assert.False(search.Visible);
                // Each page's own header leads back to Search.
                Ui.Call(Settings.Instance, "lblSettings_Click", null, EventArgs.Empty);
                WaitForPage(search);

                // A press near the right edge of the same header opens Downloads instead, so the
                // header works as two halves.
                Ui.Call(search, "lblSearch_MouseDown", header, new MouseEventArgs(MouseButtons.Left, 1, header.Width - 10, 10, 0));
                WaitForPage(Downloads.Instance);
                Ui.Call(Downloads.Instance, "lblDownload_Click", null, EventArgs.Empty);
                WaitForPage(search);
            });
        }

        [Fact]
        public void SettingsUpdateChecksRangeAndFolder_SavesToTheRegistry_ResetReloads()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Ui.Run(() =>
            {
                Settings page = Settings.Instance;
                var max = (SmoothTextBox)Ui.Field(page, "tbMaxResult");
                var path = (SmoothActionBox)Ui.Field(page, "tbPath");
                var byDefault = (SmoothBooleanButton)Ui.Field(page, "btnDownloadDefault");
                Func<string> update = () => Ui.AnswerMessageBox(DialogResult.OK, () => Ui.Call(page, "btnUpdate_Click", null, EventArgs.Empty));

                path.Text = dir;
                // 0, 60 and an empty box are all refused with the same message; 7 is accepted
                // below.
                foreach (string bad in new[] { "0", "60", "" })
                {
                    max.Text = bad;
                    Assert.Equal("Max result value be less than 50", update());
                }
                max.Text = "7";
                // A folder that does not exist is refused, and its path is named in the message.
                path.Text = dir + "/missing";
                Assert.Equal("Path: " + dir + "/missing does not exist!", update());

                path.Text = dir;
                byDefault.Value = true;
                Assert.Equal("Settings were updated successfully.", update());
                // After the reload, MaxResult is 7, the path carries an appended backslash, and
                // the default-format flag is set.
                Ui.ReloadAppConfig();
                Assert.Equal(7, AppConfig.MaxResult);
                Assert.Equal(dir + "\\", AppConfig.DownloadPath);
                Assert.True(AppConfig.DownloadDefaultFormat);

                max.Text = "9";
                byDefault.Value = false;
                // Reset discards the unsaved 9 and false and shows the stored 7 and true again.
                Ui.Call(page, "btnReset_Click", null, EventArgs.Empty);
                Assert.Equal("7", max.Text);
                Assert.True(byDefault.Value);
                // Put back because AppConfig is shared with the download tests.
                AppConfig.DownloadDefaultFormat = false;
            });
        }

        [Fact]
        public void MaxResultsBoxTakesDigitsAndBackspaceOnly()
        {
            Ui.Run(() =>
            {
                // Only digits and backspace pass. Every other key is marked Handled, so the text
                // box drops it.
                foreach (char key in new[] { 'a', '-', ' ', '5', '\b' })
                {
                    var press = new KeyPressEventArgs(key);
                    Ui.Call(Settings.Instance, "numericOnly", null, press);
                    Assert.Equal(!char.IsDigit(key) && key != '\b', press.Handled);
                }
            });
        }

        [Fact]
        public void MenuTogglesFullScreenAndRemembersIt_AboutShowsItsBox()
        {
            Ui.Run(() =>
            {
                var toggle = (MenuItem)Ui.Field(Ui.Form, "menuItemFullScreen");
                bool start = AppConfig.FullScreenMode;
                // Two clicks switch the mode and back, so the test ends in the mode it started in.
                // The menu text names the mode the next click switches to.
                for (int i = 0; i < 2; i++)
                {
                    bool before = AppConfig.FullScreenMode;
                    Ui.Call(Ui.Form, "menuItemFullScreen_Click", toggle, EventArgs.Empty);
                    Ui.ReloadAppConfig();
                    Assert.Equal(!before, AppConfig.FullScreenMode);
                    Assert.Equal(before ? "Full Screen Mode" : "Normal Mode", toggle.Text);
                }
                Assert.Equal(start, AppConfig.FullScreenMode);

                string about = Ui.AnswerMessageBox(DialogResult.OK, () => Ui.Call(Ui.Form, "menuItemAbout_Click", null, EventArgs.Empty));
                Assert.StartsWith("Smooth YouTube Downloader", about);
            });
        }
    }
}
