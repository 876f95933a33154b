// Stand-in for devDept.Eyeshot.CameraEyePosType (outside library not served by any registry): which eye a stereo camera renders for.

namespace devDept.Eyeshot
{
    public enum CameraEyePosType
    {
        Center,
        Left,
        Right,
    }
}
