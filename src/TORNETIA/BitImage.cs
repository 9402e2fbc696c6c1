/*
 * Converts 8-bit indexed bitmaps into packed 4-bit or 1-bit pixel data, rebuilds bitmaps from such
 * data and saves them as BMP files. Each converter locks the source as 8bpp indexed, copies every
 * row including its stride padding into a managed buffer, unlocks at once, then walks that buffer
 * row by row, advancing by the source stride. MakeBitmap turns a packed array back into a Bitmap,
 * giving 4bpp and 8bpp images a grey palette. SaveBitmap picks the 4-bit or 1-bit path, asks the
 * user for a file name and writes the converted copy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TORNETIA
{
    public class BitImage
    {
        /// <summary>
        /// Keeps only the high nibble of each source index and inverts it, packing two pixels per
        /// byte with even x in the high nibble; rows are padded only to a whole byte. Example:
        /// indices 0x3A and 0x1F become 0x30 and 0x10, inverted to 0xC0 and 0xE0, giving the byte
        /// 0xCE.
        /// </summary>
        public static byte[] ConvertBitmap8bppToByte4bpp(Bitmap bitmap)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;

            Rectangle rt = new Rectangle(0, 0, w, h);
            BitmapData data = bitmap.LockBits(rt, ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            //	Blit to buffer
            IntPtr _ptr = data.Scan0;
            int bitSize = data.Stride * h;
            byte[] buffer = new byte[bitSize];
            Marshal.Copy(_ptr, buffer, 0, bitSize);

            bitmap.UnlockBits(data);

            //	Create Image
            byte[] imgByte4 = new byte[((w + 1) / 2) * h];

            int idx = 0, y = 0, s_idx = 0;

            while (y < h)
            {
                for (int x = 0; x < w; x++)
                {
                    byte p8 = buffer[s_idx + x];
                    p8 = (byte)(0xF0 & p8);

                    if (x % 2 == 0)
                    {
                        imgByte4[idx] = (byte)(0xF0 - p8);
                    }
                    else
                    {
                        imgByte4[idx] |= (byte)((0xF0 - p8) >> 4);
                        idx++;
                    }
                }
                // With an odd width the last byte of a row holds only a high nibble, so idx moves
                // on to start the next row fresh; for w=5, idx reaches 2 inside the loop and 3
                // here, matching (5+1)/2.
                if (1 == w % 2)
                    idx++;
                y++;
                s_idx += data.Stride;
            }
            return imgByte4;
        }

        /// <summary>
        /// Packs pixels like the byte version but without inversion, and pads each row to a 4-byte
        /// boundary so the data can fill a 4bpp bitmap row by row.
        /// </summary>
        public static Bitmap ConvertBitmap8bppToBitmap4bpp(Bitmap bitmap8bpp)
        {
            int w = bitmap8bpp.Width;
            int h = bitmap8bpp.Height;

            Rectangle rt = new Rectangle(0, 0, w, h);
            BitmapData data8bpp = bitmap8bpp.LockBits(rt, ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            //	Blit to buffer
            IntPtr _ptr = data8bpp.Scan0;
            int bit8Size = data8bpp.Stride * h;
            byte[] buffer8 = new byte[bit8Size];
            Marshal.Copy(_ptr, buffer8, 0, bit8Size);

            bitmap8bpp.UnlockBits(data8bpp);

            //create image
            int bitsPerPixel = 4;
            // Rounds the row's bit count up to 32 bits; for w=5 that is (20+31)/32*4 = 4 bytes, of
            // which 3 hold pixels.
            int stride = ((w * bitsPerPixel + 31) / 32) * 4;
            byte[] img4bpp = new byte[stride * h];

            int y = 0, s_idx = 0, idx = 0;
            while (y < h)
            {
                int rowByte = 0;
                for (int x = 0; x < w; x++)
                {
                    byte p8 = buffer8[s_idx + x];
                    p8 = (byte)(0xF0 & p8);

                    if (x % 2 == 0)
                    {
                        img4bpp[idx + rowByte] = p8;
                    }
                    else
                    {
                        img4bpp[idx + rowByte] |= (byte)(p8 >> 4);
                        rowByte++;
                    }
                }

                y++;
                s_idx += data8bpp.Stride;
                idx += stride;
            }
            // MakeBitmap copies the array only if its length equals the new bitmap's Stride times
            // height; otherwise the image is returned without this pixel data.
            return MakeBitmap(w, h, PixelFormat.Format4bppIndexed, img4bpp);
        }

        public static Bitmap ConvertBitmap8bppToBitmap1bpp(Bitmap bitmap8bpp)
        {
            byte[] imageData = ConvertBitmap8bppToByte1bpp(bitmap8bpp, true);

            return MakeBitmap(bitmap8bpp.Width, bitmap8bpp.Height, PixelFormat.Format1bppIndexed, imageData);
        }

        /// <summary>
        /// Thresholds each index at 127 and packs eight pixels per byte, the leftmost pixel in bit
        /// 7; a dark pixel clears its bit from an all-ones byte. With typeWindows rows are padded
        /// to 4 bytes; without it rows are byte-packed and every bit is inverted, so dark pixels
        /// become 1.
        /// </summary>
        public static byte[] ConvertBitmap8bppToByte1bpp(Bitmap bitmap8bpp, bool typeWindows)
        {
            byte[] bitMask = new byte[] { 0x7F, 0xBF, 0xDF, 0xEF, 0xF7, 0xFB, 0xFD, 0xFE };

            int w = bitmap8bpp.Width;
            int h = bitmap8bpp.Height;
            int thr = 127;

            Rectangle rt = new Rectangle(0, 0, w, h);
            BitmapData data8bpp = bitmap8bpp.LockBits(rt, ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            //	Blit to buffer
            IntPtr _ptr = data8bpp.Scan0;
            int bit8Size = data8bpp.Stride * h;
            byte[] buffer8 = new byte[bit8Size];
            Marshal.Copy(_ptr, buffer8, 0, bit8Size);

            bitmap8bpp.UnlockBits(data8bpp);

            //create image
            Int32 ww = ((w + 7) / 8);
            // For w=10, ww is 2 bytes of pixels and baseStride is (10+31)/32*4 = 4, leaving 2
            // padding bytes per row.
            Int32 baseStride = ((w + 31) / 32) * 4;
            if (typeWindows == false)
                baseStride = ww;

            byte[] buffer = new byte[baseStride * h];

            int idx = 0, y = 0, idx8 = 0;
            while (y < h)
            {
                for (int x = 0; x < w; x += 8)
                {
                    byte d = 0xFF;
                    for (int xx = 0; xx < 8; xx++)
                    {
                        // Positions past the width in the last byte of a row are never cleared, so
                        // they stay 1 (0 after inversion).
                        if (((x + xx) < w) && (buffer8[idx8 + x + xx] <= thr))
                        {
                            d &= bitMask[xx];
                        }
                    }
                    if (typeWindows == false)
                    { // inversion on GC
                        d = (byte)(0xFF - d);
                    }
                    buffer[idx++] = d;
                }
                // Skips the padding bytes, which stay zero; without typeWindows this adds nothing.
                idx += baseStride - ww;
                y++;
                idx8 += data8bpp.Stride;
            }

            // The bitmap built here is released at once; only the byte array is returned.
            MakeBitmap(w, h, PixelFormat.Format1bppIndexed, buffer).Dispose();
            return buffer;
        }

        /// <summary>
        /// Returns a whole BMP file, headers included, not raw pixel rows.
        /// </summary>
        public static byte[] ConvertBitmapToByte(Bitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Bmp);
            return stream.ToArray();
        }

        /// <summary>
        /// Only the 4bpp and 8bpp cases set a palette; any other format keeps the palette the new
        /// bitmap is created with.
        /// </summary>
        public static Bitmap MakeBitmap(int width, int height, PixelFormat pixelFormat, byte[] imageData)
        {
            Rectangle rt = new Rectangle(0, 0, width, height);
            //New Image
            Bitmap bitmap = new Bitmap(width, height, pixelFormat);
            BitmapData data = bitmap.LockBits(rt, ImageLockMode.ReadWrite, pixelFormat);

            switch (pixelFormat)
            {
                case PixelFormat.Format4bppIndexed:
                    //4bit GREY configration
                    ColorPalette palette4bpp = bitmap.Palette;
                    for (int idx = 0; idx < palette4bpp.Entries.Length; idx++)
                    {
                        // Entry idx gets grey idx*16, so the 16 levels run from 0 to 240.
                        byte col = (byte)(idx << 4);
                        palette4bpp.Entries[idx] = Color.FromArgb(col, col, col);
                    }
                    bitmap.Palette = palette4bpp;
                    break;
                case PixelFormat.Format8bppIndexed:
                    //8bit GREY configration
                    ColorPalette palette8bpp = bitmap.Palette;
                    for (int idx = 0; idx < palette8bpp.Entries.Length; idx++)
                    {
                        palette8bpp.Entries[idx] = Color.FromArgb(idx, idx, idx);
                    }
                    bitmap.Palette = palette8bpp;
                    break;
            }

            //	Blit to Image
            IntPtr ptr = data.Scan0;
            int bitSize = data.Stride * height;

            // A size mismatch is ignored silently: no exception, and the pixels remain as created.
            if (bitSize == imageData.Length)
            {
                Marshal.Copy(imageData, 0, ptr, bitSize);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Expects an 8bpp indexed source, as both conversions lock it that way. Undefined falls
        /// back to 1-bit; a null bitmap or any format other than 1-bit or 4-bit returns without
        /// saving.
        /// </summary>
        public static void SaveBitmap(Bitmap bitmap, PixelFormat pixelFormat)
        {
            if (PixelFormat.Undefined == pixelFormat)
                pixelFormat = PixelFormat.Format1bppIndexed;

            if (bitmap == null || ((PixelFormat.Format1bppIndexed != pixelFormat) && (PixelFormat.Format4bppIndexed != pixelFormat)))
                return;

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = "bmp";
            sfd.RestoreDirectory = true;
            if (pixelFormat == PixelFormat.Format4bppIndexed)
            {
                sfd.Filter = "4-bit Gray Bitmap (*.bmp)|*.bmp";
                // From here bitmap refers to the converted copy, which the finally block disposes;
                // the caller's bitmap is left undisposed.
                bitmap = ConvertBitmap8bppToBitmap4bpp(bitmap);
            }
            else
            {
                sfd.Filter = "1-bit Monochrome Bitmap (*.bmp)|*.bmp";
                bitmap = BitImage.ConvertBitmap8bppToBitmap1bpp(bitmap);
            }

            // The dialog and the converted bitmap are released even when the save throws.
            try
            {
                // Cancelling the dialog saves nothing but still disposes the dialog and the copy.
                if (DialogResult.OK == sfd.ShowDialog())
                {
                    string path = sfd.FileName;
                    bitmap.Save(path, ImageFormat.Bmp);
                }
            }
            finally
            {
                sfd.Dispose();
                bitmap.Dispose();
            }
        }
    }
}
