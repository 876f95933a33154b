using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using Dallatix.RTree;

namespace LORRAVIA
{
    /// <summary>
    /// Face, edge and vertex topology of the entity of a geometry node. The entity is welded into a
    /// <see cref="ControlMesh"/>; its triangles are grouped into faces (edge-connected patches that
    /// do not cross a component, a crease or a user-defined edge), each face keeps its contour
    /// edges, and every contour edge gets an edge id. Vertex ids are the mesh vertex indices. For a
    /// <see cref="LinearPath"/> entity there is no mesh and edge i joins vertices i and i + 1.
    /// </summary>
    /// <remarks>
    /// The list follows its node: it is rebuilt when the node's geometry list changes and its mesh
    /// is moved when the node's global offset changes, unless it is dormant.
    /// </remarks>
    public class SubEntityList
    {
        #region Fields

        private KeyedHashset<int, int> _components;
        private readonly UserDefinedEdges _udes;
        private readonly bool _included;

        private bool _isDormant;

        /// <summary>
        /// Set while the list waits for its first build (created with initializeLater, or built
        /// when its node had no entity yet).
        /// </summary>
        private bool _pendingInitialization;

        private RTree<int> _faceTree;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the sub-entities of a node.
        /// </summary>
        /// <param name="node">Node whose entity is split into sub-entities; null for a list that only carries read maps</param>
        /// <param name="initializeLater">Whether the build is delayed; the list then starts dormant</param>
        /// <param name="components">Component id to the mesh triangle ids in it; faces never cross a component</param>
        /// <param name="udes">User-defined edges that also bound faces</param>
        /// <param name="included">Whether the crease edges of the mesh also bound faces; with false, faces
        /// are bounded only by components, user-defined edges and non-shared edges</param>
        public SubEntityList(IGraphGeometryNode node = null, bool initializeLater = false,
            KeyedHashset<int, int> components = null, UserDefinedEdges udes = null, bool included = true)
        {
            SuperEntity = node;
            _components = components;
            _udes = udes;
            _included = included;

            if (node != null)
            {
                node.GeometryListChangedEvent += OnGeometryListChanged;
                node.OffsetChangedEvent += OnOffsetChanged;
            }

            _isDormant = initializeLater;
            _pendingInitialization = true;
            if (!initializeLater)
                Build();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The node whose entity these sub-entities belong to.
        /// </summary>
        public IGraphGeometryNode SuperEntity { get; private set; }

        /// <summary>
        /// Welded triangle mesh of the node's entity (null for entities that are no faces).
        /// </summary>
        public ControlMesh Mesh { get; private set; }

        /// <summary>
        /// (portion index, triangle index) of the entity to triangle index of <see cref="Mesh"/>.
        /// </summary>
        public MtoN<(int, int), int> PTtoMTmap { get; private set; }

        /// <summary>
        /// Triangle index of <see cref="Mesh"/> to face id.
        /// </summary>
        public MtoN<int, int> MTtoFace { get; private set; }

        /// <summary>
        /// Face id to its contour edges, as ordered vertex index pairs.
        /// </summary>
        public KeyedHashset<int, (int, int)> FaceToEdgesMap { get; private set; }

        /// <summary>
        /// Face id to the id of the component it lies in.
        /// </summary>
        public Dictionary<int, int> FaceToComponentMap { get; private set; }

        /// <summary>
        /// Ordered vertex index pair to edge id.
        /// </summary>
        public Oneto1<(int, int), int> EdgeVertsToEdgeID { get; private set; }

        /// <summary>
        /// Spatial tree of the triangles of <see cref="Mesh"/>, by triangle index; built on first use.
        /// </summary>
        public RTree<int> FaceTree
        {
            get
            {
                if (_faceTree == null && Mesh?.Ts != null && Mesh?.Vs != null)
                    _faceTree = RTreeUtility.BuildTree(Mesh.Ts, Mesh.Vs);
                return _faceTree;
            }
        }

        /// <summary>
        /// A dormant list ignores changes of its node. Waking a list that was never built builds it.
        /// </summary>
        public bool IsDormant
        {
            get { return _isDormant; }
            set
            {
                if (_isDormant == value)
                    return;
                _isDormant = value;
                if (!value && _pendingInitialization)
                    Build();
            }
        }

        /// <summary>
        /// Vertices the vertex and edge ids refer to: the mesh vertices, or the vertices of a
        /// linear path or point entity.
        /// </summary>
        private IList<Point3D> vertices
        {
            get
            {
                if (Mesh?.Vs != null)
                    return Mesh.Vs;
                var entity = SuperEntity?.Entity;
                if (entity is LinearPath lp)
                    return lp.Vertices;
                if (entity is devDept.Eyeshot.Entities.Point pt)
                    return new[] { pt.Position };
                return null;
            }
        }

        #endregion

        #region Building

        /// <summary>
        /// Builds the mesh and all maps from the node's entity.
        /// </summary>
        public void Build()
        {
            build_mesh();
            if (SuperEntity?.Entity == null)
                return;
            build_maps();
            _pendingInitialization = false;
        }

        /// <summary>
        /// Builds the mesh from the node's entity and takes the face and edge maps of
        /// <paramref name="other"/> (which may be this list, filled by the set methods). Maps
        /// <paramref name="other"/> lacks are computed when <paramref name="buildWhenMissing"/> is set.
        /// </summary>
        public void BuildFrom(SubEntityList other, bool buildWhenMissing = true)
        {
            var mt2f = other?.MTtoFace;
            var f2es = other?.FaceToEdgesMap;
            var f2c = other?.FaceToComponentMap;
            var vv2e = other?.EdgeVertsToEdgeID;
            var otherMesh = other?.Mesh;
            var otherPt2Mt = other?.PTtoMTmap;

            build_mesh();
            // Without an entity of its own, the list keeps the mesh of the other list.
            if (Mesh == null && otherMesh != null)
            {
                Mesh = otherMesh;
                PTtoMTmap = otherPt2Mt;
            }

            if (vv2e != null && (Mesh == null || (mt2f != null && f2es != null)))
            {
                MTtoFace = mt2f;
                FaceToEdgesMap = f2es;
                EdgeVertsToEdgeID = vv2e;
                FaceToComponentMap = f2c ?? (Mesh != null ? body_of_faces() : null);
                _pendingInitialization = false;
            }
            else if (buildWhenMissing && SuperEntity?.Entity != null)
            {
                build_maps();
                _pendingInitialization = false;
            }
        }

        /// <summary>
        /// Builds the list from one read from a file of the given document (null when the file
        /// stored none, in which case the list is built from the entity).
        /// </summary>
        public void BuildFromVersion(SubEntityList stored, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            BuildFrom(stored);
        }

        /// <summary>
        /// Builds the list from one read from a legacy file.
        /// </summary>
        public void BuildFromLegacy(SubEntityList stored)
        {
            BuildFrom(stored);
        }

        /// <summary>
        /// Replaces the components (component id to mesh triangle ids) and rebuilds the faces,
        /// their contours and edge ids on the current mesh.
        /// </summary>
        public void OverrideAndUpdateComponents(KeyedHashset<int, int> components)
        {
            _components = components;
            build_maps();
        }

        /// <summary>
        /// Welds the node's face entity into the control mesh; other entities have no mesh.
        /// </summary>
        private void build_mesh()
        {
            _faceTree = null;
            var entity = SuperEntity?.Entity;
            if (!(entity is IFace))
            {
                Mesh = null;
                PTtoMTmap = null;
                return;
            }

            ControlMesh.CreateIFaceToMeshMapping(entity, out var mts, out var pts, out var map);
            if (mts == null || pts == null)
            {
                Mesh = null;
                PTtoMTmap = null;
                return;
            }

            // The vertices are cloned: the mesh is moved with the global offset apart from the
            // entity, which the node moves itself.
            Mesh = new ControlMesh(mts, pts, true);
            PTtoMTmap = map;
        }

        /// <summary>
        /// Computes the faces, their contours, components and edge ids from the mesh, or the edge
        /// ids of a linear path.
        /// </summary>
        private void build_maps()
        {
            MTtoFace = null;
            FaceToEdgesMap = null;
            FaceToComponentMap = null;
            EdgeVertsToEdgeID = null;

            if (Mesh?.Ts == null || Mesh?.Vs == null)
            {
                if (SuperEntity?.Entity is LinearPath lp && lp.Vertices != null)
                {
                    var vv2e = new Oneto1<(int, int), int>(lp.Vertices.Length);
                    for (int i = 0; i < lp.Vertices.Length - 1; i++)
                        vv2e.Add(MeshUtility.Edge.Ordered(i, i + 1, false), i);
                    EdgeVertsToEdgeID = vv2e;
                }
                return;
            }

            var ts = Mesh.Ts;
            var blocked = new HashSet<(int, int)>();
            if (_included)
            {
                var creases = Mesh.PatchEdges();
                if (creases != null)
                    blocked.UnionWith(creases);
            }
            blocked.UnionWith(user_defined_edges());

            // Triangle groups by component: a triangle listed by several components goes to the
            // first (lowest id); unlisted triangles form component -1. Without components, the
            // edge-connected bodies are the components.
            var groups = new List<KeyValuePair<int, List<int>>>();
            if (_components != null && _components.Count > 0)
            {
                var listed = new HashSet<int>();
                foreach (var kv in _components.OrderBy(kv => kv.Key))
                {
                    var ids = kv.Value.Where(id => ts.IsValidIndex(id) && listed.Add(id)).ToList();
                    if (ids.Count > 0)
                        groups.Add(new KeyValuePair<int, List<int>>(kv.Key, ids));
                }
                var rest = Enumerable.Range(0, ts.Count).Where(id => !listed.Contains(id)).ToList();
                if (rest.Count > 0)
                    groups.Add(new KeyValuePair<int, List<int>>(-1, rest));
            }
            else if (MeshUtility.Tri.FindDisjoint(ts, out List<List<int>> bodies))
            {
                for (int i = 0; i < bodies.Count; i++)
                    groups.Add(new KeyValuePair<int, List<int>>(i, bodies[i]));
            }

            var mt2f = new MtoN<int, int>();
            var f2es = new KeyedHashset<int, (int, int)>();
            var f2c = new Dictionary<int, int>();
            foreach (var group in groups)
            {
                if (!MeshUtility.Tri.FindDisjoint(ts, out List<List<int>> patches, group.Value, blocked))
                    continue;
                foreach (var patch in patches)
                {
                    // Face ids are consecutive from 0, in the order the faces are found.
                    int fid = f2c.Count;
                    f2c.Add(fid, group.Key);
                    foreach (var mt in patch)
                        mt2f.Add(mt, fid);
                    if (!ts.SubSet(patch).GetContourEdges(out var ces) || ces == null)
                        ces = new HashSet<(int, int)>();
                    f2es.Add(fid, ces);
                }
            }
            mt2f.UpdateTable();

            MTtoFace = mt2f;
            FaceToEdgesMap = f2es;
            FaceToComponentMap = f2c;
            // Edge ids follow the faces in id order, each face's edges in vertex order.
            EdgeVertsToEdgeID = MeshUtility.ObjectIdxMap(f2es.OrderBy(kv => kv.Key)
                .SelectMany(kv => kv.Value.Select(e => MeshUtility.Edge.Ordered(e.Item1, e.Item2, false)).OrderBy(e => e)));
        }

        /// <summary>
        /// Mesh edges along the user-defined edges: the given vertex pairs and the pairs of
        /// consecutive contour points that fall on mesh vertices.
        /// </summary>
        private IEnumerable<(int, int)> user_defined_edges()
        {
            var edges = new HashSet<(int, int)>();
            if (_udes == null || Mesh?.Vs == null)
                return edges;

            var vs = Mesh.Vs;
            if (_udes.PatchEdges != null)
            {
                foreach (var (v0, v1) in _udes.PatchEdges)
                {
                    if (vs.IsValidIndex(v0, v1) && v0 != v1)
                        edges.Add(MeshUtility.Edge.Ordered(v0, v1, false));
                }
            }

            if (_udes.PatchContours != null)
            {
                var lookup = new Dictionary<(double, double, double), int>(vs.Count);
                for (int i = 0; i < vs.Count; i++)
                {
                    var key = vertex_key(vs[i]);
                    if (!lookup.ContainsKey(key))
                        lookup.Add(key, i);
                }

                foreach (var contour in _udes.PatchContours)
                {
                    if (contour == null)
                        continue;
                    int prev = -1;
                    foreach (var pt in contour)
                    {
                        int cur = pt != null && lookup.TryGetValue(vertex_key(pt), out var id) ? id : -1;
                        if (prev >= 0 && cur >= 0 && prev != cur)
                            edges.Add(MeshUtility.Edge.Ordered(prev, cur, false));
                        prev = cur;
                    }
                }
            }

            return edges;
        }

        private static (double, double, double) vertex_key(Point3D pt)
        {
            return (Math.Round(pt.X, 6), Math.Round(pt.Y, 6), Math.Round(pt.Z, 6));
        }

        /// <summary>
        /// Face id to the index of the edge-connected body of its first triangle.
        /// </summary>
        private Dictionary<int, int> body_of_faces()
        {
            if (MTtoFace?.Reverse == null || Mesh?.Ts == null)
                return null;
            if (!MeshUtility.Tri.FindDisjoint(Mesh.Ts, out List<List<int>> bodies))
                return null;

            var mt2body = new Dictionary<int, int>();
            for (int i = 0; i < bodies.Count; i++)
                foreach (var mt in bodies[i])
                    mt2body[mt] = i;

            var f2c = new Dictionary<int, int>();
            foreach (var gr in MTtoFace.Reverse)
            {
                var mt = gr.FirstOrDefault();
                f2c[gr.Key] = mt2body.TryGetValue(mt, out var body) ? body : -1;
            }
            return f2c;
        }

        #endregion

        #region Event Handlers

        private void OnGeometryListChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // A list that was replaced on its node no longer follows it.
            if (SuperEntity?.Sub != this)
            {
                if (SuperEntity != null)
                {
                    SuperEntity.GeometryListChangedEvent -= OnGeometryListChanged;
                    SuperEntity.OffsetChangedEvent -= OnOffsetChanged;
                }
                return;
            }
            if (IsDormant)
                return;
            Build();
        }

        private void OnOffsetChanged(object sender, ValueChangedEventArgs<Vector3D> args)
        {
            // The clean entity moves by (old - new); the mesh moves with it.
            if (args?.OldValue == null || args.NewValue == null || Mesh == null)
                return;
            Mesh.Translate(args.OldValue - args.NewValue);
            _faceTree = null;
        }

        #endregion

        #region Queries

        /// <summary>
        /// The face id of each of the given triangles, in their order (-1 for a triangle in no face).
        /// </summary>
        public List<int> FacesOfTriangles(IEnumerable<int> mtids)
        {
            var faces = new List<int>();
            if (mtids == null)
                return faces;
            foreach (var mt in mtids)
            {
                int fid = -1;
                MTtoFace?.GetForward(mt, ref fid);
                faces.Add(fid);
            }
            return faces;
        }

        /// <summary>
        /// The triangle ids of the given faces.
        /// </summary>
        public List<int> TrianglesOfFaces(IEnumerable<int> fids)
        {
            var triangles = new List<int>();
            if (fids == null || MTtoFace?.Reverse == null)
                return triangles;
            foreach (var fid in fids)
                triangles.AddRange(MTtoFace.Reverse[fid]);
            return triangles;
        }

        /// <summary>
        /// Face pieces of the given face ids, or of all faces in id order when none are given.
        /// </summary>
        public List<EntityPiece> GetFaceEntityPieces(IEnumerable<int> fids = null)
        {
            var ids = fids ?? FaceToEdgesMap?.Keys.OrderBy(k => k) ?? Enumerable.Empty<int>();
            return ids.Select(fid => new EntityPiece(SuperEntity, EntityLevel.FACE, fid)).ToList();
        }

        /// <summary>
        /// Face pieces of the faces holding the given triangles (each face once). Without
        /// <paramref name="convertToDisplayedFaceMTIDs"/> the ids are taken as face ids already.
        /// </summary>
        public List<EntityPiece> GetFaceEntityPiecesByMTIDs(IEnumerable<int> mtids, bool convertToDisplayedFaceMTIDs = false)
        {
            if (mtids == null)
                return null;
            var fids = convertToDisplayedFaceMTIDs ? FacesOfTriangles(mtids).Where(fid => fid >= 0) : mtids;
            return GetFaceEntityPieces(fids.Distinct());
        }

        /// <summary>
        /// The face as a mesh of its own vertices.
        /// </summary>
        public Mesh GetFaceEntity(int fid)
        {
            return SubEntityUtility.GenerateFace(Mesh?.Ts, Mesh?.Vs, fid, MTtoFace);
        }

        /// <summary>
        /// The face triangles, indexing all mesh vertices.
        /// </summary>
        public Tuple<List<IndexTriangle>, IList<Point3D>> GetUnfilteredFaceEntity(int fid)
        {
            return SubEntityUtility.GenerateUnfilteredFace(Mesh?.Ts, Mesh?.Vs, fid, MTtoFace);
        }

        public LinearPath GetEdgeLinearPath(int eid)
        {
            return SubEntityUtility.GenerateEdgeLP(vertices, EdgeVertsToEdgeID, eid);
        }

        public Segment3D GetEdgeSegment(int eid)
        {
            return SubEntityUtility.GenerateEdgeSegment(vertices, EdgeVertsToEdgeID, eid);
        }

        /// <summary>
        /// A copy of the vertex.
        /// </summary>
        public Point3D GetVert(int vid)
        {
            return SubEntityUtility.GeneratePoint3D(vertices, vid);
        }

        public devDept.Eyeshot.Entities.Point GetVertEntity(int vid)
        {
            return SubEntityUtility.GeneratePoint(vertices, vid);
        }

        /// <summary>
        /// Edge pieces of the contour of a face piece.
        /// </summary>
        public List<EntityPiece> GetEdgesOnFace(EntityPiece face)
        {
            if (face == null || face.EntityLevel != EntityLevel.FACE || FaceToEdgesMap == null || EdgeVertsToEdgeID == null)
                return null;
            if (!FaceToEdgesMap.TryGetValue(face.RefID, out var es))
                return new List<EntityPiece>();
            return es.Select(e => SubEntityUtility.GetEdgeIndexFromVertexIndices(EdgeVertsToEdgeID, e.Item1, e.Item2))
                .Where(eid => eid >= 0).Distinct()
                .Select(eid => new EntityPiece(SuperEntity, EntityLevel.EDGE, eid)).ToList();
        }

        /// <summary>
        /// Vertex pieces of the contour of a face piece.
        /// </summary>
        public List<EntityPiece> GetVerticesOnFace(EntityPiece face)
        {
            if (face == null || face.EntityLevel != EntityLevel.FACE || FaceToEdgesMap == null)
                return null;
            if (!FaceToEdgesMap.TryGetValue(face.RefID, out var es))
                return new List<EntityPiece>();
            return es.SelectMany(e => new[] { e.Item1, e.Item2 }).Distinct()
                .Select(vid => new EntityPiece(SuperEntity, EntityLevel.VERTEX, vid)).ToList();
        }

        /// <summary>
        /// The two vertex pieces of an edge piece.
        /// </summary>
        public List<EntityPiece> GetVerticesOnEdge(EntityPiece edge)
        {
            if (edge == null || edge.EntityLevel != EntityLevel.EDGE || EdgeVertsToEdgeID == null)
                return null;
            if (!EdgeVertsToEdgeID.Reverse.TryGetValue(edge.RefID, out var vv) || MeshUtility.IsInvalid(vv))
                return new List<EntityPiece>();
            return new List<EntityPiece>
            {
                new EntityPiece(SuperEntity, EntityLevel.VERTEX, vv.Item1),
                new EntityPiece(SuperEntity, EntityLevel.VERTEX, vv.Item2)
            };
        }

        /// <summary>
        /// Unit normal of a face: the area-weighted sum of its triangle normals.
        /// </summary>
        public Vector3D GetFaceNormal(int fid)
        {
            var sum = face_normal_sum(fid);
            if (sum == null || sum.IsZero)
                return null;
            sum.Normalize();
            return sum;
        }

        /// <summary>
        /// Unit normal at an edge: the mean of the normals of the faces along it (only faces in
        /// <paramref name="fids"/> when given).
        /// </summary>
        public Vector3D GetEdgeNormal(int eid, HashSet<int> fids = null)
        {
            if (EdgeVertsToEdgeID == null || FaceToEdgesMap == null)
                return null;
            if (!EdgeVertsToEdgeID.Reverse.TryGetValue(eid, out var vv) || MeshUtility.IsInvalid(vv))
                return null;
            return mean_face_normal(FaceToEdgesMap.Where(kv => kv.Value.Contains(vv)).Select(kv => kv.Key), fids);
        }

        /// <summary>
        /// Unit normal at a vertex: the mean of the normals of the faces whose contour passes it
        /// (only faces in <paramref name="fids"/> when given).
        /// </summary>
        public Vector3D GetVertexNormal(int vid, HashSet<int> fids = null)
        {
            if (FaceToEdgesMap == null)
                return null;
            return mean_face_normal(FaceToEdgesMap.Where(kv => kv.Value.Any(e => e.Item1 == vid || e.Item2 == vid))
                .Select(kv => kv.Key), fids);
        }

        private Vector3D mean_face_normal(IEnumerable<int> faces, HashSet<int> fids)
        {
            var sum = new Vector3D(0, 0, 0);
            int n = 0;
            foreach (var fid in faces)
            {
                if (fids != null && !fids.Contains(fid))
                    continue;
                var normal = GetFaceNormal(fid);
                if (normal == null)
                    continue;
                sum = sum + normal;
                n++;
            }
            if (n == 0 || sum.IsZero)
                return null;
            sum.Normalize();
            return sum;
        }

        private Vector3D face_normal_sum(int fid)
        {
            if (Mesh?.Ts == null || Mesh?.Vs == null || MTtoFace?.Reverse == null)
                return null;
            var ts = Mesh.Ts;
            var vs = Mesh.Vs;
            var sum = new Vector3D(0, 0, 0);
            foreach (var mt in MTtoFace.Reverse[fid])
            {
                if (!ts.IsValidIndex(mt) || ts[mt] == null)
                    continue;
                var t = ts[mt];
                if (!vs.IsValidIndex(t.V1, t.V2, t.V3))
                    continue;
                // The cross product's length is twice the triangle area, so larger triangles weigh more.
                var cross = Vector3D.Cross(vs[t.V2] - vs[t.V1], vs[t.V3] - vs[t.V1]);
                sum = sum + cross;
            }
            return sum;
        }

        #endregion

        #region Map Access

        public void set_point_to_mesh_triangles(MtoN<(int, int), int> map) { PTtoMTmap = map; }

        public void set_mesh_triangles_to_face(MtoN<int, int> map) { MTtoFace = map; }

        public void set_face_to_contours(KeyedHashset<int, (int, int)> map) { FaceToEdgesMap = map; }

        public void set_face_to_component(Dictionary<int, int> map) { FaceToComponentMap = map; }

        public void set_edge_verts_to_edge_id(Oneto1<(int, int), int> map) { EdgeVertsToEdgeID = map; }

        #endregion

        #region Serialization

        /// <summary>
        /// Pairs of <see cref="PTtoMTmap"/>: count, then portion index, triangle index and mesh
        /// triangle index of each; null without a map.
        /// </summary>
        public byte[] SerializePtToMt()
        {
            if (PTtoMTmap?.Forward == null)
                return null;
            return to_bytes(w =>
            {
                var pairs = PTtoMTmap.Forward.SelectMany(g => g.Select(v => (g.Key, v))).ToList();
                w.Write(pairs.Count);
                foreach (var (k, v) in pairs)
                {
                    w.Write(k.Item1);
                    w.Write(k.Item2);
                    w.Write(v);
                }
            });
        }

        /// <summary>
        /// Pairs of <see cref="MTtoFace"/>: count, then triangle and face id of each.
        /// </summary>
        public byte[] SerializeMtToFace()
        {
            if (MTtoFace?.Forward == null)
                return null;
            return to_bytes(w =>
            {
                var pairs = MTtoFace.Forward.SelectMany(g => g.Select(v => (g.Key, v))).ToList();
                w.Write(pairs.Count);
                foreach (var (k, v) in pairs)
                {
                    w.Write(k);
                    w.Write(v);
                }
            });
        }

        /// <summary>
        /// <see cref="FaceToEdgesMap"/>: face count, then each face id, its edge count and edges.
        /// </summary>
        public byte[] SerializeFaceToContours()
        {
            if (FaceToEdgesMap == null)
                return null;
            return to_bytes(w =>
            {
                w.Write(FaceToEdgesMap.Count);
                foreach (var kv in FaceToEdgesMap)
                {
                    w.Write(kv.Key);
                    w.Write(kv.Value.Count);
                    foreach (var e in kv.Value)
                    {
                        w.Write(e.Item1);
                        w.Write(e.Item2);
                    }
                }
            });
        }

        /// <summary>
        /// <see cref="FaceToComponentMap"/>: count, then face and component id of each.
        /// </summary>
        public byte[] SerializeFaceToComponent()
        {
            if (FaceToComponentMap == null)
                return null;
            return to_bytes(w =>
            {
                w.Write(FaceToComponentMap.Count);
                foreach (var kv in FaceToComponentMap)
                {
                    w.Write(kv.Key);
                    w.Write(kv.Value);
                }
            });
        }

        /// <summary>
        /// <see cref="EdgeVertsToEdgeID"/>: count, then the vertex pair and edge id of each.
        /// </summary>
        public byte[] SerializeEdgeVertsToEdgeID()
        {
            if (EdgeVertsToEdgeID == null)
                return null;
            return to_bytes(w =>
            {
                var pairs = EdgeVertsToEdgeID.ForwardDictionary.ToList();
                w.Write(pairs.Count);
                foreach (var kv in pairs)
                {
                    w.Write(kv.Key.Item1);
                    w.Write(kv.Key.Item2);
                    w.Write(kv.Value);
                }
            });
        }

        public static MtoN<(int, int), int> get_point_to_mesh_triangles(byte[] bytes)
        {
            return from_bytes(bytes, r =>
            {
                var map = new MtoN<(int, int), int>();
                int n = r.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    int portion = r.ReadInt32();
                    int triangle = r.ReadInt32();
                    map.Add((portion, triangle), r.ReadInt32());
                }
                map.UpdateTable();
                return map;
            });
        }

        public static MtoN<int, int> get_mesh_triangles_to_face(byte[] bytes)
        {
            return from_bytes(bytes, r =>
            {
                var map = new MtoN<int, int>();
                int n = r.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    int mt = r.ReadInt32();
                    map.Add(mt, r.ReadInt32());
                }
                map.UpdateTable();
                return map;
            });
        }

        public static KeyedHashset<int, (int, int)> get_face_to_contours(byte[] bytes)
        {
            return from_bytes(bytes, r =>
            {
                int n = r.ReadInt32();
                var map = new KeyedHashset<int, (int, int)>(n);
                for (int i = 0; i < n; i++)
                {
                    int fid = r.ReadInt32();
                    int m = r.ReadInt32();
                    var edges = new HashSet<(int, int)>();
                    for (int j = 0; j < m; j++)
                    {
                        int v0 = r.ReadInt32();
                        edges.Add((v0, r.ReadInt32()));
                    }
                    map.Add(fid, edges);
                }
                return map;
            });
        }

        public static Dictionary<int, int> get_face_to_component(byte[] bytes)
        {
            return from_bytes(bytes, r =>
            {
                int n = r.ReadInt32();
                var map = new Dictionary<int, int>(n);
                for (int i = 0; i < n; i++)
                {
                    int fid = r.ReadInt32();
                    map[fid] = r.ReadInt32();
                }
                return map;
            });
        }

        public static Oneto1<(int, int), int> get_edge_verts_to_edge_id(byte[] bytes)
        {
            return from_bytes(bytes, r =>
            {
                int n = r.ReadInt32();
                var map = new Oneto1<(int, int), int>(n);
                for (int i = 0; i < n; i++)
                {
                    int v0 = r.ReadInt32();
                    int v1 = r.ReadInt32();
                    map.Add((v0, v1), r.ReadInt32());
                }
                return map;
            });
        }

        private static byte[] to_bytes(Action<BinaryWriter> write)
        {
            var parser = new ByteParser();
            parser.ResetWriter(0);
            write(parser.Writer);
            parser.Writer.Flush();
            return parser.ToBytes();
        }

        /// <summary>
        /// Null for no bytes, so a map that was not stored stays null.
        /// </summary>
        private static T from_bytes<T>(byte[] bytes, Func<BinaryReader, T> read) where T : class
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
                return read(reader);
        }

        /// <summary>
        /// Writes the face count (never -1, which marks a node without sub-entities) followed by
        /// the five maps, each as a length and its bytes.
        /// </summary>
        public void toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(FaceToEdgesMap?.Count ?? 0);
            foreach (var blob in map_blobs())
            {
                shObject.Write(blob?.Length ?? 0);
                if (blob != null && blob.Length > 0)
                    shObject.Write(blob);
            }
        }

        /// <summary>
        /// Reads what <see cref="toSerialObject"/> wrote. When the caller has already read the
        /// first item it passes it as "FirstItem" in the document's ArbitraryData;
        /// "REQUIRES_SUBENTITIES" false drops the maps read.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            read_map_blobs(shObject.ReadInt32, shObject.ReadBytes, shDoc?.ArbitraryData);
        }

        /// <summary>
        /// Legacy form of <see cref="fromSerialObject(SerialHierarchicalObjectElement, SerialHierarchicalDocumentWithMetadata)"/>,
        /// with the flags in <paramref name="objMap"/>.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> objMap)
        {
            read_map_blobs(reader.ReadInt32, reader.ReadBytes, objMap);
        }

        /// <summary>
        /// Reads the face count unless <paramref name="flags"/> holds "FirstItem", then the five
        /// map blobs, which "REQUIRES_SUBENTITIES" false drops.
        /// </summary>
        private void read_map_blobs(Func<int> readInt32, Func<int, byte[]> readBytes, Dictionary<string, object> flags)
        {
            if (flags == null || !flags.ContainsKey("FirstItem"))
                readInt32();
            var blobs = new byte[5][];
            for (int i = 0; i < blobs.Length; i++)
            {
                int length = readInt32();
                blobs[i] = length > 0 ? readBytes(length) : null;
            }
            bool requires = !(flags != null && flags.TryGetValue("REQUIRES_SUBENTITIES", out var flag) && flag is bool b && !b);
            if (requires)
                set_map_blobs(blobs);
        }

        private byte[][] map_blobs()
        {
            return new[]
            {
                SerializePtToMt(),
                SerializeMtToFace(),
                SerializeFaceToContours(),
                SerializeFaceToComponent(),
                SerializeEdgeVertsToEdgeID()
            };
        }

        private void set_map_blobs(byte[][] blobs)
        {
            set_point_to_mesh_triangles(get_point_to_mesh_triangles(blobs[0]));
            set_mesh_triangles_to_face(get_mesh_triangles_to_face(blobs[1]));
            set_face_to_contours(get_face_to_contours(blobs[2]));
            set_face_to_component(get_face_to_component(blobs[3]));
            set_edge_verts_to_edge_id(get_edge_verts_to_edge_id(blobs[4]));
        }

        #endregion
    }
}
