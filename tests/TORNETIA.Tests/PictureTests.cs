/*
 * Checks the image helpers against small bitmaps with known pixels. Bands builds a 64 × 16 picture
 * of four gray bands. Raw copies a bitmap's locked pixel memory, row padding included, so expected
 * bytes can be compared directly. The tests pass images through hatching, grayscale, resizing and
 * format changes, through the packers from 8 to 4 and 1 bits, and through the command header
 * builders. They also check the bits-per-pixel field of saved BMP files, written through a file
 * dialog that a Dialogs scope answers with a path in a WorkFolder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace TORNETIA.Tests
{
    /// <summary>Picture processing, image formats and the image command headers.</summary>
    public class PictureTests
    {
        /// <summary>Four 16-pixel bands: dark, mid dark, mid light and light.</summary>
        internal static Bitmap Bands()
        {
            // Band n covers x from 16n to 16n + 15, so x / 16 picks its level. R, G and B are
            // equal, giving pure grays.
            Bitmap bitmap = new Bitmap(64, 16, PixelFormat.Format32bppArgb);
            int[] levels = { 30, 90, 140, 220 };
            for (int x = 0; x < 64; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    bitmap.SetPixel(x, y, Color.FromArgb(levels[x / 16], levels[x / 16], levels[x / 16]));
                }
            }
            return bitmap;
        }

        internal static byte[] Raw(Bitmap bitmap)
        {
            // The bitmap is locked in its own format, so the bytes keep its layout. For 32-bit
            // ARGB each pixel is stored B, G, R, A, and each row takes Stride bytes, padding
            // included.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            byte[] bytes = new byte[data.Stride * bitmap.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            // The bitmap must be unlocked before it can be drawn or locked again.
            bitmap.UnlockBits(data);
            return bytes;
        }

        [Fact]
        public void HatchingGivesEachBandItsOwnTone()
        {
            Bitmap result = new EditDataHatching().HatchingFilter(Bands());
            // Share of black inside each band, 12 x 12 pixels away from the outlined edges.
            Func<int, double> black = x0 => Enumerable.Range(x0 + 2, 12).SelectMany(x => Enumerable.Range(2, 12).Select(y => result.GetPixel(x, y)))
                .Count(c => c.GetBrightness() < 0.5f) / 144.0;
            // Expected: the darkest band all black, the lightest all white, and the two middle
            // bands one half and one eighth black.
            Assert.Equal(new[] { 1.0, 0.5, 0.125, 0.0 }, new[] { black(0), black(16), black(32), black(48) });
            // The band edges get black outlines on their darker side.
            Assert.True(result.GetPixel(31, 8).GetBrightness() < 0.5f && result.GetPixel(47, 8).GetBrightness() < 0.5f);
            // The first and last rows and the last column are hatched too: black and white only.
            Assert.All(Enumerable.Range(1, 62).SelectMany(x => new[] { result.GetPixel(x, 0), result.GetPixel(x, 15) })
                .Concat(Enumerable.Range(1, 14).Select(y => result.GetPixel(63, y))), c => Assert.True(c.R == 0 || c.R == 255, c.ToString()));
        }

        [Fact]
        public void GrayscaleSizeAndFormatConversions()
        {
            // new Bitmap(2, 1) is 32-bit ARGB, so Raw's bytes 0, 1 and 2 are the first pixel's B,
            // G and R.
            Bitmap red = new Bitmap(2, 1);
            red.SetPixel(0, 0, Color.Red);
            red.SetPixel(1, 0, Color.FromArgb(40, 200, 90));
            // For pure red the plain average is 255 / 3 = 85. The ranges leave room for rounding.
            Assert.InRange(EditDataHatching.SimpleGrayscale(red).GetPixel(0, 0).B, 84, 85);
            // With the NTSC red weight of 0.299, pure red gives about 76.2.
            Assert.InRange(EditDataHatching.NTSCWeightedAverage(red).GetPixel(0, 0).B, 75, 76);
            Assert.InRange(EditDataHatching.HDTVWeightedAverage(red).GetPixel(0, 0).B, 56, 57);
            // NTSCWeightedAverage2 must write 76 into all three colour channels of the first
            // pixel.
            Assert.Equal(new[] { 76, 76, 76 }, new[] { 0, 1, 2 }.Select(i => (int)Raw(EditDataHatching.NTSCWeightedAverage2(red))[i]));

            // The aspect ratio is kept: 100 × 200 / 300 = 66.7, truncated to 66.
            Bitmap resized = EditDataHatching.ChangeBitmapSize(new Bitmap(300, 100), 200);
            Assert.Equal(new Size(200, 66), resized.Size);
            Assert.Equal(PixelFormat.Format24bppRgb, EditDataHatching.ChangePixelFormat(red, PixelFormat.Format24bppRgb).PixelFormat);
            // The band levels 30, 90, 140 and 220 have brightness about 0.12, 0.35, 0.55 and 0.86.
            // At 16 pixels per band, each band fills two bytes of a 1-bit row.
            Bitmap mono = EditDataHatching.ChangeFormat1bppIndexed(Bands());
            Assert.Equal(PixelFormat.Format1bppIndexed, mono.PixelFormat);
            // Brightness 0.5 or more sets the bit: the light bands (bytes 4..7 of a row) only.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF }, Raw(mono).Take(8));
        }

        [Fact]
        public void EightBitGrayToFourBitBytesAndBitmap()
        {
            // Width 3 (odd), rows padded to 4 bytes.
            Bitmap gray = BitImage.MakeBitmap(3, 2, PixelFormat.Format8bppIndexed, new byte[] { 0x00, 0x35, 0xFF, 0, 0x80, 0x10, 0xF0, 0 });
            // Inverted upper nibbles, two pixels a byte, each row whole bytes with no padding.
            Assert.Equal(new byte[] { 0xFC, 0x00, 0x7E, 0x00 }, BitImage.ConvertBitmap8bppToByte4bpp(gray));
            // Traced for the bytes above: row one, 0x00 0x35 0xFF, has upper nibbles 0, 3 and F,
            // which inverted give 0xFC and then 0x00 with a zero padding nibble. Row two's 8, 1
            // and F give 0x7E and 0x00. The 4-bit bitmap keeps the nibbles uninverted (0x03 0xF0
            // and 0x81 0xF0) and pads each row to four bytes.
            Bitmap four = BitImage.ConvertBitmap8bppToBitmap4bpp(gray);
            Assert.Equal(PixelFormat.Format4bppIndexed, four.PixelFormat);
            Assert.Equal(new byte[] { 0x03, 0xF0, 0, 0, 0x81, 0xF0, 0, 0 }, Raw(four));
            // Palette entry 15 is gray F0 in every channel, so the top nibble maps back to 0xF0,
            // not 0xFF.
            Assert.Equal(Color.FromArgb(0xF0, 0xF0, 0xF0).ToArgb(), four.Palette.Entries[15].ToArgb());
        }

        [Fact]
        public void EightBitGrayToOneBitForWindowsAndForThePrinter()
        {
            // Width 10: a whole group of eight and a part group.
            byte[] row = { 0, 255, 0, 255, 0, 255, 0, 255, 127, 128, 0, 0 };
            // Each row is 12 bytes: 10 pixels plus 2 bytes of padding to reach a multiple of four.
            Bitmap gray = BitImage.MakeBitmap(10, 2, PixelFormat.Format8bppIndexed, row.Concat(row).ToArray());
            // Windows: dark pixels clear their bit, padding bits stay set, rows padded to 4 bytes.
            Assert.Equal(new byte[] { 0x55, 0x7F, 0, 0, 0x55, 0x7F, 0, 0 }, BitImage.ConvertBitmap8bppToByte1bpp(gray, true));
            // Printer: inverted, rows of whole bytes only.
            Assert.Equal(new byte[] { 0xAA, 0x80, 0xAA, 0x80 }, BitImage.ConvertBitmap8bppToByte1bpp(gray, false));
            // Traced: the first eight pixels alternate 0 and 255, giving 0101 0101 = 0x55. Then
            // 127 stays clear, 128 sets its bit and the six padding bits are set, giving 0111 1111
            // = 0x7F. The printer form inverts every bit, padding included, giving 0xAA and 0x80.
            // The 1-bit bitmap holds the Windows bits.
            Bitmap mono = BitImage.ConvertBitmap8bppToBitmap1bpp(gray);
            Assert.Equal(PixelFormat.Format1bppIndexed, mono.PixelFormat);
            Assert.Equal(new byte[] { 0x55, 0x7F }, Raw(mono).Take(2));
            // The result is a whole BMP file: "BM", then the file size at offset 2 equal to the
            // array length, and 1 bit per pixel at offset 28.
            byte[] bmp = BitImage.ConvertBitmapToByte(mono);
            Assert.Equal(new byte[] { (byte)'B', (byte)'M' }, bmp.Take(2));
            Assert.Equal(BitConverter.ToInt32(bmp, 2), bmp.Length);
            Assert.Equal(1, BitConverter.ToInt16(bmp, 28));
        }

        [Fact]
        public void CommandHeaderBytes()
        {
            Bitmap wide = new Bitmap(385, 20);
            // 385 pixels fill 49 bytes of eight bits (48 full and one part), and 20 is the height.
            Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0x01, 49, 0, 20, 0 }, new MakePrintRasterCommandHeader(wide, 1).Bytes);
            // The second argument changes byte 3: 1 gives 0x01 and 4 gives 0.
            Assert.Equal(0, new MakePrintRasterCommandHeader(wide, 4).Bytes[3]);
            // Width 5 and height 3 appear as 32-bit little-endian values at the end of the header.
            byte[] gray = new MakePrintingCommandHeader(new Bitmap(5, 3)).Bytes;
            Assert.Equal(new byte[] { 0x1D, 0x28, 0x7A }.Concat(System.Text.Encoding.ASCII.GetBytes("GrayBMP   "))
                .Concat(new byte[] { 23, 0, 0, 0, 40, 0, 4, 0, 1, 1, 5, 0, 0, 0, 3, 0, 0, 0 }), gray);
            // A key byte outside 32..126 becomes 48.
            Assert.Equal(new byte[] { 0x1D, 0x44, 0x30, 67, 48, 0x41, 48, 48, 49 }, new MakeWinBmpRegistCommandHeader(0x41, 0x7F, false).Bytes);
            // Setting the last argument makes byte 7 52 instead of 48.
            Assert.Equal(52, new MakeWinBmpRegistCommandHeader(0x41, 0x42, true).Bytes[7]);
        }

        [Fact]
        public void SaveBitmapWritesTheChosenFormatThroughItsDialog()
        {
            // Four 8-bit pixels fill a row of exactly four bytes, so there is no padding.
            Bitmap gray = BitImage.MakeBitmap(4, 2, PixelFormat.Format8bppIndexed, new byte[] { 0, 64, 128, 255, 255, 128, 64, 0 });
            using (WorkFolder work = new WorkFolder())
            {
                using (new Dialogs(dialog => Dialogs.ChooseFile(dialog, work.File("four.bmp"))))
                {
                    // A 4-bit format is written with 4 bits per pixel, while Undefined gives a
                    // 1-bit file, as the headers read back below show.
                    BitImage.SaveBitmap(gray, PixelFormat.Format4bppIndexed);
                }
                using (new Dialogs(dialog => Dialogs.ChooseFile(dialog, work.File("one.bmp"))))
                {
                    BitImage.SaveBitmap(gray, PixelFormat.Undefined);
                }
                Assert.Equal(4, BitConverter.ToInt16(File.ReadAllBytes(work.File("four.bmp")), 28));
                Assert.Equal(1, BitConverter.ToInt16(File.ReadAllBytes(work.File("one.bmp")), 28));
            }
        }
    }
}
