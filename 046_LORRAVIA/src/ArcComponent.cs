using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;

namespace LORRAVIA
{
    using Geometry = devDept.Geometry;

    /// <summary>
    /// This class encapsulates the working logic for creating and drawing an arc, based on input from user as well as several ways of discretizing.
    /// </summary>
    public class ArcComponent: DiscretizedComponent
    {
        private double _radius;
        protected double _angle;

        /// <summary>
        /// Constructor for the arc component
        /// </summary>
        /// <param name="polyline">The polyline to which this component belongs</param>
        /// <param name="method">The method for adding points to form the arc</param>
        /// <param name="segments">The number of segments for the discretization</param>
        /// <param name="segment_length">The length of each individual segment</param>
        /// <param name="use_segments">Whether to use the number of segments or the target length for discretization</param>
        /// <param name="angle">The angle of the arc, in degrees</param>
        public ArcComponent(
            Polyline2 polyline,
            int method = 0,
            int segments = 32,
            double segment_length = 0.1,
            bool use_segments = true,
            double angle = 90.0
            ) : base(polyline, method, segments, segment_length, use_segments)
        {
            n_pts = 3;
            _method = method;
            // Stored in radians although the constructor parameter and the Angle setter take
            // degrees. The getter converts back to degrees.
            _angle = angle * Math.PI / 180.0;

            _segments = segments;
            _segment_length = segment_length;
            UseSegments = use_segments;
        }

        /// <summary>
        /// The angle to be rendered
        /// </summary>
        public double Angle
        {
            get { return _angle * 180.0 / Math.PI; }
            set
            {
                _angle = value * Math.PI / 180.0;
            }
        }

        public override void Reset()
        {
            // The arc starts from the polyline's last vertex, making it the first control point,
            // so the arc continues the chain and only two clicks are needed.
            _ctrl_pts.Clear();

            if (_polyline != null && _polyline.Vertices.Count() > 0)
            {
                _ctrl_pts.Add(_polyline.Vertices.Last());
            }
        }

        /// <summary>
        /// Implementation of method for determinging the control points of the arc, having accumulated the input so far.
        /// </summary>
        /// <param name="pt">The point to be handled</param>
        /// <param name="preview">Whether or not the point is still being generated, or is finalised</param>
        /// <returns>The control points including the new point</returns>
        protected override List<Point3D> updated(Point3D pt, bool preview)
        {
            List<Point3D> temp_ctrl_pts = null;

            if (_ctrl_pts != null && pt != null)
            {
                temp_ctrl_pts = _ctrl_pts.ToList() ;

                // In method 2 a zero angle keeps the new point from being added, so the three
                // points needed to build the arc never exist.
                if (_method == 2 && Angle != 0.0 || _method != 2)
                {
                    temp_ctrl_pts.Add(pt);
                }

                temp_ctrl_pts = temp_ctrl_pts.Distinct().ToList();
                // Method 2 treats the second point as the centre. Both points are projected onto
                // the drawing plane, the start is rotated by half the angle to give the mid point,
                // then rotated again to give the end; with 90 degrees the mid point lies at 45 and
                // the end at 90.
                if (_method == 2 && temp_ctrl_pts.Count() == 2 && _polyline != null && _polyline.DrawingPlane != null && Angle != 0.0)
                {
                    Geometry.Point3D center = Guide.ProjectedPoint3D(_polyline.DrawingPlane, temp_ctrl_pts[1], false);
                    Geometry.Vector3D x = Vector3D.Subtract(Guide.ProjectedPoint3D(_polyline.DrawingPlane, temp_ctrl_pts[0], false), center);
                    _radius = x.Length;
                    x.Normalize();
                    Geometry.Rotation r = new Geometry.Rotation(_angle / 2.0, (Geometry.Vector3D)_polyline.DrawingPlane.AxisZ);
                    x.TransformBy(r);

                    temp_ctrl_pts[1] = center + x * _radius;

                    x.TransformBy(r);
                    temp_ctrl_pts.Add(center + x * _radius);
                    // Distinct may drop a point that coincides with another, for instance with a
                    // full 360-degree turn, and the arc is then not built because the count no
                    // longer equals n_pts.
                    temp_ctrl_pts = temp_ctrl_pts.Distinct().ToList();
                }
 
                if (!preview)
                {
                    // Only a committed click overwrites the stored control points; a preview works
                    // on a copy.
                    copy_pts(temp_ctrl_pts);
                }
            }

            return temp_ctrl_pts;
        }

        /// <summary>
        /// Implementation of method for converting a the control points to vertices
        /// </summary>
        /// <param name="pts">The control vertices</param>
        /// <param name="method">Based on input from user and given to in method in derived class</param>
        /// <returns>The discretized arc vertices, or null if none</returns>
        protected override List<Point3D> component_function(List<Point3D> pts, int method)
        {
            List<Point3D> temp_vertices = null;
            if (pts != null && pts.Count() == n_pts)
            {
                // Exactly one of the two limits is active; the other is set to -1 as a marker.
                int segments = UseSegments? Segments : -1;
                double length = UseSegments? -1 : SegmentLength;
                Plane plane = null;

                try
                {
                    if (pts.Count >= 3)
                    {
                        // The plane passes through the three control points; collinear points are
                        // expected to throw, and the empty catch then leaves the result null.
                        plane = new Plane(pts[0], pts[1], pts[2]);
                    }
                    else if (_polyline != null && _polyline.DrawingPlane != null)
                    {
                        plane = _polyline.DrawingPlane.Clone() as Plane;
                    }

                    if (pts.Count >= 3)
                    {
                        switch (method)
                        {
                            case 0:
                                temp_vertices = CustomArc.DiscretizedArc(pts[0], pts[1], pts[2], plane, new Tuple<int, double>(segments, length));
                                break;
                            case 1:
                                // Method 1 builds the arc with pts[1] passed first, and it always
                                // splits into _segments pieces, ignoring UseSegments and
                                // SegmentLength.
                                devDept.Eyeshot.Entities.Arc temp  = new devDept.Eyeshot.Entities.Arc(pts[1], pts[0], pts[2]);
                                temp_vertices = temp.GetPointsByLength(temp.Length() / _segments).ToList();
                                break;
                            case 2:
                                temp_vertices = CustomArc.DiscretizedArc(pts[0], pts[1], pts[2], plane, new Tuple<int, double>(segments, length)); ;
                                break;
                        }
                    }
                    // Is set only when no exception occurred; a throw leaves the previous
                    // visibility.
                    ShowComponent = true;
                }
                catch
                { }
            }

            return temp_vertices;
        }
    }
}
