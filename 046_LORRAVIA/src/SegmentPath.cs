/*
 * A named path given by a curve, optionally tied to a geometry node, with flags for whether the
 * user defined it and whether it carries a custom direction vector. Name, Curve and PathNode
 * notify only on an actual change, while the flags and the vector can only be set by the
 * constructors or subclasses. Static factories build straight-line paths along axes or along a
 * given direction, and these are never marked as user-defined.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;

namespace LORRAVIA
{
    public class SegmentPath : PropertyChangedRaiser
    {
        string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        ICurve _curve;
        public ICurve Curve
        {
            get => _curve;
            set
            {
                if (_curve != value)
                {
                    _curve = value;
                    RaisePropertyChanged(nameof(Curve));
                }
            }
        }

        GeometryNode _pathNode;
        public GeometryNode PathNode
        {
            get => _pathNode;
            set
            {
                if (_pathNode != value)
                {
                    _pathNode = value;
                    RaisePropertyChanged(nameof(PathNode));
                }
            }
        }

        /// <summary>
        /// The protected setters mean these values are fixed after construction except by
        /// subclasses.
        /// </summary>
        public bool IsUserDefined { get; protected set; }
        public bool IsCustomVector { get; protected set; }
        public Vector3D CustomVector { get; protected set; }

        public SegmentPath(string name, ICurve curve, GeometryNode pathNode, bool user_defined = true, bool use_custom_vector = false, Vector3D custom_vector = null)
        {
            Name = name;
            Curve = curve;
            PathNode = pathNode;
            IsUserDefined = user_defined;
            IsCustomVector = use_custom_vector;
            // A null vector becomes the zero vector, so after this constructor CustomVector is
            // never null.
            CustomVector = custom_vector == null ? new Vector3D(0, 0, 0) : custom_vector;
        }

        /// <summary>
        /// The copy assigns the same Curve, PathNode and CustomVector objects, so later changes to
        /// those objects are seen by both paths.
        /// </summary>
        public SegmentPath(SegmentPath other)
        {
            Name = other.Name;
            Curve = other.Curve;
            PathNode = other.PathNode;
            IsUserDefined = other.IsUserDefined;
            IsCustomVector = other.IsCustomVector;
            CustomVector = other.CustomVector;
        }

        /// <summary>
        /// Axis paths have no path node, are not user-defined and use the zero vector as their
        /// custom vector.
        /// </summary>
        public static SegmentPath XAxis(Point3D start, Point3D end)
        {
            return new SegmentPath("X Axis", new Line(start, end), null, false, false, null);
        }
        public static SegmentPath YAxis(Point3D start, Point3D end)
        {
            return new SegmentPath("Y Axis", new Line(start, end), null, false, false, null);
        }
        public static SegmentPath ZAxis(Point3D start, Point3D end)
        {
            return new SegmentPath("Z Axis", new Line(start, end), null, false, false, null);
        }
        /// <summary>
        /// The line runs from start to end regardless of v, and v only fills CustomVector with the
        /// custom-vector flag on.
        /// </summary>
        public static SegmentPath Direction(string name, Point3D start, Point3D end, Vector3D v)
        {
            // v is normalized in place, so the caller's vector changes too; for example, (3, 4, 0)
            // becomes (0.6, 0.8, 0).
            v.Normalize();
            return new SegmentPath(name, new Line(start, end), null, false, true, v);
        }
    }
}
