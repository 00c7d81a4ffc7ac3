/*
 * Static drawing helpers for the controls, mostly extension methods on Graphics that call native
 * GDI in coredll. FillGradient hands two corner vertices to GradientFill, and FillRoundedRectangle
 * selects a temporary pen and brush into the HDC for RoundRect. MakeRounded uses
 * FillRoundedRectangle to build a colour-keyed mask, and FillGlossy stacks two vertical gradients
 * taken from a lazily built colour table. The native helpers take the Graphics' HDC and release it
 * afterwards, and no managed drawing on that Graphics may happen in between.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using EltaDor.SmoothUI;

namespace EltaDor.SmoothUI.Utility
{
    public static class SmoothDrawing
    {
        /// <summary>
        /// Transparent color. Used to hide a part of a form.
        /// </summary>
        public static int TransparentColor = 0xFF00FF;
        /// <summary>
        /// Transparent color of the inside of MakeRounded's mask. Used to make a perfect rounded rectangle.
        /// </summary>
        private static int RoundedMaskColor = 0xFF11FF;

        #region Imports and structs for FillGradient and FillRoundedRectangle

        [StructLayout(LayoutKind.Sequential)]
        private struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            /// <summary>
            /// Colour channels run from 0 to 255 but TRIVERTEX takes 16-bit values; shifting left
            /// by 8 maps 255 to 0xFF00 and 0 to 0.
            /// </summary>
            public TRIVERTEX(int x, int y, Color color) : this(x, y, color.R, color.G, color.B, color.A) { }
            public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
            {
                this.x = x;
                this.y = y;
                this.Red = (ushort)(red << 8);
                this.Green = (ushort)(green << 8);
                this.Blue = (ushort)(blue << 8);
                this.Alpha = (ushort)(alpha << 8);
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct GRADIENT_RECT
        {
            /// <summary>
            /// Indices into the vertex array; FillGradient passes 0 for its top-left vertex and 1
            /// for its bottom-right one.
            /// </summary>
            public uint UpperLeft;
            public uint LowerRight;
            public GRADIENT_RECT(uint ul, uint lr)
            {
                this.UpperLeft = ul;
                this.LowerRight = lr;
            }
        }

        /// <summary>
        /// The values match GRADIENT_FILL_RECT_H and GRADIENT_FILL_RECT_V, so FillGradient casts
        /// the enum straight into the mode argument.
        /// </summary>
        public enum FillDirection
        {
            LeftToRight = 0,
            TopToBottom = 1
        }

        private const int GRADIENT_FILL_RECT_H = 0x00000000;
        private const int GRADIENT_FILL_RECT_V = 0x00000001;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

        private const int PS_SOLID = 0;
        private const int PS_DASH = 1;

        [DllImport("coredll.dll")]
        private static extern IntPtr CreatePen(int fnPenStyle, int nWidth, uint crColor);
        [DllImport("coredll.dll")]
        private static extern int SetBrushOrgEx(IntPtr hdc, int nXOrg, int nYOrg, ref Point lppt);
        [DllImport("coredll.dll")]
        private static extern IntPtr CreateSolidBrush(uint color);
        [DllImport("coredll.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobject);
        [DllImport("coredll.dll")]
        private static extern bool DeleteObject(IntPtr hgdiobject);
        [DllImport("coredll.dll")]
        private static extern bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

        private static uint GetColorRef(Color value)
        {
            // Builds a GDI COLORREF laid out as 0x00BBGGRR and drops alpha: R 255, G 128, B 0
            // gives 0x000080FF.
            return ((uint)value.B << 16) | ((uint)value.G << 8) | value.R;
        }

        #endregion

        public static bool FillGradient(this Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDir)
        {
            TRIVERTEX[] vertexs = new TRIVERTEX[2]; GRADIENT_RECT[] rects = new[] { new GRADIENT_RECT(0, 1) };
            vertexs[0] = new TRIVERTEX(rc.X, rc.Y, startColor);
            // rc.Right and rc.Bottom are X+Width and Y+Height, the far corner of the gradient.
            vertexs[1] = new TRIVERTEX(rc.Right, rc.Bottom, endColor);

            var hdc = gr.GetHdc();
            // The native result is returned as is; false means GradientFill failed.
            var bReturn = GradientFill(hdc, vertexs, (uint)vertexs.Length, rects, (uint)rects.Length, (uint)fillDir); // Perform fill

            gr.ReleaseHdc(hdc);
            return bReturn;
        }

        public static void FillRoundedRectangle(this Graphics graphics, Pen border, Color color, Rectangle rectangle, Size ellipseSize)
        {
            Point bp = new Point();
            IntPtr hdc = graphics.GetHdc();
            // Only Solid maps to a solid GDI pen; every other DashStyle becomes a plain dash.
            int penStyle = border.DashStyle == System.Drawing.Drawing2D.DashStyle.Solid ? PS_SOLID : PS_DASH;
            // The pen width is truncated to whole pixels.
            IntPtr hPen = CreatePen(penStyle, (int)border.Width, GetColorRef(border.Color));
            IntPtr hBrush = CreateSolidBrush(GetColorRef(color));
            IntPtr oldPen = IntPtr.Zero, oldBrush = IntPtr.Zero;
            try
            {
                // Aligns the brush origin with the rectangle's corner; the old origin is kept in
                // bp and restored in the finally block.
                SetBrushOrgEx(hdc, rectangle.Left, rectangle.Top, ref bp);

                oldPen = SelectObject(hdc, hPen);
                oldBrush = SelectObject(hdc, hBrush);
                // ellipseSize is the width and height of the ellipse that rounds each corner.
                RoundRect(hdc, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom, ellipseSize.Width, ellipseSize.Height);
            }
            finally
            {
                SetBrushOrgEx(hdc, bp.X, bp.Y, ref bp);
                // The pen and brush are created on each call, so they are deleted on each call,
                // once the previous ones are selected back: a selected object is not deleted.
                SelectObject(hdc, oldPen);
                SelectObject(hdc, oldBrush);
                DeleteObject(hPen);
                DeleteObject(hBrush);
                graphics.ReleaseHdc(hdc);
            }
        }

        /// <summary>
        /// Makes bmp rounded (the border are based on transparent color).
        /// </summary>
        public static void MakeRounded(Bitmap bmp)
        {
            // The default border pen is white and one pixel wide.
            MakeRounded(bmp, new Pen(System.Drawing.Color.White));
        }
        /// <summary>
        /// Makes bmp rounded (the border color is the color of BorderPen).
        /// </summary>
        public static void MakeRounded(Bitmap bmp, Pen BorderPen)
        {

            // Draws a mask the size of bmp. Corners outside a 7x7-rounded shape stay
            // TransparentColor, and the inside is RoundedMaskColor, which is the colour handed to
            // the blit onto bmp.
            using (var g = Graphics.FromImage(bmp))
            {
                // The mask matches bmp's size, so the blit lines it up pixel for pixel.
                using (var mask = new Bitmap(bmp.Width, bmp.Height))
                {
                    using (var gMask = Graphics.FromImage(mask))
                    {
                        gMask.Clear(System.Drawing.Color.FromArgb(TransparentColor));
                        gMask.FillRoundedRectangle(BorderPen, System.Drawing.Color.FromArgb(RoundedMaskColor), new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), new System.Drawing.Size(7, 7));
                        AlphaBlending.BitBlt(g, mask, RoundedMaskColor);
                    }
                }
            }
        }

        /// <summary>
        /// Built on first access and then kept for the rest of the process. Each GlossyColor maps
        /// to four colours: entries 0 and 1 form the top half's gradient, and entries 2 and 3 the
        /// bottom half's.
        /// </summary>
        private static Dictionary<GlossyColor, System.Drawing.Color[]> _glossyColors;
        private static Dictionary<GlossyColor, System.Drawing.Color[]> glossyColors
        {
            get
            {
                // A GlossyColor with no entry here makes FillGlossy throw KeyNotFoundException.
                if (_glossyColors == null) { _glossyColors = new Dictionary<GlossyColor, System.Drawing.Color[]>();
                    _glossyColors.Add(GlossyColor.GlossyBlack, new[] { System.Drawing.Color.FromArgb(175, 185, 185), System.Drawing.Color.FromArgb(110, 120, 115), System.Drawing.Color.FromArgb(40, 40, 40), System.Drawing.Color.FromArgb(000, 000, 000) });
                _glossyColors.Add(GlossyColor.GlossyBlue, new[] { System.Drawing.Color.FromArgb(180, 200, 215), System.Drawing.Color.FromArgb(050, 100, 150), System.Drawing.Color.FromArgb(005, 065, 120), System.Drawing.Color.FromArgb(0000, 175, 250) });
                _glossyColors.Add(GlossyColor.GlossyRed, new[] { System.Drawing.Color.FromArgb(230, 180, 190), System.Drawing.Color.FromArgb(200, 080, 080), System.Drawing.Color.FromArgb(180, 000, 000), System.Drawing.Color.FromArgb(250, 000, 000) });
                _glossyColors.Add(GlossyColor.GlossyOrange, new[] { System.Drawing.Color.FromArgb(255, 175, 065), System.Drawing.Color.FromArgb(235, 150, 020), System.Drawing.Color.FromArgb(230, 125, 015), System.Drawing.Color.FromArgb(185, 100, 000) });
                _glossyColors.Add(GlossyColor.GlossyLightBlue, new[] { System.Drawing.Color.FromArgb(145, 200, 225), System.Drawing.Color.FromArgb(100, 180, 210), System.Drawing.Color.FromArgb(085, 165, 200), System.Drawing.Color.FromArgb(040, 140, 185) });
                _glossyColors.Add(GlossyColor.GlossyGreen, new[] { System.Drawing.Color.FromArgb(165, 220, 060), System.Drawing.Color.FromArgb(140, 195, 025), System.Drawing.Color.FromArgb(120, 180, 020), System.Drawing.Color.FromArgb(090, 145, 000) });
                _glossyColors.Add(GlossyColor.GlossyGray, new[] { System.Drawing.Color.FromArgb(239, 239, 239), System.Drawing.Color.FromArgb(187, 187, 187), System.Drawing.Color.FromArgb(154, 154, 154), System.Drawing.Color.FromArgb(200, 200, 200) });
                _glossyColors.Add(GlossyColor.GlossyGreenDark, new[] { System.Drawing.Color.FromArgb(110, 170, 060), System.Drawing.Color.FromArgb(070, 130, 020), System.Drawing.Color.FromArgb(050, 110, 010), System.Drawing.Color.FromArgb(030, 080, 000) });
                _glossyColors.Add(GlossyColor.GlossyWhite, new[] { System.Drawing.Color.FromArgb(255, 255, 255), System.Drawing.Color.FromArgb(240, 240, 240), System.Drawing.Color.FromArgb(225, 225, 225), System.Drawing.Color.FromArgb(245, 245, 245) });
                } return _glossyColors;
            }
        }

        public static void FillGlossy(this Graphics g, int X, int Y, int Width, int Height, GlossyColor GColor)
        {
            // The top band is Height / 2 rows; the bottom band starts there and is one row taller
            // so odd heights are covered. Height 41 gives 20 + 21 rows; Height 40 gives 20 + 21,
            // with the last row outside a 40-row bitmap.
            g.FillGradient(new Rectangle(X, Y, Width, Height / 2), glossyColors[GColor][0], glossyColors[GColor][1], FillDirection.TopToBottom);
            g.FillGradient(new Rectangle(X, Y + Height / 2, Width, Height / 2 + 1), glossyColors[GColor][2], glossyColors[GColor][3], FillDirection.TopToBottom);
        }

        public static bool IsQVGA
        {
            get
            {
                // Only the primary screen's current height counts: a 240x320 portrait screen or a
                // 320x240 landscape one gives true, and a 480x640 portrait screen gives false.
                return Screen.PrimaryScreen.Bounds.Height <= 320;
            }
        }
    }
}
