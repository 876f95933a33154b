// Stand-in for Font (outside library not served by any registry): a font of an XmlBook, of which
// the suite sets only bold.
namespace libxl
{
    public class Font
    {
        internal Font()
        {
        }

        public bool bold { get; set; }
    }
}
