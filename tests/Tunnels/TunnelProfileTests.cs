using System;
using System.Collections.Generic;
using System.Linq;
using TunnelProfilerModel;
using Xunit;

namespace Tests.Tunnels
{
    /// <summary>
    /// The tunnel profile of the profiler window (042) and the tunnel designer (044): the shape's
    /// parameters go to TunnelProfileModel.useParameters (021), which samples the outline, fits
    /// the outer curve and gives its points as one closed counter-clockwise loop from the highest
    /// point, plus the top-heading curve when it is shown.
    /// </summary>
    public class TunnelProfileTests
    {
        private static double SignedArea(IList<Tuple<double, double, double>> loop)
        {
            double sum = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                var a = loop[i];
                var b = loop[(i + 1) % loop.Count];
                sum += a.Item1 * b.Item2 - b.Item1 * a.Item2;
            }
            return sum / 2;
        }

        [Fact]
        public void Square_cavern_gives_its_closed_outline()
        {
            // Radius 14, height to the corners 18, width 16, centred on (0, 0).
            var props = new SquareCavernProp();
            using (var model = new TunnelProfileModel())
            {
                model.useParameters(props, out string errMsg);

                Assert.Equal("", errMsg);
                Assert.NotNull(model.OuterCurve);
                Assert.NotNull(model.OuterCompositeCurve);
                Assert.Null(model.TopHeadingPoints);
                var loop = model.OuterPoints;
                // Starts and closes on the crown's apex.
                Assert.Equal(0, loop.First().Item1, 9);
                Assert.Equal(14, loop.First().Item2, 9);
                Assert.Equal(loop.First(), loop.Last());
                Assert.Equal(-8, loop.Min(p => p.Item1), 9);
                Assert.Equal(8, loop.Max(p => p.Item1), 9);
                Assert.Equal(14 - 18, loop.Min(p => p.Item2), 9);
                // Counter-clockwise, and the area of the walls' rectangle up to the corners plus
                // the crown's circular segment.
                double theta = 2 * Math.Asin(8.0 / 14);
                double area = 16 * (Math.Sqrt(14 * 14 - 8 * 8) + 4) + 14 * 14 / 2.0 * (theta - Math.Sin(theta));
                Assert.Equal(area, SignedArea(loop), 1);
            }
        }

        [Fact]
        public void Horseshoe_gives_its_outline_and_top_heading()
        {
            // Crown radius 3.125, height to the corners 6.25, flat invert 5 wide; the top heading
            // from elevation point 20 (on the crown) with an invert dish of 0.5.
            var props = new HorseshoeProp { ShowTop = true, topHeadElev = 20, topHeadDish = 0.5 };
            using (var model = new TunnelProfileModel())
            {
                model.useParameters(props, out string errMsg);

                Assert.Equal("", errMsg);
                var loop = model.OuterPoints;
                Assert.Equal(3.125, loop.First().Item2, 9);
                Assert.Equal(loop.First(), loop.Last());
                Assert.True(SignedArea(loop) > 0);
                Assert.Equal(-3.125, loop.Min(p => p.Item2), 9);
                // The flat invert runs from wall to wall, 5 wide (up to the spacing of the fitted
                // curve's points, which need not fall on the corners).
                var floor = loop.Where(p => Math.Abs(p.Item2 + 3.125) < 1e-9).ToList();
                Assert.InRange(floor.Min(p => p.Item1), -2.5, -2.45);
                Assert.InRange(floor.Max(p => p.Item1), 2.45, 2.5);

                var top = model.TopHeadingPoints;
                Assert.NotNull(model.TopHeadingCompositeCurve);
                var left = top.First();
                var right = top.Last();
                // Both ends on the crown circle, mirrored about the centre line, and the dish
                // 0.5 below them.
                Assert.Equal(3.125, Math.Sqrt(left.Item1 * left.Item1 + left.Item2 * left.Item2), 9);
                Assert.Equal(-left.Item1, right.Item1, 9);
                Assert.Equal(left.Item2, right.Item2, 9);
                Assert.Equal(left.Item2 - 0.5, top.Min(p => p.Item2), 9);
            }
        }

        [Fact]
        public void Five_curve_with_the_sidewall_centres_below_the_crown_centre_stays_smooth()
        {
            // Crown radius 8 centred on (0, 0) and 12 high, so the invert lies at -4 and the
            // sidewall arcs (radius 10) are centred 3 above it, below the crown centre.
            var props = new FiveCurveProp { Height = 12, Crown = 8, Sidewall = 10, Shoulder = 3, Haunch = 2, SidewallAxis = 3 };
            using (var model = new TunnelProfileModel())
            {
                model.useParameters(props, out string errMsg);

                Assert.Equal("", errMsg);
                var loop = model.OuterPoints;
                // The arcs meet tangentially, so no corner of the outline turns sharply.
                for (int i = 1; i + 1 < loop.Count; i++)
                {
                    double ax = loop[i].Item1 - loop[i - 1].Item1, ay = loop[i].Item2 - loop[i - 1].Item2;
                    double bx = loop[i + 1].Item1 - loop[i].Item1, by = loop[i + 1].Item2 - loop[i].Item2;
                    Assert.InRange(Math.Abs(Math.Atan2(ax * by - ay * bx, ax * bx + ay * by)), 0, Math.PI / 12);
                }
                Assert.True(SignedArea(loop) > 0);
            }
        }

        [Fact]
        public void Horseshoe_with_a_zero_dish_gives_a_straight_top_heading()
        {
            var props = new HorseshoeProp { ShowTop = true, topHeadElev = 20, topHeadDish = 0 };
            using (var model = new TunnelProfileModel())
            {
                model.useParameters(props, out string errMsg);

                Assert.Equal("", errMsg);
                var top = model.TopHeadingPoints;
                // Both ends on the crown circle, and every point at their height.
                Assert.Equal(3.125, Math.Sqrt(top.First().Item1 * top.First().Item1 + top.First().Item2 * top.First().Item2), 9);
                Assert.Equal(-top.First().Item1, top.Last().Item1, 9);
                Assert.All(top, p => Assert.Equal(top.First().Item2, p.Item2, 9));
            }
        }

        [Fact]
        public void Invalid_parameters_give_the_message_and_no_curves()
        {
            using (var model = new TunnelProfileModel())
            {
                model.useParameters(new SquareCavernProp(), out string errMsg);
                Assert.Equal("", errMsg);

                // Wider than the crown's diameter.
                model.useParameters(new SquareCavernProp { displayWidth = 30 }, out errMsg);

                Assert.Equal("SquareCavern Warning1: Invalid Radius or Width Parameter", errMsg);
                Assert.Null(model.OuterCurve);
                Assert.Null(model.OuterCompositeCurve);
                Assert.Null(model.TopHeadingCurve);
            }
        }

        [Fact]
        public void Imported_profile_curves_keep_their_shape_when_flattened_to_XY()
        {
            // The profile window flattens imported curves with AuxTD.ToXY (055). An ellipse whose
            // axes are turned 30 degrees in XY, and a quarter circle as a rational NURBS.
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            var turned = new devDept.Geometry.Plane(devDept.Geometry.Point3D.Origin, new devDept.Geometry.Vector3D(c, s, 0), new devDept.Geometry.Vector3D(-s, c, 0));
            var ellipse = new devDept.Eyeshot.Entities.Ellipse(turned, new devDept.Geometry.Point3D(1, 2, 0), 4, 1);
            var arc = new devDept.Eyeshot.Entities.Curve(2, new double[] { 0, 0, 0, 1, 1, 1 }, new[] {
                new devDept.Geometry.Point4D(1, 0, 0, 1), new devDept.Geometry.Point4D(1, 1, 0, Math.Sqrt(0.5)), new devDept.Geometry.Point4D(0, 1, 0, 1) });

            var expected = ellipse.PointAt(1);

            var flatEllipse = TDModelSpace2D.AuxTD.ToXY(ellipse);
            var flatArc = TDModelSpace2D.AuxTD.ToXY(arc);

            Assert.Equal(0, expected.DistanceTo(flatEllipse.PointAt(1)), 9);
            var mid = flatArc.PointAt(0.5);
            Assert.Equal(1, Math.Sqrt(mid.X * mid.X + mid.Y * mid.Y), 9);
        }
    }
}
