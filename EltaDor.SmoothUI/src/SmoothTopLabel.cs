/*
 * A header label docked to the top of its parent, drawn in bold with a border and up to two
 * images, each placed left or right. On each resize it takes the parent's width and one eighth of
 * the parent's height, or the tallest image's height if that is larger, then places each image 10
 * pixels from its side and centres it vertically. The images are COM objects, released in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EltaDor.SmoothUI.Utility;

namespace EltaDor.SmoothUI
{
    public class SmoothTopLabel : SmoothLabel
    {
        private IImage img1 = null;
        private IImage img2 = null;
        private ImgAlign Align1;
        private ImgAlign Align2;
        private int X1, Y1;
        private int X2, Y2;

        protected override void OnResize(EventArgs e)
        {
            // Setting Height and Width below raises Resize again. The recursion stops once the
            // computed size equals the current one, because of the size guard in the base class,
            // so Height is set once, to its final value.
            base.OnResize(e);
            ImageInfo inf1 = new ImageInfo();
            if (img1 != null) inf1 = IImaging.GetIImageInfo(img1);

            ImageInfo inf2 = new ImageInfo();
            if (img2 != null) inf2 = IImaging.GetIImageInfo(img2);

            // Example: a parent 320 pixels tall gives 40, and a 48-pixel image raises the height
            // to 48.
            int height = Parent.Height / 8;
            Height = height > inf1.Height && height > inf2.Height ? height : Math.Max(inf1.Height, inf2.Height);
            Width = Parent.Width;
            if (img1 != null)
            {
                // Any alignment other than Left puts the image on the right: Width 240 and a
                // 32-pixel-wide image give X = 198.
                if (Align1 == ImgAlign.Left) X1 = 10;
                else X1 = Width - (inf1.Width + 10);
                Y1 = (Height - inf1.Height) / 2;
            }
            if (img2 != null)
            {
                if (Align2 == ImgAlign.Left) X2 = 10;
                else X2 = Width - (inf2.Width + 10);
                Y2 = (Height - inf2.Height) / 2;
            }
        }
        public SmoothTopLabel()
            : this("")
        { }

        public SmoothTopLabel(string Text)
            : this(Text, null, ImgAlign.Empty, null, ImgAlign.Empty)
        {
        }

        public SmoothTopLabel(string Text, IImage Img, ImgAlign imgAlign)
            : this(Text, Img, imgAlign, null, ImgAlign.Empty)
        {
        }

        public SmoothTopLabel(string Text, IImage Img1, ImgAlign ImgAlign1, IImage Img2, ImgAlign ImgAlign2)
            : base()
        {
            // Two images need different alignments; both Empty is allowed, as the text-only
            // constructors pass.
            if (ImgAlign1 != ImgAlign.Empty || ImgAlign2 != ImgAlign.Empty)
            {
                if (ImgAlign1 == ImgAlign2)
                    throw new ArgumentException("Both Aligns Can't Be The Same !!!");
            }
            // Stored in the field directly, so the text is not measured until the first resize.
            this.text = Text;
            this.img1 = Img1;
            this.Align1 = ImgAlign1;
            this.img2 = Img2;
            this.Align2 = ImgAlign2;
            Dock = DockStyle.Top;
            if (SmoothDrawing.IsQVGA)
            {
                Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
            }
            else
            {
                Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold);
            }

            brushText = new SolidBrush(textColor);
        }
        protected override void PaintSmooth(Graphics g)
        {
            AlphaBlending.BitBlt(g, background);
            g.DrawRectangle(borderPen, new Rectangle(0, 0, Width - 1, Height - 1));
            g.DrawString(text, Font, brushText, textRect);
            // Images are drawn after the text, so they cover it wherever they overlap.
            if (img1 != null)
                IImaging.DrawIImage(g, img1, X1, Y1);
            if (img2 != null)
                IImaging.DrawIImage(g, img2, X2, Y2);
        }

        protected override void Dispose(bool disposing)
        {
            // A null image makes ReleaseComObject throw; the empty catch lets Dispose carry on to
            // the base class.
            try { System.Runtime.InteropServices.Marshal.ReleaseComObject(img1); }
            catch { }
            try { System.Runtime.InteropServices.Marshal.ReleaseComObject(img2); }
            catch { }
            base.Dispose(disposing);
        }
    }
}
