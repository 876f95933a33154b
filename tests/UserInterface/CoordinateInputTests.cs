using System;
using System.Windows;
using LORRAVIA;
using Xunit;
using Mode = LORRAVIA.CoordinateInputCommands.eRegCoordinatesMode;

namespace Tests.UserInterface
{
    /// <summary>
    /// Typed coordinates of the 2D drawing tools (047): the polyline tool hands the typed text to
    /// CoordinateInputCommands.GetTransformedPoint with the last point added, and the mode flag at
    /// the start of the text ("@" relative, "p" distance and angle, "r" slope ratio) picks how
    /// CoordinateStringParser reads it.
    /// </summary>
    public class CoordinateInputTests
    {
        private static Point Typed(string text, Point? previous = null, Mode context = Mode.ABSOLUTE)
        {
            var pt = new Point();
            Assert.True(CoordinateInputCommands.GetTransformedPoint(ref pt, text, previous, context));
            return pt;
        }

        private static void Near(double x, double y, Point pt)
        {
            Assert.Equal(x, pt.X, 9);
            Assert.Equal(y, pt.Y, 9);
        }

        [Fact]
        public void Typed_x_y_gives_that_point()
        {
            Near(3, -4.5, Typed("3,-4.5"));
            // Separators may repeat and words in between are skipped: the first two numbers count.
            Near(3, 4, Typed("x 3, y 4, 7"));
        }

        [Fact]
        public void Flagged_text_is_taken_from_the_last_point()
        {
            var last = new Point(10, 10);
            Near(11, 8, Typed("@1,-2", last));
            // r, θ in degrees counter-clockwise from +X.
            Near(10, 20, Typed("p10,90", last));
            Near(10 - 5 * Math.Sqrt(2), 10 - 5 * Math.Sqrt(2), Typed("p10 225", last));
            // rise:run,length: 3:4 with length 5 moves by (4, 3); the direction always points to +X.
            Near(14, 13, Typed("r3:4,5", last));
            Near(14, 7, Typed("r-3:4,5", last));
            // Unflagged text follows the tool's mode; a flag overrides it.
            Near(10, 20, Typed("10,90", last, Mode.DIST_ANGLE));
            Near(3, 4, Typed("3,4", last, Mode.ABSOLUTE));
            Near(13, 14, Typed("@3,4", last, Mode.DIST_ANGLE));
        }

        [Fact]
        public void Malformed_text_gives_no_point()
        {
            var last = new Point(10, 10);
            // Absolute and relative text that holds fewer than two numbers gives a NaN point,
            // which the tool checks for.
            Point pt = Typed("abc");
            Assert.True(double.IsNaN(pt.X) && double.IsNaN(pt.Y));
            pt = Typed("@5", last);
            Assert.True(double.IsNaN(pt.X) && double.IsNaN(pt.Y));
            Assert.False(CoordinateStringParser.ParseCoordinates("3", out _));

            pt = new Point(1, 1);
            // A zero run, a ratio without ':' and an angle that is no number are refused.
            Assert.False(CoordinateInputCommands.GetTransformedPoint(ref pt, "r3:0,5", last));
            Assert.False(CoordinateInputCommands.GetTransformedPoint(ref pt, "r3,5", last));
            Assert.False(CoordinateInputCommands.GetTransformedPoint(ref pt, "p10,north", last));
            // The modes that start from the last point need one.
            Assert.False(CoordinateInputCommands.GetTransformedPoint(ref pt, "@1,2"));
            Assert.False(CoordinateInputCommands.GetTransformedPoint(ref pt, "p10,90"));
            Assert.False(CoordinateInputCommands.GetTransformedPoint(ref pt, "r3:4,5"));
            Assert.Equal(new Point(1, 1), pt);
        }
    }
}
