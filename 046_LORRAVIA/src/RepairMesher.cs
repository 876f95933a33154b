/*
 * A Remesh subclass that replaces how automatic sizes and face and edge constraints reach the
 * remesher. DetermineAutoMinMax computes only a minimum size, from Metric.GetRemeshSize with the
 * average length type, and leaves the maximum at double.MaxValue. The two constraint overrides
 * check the remesher and settings first, then pass unsigned-int lists to it through Set.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using CM2Util;
using CM2Interop;
using MeshUtility = EntityOperators.MeshUtility;

namespace LORRAVIA
{
	public class RepairMesher : Remesh
	{
		public RepairMesher(IList<IndexTriangle> mts, IList<Point3D> pts,
			RemeshSettings rset)
			: base(mts, pts, rset)
		  { }

		public override bool DetermineAutoMinMax(out double min_h, out double max_h,
			IList<int> mtids = null, Messenger msg = null)
		{
			// Both outputs stay NaN whenever false is returned, which happens only when there are
			// no settings.
			min_h = double.NaN;
			max_h = double.NaN;

			if (Settings == null)
			{
				return false;
			}

			// The whole mesh is measured for a full remesh or when no triangle IDs are given;
			// otherwise only the listed triangles are measured.
			var mts = Settings.FullRemesh || mtids == null || mtids.Count == 0 ? IMTs :
				IMTs.SubSet(mtids);
			min_h = Metric.GetRemeshSize(Metric.LengthType.Avg, mts, IPts,
				Settings.MinH, msg);
			max_h = double.MaxValue;

			return true;
		}

		protected override bool applyFaceConstraints(
			IEnumerable<int> mtids = null)
		{
			var remesher = Remesher;

			if (!Misc.CommonChecks(remesher, Settings))
				return false;

			// Explicit face constraints win, and automatic ones fill in only when none are set. A
			// failed automatic determination still aborts, even when explicit constraints exist.
			var fcHardDefaults = effective_face_constraints();

			// without explicit face constraints, the automatically determined ones
			//   are used on a partial remesh if Settings.AutoFaceConstraints
			if (!Settings.FullRemesh && Settings.AutoFaceConstraints)
			{
				List<uint> fcAutoDefaults;
				if (!DetermineAutoFaceConstraints(mtids, out fcAutoDefaults)) return false;
				if (fcHardDefaults == null)
					fcHardDefaults = fcAutoDefaults;
			}

			remesher.Set(CM2RemeshCLI.MeshDef.failcell, fcHardDefaults);
			return true;
		}

		protected override bool applyEdgeConstraints(
			IEnumerable<int> mtids = null)
		{
			var remesher = Remesher;
			if (!Misc.CommonChecks(remesher, Settings)) return false;

			var uedges = MeshUtility.Edge.UniqueEdges(HardEdgeConstraints);
			if (uedges != null)
				remesher.Set(CM2RemeshCLI.MeshDef.pedge, uedges.Serialize()?.Select(v=>(uint)v).ToList());

			var uedges_soft = MeshUtility.Edge.UniqueEdges(SoftEdgeConstraints);
			if (uedges_soft != null)
				remesher.Set(CM2RemeshCLI.MeshDef.suppressed_edge_constraints, uedges_soft.Serialize()?.Select(v=>(uint)v).ToList());
			else if (Settings.AutoEdgeConstraints)
			{
				IEnumerable<(int, int)> suppressed = new List<(int, int)>();

				// Explicit soft edges take precedence. Otherwise, unless edge constraints are
				// strict, edges from the selected triangles join the hard edges in the list passed
				// to SerializedPatchEdges, and the result is set only when that call succeeds.
				var boundary = Settings.StrictEdgeConstraints ? null :
					MeshUtility.Edge.UniqueEdges(IMTs.SubSet(mtids), 0);
				if (boundary != null) suppressed = suppressed.Concat(boundary);
				if (uedges != null) suppressed = suppressed.Concat(uedges);
				List<uint> sup, patch;
				if (SerializedPatchEdges(IMTs, IPts, Settings.PatchAngleTol, out sup, out patch, suppressed))
					remesher.Set(CM2RemeshCLI.MeshDef.suppressed_edge_constraints, sup);
			}

			return true;
		}
	}
}
