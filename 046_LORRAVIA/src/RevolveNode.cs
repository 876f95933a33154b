/*
 * A graph operation node that turns its single parent profile into a revolved solid. perform
 * clears earlier children and revolves the profile's CleanEntity using the stored start angle,
 * sweep, axis, centre, slice count and tolerance. On success it adds one derived geometry node
 * with a unique name and the profile's role. Revolving first builds a mesh, then converts it to a
 * solid.
 */
using EntityOperators;
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
	public class RevolveNode : OperationNode
	{
		public double _startAngle;

		public double _deltaAngle;

		public Vector3D _revolvingAxis;

		public Point3D _center;

		public int _slices;

		public double _tolerance;

		public RevolveNode(string uid, string name, GeometryNode profile, CAD3DGraph graph, double startAngle, double deltaAngle, Vector3D revolvingAxis, Point3D center, int slices, double tolerance) : base(uid, name, graph)
		{
			NodeType += "RevolveNode";
			FileLabel = "RevolveNode";
			// Parent slot 0 is reserved before Profile is assigned into it.
			growParents(1);
			Profile = profile;
			_startAngle = startAngle;
			_deltaAngle = deltaAngle;
			_revolvingAxis = revolvingAxis;
			_center = center;
			_slices = slices;
			_tolerance = tolerance;
		}

		public GeometryNode Profile
		{
			get
			{
				return Parents[0] as GeometryNode;
			}
			private set
			{
				setParent(0, value);
			}
		}

		public override bool perform()
		{
			bool result = false;
			// Children are cleared first, so a failed revolve returns false with no stale result
			// left.
			clearChildren();
			Entity entity = RevolvedSolid(Profile.CleanEntity, _startAngle, _deltaAngle, _revolvingAxis, _center, _slices, _tolerance);
			if (entity != null)
			{
				string uid = Guid.NewGuid().ToString();
				string proposedName = NameUtility.AppendedName(null, Profile, "revolved", "node", "_");
				// The proposed name is registered under the new uid and adjusted if already taken.
				string text = base.GeomGraph.NodeNames.AddOrMakeUniqueName(uid, proposedName);
				GeometryNode child = new DerivedGeometryNode(uid, text, null, entity, this, base.GeomGraph);
				child.Role = Profile.Role;
				addChild(child);
				result = true;
			}
			return result;
		}

		public static Mesh RevolvedMesh(Entity input, double start_angle, double delta_angle, Vector3D axis, Point3D centre, int slices, double tolerance)
		{
			Mesh mesh = null;
			if (input != null && axis != null && centre != null && slices > 0)
			{
				// Only planar curves and planar open faces are revolved; any other entity, a null
				// argument or slices of zero or less gives null.
				if (input is ICurve && Geometer.IsCurvePlanar(input))
				{
					mesh = (input as ICurve).RevolveAsMesh(start_angle, delta_angle, axis, centre, slices, tolerance);
				}
				else if (input is IFace && Geometer.IsOpenSurfacePlanar(input))
				{
					mesh = Geometer.ConvertToMesh(input);
					if (mesh != null)
					{
						// The face's mesh is revolved in place, keeping its mesh nature; tolerance
						// is not used on this path.
						mesh.RevolvePlanar(start_angle, delta_angle, axis, centre, slices, mesh.MeshNature);
					}
				}
			}
			return mesh;
		}

		public static Solid RevolvedSolid(Entity input, double start_angle, double delta_angle, Vector3D axis, Point3D centre, int slices, double tolerance)
		{
			Solid solid = null;
			if (input != null && axis != null && centre != null && slices > 0)
			{
				Mesh mesh = RevolvedMesh(input, start_angle, delta_angle, axis, centre, slices, tolerance);
				if (mesh != null)
				{
					// A null mesh from an unsupported input leaves the result null.
					solid = MeshUtility.ConvertFromMesh(mesh);
				}
			}
			return solid;
		}
	}
}
