/*
 * Image operations on System.Drawing bitmaps, mostly built on OpenCvSharp. The OpenCV methods
 * convert the Bitmap to a Mat, work on the Mat and return a new Bitmap, so the input is left as it
 * was. K-means clustering turns an image into a label grid indexed grid[row][column], with a color
 * for each label. ColorImage and outlineSegment read such grids, and ColorImage needs a color
 * entry for every label that appears. GDI+ helpers resize, fade and stack two bitmaps to draw a
 * semi-transparent overlay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using OpenCvSharp.XImgProc;
using System.Linq;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using ImageSegmentation.Models;

namespace ImageSegmentation.ImageManipulationStaticClasses
{
    public static class ImageProcessing
    {
        /// <summary>
        /// Moves each channel away from or toward the pixel's channel average by the factor (level
        /// + 100) / 100. A level of -100 gives gray, 0 leaves colors unchanged and 100 doubles
        /// saturation. Levels outside -100..100 return an unchanged copy.
        /// </summary>
        public static Bitmap SaturateUsingOpenCVSharp(this Bitmap image, int saturationlevel)
        {
            Mat m = BitmapConverter.ToMat(image);
            if (saturationlevel < -100 || saturationlevel > 100) return BitmapConverter.ToBitmap(m);
            // minn (255) caps and maxn (0) floors each channel before the byte cast, so overshoot
            // is clamped instead of wrapping.
            float minn = 255f;
            float maxn = 0f;
            float thresh = (saturationlevel + 100) * 0.01f;
            for (int i = 0; i < (m.Width * m.Height); ++i)
            {
                Vec3b vec = m.At<Vec3b>(0, i);
                float c0, c1, c2;
                c0 = vec[0]; c1 = vec[1]; c2 = vec[2];
                // Example with thresh 2: channels (100, 150, 200) average 150 and become (50, 150,
                // 250). With thresh 0, all three become 150.
                float avg = (c2 + c1 + c0) / 3;
                c0 = avg + thresh * (c0 - avg);
                c1 = avg + thresh * (c1 - avg);
                c2 = avg + thresh * (c2 - avg);

                c0 = Math.Min(minn, Math.Max(maxn, c0));
                c1 = Math.Min(minn, Math.Max(maxn, c1));
                c2 = Math.Min(minn, Math.Max(maxn, c2));
                Vec3b new_vec = new Vec3b((byte)c0, (byte)c1, (byte)c2);
                // Row and column come from the flat index: with 640 columns, i = 1300 writes row
                // 2, column 20.
                m.Set<Vec3b>(i / m.Cols, i % m.Cols, new_vec);
            }
            return BitmapConverter.ToBitmap(m);
        }

        /// <summary>
        /// Splits the image into SLIC superpixels in Lab space and paints every pixel with its
        /// superpixel's mean color. regionsize is the average superpixel size and ruler is the
        /// smoothness factor passed to SuperpixelSLIC.
        /// </summary>
        public static Bitmap SimpleLinearIterativeClusteringUsingOpenCVSharp(this Bitmap image, SLICType type, int regionsize, float ruler)
        {
            Mat m = BitmapConverter.ToMat(image);
            // The conversion is done in place; the tuple fields h, s and v below hold the three
            // Lab channels in that order.
            Cv2.CvtColor(m, m, ColorConversionCodes.BGR2Lab, 0);
            int region_size = regionsize;
            var slic = SuperpixelSLIC.Create(m, type, region_size, ruler);
            int num_iterations = 10;
            slic.Iterate(num_iterations);

            Mat labels = new Mat();
            slic.GetLabels(labels);

            (double h, double s, double v)[] sums = new (double h, double s, double v)[slic.GetNumberOfSuperpixels()];

            double[] counts = new double[slic.GetNumberOfSuperpixels()];

            for (int i = 0; i < slic.GetNumberOfSuperpixels(); ++i)
            {
                counts[i] = 0;

                sums[i].h = 0;
                sums[i].s = 0;
                sums[i].v = 0;
            }

            for (int i = 0; i < m.Cols * m.Rows; ++i)
            {
                int l = labels.At<int>(0, i);
                Vec3b val = m.At<Vec3b>(0, i);
                ++counts[l];
                // Running mean: once counts[l] is incremented, mean -= (mean - value) / n.
                // Example: a mean of 10 over one pixel plus a value of 20 gives 10 - (10 - 20) / 2
                // = 15.
                sums[l].h = sums[l].h - (sums[l].h - val[0]) / counts[l];
                sums[l].s = sums[l].s - (sums[l].s - val[1]) / counts[l];
                sums[l].v = sums[l].v - (sums[l].v - val[2]) / counts[l];
            }

            Mat newm_hsv = new Mat(m.Rows, m.Cols, m.Type());
            for (int i = 0; i < m.Cols * m.Rows; ++i)
            {
                int l = labels.At<int>(0, i);
                // Means are truncated to bytes, not rounded.
                Vec3b val = new Vec3b((byte)sums[l].h, (byte)sums[l].s, (byte)sums[l].v);
                newm_hsv.Set<Vec3b>(i / m.Cols, i % m.Cols, val);
            }
            // Converting back to BGR gives the returned bitmap the same channel order as the
            // input.
            Cv2.CvtColor(newm_hsv, newm_hsv, ColorConversionCodes.Lab2BGR, 0);

            return BitmapConverter.ToBitmap(newm_hsv);
        }

        //Returns label grid, indexToColor
        public static List<List<int>> KMeansClusteringSegmentationUsingColor(this Bitmap image, int clustersCount, out Dictionary<int, Color> indexToColor)
        {
            Mat src = BitmapConverter.ToMat(image);

            Mat srcHSV = new Mat();

            Cv2.CvtColor(src, srcHSV, ColorConversionCodes.BGR2HSV, 0);

            // Reshapes the image to one 3-channel row per pixel, the sample layout Kmeans expects.
            // ConvertTo makes the samples 32-bit float with a scale of 1, so values are unchanged.
            Mat hsv_reshaped = srcHSV.Reshape(3, src.Rows * src.Cols);

            Mat samples = new Mat();
            hsv_reshaped.ConvertTo(samples, MatType.CV_32FC3, 1.0 / 1.0);

            Mat labels = new Mat();
            Mat centers = new Mat();

            Cv2.Kmeans(samples, clustersCount, labels, new TermCriteria(CriteriaTypes.Eps | CriteriaTypes.MaxIter, 10, 1.0), 10, KMeansFlags.PpCenters, centers);

            List<List<int>> labelGrid = new List<List<int>>();

            for (int i = 0; i < src.Rows; ++i)
            {
                labelGrid.Add(new List<int>());
                for (int j = 0; j < src.Cols; ++j)
                {
                    // labels holds one entry per pixel in row-major order, so pixel (i, j) is
                    // entry i * Cols + j. With 100 columns, row 2, column 5 reads entry 205.
                    labelGrid[i].Add(labels.At<int>(0, src.Cols * i + j));
                }
            }

            //Create centers Mat 
            Mat newm_hsv = new Mat(centers.Rows, 1, src.Type());

            // Each float HSV center is truncated to bytes and placed in a one-column Mat, so a
            // single CvtColor call converts all centers to BGR.
            for (int i = 0; i < centers.Rows; ++i)
            {
                Vec3b val = new Vec3b((byte)centers.At<float>(i, 0), (byte)centers.At<float>(i, 1), (byte)centers.At<float>(i, 2));
                newm_hsv.Set<Vec3b>(i, 0, val);
            }
            Cv2.CvtColor(newm_hsv, newm_hsv, ColorConversionCodes.HSV2BGR, 0);

            indexToColor = new Dictionary<int, Color>();

            for (int i = 0; i < newm_hsv.Rows; i++)
            {
                // The Mat has one column, so the flat access At(0, i) reads center i.
                Vec3b colorVector = newm_hsv.At<Vec3b>(0, i);
                // OpenCV stores channels as BGR, so channels 2, 1 and 0 give red, green and blue.
                Color centerColor = Color.FromArgb(colorVector[2], colorVector[1], colorVector[0]);
                indexToColor.Add(i, centerColor);
            }

            return labelGrid;
        }

        /// <summary>
        /// Width comes from the first row and height from the row count; each pixel takes its
        /// label's color. An empty grid fails on indexGrid[0], and a label with no color entry
        /// throws KeyNotFoundException.
        /// </summary>
        public static Bitmap ColorImage(List<List<int>> indexGrid, Dictionary<int, Color> indexToColor)
        {
            int width = indexGrid[0].Count;
            int height = indexGrid.Count;
            Bitmap newImage = new Bitmap(width, height);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    newImage.SetPixel(x, y, indexToColor[indexGrid[y][x]]);
                }
            }
            return newImage;
        }

        /// <summary>
        /// Scales the image so its longer side equals resize_max_dim, keeping the aspect ratio with
        /// integer division. Example: 1200x800 with 600 gives 600x400; a square image takes the
        /// else branch.
        /// </summary>
        public static Bitmap ResizeImage(this Bitmap image, int resize_max_dim)
        {
            Mat m = BitmapConverter.ToMat(image);
            int width = m.Width;
            int height = m.Height;

            Mat dst = new Mat();
            OpenCvSharp.Size newSize = new OpenCvSharp.Size();

            if (width > height)
            {
                newSize.Width = resize_max_dim;
                newSize.Height = resize_max_dim * height / width;
            }
            else
            {
                newSize.Width = resize_max_dim * width / height;
                newSize.Height = resize_max_dim;
            }
            Cv2.Resize(m, dst, newSize, 0, 0, InterpolationFlags.Area);

            return BitmapConverter.ToBitmap(dst);
        }

        /// <summary>
        /// Box-blurs with a blurringlevel x blurringlevel kernel; zero or negative levels return an
        /// unchanged copy.
        /// </summary>
        public static Bitmap BlurringUsingOpenCVSharp(this Bitmap image, int blurringlevel)
        {
            Mat m = BitmapConverter.ToMat(image);
            if (blurringlevel > 0) Cv2.Blur(m, m, new OpenCvSharp.Size(blurringlevel, blurringlevel));
            return BitmapConverter.ToBitmap(m);
        }

        /// <summary>
        /// GDI+ resize to an exact width and height, without keeping the aspect ratio;
        /// overlayBitmaps uses it to match the overlay's size.
        /// </summary>
        private static System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap image, int width, int height)
        {
            // Create the resized image
            Rectangle dimensions = new Rectangle(0, 0, width, height);
            Bitmap resizedImage = new Bitmap(width, height);
            resizedImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics graphics = Graphics.FromImage(resizedImage))
            {
                // Make sure the result is smooth.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // Draw the image
                using (var wrapMode = new ImageAttributes())
                {
                    // Mirroring the source past its edges keeps the bicubic filter from blending
                    // empty border pixels into the result's edges.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);

                    graphics.DrawImage(image, dimensions, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return resizedImage;
        }

        /// <summary>
        /// A new ColorMatrix is the identity, so setting Matrix33 scales only alpha. Opacity 0.5
        /// halves every pixel's alpha and leaves colors unchanged.
        /// </summary>
        private static System.Drawing.Bitmap SetImageOpacity(System.Drawing.Image image, float opacity)
        {
            try
            {
                //create a Bitmap the size of the image provided  
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(image.Width, image.Height);

                //create a graphics object from the image  
                using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
                {

                    //create a color matrix object  
                    System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix();

                    matrix.Matrix33 = opacity;

                    //create image attributes  
                    System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();

                    //set the color(opacity) of the image  
                    attributes.SetColorMatrix(matrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);

                    //now draw the image  
                    gfx.DrawImage(image, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
                }
                return bmp;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Draws source1, then source2, at the origin on a 32-bit ARGB canvas the size of source1.
        /// Source2's alpha decides how much of source1 shows through.
        /// </summary>
        private static System.Drawing.Bitmap Overlap(System.Drawing.Image source1, System.Drawing.Image source2)
        {
            System.Drawing.Bitmap output = new System.Drawing.Bitmap(source1.Width, source1.Height, PixelFormat.Format32bppArgb);
            Graphics surface = Graphics.FromImage(output);

            surface.CompositingMode = CompositingMode.SourceOver;

            surface.DrawImage(source1, 0, 0);
            surface.DrawImage(source2, 0, 0);

            return output;
        }

        /// <summary>
        /// Stretches the original to the overlay's size, fades the overlay to the given opacity and
        /// draws it on top. The result has the overlay's dimensions.
        /// </summary>
        public static Bitmap overlayBitmaps(Bitmap originalBitmap, Bitmap overlayingBitmap, float opacity)
        {
            Bitmap output;
            Bitmap original = originalBitmap;
            Bitmap overlay = overlayingBitmap;
            original = ResizeImage(original, overlay.Width, overlay.Height);
            overlay = SetImageOpacity(overlayingBitmap, opacity);
            output = Overlap(original, overlay);

            return output;
        }

        /// <summary>
        /// Returns a same-sized grid filled with notOutlineValue. Cells get outlineValue where they
        /// have the given index and lie on the grid border or have a 4-neighbour with another
        /// index.
        /// </summary>
        public static List<List<int>> outlineSegment(List<List<int>> indexGrid, int index, int outlineValue, int notOutlineValue)
        {
            int width = indexGrid[0].Count;
            int height = indexGrid.Count;

            List<List<int>> outlinedGrid = new List<List<int>>(height);

            for (int i = 0; i < height; i++)
            {
                outlinedGrid.Add(new List<int>(width));

                for (int j = 0; j < width; j++)
                {
                    outlinedGrid[i].Add(notOutlineValue);
                }
            }

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // The border test comes first and short-circuits, so neighbour lookups never
                    // leave the grid. Example: for a 3x3 block of the index surrounded by other
                    // values, the eight rim cells are marked and the center is not.
                    if (indexGrid[y][x] == index && ((x == 0 || y == 0 || x == width - 1 || y == height - 1) || indexGrid[y - 1][x] != index
                    || indexGrid[y + 1][x] != index || indexGrid[y][x - 1] != index || indexGrid[y][x + 1] != index))
                    {
                        outlinedGrid[y][x] = outlineValue;
                    }
                }
            }
            return outlinedGrid;
        }

    }
}
