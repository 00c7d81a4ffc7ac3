/*
 * Shows a modal, full-screen message box drawn onto an offscreen bitmap the size of the primary
 * screen. A single lazily created form is reused by every static Show call. Show disables the
 * input panel, repaints all visible top-level windows and sets the text and button visibility. It
 * then builds the backdrop by blending a faint copy of the screen over a gray fill with a black
 * rounded panel, and opens the dialog. OnPaint adds the icon, title and message to that bitmap and
 * copies it to the form in one BitBlt. The buttons close the dialog by setting DialogResult.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using EltaDor.SmoothUI.Utility;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace EltaDor.SmoothUI
{
    public class MessageBoxSmooth : Form
    {
        /// <summary>
        /// Screen size is read once, when the form is built; the bitmap, panel and button layout
        /// keep these sizes for the form's lifetime.
        /// </summary>
        int W = Screen.PrimaryScreen.Bounds.Width;
        int H = Screen.PrimaryScreen.Bounds.Height;
        /// <summary>
        /// Every Show call overwrites this default.
        /// </summary>
        string Title = "Exit !";
        string Text;
        Font titleFont;
        Rectangle rect;
        int headerHeight;
        InputPanel inputPanel = new InputPanel();

        SmoothButton OkButton = new SmoothButton("Ok");
        SmoothButton YesButton = new SmoothButton("Yes");
        SmoothButton CancelButton = new SmoothButton("Cancel");

        IImage alert;

        Bitmap bmp;
        Graphics gBmp;
        
        private MessageBoxSmooth()
        {
            bmp = new Bitmap(W, H);
            gBmp = Graphics.FromImage(bmp);

            #region Initialize Fields
            if (SmoothDrawing.IsQVGA)
            {
                alert = IImaging.GetIImageFromResources("Alert_QVGA.png");
                titleFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
                this.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
                headerHeight = 40;
                // With a 240x320 screen: X = 30-10 = 20, Y = 106-20 = 86, width = 180+20 = 200,
                // height = 106+40 = 146.
                rect = new Rectangle(W / 8 - 10, H / 3 - headerHeight / 2, (3 * W) / 4 + 20, H / 3 + headerHeight);
                OkButton.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
                YesButton.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
                CancelButton.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
            }
            else
            {
                alert = IImaging.GetIImageFromResources("Alert_VGA.png");
                titleFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold);
                this.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
                headerHeight = 60;
                rect = new Rectangle(W / 8 - 10, H / 3 - headerHeight / 2, (3 * W) / 4 + 20, H / 3 + headerHeight);
            }
            #endregion

            // With a 200-wide panel, bw = 66 and bh = 66/2-10 = 23. gap lies between Yes and
            // Cancel, and mb is the margin above the panel's bottom edge.
            int bw = rect.Width / 3;
            int bh = bw / 2 - 10;
            int gap = 20;
            int mb = 10;

            this.FormBorderStyle = FormBorderStyle.None;
            // Borderless and maximized, so the form covers the screen at the same size as bmp,
            // which OnPaint copies to it from (0,0).
            this.WindowState = FormWindowState.Maximized;
            
            // In the 200-wide example, Ok sits centred at X = 20+(200-66)/2 = 87, and every
            // button's top is 86+146-(23+10) = 199.
            OkButton.Bounds = new Rectangle(rect.X + (rect.Width - bw) / 2, rect.Y + rect.Height - (bh + mb), bw, bh);
            OkButton.BackColor = GlossyColor.GlossyGreen;
            OkButton.Click += new EventHandler(OkButton_Click);
            this.Controls.Add(OkButton);

            // Yes and Cancel are centred as a pair: 2*66+20 = 152 wide, so Yes starts at 20+24 =
            // 44 and Cancel at 44+66+20 = 130.
            YesButton.Bounds = new Rectangle(rect.X + (rect.Width - (2 * bw + gap)) / 2, rect.Y + rect.Height - (bh + mb), bw, bh);
            YesButton.BackColor = GlossyColor.GlossyRed;
            YesButton.Click += new EventHandler(YesButton_Click);
            this.Controls.Add(YesButton);

            CancelButton.Bounds = new Rectangle(rect.X + gap + bw + (rect.Width - (2 * bw + gap)) / 2, rect.Y + rect.Height - (bh + mb), bw, bh);
            CancelButton.BackColor = GlossyColor.GlossyGreen;
            CancelButton.Click += new EventHandler(CancelButton_Click);
            this.Controls.Add(CancelButton);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a form shown with ShowDialog closes it and makes ShowDialog
            // return this value.
            this.DialogResult = DialogResult.Cancel;
        }

        void YesButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        [DllImport("coredll.dll")]
        private extern static int EnumWindows(WNDENUMPROC lpEnumWindow, uint lParam);

        [DllImport("coredll.dll")]
        private extern static bool IsWindowVisible(IntPtr hwnd);

        [DllImport("coredll.dll")]
        private extern static bool InvalidateRect(IntPtr hwnd, IntPtr lpRect, bool bErase);


        [DllImport("coredll.dll")]
        private extern static bool UpdateWindow(IntPtr hWnd);

        private delegate int WNDENUMPROC(IntPtr hwnd, uint lParam);
        /// <summary>
        /// Runs once for each top-level window that EnumWindows finds. It makes visible windows
        /// repaint at once, so the screen that Show captures next shows their current content.
        /// </summary>
        private int Callback(IntPtr hWnd, uint lParam)
        {
            // Check this is a visible window
            if (!IsWindowVisible(hWnd))
                return 1; // Continue enumeration

            // Invalidate the entire window
            InvalidateRect(hWnd, IntPtr.Zero, false);

            // Force it to update
            UpdateWindow(hWnd);

            return 1; // Continue enumeration
        }

        static MessageBoxSmooth _instance;

        /// <summary>
        /// Built on first use, then shared. Fields set by one Show call stay until the next call
        /// overwrites them.
        /// </summary>
        static MessageBoxSmooth instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessageBoxSmooth();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Ok Button
        /// </summary>
        public static void Show(string text)
        {
            // The title is empty, and the returned DialogResult is dropped.
            Show("", text, MessageBoxSmoothButtons.Ok);
        }
        public static void Show(string title, string text)
        {
            Show(title, text, MessageBoxSmoothButtons.Ok);
        }
        /// <summary>
        /// Ok or Yes and Cancel Buttons
        /// </summary>
        public static DialogResult Show(string title, string text, MessageBoxSmoothButtons buttons)
        {
            Cursor.Current = Cursors.Default;
            // Disabling the input panel hides the soft keyboard, so it is not part of the screen
            // that is captured below.
            instance.inputPanel.Enabled = false;

            EnumWindows(instance.Callback, 0);

            instance.Title = title;
            instance.Text = text;

            // Any other enum value leaves the buttons as the previous call set them.
            switch (buttons)
            {
                case MessageBoxSmoothButtons.Ok:
                    instance.OkButton.Visible = true;
                    instance.YesButton.Visible = instance.CancelButton.Visible = false;
                    break;
                case MessageBoxSmoothButtons.YesCancel:
                    instance.YesButton.Visible = instance.CancelButton.Visible = true;
                    instance.OkButton.Visible = false;
                    break;
            }

            // The order matters: the gray fill and black panel go down first, and the screen is
            // blended over them. With a constant alpha of 40 out of 255, each pixel is about 16%
            // screen and 84% backdrop.
            instance.gBmp.Clear(Color.DimGray);            
            using (Pen border = new Pen(Color.Black))
                instance.gBmp.FillRoundedRectangle(border, Color.Black, instance.rect, new Size(7, 7));
            // A null window handle gives the DC of the whole screen. It is captured before
            // ShowDialog, so the dialog itself is not in the copy, and the DC is released right
            // after the blend.
            IntPtr hScreenDC = AlphaBlending.GetDC(IntPtr.Zero);
            using (Graphics screen = Graphics.FromHdc(hScreenDC))
                instance.gBmp.AlphaBlend(0, 0, instance.W, instance.H, screen, 0, 0, instance.W, instance.H, 40);
            AlphaBlending.ReleaseDC(IntPtr.Zero, hScreenDC);
            return instance.ShowDialog();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Everything is drawn into bmp, not into e.Graphics, and the finished image is copied
            // to the form in one step at the end.
            gBmp.DrawIImage(alert, rect.X + 3, rect.Y + 5);
            using (Pen line = new Pen(Color.Gray))
                gBmp.DrawLine(line, rect.X + 5, rect.Y + headerHeight, rect.X + rect.Width - 10, rect.Y + headerHeight);
            SizeF sf = gBmp.MeasureString(Title, titleFont);
            using (SolidBrush white = new SolidBrush(Color.White))
            {
                gBmp.DrawString(Title, titleFont, white, new RectangleF(rect.X + (rect.Width - sf.Width) / 2, rect.Y + (headerHeight - sf.Height) / 2, sf.Width, sf.Height));
                // The message box stops above the buttons. In the QVGA example it is 146-(40+23) =
                // 83 pixels tall.
                gBmp.DrawString(Text, this.Font, white, new Rectangle(rect.X + 10, rect.Y + headerHeight + 5, rect.Width - 20, rect.Height - (headerHeight + OkButton.Height)));
            }
            g.BitBlt(bmp);
        }
        /// <summary>
        /// OnPaint covers the whole form with bmp, so erasing the background first would only add a
        /// visible flash.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Nothing so that the flicker is avoided
        }
        /// <summary>
        /// Each release has its own try, so one failure does not stop the rest or the base Dispose.
        /// alert is a COM image and is released through Marshal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                gBmp.Dispose();
            }
            catch { }
            try
            {
                bmp.Dispose();
            }
            catch { }
            try
            {
                Marshal.ReleaseComObject(alert);
            }
            catch { }
            base.Dispose(disposing);
        }
    }
}
