/*
 * Turns a coloured mesher output into one closed mesh per solid geometry node and one open mesh
 * per persistent surface, each dictionary keyed by the graph node it came from. A subclass sets
 * ColouredBoundaryMap through its protected setter before calling procSolidPieces or
 * procPersistentSurface, since both read it first and fail without it. Each step returns false and
 * writes the reason to Log at the first problem, possibly leaving its dictionary partly filled.
 * conformityCheck can additionally require the meshes to form one connected whole, and subclasses
 * supply the three validation checks.
 */
using devDept.Geometry;
using System.Linq;
using System.Collections.Generic;
using EntityOperators.Map;
using CM2Util;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    public abstract class GeometryProcessor
    {
        protected readonly GeomProcArgs _gpa;
        protected readonly RFCBackgroundWorker _bw;
        
        /// <summary>
        /// When false, conformityCheck returns true without inspecting the meshes.
        /// </summary>
        public bool EnforceConformity = true;

        protected GeometryProcessor(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            _gpa = gpa;
            _bw = bw;
        }

        public FaceColouredBoundaryMap ColouredBoundaryMap { get; protected set; }
        public Dictionary<IGraphGeometryNode, ColouredMesh> SolidPieces { get; protected set; }
        public Dictionary<IPersistentSurface, MeshWithUserDefinedEdges> PersistentSurfaces { get; protected set; }
        public string Log { get; protected set; }
        /// <summary>
        /// Cleans the whole mesher output once, then for each solid node gathers the indices listed
        /// under each of its colours, subsets the cleaned triangles by them, cleans that subset
        /// again and requires the result to be closed before storing it.
        /// </summary>
        protected virtual bool procSolidPieces(CM2Base mesher, Misc.UpdateProgressCallBack pcb = null)
        {
            if(ColouredBoundaryMap?.ESNColrs == null || mesher == null)
            {
                Log = "Invalid data";
                return false;
            }
            // The v2v produced here is the colour-to-indices lookup used per piece below, so every
            // piece is cut from this one cleaned triangle set.
            if(!Repair.BasicCleanUp(mesher.OMTs?.ToArray(), out var triangles, mesher.OPts?.ToArray(), out var vertices, mesher.Colr2Idx?.InverseMap(0), out var v2v, _gpa?.Msg, false, true, true))
            {
                Log = "Error cleaning up the meshed geometry";
                return false;
            }

            SolidPieces = new Dictionary<IGraphGeometryNode, ColouredMesh>();
            // Persistent surfaces are skipped here because procPersistentSurface meshes them as
            // open surfaces.
            var geomNodes = ColouredBoundaryMap.ESNs.Where(esn => !(esn is IPersistentSurface)).OfType<GeometryNode>();
            int gnCount = geomNodes.Count(), count = 0;
            foreach (GeometryNode gn in geomNodes)
            {
                // The progress value is the share of pieces done, e.g. with 4 pieces the calls
                // report 0, 25, 50 and 75; an abort returns false without setting Log. With no
                // pieces the loop never runs, so gnCount is never a zero divisor.
                if (Misc.Abort(pcb, (100 * count++) / gnCount))
                {
                    return false;
                }
                if (!ColouredBoundaryMap.IGN2Colr.TryGetValue(gn, out HashSet<int> colours))
                {
                    Log = "Error finding piece " + gn.Name;
                    return false;
                }
                KeyedHashset<int, int> v2v_solid = new KeyedHashset<int, int>();
                List<int> indices_solid = new List<int>();
                foreach (int colour in colours)
                {
                    // A colour with no entry in v2v adds nothing, which can leave the piece open
                    // and fail the closed check below.
                    if (v2v.TryGetValue(colour, out HashSet<int> v_of_colour))
                    {
                        indices_solid.AddRange(v_of_colour);
                        foreach (int v in v_of_colour)
                        {
                            v2v_solid.Add(v, colour);
                        }
                    }
                }
                if (!Repair.BasicCleanUp(triangles.SubSet(indices_solid), out var tris, vertices, out var verts, v2v_solid, out v2v_solid, _gpa?.Msg, true, true, false))
                {
                    Log = "Error mapping the geometry " + gn.Name;
                    return false;
                }
                if (!MeshUtility.IsClosed(tris))
                {
                    Log = "Error re-triangulating the geometry " + gn.Name;
                    return false;
                }
                // The node's Volume is passed along with the triangles, vertices and index map.
                var solidPiece = ColouredMesh.Create(tris, verts, v2v_solid, gn.Volume);
                solidPiece.CreatePatchEdges();
                SolidPieces.Add(gn, solidPiece);
            }
            return true;
        }
        /// <summary>
        /// Collects each persistent surface's face indices through Colr2Idx, cuts those faces from
        /// the raw mesher output, drops unused vertices, and marks as feature edges the surface
        /// edges that are non-manifold in the whole mesh; a non-null offset shifts every vertex.
        /// </summary>
        protected virtual bool procPersistentSurface(CM2Base mesher, Point3D offset = null)
        {
            if(ColouredBoundaryMap?.IGN2Colr == null || mesher?.OMTs == null || mesher.OPts == null || mesher.Colr2Idx == null)
            {
                Log = "Invalid input for processing the persistent surfaces such as joint surfaces";
                return false;
            }
            // With no persistent surface in the map this succeeds and leaves PersistentSurfaces
            // untouched.
            if(!ColouredBoundaryMap.IGN2Colr.Any(kv => kv.Key is IPersistentSurface))
            {
                return true;
            }
            var triangles = mesher.OMTs.ToArray();
            var vertices = offset == null ? mesher.OPts.ToArray() : mesher.OPts.Select(pt => pt + offset).ToArray();
            var ipsIndices = new Dictionary<IPersistentSurface, List<int>>();
            foreach (var kvp in ColouredBoundaryMap.IGN2Colr.Where(kv => kv.Key is IPersistentSurface))
            {
                IPersistentSurface ips = kvp.Key as IPersistentSurface;
                var indices = new List<int>();
                foreach (int colour in kvp.Value)
                {
                    if (mesher.Colr2Idx.TryGetValue(colour, out var colourFaceIndices))
                    {
                        indices.AddRange(colourFaceIndices);
                    }
                }
                ipsIndices.Add(ips, indices);
            }
            // Non-manifold edges are found once over the whole mesh, so they include edges where a
            // surface meets other geometry.
            MeshUtility.Edge.FindNonManifoldEdges(triangles, out var nonManifoldEdges, false);
            PersistentSurfaces = new Dictionary<IPersistentSurface, MeshWithUserDefinedEdges>();
            foreach (var kvp in ipsIndices)
            {
                // Distinct removes faces listed under more than one of the surface's colours.
                var surfaceTriangles = triangles.SubSet(kvp.Value.Distinct());
                if(!Filter.FilterOutUnusedVertices(surfaceTriangles, vertices, out var tris, out var verts, out var v2v))
                {
                    Log = "Problem with processing " + kvp.Key.Name + ". Please make sure a portion of the surface is inside the External";
                    return false;
                }
                IList<(int, int)> featureEdges = null;
                if (nonManifoldEdges != null && nonManifoldEdges.Any())
                {
                    var edgeTriangles = MeshUtility.Edge.UniqueEdges(surfaceTriangles, 0);
                    if (edgeTriangles == null)
                    {
                        Log = "Problem with processing " + kvp.Key.Name +". Please make sure that:\n\n1. This geometry is a valid surface with area > 02. It is an open surface, not a closed volume";
                        return false;
                    }
                    // Edges are numbered in whole-mesh vertex indices; only those that v2v accepts
                    // for both ends are kept, then both ends are renumbered into the filtered
                    // surface's vertices.
                    featureEdges = edgeTriangles
                        .Intersect(nonManifoldEdges)
                        .Where(e => v2v.IsValidIndex(e.Item1, e.Item2))
                        .Select(e => (v2v[e.Item1], v2v[e.Item2]))
                        .ToArray();
                }
                PersistentSurfaces.Add(kvp.Key, MeshWithUserDefinedEdges.Create(tris, verts, featureEdges));
            }
            return true;
        }

        /// <summary>
        /// Passes only when FindDisjoint reports exactly one connected component; e.g. two volumes
        /// that share no boundary give two components and fail with a Log message.
        /// </summary>
        protected virtual bool conformityCheck(IEnumerable<Mesh> ms)
        {
            if (!EnforceConformity)
            {
                return true;
            }
            if (!CM2Util.Boundary.FindDisjoint(ms, out var msDict, out List<List<int>> comps, true))
            {
                Log = "Error perform conformity check";
                return false;
            }
            bool conf = comps.Count == 1;
            if (!conf)
            {
                Log = "Conformity Check Error: More than one contiguous set of volumes have been created";
            }

            return conf;
        }

        /// <summary>
        /// The default tolerance is 0.001.
        /// </summary>
        protected abstract bool validateByDividedVolume(double tol = 0.001);
        protected abstract bool validateByNumberOfDividePieces();
        protected abstract bool validateByPresenceOfNewPersistentSurface();
    }
}
