/*
 * Classifies edges of a tunnel profile into boundary-condition regions and stores those regions in
 * XML. FlatBCModel accepts an edge when its parameter t lies in [from, to], its region id matches,
 * and its tangent is close to the line of the given normal. SectorBCModel rejects those
 * well-aligned edges and accepts the rest only if the edge direction, projected to the XY plane,
 * falls inside the angular sector that runs from v1 through v_mid to v2. Both expose a colour, a
 * file label, cloning and a fromXML/toXML pair whose key names must match. DoubleComparer treats
 * doubles as equal when they round to the same multiple of a tolerance, so it can serve as the
 * comparer of hashed collections.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    public sealed class DoubleComparer : IEqualityComparer<double>
    {
        private readonly double tolerance_;

        public DoubleComparer(double tolerance = 1e-2)
        {
            this.tolerance_ = tolerance;
        }

        public bool Equals(double x, double y)
        {
            // Equality is bucketing, not a distance test: with the default 0.01, 1.004 → 100.4 →
            // 100 and 1.006 → 100.6 → 101 are unequal though only 0.002 apart, while 1.006 and
            // 1.014 both land on 101.
            return Math.Round(x / tolerance_) == Math.Round(y / tolerance_);
        }
        /// <summary>
        ///  Values that are equal share their hash code.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns>GetHashCode applied to the closest multiple of the tolerance </returns>
        public int GetHashCode(double pt)
        {
            double tol = tolerance_;
            // The added constant is the same for every value, so only the rounded bucket varies
            // the hash, matching what Equals compares.
            return unchecked(23 * 31) + Math.Round(pt / tol).GetHashCode();
        }
    }

    /// <summary>
    /// Band region selected by a parameter range [from, to] and a region id, both written to XML.
    /// </summary>
    public class FlatBCModel : IBCModel, ICloneable, IXMLConvertible
    {
        /// <summary>
        /// Stays -1 until a constructor, ResetRegion or fromXML sets it; is_included needs an exact
        /// match with the caller's id.
        /// </summary>
        private int id = -1;
        private double from, to;

        public int region_ref => id;
        private const string _file_label = "FlatBCModel";

        public System.Windows.Media.Color Color => System.Windows.Media.Color.FromArgb(255, 0, 255, 0);



        /// <summary>
        /// Only the region id changes; the parameter range is kept.
        /// </summary>
        public void ResetRegion(int reg)
        {
            this.id = reg;
        }
        public string FileLabel => _file_label;

        /// <summary>
        /// id, from and to are the whole state, so the copy is independent of this instance.
        /// </summary>
        public object Clone()
        {
            return new FlatBCModel(id, from, to);
        }
        public FlatBCModel(int id_, double from_, double to_)
        {
            this.id = id_;
            this.from = from_;
            this.to = to_;
        }

        /// <summary>
        /// given this tangent vector is a direction, don't compare with another orientation 
        /// </summary>
        /// <param name="tangent"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public bool is_included(devDept.Geometry.Vector3D normal, devDept.Geometry.Point3D _not_used1, devDept.Geometry.Point3D _not_used2, devDept.Geometry.Vector3D tangent, double t, int id_)
        {
            // The range test is inclusive: t equal to from or to passes.
            if (t < from)
                return false;

            if (t > to)
                return false;

            // An edge of another region is rejected even when t fits the range.
            if (id_ != id)
                return false;

            // This equals the cosine of the angle between the two only when tangent and normal are
            // unit vectors.
            double cos_aint = devDept.Geometry.Vector3D.Dot(tangent, normal);

            // For unit vectors this accepts a tangent within 60 degrees of the normal or of its
            // reverse; exactly ±0.5 is rejected. SectorBCModel.is_included rejects exactly these
            // edges, so the two models split edges between them.
            if (cos_aint > 0.5 || cos_aint < -0.5)
                return true;

            return false;
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Each field is read under the key toXML writes it with; renaming a key in only one of
            // the two methods breaks reading saved data back.
            id = xData.Item("id", id);
            from = xData.Item("from", from);
            to = xData.Item("to", to);
        }

        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("id", id);
            xData.Item("from", from);
            xData.Item("to", to);
            return xData;
        }
    }

    /// <summary>
    /// Sector regions carry no region id: region_ref is always -1 and ResetRegion does nothing.
    /// </summary>
    public class SectorBCModel : IBCModel, ICloneable, IXMLConvertible
    {
        private const string _file_label = "SectorBCModel";

        private double angle_l;
        private double angle_r;

        /// <summary>
        /// Vectors from the reference point to the first, the last and the middle outline point;
        /// is_included uses only their X and Y, and uses v_mid to tell which way the sector turns
        /// from v1 to v2.
        /// </summary>
        public devDept.Geometry.Vector3D v1;
        public devDept.Geometry.Vector3D v2;
        public devDept.Geometry.Vector3D v_mid;

        public List<devDept.Geometry.Point3D> end_ponts;

        public devDept.Geometry.Point3D first { get; private set; }
        public devDept.Geometry.Point3D last { get; private set; }

        private devDept.Geometry.Point3D ref_point;


        #region Interface
        public void ResetRegion(int reg)
        {
            // nothing
        }

        public string FileLabel => _file_label;

        public Color Color => Color.FromArgb(255, 255, 0, 0);


        public int region_ref => -1;

        public object Clone()
        {
            return new SectorBCModel(this);
        }
        #endregion

        /// <summary>
        /// Currently it is only used to mark zero displacement regions, but it can be scaled to apply a weight factor as long as their are disjoint.
        /// ref_point allows specifing this from tunnel's center or somwhere else depending on the intended effect
        /// </summary>
        #region Constructors
        public SectorBCModel()
        {
            // Default sector: v1 points along -X (180 degrees), v2 along +X (0 degrees), v_mid at
            // 45 degrees; is_included then covers directions from 0 up to, but not including, 180
            // degrees.
            v1 = new devDept.Geometry.Vector3D(new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(-1, 0, 0));
            v_mid = new devDept.Geometry.Vector3D(new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(0.5, 0.5, 0));
            v2 = new devDept.Geometry.Vector3D(new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(1, 0, 0));
            first = new devDept.Geometry.Point3D();
            last = new devDept.Geometry.Point3D();
            end_ponts = new List<devDept.Geometry.Point3D>();
        }
        public SectorBCModel(List<devDept.Geometry.Point3D> outline, devDept.Geometry.Point3D tunnel_center, List<devDept.Geometry.Point3D> endpoints)
        {
            // First() and Last() throw on an empty outline, so at least one point is required.
            first = outline.First();
            last = outline.Last();
            // For 5 points mid is 2, the third point; for 4 points it is also 2.
            int mid = outline.Count / 2;

            this.ref_point = tunnel_center;
            this.v1 = new devDept.Geometry.Vector3D(tunnel_center, first);
            this.v2 = new devDept.Geometry.Vector3D(tunnel_center, last);
            // With one or two points there is no interior point to aim v_mid at, so it falls back
            // to the mean of v1 and v2.
            if (outline.Count < 3)
                this.v_mid = (v1 + v2) / 2; // some average
            else
                this.v_mid = new devDept.Geometry.Vector3D(tunnel_center, outline[mid]);
            
            // A new list is filled, so later changes to the caller's endpoints list do not reach
            // this model.
            this.end_ponts = new List<devDept.Geometry.Point3D>();
            this.end_ponts.AddRange(endpoints);
        }

        public SectorBCModel(SectorBCModel other)
        {
            angle_l = other.angle_l;
            angle_r = other.angle_r;
            v1 = other.v1;
            v2 = other.v2;
            v_mid = other.v_mid;
            first = other.first;
            last = other.last;
            // end_ponts gets its own list; the vectors and points are assigned from other.
            this.end_ponts = new List<devDept.Geometry.Point3D>();
            this.end_ponts.AddRange(other.end_ponts);
        }

        /// <summary>
        /// Shifts both angles so start sits at 0, wrapping a negative difference once by 360, then
        /// tests mid &lt; end, so the interval is [start, end) with start included. Example: start
        /// 300, end 30, mid 10 gives end 90 and mid 70, so true. Equal start and end give an empty
        /// interval.
        /// </summary>
        private bool isBetween(double start, double end, double mid)
        {
            end = end - start < 0 ? (end - start) + 360 : (end - start);
            mid = mid - start < 0 ? (mid - start) + 360 : (mid - start);
            return mid < end;
        }

        /// <summary>
        /// Maps Atan2 output in degrees, (-180, 180], onto [0, 360]: -90 becomes 270. Only one 360
        /// is added, so values below -360 would stay negative.
        /// </summary>
        public double normalize_angle(double angle)
        {
            if (angle < 0)
                angle += 360;

            if (angle > 360)
                angle %= 360;
            return angle;
        }


        /// <summary>
        /// The expression is twice the signed area of triangle a, b, c; below -epsilon the turn a →
        /// b → c is clockwise. epsilon grows with the square of the largest coordinate, so nearly
        /// collinear points count as not clockwise.
        /// </summary>
        private bool IsClockwise(double ax, double ay, double bx, double by, double cx, double cy)
        {
            double sx = Math.Max(Math.Abs(ax), Math.Abs(ay));
            double sy = Math.Max(Math.Abs(bx), Math.Abs(by));
            double sz = Math.Max(Math.Abs(cx), Math.Abs(cy));

            double maxS = Math.Max(sx, Math.Max(sy, sz));
            double epsilon = maxS * maxS * 1e-12;
            if ((ax * by - bx * ay) - (ax * cy - cx * ay) + (bx * cy - cx * by) < -epsilon)
                return true;
            return false;
        }

        private void SwapVectors(ref devDept.Geometry.Vector3D a, ref devDept.Geometry.Vector3D b)
        {
            var t = a;
            a = b;
            b = t;
        }


        /// <summary>
        /// With c at the origin the test reduces to ax·by − bx·ay &lt; −epsilon, true when b lies
        /// clockwise of a: a = (−1, 0), b = (0.5, 0.5) gives −0.5.
        /// </summary>
        private bool IsClockwise(devDept.Geometry.Vector3D a, devDept.Geometry.Vector3D b)
        {
            return IsClockwise(a.X, a.Y, b.X, b.Y, 0, 0);
        }
        #endregion

        public bool is_included(devDept.Geometry.Vector3D normal, devDept.Geometry.Point3D from, devDept.Geometry.Point3D to, devDept.Geometry.Vector3D tangent, double t, int id)
        {
            //if no longitudinal movement?
            double cos_aint = devDept.Geometry.Vector3D.Dot(tangent, normal);

            // An edge whose tangent is within 60 degrees of the normal's line (for unit vectors)
            // is never inside a sector.
            if (cos_aint > 0.5 || cos_aint < -0.5)
                return false;

            // The angular test uses the direction from `to` toward `from`, not the normal
            // argument, and only its X and Y.
            var _normal = new devDept.Geometry.Vector3D(to, from);

            //reorder if v_mid is more clock wise
            var s1 = v1;
            var s2 = v2;
            // If v_mid is clockwise of v1, v2 becomes the start, so the sector is always walked
            // counterclockwise from s1 through v_mid to s2.
            if (IsClockwise(v1, v_mid))
                SwapVectors(ref s1, ref s2);

            // Atan2 already gives (-180, 180] degrees, so % 360 leaves the value unchanged;
            // normalize_angle below moves it into [0, 360].
            var angle = (Math.Atan2(_normal.Y, _normal.X) * 180 / Math.PI) % 360;
            var angle_l = (Math.Atan2(s1.Y, s1.X) * 180 / Math.PI) % 360;
            var angle_r = (Math.Atan2(s2.Y, s2.X) * 180 / Math.PI) % 360;
            var angle_mid = Math.Atan2(v_mid.Y, v_mid.X) * 180 / Math.PI % 360;

            angle = normalize_angle(angle);
            angle_l = normalize_angle(angle_l);
            angle_r = normalize_angle(angle_r);
            angle_mid = normalize_angle(angle_mid);
            double eps = 0;

            // The sector is tested as two half-open pieces, [s1, mid) and [mid, s2), each wrapping
            // past 360 if needed. Default sector: v_mid is clockwise of v1, so s1 = v2 at 0, s2 =
            // v1 at 180 and mid is 45, giving [0, 45) ∪ [45, 180); a direction at 90 is inside,
            // one at 180 or 270 is not. With eps 0 the shifts have no effect.
            return isBetween(angle_l - eps, angle_mid, angle + eps) || isBetween(angle_mid - eps, angle_r, angle + eps);
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Every key here mirrors one in toXML.
            angle_l = xData.Item("angle_l", angle_l);
            angle_r = xData.Item("angle_r", angle_r);

            v1.X = xData.Item("v1.x", v1.X);
            v1.Y = xData.Item("v1.y", v1.Y);
            v1.Z = xData.Item("v1.z", v1.Z);

            v2.X = xData.Item("v2.x", v2.X);
            v2.Y = xData.Item("v2.y", v2.Y);
            v2.Z = xData.Item("v2.z", v2.Z);

            v_mid.X = xData.Item("v_mid.x", v_mid.X);
            v_mid.Y = xData.Item("v_mid.y", v_mid.Y);
            v_mid.Z = xData.Item("v_mid.z", v_mid.Z);

            // first and last have private setters but are changed in place through their
            // coordinates.
            first.X = xData.Item("first.x", first.X);
            first.Y = xData.Item("first.y", first.Y);
            first.Z = xData.Item("first.z", first.Z);

            last.X = xData.Item("last.x", last.X);
            last.Y = xData.Item("last.y", last.Y);
            last.Z = xData.Item("last.z", last.Z);

            // After the count come three indexed keys per point, such as end_ponts.x0; each point
            // read is appended to end_ponts.
            int count = xData.Item("end_ponts.Count", 0);
            for (int i = 0; i < count; i++)
            {
                var p = new devDept.Geometry.Point3D();
                p.X = xData.Item("end_ponts.x" + i.ToString(), p.X);
                p.Y = xData.Item("end_ponts.y" + i.ToString(), p.Y);
                p.Z = xData.Item("end_ponts.z" + i.ToString(), p.Z);

                end_ponts.Add(p);
            }
        }
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("angle_l", angle_l);
            xData.Item("angle_r", angle_r);

            xData.Item("v1.x", v1.X);
            xData.Item("v1.y", v1.Y);
            xData.Item("v1.z", v1.Z);

            xData.Item("v2.x", v2.X);
            xData.Item("v2.y", v2.Y);
            xData.Item("v2.z", v2.Z);

            xData.Item("v_mid.x", v_mid.X);
            xData.Item("v_mid.y", v_mid.Y);
            xData.Item("v_mid.z", v_mid.Z);

            xData.Item("first.x", first.X);
            xData.Item("first.y", first.Y);
            xData.Item("first.z", first.Z);

            xData.Item("last.x", last.X);
            xData.Item("last.y", last.Y);
            xData.Item("last.z", last.Z);

            // The count is written before the points so fromXML knows how many indexed keys to
            // read.
            int count = this.end_ponts.Count;
            xData.Item("end_ponts.Count", count);

            for (int i = 0; i < count; i++)
            {
                xData.Item("end_ponts.x" + i.ToString(), end_ponts[i].X);
                xData.Item("end_ponts.y" + i.ToString(), end_ponts[i].Y);
                xData.Item("end_ponts.z" + i.ToString(), end_ponts[i].Z);
            }
            return xData;
        }

    }
}
