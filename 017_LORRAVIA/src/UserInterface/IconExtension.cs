/*
 * A XAML markup extension that returns one frame of the icon named by Source, using IconControl's
 * decoder. It returns the frame whose width equals Size, or otherwise the narrowest frame.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace LORRAVIA.UserInterface
{
    public class IconExtension : MarkupExtension
    {
        public string Source { get; set; }
        public int Size { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            BitmapFrame bitmap = null;

            try
            {
                var decoder = IconControl.getBitmapDecoder(this.Source);

                // The shorter constructors pass -1, which skips the exact-width match. Any
                // exception thrown while decoding or selecting, including two frames of equal
                // width for SingleOrDefault, leaves the result null.
                if (0 <= Size)
                {
                    bitmap = decoder.Frames.SingleOrDefault(f => f.Width == this.Size);
                }
                if (bitmap == null)
                {
                    bitmap = decoder.Frames.OrderBy(f => f.Width).First();
                }
            }
            catch (Exception)
            {
                
            }

            return bitmap;
        }

        public IconExtension(string source, int size)
        {
            this.Source = source;
            this.Size = size;
        }
        public IconExtension(string source)
            : this(source, -1)
        {
        }

        public IconExtension()
            : this("", -1)
        { }
    }
}
