using System;
using System.Collections.Generic;
using System.Linq;
using CM2Interop;
using CM2Util;
using devDept.Geometry;
using EntityOperators.Map;
using EntityOperators;

namespace LORRAVIA
{
    using DIdx = System.ValueTuple<int, int>;

    /// <summary>
    /// This class has been copied from RFCEditor.Data.Meshes.VoxelMesher, changing controlled aspects of the voxel mesher where necessary
    /// </summary>
    public class StressGridMesher : Remesh
    {
        /// <summary>
        /// The target spacing along edge
        /// </summary>
        public double TargetSpacingAlongEdge { get; set; }

        /// <summary>
        /// The target spacing away from edge
        /// </summary>
        public double TargetSpacingAwayFromEdge { get; set; }

        /// <summary>
        /// Prepare a general remesher (defaults to arbitrary surface)
        /// </summary>
        /// <param name="rset"></param>
        public StressGridMesher(RemeshSettings rset) :
            base(mts: null, pts: null, rset) {}

        public StressGridMesher(ColouredMesh cm, RemeshSettings rset) :
            base(cm, rset)
        { }

        public StressGridMesher(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, RemeshSettings rset) :
            base(mts, pts, rset)
        { }

        /// <summary>
        /// Only triangles within one ring of a soft-constraint vertex are remeshed. All others are
        /// passed as poly-faces, which the engine leaves unmeshed.
        /// </summary>
        protected override bool applyFaceConstraints(IEnumerable<int> mtids = null)
        {
            var rmr = Remesher;

            if (!rmr.CommonChecks(Settings))
            {
                return false;
            }

            // With no soft constraints, nothing is marked as poly and the whole mesh stays
            // remeshable.
            if (SoftEdgeConstraints == null || !SoftEdgeConstraints.Any())
            {
                return true;
            }

            var v2fmap = MeshUtility.Vert.VertToMTMap(IMTs);

            if (v2fmap == null)
            {
                return false;
            }

            var ecLinkedFaces = new HashSet<int>();

            foreach (var edge in SoftEdgeConstraints)
            {
                // o resto dos dois vertices de cada constraint é entendido como sendo mesh fixa(?), como tal todas as faces ligadas a constraints são desmarcadas de serem fixas.
                if (v2fmap.TryGetValue(edge.Item1, out var v2fedgePt1))
                {
                    ecLinkedFaces.AddRange(v2fedgePt1);
                }

                if (v2fmap.TryGetValue(edge.Item2, out var v2fedgePt2))
                {
                    ecLinkedFaces.AddRange(v2fedgePt2);
                }
            }

            // Pass sizing to engine to be applied inside the given mask
            var cFaces = MeshUtility.Tri.FindConnectedByDepth(ecLinkedFaces, 1, IMTs, v2fmap);

            if (cFaces == null)
            {
                return false;
            }

            // fill these poly-faces so they can be simplified (A poly-face has only vertices that are it's features - it is not meshed)
            rmr.Set(CM2RemeshCLI.MeshDef.POLY_PTS,
                Enumerable.Range(0, IMTs.Count).Except(cFaces).Select(mtid => (uint)mtid).ToList());

            return true;
        }

        /// <summary>
        /// Apply constraints while copying the input
        /// </summary>
        /// <param name="mtids">the set of mts to update constrains</param>
        /// <returns>success of the operation</returns>
        protected override bool applyEdgeConstraints(IEnumerable<int> mtids = null)
        {
            var rmr = Remesher;

            if (!rmr.CommonChecks(Settings))
            {
                return false;
            }


            var softC = effective_soft_edge_constraints();
            var hardC = effective_hard_edge_constraints();

            rmr.Set(CM2RemeshCLI.MeshDef.SOFT_EDGEC, softC);
            rmr.Set(CM2RemeshCLI.MeshDef.HARD_EDGEC, hardC);

            return true;
        }

        /// <summary>
        /// Apply min, max settings
        /// </summary>
        /// <param name="mtids"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool applyMinMax(IList<int> mtids = null, Messenger msg = null)
        {
            var rmr = Remesher;

            if (!rmr.CommonChecks(Settings))
            {
                return false;
            }

            // nao faz sentido ter refinamento progressivo de malha em voxels, ou aumenta considerávelmente o número e mts e pts que afeta a qualidade do back-end
            rmr.Set(CM2RemeshCLI.Settings.MIN_H, TargetSpacingAlongEdge);
            rmr.Set(CM2RemeshCLI.Settings.MIN_RESOLUTION, TargetSpacingAlongEdge);
            rmr.Set(CM2RemeshCLI.Settings.MAX_RESOLUTION, TargetSpacingAwayFromEdge);

            return true;
        }
    }
}
