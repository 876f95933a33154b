// Stand-in for devDept.Eyeshot.Entities.ICurve (outside library not served by any registry): what every curve
// entity offers: its domain and parameterisation, points and tangents, length, projection, splitting and offsets.
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public interface ICurve : System.ICloneable
    {
        Point3D StartPoint { get; }

        Point3D EndPoint { get; }

        Vector3D StartTangent { get; }

        Vector3D EndTangent { get; }

        /// <summary>The parameter range the curve is defined on.</summary>
        Interval Domain { get; }

        /// <summary>Whether the end point is the start point.</summary>
        bool IsClosed { get; }

        double Length();

        Point3D PointAt(double t);

        /// <summary>The unit tangent at the parameter.</summary>
        Vector3D TangentAt(double t);

        /// <summary>The parameter of the curve point nearest to the given one; false when the nearest point is an open end the point lies beyond.</summary>
        bool Project(Point3D point, out double t);

        /// <summary>The parameter of the curve point nearest to the given one.</summary>
        bool ClosestPointTo(Point3D point, out double t);

        /// <summary>The parameter at the given length along the curve from its start.</summary>
        bool GetParamFromLength(double length, out double t);

        /// <summary>The length along the curve from its start to the parameter.</summary>
        bool GetLengthFromParam(double t, out double length);

        /// <summary>Points along the curve every given length, from start to end.</summary>
        Point3D[] GetPointsByLength(double length);

        /// <summary>Points along each piece of the curve every given length (each piece keeps its own ends).</summary>
        Point3D[] GetPointsByLengthPerSegment(double length);

        /// <summary>The simple curves the curve is made of (itself when it is one).</summary>
        ICurve[] GetIndividualCurves();

        bool IsPlanar(double tolerance, out Plane plane);

        bool IsLinear(double tolerance, out Segment3D segment);

        /// <summary>Turns the curve round: start and end swap.</summary>
        void Reverse();

        /// <summary>The part of the curve between the two parameters.</summary>
        bool SubCurve(double t0, double t1, out ICurve curve);

        /// <summary>Splits the curve at the curve point nearest to the given one.</summary>
        bool SplitBy(Point3D point, out ICurve lower, out ICurve upper);

        /// <summary>Splits the curve at the curve points nearest to the given ones, into pieces in order along it.</summary>
        bool SplitBy(IList<Point3D> points, ref ICurve[] pieces);

        /// <summary>The curve moved sideways by the amount, in the plane square to the normal.</summary>
        ICurve Offset(double amount, Vector3D planeNormal, double tolerance, bool extendAndTrim);

        /// <summary>The curve as a NURBS curve.</summary>
        Curve GetNurbsForm();

        /// <summary>Whether the curve has no length.</summary>
        bool IsPoint { get; }

        /// <summary>Whether the curve lies within the tolerance of the plane.</summary>
        bool IsInPlane(Plane plane, double tolerance);

        /// <summary>The points where the curve meets the other one.</summary>
        Point3D[] IntersectWith(ICurve other);

        /// <summary>The surface the curve sweeps when turned about the axis through the centre (angles in radians).</summary>
        Mesh RevolveAsMesh(double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices, double tolerance);

        /// <summary>The boundary representation swept by the (closed) curve along the rail.</summary>
        Brep SweepAsBrep(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary);

        /// <summary>The flat face the closed, planar curve bounds.</summary>
        Mesh TriangulatePlanar(double tolerance);
    }
}
