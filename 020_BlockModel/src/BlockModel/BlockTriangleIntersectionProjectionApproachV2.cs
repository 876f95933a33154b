/*
 * Projects a target mesh onto a block model and returns one mesh per material. Every triangle of
 * the target mesh is moved into block-model space and tested against each block inside its
 * bounding box, and the pieces that fall inside a block become triangular polygons. Each piece's
 * triangles get the material of the block containing their centroid and are collected into a
 * growable per-material ExpandoMesh. Each ExpandoMesh is then turned into a Mesh with consistent
 * winding, optionally rebuilt by a caller-supplied delegate, and any exception along the way is
 * rethrown as BlockModelProjectionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EyeshotExtensions;
using LORRAVIA;
using static BlockModel.BlockTriangleIntersectionProjectionApproach;

namespace BlockModel
{
    public class BlockTriangleIntersectionProjectionApproachV2 : IBlockModelProjectionApproach
    {
        /// <summary>
        /// This optional hook receives each material mesh's final vertex and triangle lists and
        /// returns the Mesh to use; when it is null, the mesh from ExpandoMesh is returned as is.
        /// </summary>
        public delegate Mesh MeshBuildDelegate(List<Point3D> vertices, List<IndexTriangle> triangles);
        MeshBuildDelegate _customMeshBuilder = null;

        /// <summary>
        /// Accumulates vertices and triangles for one material, with triangle indices pointing into
        /// its own point list.
        /// </summary>
        class ExpandoMesh
        {
            List<Point3D> Points = new List<Point3D>();
            List<IndexTriangle> tris = new List<IndexTriangle>();

            public void AddPiointsTris(List<Point3D> Points, List<IndexTriangle> tris)
            {
                // Incoming triangle indices are local to the added points, so each is shifted by
                // the current point count; with 6 points already stored, (0,1,2) becomes (6,7,8).
                // The triangles are changed in place before being added.
                var currentPointInd = this.Points.Count;
                this.Points.AddRange(Points);
                tris.ForEach(tri =>
                {
                    tri.V1 += currentPointInd;
                    tri.V2 += currentPointInd;
                    tri.V3 += currentPointInd;

                });
                this.tris.AddRange(tris);
            }

            public Mesh GetMesh()
            {
                
                // After OrientTriangles, the first triangle's normal becomes the reference, so at
                // least one triangle must be present; every mesh built by BuildMeshByMaterials has
                // one.
                EntityOperators.MeshUtility.OrientTriangles(tris, 0);
                var v1 = new Vector3D(Points[tris.First().V2], Points[tris.First().V1]);
                var v2 = new Vector3D(Points[tris.First().V2], Points[tris.First().V3]);
                var referenceNorm = Vector3D.Cross(v1,v2);
                referenceNorm.Normalize();

                foreach (var t in tris)
                {
                    var vv1 = new Vector3D(Points[t.V2], Points[t.V1]);
                    var vv2 = new Vector3D(Points[t.V2], Points[t.V3]);
                    var norm = Vector3D.Cross(vv1, vv2);
                    norm.Normalize();

                    // A triangle whose normal's AngleTo the reference exceeds 90 has two vertices
                    // swapped, which reverses its winding so it faces the same way as the
                    // reference.
                    if (norm.AngleTo(referenceNorm) > 90)
                    {
                        var tmp = t.V1;
                        t.V1 = t.V2;
                        t.V2 = tmp;
                    }
                }

                // The mesh is built from clones of the accumulated points, and its bounding box is
                // updated before return.
                var m = new Mesh(Points.Select(x => (Point3D)x.Clone()).ToList(), tris);
                m.UpdateBoundingBoxSafe();
                return m;
            }
        }
        /// <summary>
        /// coords maps between world space, block-model space and block indices, and mats gives the
        /// material of a block index.
        /// </summary>
        BlockModelCoordinateSystemWithOffset coords;
        IReadOnlyList<(int, int)> blockEdges;
        IValueHavingBlockModelQuery<string> mats;
        public BlockTriangleIntersectionProjectionApproachV2(MeshBuildDelegate meshBuilder, BlockModelCoordinateSystemWithOffset coords, IReadOnlyList<(int, int)> blockEdges, IValueHavingBlockModelQuery<string> mats)
        {
            _customMeshBuilder = meshBuilder;
            this.blockEdges = blockEdges;
            this.coords = coords;
            this.mats = mats;
        }

        public Dictionary<string, Mesh> BuildMeshByMaterials(BlockModelMaterialFunctionInformation bmFuncInfo, Mesh targetMesh)
        {
            var resultDic = new Dictionary<string, Mesh>();

            try
            {
                Dictionary<string, ExpandoMesh> result = new Dictionary<string, ExpandoMesh>();
                // Each sliced polygon is the part of one target triangle that lies within one
                // block.
                foreach (var slicedPoly in GetIntersectingPolygonsByMaterial(coords, targetMesh))
                {
                    foreach (var tri in slicedPoly.Triangles)
                    {
                        var triPts = (slicedPoly.Vertices[tri.V1], slicedPoly.Vertices[tri.V2], slicedPoly.Vertices[tri.V3]);
                        // The centroid picks the material: for vertices (0,0,0), (3,0,0) and
                        // (0,3,0) it is (1,1,0), which is converted to a block index and looked up
                        // in mats.
                        var triCenter = (triPts.Item1 + triPts.Item2 + triPts.Item3) / 3;
                        string mat = string.Empty;
                        if (mats.TryGetValue(coords.WorldToIndex(ConvertPoint3DToVector3(triCenter)), out var _material))
                        {
                            mat = _material;
                        }
                        else
                        {
                            // Triangles whose centroid block has no material are grouped under the
                            // empty-string key.
                            mat = string.Empty;
                        }
                        if (result.TryGetValue(mat, out var mesh))
                        {
                            // Each triangle brings its own three vertices, so the result shares no
                            // vertices between triangles.
                            mesh.AddPiointsTris(
                                new List<Point3D>() { triPts.Item1, triPts.Item2, triPts.Item3 },
                                new List<IndexTriangle>() { new IndexTriangle(0, 1, 2) });

                        }
                        else
                        {
                            var emesh = new ExpandoMesh();
                            emesh.AddPiointsTris(
                                new List<Point3D>() { triPts.Item1, triPts.Item2, triPts.Item3 },
                                new List<IndexTriangle>() { new IndexTriangle(0, 1, 2)});
                            result[mat] = emesh;
                        }
                    }
                }

                foreach (var meshKVPair in result)
                {
                    var m = meshKVPair.Value.GetMesh();

                    // When the delegate is present, it gets lists of the oriented mesh's vertices
                    // and triangles, and its Mesh replaces the oriented one.
                    var m2 = _customMeshBuilder != null? _customMeshBuilder(m.Vertices.ToList(), m.Triangles.ToList()) : m;
                    resultDic.Add(meshKVPair.Key, m2);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the delegate, surfaces as
                // BlockModelProjectionException carrying only the inner message.
                throw new BlockModelProjectionException($"Unexpected exception from Block-Triangle Intersection Projection Approach. Reason: {e.Message}");
            }
            return resultDic;
        }


        private List<TriangularPolygon> GetIntersectingPolygonsByMaterial(BlockModelCoordinateSystemWithOffset coords, Mesh targetMesh)
        {

            List<TriangularPolygon> intersectingList = new List<TriangularPolygon>();
            foreach (var targetmeshTriangle in targetMesh.Triangles)
            {
                var tri = (
                    (Point3D)((Point2D)targetMesh.Vertices[targetmeshTriangle.V1]).Clone(),
                    (Point3D)((Point2D)targetMesh.Vertices[targetmeshTriangle.V2]).Clone(),
                    (Point3D)((Point2D)targetMesh.Vertices[targetmeshTriangle.V3]).Clone()
                    );

                // A triangle that meets no block adds nothing.
                var intersected = GetIntersectingdPolygons(tri, coords);
                if (intersected is null)
                    continue;
                if (intersected.Any())
                {
                    intersectingList.AddRange(intersected);
                }
            }
            return intersectingList;
        }

        static (double, double, double) ConvertPoint3DToVector3(Point3D pt)
        {
            return (pt.X, pt.Y, pt.Z);
        }

        static Point3D ConvertVector3ToPoint3D((double, double, double) pt)
        {
            return new Point3D(pt.Item1, pt.Item2, pt.Item3);
        }

        private List<TriangularPolygon> GetIntersectingdPolygons((Point3D, Point3D, Point3D) tri, BlockModelCoordinateSystemWithOffset coords)
        {

            var intersectingPointList = new List<TriangularPolygon>();

            // Bounds are taken in block-model space, so converting the min and max corners to
            // indices gives the range of blocks the triangle can touch.
            var bmTri = (
                coords.WorldToBlockModelSpace(ConvertPoint3DToVector3(tri.Item1)),
                coords.WorldToBlockModelSpace(ConvertPoint3DToVector3(tri.Item2)),
                coords.WorldToBlockModelSpace(ConvertPoint3DToVector3(tri.Item3))
                );
            var mbXMin = Math.Min(Math.Min(bmTri.Item1.Item1, bmTri.Item2.Item1), bmTri.Item3.Item1);
            var mbYMin = Math.Min(Math.Min(bmTri.Item1.Item2, bmTri.Item2.Item2), bmTri.Item3.Item2);
            var mbZMin = Math.Min(Math.Min(bmTri.Item1.Item3, bmTri.Item2.Item3), bmTri.Item3.Item3);
            var mbXMax = Math.Max(Math.Max(bmTri.Item1.Item1, bmTri.Item2.Item1), bmTri.Item3.Item1);
            var mbYMax = Math.Max(Math.Max(bmTri.Item1.Item2, bmTri.Item2.Item2), bmTri.Item3.Item2);
            var mbZMax = Math.Max(Math.Max(bmTri.Item1.Item3, bmTri.Item2.Item3), bmTri.Item3.Item3);

            (int, int, int) indXMnYMnZMn = coords.BlockModelSpaceToIndex((mbXMin, mbYMin, mbZMin));
            (int, int, int) indXMxYMxZMx = coords.BlockModelSpaceToIndex((mbXMax, mbYMax, mbZMax));


            // The range is inclusive on every axis; a min index of (1,2,0) and a max of (3,2,1)
            // visits 3 x 1 x 2 = 6 blocks.
            for (var x = indXMnYMnZMn.Item1; x <= indXMxYMxZMx.Item1; x++)
                for (var y = indXMnYMnZMn.Item2; y <= indXMxYMxZMx.Item2; y++)
                    for (var z = indXMnYMnZMn.Item3; z <= indXMxYMxZMx.Item3; z++)
                {
                        var intersectingPoints = new List<Point3D>();
                        // These are the points where the triangle meets block (x,y,z); when they
                        // don't form a triangular polygon, the block is skipped.
                        intersectingPoints.AddRange(BlockTriangleIntersection.GetIntersectedPoints(coords, (x,y,z), tri));

                        if (TriangularPolygon.TryBuildTriangularPolygonFromVertices(intersectingPoints, out var t1))
                        {
                            intersectingPointList.Add(t1);
                        }
                }

            return intersectingPointList;
        }
    }
}
