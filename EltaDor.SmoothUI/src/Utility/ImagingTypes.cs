/*
 * Managed declarations for the Windows CE Imaging COM API: structures it fills, three interfaces
 * bound by their interface IDs, and the enumerations their methods take. Methods appear in native
 * slot order because COM calls go by position in the method table, not by name. Each is marked
 * PreserveSig, so it returns the native HRESULT as a UInt32 instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace EltaDor.SmoothUI.Utility
{
    #region "Win Structures"
    /// <summary>
    /// Sequential layout keeps the fields in declaration order so the native structure maps onto
    /// them directly; the four GuidPart fields together fill 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageInfo
    {
        public uint GuidPart1;
        public uint GuidPart2;
        public uint GuidPart3;
        public uint GuidPart4;

        public PixelFormatID pixelFormat;

        public Int32 Width;
        public Int32 Height;
        public uint TileWidth;
        public uint TileHeight;

        public double Xdpi;
        public double Ydpi;

        public uint Flags;
    }

    /// <summary>
    /// Describes pixels locked by IBitmapImage.LockBits: Scan0 points at the first row and Stride
    /// is the byte distance between rows. The same structure is handed back to UnlockBits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapData
    {
        public uint Width;
        public uint Height;
        public Int32 Stride;
        public PixelFormatID PixelFormat;
        public IntPtr Scan0;
        public IntPtr Reserved;
    }

    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    // This interface definition is volontarly limited to the useful items only 
    // Please refer to Imaging.h for the complete interface definition
    public interface IImage
    {
        [PreserveSig]
        UInt32 GetPhysicalDimension(out Size size);

        [PreserveSig]
        UInt32 GetImageInfo(out ImageInfo info);

        [PreserveSig]
        UInt32 SetImageFlags(UInt32 flags);

        [PreserveSig]
        UInt32 Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);

        [PreserveSig]
        UInt32 PushIntoSink();

        /// <summary>
        /// Returns a scaled copy as a new IImage through the out parameter.
        /// </summary>
        [PreserveSig]
        UInt32 GetThumbnail(UInt32 thumbWidth, UInt32 thumbHeight, out IImage thumbImage);
    }

    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
    // This interface definition is volontarly limited to the useful items only 
    // Please refer to Imaging.h for the complete interface definition
    public interface IBitmapImage
    {
        [PreserveSig]
        UInt32 GetSize(out Size size);

        [PreserveSig]
        UInt32 GetPixelFormatID(out PixelFormatID pixelFormat);

        /// <summary>
        /// Locks a rectangle in the requested pixel format and fills lockedBitmapData; every
        /// successful lock needs a matching UnlockBits with that structure.
        /// </summary>
        [PreserveSig]
        UInt32 LockBits(ref Rectangle rect, UInt32 flags, PixelFormatID pixelFormat, out BitmapData lockedBitmapData);

        [PreserveSig]
        UInt32 UnlockBits(ref BitmapData lockedBitmapData);

        [PreserveSig]
        UInt32 GetPalette();

        [PreserveSig]
        UInt32 SetPalette();
    }

    [ComVisible(true)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E")]
    // Limited, like IImage, to the slots up to the one in use, in the native order
    public interface IImagingFactory
    {
        [PreserveSig]
        UInt32 CreateImageFromStream();

        [PreserveSig]
        UInt32 CreateImageFromFile([MarshalAs(UnmanagedType.LPWStr)] string filename, out IImage image);

        /// <summary>
        /// Decodes an image from size bytes of buffer; disposalFlag tells the factory how, if at
        /// all, to free that buffer.
        /// </summary>
        [PreserveSig]
        UInt32 CreateImageFromBuffer(byte[] buffer, UInt32 size, BufferDisposalFlag disposalFlag, out IImage image);
    }

    /// <summary>
    /// How the factory releases a caller's buffer; BufferDisposalFlagNone leaves it to the caller.
    /// </summary>
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone = 0,
        BufferDisposalFlagGlobalFree,
        BufferDisposalFlagCoTaskMemFree,
        BufferDisposalFlagUnmapView
    }

    public enum InterpolationHint
    {
        InterpolationHintDefault = 0,
        InterpolationHintNearestNeighbor,
        InterpolationHintBilinear,
        InterpolationHintAveraging,
        InterpolationHintBicubic
    }

    /// <summary>
    /// Each format code combines an index in the low byte, bits per pixel times 256 in the next
    /// byte, and the flag bits above. PixelFormat32bppARGB is 10 | 0x2000 | Alpha | GDI |
    /// Canonical, which is 0x26200A.
    /// </summary>
    public enum PixelFormatID
    {
        PixelFormatIndexed = 0x00010000,
        PixelFormatGDI = 0x00020000,
        PixelFormatAlpha = 0x00040000,    // Has an alpha component
        PixelFormatPAlpha = 0x00080000,   // Pre-multiplied alpha
        PixelFormatExtended = 0x00100000,   // Extended color 16 bits/channel
        PixelFormatCanonical = 0x00200000,

        /// <summary>
        /// Two names for 0, meaning no particular format.
        /// </summary>
        PixelFormatUndefined = 0,
        PixelFormatDontCare = 0,

        PixelFormat1bppIndexed = (1 | (1 * 256) | PixelFormatIndexed | PixelFormatGDI),
        PixelFormat4bppIndexed = (2 | (4 * 256) | PixelFormatIndexed | PixelFormatGDI),
        PixelFormat8bppIndexed = (3 | (8 * 256) | PixelFormatIndexed | PixelFormatGDI),

        PixelFormat16bppRGB555 = (5 | (16 * 256) | PixelFormatGDI),
        PixelFormat16bppRGB565 = (6 | (16 * 256) | PixelFormatGDI),
        PixelFormat16bppARGB1555 = (7 | (16 * 256) | PixelFormatAlpha | PixelFormatGDI),

        PixelFormat24bppRGB = (8 | (24 * 256) | PixelFormatGDI),
        PixelFormat32bppRGB = (9 | (32 * 256) | PixelFormatGDI),
        PixelFormat32bppARGB = (10 | (32 * 256) | PixelFormatAlpha | PixelFormatGDI | PixelFormatCanonical),
        PixelFormat32bppPARGB = (11 | (32 * 256) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatGDI),

        PixelFormat48bppRGB = (12 | (48 * 256) | PixelFormatExtended),
        PixelFormat64bppARGB = (13 | (64 * 256) | PixelFormatAlpha | PixelFormatCanonical | PixelFormatExtended),
        PixelFormat64bppPARGB = (14 | (64 * 256) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatExtended),
        /// <summary>
        /// One more than the highest index used above, 14.
        /// </summary>
        PixelFormatMax = 15
    }
    #endregion
}
