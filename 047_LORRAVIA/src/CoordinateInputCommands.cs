/*
 * Turns typed coordinate text into drawing points under four input modes. A mode is picked from a
 * leading flag character in the text, or else from a caller-supplied context mode, and the flag is
 * stripped before the rest goes to CoordinateStringParser. Absolute mode uses the parsed pair
 * directly; the other three modes offset from a previous point and fail when none is given. The
 * text, tooltip and flag helpers give each mode its label, help string and prefix.
 */
using System;
using System.Windows;

namespace LORRAVIA
{
    public static class CoordinateInputCommands
    {
        /// <summary>
        /// Values start at 1, so a zero-valued mode matches no member and falls to the default
        /// branch of each switch below.
        /// </summary>
        public enum eRegCoordinatesMode
        {
            [DescriptionWithFileLabel("Absolute", "Absolute")]
            ABSOLUTE = 1,
            [DescriptionWithFileLabel("Relative", "Relative")]
            RELATIVE = 2,
            [DescriptionWithFileLabel("Distance and Angle", "DistAngle")]
            DIST_ANGLE = 3,
            [DescriptionWithFileLabel("Slope Ratio", "Ratio")]
            RATIO = 4
        }

        public static string GetCoordinateModeText(eRegCoordinatesMode mode)
        {
            switch (mode)
            {
                case eRegCoordinatesMode.ABSOLUTE:
                    return "x,y";
                case eRegCoordinatesMode.RELATIVE:
                    return "Δx";
                case eRegCoordinatesMode.DIST_ANGLE:
                    return "r,θ";
                case eRegCoordinatesMode.RATIO:
                    return "y:x,d";
                default:
                    return "x,y";
            }
        }

        public static string GetCoordinateModeTooltip(eRegCoordinatesMode mode)
        {
            switch (mode)
            {
                case eRegCoordinatesMode.ABSOLUTE:
                    return "Coordinates are entered relative to (0,0)";
                case eRegCoordinatesMode.RELATIVE:
                    return "Coordinates are entered relative to the last point added";
                case eRegCoordinatesMode.DIST_ANGLE:
                    return "Coordinates are relative to the last point and require a distance (r) and an angle in degrees (θ)";
                case eRegCoordinatesMode.RATIO:
                    return "Coordinates are relative to the last point and require a rise:run (y:x) and a length (d)";
                default:
                    return "x,y";
            }
        }

        public static string GetCoordinateModeFlag(eRegCoordinatesMode mode)
        {
            switch (mode)
            {
                case eRegCoordinatesMode.ABSOLUTE:
                    return String.Empty;
                case eRegCoordinatesMode.RELATIVE:
                    return "@";
                case eRegCoordinatesMode.DIST_ANGLE:
                    return "p";
                case eRegCoordinatesMode.RATIO:
                    return "r";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Tests each mode's flag against the start of the text and returns the first match;
        /// ABSOLUTE has an empty flag, so it is skipped and is the result when nothing matches,
        /// e.g. "p10,45" gives DIST_ANGLE and "3,4" gives ABSOLUTE.
        /// </summary>
        public static eRegCoordinatesMode GetCoordinatesMode(string text)
        {
            foreach (eRegCoordinatesMode mode in Enum.GetValues(typeof(eRegCoordinatesMode)))
            {
                var flag = GetCoordinateModeFlag(mode);
                if (!String.IsNullOrWhiteSpace(flag))
                {
                    if (text.StartsWith(flag))
                    {
                        return mode;
                    }
                }
            }
            return eRegCoordinatesMode.ABSOLUTE;
        }

        public static eRegCoordinatesMode ExtractAndTrimCoordinatesMode(ref string text)
        {
            eRegCoordinatesMode mode = GetCoordinatesMode(text);
            if (mode != eRegCoordinatesMode.ABSOLUTE)
            {
                // TrimStart removes every leading occurrence of the flag's characters, so "@3,4"
                // becomes "3,4".
                text = text.TrimStart(GetCoordinateModeFlag(mode).ToCharArray());
            }

            return mode;
        }

        /// <summary>
        /// Returns false when a relative mode has no previous point, or when polar or ratio text
        /// cannot be parsed, and pt is then left unchanged; in absolute and relative modes a parse
        /// failure shows up as NaN coordinates from ParseCoordinates.
        /// </summary>
        public static bool GetTransformedPoint(ref Point pt, string input_text,
            Point? previousPt = null, eRegCoordinatesMode contextMode = eRegCoordinatesMode.ABSOLUTE)
        {
            // determine the coordinate input mode using the text flag at the beginning, or the passed contextMode
            eRegCoordinatesMode mode = ExtractAndTrimCoordinatesMode(ref input_text);
            // A flag in the text wins over contextMode, which applies only to unflagged text, so
            // "@1,1" is relative even when contextMode is DIST_ANGLE.
            if (mode == eRegCoordinatesMode.ABSOLUTE && contextMode != mode)
            {
                mode = contextMode;
            }

            switch (mode)
            {
                case eRegCoordinatesMode.ABSOLUTE:
                    pt = CoordinateStringParser.ParseCoordinates(input_text);
                    return true;
                case eRegCoordinatesMode.DIST_ANGLE:
                    if (!previousPt.HasValue)
                    {
                        return false;
                    }

                    double r = 0, theta_deg = 0;
                    if (CoordinateStringParser.ParsePolarCoordinates(input_text, ref r, ref theta_deg))
                    {
                        // Degrees are converted to radians, e.g. r=10 and θ=90 from a previous
                        // point (2,3) give dx≈0 and dy=10, for a result of about (2,13).
                        double dx = r * Math.Cos(theta_deg * Math.PI / 180);
                        double dy = r * Math.Sin(theta_deg * Math.PI / 180);
                        pt.X = previousPt.Value.X + dx;
                        pt.Y = previousPt.Value.Y + dy;
                        return true;
                    }

                    break;
                case eRegCoordinatesMode.RATIO:
                {
                    if (!previousPt.HasValue)
                    {
                        return false;
                    }

                    double ratio = 0, length = 0;
                    if (CoordinateStringParser.ParseRatioCoordinates(input_text, ref ratio, ref length))
                    {
                        // The direction (1, rise/run) is scaled to unit length so that length is
                        // the distance travelled: with ratio 0.5 and length 5 the unit vector is
                        // about (0.894, 0.447), which moves the point by about (4.47, 2.24).
                        var dir = new LORRAVIA2DVector(1, ratio);
                        dir.Normalize();
                        pt.X = previousPt.Value.X + (dir.X * length);
                        pt.Y = previousPt.Value.Y + (dir.Y * length);
                        return true;
                    }
                }

                    break;
                case eRegCoordinatesMode.RELATIVE:
                    if (!previousPt.HasValue)
                    {
                        return false;
                    }

                    // The parsed pair is an offset from the previous point, e.g. "@3,4" after
                    // (1,1) gives (4,5).
                    pt = CoordinateStringParser.ParseCoordinates(input_text);
                    pt.X = pt.X + previousPt.Value.X;
                    pt.Y = pt.Y + previousPt.Value.Y;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the mode to a point that already holds its offset in pt: every relative mode,
        /// polar and ratio included, just adds the previous point. ABSOLUTE leaves pt unchanged and
        /// returns true; a relative mode with no previous point, or an unlisted mode value, returns
        /// false.
        /// </summary>
        public static bool GetTransformedPoint(ref Point pt, eRegCoordinatesMode mode,
            Point? previousPt = null)
        {
            switch (mode)
            {
                case eRegCoordinatesMode.ABSOLUTE:
                    break;
                case eRegCoordinatesMode.DIST_ANGLE:
                case eRegCoordinatesMode.RATIO:
                case eRegCoordinatesMode.RELATIVE:
                    if (!previousPt.HasValue)
                    {
                        return false;
                    }

                    pt.X = pt.X + previousPt.Value.X;
                    pt.Y = pt.Y + previousPt.Value.Y;
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
