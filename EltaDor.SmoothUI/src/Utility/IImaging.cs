using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Reflection;
using System.Drawing;

namespace EltaDor.SmoothUI.Utility
{
    /// <summary>
    /// For managing Windows CE IImages
    /// </summary>
    public static class IImaging
    {
        /// <summary>
        /// Created on first access to Factory and then kept for the life of the process. No lock is
        /// taken, so two threads racing on first access may each create one.
        /// </summary>
        private static IImagingFactory factory = null;
        /// <summary>
        /// Gets an IImagingFactory for converting Bitmap/Image to IImage and vice versa. It implements Singleton Design Patterns
        /// </summary>
        public static IImagingFactory Factory
        {
            get
            {
                if (factory == null)
                {
                    Guid CLSID_ImagingFactory = new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E");
                    // Creates the COM imaging factory from its class id. This fails if that class
                    // is not registered on the device.
                    factory = (IImagingFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ImagingFactory));
                }
                return factory;
            }
        }
        /// <summary>
        /// Gets an IImage from the named resource from the Resources
        /// </summary>
        internal static IImage GetIImageFromResources(string imageName)
        {
            // Names are relative to the library's Resources folder, so "Alert_QVGA.png" becomes
            // "EltaDor.SmoothUI.Resources.Alert_QVGA.png".
            return GetIImageFromResources(Assembly.GetExecutingAssembly(), "EltaDor.SmoothUI.Resources." + imageName);
        }
        /// <summary>
        /// Gets an IImage from the named resource from a given Assembly
        /// </summary>
        public static IImage GetIImageFromResources(Assembly assembly, string fullResourceName)
        {
            // The resource must exist. It is copied into a MemoryStream, whatever kind of stream
            // the runtime hands back.
            var memoryStream = new System.IO.MemoryStream();
            assembly.GetManifestResourceStream(fullResourceName).CopyTo(memoryStream);
            // GetBuffer returns the backing array, which can be longer than the data. That is why
            // Length is passed separately.
            byte[] rawStream = memoryStream.GetBuffer();
            uint length = (uint)memoryStream.Length;

            IImage iimg;
            // With BufferDisposalFlagNone the factory does not free the buffer; the managed array
            // stays with the garbage collector.
            Factory.CreateImageFromBuffer(rawStream, length, BufferDisposalFlag.BufferDisposalFlagNone, out iimg);
            return iimg;
        }
        /// <summary>
        /// Gets a Bitmap from a resource name
        /// </summary>
        public static Bitmap GetBitmapFromResources(string fullResourceName)
        {
            // Looks in the assembly that called this method, not in this library.
            Assembly assembly = Assembly.GetCallingAssembly();
            Bitmap bmp = null;
            try
            {
                using (System.IO.Stream resourceStream = assembly.GetManifestResourceStream(fullResourceName))
                    bmp = new Bitmap(resourceStream);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing resource, surfaces as ArgumentException. Only
                // the message of the original exception is kept, not the exception itself.
                throw new ArgumentException("The ResourceName was not found, " + ex.Message);
            }
            return bmp;
        }

        /// <summary>
        /// An extension method to Graphics that draws an IImage with its bounds starting at (0,0).
        /// </summary>
        public static void DrawIImage(this Graphics g, IImage iimage)
        {
            DrawIImage(g, iimage, 0, 0);
        }

        /// <summary>
        /// An extension method to Graphics that draws an IImage with its bounds starting at (X,Y).
        /// </summary>
        public static void DrawIImage(this Graphics g, IImage iimage, int X, int Y)
        {
            // Any exception while drawing is swallowed, and the image is simply not drawn. The HDC
            // is released whatever Draw does.
            try
            {
                ImageInfo ii;
                iimage.GetImageInfo(out ii);

                IntPtr hdc = g.GetHdc();
                try
                {
                    Rectangle rect = new Rectangle(X, Y, X + ii.Width, Y + ii.Height);
                    iimage.Draw(hdc, ref rect, IntPtr.Zero);
                }
                finally
                {
                    g.ReleaseHdc(hdc);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Gets an IImage info
        /// </summary>
        public static ImageInfo GetIImageInfo(IImage img)
        {
            ImageInfo info;
            img.GetImageInfo(out info);
            return info;
        }
    }
}
