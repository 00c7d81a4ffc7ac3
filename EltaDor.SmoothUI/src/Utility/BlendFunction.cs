/*
 * Holds four byte blend fields in declared order. The constructor takes the operation, flags and
 * alpha format, and always sets the source constant alpha to 100.
 */
using System.Drawing.Imaging;

namespace EltaDor.SmoothUI.Utility
{
    internal struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
        public BlendFunction(byte BlendOp, byte BlendFlags, byte AlphaFormat)
        {
            this.BlendOp = BlendOp;
            this.BlendFlags = BlendFlags;
            this.SourceConstantAlpha = 100;
            this.AlphaFormat = AlphaFormat;
        }

    }
}
