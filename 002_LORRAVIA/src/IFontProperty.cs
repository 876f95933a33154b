/*
 * Gets and sets a font name as a string through a pair of methods.
 */
namespace LORRAVIA
{
    public interface IFontProperty
    {
        string get_font_name();
        void set_font_name(string fontName);
    }
}
