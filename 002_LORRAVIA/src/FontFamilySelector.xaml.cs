/*
 * Contract for getting and setting a font name on an object.
 */
namespace LORRAVIA
{
    public interface IFontProperty
    {
        string get_font_name();
        void set_font_name(string fontName);
    }
}
