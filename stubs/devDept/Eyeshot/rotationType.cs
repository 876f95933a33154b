// Stand-in for devDept.Eyeshot.rotationType (outside library not served by any registry): the camera rotation styles.

namespace devDept.Eyeshot
{
    public enum rotationType
    {
        Trackball,
        Turntable,
    }
}
