// Stand-in for devDept.Eyeshot.silhouettesDrawingType (outside library not served by any registry): when silhouettes are drawn.

namespace devDept.Eyeshot
{
    public enum silhouettesDrawingType
    {
        None,
        Never,
        LastFrame,
        Always,
    }
}
