using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;

namespace LORRAVIA.Imprinting
{
    /// <summary>
    /// This class contains code to reconstruct the volume's mesh by using the unimprinted original volume and the backing geometries geometries (concatenated and intersected).
    /// </summary>
    public static class VolumesMeshRestoration
    {
        /// <summary>
        /// Returns true when the restored mesh of the given node must be closed. A true answer
        /// turns a mesh that cannot be repaired into an exception.
        /// </summary>
        public delegate bool RestoredMeshClosenessRequiredDel(GeometryNode restored);
        
        /// <summary>
        /// Core restoration method, which returns a list of geometry node and their restored mesh as tuples.
        /// </summary>
        /// <param name="result">Result from the imprinting stage.</param>
        /// <param name="intersected">Fake "geometry" representing the aggregation of Terrain, Imprinted volumes, and Fissures.</param>
        /// <param name="concatenated">Mapping that record which faces from the original volume mesh are included in the <paramref name="intersected"/>.</param>
        /// <param name="closenessChecker">If specified, this delegate will be used to determines if a restored mesh is required to be water-tight or not. If it is required, and the water-tightness cannot be 
        /// corrected, an exception will be thrown. If this delegate is not specified, a non water-tight volume mesh, if not fixable by re-doing connectivtiy, will be returned instead.</param>
        /// <returns>List of restored Geoemtry node and it's respective restored mesh as C# tuples</returns>
        public static IEnumerable<(GeometryNode, Mesh)> RestoreVolumesMesh(SurfaceProcessResult result, IntersectedMesh intersected, ConcatenatedMesh concatenated, RestoredMeshClosenessRequiredDel closenessChecker = null)
        {
            // Keyed by node UID because the color-to-face map yields UIDs. ToDictionary throws on
            // a duplicate UID, so each node may appear only once in the imprint result.
            var mapping = result.ImprintedTrianglesOnOrignalGeometryNodesEntity.ToDictionary(kv => kv.Node.UID, kv => kv);

            //requisite preparation of per-geometry-node restorer objects
            var restorers = PrepareRestorers(intersected, concatenated, mapping);

            //sequentially restore the mesh
            var res = new List<(GeometryNode, Mesh)>();
            // Each restorer yields exactly one entry or throws, and the restorers do not affect
            // each other.
            foreach(var restorer in restorers)
            {
                if(restorer.TryRestoreMesh(out var restored))
                    res.Add((restorer.Node, restored));
                else
                {
                    // An exception is raised when no mesh was produced, or when a checker is given and it requires
                    // closeness. Otherwise the repaired mesh is added even if it is still open.
                    if (restored == null || (!VolumeMeshRestorer.TryFixRestoredMeshWithConnectivityIssue(restored, out var fixedMesh) && //NOTE: by "connectivity" here we mean WELDED CONNECTIVITY
                        closenessChecker != null && closenessChecker(restorer.Node)))
                        throw new Exception($"Unexpected issue from mesh restoration on geometry {restorer.Node.Name}");
                    res.Add((restorer.Node, fixedMesh));
                }
            }
            return res;
        }

        /// <summary>
        /// The mesh restoration happens here. Basically, for each original volume, the intersected and concatenated map are used to tag triangles accordingly on the intersected mesh.
        /// </summary>
        private static IEnumerable<VolumeMeshRestorer> PrepareRestorers(IntersectedMesh intersected, ConcatenatedMesh concatenated, in Dictionary<string, ImprintsOnGeometry> imprintFacesDict)
        {
            // One restorer per node, all sharing the same intersected mesh.
            var restorers = new Dictionary<GeometryNode, VolumeMeshRestorer>();

            //for each triangle on the intersected mesh
            for (int intersectedTriIdx = 0; intersectedTriIdx < intersected.Mesh.Triangles.Length; intersectedTriIdx++)
            {
                //retrieve the corresponding old triangle from the concatenated mesh
                var old_tri_idx = intersected.NewToOldTriangleMap[intersectedTriIdx];

                //There can be multiple face from multiple volumes geometry node assimilated on this triangle.
                //Hence we check all the colors involved from this OLD triangle (of the concatenation)
                foreach(var col in concatenated.IndexToColorMap[old_tri_idx])
                {
                    //determine which geometry node and which face of that node has been assimilated as part of the concatenation
                    var colorKey = concatenated.Map.Colr2FID[col];
                    // Item1 is the node UID.
                    var uid = colorKey.Item1;
                    // Item2 is the face index within that node.
                    var faceIdx = colorKey.Item2;

                    //if this geometry node had undergone imprintings
                    if(imprintFacesDict.TryGetValue(uid, out var imprintRes))
                    {
                        //get the restorer object
                        if (!restorers.TryGetValue(imprintRes.Node, out var restorer))
                        {
                            // Created on the first hit for the node. The constructor throws unless
                            // the clean entity is a Mesh or a Solid that converts to one.
                            restorer = new VolumeMeshRestorer(imprintRes.Node, intersected.Mesh);
                            restorers.Add(imprintRes.Node, restorer);
                        }

                        //if this face was imprinted, record the hit
                        if (imprintRes.FacesToHaveImprints.Contains(faceIdx))
                            restorer.ImprintedTrianglesOnInterseted.Add((intersectedTriIdx, faceIdx));

                        //otherwise, it means this face of the volume is to be restored from the original mesh
                        else
                            restorer.FacesToRestore.Add(faceIdx);
                    }
                }
            }
            // A node gets a restorer only if at least one of its face colors lies on some
            // intersected triangle. Imprinted nodes that never appear there are left out of the
            // result.
            return restorers.Values;
        }

        /// <summary>
        /// Restores the mesh of each imprinted volume by intersecting its original mesh with the imprint area mesh.
        /// </summary>
        public static IEnumerable<(GeometryNode, Mesh)> RestoreVolumesMeshWithIntersection(SurfaceProcessResult result, Mesh imprintAreaMesh, RestoredMeshClosenessRequiredDel closenessChecker = null)
        {
            var res = new List<(GeometryNode, Mesh)>();
            // Unlike the map-based path, every imprint record either yields an entry or throws.
            foreach (var imprintRes in result.ImprintedTrianglesOnOrignalGeometryNodesEntity)
            {
                var node = imprintRes.Node;
                // A failure here aborts the whole batch and drops the results already built.
                if (!ImprintIntersection.TryBuildImprintIntersection(node.CleanEntity is Solid solid ? solid.ConvertToMesh(true) : node.CleanEntity as Mesh, new[] { imprintAreaMesh }, out var intersection, 1e-6))
                    throw new Exception("Unexpected issue in creating intersection.");

                // The part of the intersection exclusive to the etchers is taken as the restored
                // volume.
                var restored = intersection.EtchersExclusive.Mesh;
                if (MeshUtility.IsClosed(restored.Triangles))
                    res.Add((node, intersection.EtchersExclusive.Mesh));
                else
                {
                    if (!VolumeMeshRestorer.TryFixRestoredMeshWithConnectivityIssue(restored, out var fixedMesh) &&
                        closenessChecker != null && closenessChecker(node))
                        throw new Exception($"Unexpected issue from mesh restoration on geometry {node.Name}");
                    res.Add((node, fixedMesh));
                }
            }
            return res;
        }

        /// <summary>
        /// Holds, for one node, the triangles to take from the intersected mesh and the faces to
        /// copy from the original.
        /// </summary>
        private class VolumeMeshRestorer
        {
            /// <summary>
            /// Used both as the alignment tolerance and as the imprinter tolerance in the
            /// connectivity repair.
            /// </summary>
            private const double EPSILON = 1e-6;
            /// <summary>
            /// The dot product of two unit normals that point the same way.
            /// </summary>
            private const double ALIGNED_DOT_VAL = 1;

            public GeometryNode Node { get; }
            private readonly Mesh _original;
            private readonly Mesh _intersected;

            public List<(int, int)> ImprintedTrianglesOnInterseted { get; } = new List<(int, int)>();

            public HashSet<int> FacesToRestore { get; } = new HashSet<int>();

            private Dictionary<int, Vector3D> _faceNormals = new Dictionary<int, Vector3D>();

            public VolumeMeshRestorer(GeometryNode node, Mesh intersected)
            {
                Node = node;
                if (Node.CleanEntity is Mesh original)
                    _original = original;
                else if(Node.CleanEntity is Solid solid)
                {
                    // A Solid is converted to a mesh so that its triangles can be indexed like a
                    // Mesh.
                    _original = solid.ConvertToMesh(true);

                    // A failed conversion is rejected with the same message as an unsupported
                    // entity.
                    if (_original == null)
                        throw new ArgumentException("Volume's clean entity must be Mesh.");
                }
                else
                    throw new ArgumentException("Volume's clean entity must be Mesh.");

                _intersected = intersected;
            }

            /// <summary>
            /// Keeps one normal per imprinted face, taken from that face's first triangle in the
            /// original mesh. A face listed more than once keeps its first normal.
            /// </summary>
            private void BuildFaceNormals()
            {
                foreach(var face in ImprintedTrianglesOnInterseted.Select(mapping => mapping.Item2))
                {
                    // First() throws if the face has no triangles.
                    var tri = Node.Sub.TrianglesOfFaces(new int[] { face }).First();
                    var triIndexTriangle = _original.Triangles[tri];
                    var normal = CalculateNormal(_original.Vertices[triIndexTriangle.V1], _original.Vertices[triIndexTriangle.V2], _original.Vertices[triIndexTriangle.V3]);
                    if(!_faceNormals.ContainsKey(face))
                        _faceNormals.Add(face, normal);
                }
            }

            /// <summary>
            /// Follows the winding V1 to V2 to V3 by the right-hand rule. For example, (0,0,0),
            /// (1,0,0), (0,1,0) gives (0,0,1).
            /// </summary>
            private static Vector3D CalculateNormal(Point3D pt1, Point3D pt2, Point3D pt3)
            {
                Vector3D vec1 = new Vector3D(pt1, pt2);
                Vector3D vec2 = new Vector3D(pt1, pt3);
                Vector3D normal = Vector3D.Cross(vec1, vec2);
                normal.Normalize();

                return normal;
            }

            /// <summary>
            /// Returns false with a null mesh when concatenation fails. Returns false with a mesh
            /// when the concatenated result is open.
            /// </summary>
            public bool TryRestoreMesh(out Mesh restored)
            {
                restored = null;
                BuildFaceNormals();

                //create mesh for the imprinted faces
                var imprintRelated = CreateMeshFromIntersectedFaces();

                //create mesh to be restored from original
                var toRestore = CreatMeshToRestoreFromOriginal();

                // Merges the imprinted part and the restored part into one triangle and vertex
                // set. The third output is not needed.
                if (!Misc.CleanConcat(new[] { imprintRelated, toRestore }, out var restoredTris, out var restoredVerts, out var _))
                    return false;

                restored = new Mesh(restoredVerts, restoredTris);
                // Regenerated before the closeness test.
                restored.Regen(0);
                return MeshUtility.IsClosed(restored.Triangles);
            }

            private Mesh CreateMeshFromIntersectedFaces()
            {
                //Cloning Triangle 
                var trisToWeldWithOriginalVol = _intersected.Triangles.Select(tri => new IndexTriangle(tri.V1, tri.V2, tri.V3)).ToArray();
                foreach((var tri_idx, var face_idx) in ImprintedTrianglesOnInterseted)
                {
                    var originalNormal = _faceNormals[face_idx];
                    IndexTriangle tri = _intersected.Triangles[tri_idx];
                    var intersectedNormal = CalculateNormal(_intersected.Vertices[tri.V1], _intersected.Vertices[tri.V2], _intersected.Vertices[tri.V3]);
                    if (!NormalsAligned(originalNormal, intersectedNormal))
                        trisToWeldWithOriginalVol[tri_idx] = new IndexTriangle(tri.V3, tri.V2, tri.V1);
                }
                // Extracts only the recorded intersected triangles, with their vertices
                // re-indexed.
                return SubSetMeshCreator.CreateMeshFromTrianglesSubSet(new Mesh(_intersected.Vertices, trisToWeldWithOriginalVol), ImprintedTrianglesOnInterseted.Select(mapping => mapping.Item1));
            }

            /// <summary>
            /// Untouched faces are copied from the original mesh triangles.
            /// </summary>
            private Mesh CreatMeshToRestoreFromOriginal()
            {
                var trisToRestore = Node.Sub.TrianglesOfFaces(FacesToRestore);
                return SubSetMeshCreator.CreateMeshFromTrianglesSubSet(_original, trisToRestore);
            }

            private static bool NormalsAligned(Vector3D originalFaceNormal, Vector3D intersectedTriNormal) => Math.Abs(Vector3D.Dot(originalFaceNormal, intersectedTriNormal) - ALIGNED_DOT_VAL) <= EPSILON;

            /// <summary>
            /// Runs the imprinter on the mesh alone, with no etchers, at EPSILON tolerance, to
            /// rebuild welded connectivity. The out mesh is set even when the result is false.
            /// </summary>
            public static bool TryFixRestoredMeshWithConnectivityIssue(Mesh problematicMesh, out Mesh fixedMesh)
            {
                fixedMesh = MeshImprinter.Run(problematicMesh, new Mesh[0], out var _, EPSILON);
                return MeshUtility.IsClosed(fixedMesh.Triangles);
            }
        }
    }
}
