/*
 * Holds the ways a Z coordinate can be defined: height above a surface, an absolute value, on the
 * surface, or custom. Each way has a display text and a file label.
 */
using LORRAVIA;

namespace Rocfall3
{
    public static class Rocfall3GeometryNodeExtension
    {
        public enum eDefineZMethod
        {
            [DescriptionWithFileLabel("Height Above Surface", "HeightAboveSurface")]
            BY_HEIGHT,
            [DescriptionWithFileLabel("Absolute Value", "AbsoluteValue")]
            BY_VALUE,
            [DescriptionWithFileLabel("On Surface", "OnSurface")]
            ON_SURFACE,
            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM
        }
    }
}
