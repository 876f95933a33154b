using System.Windows.Media.Media3D;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The center point sizes of the points and labels
    /// </summary>
    public static class FieldPointsConstants
    {
        /// <summary>
        /// The point size for the fieldpoints Entity
        /// </summary>
        public const float POINT_SIZE = 6f;
        /// <summary>
        /// The point size for the first point of the fieldpoints Entity
        /// </summary>
        public const float POINT_SIZE_FIRST = 11f;

        static FieldPointsConstants()
        {
            // NO_DATA_COLOR is read from the theme once, when the type is first used. It keeps
            // that value after a theme change unless it is set again.
            NO_DATA_COLOR = ThemeControl.GetViewportColor("NodeTextColor").ToMediaColor();
        }
        /// <summary>
        /// The grey colour of any point whose value is unavailable
        /// </summary>
        public static System.Windows.Media.Color NO_DATA_COLOR { get; set; }
    }
}
