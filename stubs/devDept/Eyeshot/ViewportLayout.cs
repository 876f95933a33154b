// Stand-in for devDept.Eyeshot.ViewportLayout (outside library not served by any registry): the older name of the viewport control; a Model that draws nothing.

namespace devDept.Eyeshot
{
    public class ViewportLayout : Model
    {
    }
}
