/*
 * An operation node that sweeps a profile (parent 0) along a rail (parent 1) and replaces its
 * children with a single derived geometry node holding the result. Before sweeping, a clone of the
 * profile is centred, rolled about its own normal, turned to face ProfileNormal, moved to the
 * rail's start and shifted by ProfileOffset within its plane. The rail is cloned and reversed if
 * ReversePath is set. perform passes both to getSweep, which turns the rail into a LinearPath and
 * sweeps curve profiles as plain meshes and open-surface profiles as solid region meshes,
 * returning null on failure. PointAt, TangentAt and SectionCurvesAt query the rail and the
 * produced mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    public class SweepNode : OperationNode
    {
        private Point2D _profile_offset = null;
        private Vector3D _profileNormal = null;
        private double _profileRollAngleRadians = 0;

        /// <summary>
        /// growParents(2) must run before the Profile and Rail setters, because those setters write
        /// parent slots 0 and 1.
        /// </summary>
        public SweepNode(string uid, string name, GeometryNode profile, GeometryNode rail, bool close_volume, bool reverse_path, Point2D profile_offset, Vector3D profileNormal, double profileRollAngleRadians, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType = NodeType + "Sweep";
            FileLabel = "SweepNode";
            growParents(2);
            Profile = profile;
            Rail = rail;
            CloseVolume = close_volume;
            ReversePath = reverse_path;
            ProfileOffset = profile_offset;
            ProfileNormal = profileNormal;
            ProfileRollAngleRadians = profileRollAngleRadians;
        }



        #region Parents

        public GeometryNode Profile
        {
            get { return Parents[0] as GeometryNode; }
            private set { setParent(0, value); }
        }

        /// <summary>
        /// Recomputed on every read from the profile's clean entity, so each read returns a new
        /// positioned clone, or null when there is no profile.
        /// </summary>
        public Entity OrientedProfile
        {
            get
            {
                Entity entity = null;
                if (Profile != null)
                {
                    entity = GetPositionedOrientedProfile(Profile.CleanEntity, ProfileOffset, ProfileNormal, ProfileRollAngleRadians, RailStart);
                }
                return entity;
            }
        }
        public Plane ProfilePlane
        {
            get
            {
                Plane plane = null;
                Entity profile = null;
                if (Profile != null && Profile.CleanEntity != null)
                {
                    profile = Profile.CleanEntity;
                }
                // Planarity comes from the curve test or from the profile node's
                // IsOpenSurfacePlanar flag. In the second case plane stays null unless the next
                // branch sets it.
                bool isPlanar = false;
                if (profile != null)
                {
                    isPlanar =
                        (profile is ICurve profile_curve && profile_curve.IsPlanar(Geometer.getTolerance(profile_curve), out plane))
                        ||
                        Profile.IsOpenSurfacePlanar;
                }

                // When the profile is planar and both the normal and the rail start exist, the
                // result is a plane through the rail start with ProfileNormal as its normal.
                Point3D origin = RailStart;
                if (isPlanar && ProfileNormal != null && origin != null)
                {
                    Geometer.IsOpenSurfacePlanar(profile, out plane);
                    // This replaces whatever plane the line above produced, so only the isPlanar
                    // result matters from the planarity tests.
                    plane = new Plane(origin, ProfileNormal);
                }

                return isPlanar ? plane : null;
            }
        }

        public Point2D ProfileOffset
        {
            get { return _profile_offset; }
            set
            {
                // The event is raised only when the value changes, and it carries both the old and
                // the new value.
                if (_profile_offset != value)
                {
                    var oldv = _profile_offset;
                    _profile_offset = value;
                    RaisePropertyChanged("ProfilePoint", oldv, value);
                }
            }
        }

        public Vector3D ProfileNormal
        {
            get
            {
                return _profileNormal;
            }
            set
            {
                if (_profileNormal != value)
                {
                    var oldv = _profileNormal;
                    _profileNormal = value;
                    RaisePropertyChanged("ProfileNormal", oldv, value);
                }
            }
        }

        public double ProfileRollAngleRadians
        {
            get
            {
                return _profileRollAngleRadians;
            }
            set
            {
                if (_profileRollAngleRadians != value)
                {
                    var oldv = _profileRollAngleRadians;
                    _profileRollAngleRadians = value;
                    RaisePropertyChanged("ProfileRollAngleRadians", oldv, value);
                }
            }
        }



        public GeometryNode Rail
        {
            get { return Parents[1] as GeometryNode; }
            private set { setParent(1, value); }
        }

        /// <summary>
        /// The rail entity is cloned on every read, so reversing it never touches the parent's
        /// entity. The result is null when the rail's entity is not a curve.
        /// </summary>
        public ICurve RailEntity
        {
            get
            {
                ICurve curve = null;
                if (Rail != null && Rail.CleanEntity != null)
                {
                    curve = GetRailEntity(Rail.CleanEntity, ReversePath);
                }
                return curve;
            }
        }

        /// <summary>
        /// This is read after any reversal, so with ReversePath set it is the original curve's end
        /// point.
        /// </summary>
        public Point3D RailStart
        {
            get
            {
                ICurve curve = RailEntity;
                Point3D point = null;
                if (curve != null)
                {
                    point = curve.StartPoint;
                }
                return point;
            }
        }
        #endregion Parents

        #region Computed
        /// <summary>
        /// Returns null when t lies outside the rail's parameter range. The range comes from the
        /// rail's domain, taken in either order.
        /// </summary>
        public Point3D PointAt(double t)
        {
            Point3D point = null;
            var rail = RailEntity;
            if (rail != null)
            {
                double t0, t1;
                t0 = rail.Domain.t0;
                t1 = rail.Domain.t1;

                // The domain ends are sorted before the range check; for a domain of (5, 0), t =
                // 2.5 is evaluated and t = 6 gives null.
                double tmin = (t0 < t1) ? t0 : t1;
                double tmax = (t0 < t1) ? t1 : t0;

                if (t >= tmin && t <= tmax)
                {
                    point = rail.PointAt(t);
                }
            }
            return point;
        }
        /// <summary>
        /// Uses the same range rule as PointAt; the tangent returned is the rail's own and is not
        /// normalized here.
        /// </summary>
        public Vector3D TangentAt(double t)
        {
            Vector3D vector3d = null;
            var rail = RailEntity;
            if (rail != null)
            {
                double t0, t1;
                t0 = rail.Domain.t0;
                t1 = rail.Domain.t1;

                double tmin = (t0 < t1) ? t0 : t1;
                double tmax = (t0 < t1) ? t1 : t0;

                if (t >= tmin && t <= tmax)
                {
                    vector3d = rail.TangentAt(t);
                }
            }
            return vector3d;
        }

        /// <summary>
        /// Returns null unless there is an output child with a mesh and t lies on the rail. The
        /// cutting plane passes through the rail point with the tangent as its normal, so the
        /// curves are cross sections of the swept mesh.
        /// </summary>
        public ICurve[] SectionCurvesAt(double t)
        {
            ICurve[] curves = null;
            var produced_mesh = Output?.Sub?.Mesh?.Input;
            if (produced_mesh != null)
            {
                var pt = PointAt(t);
                var tangent = TangentAt(t);
                Plane plane = null;
                if (pt != null && tangent != null)
                {
                    plane = new Plane(pt, tangent);
                }
                if (plane != null)
                {
                    curves = produced_mesh.Section(plane.Equation, null);
                }
            }
            return curves;
        }
        #endregion Computed

        #region Properties Derived From Parents
        /// <summary>
        /// An output is reported only when there is exactly one child; with zero or several
        /// children this is null.
        /// </summary>
        public GeometryNode Output
        {
            get
            {
                GeometryNode output = null;
                if (Children != null && Children.Count == 1)
                {
                    output = Children[0] as GeometryNode;
                }
                return output;
            }
        }
        #endregion Properties Derived From Parents

        #region Sweep Properties

        public bool CloseVolume { get; private set; }
        public bool ReversePath { get; private set; }


        #endregion Sweep Properties

        #region Methods
        /// <summary>
        /// If the sweep fails, false is returned and the existing children are kept; on success
        /// they are cleared and replaced by the new node.
        /// </summary>
        public override bool perform()
        {
            // Both arguments are rebuilt from the parents on each call: OrientedProfile reads
            // RailStart, which clones the rail again.
            var entity = getSweep(Geometer.ProfileEntity(OrientedProfile, CloseVolume), RailEntity);
            if (entity == null)
            {
                return false;
            }
            var newUID = Guid.NewGuid().ToString();
            // The new node's name is derived from the profile and made unique in the graph's
            // registry under the fresh uid.
            var new_name = NameUtility.AppendedName(null, Profile, "sweep", "node");
            var madeunique_name = GeomGraph.NodeNames.AddOrMakeUniqueName(newUID, new_name);
            DerivedGeometryNode n = new DerivedGeometryNode(newUID, madeunique_name, null, entity, this, GeomGraph);
            // The output takes over the profile's role and properties.
            n.Role = Profile.Role;
            n.ApplyProperties(Profile);
            clearChildren();
            addChild(n);

            return true;
        }

        /// <summary>
        /// Returns (0, 0) when either input is null or the profile is not planar. Otherwise the
        /// aligned plane is centred on the clone's bounding box, pt is projected into that plane's
        /// coordinates and the result is negated. A projection of (3, -1) gives (-3, 1).
        /// </summary>
        public static Point2D OffsetProfilePosition(Point3D pt, Entity profile)
        {
            Point2D pt_pos = new Point2D(0, 0);
            if (pt != null && profile != null)
            {
                var e = (Entity)profile.Clone();
                Plane section_plane = null;
                bool isPlanar =
                    (e is ICurve curve && curve.IsPlanar(Geometer.getTolerance(curve), out section_plane))
                    ||
                    (Geometer.IsOpenSurface(e) && Geometer.IsOpenSurfacePlanar(e, out section_plane));
                if (section_plane != null)
                {
                    section_plane = section_plane.PlaneAlign();
                    section_plane.Origin = (e.BoxMax + e.BoxMin) / 2.0;
                    pt_pos = -1.0 * section_plane.Project(pt);
                }
            }
            return pt_pos;
        }

        /// <summary>
        /// Works on a clone. Only when the profile is planar and the target normal is non-null and
        /// non-zero does it get moved and turned; otherwise the clone is returned unmoved, though
        /// still regenerated.
        /// </summary>
        public static Entity GetPositionedOrientedProfile(Entity profile, Point2D profile_offset, Vector3D target_normal, double profileRollAngleRadians, Point3D railStartPoint)
        {
            Entity entity = profile != null ? (Entity)profile.Clone() : null;
            bool isPlanar = false;
            Plane plane = null;
            if (entity != null)
            {
                isPlanar =
                    (entity is ICurve curve && curve.IsPlanar(Geometer.getTolerance(curve), out plane))
                    ||
                    (Geometer.IsOpenSurface(entity) && Geometer.IsOpenSurfacePlanar(entity, out plane));
            }
            if (isPlanar && plane != null && target_normal != null)
            {
                Vector3D unitVector = null;
                var target_normal_copy = (Vector3D)target_normal.Clone();
                if (target_normal_copy.Normalize())
                {
                    unitVector = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
                    unitVector.Normalize();
                    // The bounding box is read from the original profile, which is regenerated
                    // first if it has no box yet, not from the clone.
                    if (profile.BoxMin == null || profile.BoxMax == null)
                    {
                        profile.Regen(0);
                    }
                    var bb_midpt = 0.5 * (profile.BoxMin + profile.BoxMax);
                    var projected_origin = Guide.ProjectedPoint3D(plane, bb_midpt);
                    // This moves the projection of the box centre onto the profile plane to the
                    // world origin, so the rotations that follow turn the profile about its own
                    // centre.
                    entity.Translate(-projected_origin.X, -projected_origin.Y, -projected_origin.Z);
                    // The roll is applied about the profile's current normal, before the normal is
                    // turned toward the target.
                    entity.Rotate(profileRollAngleRadians, unitVector);
                    var cosAngle = Vector3D.Dot(unitVector, target_normal_copy);
                    // For nearly opposite normals the cross product is close to zero, so the
                    // profile is turned half a circle about an arbitrary perpendicular axis
                    // instead.
                    if (cosAngle < -0.99999999999999978)
                    {
                        var orthogonalAxis = Geometer.getSomePerpendicular(unitVector);
                        orthogonalAxis.Normalize();
                        var rotationAngle = Math.PI;
                        entity.Rotate(rotationAngle, orthogonalAxis);
                    }
                    else if (cosAngle < 0.99999999999999978)
                    {
                        // The raw target normal is used here, but the axis is normalized next, so
                        // its length does not matter.
                        var rotationAxis = Vector3D.Cross(unitVector, target_normal);
                        rotationAxis.Normalize();
                        var rotationAngle = Vector3D.AngleBetween(unitVector, target_normal_copy);
                        entity.Rotate(rotationAngle, rotationAxis);
                    }
                    // After this move, the plane is measured again on the moved entity so that the
                    // offset is applied in the profile's final orientation.
                    entity.Translate(railStartPoint.X, railStartPoint.Y, railStartPoint.Z);
                    if (entity is ICurve curve)
                    {
                        curve.IsPlanar(Geometer.getTolerance(curve), out plane);
                    }
                    else if (Geometer.IsOpenSurface(entity))
                    {
                        Geometer.IsOpenSurfacePlanar(entity, out plane);
                    }
                    plane.Origin = railStartPoint;
                    plane = plane.PlaneAlign();
                    // The offset is measured in the aligned plane's axes from the rail start; an
                    // offset of (2, 0) shifts the profile 2 units along that plane's X axis.
                    var final_trans = plane.PointAt(profile_offset) - railStartPoint;
                    entity.Translate(final_trans.X, final_trans.Y, final_trans.Z);
                }
            }
            if (entity != null)
            {
                entity.Regen(0);
            }
            return entity;
        }

        /// <summary>
        /// Returns null when either input is null, when the rail cannot be turned into a
        /// LinearPath, or when the sweep throws. Every branch uses the Rmf sweep method.
        /// </summary>
        public static Entity getSweep(Entity profile, ICurve rail)
        {
            if (profile == null || rail == null)
            {
                return null;
            }
            LinearPath rail_as_linear_path = rail.ToLinearPath(false, 0.001);
            if (rail_as_linear_path == null)
            {
                return null;
            }

            //sweep
            sweepMethodType default_method = sweepMethodType.Rmf;
            Entity out_mesh = null;
            // A curve profile is converted to NURBS form and swept into a plain mesh.
            if (profile is ICurve profile_curve)
            {
                try
                {
                    var tol = Geometer.getTolerance(profile_curve);
                    out_mesh = profile_curve.GetNurbsForm().SweepAsMesh(rail_as_linear_path, tol, default_method, Mesh.natureType.Plain);
                }
                catch (Exception e)
                {
                    _ = e.Message; //failed to generate mesh
                }
            }
            else if (Geometer.IsOpenSurface(profile))
            {
                Plane section_plane;
                if (Geometer.IsOpenSurfacePlanar(profile, out section_plane))
                {
                    try
                    {
                        var profile_as_mesh = Geometer.ConvertToMesh(profile);
                        if (profile_as_mesh == null)
                        {
                            return null;
                        }
                        var bounding_boundary_curves = Geometer.getBoundingCurves(profile_as_mesh);
                        if (!bounding_boundary_curves.Any())
                        {
                            return null;
                        }
                        // The outer contour is used only for the null check and the tolerance; the
                        // region is built from all boundary curves.
                        Geometer.GetOuterInnerContours(bounding_boundary_curves, out ICurve outer, out List<ICurve> inner);
                        if (outer == null)
                        {
                            return null;
                        }
                        var tol = Geometer.getTolerance(outer);
                        out_mesh = new Region(bounding_boundary_curves).SweepAsMesh(rail_as_linear_path, tol, default_method, Mesh.natureType.Solid);
                    }
                    catch (Exception e)
                    {
                        _ = e.Message; //failed to generate mesh
                    }
                }
                else
                {
                    try
                    {
                        var profile_as_mesh = Geometer.ConvertToMesh(profile);
                        if (profile_as_mesh == null)
                        {
                            return null;
                        }
                        var bounding_boundary_curves = Geometer.getBoundingCurves(profile_as_mesh);
                        if (!bounding_boundary_curves.Any())
                        {
                            return null;
                        }
                        Geometer.GetOuterInnerContours(bounding_boundary_curves, out ICurve outer, out List<ICurve> inner);
                        if (outer == null)
                        {
                            return null;
                        }
                        var tol = Geometer.getTolerance(outer);
                        out_mesh = new Region(bounding_boundary_curves).SweepAsMesh(rail_as_linear_path, tol, default_method, Mesh.natureType.Solid);
                    }
                    catch (Exception e)
                    {
                        _ = e.Message; //failed to generate mesh
                    }
                }
            }
            return out_mesh;
        }

        public static ICurve GetRailEntity(Entity input, bool reverse)
        {
            ICurve output = null;
            if (input != null && input is ICurve curve)
            {
                output = (ICurve)curve.Clone();
                if (reverse)
                {
                    output.Reverse();
                }
            }
            return output;
        }

        /// <summary>
        /// The plane passes through pt itself, not through the nearest rail point; only its normal
        /// comes from the tangent at that nearest point.
        /// </summary>
        public static Plane CuttingPlaneAtPointOnCurve(ICurve rail, Point3D pt)
        {
            if (rail == null || pt == null)
            {
                return null;
            }
            double t;
            rail.ClosestPointTo(pt, out t);
            Vector3D tangent = rail.TangentAt(t);
            tangent.Normalize();
            return new Plane(pt, tangent);
        }

        /// <summary>
        /// Only LinearPath profiles are handled; any other curve, or a null plane, gives null.
        /// </summary>
        public static LinearPath LinearPathOnPlane(ICurve profile, Plane plane)
        {
            LinearPath profile_on_plane = null;
            if (profile is LinearPath && plane != null)
            {
                var vertices = (profile as LinearPath).Vertices;
                var output_points = new List<Point3D>();
                if (plane != null)
                {
                    // Each vertex is reduced to plane coordinates and then rebuilt as origin +
                    // x·AxisX + y·AxisY. With origin (0, 0, 5) and world X and Y axes, vertex (1,
                    // 2, 9) becomes (1, 2, 5).
                    var plane_vertices = vertices.Select((v) => plane.Project(v)).ToList();
                    foreach (var v in plane_vertices)
                    {
                        var t = plane.PointAt(v);
                        var pt = new Point3D(
                            v.X * plane.AxisX.X + v.Y * plane.AxisY.X,
                            v.X * plane.AxisX.Y + v.Y * plane.AxisY.Y,
                            v.X * plane.AxisX.Z + v.Y * plane.AxisY.Z
                            );
                        pt = pt + plane.Origin;
                        output_points.Add(pt);
                    }
                    profile_on_plane = new LinearPath(output_points);
                }
            }
            return profile_on_plane;
        }
        #endregion Methods
    }
}
