using System;
using System.Runtime.InteropServices;

namespace Renlenia.COMLocalServer.Interop
{
    /// <summary>
    /// Its two 32-bit fields in this order make it match the Win32 POINT layout.
    /// </summary>
    [ComVisible(false)]
    public struct POINT
    {
        public Int32 X;
        public Int32 Y;

        /// <summary>
        /// Initializes a new instance of the <see cref="POINT"/> struct.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public POINT(Int32 x, Int32 y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Both conversions copy X and Y unchanged, so they are lossless both ways.
        /// </summary>
        public static implicit operator System.Drawing.Point(POINT p)
        {
            return new System.Drawing.Point(p.X, p.Y);
        }

        public static implicit operator POINT(System.Drawing.Point p)
        {
            return new POINT(p.X, p.Y);
        }
    }
}
