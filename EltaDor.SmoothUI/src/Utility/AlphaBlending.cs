using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace EltaDor.SmoothUI.Utility
{
    /// <summary>
    /// [coredll.dll] AlphaBlending Library
    /// </summary> 
    public static class AlphaBlending
    {
        /// <summary>
        /// Ternary raster operations provide a way to combine the colors of the source (current bound picture), destination (form) and pattern (specified brush) bitmaps to obtain specific color effects.The order of operands affects the result.
        /// </summary> 
        public enum TernaryRasterOperations : uint
        {
            /// <summary>
            /// dest = source
            /// </summary>
            SRCCOPY = 0x00CC0020, /* dest = source                   */
            /// <summary>
            /// dest = source OR dest
            /// </summary>
            SRCPAINT = 0x00EE0086, /* dest = source OR dest           */
            /// <summary>
            /// dest = source AND dest
            /// </summary>
            SRCAND = 0x008800C6, /* dest = source AND dest          */
            /// <summary>
            /// dest = source XOR dest
            /// </summary>
            SRCINVERT = 0x00660046, /* dest = source XOR dest          */
            /// <summary>
            /// dest = source AND (NOT dest)
            /// </summary>
            SRCERASE = 0x00440328, /* dest = source AND (NOT dest )   */
            /// <summary>
            /// dest = (NOT source)
            /// </summary>
            NOTSRCCOPY = 0x00330008, /* dest = (NOT source)             */
            /// <summary>
            /// dest = (NOT src) AND (NOT dest)
            /// </summary>
            NOTSRCERASE = 0x001100A6, /* dest = (NOT src) AND (NOT dest) */
            /// <summary>
            /// dest = (source AND pattern)
            /// </summary>
            MERGECOPY = 0x00C000CA, /* dest = (source AND pattern)     */
            /// <summary>
            /// dest = (NOT source) OR dest
            /// </summary>
            MERGEPAINT = 0x00BB0226, /* dest = (NOT source) OR dest     */
            /// <summary>
            /// dest = pattern
            /// </summary>
            PATCOPY = 0x00F00021, /* dest = pattern                  */
            /// <summary>
            /// dest = DPSnoo
            /// </summary>
            PATPAINT = 0x00FB0A09, /* dest = DPSnoo                   */
            /// <summary>
            /// dest = pattern XOR dest
            /// </summary>
            PATINVERT = 0x005A0049, /* dest = pattern XOR dest         */
            /// <summary>
            /// dest = (NOT dest)
            /// </summary>
            DSTINVERT = 0x00550009, /* dest = (NOT dest)               */
            /// <summary>
            /// dest = BLACK
            /// </summary>
            BLACKNESS = 0x00000042, /* dest = BLACK                    */
            /// <summary>
            /// dest = WHITE
            /// </summary>
            WHITENESS = 0x00FF0062, /* dest = WHITE                    */
        }

        /// <summary>
        /// Specifies the source and destination blend modes and explicit constant blend factor. The remaining members are in SOURCE_BLEND_MODES
        /// </summary>
        private const int AC_SRC_OVER = 0x00;
        /// <summary>
        /// Specifies the source and destination blend modes and explicit constant blend factor. The remaining members are in SOURCE_BLEND_MODES
        /// </summary>
        private const int AC_SRC_ALPHA = 0x01;

        /// <summary>
        /// One BlendFunction is shared by every AlphaBlend call. Only SourceConstantAlpha is set
        /// per call, so the other fields keep whatever the default construction gave them.
        /// </summary>
        private static BlendFunction blendFunction = new BlendFunction();

        #region PInvokes
        /// <summary>
        /// The dialog passes IntPtr.Zero here to get a DC for the whole screen.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern IntPtr DeleteDC(IntPtr hDc);

        /// <summary>
        /// Gives back a DC that GetDC or GetWindowDC handed out.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);

        /// <summary>
        /// [DLLIMPORT("coredll.dll")] An API call for drawing bitmaps with per-pixel alpha blending. AlphaBlend's source bitmap must be 32BPP and is generally a memory DC.
        /// </summary> 
        [DllImport("coredll.dll")]
        private static extern int AlphaBlend(
        IntPtr hdcDest, // handle to destination DC
        int xDest, int yDest, // x,y-coord of destination upper-left corner
        int cxDest, int cyDest, // width, height of destination
        IntPtr hdcSrc, // handle to source DC
        int xSrc, int ySrc, // x, y-coord of source upper-left corner
        int cxSrc, int cySrc, // width, height of source
        BlendFunction blendFunction // alpha-blend function
        );

        /// <summary>
        /// [DLLIMPORT("coredll.dll")] An API call for drawing transparently.
        /// </summary> 
        [DllImport("coredll.dll")]
        public static extern bool TransparentImage(
        IntPtr hdcDest, // handle to destination DC
        int DstX, int DstY, // x,y-coord of destination upper-left corner
        int DstCx, int DstCy, // width, height of destination
        IntPtr hSrc, // handle to source DC
        int SrcX, int SrcY, // x, y-coord of source upper-left corner
        int SrcCx, int SrcCy, // width, height of source
        int TransparentColor // color treated as transparent
        );

        /// <summary>
        /// [DLLIMPORT("coredll.dll")] An API call for drawing an unalphablended Bitmap
        /// </summary> 
        [DllImport("coredll.dll")]
        public static extern bool BitBlt(
        IntPtr hObject,
        int nXDest,
        int nYDest,
        int nWidth,
        int nHeight,
        IntPtr hObjSource,
        int nXSrc,
        int nYSrc,
        TernaryRasterOperations dwRop
        );
        #endregion

        #region Graphics
        /// <summary>
        /// An extension method to Graphics that makes it Alpha blend a source image into a destination image using the alpha provided.
        /// </summary>
        public static void AlphaBlend(this Graphics gDst, int xDst, int yDst, int dstWidth, int dstHeight, Graphics gSrc, int xSrc, int ySrc, int srcWidth, int srcHeight, byte Alpha)
        {
            // Both HDCs stay held until the ReleaseHdc calls below. Neither Graphics should be
            // drawn on through managed calls in between.
            IntPtr hgSrc = gSrc.GetHdc();
            IntPtr hgDst = gDst.GetHdc();
            // The constant alpha applies to the whole source. 255 copies the source fully, 0
            // leaves the destination unchanged. The dialog passes 40, so the result is about
            // 40/255, roughly 16%, source and 84% destination.
            blendFunction.SourceConstantAlpha = Alpha;
            // Source and destination sizes may differ, and AlphaBlend stretches the source to fit
            // the destination rectangle.
            AlphaBlend(hgDst, xDst, yDst, dstWidth, dstHeight, hgSrc, xSrc, ySrc, srcWidth, srcHeight, blendFunction);
            gSrc.ReleaseHdc(hgSrc);
            gDst.ReleaseHdc(hgDst);
        }
        /// <summary>
        /// An extension method to Graphics that makes it flip a source image (which is the passed image Bitmap) into a destination image using the the BitBlt method.
        /// </summary>
        public static void BitBlt(this Graphics gDst, Bitmap bm)
        {
            // The Graphics exists only to get an HDC for the bitmap and is disposed after the
            // copy. The whole bitmap goes to (0,0) at its own size, with no stretching.
            Graphics gSrc = Graphics.FromImage(bm);
            IntPtr hSrc = gSrc.GetHdc();
            IntPtr hDst = gDst.GetHdc();
            // SRCCOPY copies pixels as they are and ignores any alpha channel in the bitmap.
            BitBlt(hDst, 0, 0, bm.Width, bm.Height, hSrc, 0, 0, TernaryRasterOperations.SRCCOPY);
            gSrc.ReleaseHdc(hSrc);
            gDst.ReleaseHdc(hDst);
            gSrc.Dispose();
        }
        /// <summary>
        /// An extension method to Graphics that makes it flip a source image (which is the passed image Bitmap) into a destination image using the the BitBlt method.
        /// </summary>
        public static void BitBlt(this Graphics gDst, Bitmap bm, int xDst, int yDst)
        {
            Graphics gSrc = Graphics.FromImage(bm);
            IntPtr hSrc = gSrc.GetHdc();
            IntPtr hDst = gDst.GetHdc();
            // Same copy as above, placed at (xDst, yDst). Pixels falling outside the destination
            // are clipped.
            BitBlt(hDst, xDst, yDst, bm.Width, bm.Height, hSrc, 0, 0, TernaryRasterOperations.SRCCOPY);
            gSrc.ReleaseHdc(hSrc);
            gDst.ReleaseHdc(hDst);
            gSrc.Dispose();
        }
        /// <summary>
        /// An extension method to Graphics that makes it flip a Transparent image (which is the passed image Bitmap) into a destination image using the TransparentImage method.
        /// </summary>
        public static void BitBlt(this Graphics gDst, Bitmap bmp, int color)
        {
            Graphics gSrc = Graphics.FromImage(bmp);
            IntPtr hSrc = gSrc.GetHdc();
            IntPtr hDst = gDst.GetHdc();
            // Source pixels equal to color are skipped. color is compared as a Win32 COLORREF
            // value, not as an ARGB value.
            TransparentImage(hDst, 0, 0, bmp.Width, bmp.Height, hSrc, 0, 0, bmp.Width, bmp.Height, color);
            gSrc.ReleaseHdc(hSrc);
            gDst.ReleaseHdc(hDst);
            gSrc.Dispose();
        }
        /// <summary>
        /// An extension method to Graphics that makes it flip a source image (which is the passed image Bitmap) into a destination image using the the BitBlt method.
        /// </summary>
        public static void BitBlt(this Graphics gDst, int xDst, int yDst, int Width, int Height, Bitmap bmp, int xSrc, int ySrc, TernaryRasterOperations TRO)
        {
            Graphics gSrc = Graphics.FromImage(bmp);
            IntPtr hSrc = gSrc.GetHdc();
            IntPtr hDst = gDst.GetHdc();
            // Width and Height apply to both source and destination, so no stretching happens. TRO
            // decides how source and destination pixels combine.
            BitBlt(hDst, xDst, yDst, Width, Height, hSrc, xSrc, ySrc, TRO);
            gSrc.ReleaseHdc(hSrc);
            gDst.ReleaseHdc(hDst);
            gSrc.Dispose();
        }

        /// <summary>
        /// An extension method to Graphics that makes it flip a Transparent image (which is the passed image Bitmap) into a destination image using the TransparentImage method.
        /// </summary>
        public static void BitBltTransparent(this Graphics gDst, Bitmap bmp)
        {
            Graphics gSrc = Graphics.FromImage(bmp);
            IntPtr hSrc = gSrc.GetHdc();
            IntPtr hDst = gDst.GetHdc();
            // The key colour is always SmoothDrawing.TransparentColor. Images drawn this way must
            // use exactly that colour where they should be see-through.
            TransparentImage(hDst, 0, 0, bmp.Width, bmp.Height, hSrc, 0, 0, bmp.Width, bmp.Height, SmoothDrawing.TransparentColor);
            gSrc.ReleaseHdc(hSrc);
            gDst.ReleaseHdc(hDst);
            gSrc.Dispose();
        }

        /// <summary>
        /// An extension method to Graphics that makes it flip a Transparent image (which is the passed image Bitmap) into a destination image using the TransparentImage method.
        /// </summary>
        public static void BitBltTransparent(this Graphics gDst, Bitmap bmp, int xDst, int yDst)
        {
            Graphics gSrc = Graphics.FromImage(bmp);
            IntPtr hSrc = gSrc.GetHdc();
            IntPtr hDst = gDst.GetHdc();
            TransparentImage(hDst, xDst, yDst, bmp.Width, bmp.Height, hSrc, 0, 0, bmp.Width, bmp.Height, SmoothDrawing.TransparentColor);
            gSrc.ReleaseHdc(hSrc);
            gDst.ReleaseHdc(hDst);
            gSrc.Dispose();
        }
        #endregion
        /// <summary>
        /// A method that uses the BitBlt method to draw from a src to a dst graphics.
        /// </summary>
        public static void BitBlt(Graphics gDst, int xDst, int yDst, int Width, int Height, Graphics gSrc, int xSrc, int ySrc)
        {
            // Unlike the extension overloads, this method creates no Graphics and disposes neither
            // argument. The caller owns both.
            IntPtr hgSrc = gSrc.GetHdc();
            IntPtr hgDst = gDst.GetHdc();
            BitBlt(hgDst, xDst, yDst, Width, Height, hgSrc, xSrc, ySrc, TernaryRasterOperations.SRCCOPY);
            gSrc.ReleaseHdc(hgSrc);
            gDst.ReleaseHdc(hgDst);
        }
    }
}
