/*
 * Restyles one viewport's view cube and coordinate system icon with the active theme's colours
 * from ThemeControl.GetViewportColor. It uses the same keys as the per-viewport theming in
 * EyeshotUserControl.
 */
using devDept.Eyeshot;
using LORRAVIA.UserInterface;
using System.Windows.Media;

namespace LORRAVIA
{
    public static class ThemeControl3D
    {
        /// <summary>
        /// Both ViewCubeIcon and CoordinateSystemIcon are dereferenced, so the viewport must have
        /// both. Colours are read when called, so this must run again after a theme change. All six
        /// cube faces share one key.
        /// </summary>
        public static void ThemeViewport(Viewport viewport)
        {
            viewport.ViewCubeIcon.BackColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewport.ViewCubeIcon.FrontColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewport.ViewCubeIcon.TopColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewport.ViewCubeIcon.LeftColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewport.ViewCubeIcon.RightColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewport.ViewCubeIcon.BottomColor = ThemeControl.GetViewportColor("ViewCubeFace");

            viewport.ViewCubeIcon.TextColor = ThemeControl.GetViewportColor("ViewCubeText");

            viewport.ViewCubeIcon.EdgeColor = ThemeControl.GetViewportColor("ViewCubeEdges");

            //Labels text color in ring
            viewport.ViewCubeIcon.FrontRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewport.ViewCubeIcon.BackRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewport.ViewCubeIcon.LeftRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewport.ViewCubeIcon.RightRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");

            //Color when hovering
            viewport.ViewCubeIcon.HighlightColor = ThemeControl.GetViewportColor("ViewCubeHighlight");

            // The axis labels reuse the ring-text colour rather than a key of their own.
            viewport.CoordinateSystemIcon.LabelColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewport.CoordinateSystemIcon.ArrowColorX = ThemeControl.GetViewportColor("CoordinateArrowX");
            viewport.CoordinateSystemIcon.ArrowColorY = ThemeControl.GetViewportColor("CoordinateArrowY");
            viewport.CoordinateSystemIcon.ArrowColorZ = ThemeControl.GetViewportColor("CoordinateArrowZ");
        }
    }
}
