using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
    /// <summary>
    /// Groups face ids under a (pitID, pushbackID) key. Each key owns one list that grows in place,
    /// and duplicates are kept.
    /// </summary>
    public class FaceFamilyHierarchy : Dictionary<(string pitID, int pushbackID), List<int>>
    {
        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void AddItem((string, int) key, int value)
        {
            List<int> faceIDs;
            // A missing key gets an empty list registered before the add, so the first value for a
            // key is never lost.
            if (ContainsKey(key))
                faceIDs = this[key];
            else // value doesn't exist
            {
                faceIDs = new List<int>();
                Add(key, faceIDs);
            } // if-else

            faceIDs.Add(value);
        }
    }

    /// <summary>
    /// Generate Piece for such as a face, a triangle, an edge
    /// </summary>
    /// <remarks>
    /// To use this class, call static method GeneratePiecesFromMesh: <br/>
    /// 1. When interactive select piece from Viewport <br/>
    /// 2. When deserialize from Json <br/>
    /// </remarks>
    public class SubEntityUtility
    {
        /// <summary>
        /// Determines whether [the Graph Geometry Node and its sub has values in all the necessary fields for certain methods].
        /// </summary>
        /// <param name="gn">The gn.</param>
        /// <returns><c>true</c> if [is valid gn and sub] [the specified gn]; otherwise, <c>false</c>.</returns>
        private static bool valid_gn_and_sub(IGraphGeometryNode gn)
        {
            // Both the node and its Sub are dereferenced by every generator below, so either one
            // being null yields a null result instead of an exception.
            if (gn == null) return false;
            if (gn.Sub == null) return false;
            return true;
        }

        /// <summary>
        /// Generates a face contained in the GeometryNode
        /// </summary>
        /// <param name="gn">The gn.</param>
        /// <param name="fid">The fid.</param>
        /// <returns>Mesh.</returns>
        /// <remarks>
        /// The input GeometryNode must have its sub filled. (Not null).
        /// </remarks>
        public static Mesh GenerateFace(GeometryNode gn, int fid)
        {
            if (!valid_gn_and_sub(gn)) return null;

            // A node can have a Sub with no control mesh, for example when its entity is a path,
            // so a null mesh also gives null.
            ControlMesh cm = gn.Sub.Mesh;
            if (cm == null) return null;

            return GenerateFace(cm.Ts, cm.Vs, fid, gn.Sub.MTtoFace);
        }

        /// <summary>
        /// Generates a face from a list of triangles, vertices, and the map.
        /// </summary>
        /// <param name="ts">The triangles.</param>
        /// <param name="vs">The vertices.</param>
        /// <param name="fid">The face id.</param>
        /// <param name="mt2f">The Map object associating face to triangles.</param>
        /// <returns>Mesh.</returns>
        public static Mesh GenerateFace(IList<IndexTriangle> ts, IList<Point3D> vs, int fid, MtoN<int, int> mt2f)
        {
            if (ts == null || vs == null || mt2f == null) return null;

            // The reverse lookup turns a face id into the ids of its triangles. An unknown face id
            // or a missing triangle list returns null.
            if (!mt2f.GetReverse(fid, out var tids) || tids == null) return null;

            // The face's triangles still index the whole vertex list. Filtering drops unused
            // vertices and re-indexes, so a face with 3 triangles over 5 of 1000 vertices becomes
            // a 5-vertex mesh.
            ts.SubSet(tids).FilterOutUnusedVertices(vs, out var f_ts, out var f_vs, out _);

            return EntityOperators.MeshUtility.CleanMesh(f_vs, f_ts);
        }

        /// <summary>
        /// Generates an unfiltered face.
        /// </summary>
        /// <param name="ts"> triangles.</param>
        /// <param name="vs"> 3d points.</param>
        /// <param name="fid"> Face id.</param>
        /// <param name="mt2f"></param>
        /// <returns></returns>
        /// <remarks>
        /// No filtering, so the mesh including any useless point will return here.
        /// It returns the form of a Tuple, so that the useless point will also be included, and
        /// the faces are defined by point id.
        /// </remarks>
        public static Tuple<List<IndexTriangle>, IList<Point3D>> GenerateUnfilteredFace(IList<IndexTriangle> ts,
            IList<Point3D> vs, int fid,
            MtoN<int, int> mt2f)
        {
            if (ts == null || vs == null || mt2f == null) return null;
            //Ths reverse tnde id of a face id is its corresponding triangles indexed by id
            if (!mt2f.GetReverse(fid, out var tids) || tids == null) return null;

            // Unlike GenerateFace, the triangles keep their indices into the full vertex list, so
            // vs is returned whole for them to stay valid.
            var f_ts = new List<IndexTriangle>();
            //Trangle id
            foreach (var tri_id in tids)
            {
                // Each triangle id is used as a direct index into ts. An id outside its range
                // throws here rather than returning null.
                f_ts.Add(ts[tri_id]);
            }

            return new Tuple<List<IndexTriangle>, IList<Point3D>>(f_ts, vs);
        }

        /// <summary>
        /// Generates an edge (LinearPath).
        /// </summary>
        /// <param name="gn">The SubEntity.</param>
        /// <param name="vv2eid">The map converting A pair of vertices to an edge.</param>
        /// <param name="eid">The edge id.</param>
        /// <returns>A LinearPath.</returns>
        public static LinearPath GenerateEdgeLP(IGraphGeometryNode gn, 
            Oneto1<(int, int), int> vv2eid, int eid)
        {
            if (!valid_gn_and_sub(gn)) return null;

            // Mesh vertices take precedence. Only when the Sub has no mesh does a LinearPath
            // entity supply them, and any other entity leaves vs null.
            var vs = gn.Sub.Mesh?.Vs ?? (gn.Entity as LinearPath)?.Vertices;
            return GenerateEdgeLP(vs, vv2eid, eid);
        }
        ///<inheritdoc cref="GenerateEdgeLP(IGraphGeometryNode, Oneto1{ValueTuple{int, int},int}, int)"/>
        public static LinearPath GenerateEdgeLP(IList<Point3D> vs,
            Oneto1<(int, int), int> vv2eid, int eid)
        {
            if (vv2eid == null) return null;
            // The reverse map turns an edge id back into its vertex pair. An unknown id is not
            // caught here.
            var (item1, item2) = vv2eid.Reverse[eid];
            // A sentinel pair from the map means there is no edge, so no geometry is built.
            if (MeshUtility.IsInvalid((item1, item2))) return null;
            return GenerateEdgeLP(vs, item1, item2);
        }
        ///<inheritdoc cref="GenerateEdgeLP(IGraphGeometryNode, Oneto1{ValueTuple{int, int},int}, int)"/>
        public static LinearPath GenerateEdgeLP(IList<Point3D> vs, int v0, int v1)
        {
            if (vs == null) return null;
            // Both indices must lie inside vs, otherwise null is returned instead of an
            // out-of-range exception.
            if (!vs.IsValidIndex(v0, v1)) return null;
            return new LinearPath(new [] { vs[v0], vs[v1] });
        }

        /// <summary>
        /// Generates an edge (Line).
        /// </summary>
        /// <param name="gn">The SubEntity.</param>
        /// <param name="vv2eid">The map converting A pair of vertices to an edge.</param>
        /// <param name="eid">The edge id.</param>
        /// <returns>A Line.</returns>
        public static Line GenerateEdgeLine(IGraphGeometryNode gn, Oneto1<(int, int), int> vv2eid, int eid)
        {
            if (!valid_gn_and_sub(gn)) return null;

            var vs = gn.Sub.Mesh?.Vs ?? (gn.Entity as LinearPath)?.Vertices;
            return GenerateEdgeLine(vs, vv2eid, eid);
        }
        ///<inheritdoc cref="GenerateEdgeLine(IGraphGeometryNode, Oneto1{ValueTuple{int, int},int}, int)"/>
        public static Line GenerateEdgeLine(IList<Point3D> vs,
            Oneto1<(int, int), int> vv2eid, int eid)
        {
            if (vv2eid == null) return null;
            var (item1, item2) = vv2eid.Reverse[eid];
            if (MeshUtility.IsInvalid((item1, item2))) return null;
            return GenerateEdgeLine(vs, item1, item2);
        }
        ///<inheritdoc cref="GenerateEdgeLine(IGraphGeometryNode, Oneto1{ValueTuple{int, int},int}, int)"/>
        public static Line GenerateEdgeLine(IList<Point3D> vs, int v0, int v1)
        {
            if (vs == null) return null;
            if (!vs.IsValidIndex(v0, v1)) return null;
            return new Line(vs[v0], vs[v1]);
        }

        /// <summary>
        /// Generates an edge (Segment3D).
        /// </summary>
        /// <param name="gn">The SubEntity.</param>
        /// <param name="vv2eid">The map converting A pair of vertices to an edge.</param>
        /// <param name="eid">The edge id.</param>
        /// <returns>A line segment.</returns>
        /// <remarks>This vector form of an edge is usually used for computing distances between points
        /// and lines.</remarks>
        public static Segment3D GenerateEdgeSegment(IGraphGeometryNode gn, Oneto1<(int, int), int> vv2eid, int eid)
        {
            if (!valid_gn_and_sub(gn)) return null;

            var vs = gn.Sub.Mesh?.Vs ?? (gn.Entity as LinearPath)?.Vertices;
            return GenerateEdgeSegment(vs, vv2eid, eid);
        }
        ///<inheritdoc cref="GenerateEdgeSegment(IGraphGeometryNode, Oneto1{ValueTuple{int, int},int}, int)"/>
        public static Segment3D GenerateEdgeSegment(IList<Point3D> vs,
            Oneto1<(int, int), int> vv2eid, int eid)
        {
            if (vv2eid == null) return null;
            var (item1, item2) = vv2eid.Reverse[eid];
            if (MeshUtility.IsInvalid((item1, item2))) return null;
            return GenerateEdgeSegment(vs, item1, item2);
        }
        ///<inheritdoc cref="GenerateEdgeSegment(IGraphGeometryNode, Oneto1{ValueTuple{int, int},int}, int)"/>
        public static Segment3D GenerateEdgeSegment(IList<Point3D> vs, int v0, int v1)
        {
            if (vs == null) return null;
            if(!vs.IsValidIndex(v0, v1)) return null;
            return new Segment3D(vs[v0], vs[v1]);
        }

        /// <summary>
        /// Generates a point (Point).
        /// </summary>
        /// <param name="gn">The SubEntity.</param>
        /// <param name="vid">The vertex id.</param>
        /// <returns>A Point (Point in Eyeshot, not System.Drawing).</returns>
        public static Point GeneratePoint(IGraphGeometryNode gn, int vid)
        {
            if (!valid_gn_and_sub(gn)) return null;

            // A Point entity is treated as a one-vertex list, so only vid 0 can give a result for
            // it.
            var vs = gn.Sub.Mesh?.Vs ?? (gn.Entity is LinearPath ? (gn.Entity as LinearPath).Vertices :
                gn.Entity is Point ? new[] { (gn.Entity as Point).Position } :
                null);
            return GeneratePoint(vs, vid);
        }
        ///<inheritdoc cref="GeneratePoint(IGraphGeometryNode, int)"/>
        public static Point3D GeneratePoint3D(IGraphGeometryNode gn, int vid)
        {
            if (!valid_gn_and_sub(gn)) return null;

            var vs = gn.Sub.Mesh?.Vs ?? (gn.Entity is LinearPath ? (gn.Entity as LinearPath).Vertices : 
                gn.Entity is Point ? new[] { (gn.Entity as Point).Position } :
                null);
            return GeneratePoint3D(vs, vid);
        }
        ///<inheritdoc cref="GeneratePoint(IGraphGeometryNode, int)"/>
        public static Point GeneratePoint(IList<Point3D> vs, int vid)
        {
            if (vs == null) return null;
            if (!vs.IsValidIndex(vid)) return null;
            return new Point(vs[vid]);
        }
        ///<inheritdoc cref="GeneratePoint(IGraphGeometryNode, int)"/>
        public static Point3D GeneratePoint3D(IList<Point3D> vs, int vid)
        {
            if (vs == null) return null;
            if (!vs.IsValidIndex(vid)) return null;
            // The result is a clone, so editing the returned point leaves the mesh vertex
            // unchanged.
            return (vs[vid] as Point2D).Clone() as Point3D;
        }

        /// <summary>
        /// For certain GeometryNode, it could have multiple pieces (i.e. faces, edges, vertices).
        /// This method generates a list of its pieces based on the level provided.
        /// </summary>
        /// <param name="sub">The source SubEntityList.</param>
        /// <param name="fid">The fid.</param>
        /// <param name="get_f">if set to <c>true</c> [get f].</param>
        /// <param name="get_e">if set to <c>true</c> [get e].</param>
        /// <param name="get_v">if set to <c>true</c> [get v].</param>
        /// <remarks>
        /// This method is mainly designed for mesh (For example, after triangulation when a face is selected
        /// in the Viewport).If the input entity is linear path, then there is no methods defined here to
        /// search for associated vertices and edges (since they are defined only over supports, it is not
        /// known at all, what are their neighbors).
        /// </remarks>
        /// <returns>List&lt;IViewIndependentEntityWrapper&gt;.</returns>
        public static List<IViewIndependentEntityWrapper> GeneratePiecesFromMesh(SubEntityList sub, int fid,
            bool get_f = true,
            bool get_e = true, bool get_v = true)
        {
            // Takes the maps from the SubEntityList. With a null sub, the maps are null and the
            // call below returns null.
            return GeneratePiecesFromMesh(sub?.SuperEntity, fid, sub?.FaceToEdgesMap, sub?.EdgeVertsToEdgeID, get_f, get_e, get_v);
        }
        ///<inheritdoc cref="GeneratePiecesFromMesh(SubEntityList, int, bool, bool, bool)"/>
        public static List<IViewIndependentEntityWrapper> GeneratePiecesFromMesh(IGraphGeometryNode gn, int fid,
            KeyedHashset<int, (int, int)> f2es,
            Oneto1<(int, int), int> vv2eid,
            bool get_f = true, bool get_e = true, bool get_v = true)
        {
            // Both maps are needed even when only the face is requested, so a missing map returns
            // null rather than a face-only list.
            if (f2es == null || vv2eid == null) return null;


            var ans = new List<IViewIndependentEntityWrapper>();
            if (get_f) ans.Add(new EntityPiece(gn, EntityLevel.FACE, fid));

            if (get_e || get_v)
            {
                // A face with no recorded edges still returns its face piece, but no edges or
                // vertices.
                if (!f2es.TryGetValue(fid, out var es))
                    return ans;
                // Neighbouring edges share endpoints. Tracking visited vertices adds each vertex
                // once, so a triangle's 3 edges give 3 vertices, not 6.
                var visited_vs = new HashSet<int>();
                foreach (var (v0, v1) in es)
                {
                    if (get_e)
                    {
                        // An edge pair missing from the map yields id -1, and that piece is still
                        // added.
                        var eid = GetEdgeIndexFromVertexIndices(vv2eid, v0, v1);
                        ans.Add(new EntityPiece(gn, EntityLevel.EDGE, eid));
                    }

                    if (get_v)
                    {
                        if (visited_vs.Add(v0)) ans.Add(new EntityPiece(gn, EntityLevel.VERTEX, v0));
                        if (visited_vs.Add(v1)) ans.Add(new EntityPiece(gn, EntityLevel.VERTEX, v1));
                    }
                }
            }

            return ans;
        }

        /// <summary>
        /// Generates the pieces from a LinearPath.
        /// </summary>
        /// <param name="gn">The subentity (linear path) to be generated into pieces.</param>
        /// <param name="input">The linear path.</param>
        /// <param name="edges">whether edges is to be genrated</param>
        /// <param name="vertices">whether vertices is to be genrated</param>
        /// <remarks>Despite the importance of linearpaths, at this moment, selection of individual
        /// edges or vertices in this edge is not supported.
        /// Associated points or lines are defined on only support entities that are meshes or points,
        /// since it is only on those points that faces and or edges do not have neighbors from the
        /// original data in the subentity. However, associated points and associated lines can still
        /// be generated for all linearpaths via an input of a linearpath interactively
        /// see @PopUpForSurface.cs for more details</remarks>
        /// <returns>List&lt;IViewIndependentEntityWrapper&gt;.</returns>
        public static List<IViewIndependentEntityWrapper> GeneratePiecesFromLinearPath(GeometryNode gn, LinearPath input,
            bool edges = true,
            bool vertices = true)
        {
            List<IViewIndependentEntityWrapper> ans = null;

            if (gn != null && input != null)
            {
                if (edges || vertices)
                {
                    ans = new List<IViewIndependentEntityWrapper>();
                    if (edges)
                        for (var i = 0; i < input.Vertices.Length - 1; i++)
                        {
                            ans.Add(new EntityPiece(gn, EntityLevel.EDGE, i));
                        }

                    if (vertices)
                        for (var i = 0; i < input.Vertices.Length; i++)
                        {
                            ans.Add(new EntityPiece(gn, EntityLevel.VERTEX, i));
                        }
                }
            }

            return ans;
        }

        public static int GetEdgeIndexFromVertexIndices(Oneto1<(int, int), int> vv2e, int v0, int v1)
        {
            if (vv2e == null) return -1;
            // The pair is put into the map's canonical order, so (5,2) and (2,5) find the same
            // edge.
            var _vv = MeshUtility.Edge.Ordered(v0, v1, true);
            if (MeshUtility.IsInvalid(_vv)) return -1;
            if (!vv2e.Forward.TryGetValue(_vv, out var e_id)) return -1;
            return e_id;
        }

        /// <summary>
        /// Finds the selectable. Given candidate signed vertices, and triangle IDs provided,
        /// modifies and outputs selectable vertex pairs.
        /// </summary>
        /// <param name="cm">The cm.</param>
        /// <param name="vvs">The vertices indices-IDs.</param>
        /// <param name="mt2f">The mt2f.</param>
        /// <param name="f2es">The f2es.</param>
        /// <param name="mtids">The allowed triangles. If none, this parameter allows you to not update the
        /// MtoN map that relates triangles to faces. Also, no new faces will be generated. Instead, faces that
        /// are encountered will potentially have edge entries added to the FaceIndexToNeighboringEdges map
        /// </param>
        public static void FindSelectable(EntityOperators.ControlMesh cm,
            HashSet<(int, int)> vvs, MtoN<int, int> mt2f, KeyedHashset<int, (int, int)> f2es,
            IEnumerable<int> mtids = null)
        {
            if (cm?.Ts == null || vvs == null || mt2f == null || f2es == null)
                return;
            var bounding_edges = new List<(int, int)>();

            // make new faces out of the multiple triangles find patches of triangles
            // FindDisjoint will find all patches of triangles including around holes, so a face
            // can include holes
            if (mtids != null && mtids.Any())
            {
                // Splits the allowed triangles into connected patches. Each patch becomes one new
                // face, and a patch may enclose holes.
                MeshUtility.Tri.FindDisjoint(cm.Ts, out var tri_segregated, mtids, vvs);
                if (tri_segregated == null) return;
                for (var i = 0; i < tri_segregated.Count; i++)
                {
                    // A patch with no contour edges is skipped and gets no face id.
                    if (cm.Ts.SubSet(tri_segregated[i]).GetContourEdges(out var cemask))
                    {
                        // New face ids are taken from the current count, so they stay consecutive
                        // only while ids in f2es are 0..Count-1.
                        var fid = f2es.Count;
                        f2es.Add(fid, cemask);
                        foreach (var tri_id in tri_segregated[i]) mt2f.Add(tri_id, fid);

                        bounding_edges.AddRange(cemask);
                    }
                }
            }

            // update the maps
            mt2f.UpdateTable();

            // add the unadded edges to a face, if any
            foreach (var vv in vvs.Except(bounding_edges))
            {
                var adjfs = cm.QueryAdjF(vv);
                if (adjfs == null) continue;
                foreach (var fid in adjfs)
                    if (mt2f.GetForward(fid, out var tids))
                        foreach (var tri_if in tids)
                            f2es.Add(tri_if, vv);
            } // foreach
        }
    }
}
