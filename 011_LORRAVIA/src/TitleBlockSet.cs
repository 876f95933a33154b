using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORRAVIA
{
    /// <summary>
    /// The title blocks of printed pages, kept by the workspace: the header and the footer, and
    /// the images title blocks can show. Image 0 is always a blank image, used where a block
    /// wants space of an image's height; the images added follow it.
    /// </summary>
    public class TitleBlockSet
    {
        private readonly List<ImageSource> _images = new List<ImageSource>();

        public TitleBlockSet()
        {
            var blank = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
            blank.Freeze();
            _images.Add(blank);
        }

        public TitleBlock header { get; set; } = new TitleBlock(TitleBlock.titleBlockDesign.kNone);

        public TitleBlock footer { get; set; } = new TitleBlock(TitleBlock.titleBlockDesign.kSimple);

        /// <summary>
        /// The images, image 0 being the blank one.
        /// </summary>
        public IReadOnlyList<ImageSource> Images => _images;

        /// <summary>
        /// Adds an image (such as a company logo read from a file) and returns its index.
        /// </summary>
        public int AddImage(ImageSource image)
        {
            _images.Add(image);
            return _images.Count - 1;
        }

        /// <summary>
        /// A new image control showing the image of the index, or null when there is none.
        /// </summary>
        public System.Windows.Controls.Image GetTitleBlockImageAsControlImage(int index)
        {
            if (index < 0 || index >= _images.Count)
                return null;
            return new System.Windows.Controls.Image { Source = _images[index], Stretch = Stretch.Uniform };
        }
    }
}
