// Stand-in for devDept.Eyeshot.backgroundStyleType (outside library not served by any registry): the viewport background styles.

namespace devDept.Eyeshot
{
    public enum backgroundStyleType
    {
        Solid,
        LinearGradient,
        BiLinearGradient,
        TriLinearGradient,
        Bitmap,
    }
}
