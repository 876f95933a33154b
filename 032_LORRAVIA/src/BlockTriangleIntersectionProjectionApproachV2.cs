/*
 * Splits a triangle mesh by block model material. Each triangle is cut only against the blocks
 * whose index range covers its bounding box in block model space. The resulting polygons are
 * fan-triangulated with the first approach's TriangularPolygon. Each fan triangle then takes the
 * material of the block that holds its centroid, found through the coordinate system and the
 * material query. Triangles accumulate per material in ExpandoMesh, which offsets indices and
 * adjusts winding against the first triangle when the Mesh is built. Any exception is rethrown as
 * a BlockModelProjectionException carrying the original message.
 */
using BlockModel;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static LORRAVIA.BlockTriangleIntersectionProjectionApproach;
namespace LORRAVIA
{
    public class BlockTriangleIntersectionProjectionApproachV2 : IBlockModelProjectionApproach
    {
        /// <summary>
        /// Called with the finished per-material vertex and triangle lists; when null, the
        /// ExpandoMesh result is used directly.
        /// </summary>
        public delegate Mesh MeshBuildDelegate(List<Point3D> vertices, List<IndexTriangle> triangles);

        private MeshBuildDelegate _customMeshBuilder;
        /// <summary>
        /// Converts between world coordinates, block model space and block indices, both for
        /// choosing candidate blocks and for the centroid material lookup.
        /// </summary>
        private BlockModelCoordinateSystemWithOffset coords;
        private IReadOnlyList<(int i, int j)> blockEdges;
        /// <summary>
        /// Maps a block index to its material name; triangles that land on a block with no value
        /// end up under the empty string key.
        /// </summary>
        private IValueHavingBlockModelQuery<string> mats;

        public BlockTriangleIntersectionProjectionApproachV2(MeshBuildDelegate meshBuilder, BlockModelCoordinateSystemWithOffset coords, IReadOnlyList<(int i, int j)> blockEdges, IValueHavingBlockModelQuery<string> mats)
        {
            _customMeshBuilder = meshBuilder;
            this.blockEdges = blockEdges;
            this.coords = coords;
            this.mats = mats;
        }

        public Dictionary<string, Mesh> BuildMeshByMaterials(BlockModelMaterialFunctionInformation bmFuncInfo, Mesh targetMesh)
        {
            Dictionary<string, Mesh> outputMeshByMaterial = new Dictionary<string, Mesh>();
            Dictionary<string, ExpandoMesh> meshByMats = new Dictionary<string, ExpandoMesh>();
            try
            {
                // The result is one flat list of polygons for all triangles; material is assigned
                // afterwards, per fan triangle.
                List<TriangularPolygon> polygons = GetIntersectingPolygonsByMaterial(coords, targetMesh);

                foreach (var poly in polygons)
                {
                    foreach (var tri in poly.Triangles)
                    {
                        var pts = (poly.Vertices[tri.V1], poly.Vertices[tri.V2], poly.Vertices[tri.V3]);
                        // Material is looked up at the fan triangle's centroid; corners (0,0,0),
                        // (3,0,0) and (0,3,0) give (1,1,0).
                        var centroid = (pts.Item1 + pts.Item2 + pts.Item3) / 3.0;

                        string mat;
                        var blockAtCentroid = coords.WorldToIndex(ConvertPoint3DToVector3(centroid));
                        string matBlock = null;
                        // Triangles whose centroid block has no material value are kept and
                        // grouped under String.Empty.
                        if (mats.TryGetValue(blockAtCentroid, ref matBlock))
                        {
                            mat = matBlock;
                        }
                        else
                        {
                            mat = String.Empty;
                        }

                        if (meshByMats.TryGetValue(mat, out ExpandoMesh mesh))
                        {
                            // Each triangle brings its own three points with local indices 0, 1
                            // and 2, which AddPiointsTris shifts; points are not shared between
                            // triangles.
                            mesh.AddPiointsTris(new List<Point3D>() { pts.Item1, pts.Item2, pts.Item3 }, new List<IndexTriangle>() { new IndexTriangle(0, 1, 2) });
                        }
                        else
                        {
                            var newMesh = new ExpandoMesh();
                            newMesh.AddPiointsTris(new List<Point3D>() { pts.Item1, pts.Item2, pts.Item3 }, new List<IndexTriangle>() { new IndexTriangle(0, 1, 2) });
                            // An ExpandoMesh is created only together with its first triangle, so
                            // each one holds at least one triangle when GetMesh reads
                            // tris.First().
                            meshByMats[mat] = newMesh;
                        }
                    }
                }

                foreach (var meshByMat in meshByMats)
                {
                    var mesh = meshByMat.Value.GetMesh();
                    // The vertex and triangle arrays are copied into new lists for the custom
                    // builder.
                    var outputMesh = _customMeshBuilder != null ? _customMeshBuilder.Invoke(mesh.Vertices.ToList(), mesh.Triangles.ToList()) : mesh;
                    outputMeshByMaterial.Add(meshByMat.Key, outputMesh);
                }
            }
            catch (Exception e)
            {
                throw new BlockModelProjectionException($"Unexpected exception from Block-Triangle Intersection Projection Approach. Reason: {e.Message}");
            }
            return outputMeshByMaterial;
        }
        private List<TriangularPolygon> GetIntersectingPolygonsByMaterial(BlockModelCoordinateSystemWithOffset coords, Mesh targetMesh)
        {
            List<TriangularPolygon> polygons = new List<TriangularPolygon>();

            foreach (var tri in targetMesh.Triangles)
            {
                // The corners are cloned, so the intersection code receives copies rather than the
                // vertices of targetMesh.
                var trian = ((Point3D)targetMesh.Vertices[tri.V1].Clone(), (Point3D)targetMesh.Vertices[tri.V2].Clone(), (Point3D)targetMesh.Vertices[tri.V3].Clone());
                var intersection = GetIntersectingdPolygons(trian, coords);
                if (intersection != null && intersection.Any())
                {
                    polygons.AddRange(intersection);
                }
            }

            return polygons;
        }
        private static (double x, double y, double z) ConvertPoint3DToVector3(Point3D pt)
            => (pt.X, pt.Y, pt.Z);
        private static Point3D ConvertVector3ToPoint3D((double x, double y, double z) pt)
            => new Point3D(pt.x, pt.y, pt.z);
        private List<TriangularPolygon> GetIntersectingdPolygons((Point3D, Point3D, Point3D) tri, BlockModelCoordinateSystemWithOffset coords)
        {
            var polygons = new List<TriangularPolygon>();
            // Only the bounding box is computed in block model space; the intersection call below
            // gets the world-space triangle.
            var triPt = (
                t1: coords.WorldToBlockModelSpace(ConvertPoint3DToVector3(tri.Item1)),
                t2: coords.WorldToBlockModelSpace(ConvertPoint3DToVector3(tri.Item2)),
                t3: coords.WorldToBlockModelSpace(ConvertPoint3DToVector3(tri.Item3))
                );

            var xMin = Math.Min(Math.Min(triPt.t1.x, triPt.t2.x), triPt.t3.x);
            var yMin = Math.Min(Math.Min(triPt.t1.y, triPt.t2.y), triPt.t3.y);
            var zMin = Math.Min(Math.Min(triPt.t1.z, triPt.t2.z), triPt.t3.z);

            var xMax = Math.Max(Math.Max(triPt.t1.x, triPt.t2.x), triPt.t3.x);
            var yMax = Math.Max(Math.Max(triPt.t1.y, triPt.t2.y), triPt.t3.y);
            var zMax = Math.Max(Math.Max(triPt.t1.z, triPt.t2.z), triPt.t3.z);

            // The box corners become inclusive index ranges, and every block in them is tested.
            // For a minimum of (2,5,0) and a maximum of (3,5,1), the loops visit 2 × 1 × 2 = 4
            // blocks.
            var minInd = coords.BlockModelSpaceToIndex((xMin, yMin, zMin));
            var maxInd = coords.BlockModelSpaceToIndex((xMax, yMax, zMax));

            for (int i = minInd.i; i <= maxInd.i; i++)
            {
                for (int j = minInd.j; j <= maxInd.j; j++)
                {
                    for (int k = minInd.k; k <= maxInd.k; k++)
                    {
                        List<Point3D> vertices = new List<Point3D>();

                        vertices.AddRange(BlockTriangleIntersection.GetIntersectedPoints(coords, (i, j, k), tri));
                        // Blocks that meet the triangle in fewer than three points produce no
                        // polygon.
                        if (TriangularPolygon.TryBuildTriangularPolygonFromVertices(vertices, out TriangularPolygon polygon))
                        {
                            polygons.Add(polygon);
                        }
                    }
                }
            }

            return polygons;
        }

        /// <summary>
        /// Accumulates points and triangles for one material, appending each batch after the points
        /// already held.
        /// </summary>
        private class ExpandoMesh
        {
            List<Point3D> Points = new List<Point3D>();
            List<IndexTriangle> tris = new List<IndexTriangle>();

            public void AddPiointsTris(List<Point3D> Points, List<IndexTriangle> tris)
            {
                // Incoming indices are local to the incoming points, so each one is shifted by the
                // point count before the batch; a triangle added after three points becomes (3, 4,
                // 5). The IndexTriangle objects passed in are changed in place.
                var currentPointInd = this.Points.Count;
                this.Points.AddRange(Points);

                tris.ForEach(tri =>
                {
                    tri.V1 = tri.V1 + currentPointInd;
                    tri.V2 = tri.V2 + currentPointInd;
                    tri.V3 = tri.V3 + currentPointInd;
                });
                this.tris.AddRange(tris);
            }

            public Mesh GetMesh()
            {
                // After MeshUtility.OrientTriangles runs, the first triangle's normal becomes the
                // reference for all the others. That normal is the cross product of V1 − V2 and V3
                // − V2.
                MeshUtility.OrientTriangles(tris);

                Vector3D v1 = new Vector3D(Points[tris.First().V2], Points[tris.First().V1]);
                Vector3D v2 = new Vector3D(Points[tris.First().V2], Points[tris.First().V3]);
                Vector3D v3 = Vector3D.Cross(v1, v2);
                v3.Normalize();

                foreach (var tri in tris)
                {
                    Vector3D v4 = new Vector3D(Points[tri.V2], Points[tri.V1]);
                    Vector3D v5 = new Vector3D(Points[tri.V2], Points[tri.V3]);
                    Vector3D v6 = Vector3D.Cross(v4, v5);
                    v6.Normalize();

                    // A triangle whose normal's AngleTo the reference exceeds 90 gets V1 and V2
                    // swapped, which reverses its winding.
                    if (v6.AngleTo(v3) > 90)
                    {
                        var tmp = tri.V1;
                        tri.V1 = tri.V2;
                        tri.V2 = tmp;
                    }
                }

                // The points are cloned into the Mesh, so it shares no Point3D objects with this
                // ExpandoMesh, while the triangle list is passed as is.
                Mesh outputMesh = new Mesh(Points.Select(x=>(Point3D)x.Clone()).ToList(), tris);
                outputMesh.UpdateBoundingBoxSafe();

                return outputMesh;
            }
        }
    }
}
