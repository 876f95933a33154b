using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Circle component for purposes of visualization.
    /// </summary>
    public class CircleComponent : DiscretizedComponent
    {
        protected double _radius = 1.0;

        /// <summary>
        /// Constructor for the circle component.
        /// </summary>
        /// <param name="polyline">The polyline to which the circle belongs.</param>
        /// <param name="method">The method for adding points.</param>
        /// <param name="segments">The number of segments for the discretization.</param>
        /// <param name="segment_length">The length of each segment in the discretization.</param>
        /// <param name="use_segments">Whether to use the number of segments or the target length for discretization.</param>
        /// <param name="radius">The radius of the circle, in case it's being added explicitly.</param>
        public CircleComponent(
            Polyline2 polyline,
            int method = 0,
            int segments = 32,
            double segment_length = 0.1,
            bool use_segments = true,
            double radius = 1.0
            ) : base(polyline)
        {
            // A circle needs two points, the centre and a point on the circle.
            n_pts = 2;
            _method = method;
            _radius = radius;

            _segments = segments;
            _segment_length = segment_length;
            UseSegments = use_segments;
        }

        /// <summary>
        /// The radius of the circle. Expandable to feature user-defining it explicitly through the GUI.
        /// </summary>
        public double Radius
        {
            get { return _radius; }
            set
            {
                if (value > 0.0)
                {
                    _radius = value;
                }
            }
        }

        /// <summary>
        /// Function for converting and augmenting the collection of control points.
        /// </summary>
        /// <param name="pt">The point to be handled</param>
        /// <param name="preview">Whether or not the point is still being generated, or is finalised</param>
        /// <returns>The control points including the new point</returns>
        protected override List<Point3D> updated(Point3D pt, bool preview)
        {
            List<Point3D> temp_ctrl_pts = null;

            if (_ctrl_pts != null && pt != null)
            {
                temp_ctrl_pts = _ctrl_pts.ToList();

                // In method 1 the second point is generated from the radius, so only the centre
                // click is taken.
                if (_method == 1 && Radius > 0.0 || _method != 1)
                {
                    temp_ctrl_pts.Add(pt);
                }

                temp_ctrl_pts = temp_ctrl_pts.Distinct().ToList();
                if (_method == 1 && temp_ctrl_pts.Count() == 1 && _polyline != null && _polyline.PolylineGuide != null)
                {
                    // The point on the circle is placed at the radius along the guide plane's X
                    // axis, so a single click completes the circle in method 1.
                    temp_ctrl_pts.Add(temp_ctrl_pts[0] + _polyline.PolylineGuide.GuidePlane.Plane.AxisX * _radius);
                    temp_ctrl_pts = temp_ctrl_pts.Distinct().ToList();
                }

                if (!preview)
                {
                    copy_pts(temp_ctrl_pts);
                }
            }

            return temp_ctrl_pts;
        }

        /// <summary>
        /// Function for converting a collection of points into a set of vertices.
        /// </summary>
        /// <param name="pts">The centre and a point on the circle</param>
        /// <param name="method">The method used to assemble the circle</param>
        /// <returns>The discretized circle vertices, or null if none</returns>
        protected override List<Point3D> component_function(List<Point3D> pts, int method)
        {
            List<Point3D> temp_vertices = null;
            if (pts != null && pts.Count() == n_pts)
            {
                double length = CustomVector.AbsDist(pts[0], pts[1]);

                if (_polyline != null && _polyline.DrawingPlane != null && length > 0.0 && _segment_length > 0.0)
                {
                    int n_segments = _segments;
                    if (!UseSegments)
                    {
                        // The circumference divided by the target length, rounded: radius 1,
                        // length 0.1 gives round(2π·1/0.1) = 63 segments.
                        n_segments = (int)Math.Round(2.0 * Math.PI * length / _segment_length);
                    }
                    try
                    {
                        devDept.Eyeshot.Entities.Circle temp_circle = new devDept.Eyeshot.Entities.Circle(_polyline.DrawingPlane, pts[0], length);
                        // A count of 0, reachable after rounding a small radius, makes the step
                        // length infinite or throws; the empty catch then leaves the result null.
                        temp_vertices = temp_circle.GetPointsByLength(temp_circle.Length() / n_segments).ToList();
                    }
                    catch
                    { }
                }
                // Is set even when the plane was missing or the circle failed, in which case the
                // result is null.
                ShowComponent = true;
            }
            return temp_vertices;
        }
    }
}
