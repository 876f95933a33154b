// Stand-in for devDept.Eyeshot.colorThemeType (outside library not served by any registry): the icon colour themes.

namespace devDept.Eyeshot
{
    public enum colorThemeType
    {
        Auto,
        Light,
        Dark,
    }
}
