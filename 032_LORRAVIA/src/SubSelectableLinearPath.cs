/*
 * Wraps a geometry node's polyline as an Eyeshot LinearPath whose single segments and vertices can
 * be marked, highlighted and picked. Create builds it from the node, and the edge list pairs each
 * vertex with the next one. Two GDE holders keep the state. _sl gathers marked edges and vertices.
 * _hl is cleared on each call, so it holds at most one edge and one vertex. DrawEdges paints both
 * sets over the normal edges. While SelectSubState is set, DrawForSelection instead paints each
 * segment or vertex in a color that encodes its id, so a picked pixel can be mapped back to an
 * edge id or vertex index.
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
    public class SubSelectableLinearPath: LinearPath, ISelectableEdges, ISubSelectable, ISubHighlightable, IHighlightableEdges, ISelectableVerts, IHighlightableVerts, IGeometryNode {
        private readonly GeometryNodeView _gnv;
        private readonly string _uid;

        /// <summary>
        /// Marking state fed by SLEdges, SLVerts and their DSL counterparts. Additions pile up
        /// unless clear is passed.
        /// </summary>
        private GDE _sl = new GDE(System.Drawing.Color.OrangeRed, System.Drawing.Color.DarkRed, System.Drawing.Color.Orange);
        /// <summary>
        /// Highlight state. HLEdge and HLVert clear their own set before adding, so it holds at
        /// most one edge and one vertex.
        /// </summary>
        private GDE _hl = new GDE(System.Drawing.Color.Yellow, System.Drawing.Color.Yellow, System.Drawing.Color.Yellow);

        private SubSelectableLinearPath(IList<Point3D> vs, GeometryNodeView gnv)
            : base(vs) {
            _gnv = gnv;
            _uid = Guid.NewGuid().ToString();
            ColorMethod = colorMethodType.byEntity;

            // Segment i joins vertex i to vertex i+1, so four vertices give (0,1), (1,2) and
            // (2,3). Pairs are stored in this order, so the edge map must key them the same way
            // for EdgesForSearch to find them.
            _edges = new (int, int)[vs.Count - 1];
            for(int i = 0; i<vs.Count-1; i++) {
                _edges[i] = (i, i+1);
            }

        }

        /// <summary>
        /// Returns null instead of throwing when the node, its Sub data, a LinearPath entity or the
        /// vertex-pair-to-edge-id map is missing. The new entity takes its vertices from
        /// CloneVertices of the source path.
        /// </summary>
        public static SubSelectableLinearPath Create(GeometryNodeView gnv) {
            var gn = gnv?.GeometryNode;
            if(gn?.Sub == null) {
                return null;
            }

            var lp = gn?.Entity as LinearPath;
            if(lp == null) {
                return null;
            }

            if(gn.Sub.EdgeVertsToEdgeID == null) {
                return null;
            }

            return new SubSelectableLinearPath(
                vs: MeshUtility.Vert.CloneVertices(lp.Vertices),
                gnv: gnv
            );
        }

        public GeometryNode GeometryNode => _gnv?.GeometryNode;

        /// <summary>
        /// Read through _gnv on every access, so _gnv must be non-null. RC below is null whenever
        /// this is null.
        /// </summary>
        private Eyeshot3DView.LORRAVIAViewportLayout _vl => _gnv.CADContext.ViewportLayout;

        private RenderContextBase RC => _vl?.renderContext;

        public string UID => _uid;

        /// <summary>
        /// Adds each pair that passes IsInvalid and whose two indices fall inside Vertices,
        /// clearing the set first if asked. Pairs are ordered tuples, so (2,1) and (1,2) are
        /// separate entries; the HashSet drops exact repeats.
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

        /// <summary>
        /// Applies the same checks as set_edges before removing. A pair that is not in the set is a
        /// no-op.
        /// </summary>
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

        /// <summary>
        /// Keeps only indices inside Vertices; vs must be non-null.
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

        public void ClearHL() {
            _hl.ClearAll();
        }

        public void ClearSL() {
            _sl.ClearAll();
        }

        /// <summary>
        /// Turns an edge id into its vertex pair through the map's Reverse side. An unknown id, or
        /// a missing map, leaves the highlight unchanged.
        /// </summary>
        public void HLEdge(int eid) {
            if(_vv2e == null) {
                return;
            }
            if(!_vv2e.Reverse.TryGetValue(eid, out (int, int) vv)) {
                return;
            }
            HLEdge(vv);
        }

        public void HLEdge((int v1, int v2) vv) {
            set_edges(new[] { vv }, _hl.Edges, true);
        }

        public void HLVert(int vid) {
            set_verts(new[] { vid }, _hl.Verts, true);
        }

        public void SLEdges(IEnumerable<int> eids, bool clear = false) {
            if(eids == null) {
                return;
            }

            // Select is deferred, so the Reverse lookups run inside set_edges after any clear.
            // Every id passed here must be present in the map.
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

        public void SLVerts(IEnumerable<int> vids, bool clear = false) {
            set_verts(vids, _sl.Verts, clear);
        }

        public void DSLVerts(IEnumerable<int> vids) {
            unset_verts(vids, _sl.Verts);
        }

        public bool SelectSubState { get; set; }

        /// <summary>
        /// With SelectSubState off, the whole entity takes part in picking. With it on, its parts
        /// are drawn at the viewport's current search level instead.
        /// </summary>
        protected override void DrawForSelection(GfxDrawForSelectionParams data) {
            if(!SelectSubState) { base.DrawForSelection(data); return; }

            SetGeomAndIDForGetVisibleEntitiesFromBackBuffer(_vl.Selection.SearchLevel);
        }

        /// <summary>
        /// Turns off SuspendSetColorForSelection so SetColorDrawForSelection applies the id colors,
        /// then restores the saved value. Only the Edge and Vert levels draw anything here, but
        /// every level still registers this entity as SSBufForSearch.
        /// </summary>
        public void SetGeomAndIDForGetVisibleEntitiesFromBackBuffer(SearchLevel lv) {
            var b = _vl.SuspendSetColorForSelection;
            _vl.SuspendSetColorForSelection = false;
            switch(lv) {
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
        public void SetSearchFilter(IEnumerable<int> ids) {
            _sbuf = ids;
        }

        public void EdgesForSearch() {
            if(_vl == null || _vv2e == null) {
                return;
            }

            var vl = _vl;
            // Segments missing from the map are not drawn and so cannot be picked. Each drawn
            // line's color encodes its edge id.
            foreach(var edge in _edges) {
                if(_vv2e.Forward.TryGetValue(edge, out int eid)) {
                    vl.SetColorDrawForSelection(eid);
                    RC.DrawLine(Vertices[edge.Item1], Vertices[edge.Item2]);
                }
            }
        }

        public void VertsForSearch() {
            if(_vl == null) {
                return;
            }

            var vl = _vl;
            for(int i = 0; i<Vertices.Length; i++) {
                // The vertex index itself serves as the pick id.
                vl.SetColorDrawForSelection(i);
                RC.DrawPoints(new[] { Vertices[i] });
            }
        }

        protected void draw_edges(GDE gde) {
            if(gde == null) {
                return;
            }

            GraphicsUtility
                .DrawLines(gde.Edges, Vertices, gde.EdgeColr);
            return;
        }

        protected void draw_verts(GDE gde) {
            if(gde == null) {
                return;
            }

            GraphicsUtility
                .DrawPoints(gde.Verts, Vertices, gde.VertColr);
        }

        /// <summary>
        /// Draws the base edges first, then the marked set, then the highlight, so highlight colors
        /// are drawn last.
        /// </summary>
        protected override void DrawEdges(DrawParams data) {
            base.DrawEdges(data);
            draw_edges(_sl);
            draw_verts(_sl);
            draw_edges(_hl);
            draw_verts(_hl);
        }

        private (int v1, int v2)[] _edges;

        /// <summary>
        /// One-to-one map: Forward turns a vertex pair into an edge id, and Reverse does the
        /// opposite. It is read from the node on each use, not cached, so a replaced map is seen at
        /// once.
        /// </summary>
        private EntityOperators.Map.Oneto1<(int v1, int v2), int> _vv2e => _gnv
            .GeometryNode.Sub.EdgeVertsToEdgeID;
    }
}
