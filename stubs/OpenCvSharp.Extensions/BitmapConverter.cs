// Stand-in for BitmapConverter (outside library not served by any registry): copies pixels
// between System.Drawing bitmaps and the served OpenCvSharp4's 8-bit Mats. ToMat gives a 3-channel
// BGR Mat for any bitmap, dropping alpha, as the suite's image code reads every Mat as BGR.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Mat ToMat(this Bitmap src)
        {
            int width = src.Width;
            int height = src.Height;
            Bitmap bgr = src;
            if (src.PixelFormat != PixelFormat.Format24bppRgb)
            {
                bgr = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(bgr))
                {
                    g.DrawImage(src, new Rectangle(0, 0, width, height));
                }
            }

            var mat = new Mat(height, width, MatType.CV_8UC3);
            BitmapData data = bgr.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                CopyRows(data.Scan0, data.Stride, mat, height, width * 3, toMat: true);
            }
            finally
            {
                bgr.UnlockBits(data);
                if (!ReferenceEquals(bgr, src))
                {
                    bgr.Dispose();
                }
            }
            return mat;
        }

        /// <summary>
        /// An 8-bit Mat of 3 channels (BGR) gives a 24-bit bitmap, of 4 channels (BGRA) a 32-bit
        /// one and of 1 channel a 24-bit grey one.
        /// </summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            if (src.Depth() != MatType.CV_8U || (src.Channels() != 1 && src.Channels() != 3 && src.Channels() != 4))
            {
                throw new NotSupportedException($"A Mat of type {src.Type()} can't be made into a bitmap.");
            }

            int width = src.Cols;
            int height = src.Rows;
            Mat bgr = src;
            if (src.Channels() == 1)
            {
                bgr = new Mat();
                Cv2.CvtColor(src, bgr, ColorConversionCodes.GRAY2BGR);
            }

            PixelFormat format = bgr.Channels() == 4 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            var bitmap = new Bitmap(width, height, format);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            try
            {
                CopyRows(data.Scan0, data.Stride, bgr, height, width * bgr.Channels(), toMat: false);
            }
            finally
            {
                bitmap.UnlockBits(data);
                if (!ReferenceEquals(bgr, src))
                {
                    bgr.Dispose();
                }
            }
            return bitmap;
        }

        private static unsafe void CopyRows(IntPtr scan0, int stride, Mat mat, int rows, int rowBytes, bool toMat)
        {
            for (int y = 0; y < rows; y++)
            {
                byte* bitmapRow = (byte*)scan0 + (long)y * stride;
                byte* matRow = (byte*)mat.Ptr(y);
                if (toMat)
                {
                    Buffer.MemoryCopy(bitmapRow, matRow, rowBytes, rowBytes);
                }
                else
                {
                    Buffer.MemoryCopy(matRow, bitmapRow, rowBytes, rowBytes);
                }
            }
        }
    }
}
