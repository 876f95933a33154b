/*
 * Applies the application theme to an Eyeshot viewport by looking up named colours through
 * ThemeControl.GetViewportColor and assigning them to the view cube and coordinate-system icons.
 * The single static method changes only colours, so it can be run on any existing viewport, and
 * running it again reapplies whatever the theme currently returns.
 */
using devDept.Eyeshot;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public static class ThemeControl3D
    {
        public static void CreateViewport(Viewport NewViewport)
        {
            // All six cube faces share the "ViewCubeFace" colour, so the cube has no per-face
            // shading.
            NewViewport.ViewCubeIcon.BackColor = ThemeControl.GetViewportColor("ViewCubeFace");
            NewViewport.ViewCubeIcon.FrontColor = ThemeControl.GetViewportColor("ViewCubeFace");
            NewViewport.ViewCubeIcon.TopColor = ThemeControl.GetViewportColor("ViewCubeFace");
            NewViewport.ViewCubeIcon.LeftColor = ThemeControl.GetViewportColor("ViewCubeFace");
            NewViewport.ViewCubeIcon.RightColor = ThemeControl.GetViewportColor("ViewCubeFace");
            NewViewport.ViewCubeIcon.BottomColor = ThemeControl.GetViewportColor("ViewCubeFace");

            NewViewport.ViewCubeIcon.TextColor = ThemeControl.GetViewportColor("ViewCubeText");
            NewViewport.ViewCubeIcon.EdgeColor = ThemeControl.GetViewportColor("ViewCubeEdges");

            // The "ViewCubeRingText" colour serves all four ring labels and is reused below for
            // the coordinate icon's axis labels.
            NewViewport.ViewCubeIcon.FrontRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            NewViewport.ViewCubeIcon.BackRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            NewViewport.ViewCubeIcon.LeftRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            NewViewport.ViewCubeIcon.RightRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");

            NewViewport.ViewCubeIcon.HighlightColor = ThemeControl.GetViewportColor("ViewCubeHighlight");

            NewViewport.CoordinateSystemIcon.LabelColor = ThemeControl.GetViewportColor("ViewCubeRingText");

            // Each axis arrow has its own colour key, unlike the shared face and ring colours.
            NewViewport.CoordinateSystemIcon.ArrowColorX = ThemeControl.GetViewportColor("CoordinateArrowX");
            NewViewport.CoordinateSystemIcon.ArrowColorY = ThemeControl.GetViewportColor("CoordinateArrowY");
            NewViewport.CoordinateSystemIcon.ArrowColorZ = ThemeControl.GetViewportColor("CoordinateArrowZ");

        }
        
    }
}
