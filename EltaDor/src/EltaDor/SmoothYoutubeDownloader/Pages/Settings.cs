/*
 * Lets the user edit three values kept in AppConfig: search results per page, the download folder
 * and whether the default format is always downloaded. The controls are filled from AppConfig
 * once, when the single instance is built. Edits stay on the page until Update checks them and
 * writes all three back, and Reset reloads the stored values, discarding edits. The max-results
 * box accepts only typed digits and backspace, and the top label returns to Search.
 */
using System;
using System.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothYoutubeDownloader.Utils;
using System.Drawing;
using EltaDor.SmoothUI.Utility;
using System.Reflection;
using OpenNETCF.Windows.Forms;
using System.IO;

namespace EltaDor.SmoothYoutubeDownloader.Pages
{
    public class Settings : SmoothPage
    {
        #region Singleton
        /// <summary>
        /// Created on first access through Instance; the constructor is private, so there is only
        /// this one page.
        /// </summary>
        private static Settings instance;
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }

                return instance;
            }
        } 
        #endregion

        SmoothTopLabel lblSettings = new SmoothTopLabel("Settings", IImaging.GetIImageFromResources(Assembly.GetExecutingAssembly(), "EltaDor.SmoothYoutubeDownloader.Resources.ArrowUp.png"), ImgAlign.Left);
        SmoothTextBox tbMaxResult = new SmoothTextBox();
        SmoothBooleanButton btnDownloadDefault = new SmoothBooleanButton();
        SmoothActionBox tbPath = new SmoothActionBox();
        SmoothSplitPanel container = new SmoothSplitPanel();
        SmoothButton btnUpdate = new SmoothButton("Update");
        SmoothButton btnReset = new SmoothButton("Reset");
        SmoothPanel panel = new SmoothPanel();

        private Settings()
        {
            lblSettings.Click += new EventHandler(lblSettings_Click);

            tbMaxResult.Label = "Enter Max Search Results/Page (1-50):";
            tbMaxResult.Dock = DockStyle.Top;

            tbMaxResult.Text = AppConfig.MaxResult.ToString();

            tbMaxResult.BackColorFocused = GlossyColor.GlossyOrange;
            tbMaxResult.TextColor = Color.Black;
            tbMaxResult.TextColorFocused = Color.White;
            tbMaxResult.UsePlainColor = true;
            // Filters keystrokes to digits and backspace; btnUpdate_Click still parses and
            // range-checks the text.
            tbMaxResult.BaseTextBox.KeyPress += new KeyPressEventHandler(numericOnly);

            // Rows are 70 high on QVGA screens and 100 otherwise; the same rule sizes the other
            // two rows.
            tbMaxResult.Height = SmoothDrawing.IsQVGA ? 70 : 100;

            btnDownloadDefault.Value = AppConfig.DownloadDefaultFormat;
            btnDownloadDefault.Text = "Always Download Default '360p MP4' Format:";
            btnDownloadDefault.UsePlainColor = true;
            btnDownloadDefault.Dock = DockStyle.Top;
            btnDownloadDefault.TextColor = Color.Black;
            btnDownloadDefault.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
            btnDownloadDefault.PressedBackColor = GlossyColor.GlossyOrange;

            btnDownloadDefault.Height = SmoothDrawing.IsQVGA ? 70 : 100;

            tbPath.Icon = ActionIcon.FolderClock;
            tbPath.Label = "Download Path:";
            tbPath.Dock = DockStyle.Top;

            tbPath.Text = AppConfig.DownloadPath;
            tbPath.BackColorFocused = GlossyColor.GlossyOrange;
            tbPath.TextColor = Color.Black;
            tbPath.TextColorFocused = Color.White;
            tbPath.UsePlainColor = true;
            tbPath.DoAction += new EventHandler(tbPath_DoAction);

            tbPath.Height = SmoothDrawing.IsQVGA ? 70 : 100;

            container.Dock = DockStyle.Bottom;
            container.Controls.Add(btnUpdate);
            container.Controls.Add(btnReset);

            btnUpdate.Dock = DockStyle.Left;
            btnUpdate.Click += new EventHandler(btnUpdate_Click);

            btnReset.Dock = DockStyle.Right;
            btnReset.Click += new EventHandler(btnReset_Click);

            panel.Controls.Add(btnDownloadDefault);
            panel.Controls.Add(tbPath);
            panel.Controls.Add(tbMaxResult);

            this.Controls.Add(panel);
            panel.Dock = DockStyle.Fill;
            // AutoScroll lets the three rows scroll when they don't fit the page.
            panel.AutoScroll = true;

            this.Controls.Add(lblSettings);
            this.Controls.Add(container);
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // Reloads from AppConfig's cached values, so only edits not yet saved by Update are
            // lost.
            tbMaxResult.Text = AppConfig.MaxResult.ToString();
            tbPath.Text = AppConfig.DownloadPath;
            btnDownloadDefault.Value = AppConfig.DownloadDefaultFormat;
        }

        void tbPath_DoAction(object sender, EventArgs e)
        {
            OpenNETCF.Windows.Forms.FolderBrowserDialog fbd = new OpenNETCF.Windows.Forms.FolderBrowserDialog();
            fbd.ShowNewFolderButton = true;

            // Only OK changes the box; the new path is not stored until Update.
            DialogResult dlResult = fbd.ShowDialog();

            if (dlResult == DialogResult.OK)
            {
                tbPath.Text = fbd.SelectedPath;
            }
        }

        void btnUpdate_Click(object sender, EventArgs e)
        {
            // -1 marks a parse failure (empty text or a number too large for int), which the range
            // check then rejects; "0" and "51" are rejected too, while "1" to "50" pass.
            int maxResult = -1;

            try
            {
                maxResult = int.Parse(tbMaxResult.Text);
            }
            catch
            {
            }

            if (maxResult == -1 || maxResult < 1 || maxResult > 50)
            {
                MessageBoxSmooth.Show("Max result value be less than 50");
                return;
            }

            // Nothing is written unless both checks pass, so AppConfig never receives half of an
            // update.
            if (!Directory.Exists(tbPath.Text))
            {
                MessageBoxSmooth.Show("Path: " + tbPath.Text + " does not exist!");
                return;
            }

            // Each AppConfig setter writes straight to the registry.
            AppConfig.MaxResult = maxResult;
            AppConfig.DownloadPath = tbPath.Text;
            AppConfig.DownloadDefaultFormat = btnDownloadDefault.Value;
            
            MessageBoxSmooth.Show("Settings were updated successfully.");
        }

        /// <summary>
        /// Digits and backspace pass. Setting Handled to true swallows every other key.
        /// </summary>
        private void numericOnly(object sender, KeyPressEventArgs e)
        {
            // (char)Keys.Back is the backspace character, code 8, so deleting still works in the
            // box.
            if (Char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }

        void lblSettings_Click(object sender, EventArgs e)
        {
            Search.Instance.GoTo(TransitionDirection.BottomToTop);
        }
    }
}
