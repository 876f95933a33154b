/*
 * Extrudes a profile geometry node along a direction into a mesh and publishes the result as a
 * derived child node. The abstract base reads the profile from parent slot 0, prepares it with
 * Geometer.ProfileEntity, and hands it to the subclass's extrude. When that succeeds, it replaces
 * all existing children with one DerivedGeometryNode that carries the mesh, the component map, and
 * the profile's role and properties. ExtrusionNode shifts the entity by direction times offset and
 * sweeps curves or open surfaces by direction times depth. ExtrudeAndCutNode treats the depth
 * value as an elevation and runs a surface extrusion with a cut.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using EntityOperators.Map;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EyeshotExtensions;

namespace LORRAVIA
{
    public abstract class ExtrusionBaseOperation : OperationNode
    {
        protected abstract bool extrude(Entity input, Vector3D dir, double offset, double depth, out Mesh m, out KeyedHashset<int, int> cmp2mtid);
        public ExtrusionBaseOperation(string uid, string name, GeometryNode profile, Vector3D direction, double offset,
            double depth, bool close_volume, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            NodeType += "Extrusion";
            FileLabel = "ExtrusionNode";
            // Called before Profile is assigned, because Profile is stored in parent slot 0
            // through setParent.
            growParents(1);
            this.Profile = profile;
            this.Direction = direction;
            this.Offset = offset;
            this.Depth = depth;
            this.CloseVolume = close_volume;
        }

        // inputs
        public GeometryNode Profile
        {
            get { return Parents[0] as GeometryNode; }
            protected set { setParent(0, value); }
        }
        public Vector3D Direction { get; protected set; }
        public bool CloseVolume { get; protected set; }
        public double Offset { get; protected set; }
        public double Depth { get; protected set; }
        /// <summary>
        /// Line from the profile's start point (for a curve) or its first mesh vertex (for an open
        /// surface), moved by Direction*Offset and running Depth further. Example: start (0,0,0),
        /// Direction (0,0,1), Offset 2, Depth 5 gives (0,0,2)-(0,0,7). Direction is not normalized,
        /// so both distances scale with its length. Returns null for any other entity.
        /// </summary>
        public Line RailEntity
        {
            get
            {
                Point3D start;
                if (Profile.CleanEntity is ICurve)
                {
                    start = (Profile.CleanEntity as ICurve).StartPoint;
                }
                else if (Geometer.IsOpenSurface(Profile.CleanEntity))
                {
                    start = Geometer.ConvertToMesh(Profile.CleanEntity).Vertices.First();
                }
                else
                {
                    return null;
                }
                start += Direction * Offset;
                Point3D end = start + Direction * Depth;
                return new Line(start, end);
            }
        }
        public override bool perform()
        {
            Mesh result;
            KeyedHashset<int, int> cmp2mtid;
            var profile = Geometer.ProfileEntity(Profile.CleanEntity, CloseVolume);
            if (!extrude(profile, Direction, Offset, Depth, out result, out cmp2mtid))
            {
                return false;
            }

            // Children are cleared only after extrude succeeds, so a failed run leaves the
            // previous child in place.
            clearChildren();
            string name = NameUtility.AppendedName(null, Profile, "extruded");
            var child = new DerivedGeometryNode(Guid.NewGuid().ToString(), name, null, result, this, GeomGraph,
                components: cmp2mtid);
            child.Role = Profile.Role;
            child.ApplyProperties(Profile);
            addChild(child);

            return true;
        }
    }

    public class ExtrusionNode : ExtrusionBaseOperation
    {
        public ExtrusionNode(string uid, string name, GeometryNode profile, Vector3D direction, double offset,
            double depth, bool close_volume, CAD3DGraph graph)
            : base(uid, name, profile, direction, offset, depth, close_volume, graph)
        {
        }
        /// <summary>
        /// Returns false for null input or direction, and also for entities that are neither curves
        /// nor open surfaces, because m then stays null. cmp2mtid is filled only on the surface
        /// path and stays null for curves.
        /// </summary>
        public static bool Extruded(Entity ent, Vector3D dir, double offset, double depth, out Mesh m, out KeyedHashset<int, int> cmp2mtid, bool remesh=true)
        {
            m = null;
            cmp2mtid = null;
            if (ent == null || dir == null) return false;
            // The offset is applied by translating a copy, so the caller's entity is not moved.
            Entity input = ent.CopyAndTranslate(dir * offset);
            if (input == null) return false;

            var disp = dir * depth;
            if (input is ICurve)
            {
                // A LinearPath is extruded with zero tolerance, while any other curve uses its own
                // computed tolerance.
                var tol = input is LinearPath ? 0 : Geometer.getTolerance(input as ICurve);
                LORRAVIAExtrude.ExtrudePolyline(input as ICurve, disp, tol, out m, remesh);
            }
            else if (Geometer.IsOpenSurface(input))
            {
                var mesh = Geometer.ConvertToMesh(input);
                LORRAVIAExtrude.ExtrudeSurface(mesh, disp, out m, out cmp2mtid, remesh);
            }
            return m != null;
        }
        protected override bool extrude(Entity ent, Vector3D dir, double offset, double depth, out Mesh m, out KeyedHashset<int, int> cmp2mtid)
        {
            return Extruded(ent, dir, offset, depth, out m, out cmp2mtid, true);
        }
    }
    public class ExtrudeAndCutNode : ExtrusionNode
    {
        /// <summary>
        /// CloseVolume is always false for this node.
        /// </summary>
        public ExtrudeAndCutNode(string uid, string name, GeometryNode profile, Vector3D direction, double offset,
            double depth, CAD3DGraph graph)
            : base(uid, name, profile, direction, offset, depth, false, graph)
        {
        }

        /// <summary>
        /// Returns the lower of elevation and the entity's bounding-box minimum Z, or
        /// double.MinValue for null input. Example: box min Z 3 with elevation 5 gives 3, and
        /// elevation 1 gives 1. Regen is run first when the box has not been computed.
        /// </summary>
        public static double OffsetElevation(Entity input, double elevation)
        {
            double offsetZ = double.MinValue;

            if (input != null)
            {
                if (input.BoxMin == null || input.BoxMax == null) input.Regen(0);
                offsetZ = elevation < input.BoxMin.Z ? elevation : input.BoxMin.Z;
            }
            return offsetZ;
        }
        /// <summary>
        /// Accepts only open surfaces. The mesh is moved by dir*offset, and dir*elevation is passed
        /// as a point to ExtrudeSurfaceAndCut. Any exception yields false, and success requires
        /// both the mesh and the component map to be non-null.
        /// </summary>
        public static bool ExtrudeAndCut(
            Entity input,
            Vector3D dir,
            double offset,
            double elevation,
            out Mesh m,
            out KeyedHashset<int, int> cmp2mtid,
            bool remesh = true)
        {
            m = null;
            cmp2mtid = null;
            if (input == null || dir == null) return false;
            try
            {
                // just recast elevation as a vector.
                var upstream = dir * elevation;

                if (!Geometer.IsOpenSurface(input)) return false;
                var mesh = Geometer.ConvertToMesh(input);
                if (mesh == null) return false;
                mesh.Translate(dir * offset);

                if (!LORRAVIAExtrude.ExtrudeSurfaceAndCut(mesh, upstream.AsPoint, dir, out m, out cmp2mtid, remesh)) return false;
            }
            catch
            {
                return false;
            }

            return m != null && cmp2mtid != null;
        }
        /// <summary>
        /// The inherited depth argument is passed through as the elevation, with remeshing on by
        /// default.
        /// </summary>
        protected override bool extrude(Entity ent, Vector3D dir, double offset, double depth, out Mesh m, out KeyedHashset<int, int> cmp2mtid)
        {
            return ExtrudeAndCut(ent, dir, offset, depth, out m, out cmp2mtid);
        }
    }
}
