/*
 * Base for query nodes whose result is a surface mesh built from finite-element data. Every
 * constructor seeds the clean entity list with a fresh EdgyMesh. Two static helpers append
 * triangles, one for a cut through a single element and one for a face shared by up to two
 * elements. They write into caller-owned vertex, triangle and tag lists that must stay in step:
 * each appended triangle gets exactly one tag pair, so triangle index i and tag index i describe
 * the same triangle. For tet meshes with mid-side nodes, each patch is subdivided so the mid-side
 * points become vertices.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class SurfaceQueryNode: QueryNode, ICanHaveUnaddedEntity
    {
        public SurfaceQueryNode(string uid, string name, CAD3DGraph graph, int resultMaterial, bool requiresSubEntities, bool initializeLater)
            : this(uid: uid,
                   name: name,
                   labels: null,
                   graph: graph,
                   resultMaterial: resultMaterial,
                   requiresSubEntities: requiresSubEntities,
                   initializeLater: initializeLater)
        { }
        /// <summary>
        /// Wraps the single label in a one-element list. Passing null therefore gives a list that
        /// holds null, whereas the other overload passes no list at all.
        /// </summary>
        public SurfaceQueryNode(string uid, string name, LabelModel label, CAD3DGraph graph, int resultMaterial, bool requiresSubEntities, bool initializeLater)
            : this(uid: uid,
                   name: name,
                   labels: new List<LabelModel>() { label },
                   graph: graph,
                   resultMaterial: resultMaterial,
                   requiresSubEntities: requiresSubEntities,
                   initializeLater: initializeLater)
        { }
        /// <summary>
        /// Per-triangle tag pairs. Each inner tuple is an element ID followed by three node
        /// indices, with -1 in every slot that has no value.
        /// </summary>
        protected List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> _triangleElementIDs =
            new List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>>();
        public SurfaceQueryNode(string uid, string name, List<LabelModel> labels, CAD3DGraph graph, int resultMaterial, bool requiresSubEntities, bool initializeLater)
            : base(uid: uid,
                   name: name,
                   cleanEnts: new List<Entity> { new EdgyMesh() },
                   labels: labels,
                   graph: graph,
                   resultMaterial: resultMaterial,
                   requiresSubEntities: requiresSubEntities,
                   initializeLater: initializeLater)
        { }
        /// <summary>
        /// Direct cast, so it throws if CleanEntity is not an EdgyMesh.
        /// </summary>
        public EdgyMesh MeshEntity { get => (EdgyMesh)CleanEntity; }
        public IReadOnlyList<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> TriangleElementIDs { get => _triangleElementIDs; }
        /// <summary>
        /// Appends the polygon where a cut meets one element. Only three or four points produce
        /// output; any other count adds nothing. Both tags of every added triangle carry the same
        /// elementID with -1 in the node slots, since a cut has no mesh nodes of its own.
        /// </summary>
        public static void addElementIntersection(int elementID, IReadOnlyList<Point3D> intersection, List<Point3D> allVertices, List<IndexTriangle> allTriangles, IMesher3D feMesh, List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> triangleElementIDs)
        {
            if (intersection.Count == 3) //triangle
            {
                if (feMesh.Settings.IsTetMesh() && feMesh.HasMidSideNodes)
                {
                    // Layout is corners 0 to 2, then 3 = mid(0,1), 4 = mid(1,2) and 5 = mid(2,0).
                    // That gives one triangle per corner plus the centre triangle 3-4-5; for
                    // example, corner 0 pairs with points 3 and 5.
                    Point3D[] newVerts = new Point3D[6];
                    for (int i = 0; i < 3; ++i)
                        newVerts[i] = intersection[i];
                    for (int i = 0; i < 3; ++i)
                        newVerts[3 + i] = 0.5 * (intersection[i] + intersection[(i + 1) % 3]);
                    // Indices in Ts are local, so each is offset by the vertex count taken before
                    // appending. With 10 existing vertices, local index 3 becomes 13.
                    int prevVertCount = allVertices.Count;
                    for (int i = 0; i < newVerts.Length; ++i)
                        allVertices.Add(newVerts[i]);
                    int[][] Ts = new int[][] { new int[] { 0, 3, 5 }, new int[] { 1, 4, 3 }, new int[] { 2, 5, 4 }, new int[] { 3, 4, 5 } };
                    for (int i = 0; i < Ts.Length; ++i)
                    {
                        allTriangles.Add(new IndexTriangle(prevVertCount + Ts[i][0], prevVertCount + Ts[i][1], prevVertCount + Ts[i][2]));
                        triangleElementIDs.Add(Tuple.Create(Tuple.Create(elementID, -1, -1, -1), Tuple.Create(elementID, -1, -1, -1)));
                    }
                }
                else
                {
                    int prevVertCount = allVertices.Count;
                    for (int i = 0; i < intersection.Count; ++i)
                        allVertices.Add(intersection[i]);
                    allTriangles.Add(new IndexTriangle(prevVertCount, prevVertCount + 1, prevVertCount + 2));
                    triangleElementIDs.Add(Tuple.Create(Tuple.Create(elementID, -1, -1, -1), Tuple.Create(elementID, -1, -1, -1)));
                }
            }
            else if(intersection.Count == 4) //quad
            { 
                if (feMesh.Settings.IsTetMesh() && feMesh.HasMidSideNodes)
                {
                    // Corners are 0 to 3, edge midpoints are 4 to 7 with 4 = mid(0,1) and 7 =
                    // mid(3,0), and 8 is the corner average. Four corner triangles plus four
                    // around the centre give eight triangles.
                    Point3D[] newVerts = new Point3D[9];
                    for (int i = 0; i < 4; ++i)
                        newVerts[i] = intersection[i];
                    for (int i = 0; i < 4; ++i)
                        newVerts[4 + i] = 0.5 * (intersection[i] + intersection[(i + 1) % 4]);
                    newVerts[8] = 0.25 * (intersection[0] + intersection[1] + intersection[2] + intersection[3]);
                    int prevVertCount = allVertices.Count;
                    for (int i = 0; i < newVerts.Length; ++i)
                        allVertices.Add(newVerts[i]);
                    int[][] Ts = new int[][] { 
                        new int[] { 0, 4, 7 }, 
                        new int[] { 1, 5, 4 }, 
                        new int[] { 2, 6, 5 }, 
                        new int[] { 3, 7, 6 },
                        new int[] { 8, 7, 4 },
                        new int[] { 8, 4, 5 },
                        new int[] { 8, 5, 6 },
                        new int[] { 8, 6, 7 } };
                    for (int i = 0; i < Ts.Length; ++i)
                    {
                        allTriangles.Add(new IndexTriangle(prevVertCount + Ts[i][0], prevVertCount + Ts[i][1], prevVertCount + Ts[i][2]));
                        triangleElementIDs.Add(Tuple.Create(Tuple.Create(elementID, -1, -1, -1), Tuple.Create(elementID, -1, -1, -1)));
                    }
                }
                else
                {
                    // Without mid-side nodes the quad becomes a fan of four triangles around its
                    // averaged centre at local index 4, rather than two triangles split along a
                    // diagonal.
                    Point3D[] newVerts = new Point3D[5];
                    for (int i = 0; i < intersection.Count; ++i)
                        newVerts[i] = intersection[i];
                    newVerts[4] = Geometer.pointSetAverage(intersection);
                    int prevVertCount = allVertices.Count;
                    for (int i = 0; i < newVerts.Length; ++i)
                        allVertices.Add(newVerts[i]);
                    int[][] Ts = new int[][] { 
                        new int[] { 0, 1, 4 }, 
                        new int[] { 1, 2, 4 }, 
                        new int[] { 2, 3, 4 }, 
                        new int[] { 3, 0, 4 } };

                    for (int i = 0; i < Ts.Length; ++i)
                    {
                        allTriangles.Add(new IndexTriangle(prevVertCount + Ts[i][0], prevVertCount + Ts[i][1], prevVertCount + Ts[i][2]));
                        triangleElementIDs.Add(Tuple.Create(Tuple.Create(elementID, -1, -1, -1), Tuple.Create(elementID, -1, -1, -1)));
                    }
                }
            }
        }
        /// <summary>
        /// Appends the triangles of one element face. Either element ID may be -1, and the face is
        /// used as long as one is not: (-1, 7) proceeds, while (-1, -1) adds nothing. Unlike the
        /// cut helper, the tags keep the two element IDs apart, each with the FE node numbers of
        /// the triangle's corners.
        /// </summary>
        public static void addElementsFace(int elementID0, int elementID1, IReadOnlyList<int> faceNodeIndices, List<Point3D> allVertices, List<IndexTriangle> allTriangles, IMesher3D feMesh, List<Tuple<Tuple<int, int, int, int>, Tuple<int, int, int, int>>> triangleElementIDs)
        {
            int refElementID = -1;
            if(elementID0 == -1)
            {
                if (elementID1 != -1)
                    refElementID = elementID1;
            }
            else
                refElementID = elementID0;
            if (refElementID != -1)
            {
                // Face vertices are looked up by node index in the FE mesh, and every listed node
                // is appended in the given order.
                var verts = faceNodeIndices.Select(nid => feMesh.Nodes[nid]).ToList();
                if (feMesh.Settings.IsTetMesh() && feMesh.HasMidSideNodes)
                {
                    int prevVertCount = allVertices.Count;
                    for (int i = 0; i < verts.Count; ++i)
                        allVertices.Add(verts[i]);
                    // Expects the six face nodes ordered corners first and mid-side nodes after,
                    // matching the layout used for cut triangles above.
                    int[][] Ts = new int[][] { new int[] { 0, 3, 5 }, new int[] { 1, 4, 3 }, new int[] { 2, 5, 4 }, new int[] { 3, 4, 5 } };
                    for (int i = 0; i < Ts.Length; ++i)
                    {
                        allTriangles.Add(new IndexTriangle(prevVertCount + Ts[i][0], prevVertCount + Ts[i][1], prevVertCount + Ts[i][2]));
                        // Local indices are mapped back through faceNodeIndices, so sub-triangle
                        // 0-3-5 is tagged with the FE node numbers stored at positions 0, 3 and 5.
                        triangleElementIDs.Add(Tuple.Create(
                            Tuple.Create(elementID0, faceNodeIndices[Ts[i][0]], faceNodeIndices[Ts[i][1]], faceNodeIndices[Ts[i][2]]), 
                            Tuple.Create(elementID1, faceNodeIndices[Ts[i][0]], faceNodeIndices[Ts[i][1]], faceNodeIndices[Ts[i][2]])));
                    }
                }
                else
                {
                    int prevVertCount = allVertices.Count;
                    for (int i = 0; i < verts.Count; ++i)
                        allVertices.Add(verts[i]);
                    // Only the first three face nodes form the triangle.
                    allTriangles.Add(new IndexTriangle(prevVertCount, prevVertCount + 1, prevVertCount + 2));
                    triangleElementIDs.Add(Tuple.Create(
                        Tuple.Create(elementID0, faceNodeIndices[0], faceNodeIndices[1], faceNodeIndices[2]),
                        Tuple.Create(elementID1, faceNodeIndices[0], faceNodeIndices[1], faceNodeIndices[2])));
                }
            }
        }
    }
}
