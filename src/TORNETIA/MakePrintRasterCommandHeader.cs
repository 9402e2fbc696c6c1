/*
 * Builds the fixed-size header bytes of a GS v 0 raster command from a bitmap's size and a mode
 * byte. The constructor fills a packed struct with the command bytes, mode, width in bytes and
 * height in rows. It then copies that struct through unmanaged memory into Bytes, which callers
 * read once the object is built.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace TORNETIA
{
    /// <summary>
    /// GS v 0 ヘッダ部作成クラス
    /// </summary>
    class MakePrintRasterCommandHeader
    {
        /// <summary>
        /// Pack = 1 leaves no padding, so the header is 3 + 1 + 2 + 2 = 8 bytes, and the ushort
        /// fields are written in native byte order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PRINTRASTERCOMMAND_HEADER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] GS;
            public byte m;
            public ushort XByteCount;
            public ushort YByteCount;
        };

        // Class Variables
        public PRINTRASTERCOMMAND_HEADER Header = new PRINTRASTERCOMMAND_HEADER();
        public byte[] Bytes;

        // CPP Variables
        private readonly byte[] PrintRasterCommand_GS = { 0x1D, 0x76, 0x30 };    // OK

        public MakePrintRasterCommandHeader(Bitmap bitmap8bpp, byte magnification)
        {
            int size = Marshal.SizeOf(typeof(PRINTRASTERCOMMAND_HEADER));

            Header.GS = PrintRasterCommand_GS;
            Header.m = 0;
            Header.XByteCount = 0;
            Header.YByteCount = 0;

            // Any other value leaves m at 0; for example, 5 gives m = 0, while 49 is kept.
            if ((magnification >= 0 && magnification <= 3) || (magnification >= 48 && magnification <= 51))
            {
                Header.m = magnification;
            }
            // Rounds the width up to whole bytes at 8 pixels per byte; for example, width 100
            // gives (100 + 7) / 8 = 13.
            Header.XByteCount = ((ushort)((bitmap8bpp.Width + 7) / 8));
            Header.YByteCount = ((ushort)bitmap8bpp.Height);

            // Set Struct to Bytes
            IntPtr intPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(Header, intPtr, false);
            Bytes = new byte[size];
            Marshal.Copy(intPtr, Bytes, 0, size);
            Marshal.FreeHGlobal(intPtr);
        }
    }
}
