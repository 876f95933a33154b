/*
 * Repair step that uses a colour-aware remesher. getRemesher builds a RemeshColouredX that
 * receives the triangle colouring and any listed bad triangles.
 */
using CM2Util;
using devDept.Geometry;
using System.Collections.Generic;
using EntityOperators;
using EntityOperators.Map;



namespace LORRAVIA
{
    public class FacePreservingRepair : Repair
    {
        #region Constructors

        public FacePreservingRepair(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts,
            KeyedHashset<int, int> idx2colr, VolumeSkin.PartitionSettings pset, IList<int> bad_tris = null,
            Misc.UpdateProgressCallBack pcb = null) : base(mts, pts, idx2colr, pset, bad_tris, pcb)
        {
        }

        #endregion

        #region Overriden Protected Methods

        protected override Remesh getRemesher(
            IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset, 
            KeyedHashset<int, int> idx2colr=null, IList<int> bad_tris=null)
        {
            // Settings come from PSet.RSet, not from the rset argument. Idx2Colr and Pathologies
            // are assigned as given, so null values pass straight through.
            return new RemeshColouredX(mts, pts, PSet.RSet){Idx2Colr=idx2colr,Pathologies = bad_tris };
        }

        #endregion
    }
}
