/*
 * Builds the 10-byte header of an image registration command from two key bytes and a 16-colour
 * flag. The constructor first loads fixed defaults into a packed struct. It then replaces the key
 * bytes with validated arguments and picks the bit-count byte from the flag. Finally it copies the
 * struct through unmanaged memory into Bytes, which callers read after construction.
 */
using System;
using System.Runtime.InteropServices;

namespace TORNETIA
{
    /// <summary>
    /// GS ( D Fn=66 無効なコマンドの為
    /// </summary>
    class MakeWinBmpRegistCommandHeader
    {
        /// <summary>
        /// Pack = 1 gives 3 command bytes plus seven single-byte fields, 10 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WINBMPCOMMAND_HEADER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] GS;
            public byte fn;
            public byte a;
            public byte KeyCode1;
            public byte KeyCode2;
            public byte Bitcount;
            public byte Color;      // CPP付属Printerで画像登録は必ず16色固定
            // カラーパレットデータはCPPPrinter内部にセット済み(16色)
        };

        public WINBMPCOMMAND_HEADER Header = new WINBMPCOMMAND_HEADER();
        public byte[] Bytes;

        private readonly byte[] WinBmpCommand_GS = { 0x1D, 0x44, 0x30 };    // OK
        private readonly byte WinBmpCommand_fn67 = 67;
        private readonly byte WinBmpCommand_fn83 = 83;
        private readonly byte WinBmpCommand_a = 48;      // 48 fix
        private readonly byte WinBmpCommand_KeyCode1 = 0x4C;             // "L"
        private readonly byte WinBmpCommand_KeyCode2 = 49;                 // OK
        private readonly byte WinBmpCommand_Bitcount1 = 48;              // OK
        private readonly byte WinBmpCommand_Bitcount4 = 52;              // OK
        private readonly byte WinBmpCommand_Color = 49;                  // OK always(16 color)


        public MakeWinBmpRegistCommandHeader(byte keyCode1, byte keyCode2, bool color16)
        {
            int size = Marshal.SizeOf(typeof(WINBMPCOMMAND_HEADER));

            Header.GS = WinBmpCommand_GS;
            // fn is always 67 here.
            Header.fn = WinBmpCommand_fn67;
            Header.a = WinBmpCommand_a;
            // Both key defaults are overwritten below by the checked arguments.
            Header.KeyCode1 = WinBmpCommand_KeyCode1;
            Header.KeyCode2 = WinBmpCommand_KeyCode2;
            Header.Bitcount = WinBmpCommand_Bitcount4;
            Header.Color = WinBmpCommand_Color;

            // Key codes outside the printable ASCII range 32–126 fall back to 48; for example,
            // keyCode1 = 10 becomes 48, while 65 is kept.
            if (keyCode1 < 32 || keyCode1 > 126)
            {
                keyCode1 = 48;
            }
            Header.KeyCode1 = keyCode1;

            if (keyCode2 < 32 || keyCode2 > 126)
            {
                keyCode2 = 48;
            }
            Header.KeyCode2 = keyCode2;

            // true selects the 4-bit value 52 and false the 1-bit value 48, while Color stays 49
            // in both cases.
            if (color16)
            {
                Header.Bitcount = WinBmpCommand_Bitcount4;
            }
            else
            {
                Header.Bitcount = WinBmpCommand_Bitcount1;
            }

            IntPtr intPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(Header, intPtr, false);
            Bytes = new byte[size];
            Marshal.Copy(intPtr, Bytes, 0, size);
            Marshal.FreeHGlobal(intPtr);
        }
    }
}
