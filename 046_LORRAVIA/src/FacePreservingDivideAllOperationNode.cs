/*
 * Divides geometry while keeping per-triangle colouring. run swaps the base divider for a
 * FacePreservingGeometryDivider, and createUserDefinedEdges turns a coloured mesh's colour patches
 * into edges for remeshing.
 */
using System;
using System.Linq;
using System.Collections.Generic;



namespace LORRAVIA
{
    public class FacePreservingDivideAllOperationNode : DivideAllOperationNode
    {

        #region Constructor

        public FacePreservingDivideAllOperationNode(string uid, string name, IEnumerable<IGraphGeometryNode> inactv_exps, IEnumerable<IGraphGeometryNode> inactv_spls, CAD3DGraph g, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) :
            base(uid, name, inactv_exps, inactv_spls, g, gpa, bw)
        { }

        #endregion

        #region Protected methods

        /// <summary>
        /// Runs geometry divider on explictly provided geometry nodes.
        /// </summary>
        protected override bool run(IEnumerable<IGraphGeometryNode> exps, IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            // The volume tolerance is 0.5 when exactly one existence node is divided and 0.001
            // otherwise. A null or larger exps set gets 0.001; for example, two nodes give 0.001.
            exd = new FacePreservingGeometryDivider(_gpa, _bw) 
            { 
                VolumeDeltaTolerance = exps != null && exps.Count() == 1 ? 0.5 : 0.001
            }; 
            return exd.Run(exps, spls, null, _inactiveExps, collapseVolumeParams());
        }

        protected override UserDefinedEdges createUserDefinedEdges(CM2Util.ColouredMesh m)
        {
            // Idx2Colr is inverted to group triangles by colour, and PatchEdges derives the edges
            // from those groups. If that fails, null is returned and no user-defined edges are
            // made.
            if (!CM2Util.Remesh.PatchEdges(m?.Triangles, m?.Idx2Colr?.InverseMap(0), out HashSet<(int, int)> patch_edges))return null; //Unable to create edges.

            return new UserDefinedEdges() { PatchEdges = patch_edges };
        }


        #endregion

    }

}
