/*
 * Checks the colour k-means segmentation extension and the ImageProcessing helpers that work on
 * its result, using a small synthetic image whose left half is red and right half blue. Each test
 * builds that image with TwoColourImage, segments it into a grid of cluster labels indexed
 * [row][column] plus a label-to-colour map, and then checks the labels, the map, the recoloured
 * bitmap or the outline built from the grid. The last test checks that asking for more clusters
 * than there are pixels makes OpenCV throw.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageSegmentation.ImageManipulationStaticClasses;
using OpenCvSharp;
using Xunit;

namespace Tests.ImageSegmentation
{
    public class KMeansSegmentationTests
    {
        /// <summary>A width x height image, red on its left half and blue on its right half.</summary>
        private static Bitmap TwoColourImage(int width, int height)
        {
            var image = new Bitmap(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // width / 2 is integer division: for width 8, columns 0 to 3 are red and 4 to
                    // 7 blue, and for an odd width the middle column falls in the blue half.
                    image.SetPixel(x, y, x < width / 2 ? Color.FromArgb(220, 20, 20) : Color.FromArgb(20, 20, 220));
                }
            }
            return image;
        }

        [Fact]
        public void KMeans_SplitsATwoColourImageIntoItsTwoHalves()
        {
            var image = TwoColourImage(8, 6);

            // The call does not fix which cluster gets which number, so the tests read the two
            // labels back from known pixels instead of assuming 0 and 1.
            List<List<int>> grid = image.KMeansClusteringSegmentationUsingColor(2, out Dictionary<int, Color> indexToColor);

            // One label per pixel, row by row.
            Assert.Equal(6, grid.Count);
            Assert.All(grid, row => Assert.Equal(8, row.Count));

            // The top-left and top-right pixels lie in opposite halves, so they give the two
            // labels that every other pixel is compared against.
            int left = grid[0][0];
            int right = grid[0][7];
            Assert.NotEqual(left, right);
            for (int y = 0; y < 6; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    Assert.Equal(x < 4 ? left : right, grid[y][x]);
                }
            }

            // Each cluster's colour is its centre, back in RGB: the left one red, the right one blue.
            Assert.Equal(2, indexToColor.Count);
            Color red = indexToColor[left];
            Color blue = indexToColor[right];
            // The bounds are loose because the centres come out of k-means; the image's own
            // colours are (220, 20, 20) and (20, 20, 220).
            Assert.True(red.R > 180 && red.B < 60, red.ToString());
            Assert.True(blue.B > 180 && blue.R < 60, blue.ToString());
        }

        [Fact]
        public void ColouredResult_PaintsEachPixelWithItsClusterColour()
        {
            var image = TwoColourImage(8, 6);
            List<List<int>> grid = image.KMeansClusteringSegmentationUsingColor(2, out Dictionary<int, Color> indexToColor);

            Bitmap coloured = ImageProcessing.ColorImage(grid, indexToColor);

            Assert.Equal(8, coloured.Width);
            Assert.Equal(6, coloured.Height);
            // The bitmap is addressed (x, y) while the grid is [y][x], so GetPixel(1, 2) pairs
            // with grid[2][1].
            Assert.Equal(indexToColor[grid[2][1]].ToArgb(), coloured.GetPixel(1, 2).ToArgb());
            Assert.Equal(indexToColor[grid[5][6]].ToArgb(), coloured.GetPixel(6, 5).ToArgb());
        }

        [Fact]
        public void OutlineSegment_MarksOnlyTheBorderOfTheChosenCluster()
        {
            var image = TwoColourImage(8, 6);
            List<List<int>> grid = image.KMeansClusteringSegmentationUsingColor(2, out _);
            int left = grid[0][0];

            // As the assertions below show, -1 marks border pixels of the chosen cluster and -2
            // marks every other pixel.
            List<List<int>> outline = ImageProcessing.outlineSegment(grid, left, -1, -2);

            // Pixels of the other cluster are never marked.
            Assert.True(Enumerable.Range(0, 6).All(y => Enumerable.Range(4, 4).All(x => outline[y][x] == -2)));
            // The left half's border is marked somewhere, and an inner pixel is not.
            Assert.Contains(outline.SelectMany(r => r), v => v == -1);
            // Row 2, column 1 has left-half pixels on all four sides, so it is inside the red
            // block and not on its border.
            Assert.Equal(-2, outline[2][1]);
        }

        [Fact]
        public void KMeans_AsksForMoreClustersThanPixels_Throws()
        {
            // A 2 x 2 image gives only 4 samples, fewer than the 10 clusters asked for.
            var image = TwoColourImage(2, 2);

            Assert.ThrowsAny<OpenCVException>(() => image.KMeansClusteringSegmentationUsingColor(10, out _));
        }
    }
}
