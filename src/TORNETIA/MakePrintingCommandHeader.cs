/*
 * Builds the header bytes of an image print command from a bitmap's width and height. The
 * constructor fills a packed struct with fixed command, kind, bit-count and XL/YL bytes. It then
 * computes the data size from the image dimensions and stores the pixel width and height. Finally
 * it copies the struct through unmanaged memory into Bytes for callers to read after construction.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TORNETIA
{
    /// <summary>
    /// GS( P Fn=48 ヘッダ部作成クラス
    /// </summary>
    public class MakePrintingCommandHeader
    {
        /// <summary>
        /// With Pack = 1 the fields sit back to back, giving 3 + 10 + 4 + 2 + 2 + 1 + 1 + 4 + 4 =
        /// 31 bytes, with multi-byte fields in native byte order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PRINTCOMMAND_HEADER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] GS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] Kind;
            public uint Size;
            public ushort Height;
            public ushort Bitcount;
            public byte XL;
            public byte YL;
            public uint XPixel;
            public uint YPixel;
        };

        // Class Variables
        public PRINTCOMMAND_HEADER Header = new PRINTCOMMAND_HEADER();
        public byte[] Bytes;

        // C# Bmp/Png2Printコマンドヘッダ部単体作成。

        // CPP Variables
        private readonly byte[] PrintCommand_GSz = { 0x1D, 0x28, 0x7A };    // OK
        private readonly byte[] PrintCommand_Kind = { 0x47, 0x72, 0x61, 0x79, 0x42, 0x4D, 0x50, 0x20, 0x20, 0x20 };  // OK

        // Field0002
        private readonly uint PrintCommand_Size;
        /// <summary>
        /// Header.Height takes this fixed 40, not the bitmap height; the real height goes into
        /// YPixel.
        /// </summary>
        private readonly ushort PrintCommand_Height = 40;   // Bmp.Height。変な数値でもCPPは動作した.。 
        private readonly ushort PrintCommand_BitCount = 4;  // OK 固定 FieldC
        private readonly byte PrintCommand_XL = 1;          // OK 固定 Field10
        private readonly byte PrintCommand_YL = 1;          // OK 固定 Field11
        private readonly uint PrintCommand_XPixel;          // Bmp.Width
        private readonly uint PrintCommand_YPixel;          // Bmp.Height

        public MakePrintingCommandHeader(Bitmap bitmap)
        {
            // PRINTCOMMAND_HEADER構造体のサイズを取得
            int size = Marshal.SizeOf(typeof(PRINTCOMMAND_HEADER));
            int height = bitmap.Height;
            int width = bitmap.Width;

            // Set Data
            Header.GS = PrintCommand_GSz;
            Header.Kind = PrintCommand_Kind;
            // These three readonly fields have no initializer and are never set in the
            // constructor, so they copy 0 here; the values computed further down replace them.
            Header.Size = PrintCommand_Size;
            Header.Height = PrintCommand_Height;
            Header.Bitcount = PrintCommand_BitCount;
            Header.XL = PrintCommand_XL;
            Header.YL = PrintCommand_YL;
            Header.XPixel = PrintCommand_XPixel;
            Header.YPixel = PrintCommand_YPixel;

            // Exec convert
            int imageSize = (width + 1) / 2 * height;
            // Size is the image byte count plus 14; the 2040-byte example gives 2054.
            int argSize = 14 + imageSize;

            Header.Size = (uint)argSize;
            Header.XPixel = (uint)width;
            Header.YPixel = (uint)height;

            // Set Struct to Bytes
            IntPtr intPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(Header, intPtr, false);
            Bytes = new byte[size];
            Marshal.Copy(intPtr, Bytes, 0, size);
            Marshal.FreeHGlobal(intPtr);
        }
    }
}
