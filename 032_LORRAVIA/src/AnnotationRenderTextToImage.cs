/*
 * Renders text at a given font size to a System.Drawing image through CanvasImages, which is
 * constructed with an opaque black brush and an opaque white brush.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    public class AnnotationRenderTextToImage
    {
        public AnnotationRenderTextToImage()
        {

        }

        public System.Drawing.Image GetTextBoxImage(string text, int font_size)
        {
            CanvasImages ci = new CanvasImages(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0))
                        , new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)));
            System.Drawing.Image image = ci.drawAsTextBlock(text, font_size);

            return image;
        }
    }
}
