/*
 * Wraps a geometry node's sub-mesh as an Eyeshot Mesh whose faces, edges and vertices can be
 * marked, highlighted and picked one by one. The node's Sub data supplies three maps: triangle ids
 * to face ids, face ids to sets of vertex pairs, and vertex pairs to edge ids. Face state is kept
 * as triangle-id sets, which compile_egd turns into a vertex buffer after each change. Edge and
 * vertex sets are drawn straight from their HashSets in DrawEdges. For picking, DrawForSelection
 * paints faces, edges or vertices in id colors. The edge and vertex passes are limited to the ids
 * given to SetSearchFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using Eyeshot3DView;

namespace LORRAVIA {
    public class SubSelectableMesh: Mesh, ISelectableFaces, ISubSelectable, ISubHighlightable, IHighlightableFaces, ISelectableEdges, IHighlightableEdges, ISelectableVerts, IHighlightableVerts, IGeometryNode {
        private readonly GeometryNodeView _gnv;
        private readonly string _uid;

        /// <summary>
        /// Collects marked faces, edges and vertices. Each GDE keeps face ids in Faces and their
        /// triangle ids in Ts, and it is also the graphics data that compile_egd fills.
        /// </summary>
        private GDE _sl = new GDE(System.Drawing.Color.OrangeRed, System.Drawing.Color.DarkRed, System.Drawing.Color.Orange);
        /// <summary>
        /// Each HL call clears its own set first, so this holds at most one face, one edge and one
        /// vertex.
        /// </summary>
        private GDE _hl = new GDE(System.Drawing.Color.Yellow, System.Drawing.Color.Yellow, System.Drawing.Color.Yellow);

        private SubSelectableMesh(IList<Point3D> vs, IList<IndexTriangle> ts, GeometryNodeView gnv)
            : base(vs, ts) {
            _gnv = gnv;
            _uid = Guid.NewGuid().ToString();
            ColorMethod = colorMethodType.byEntity;
        }

        /// <summary>
        /// Sizes the base mesh from the two counts, then assigns the arrays. vs and ts must both be
        /// non-null for the ToArray calls.
        /// </summary>
        public SubSelectableMesh(IList<Point3D> vs, IList<IndexTriangle> ts, GeometryNodeView gnv, natureType meshNature)
            : base(vs == null ? 0: vs.Count, ts==null ? 0: ts.Count, meshNature) {
            Vertices = vs.ToArray();
            Triangles = ts.ToArray();
            _gnv = gnv;
            _uid = Guid.NewGuid().ToString();
            ColorMethod = colorMethodType.byEntity;
        }

        /// <summary>
        /// Returns null when the node has no sub-mesh or any of the three maps is missing. Vertices
        /// come through CloneVertices, while the triangle list is passed on as it stands.
        /// </summary>
        public static SubSelectableMesh Create(GeometryNodeView gnv) {
            var gn = gnv?.GeometryNode;
            if(gn?.Sub?.Mesh == null) {
                return null;
            }

            var ss = gn.Sub;
            if(
                ss.FaceToEdgesMap == null ||
                ss.MTtoFace == null ||
                ss.EdgeVertsToEdgeID == null
                ) {
                    return null;
                }


            return new SubSelectableMesh(
                vs: MeshUtility.Vert.CloneVertices(ss.Mesh.Vs),
                ts: ss.Mesh.Ts,
                gnv: gnv
            );
        }

        public GeometryNode GeometryNode => _gnv?.GeometryNode;

        private Eyeshot3DView.LORRAVIAViewportLayout _vl => _gnv.CADContext.ViewportLayout;

        private RenderContextBase RC => _vl?.renderContext;

        public string UID => _uid;

        public void ClearHL() {
            _hl.ClearAll();
            // Recompiling the now empty triangle set replaces the buffer, so faces drawn from the
            // old buffer stop showing.
            compile_egd(_hl.Ts, _hl);
        }

        public void ClearSL() {
            _sl.ClearAll();
            compile_egd(_sl.Ts, _sl);
        }

        public bool SelectSubState { get; set; }

        /// <summary>
        /// For each face id that GetReverse resolves, adds the face to fs and all of its triangle
        /// ids to ts; unresolved ids are skipped. Example: face 7 with triangles 12 and 13 puts 7
        /// in fs and 12 and 13 in ts.
        /// </summary>
        protected void set_faces(IEnumerable<int> fids, HashSet<int> ts, HashSet<int> fs, bool clear) {
            if(fids == null || ts == null || fs == null || _mt2f == null) {
                return;
            }

            if(clear) { ts.Clear(); }
            if(clear) { fs.Clear(); }

            foreach(var fid in fids) {
                if(_mt2f.GetReverse(fid, out var tids)) {
                    fs.Add(fid);
                    foreach(var tid in tids) {
                        ts.Add(tid);
                    }
                }
            }
        }

        /// <summary>
        /// Removes each face and each of its triangle ids. A triangle id listed under two faces
        /// leaves ts when either face is removed.
        /// </summary>
        protected void unset_faces(IEnumerable<int> fids, HashSet<int> ts, HashSet<int> fs) {
            if(fids == null || ts == null || fs == null || _mt2f == null) {
                return;
            }

            foreach(var fid in fids) {
                if(_mt2f.GetReverse(fid, out var tids)) {
                    fs.Remove(fid);
                    foreach(var tid in tids) {
                        ts.Remove(tid);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing before setting keeps a single highlighted face. compile_egd must follow,
        /// because face overlays are drawn from the compiled buffer, not from the sets.
        /// </summary>
        public void HLFace(int fid) {
            set_faces(new[] { fid }, _hl.Ts, _hl.Faces, true);
            compile_egd(_hl.Ts, _hl);
        }

        public void SLFaces(IEnumerable<int> fids, bool clear = false) {
            set_faces(fids, _sl.Ts, _sl.Faces, clear);
            compile_egd(_sl.Ts, _sl);
        }

        public void DSLFaces(IEnumerable<int> fids) {
            unset_faces(fids, _sl.Ts, _sl.Faces);
            compile_egd(_sl.Ts, _sl);
        }

        /// <summary>
        /// Adds ordered pairs that pass IsInvalid and whose indices lie inside Vertices. (1,2) and
        /// (2,1) count as different entries.
        /// </summary>
        protected void set_edges(IEnumerable<(int v1, int v2)> vvs, HashSet<(int v1, int v2)> es, bool clear) {
            if(vvs == null || es == null) {
                return;
            }

            if(clear) {
                es.Clear();
            }

            foreach(var vv in vvs) {
                if(!vv.IsInvalid() &&
                    Vertices.IsValidIndex(vv.v1, vv.v2)) {
                    es.Add(vv);
                }
            }
        }

        protected void unset_edges(IEnumerable<(int v1, int v2)> vvs, HashSet<(int v1, int v2)> es) {
            if(vvs == null || es == null) {
                return;
            }

            foreach(var vv in vvs) {
                if(vv.IsInvalid() == false && Vertices.IsValidIndex(vv.v1, vv.v2)) {
                    es.Remove(vv);
                }
            }
        }

        public void HLEdge(int eid) {
            if(_vv2e == null) {
                return;
            }
            // An unknown edge id, like a missing map, leaves the highlight as it was.
            if(!_vv2e.Reverse.TryGetValue(eid, out (int, int) vv)) {
                return;
            }
            HLEdge(vv);
        }

        public void HLEdge((int v1, int v2) vv) {
            set_edges(new[] { vv }, _hl.Edges, true);
        }

        public void SLEdges(IEnumerable<int> eids, bool clear = false) {
            if(eids == null) {
                return;
            }

            // The lookups are deferred until set_edges enumerates them after any clear. Every id
            // must exist in Reverse.
            var vvs = eids.Select(eid => _vv2e.Reverse[eid]);
            set_edges(vvs, _sl.Edges, clear);
        }

        public void DSLEdges(IEnumerable<int> eids) {
            if(eids == null) {
                return;
            }

            var vvs = eids.Select(eid => _vv2e.Reverse[eid]);
            unset_edges(vvs, _sl.Edges);
        }

        public void SLEdges(IEnumerable<(int v1, int v2)> vvs, bool clear = false) {
            set_edges(vvs, _sl.Edges, clear);
        }

        public void DSLEdges(IEnumerable<(int v1, int v2)> vvs) {
            unset_edges(vvs, _sl.Edges);
        }

        /// <summary>
        /// Edge and vertex sets need no compile step, since DrawEdges reads them directly on every
        /// frame.
        /// </summary>
        protected void set_verts(IEnumerable<int> vids, HashSet<int> vs, bool clear) {
            if(vids == null) {
                return;
            }

            if(clear) {
                vs.Clear();
            }

            foreach(var vid in vids) {
                if(Vertices.IsValidIndex(vid)) {
                    vs.Add(vid);
                }
            }
        }

        protected void unset_verts(IEnumerable<int> vids, HashSet<int> vs) {
            if(vids == null) {
                return;
            }

            foreach(var vid in vids) {
                if(Vertices.IsValidIndex(vid)) {
                    vs.Remove(vid);
                }
            }
        }

        public void HLVert(int vid) {
            set_verts(new[] { vid }, _hl.Verts, true);
        }

        public void SLVerts(IEnumerable<int> vids, bool clear = false) {
            set_verts(vids, _sl.Verts, clear);
        }

        public void DSLVerts(IEnumerable<int> vids) {
            unset_verts(vids, _sl.Verts);
        }

        /// <summary>
        /// With SelectSubState off, the mesh is picked as a whole. With it on, it draws its parts
        /// in id colors at the viewport's search level.
        /// </summary>
        protected override void DrawForSelection(GfxDrawForSelectionParams data) {
            if(!SelectSubState) { base.DrawForSelection(data); return; }

            SetGeomAndIDForGetVisibleEntitiesFromBackBuffer(_vl.Selection.SearchLevel);
        }

        /// <summary>
        /// Lifts SuspendSetColorForSelection for the id passes and restores it afterwards, then
        /// registers this mesh as SSBufForSearch at every level.
        /// </summary>
        public void SetGeomAndIDForGetVisibleEntitiesFromBackBuffer(SearchLevel lv) {
            var b = _vl.SuspendSetColorForSelection;
            _vl.SuspendSetColorForSelection = false;
            switch(lv) {
                case SearchLevel.Face:
                    FacesForSearch();
                    break;
                case SearchLevel.Edge:
                    EdgesForSearch();
                    break;
                case SearchLevel.Vert:
                    VertsForSearch();
                    break;
            }
            _vl.SuspendSetColorForSelection = b;
            RC.SetColorWireframe(System.Drawing.Color.White, false);
            _vl.Selection.SSBufForSearch = this;
        }

        private IEnumerable<int> _sbuf = null;
        /// <summary>
        /// Stores ids that later pick passes read: EdgesForSearch treats them as face ids and
        /// VertsForSearch as edge ids. The sequence is kept as given and is enumerated again on
        /// each pass.
        /// </summary>
        public void SetSearchFilter(IEnumerable<int> ids) {
            _sbuf = ids;
        }

        public void FacesForSearch() {
            if(_vl == null || _mt2f == null) {
                return;
            }

            // Each Reverse entry groups the triangle ids of one face under the face id as its Key.
            foreach(var mtfid_ in _mt2f.Reverse) {
                if(mtfid_ == null) {
                    continue;
                }

                var fid = mtfid_.Key;

                // Flattens each triangle to its three corner points, so a face of two triangles
                // gives six points, drawn in the face's id color.
                var tris = mtfid_
                    .Select(mtid => Triangles[mtid])
                    .SelectMany(mt => new[] {
                        Vertices[mt.V1], Vertices[mt.V2], Vertices[mt.V3]
                    })
                    .ToArray();

                _vl.SetColorDrawForSelection(fid);
                
                RC.DrawTriangles(tris, Vector3D.AxisZ);
            }
        }

        public void EdgesForSearch() {
            // Draws only the edges of faces named in the filter. Without a filter, nothing is
            // drawn.
            if(_vl == null || _vv2e == null || _sbuf == null) {
                return;
            }

            var vl = _vl;
            // The HashSet makes a pair that two neighboring faces list in the same order draw only
            // once.
            var edges = new HashSet<(int v1, int v2)>();
            foreach(int fid in _sbuf) {
                if(_f2c.TryGetValue(fid, out var cis)) {
                    foreach(var ci in cis) {
                        if(ci.IsInvalid() == false) {
                            edges.Add(ci);
                        }
                    }
                }
            }

            foreach(var cp in edges) {
                if(_vv2e.Forward.TryGetValue(cp, out int eid)) {
                    vl.SetColorDrawForSelection(eid);
                    RC.DrawLine(Vertices[cp.v1], Vertices[cp.v2]);
                }
            }
        }
        public void VertsForSearch() {
            if(_vl == null || _sbuf == null) {
                return;
            }

            var vl = _vl;
            // Collects both endpoints of each filtered edge id. A vertex shared by several
            // filtered edges is drawn once, with its index as the pick id.
            var verts = new HashSet<int>();
            foreach(int eid in _sbuf) {
                if(
                    _vv2e.Reverse.TryGetValue(eid, out var vv1) &&
                    vv1.IsInvalid() == false
                    ) {
                    verts.Add(vv1.v1);
                    verts.Add(vv1.v2);
                }
            }
            foreach(var v in verts) {
                vl.SetColorDrawForSelection(v);
                RC.DrawPoints(new[] { Vertices[v] });
            }
        }

        private void compile_egd(IEnumerable<int> mtids, EntityGraphicsData egd) {
            // Does nothing until a render context exists.
            if(RC == null || mtids == null || egd == null) {
                return;
            }

            // The triangle ids pick which mesh triangles go into the buffer, which is then
            // compiled into egd with DrawFacesCallback.
            var trix = GraphicsUtility.CreateVBOForTriangles(
                mtids,
                Triangles,
                Vertices,
                Normals
            );

            if(trix != null) {
                RC.CompileVBO(egd, GraphicsUtility.DrawFacesCallback, trix, false);
            }
        }

        protected void draw_triangles(GDE[] gdes) {
            // _sl is passed before _hl, so highlighted faces are drawn after marked ones.
            GraphicsUtility.DrawFaceGraphicsData(RC , gdes, 255);
        }

        protected void draw_edges(GDE gde) {
            if(gde == null || gde.Edges.Count == 0) {
                return;
            }

            GraphicsUtility
                .DrawLines(gde.Edges, Vertices, gde.EdgeColr);
            return;
        }

        protected void draw_verts(GDE gde) {
            if(gde == null || gde.Verts.Count == 0) {
                return;
            }

            GraphicsUtility
                .DrawPoints(gde.Verts, Vertices, gde.VertColr);
        }

        /// <summary>
        /// For rendered mode
        /// </summary>
        protected override void Render(RenderParams data) {
            // Rendered mode takes the same path as Draw, overlays included.
            Draw(data);
        }

        /// <summary>
        /// For wireframe mode
        /// </summary>
        protected override void Draw(DrawParams data) {
            // Base mesh first, then the compiled face overlays.
            base.Draw(data);
            draw_triangles(new[] { _sl, _hl });
        }

        protected override void DrawFlat(DrawParams data) {
            base.DrawFlat(data);
            draw_triangles(new[] { _sl, _hl });
        }

        protected override void DrawHiddenLines(DrawParams data) {
            base.DrawHiddenLines(data);
            draw_triangles(new[] { _sl, _hl });
        }

        protected override void DrawEdges(DrawParams data) {
            // Edge and vertex overlays follow the base edges, with the highlight drawn last.
            base.DrawEdges(data);

            draw_edges(_sl);
            draw_verts(_sl);
            draw_edges(_hl);
            draw_verts(_hl);
        }

        protected override void DrawForShadow(RenderParams data) {
            // The shadow pass goes through DrawSelected, so it draws the base mesh only, without
            // overlays.
            DrawSelected(data);
        }

        protected override void DrawIsocurves(DrawParams data) {
            // Draws drawData as one line strip through the render context instead of using the
            // base isocurve drawing.
            data.RenderContext.Draw(drawData, primitiveType.LineStrip);
        }

        protected override void DrawSelected(DrawParams drawParams) {
            // Calls base.Draw, not this class's Draw, so the selected look leaves out the face
            // overlays.
            base.Draw(drawParams);
        }

        /// <summary>
        /// Maps a face id to its set of vertex pairs. Like the other two maps, it is read live from
        /// the node.
        /// </summary>
        private EntityOperators.Map.KeyedHashset<int, (int v1, int v2)> _f2c =>
            _gnv.GeometryNode.Sub.FaceToEdgesMap;

        /// <summary>
        /// Many-to-many map between mesh triangle ids and face ids. GetReverse and Reverse go from
        /// a face to its triangles.
        /// </summary>
        private EntityOperators.Map.MtoN<int, int> _mt2f => _gnv
            .GeometryNode.Sub.MTtoFace;

        private EntityOperators.Map.Oneto1<(int v1, int v2), int> _vv2e => _gnv
            .GeometryNode.Sub.EdgeVertsToEdgeID;
    }
}
