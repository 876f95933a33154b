/*
 * Read-only lookup of the MaterialInfo at each pixel coordinate, plus the map's width and height.
 */
using static System.Net.Mime.MediaTypeNames;

namespace ImageSegmentation.Models
{
    public interface IImageSegmentationMap
    {
        int Width { get; }
        int Height { get; }

        MaterialInfo GetMaterial(int x, int y);
    }
}
