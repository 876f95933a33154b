/*
 * Remeshes the combined external boundary so that only the region of interest is re-triangulated.
 * Run merges the coloured map into one triangle list, a point list and a triangle-to-colour map,
 * and marks as constrained the triangles of external pieces outside the region. It then
 * retriangulates and rebuilds solid pieces and persistent surfaces from the result. Success also
 * needs the solid and persistent-surface counts to match the map's ESNs and a final conformity
 * check. Between stages the worker's progress callback can abort the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using CM2Util;
using EntityOperators.Map;

namespace LORRAVIA
{
    public class ExternalRemesher : GeometryProcessor
	{
		public ExternalRemesher(FaceColouredBoundaryMap map,
            GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) :
            base(gpa, bw) => ColouredBoundaryMap = map;

		public virtual bool Run(IEnumerable<IGraphGeometryNode> roi)
		{
			var updP = GeomProcArgs.ProgressUpdateCallBack(_bw);
			if (Misc.Abort(updP, 1, "Collecting Geometries"))
				return false;

			// Each failure path leaves its reason in Log.
			if (ColouredBoundaryMap == null ||
				!ColouredBoundaryMap.CleanConcat(out List<IndexTriangle> mts, out List<Point3D> pts, out KeyedHashset<int, int> idx2colr))
			{
				Log = "Invalid data"; return false;
			}
			if(!constrainedMTids(roi, idx2colr, out HashSet<int> constrained))
			{
				Log = "Error identifying the face constraints";
				return false;
			}

			// The settings from getSettings force a partial remesh, so the fixed areas are given
			// only by the FaceConstraints set below.
			Remesh mesher = getMesher(mts, pts, getSettings());
			if (mesher == null) { Log = "Error creating a remesher"; return false; }
			mesher.Idx2Colr = idx2colr;
			mesher.FaceConstraints = constrained;
			if (Misc.Abort(updP, -1, "Re-triangulating...")) { return false; }

			if (!mesher.Retriangulate(updP, _gpa?.Msg))
			{
				Log = "Error remeshing the geometries"; return false;
			}
			if (!procSolidPieces(mesher, updP) || !procPersistentSurface(mesher)) return false;
			if (Misc.Abort(updP, -1, "Verifying the geometry pieces...")) { return false; }
			if (validateByNumberOfDividePieces() && validateByPresenceOfNewPersistentSurface())
				return conformityCheck(SolidPieces?.Values);
			return false;
		}
		protected virtual Remesh getMesher(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset) => new RemeshX(mts, pts, rset);
		protected virtual RemeshSettings getSettings()
		{
			// When the arguments carry an RSet, that same object is changed in place.
			var rSet = _gpa?.RSet ?? new RemeshSettings(RemeshSettings.Mode.Partial, RemeshSettings.FeaturePreservation.High);
			rSet.FullRemesh = false;                    // Constrained remesh only
			rSet.AutoFaceConstraints = false;           // Full control instead
			return rSet;
		}
		protected virtual bool constrainedMTids(IEnumerable<IGraphGeometryNode> roi, KeyedHashset<int,int> idx2colr, out HashSet<int> mtids)
        {
			mtids = null;
			// Inverting triangle-to-colour into colour-to-triangles lets each constrained piece's
			// colours lead to its triangle ids.
			var colr2idx = idx2colr?.InverseMap(0);
			if (colr2idx == null || ColouredBoundaryMap?.IGN2Colr == null) return false;
			// With no region every mapped piece is constrained; for ESNs {A, B, C} and region {B},
			// the triangles of A and C stay fixed.
			var constrainedIGNs = roi != null ? ColouredBoundaryMap.ESNs?.Except(roi) : ColouredBoundaryMap.ESNs;
            if (constrainedIGNs == null) return false;
			mtids = new HashSet<int>();
			foreach (var ign in constrainedIGNs)
            {
				if (ColouredBoundaryMap.IGN2Colr.TryGetValue(ign, out var colrs))
				{
					foreach(var c in colrs)
                    {
						if(colr2idx.TryGetValue(c, out var idx))
                        {
							mtids.AddRange(idx);
                        }
                    }
				}
            }
			return mtids != null;
        }
		/// <summary>
		/// Volume validation is switched off for this processor.
		/// </summary>
		protected override bool validateByDividedVolume(double tol = 0.001) => true;
        protected override bool validateByNumberOfDividePieces()
		{
			if (SolidPieces != null && ColouredBoundaryMap?.ESNs != null)
				return SolidPieces.Count == ColouredBoundaryMap.ESNs.Count(ign => !(ign is IPersistentSurface));
			return false;
		}
		protected override bool validateByPresenceOfNewPersistentSurface()
		{
			// When no persistent surfaces were produced the check passes; otherwise their count
			// must equal the persistent-surface pieces in the map.
			if (PersistentSurfaces != null)
			{
				if (ColouredBoundaryMap?.ESNs != null)
					return PersistentSurfaces.Count == ColouredBoundaryMap.ESNs.Count(ign => ign is IPersistentSurface);
				return false;
			}
			return true;
		}
	}
}
