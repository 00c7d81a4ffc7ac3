/*
 * Hosts the four singleton pages in one form and gives it a menu for exit, full-screen toggle and
 * about. On construction it adds the pages and restores saved downloads. On closing it re-enables
 * device sleep, saves and pauses downloads, cancels the remaining ones and disposes shared
 * resources, in that order.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using EltaDor.SmoothYoutubeDownloader;
using OpenNETCF.Windows.Forms;
using EltaDor.SmoothUI;
using EltaDor.SmoothYoutubeDownloader.Pages;
using EltaDor.SmoothUI.Utility;
using EltaDor.SmoothYoutubeDownloader.Utils;

namespace Test
{
    /// <summary>
    /// Summary description for MainForm.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The menu has Exit at the top level and a Menu item holding the full-screen toggle and
        /// About.
        /// </summary>
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemMenu;
        private System.Windows.Forms.MenuItem menuItemFullScreen;
        private System.Windows.Forms.MenuItem menuItemAbout;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }		

        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemMenu = new System.Windows.Forms.MenuItem();
            this.menuItemFullScreen = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemExit);
            this.mainMenu.MenuItems.Add(this.menuItemMenu);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemMenu
            // 
            this.menuItemMenu.MenuItems.Add(this.menuItemFullScreen);
            this.menuItemMenu.MenuItems.Add(this.menuItemAbout);
            this.menuItemMenu.Text = "Menu";
            // 
            // menuItemFullScreen
            // 
            if (AppConfig.FullScreenMode)
                this.menuItemFullScreen.Text = "Normal Mode";
            else
                this.menuItemFullScreen.Text = "Full Screen Mode";
            this.menuItemFullScreen.Click += new System.EventHandler(this.menuItemFullScreen_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Text = "About";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Location = new System.Drawing.Point(0, 0);
            this.Menu = this.mainMenu;
            this.Name = "MainForm";
            this.Text = "YouTube Downloader";

            updateWindowState();

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Load runs after every page has been created and added, because it fills both Downloads
        /// and the Search list.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            this.Controls.Add(Search.Instance);
            this.Controls.Add(Downloads.Instance);
            this.Controls.Add(Settings.Instance);
            this.Controls.Add(FormatsPage.Instance);

            Downloads.Instance.Load();
        }

        /// <summary>
        /// Save runs before AbortAll, so running downloads are paused and written to the file
        /// before any remaining downloader is cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            KeepAlive.EnableDeviceSleep();
            // save the state of Downloaders
            Downloads.Instance.Save();
            // Abort everything!!!
            Downloads.Instance.AbortAll();
            // Memory Cleanup
            SharedResources.Instance.Dispose();
            base.OnClosing(e);
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // The confirmation appears only while at least one download is running. Cancel keeps
            // the form open.
            if (Downloads.Instance.IsRunning)
            {
                DialogResult dr = MessageBoxSmooth.Show("Warning", "Exiting, are you sure?\n(Running downloads will be saved, and can be resumed later)", MessageBoxSmoothButtons.YesCancel);
                if (dr == DialogResult.Cancel)
                    return;
            }

            this.Close();
        }

        /// <summary>
        /// Maximized in full-screen mode and Normal otherwise.
        /// </summary>
        private void updateWindowState()
        {
            if (AppConfig.FullScreenMode)
            {
                this.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// The menu text shows the current mode. The click flips both the text and
        /// AppConfig.FullScreenMode, then applies the new window state.
        /// </summary>
        private void menuItemFullScreen_Click(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem.Text.Equals("Full Screen Mode"))
            {
                menuItem.Text = "Normal Mode";
                AppConfig.FullScreenMode = true;
            }
            else
            {
                menuItem.Text = "Full Screen Mode";
                AppConfig.FullScreenMode = false;
            }

            updateWindowState();
        }

        /// <summary>
        /// Shows the about box.
        /// </summary>
        private void menuItemAbout_Click(object sender, EventArgs e)
        {
            MessageBoxSmooth.Show("Smooth YouTube Downloader v1.5\nAuthor: author@mail.example");

        }
    }
}
