/*
 * Turns a bitmap into a layered image of solid black, solid white and two tiled screentone
 * patterns, with dark edge pixels stamped on top. HatchingFilter copies the input and runs
 * BinarizedFilter and two PosterizeFilter passes on that copy. It then makes each result
 * transparent at a marker color and stacks them over the tiled tones in OverlayBitmap5. The tiled
 * tones live in two instance fields that persist between calls and are rebuilt when the input size
 * changes. The static helpers convert to gray, tile a pattern, change the pixel format and resize,
 * and each returns a new bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using TORNETIA.Properties;

namespace TORNETIA
{
    /// <summary>
    /// Instance state is limited to the default filter parameters and the two cached tone tiles;
    /// every other method works on local copies or is static.
    /// </summary>
    class EditDataHatching
    {
        /// <summary>
        /// Default for how many levels darker than its blurred neighbourhood a pixel must be before
        /// BinarizedFilter turns it black.
        /// </summary>
        private const int THRESHOLD_DELTA = 5;
        /// <summary>
        /// Default level below which both posterize passes output solid black.
        /// </summary>
        private const int BLACK_THRESHOLD = 72;
        /// <summary>
        /// Default level at or above which the first posterize pass outputs white; the second pass
        /// uses iGrayThreshold instead.
        /// </summary>
        private const int WHITE_THRESHOLD = 160;
        /// <summary>
        /// Mid-tone values written by the two posterize passes and then made transparent, so they
        /// mark where a screentone shows through. If one equals 0 or 255, the solid black or white
        /// pixels would vanish too.
        /// </summary>
        private const byte GRAY_DATA1 = 64;
        private const byte GRAY_DATA2 = 128;

        private int iThresholdDelta = THRESHOLD_DELTA;
        private int iBlackThreshold = BLACK_THRESHOLD;
        private int iWhiteThreshold = WHITE_THRESHOLD;
        /// <summary>
        /// Midpoint between the white and black defaults: 160 - (160 - 72) / 2 = 160 - 44 = 116,
        /// the upper bound of the darker tone band.
        /// </summary>
        private int iGrayThreshold = WHITE_THRESHOLD - (WHITE_THRESHOLD - BLACK_THRESHOLD) / 2;
        private byte bGrayData1 = GRAY_DATA1;
        private byte bGrayData2 = GRAY_DATA2;

        /// <summary>
        /// Tiled screentone layers sized to the last input; this instance owns them and disposes
        /// them when they are replaced.
        /// </summary>
        private Bitmap m_screentone1Bitmap = null;
        private Bitmap m_screentone2Bitmap = null;

        /// <summary>
        /// Runs the full pipeline with the instance defaults: delta 5, thresholds 72, 160 and 116,
        /// markers 64 and 128.
        /// </summary>
        public Bitmap HatchingFilter(Bitmap bitmap)
        {
            return HatchingFilter(bitmap, iThresholdDelta, iBlackThreshold, iWhiteThreshold, iGrayThreshold, bGrayData1, bGrayData2);
        }

        /// <summary>
        /// Same pipeline with caller thresholds, but with the default marker grays.
        /// </summary>
        public Bitmap HatchingFilter(Bitmap bitmap, int delta, int blackThreshold, int whiteThreshold, int grayThreshold)
        {
            return HatchingFilter(bitmap, delta, blackThreshold, whiteThreshold, grayThreshold, bGrayData1, bGrayData2);
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose; the input is not modified, and null
        /// is passed back as is. With the defaults, a pixel whose first byte is below 72 ends
        /// black, 72 to 115 gets screentone1 over screentone2, 116 to 159 gets screentone1 over
        /// white, and 160 or more stays white. BinarizedFilter's black edge pixels go on top.
        /// </summary>
        public Bitmap HatchingFilter(Bitmap bitmap, int delta, int blackThreshold, int whiteThreshold, int grayThreshold, byte grayData1, byte grayData2)
        {
            if (bitmap == null) return bitmap;

            // The tiled tone bitmaps are cached and rebuilt only when the input size changes, so
            // repeated calls on same-sized frames skip the tiling. The old tiles and the fetched
            // patterns are released.
            if (m_screentone1Bitmap == null || bitmap.Width != m_screentone1Bitmap.Width || bitmap.Height != m_screentone1Bitmap.Height)
            {
                // Both caches are created and replaced together, so checking only the first is
                // enough.
                if (m_screentone1Bitmap != null)
                {
                    m_screentone1Bitmap.Dispose();
                    m_screentone2Bitmap.Dispose();
                }
                using (Bitmap pattern1 = Resources.screentone1, pattern2 = Resources.screentone2)
                {
                    m_screentone1Bitmap = getTiledBitmap(pattern1, bitmap.Width, bitmap.Height);
                    m_screentone2Bitmap = getTiledBitmap(pattern2, bitmap.Width, bitmap.Height);
                }
            }

            // new Bitmap(Image) redraws the input as 32-bit ARGB, the four-bytes-per-pixel layout
            // the filters index into. Each filter copies it again, so srcBitmap stays unchanged
            // for all three passes.
            Bitmap srcBitmap = new Bitmap(bitmap);
            Bitmap binBitmap = BinarizedFilter(srcBitmap, delta);
            // Turning white transparent leaves only the black edge pixels to be stamped on top of
            // the stack.
            binBitmap.MakeTransparent(Color.FromArgb(255, 255, 255));
            // Three-level pass: black below blackThreshold, white at or above whiteThreshold,
            // grayData1 between them. The next line makes grayData1 transparent so screentone1
            // shows through that band.
            Bitmap posBitmap1 = PosterizeFilter(srcBitmap, blackThreshold, whiteThreshold, grayData1);
            posBitmap1.MakeTransparent(Color.FromArgb(grayData1, grayData1, grayData1));
            // Same for the narrower dark band ending at grayThreshold; its holes let screentone2
            // show.
            Bitmap posBitmap2 = PosterizeFilter(srcBitmap, blackThreshold, grayThreshold, grayData2);
            posBitmap2.MakeTransparent(Color.FromArgb(grayData2, grayData2, grayData2));

            Bitmap resultBitmap = OverlayBitmap5(binBitmap, posBitmap1, posBitmap2, m_screentone1Bitmap, m_screentone2Bitmap);
            // Intermediates are disposed right after compositing; the cached tone tiles are kept
            // for the next call.
            srcBitmap.Dispose();
            binBitmap.Dispose();
            posBitmap1.Dispose();
            posBitmap2.Dispose();

            return resultBitmap;
        }

        /// <summary>
        /// Picks out pixels darker than a 3x3 blurred version of their surroundings. A pixel
        /// becomes black (0) when source minus blur is -delta or less and white (255) otherwise.
        /// Only the first byte of each 4-byte pixel is read; the result goes into the first three
        /// bytes and alpha keeps its copied value. Works on, and returns, a new copy of srcBitmap.
        /// </summary>
        public Bitmap BinarizedFilter(Bitmap srcBitmap, int delta)
        {
            Bitmap bitmap = new Bitmap(srcBitmap);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData srcBitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);

            IntPtr srcPtr = srcBitmapData.Scan0;
            int bytes = Math.Abs(srcBitmapData.Stride) * bitmap.Height;
            byte[] srcValues = new byte[bytes];
            // Results go to a separate buffer so every blur reads unthresholded source values;
            // starting it as a copy keeps the alpha bytes.
            byte[] dstValues = new byte[bytes];
            Marshal.Copy(srcPtr, srcValues, 0, bytes);
            Marshal.Copy(srcPtr, dstValues, 0, bytes);

            // Separable 1-2-1 kernel: the center column weighs 1/8, 1/4, 1/8 and each side column
            // 1/16, 1/8, 1/16, totalling 1. The blur therefore stays within 0..255 apart from
            // float rounding, which the clamp catches.
            float[] center = getGaussianTable(true);
            float[] around = getGaussianTable(false);

            // Per row, bufValues[x] holds column x's vertical sum with the side weights. A pixel's
            // blur is its own column with center weights plus its two neighbours' buffered sums.
            float[] bufValues = new float[bitmap.Width];

            // Indexed by source minus blur plus 255, so 0..510 is used; entries whose difference
            // exceeds -delta are white. With delta 5: source 100 and blur 106 give difference -6,
            // black; blur 104 gives -4, white. With delta 0, a flat area where source equals blur
            // turns black.
            byte[] bThreshold = new byte[768];
            for (int i = 0; i < 768; i++)
                bThreshold[i] = (byte)((i - 255 > -delta) ? 255 : 0);

            // Interior rows only; the first and last rows lack a neighbour row and are handled
            // after this loop.
            for (int y = 1; y < bitmap.Height - 1; y++)
            {
                int srcIdx = y * srcBitmapData.Stride;
                int prevIdx = srcIdx - srcBitmapData.Stride;
                int nextIdx = srcIdx + srcBitmapData.Stride;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int val = x * 4;
                    bufValues[x] = srcValues[val + prevIdx] * around[0] + srcValues[val + srcIdx] * around[1] + srcValues[val + nextIdx] * around[2];
                }

                // Interior columns: the blur is rounded and clamped to 255 so the table index
                // stays in range.
                for (int x = 1; x < bitmap.Width - 1; x++)
                {
                    int srcIdx2 = x * 4;
                    float val = (srcValues[srcIdx2 + prevIdx] * center[0] + srcValues[srcIdx2 + srcIdx] * center[1] + srcValues[srcIdx2 + nextIdx] * center[2]);
                    val = val + bufValues[x - 1] + bufValues[x + 1];
                    val = (float)Math.Round(val);
                    if (val > 255) val = 255;
                    byte bVal = bThreshold[srcValues[srcIdx2 + srcIdx] - (int)val + 255];
                    dstValues[srcIdx2 + srcIdx] = bVal;
                    dstValues[srcIdx2 + srcIdx + 1] = bVal;
                    dstValues[srcIdx2 + srcIdx + 2] = bVal;
                }

                // Steps from 0 straight to Width-1, visiting only the two edge columns. The
                // missing outer neighbour is replaced by the column itself, so at x = 0 buf[0]
                // stands in for buf[-1].
                for (int x = 0; x < bitmap.Width; x += bitmap.Width - 1)
                {
                    int srcIdx2 = x * 4;
                    float val = (srcValues[srcIdx2 + prevIdx] * center[0] + srcValues[srcIdx2 + srcIdx] * center[1] + srcValues[srcIdx2 + nextIdx] * center[2]);
                    if (x == 0)
                        val = val + bufValues[x] + bufValues[x + 1];
                    else
                        val = val + bufValues[x] + bufValues[x - 1];
                    val = (float)Math.Round(val);
                    if (val > 255) val = 255;
                    byte bVal = bThreshold[srcValues[srcIdx2 + srcIdx] - (int)val + 255];
                    dstValues[srcIdx2 + srcIdx] = bVal;
                    dstValues[srcIdx2 + srcIdx + 1] = bVal;
                    dstValues[srcIdx2 + srcIdx + 2] = bVal;
                }
            }

            // Same stepping for the first and last rows. A missing row above or below is replaced
            // by the row itself, so prevIdx is never read at y = 0 and nextIdx never at the last
            // row.
            for (int y = 0; y < bitmap.Height; y += bitmap.Height - 1)
            {
                int srcIdx = y * srcBitmapData.Stride;
                int prevIdx = srcIdx - srcBitmapData.Stride;
                int nextIdx = srcIdx + srcBitmapData.Stride;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int val = x * 4;
                    if (y == 0)
                        bufValues[x] = srcValues[val + srcIdx] * around[0] + srcValues[val + srcIdx] * around[1] + srcValues[val + nextIdx] * around[2];
                    else
                        bufValues[x] = srcValues[val + prevIdx] * around[0] + srcValues[val + srcIdx] * around[1] + srcValues[val + srcIdx] * around[2];
                }

                if (y == 0 || y == bitmap.Height - 1)
                {
                    for (int x = 1; x < bitmap.Width - 1; x++)
                    {
                        int srcIdx2 = x * 4;

                        float val;
                        if (y == 0)
                            val = (srcValues[srcIdx2 + srcIdx] * center[0] + srcValues[srcIdx2 + srcIdx] * center[1] + srcValues[srcIdx2 + nextIdx] * center[2]);
                        else
                            val = (srcValues[srcIdx2 + prevIdx] * center[0] + srcValues[srcIdx2 + srcIdx] * center[1] + srcValues[srcIdx2 + srcIdx] * center[2]);

                        val = val + bufValues[x - 1] + bufValues[x + 1];
                        val = (float)Math.Round(val);
                        if (val > 255) val = 255;
                        byte bVal = bThreshold[srcValues[srcIdx2 + srcIdx] - (int)val + 255];
                        dstValues[srcIdx2 + srcIdx] = bVal;
                        dstValues[srcIdx2 + srcIdx + 1] = bVal;
                        dstValues[srcIdx2 + srcIdx + 2] = bVal;
                    }
                }
            }

            // Writing the whole buffer back, then unlocking, commits the pixels to the returned
            // bitmap.
            Marshal.Copy(dstValues, 0, srcPtr, bytes);
            bitmap.UnlockBits(srcBitmapData);

            return bitmap;
        }

        /// <summary>
        /// true yields the center-column weights, false the side-column weights; each call
        /// allocates new arrays.
        /// </summary>
        private float[] getGaussianTable(bool center)
        {
            float[] center2 = { 0.125f, 0.250f, 0.125f };
            float[] around2 = { 0.0625f, 0.125f, 0.0625f };
            if (center)
            {
                return center2;
            }
            else
            {
                return around2;
            }
        }

        /// <summary>
        /// Maps each level 0..255 to one of four outputs, testing in order. A level below
        /// blackThreshold is black even if it also reaches whiteThreshold. With black 72, white 160
        /// and gray 116: 50 maps to 0, 100 to grayData1, 130 to grayData2, and 200 to 255.
        /// </summary>
        private byte[] getPosterizeTable(int blackThreshold, int whiteThreshold, int grayThreshold1, byte grayData1, byte grayData2)
        {
            byte[] table = new byte[256];
            for (int i = 0; i < table.Length; i++)
            {
                if (i < blackThreshold)
                {
                    table[i] = 0;
                }
                else if (i >= whiteThreshold)
                {
                    table[i] = 255;
                }
                else if (i < grayThreshold1)
                {
                    table[i] = grayData1;
                }
                else
                {
                    table[i] = grayData2;
                }
            }
            return table;
        }

        /// <summary>
        /// Passing whiteThreshold as the gray split makes the grayData2 branch unreachable, leaving
        /// three levels: 0, grayData and 255.
        /// </summary>
        private Bitmap PosterizeFilter(Bitmap bitmap, int blackThreshold, int whiteThreshold, byte grayData)
        {
            byte[] table = getPosterizeTable(blackThreshold, whiteThreshold, whiteThreshold, grayData, grayData);
            return PosterizeFilter(bitmap, table);
        }

        /// <summary>
        /// Four-level variant with its own split point between grayData1 and grayData2.
        /// </summary>
        private Bitmap PosterizeFilter(Bitmap bitmap, int blackThreshold, int whiteThreshold, int grayThreshold1, byte grayData1, byte grayData2)
        {
            byte[] table = getPosterizeTable(blackThreshold, whiteThreshold, grayThreshold1, grayData1, grayData2);
            return PosterizeFilter(bitmap, table);
        }

        /// <summary>
        /// Looks up the first byte of each 4-byte pixel in table and writes the result to the first
        /// three bytes, leaving alpha. Returns a new copy of srcBitmap.
        /// </summary>
        private Bitmap PosterizeFilter(Bitmap srcBitmap, byte[] table)
        {
            Bitmap bitmap = new Bitmap(srcBitmap);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData srcBitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);

            IntPtr srcPtr = srcBitmapData.Scan0;
            int bytes = Math.Abs(srcBitmapData.Stride) * bitmap.Height;
            byte[] srcValues = new byte[bytes];
            Marshal.Copy(srcPtr, srcValues, 0, bytes);
            for (int y = 0; y < bitmap.Height; y++)
            {
                int srcIdx = y * srcBitmapData.Stride;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int i = srcIdx + x * 4;
                    byte grayScale = table[srcValues[i]];
                    srcValues[i++] = grayScale;
                    srcValues[i++] = grayScale;
                    srcValues[i++] = grayScale;
                }
            }

            Marshal.Copy(srcValues, 0, srcPtr, bytes);
            bitmap.UnlockBits(srcBitmapData);

            return bitmap;
        }

        #region TransformBitmap

        /// <summary>
        /// Draws srcBitmap through a GDI+ ColorMatrix into a new bitmap of the same size. Row i
        /// holds the weights of input component i (R, G, B, A, then a constant) in each output
        /// column, so a row of equal entries spreads that channel evenly into R, G and B.
        /// </summary>
        public static Bitmap TransformBitmap(Bitmap srcBitmap, float[][] matrix)
        {
            ColorMatrix cm = new ColorMatrix(matrix);
            ImageAttributes ia = new ImageAttributes();
            ia.SetColorMatrix(cm);

            int width = srcBitmap.Width;
            int height = srcBitmap.Height;

            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Rectangle dat = new Rectangle(0, 0, width, height);
                g.DrawImage(srcBitmap, dat,
                    0, 0, width, height, GraphicsUnit.Pixel, ia);
            }

            return bmp;
        }

        /// <summary>
        /// Each output channel becomes (R + G + B) / 3; for example, (90, 30, 0) becomes about 40
        /// in all three.
        /// </summary>
        public static Bitmap SimpleGrayscale(Bitmap srcBitmap)
        {
            float[][] matrix = {
                new float[]{0.333333f, 0.333333f, 0.333333f, 0, 0},
                new float[]{0.333333f, 0.333333f, 0.333333f, 0, 0},
                new float[]{0.333333f, 0.333333f, 0.333333f, 0, 0},
                new float[]{0,        0,        0,        1, 0},
                new float[]{0,        0,        0,        0, 1},
            };
            return TransformBitmap(srcBitmap, matrix);
        }

        /// <summary>
        /// Weights are R 0.298912, G 0.586611, B 0.114478; pure green 255 gives about 149.6 in
        /// every channel.
        /// </summary>
        public static Bitmap NTSCWeightedAverage(Bitmap srcBitmap)
        {
            float[][] matrix = {
                new float[]{298912.0f / 1000000, 298912.0f / 1000000, 298912.0f / 1000000, 0, 0},
                new float[]{586611.0f / 1000000, 586611.0f / 1000000, 586611.0f / 1000000, 0, 0},
                new float[]{114478.0f / 1000000, 114478.0f / 1000000, 114478.0f / 1000000, 0, 0},
                new float[]{0,                   0,                   0,                   1, 0},
                new float[]{0,                   0,                   0,                   0, 1},
            };
            return TransformBitmap(srcBitmap, matrix);
        }

        /// <summary>
        /// Weights are R 0.222015, G 0.706655, B 0.071330, which sum to 1, so white stays white.
        /// </summary>
        public static Bitmap HDTVWeightedAverage(Bitmap srcBitmap)
        {
            float[][] matrix = {
                new float[]{222015.0f / 1000000, 222015.0f / 1000000, 222015.0f / 1000000, 0, 0},
                new float[]{706655.0f / 1000000, 706655.0f / 1000000, 706655.0f / 1000000, 0, 0},
                new float[]{ 71330.0f / 1000000,  71330.0f / 1000000,  71330.0f / 1000000, 0, 0},
                new float[]{0,                    0,                   0,                  1, 0},
                new float[]{0,                    0,                   0,                  0, 1},
            };
            return TransformBitmap(srcBitmap, matrix);
        }

        /// <summary>
        /// Integer variant: each pixel's first three bytes index bTable, gTable and rTable, and the
        /// three values are summed and divided by 16. The largest entries, 467, 2393 and 1220,
        /// total 4080, and 4080 / 16 = 255, so the byte cast cannot wrap.
        /// </summary>
        public static Bitmap NTSCWeightedAverage2(Bitmap srcBitmap)
        {
            int[] rTable = new int[256]{
                        0, 5, 10, 14, 19, 24, 29, 33, 38, 43,
                        48, 53, 57, 62, 67, 72, 77, 81, 86, 91,
                        96, 100, 105, 110, 115, 120, 124,
                        129, 134, 139, 143, 148, 153, 158,
                        163, 167, 172, 177, 182, 187, 191,
                        196, 201, 206, 210, 215, 220, 225,
                        230, 234, 239, 244, 249, 253, 258,
                        263, 268, 273, 277, 282, 287, 292,
                        297, 301, 306, 311, 316, 320, 325,
                        330, 335, 340, 344, 349, 354, 359,
                        363, 368, 373, 378, 383, 387, 392,
                        397, 402, 407, 411, 416, 421, 426,
                        430, 435, 440, 445, 450, 454, 459,
                        464, 469, 473, 478, 483, 488, 493,
                        497, 502, 507, 512, 517, 521, 526,
                        531, 536, 540, 545, 550, 555, 560,
                        564, 569, 574, 579, 583, 588, 593,
                        598, 603, 607, 612, 617, 622, 627,
                        631, 636, 641, 646, 650, 655, 660,
                        665, 670, 674, 679, 684, 689, 693,
                        698, 703, 708, 713, 717, 722, 727,
                        732, 737, 741, 746, 751, 756, 760,
                        765, 770, 775, 780, 784, 789, 794,
                        799, 803, 808, 813, 818, 823, 827,
                        832, 837, 842, 847, 851, 856, 861,
                        866, 870, 875, 880, 885, 890, 894,
                        899, 904, 909, 913, 918, 923, 928,
                        933, 937, 942, 947, 952, 957, 961,
                        966, 971, 976, 980, 985, 990, 995,
                        1000, 1004, 1009, 1014, 1019, 1023,
                        1028, 1033, 1038, 1043, 1047, 1052,
                        1057, 1062, 1067, 1071, 1076, 1081,
                        1086, 1090, 1095, 1100, 1105, 1110,
                        1114, 1119, 1124, 1129, 1133, 1138,
                        1143, 1148, 1153, 1157, 1162, 1167,
                        1172, 1177, 1181, 1186, 1191, 1196,
                        1200, 1205, 1210, 1215, 1220};
            int[] gTable = new int[256]{ 0, 9, 19, 28, 38, 47, 56, 66, 75, 84,
                        94, 103, 113, 122, 131, 141, 150, 160, 169, 178,
                        188, 197, 206, 216, 225, 235, 244, 253, 263, 272,
                        282, 291, 300, 310, 319, 329, 338, 347, 357, 366,
                        375, 385, 394, 404, 413, 422, 432, 441, 451, 460,
                        469, 479, 488, 497, 507, 516, 526, 535, 544, 554,
                        563, 573, 582, 591, 601, 610, 619, 629, 638, 648,
                        657, 666, 676, 685, 695, 704, 713, 723, 732, 741,
                        751, 760, 770, 779, 788, 798, 807, 817, 826, 835,
                        845, 854, 863, 873, 882, 892, 901, 910, 920, 929,
                        939, 948, 957, 967, 976, 986, 995, 1004, 1014,
                        1023, 1032, 1042, 1051, 1061, 1070, 1079, 1089,
                        1098, 1108, 1117, 1126, 1136, 1145, 1154, 1164,
                        1173, 1183, 1192, 1201, 1211, 1220, 1230, 1239,
                        1248, 1258, 1267, 1276, 1286, 1295, 1305, 1314,
                        1323, 1333, 1342, 1352, 1361, 1370, 1380, 1389,
                        1398, 1408, 1417, 1427, 1436, 1445, 1455, 1464,
                        1474, 1483, 1492, 1502, 1511, 1520, 1530, 1539,
                        1549, 1558, 1567, 1577, 1586, 1596, 1605, 1614,
                        1624, 1633, 1643, 1652, 1661, 1671, 1680, 1689,
                        1699, 1708, 1718, 1727, 1736, 1746, 1755, 1765,
                        1774, 1783, 1793, 1802, 1811, 1821, 1830, 1840,
                        1849, 1858, 1868, 1877, 1887, 1896, 1905, 1915,
                        1924, 1933, 1943, 1952, 1962, 1971, 1980, 1990,
                        1999, 2009, 2018, 2027, 2037, 2046, 2055, 2065,
                        2074, 2084, 2093, 2102, 2112, 2121, 2131, 2140,
                        2149, 2159, 2168, 2178, 2187, 2196, 2206, 2215,
                        2224, 2234, 2243, 2253, 2262, 2271, 2281, 2290,
                        2300, 2309, 2318, 2328, 2337, 2346, 2356, 2365,
                        2375, 2384, 2393,};
            int[] bTable = new int[256]{ 0, 2, 4, 5, 7, 9, 11, 13, 15, 16,
                        18, 20, 22, 24, 26, 27, 29, 31, 33, 35,
                        37, 38, 40, 42, 44, 46, 48, 49, 51, 53,
                        55, 57, 59, 60, 62, 64, 66, 68, 70, 71,
                        73, 75, 77, 79, 81, 82, 84, 86, 88, 90,
                        92, 93, 95, 97, 99, 101, 103, 104, 106,
                        108, 110, 112, 114, 115, 117, 119, 121,
                        123, 125, 126, 128, 130, 132, 134, 136,
                        137, 139, 141, 143, 145, 147, 148, 150,
                        152, 154, 156, 158, 159, 161, 163, 165,
                        167, 169, 170, 172, 174, 176, 178, 180,
                        181, 183, 185, 187, 189, 190, 192, 194,
                        196, 198, 200, 201, 203, 205, 207, 209,
                        211, 212, 214, 216, 218, 220, 222, 223,
                        225, 227, 229, 231, 233, 234, 236, 238,
                        240, 242, 244, 245, 247, 249, 251, 253,
                        255, 256, 258, 260, 262, 264, 266, 267,
                        269, 271, 273, 275, 277, 278, 280, 282,
                        284, 286, 288, 289, 291, 293, 295, 297,
                        299, 300, 302, 304, 306, 308, 310, 311,
                        313, 315, 317, 319, 321, 322, 324, 326,
                        328, 330, 332, 333, 335, 337, 339, 341,
                        343, 344, 346, 348, 350, 352, 354, 355,
                        357, 359, 361, 363, 364, 366, 368, 370,
                        372, 374, 375, 377, 379, 381, 383, 385,
                        386, 388, 390, 392, 394, 396, 397, 399,
                        401, 403, 405, 407, 408, 410, 412, 414,
                        416, 418, 419, 421, 423, 425, 427, 429,
                        430, 432, 434, 436, 438, 440, 441, 443,
                        445, 447, 449, 451, 452, 454, 456, 458,
                        460, 462, 463, 465, 467,};

            Bitmap bitmap = new Bitmap(srcBitmap);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);

            IntPtr ptr = bitmapData.Scan0;
            int bytes = Math.Abs(bitmapData.Stride) * bitmap.Height;
            byte[] values = new byte[bytes];
            Marshal.Copy(ptr, values, 0, bytes);
            // Steps 4 bytes over the whole buffer, which assumes a 32-bit format; at four bytes
            // per pixel rows carry no padding. Alpha is left alone.
            for (int i = 0; i < values.Length; i += 4)
            {
                byte v = (byte)((0
                    + bTable[values[i + 0]]
                    + gTable[values[i + 1]]
                    + rTable[values[i + 2]]) / 16);
                values[i + 0] = v;
                values[i + 1] = v;
                values[i + 2] = v;
            }
            Marshal.Copy(values, 0, ptr, bytes);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
        #endregion
        
        #region Screentone Filter

        /// <summary>
        /// Draws the pattern at every multiple of its size from the origin, and tiles that overrun
        /// the canvas are cut off at the edge. A 16x16 pattern on 40x20 lands at x 0, 16, 32 and y
        /// 0, 16.
        /// </summary>
        public static Bitmap getTiledBitmap(Bitmap patternBitmap, int width, int height)
        {
            Bitmap bm = new Bitmap(width, height);
            using (Graphics gr = Graphics.FromImage(bm))
            {
                for (int y = 0; y < height; y += patternBitmap.Height)
                {
                    for (int x = 0; x < width; x += patternBitmap.Width)
                    {
                        gr.DrawImage(patternBitmap, x, y);
                    }
                }
            }
            return bm;
        }

        /// <summary>
        /// Fills the same two cache fields HatchingFilter checks, so a later call with a matching
        /// size reuses these tiles instead of loading the resources.
        /// </summary>
        void makeScreentone(Bitmap screentonePat1, Bitmap screentonePat2, int width, int height)
        {
            m_screentone1Bitmap = getTiledBitmap(screentonePat1, width, height);
            m_screentone2Bitmap = getTiledBitmap(screentonePat2, width, height);
        }

        /// <summary>
        /// Composites a three-level bitmap2 that uses gray 128 onto an initially transparent
        /// canvas. Bottom-up: screentone2, then bitmap2 with gray remapped to white, then
        /// screentone1, then bitmap2 with gray transparent, then bitmap1.
        /// </summary>
        Bitmap OverlayBitmap4(Bitmap bitmap1, Bitmap bitmap2, Bitmap screentone1, Bitmap screentone2)
        {
            Bitmap resultBitmap;
            Bitmap bitmap2Transparent = new Bitmap(bitmap2);
            bitmap2Transparent.MakeTransparent(Color.FromArgb(128, 128, 128));
            ColorMap[] remapTable = new ColorMap[] { new ColorMap(), new ColorMap() };
            remapTable[0].OldColor = Color.FromArgb(128, 128, 128);
            remapTable[0].NewColor = Color.White;
            ImageAttributes attr = new ImageAttributes();
            attr.SetRemapTable(remapTable);

            resultBitmap = new Bitmap(bitmap1.Width, bitmap1.Height);
            using (Graphics gphDest = Graphics.FromImage(resultBitmap))
            {
                gphDest.DrawImage(screentone2, 0, 0);
                gphDest.DrawImage(bitmap2, new Rectangle(0, 0, bitmap2.Width, bitmap2.Height), 0, 0, bitmap2.Width, bitmap2.Height, GraphicsUnit.Pixel, attr);
                gphDest.DrawImage(screentone1, 0, 0);
                gphDest.DrawImage(bitmap2Transparent, 0, 0);
                gphDest.DrawImage(bitmap1, 0, 0);
            }

            return resultBitmap;
        }

        /// <summary>
        /// Stacks layers bottom-up at the origin on a white base sized by binBitmap: screentone2,
        /// the dark-band posterize, screentone1, the wide-band posterize, then the edges. Opaque
        /// pixels in a higher layer hide those below, so posterized black and white cover the tones
        /// and edges cover everything.
        /// </summary>
        Bitmap OverlayBitmap5(Bitmap binBitmap, Bitmap posBitmap1, Bitmap posBitmap2, Bitmap screentone1, Bitmap screentone2)
        {
            Bitmap resultBitmap;

            resultBitmap = new Bitmap(binBitmap.Width, binBitmap.Height);
            using (Graphics gphDest = Graphics.FromImage(resultBitmap))
            {
                gphDest.FillRectangle(Brushes.White, 0, 0, binBitmap.Width, binBitmap.Height);
                gphDest.DrawImage(screentone2, 0, 0);
                gphDest.DrawImage(posBitmap2, 0, 0);
                gphDest.DrawImage(screentone1, 0, 0);
                gphDest.DrawImage(posBitmap1, 0, 0);
                gphDest.DrawImage(binBitmap, 0, 0);
            }

            return resultBitmap;
        }

        #endregion

        #region tool

        /// <summary>
        /// Redraws into a blank bitmap of newFormat. Graphics.FromImage rejects indexed formats, so
        /// newFormat must be non-indexed; ChangeFormat1bppIndexed handles 1-bit output.
        /// </summary>
        public static Bitmap ChangePixelFormat(Bitmap srcBitmap, PixelFormat newFormat)
        {
            Bitmap dstBitmap = new Bitmap(srcBitmap.Width, srcBitmap.Height, newFormat);
            using (Graphics gdest = Graphics.FromImage(dstBitmap))
            {
                gdest.DrawImage(srcBitmap, 0, 0);
            }
            return dstBitmap;
        }

        /// <summary>
        /// Sets bits directly; in the default two-color palette bit 1 is white. A pixel turns white
        /// when its HSL lightness is 0.5 or more and otherwise stays black from the zero-filled
        /// buffer. Pure red (255, 0, 0) has lightness 0.5 and turns white.
        /// </summary>
        public static Bitmap ChangeFormat1bppIndexed(Bitmap srcBitmap)
        {
            Bitmap dstBitmap = new Bitmap(srcBitmap.Width, srcBitmap.Height, PixelFormat.Format1bppIndexed);
            BitmapData dstBitmapData = dstBitmap.LockBits(new Rectangle(0, 0,
                dstBitmap.Width, dstBitmap.Height), ImageLockMode.WriteOnly, dstBitmap.PixelFormat);

            byte[] values = new byte[dstBitmapData.Stride * dstBitmapData.Height];
            for (int y = 0; y < dstBitmapData.Height; y++)
            {
                for (int x = 0; x < dstBitmapData.Width; x++)
                {
                    Color srcColor = srcBitmap.GetPixel(x, y);
                    if (srcColor.GetBrightness() >= 0.5f)
                    {
                        // Pixels pack eight to a byte with the leftmost in the highest bit: x = 10
                        // sets mask 0x20 in byte 1 of its row.
                        int i = (x >> 3) + dstBitmapData.Stride * y;
                        values[i] |= (byte)(0x80 >> (x & 0x7));
                    }
                }
            }

            IntPtr ptr = dstBitmapData.Scan0;
            // The buffer is stride times height bytes, matching the locked area, so the whole
            // image is written in one copy.
            Marshal.Copy(values, 0, ptr, values.Length);
            dstBitmap.UnlockBits(dstBitmapData);
            return dstBitmap;
        }

        /// <summary>
        /// Keeps the aspect ratio and truncates the height: 800x600 at width 400 gives 300, and
        /// 1000x333 at 500 gives 166.
        /// </summary>
        public static Bitmap ChangeBitmapSize(Bitmap srcBitmap, int newWidth)
        {
            int newHeight = (int)((float)(newWidth) / (float)srcBitmap.Width * srcBitmap.Height);
            return ChangeBitmapSize(srcBitmap, newWidth, newHeight);
        }

        /// <summary>
        /// Scales the whole source into a new newWidth-by-newHeight bitmap using the Graphics
        /// object's default interpolation.
        /// </summary>
        public static Bitmap ChangeBitmapSize(Bitmap srcBitmap, int newWidth, int newHeight)
        {
            Bitmap dstBitmap = new Bitmap(newWidth, newHeight);
            using (Graphics gr = Graphics.FromImage(dstBitmap))
            {
                gr.ResetTransform();
                gr.DrawImage(srcBitmap, 0, 0, newWidth, newHeight);
            }
            return dstBitmap;
        }

        #endregion
    }
}
