/*
 * Splits the candidate triangles of the intersected mesh into connected patches, one geometry node
 * at a time, instead of across the whole mesh. GroupColoredFaces follows each candidate through
 * the new-to-old triangle map and the color map to the faces it came from. ProcessColorValue then
 * files the triangle and face under the owning node's UID, but only when that node is one of the
 * selected ones. BuildTrianglePatches runs a single ConnectedTrianglesPatchCreator over each node
 * group and then maps every triangle to a patch.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    /// <summary>
    /// Collects, for one geometry node, the face ids hit by imprinting and the intersected-mesh
    /// triangle indices that led to them. The constructor seeds both sets with the first hit.
    /// </summary>
    public class ColoredFaces
    {
        public GeometryNode Node { get; }
        public HashSet<int> Faces { get; } = new HashSet<int>();
        private readonly HashSet<int> _triangles = new HashSet<int>();
        /// <summary>
        /// These are indices into the intersected mesh, not into Node's own mesh, and they are what
        /// the patch creator walks.
        /// </summary>
        public HashSet<int> IntersectedMeshTriangles = new HashSet<int>();

        public ColoredFaces(GeometryNode node, 
            int face,
            int intersectedMeshTriangleIdx)
        {
            Node = node;
            Faces.Add(face);
            IntersectedMeshTriangles.Add(intersectedMeshTriangleIdx);
        }

        /// <summary>
        /// Clearing first makes _triangles reflect only the faces currently in Faces.
        /// </summary>
        public void CovertFacesToTriangles()
        {
            _triangles.Clear();
            _triangles.AddRange(Node.Sub.TrianglesOfFaces(Faces));
        }
    }
    public class ColoredFacePatchesBuilder : TrianglesPatchesBuilder
    {
        private readonly HashSet<GeometryNode> _selectedNodes;

        /// <summary>
        /// Keyed by node UID, with one entry per selected node that received at least one candidate
        /// triangle.
        /// </summary>
        private readonly Dictionary<string, ColoredFaces> _coloredFacesByNodes = new Dictionary<string, ColoredFaces>();

        public ColoredFacePatchesBuilder(HashSet<GeometryNode> selectedNodes)
        {
            _selectedNodes = selectedNodes;
        }

        public override void BuildTrianglePatches(SurfaceProcessParameters parameters, HashSet<int> candidates, out List<ConnectedTrianglesPatch> patches,
            out Dictionary<int, ConnectedTrianglesPatch> trianglesPatchesMap)
        {
            patches = new List<ConnectedTrianglesPatch>();
            trianglesPatchesMap = new Dictionary<int, ConnectedTrianglesPatch>();
            // Grouping has to run first, because the patch loop below reads the groups it fills.
            GroupColoredFaces(parameters, candidates);
            // One creator is shared by all groups, so patch IDs keep counting up across nodes
            // instead of restarting at 0.
            var patchBuilder = new ConnectedTrianglesPatchCreator(parameters.Intersection.EtchersExclusive,
                parameters.Intersection.EtchersExclusive.Connectivity);
            foreach (var coloredFace in _coloredFacesByNodes.Values)
            {
                // The connectivity search is limited to this node's triangles, so two touching
                // triangles from different nodes end up in different patches.
                patches.AddRange(patchBuilder.BuildPatches(coloredFace.IntersectedMeshTriangles));
            }
            // A triangle filed under two nodes sits in two patches, and the map keeps the patch
            // from the node enumerated first.
            BuildTriangleToPatchMap(patches,trianglesPatchesMap);
        }
        
        private void GroupColoredFaces(SurfaceProcessParameters parameters,
            HashSet<int> candidates)
        {
            foreach (var intersectedMeshTriangleIdx in candidates)
            {
                // The looked-up value is the index that keys IndexToColorMap. Candidates without a
                // color entry are skipped.
                var oldToNewTriangleMap =
                    parameters.Intersection.EtchersExclusive.NewToOldTriangleMap[
                        intersectedMeshTriangleIdx];
                if (parameters.ConcatenatedMesh.IndexToColorMap.TryGetValue(
                    oldToNewTriangleMap, 
                    out var colorVals))
                {
                    // One triangle can carry several color values, so it may be filed under
                    // several faces or nodes.
                    foreach (var colorVal in colorVals)
                    {
                        ProcessColorValue(colorVal, 
                            intersectedMeshTriangleIdx, 
                            parameters);
                    }
                }
            }
        }

        private void ProcessColorValue(int colorVal,
            int intersectedMeshTriangleIdx,
            SurfaceProcessParameters parameters)
        {
            var mesh = parameters.ConcatenatedMesh.Map.Colr2Mesh[colorVal];
            var fid = parameters.ConcatenatedMesh.Map.Colr2FID[colorVal];
            // Item1 of the face id is passed as a graph node id and Item2 as the face. Colors
            // whose node is not a GeometryNode, or is not selected, are dropped.
            if (!(parameters.Graph.getNodeFromID(fid.Item1) is GeometryNode geometryNode))
                return;
            if (!_selectedNodes.Contains(geometryNode))
                return;
            // Only the face's first triangle is checked against the colored mesh's triangle range,
            // and First throws if the face yields no triangles.
            var triangleIdx = geometryNode.Sub
                .TrianglesOfFaces(new[] {fid.Item2}).First();
            if (!mesh.Triangles.ValidIndex(new[] {triangleIdx}))
                return;
            
            // Later hits on the same node add to the existing sets, which ignore repeated face or
            // triangle indices.
            if (_coloredFacesByNodes.TryGetValue(geometryNode.UID, 
                out var coloredFaces))
            {
                coloredFaces.Faces.Add(fid.Item2);
                coloredFaces.IntersectedMeshTriangles.Add(intersectedMeshTriangleIdx);
            }
            else
            {
                coloredFaces = new ColoredFaces(geometryNode,
                    fid.Item2,
                    intersectedMeshTriangleIdx);
                _coloredFacesByNodes.Add(geometryNode.UID, 
                    coloredFaces);
            }
        }
    }
}
