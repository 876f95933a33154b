using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using CM2Util;
using EntityOperators;
using static EntityOperators.MeshUtility;
using EntityOperators.Map;

namespace LORRAVIA
{
    using DIdx = System.ValueTuple<int, int>;

    /// <summary>
    /// Please note much of this class was based on RFCEditor.Data.Meshes.VoxelMeshFilter.cs
    /// </summary>
    public class StressGridImprinter : SurfaceImprinter
    {
        protected FieldPointMeshSettings _mSet;
        protected double _customMeshDensity;
        [Obsolete]
        protected double _maxDimension;
        protected double _customDensity;

        public StressGridImprinter(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, FieldPointMeshSettings mset, double maxDimension)
            : base(mts, pts, idx2colr)
        {
            _mSet = mset;
            _maxDimension = maxDimension;
        }
        
        public StressGridImprinter(FieldPointMeshSettings mset, double maxDimension) : base()
        {
            _mSet = mset;
            _maxDimension = maxDimension;
        }

        /// <summary>
        /// Remeshes the area around the imprinted edges first, then cleans up the output. Output is
        /// only cleaned once remeshing has succeeded.
        /// </summary>
        protected override bool finalizeOutput(IEnumerable<int> mtids, HashSet<DIdx> edges)
        {
            // + cleanup input mesh
            // + edges of that mesh
            // + edges of imprinted mesh
            // + mesh idxs from imprinted mesh associated with edges from input
            // + input edges mapped to given edges

            HashSet<DIdx> remeshedEdges;
            if (!conditionSurface(mtids, edges, out remeshedEdges))
            {
                return false;
            }

            return cleanOutput(remeshedEdges);
        }

        /// <summary>
        /// Create _omts and _opts from the N surface meshing, should be call after computing imprints
        /// </summary>
        /// <param name="mtids">the _xmts ids that are generated from {performFullImprint} routine</param>
        /// <returns></returns>
        protected virtual bool conditionSurface(IEnumerable<int> mtids, HashSet<DIdx> edges, out HashSet<DIdx> remeshedEdges)
        {
            remeshedEdges = null;

            if(Colr2Idx == null || mtids == null || edges == null || _xmts == null || _xmts.Count == 0)
            {
                return false;
            }

            // Map from each edge to the triangles that share it, used to pull in the triangles
            // next to every imprinted edge.
            var map = Edge.EdgeToMTMap(_xmts, null, 0);
            if (map == null)
            {
                return false;
            }

            // handle affected mts by constraints
            var aidxs = new List<int>();
            foreach (var edge in edges)
            {
                if (map.TryGetValue(edge, out var edgeNeighbors))
                {
                    aidxs.AddRange(edgeNeighbors);
                }
            }

            // The region to remesh is the given triangles plus the neighbours of the constraint
            // edges, with duplicates removed.
            var faidxs = mtids.Concat(aidxs).Distinct();

            // add edge constraints to neighboring mesh
            if (!Filter.FilterOutUnusedVertices(_xmts.SubSet(faidxs), _xpts, out var rmts, out var rpts, out var v2v))
            {
                return false;
            }

            var newEdgeConstraints = new List<DIdx>();

            // construct remeshing constraints
            foreach (var edge in edges)
            {
                // Constraint edges are renumbered into the compacted vertex set. Edges with an end
                // outside it, degenerate edges and invalid edges are dropped.
                if (v2v.IsValidIndex(edge.Item1, edge.Item2))
                {
                    var vidx1 = v2v[edge.Item1];
                    var vidx2 = v2v[edge.Item2];

                    if (Edge.IsEdgeValid(vidx1, vidx2, exceptEndPoints: true))
                    {
                        var edgeOrdered = Edge.Ordered(vidx1, vidx2);

                        if (!edgeOrdered.IsInvalid())
                        {
                            newEdgeConstraints.Add(edgeOrdered);
                        }
                    }
                }
            }

            // retrieve colored mesh of rmts
            var mesh = ColouredMesh.Create(rmts, rpts, CM2Util.Misc.SubSet(Colr2Idx.InverseMap(0), faidxs, true), double.NaN);

            // compute rmts' remesh
            if (!remeshRoutine(mesh, newEdgeConstraints, out var mesher))
            {
                return false;
            }

            // quality of the surface is already accounted for in boundary mesher, no need to home in on this point.
            // the rest of the surface was already remeshed in {performFullImprint}, now we just want the quality of 
            // the surface mesh maintained now that we have changed quite a bit of it, the key is not to break any property of 
            // the interior voxels
            if (mesher.Colr2Idx == null || 
                !mesher.Colr2Idx.TryGetValue(MainColr, out var mids))
            {
                return false;
            }

            // retrieve output mesh indices
            var omts = mesher.OMTs.ToArray();
            _omts = omts.SubSet(mids);

            _opts = mesher.OPts?.ToList();

            //populate remeshed edges
            if (!GetAllSoftConstraintEdges(mesher, out remeshedEdges))
            {
                return false;
            }

            // Succeeds only when the triangles and the points are both non-empty.
            return _omts != null && _omts.Count > 0 && _opts != null && _opts.Count > 0;
        }

        /// <summary>
        /// a call to the remesher. The quality is given through the call to minmax.
        /// </summary>
        /// <param name="cm">the mesh to remesh</param>
        /// <param name="edgeConstraints">the remesh edge constraints</param>
        /// <param name="remesher">the remesher</param>
        /// <returns></returns>
        protected bool remeshRoutine(ColouredMesh cm, IEnumerable<DIdx> edgeConstraints, out Remesh remesher)
        {
            remesher = null;

            if (_mSet == null)
            {
                return false;
            }

            var bSet = new BoundaryRemesherSettings(RemeshSettings.Mode.Full, RemeshSettings.FeaturePreservation.Medium)
            {
                AutoResolution = _mSet.MeshElementSizeType == eElementSize.RELATIVE,
                MinResolution = _mSet.RelativeMinElementSize,
                MaxResolution = _mSet.RelativeMaxElementSize,
                MinH = _mSet.AbsoluteMinElementSize,
                MaxH = _mSet.AbsoluteMaxElementSize,
            };

            if (!(mesherSetup(cm, bSet) is BoundaryRemesher bRemesher))
            {
                return false;
            }

            // Automatic edge detection is turned off so that only the imprinted edges constrain
            // the first pass.
            bRemesher.SoftEdgeConstraints = edgeConstraints;
            bRemesher.Settings.AutoEdgeConstraints = false;

            if (!bRemesher.Run() || !GetMappedSoftConstraintEdges(bRemesher, out var mappedEdges))
            {
                return false;
            }

            if (bRemesher.CleanUpV2V == null)
            {
                return false;
            }

            remesher = new StressGridMesher(
                ColouredMesh.Create(bRemesher.OMTs?.ToArray(), bRemesher.OPts?.ToArray(),
                    bRemesher.Colr2Idx?.InverseMap(0), double.NaN),
                new RemeshSettings(RemeshSettings.Mode.Full, RemeshSettings.FeaturePreservation.Medium))
            {
                // Edges whose vertices were removed during cleanup are dropped rather than
                // remapped.
                SoftEdgeConstraints = mappedEdges?
                    .Where(edge => bRemesher.CleanUpV2V.IsValidIndex(edge.Item1, edge.Item2))
                    .Select(edge =>
                        new DIdx(bRemesher.CleanUpV2V[edge.Item1], bRemesher.CleanUpV2V[edge.Item2]))
            };

            if (!setup(remesher as StressGridMesher))
            {
                return false;
            }

            return remesher.Run();
        }

        /// <summary>
        /// Override this call to change the effective remesher
        /// by default it'll be a boundary remesh
        /// </summary>
        /// <returns></returns>
        protected virtual Remesh mesherSetup(ColouredMesh cm, RemeshSettings rset)
        {
            if (cm == null || rset == null)
            {
                return null;
            }

            return new BoundaryRemesher(cm, rset);
        }

        /// <summary>
        /// Setup routine before end of preprocess call
        /// </summary>
        /// <param name="rmr"></param>
        /// <returns></returns>
        private bool setup(StressGridMesher rmr)
        {
            if (rmr == null || _mSet == null)
            {
                return false;
            }

            if (_mSet.MeshElementSizeType == eElementSize.RELATIVE) //relative 
            {
                // Relative sizing scales the gradations by the model dimension. Example: a
                // dimension of 64 gives 64/32 = 2 along edges and 32 away from them.
                rmr.TargetSpacingAlongEdge = (_maxDimension * _mSet.Gradation1D);
                rmr.TargetSpacingAwayFromEdge = (_maxDimension * _mSet.Gradation2D);
            }
            else
            {
                rmr.TargetSpacingAlongEdge = _mSet.Gradation1D;
                rmr.TargetSpacingAwayFromEdge = _mSet.Gradation2D;
            }

            // Every contour edge that is not a soft constraint becomes a hard constraint, so the
            // outline of the patch cannot move.
            MeshUtility.Edge.GetContourEdges(rmr.IMTs, out var edges);

            rmr.HardEdgeConstraints = rmr.SoftEdgeConstraints == null
                    ? edges
                    : edges?.Except(rmr.SoftEdgeConstraints);

            return true;
        }
    }
}
