/*
 * Holds one image as an untouched original bitmap plus a working copy, with its size, a list of
 * integer points and index-to-colour data. Images enter through a file path read by OpenCV or
 * through an existing bitmap; helpers turn a bitmap into a WPF BitmapImage for display, convert
 * the points to PointF, and paste two images side by side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using OpenCvSharp.Extensions;
using OpenCvSharp;
using System.Collections;

namespace ImageSegmentation.Models
{
    public class ImageModel
    {
        public string fileLocation;
        public int imageHeight = 0;
        public int imageWidth = 0;
        public Bitmap originalBitmap;
        public Bitmap manipulatedBitmap;
        public List<(int,int)> points = new List<(int,int)>();
        public Bitmap overlayingBitmaps;
        public Bitmap sideBySide;

            public BitmapImage manipulatedImageToDisplay;
        // Display purposes
        public List<List<int>> indexGrid;
        public Dictionary<int, Color> indexToColor;

        public ImageModel() { }

        // Constructor for Saved Data
        public ImageModel(string selectedFileLocation)
        {
            Mat sourceMat = Cv2.ImRead(selectedFileLocation, ImreadModes.Color);
            originalBitmap = sourceMat.ToBitmap();
            imageWidth = sourceMat.Width;
            imageHeight = sourceMat.Height;
            // A separate copy, so edits to manipulatedBitmap leave originalBitmap unchanged.
            manipulatedBitmap = new Bitmap(originalBitmap);
        }

        public ImageModel(Bitmap bitmap)
        {
            // Stores the caller's bitmap itself; only the working copy is new.
            originalBitmap = bitmap;
            imageWidth = bitmap.Width;
            imageHeight = bitmap.Height;
            manipulatedBitmap = new Bitmap(originalBitmap);
        }

        public BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            if (bitmap == null) return null;
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                // Rewinds the stream after Save so BitmapImage reads from the first byte.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes during EndInit, so the image stays usable after the using block
                // disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        // Access x and y seporately
        public IEnumerable<PointF> GetPoints() // For ColourPalette - GetPoints
        {
            List<PointF> pntsF = new List<PointF>();
            foreach(var item in points)
            {
                pntsF.Add(new PointF(item.Item1, item.Item2));
            }

            return pntsF;
        }
        public Bitmap sideBySideBitmaps(System.Drawing.Image image1, System.Drawing.Image image2, int space)
        {
            // For example, 100x80 and 120x60 with space 10 give a 230x80 canvas.
            int width = image1.Width + image2.Width + space;
            int height = Math.Max(image1.Height, image2.Height);

            Bitmap composite = new Bitmap(width, height);

            using (Graphics g = Graphics.FromImage(composite))
            {
                // The black fill shows in the gap and below the shorter image.
                g.Clear(System.Drawing.Color.Black);

                g.DrawImage(image1, 0, 0);
                g.DrawImage(image2, image1.Width + space, 0);
            }
            return composite;

        }
    }
}
