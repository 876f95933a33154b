/*
 * Builds a polyline that follows geodesics over a triangle mesh between picked vertices.
 * initialize cleans the mesh and passes it in serialized form to a GeodesicMesh engine. Each new
 * vertex index runs the engine from the previous index, and CreateGeodesicPathToCurrentPoint
 * appends the returned points to _complete_path while recording which mesh edge and triangles each
 * point lies on. Those edge maps feed the imprinting subclass, DrawnPolyline turns the accumulated
 * path into a LinearPath, and ResetVertices clears all of this state once the polyline is closed
 * or finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using GeodesicSearchInterop;
using GeodesicSearchInterop;

using Tri = System.Tuple<System.ValueTuple<int, int>, System.Collections.Generic.List<int>>;
using Edg = System.ValueTuple<int, int>;

namespace LORRAVIA
{
    // Need to translate entity piece to index for the polyline planner's reference
    public class GeodesicPolyline : PolylineBase, IPolyline
    {
        /// <summary>
        /// Geometry node whose vertex pieces may be picked. It is null when the polyline is built
        /// from raw triangle and vertex lists.
        /// </summary>
        private GeometryNode _node;

        #region mesh A* utility

        private GeodesicMesh _geodesic_engine;
        #endregion
        /// <summary>
        /// Vertex index that started the current path. It stays -1 until the first recorded step
        /// produces points.
        /// </summary>
        protected int initial_index = -1;


        /// <summary>
        /// Every geodesic point accepted so far, in order. This is the polyline that is drawn and
        /// imprinted.
        /// </summary>
        protected List<Point3D> _complete_path = new List<Point3D>();


        public GeodesicPolyline(IList<IndexTriangle> ts, IList<Point3D> vs,
            CADGuide guide) : base("Geodesic", "Geology", guide)
        {
            initialize(ts, vs);
        }

        public GeodesicPolyline(GeometryNode node, CADGuide guide) : base("Geodesic", "Geology", guide)
        {
            if (node?.Sub?.Mesh != null)
            {
                initialize(node.Sub.Mesh.Ts, node.Sub.Mesh.Vs, node);
            }
        }

        /// <summary>
        /// Returns the piece's RefID as a vertex index only when the piece is a vertex on this
        /// polyline's node. Any other piece, or null, gives -1.
        /// </summary>
        public int GetVertexIndexFromPiece(EntityPiece piece)
        {
            int vidx = -1;
            if (piece != null)
            {
                GeometryNode node = piece.ViewIndependentNode;
                if (piece.EntityLevel == EntityLevel.VERTEX &&
                    node == _node)
                {
                    vidx = piece.RefID;
                }
            }
            return vidx;
        }

        public void RunGeodesic(EntityPiece piece0, EntityPiece piece1)
        {
            int index0 = GetVertexIndexFromPiece(piece0);
            int index1 = GetVertexIndexFromPiece(piece1);
            RunGeodesic(index0, index1);
        }

        /// <summary>
        /// An index of -1 means a pick did not resolve to a vertex, so the engine is not run. Other
        /// values are passed to the engine as unsigned.
        /// </summary>
        public void RunGeodesic(int index0, int index1)
        {
            if (index0 != -1 &&
                    index1 != -1)
            {
                _geodesic_engine.runGeodesic((uint)index0, (uint)index1);
            }
        }

        /// <summary>
        /// Reads the engine's last result. Path coordinates arrive as a flat list of x, y, z
        /// values, and each path point comes with a mesh edge given as a vertex pair plus a list of
        /// triangle ids.
        /// </summary>
        public void OutputPolyline(out List<Point3D> output_vertices, out List<Tri> output_faces)
        {
            output_vertices = new List<Point3D>();
            List<double> querypath_out = new List<double>();
            List<Tuple<Tuple<int, int>, List<int>>> queryneighbor_out = new List<Tuple<Tuple<int, int>, List<int>>>();

            _geodesic_engine.copyOutput(querypath_out, queryneighbor_out);
            output_faces = queryneighbor_out.Select(face=> new Tri(new Edg(face.Item1.Item1, face.Item1.Item2), face.Item2)).ToList();
            // Each triple becomes one point, so 6 coordinates give two points. The loop assumes
            // the count is a multiple of three.
            for (int i = 0; i < querypath_out.Count; i += 3)
            {
                Point3D pt = new Point3D(querypath_out[i], querypath_out[i + 1], querypath_out[i + 2]);
                output_vertices.Add(pt);
            }
        }

        /// <summary>
        /// Maps each mesh edge crossed by the path to the triangles beside it. EdgeImprinted reads
        /// this map in reverse, from triangle to edges.
        /// </summary>
        protected EntityOperators.Map.MtoN<(int, int), int> _vv2mtid = new EntityOperators.Map.MtoN<(int, int), int>();
        /// <summary>
        /// Maps each crossed mesh edge to the path point that lies on it.
        /// </summary>
        protected EntityOperators.Map.MtoN<(int, int), Point3D> _vv2pt = new EntityOperators.Map.MtoN<(int, int), Point3D>();
        /// <summary>
        /// Vertex index of the last recorded pick, or -1 before the first one.
        /// </summary>
        protected int _previous_index = -1;
        protected int _current_index = -1;
        /// <summary>
        /// Extends the path to vertex current and returns only the newly appended points, or null
        /// when nothing was added. An index of -1, or the same index as last time, does nothing.
        /// </summary>
        public List<Point3D> CreateGeodesicPathToCurrentPoint(int current)
        {
            List<Point3D> new_pts = null;
            if (current != -1 &&
                    _previous_index != current)
            {
                // With no earlier vertex, the start point comes from the guide piece. If there is
                // no guide or no matching piece, nothing is returned and only _previous_index is
                // set below, so the next call draws the first segment from it.
                if (_previous_index == -1)
                {
                    var pt_former = point_at_vertex_index(ref _previous_index);
                    if (pt_former != null)
                    {
                        new_pts = new List<Point3D>();
                        new_pts.Add(pt_former);
                        _complete_path.Add(pt_former);
                    }
                }
                else
                {
                    // The engine runs from current back to the previous vertex. The loop below
                    // pairs queryneighbors[i] with querypts[i], so the two lists must line up.
                    RunGeodesic(current, _previous_index);
                    OutputPolyline(out var querypts, out var queryneighbors);
                    if (queryneighbors != null && queryneighbors.Count > 0 &&
                        querypts != null && querypts.Count > 0)
                    {
                        for (int i = 0; i < queryneighbors.Count; i++)
                        {
                            var edge_mtindex = queryneighbors[i];
                            var edge = edge_mtindex.Item1;
                            foreach (var mtid in edge_mtindex.Item2)
                            {
                                _vv2mtid.Add(edge, mtid);
                            }
                            _vv2pt.Add(edge, querypts[i]);
                        }
                        if (querypts.Count > 1)
                        {
                            new_pts = new List<Point3D>();
                            // The first point is skipped when it lies within
                            // CLOSE_POLYLINE_DISTANCE_THRESHOLD of the path's last point. This
                            // keeps the vertex shared by two segments from being stored twice.
                            if ((_complete_path.Count > 0 &&
                                _complete_path[_complete_path.Count - 1].DistanceTo(querypts[0])
                                     > CLOSE_POLYLINE_DISTANCE_THRESHOLD) ||
                                _complete_path.Count == 0)
                            {
                                new_pts.Add(querypts[0]);
                            }
                            for (int i = 1; i < querypts.Count; i++)
                            {
                                // Each later point is compared with the preceding query point, not
                                // the last kept point. A point is kept only when its gap to that
                                // neighbour exceeds the threshold.
                                if (Point3D.Distance(querypts[i - 1], querypts[i]) > CLOSE_POLYLINE_DISTANCE_THRESHOLD)
                                {
                                    new_pts.Add(querypts[i]);
                                }
                            }
                            if (new_pts.Any())
                            {
                                _complete_path.AddRange(new_pts);

                            }
                        }
                    }
                }
                // This is set even when no points were produced, so the next pick starts from this
                // vertex.
                _previous_index = current;
            }
            return new_pts;
        }


        /// <summary>
        /// Ts and Vs keep the lists as given, while the engine receives the cleaned mesh in
        /// serialized form. setMesh is called right after the engine is constructed, before any
        /// runGeodesic call.
        /// </summary>
        private void initialize(IList<IndexTriangle> ts, IList<Point3D> vs, GeometryNode node = null)
        {
            if (ts != null && vs != null)
            {
                Ts = ts;
                Vs = vs;
                MeshUtility.CleanMesh(vs, ts, out List<Point3D> clean_vs, out List<IndexTriangle> clean_ts, true);
                var serial_vs = clean_vs.Serialize();
                var serial_ts = clean_ts.Serialize();
                _geodesic_engine = new GeodesicMesh(serial_vs, serial_ts);
                _geodesic_engine.setMesh();
            }
            _node = node;
        }

        public Point3D updateCurrentIndexWithPointAtVertex()
        {
            return point_at_vertex_index(ref _current_index);
        }

        /// <summary>
        /// Writes the vertex index of the guide's current piece into vid, even when null is
        /// returned, so a non-vertex piece resets vid to -1. It returns null when the index is -1,
        /// when it is unchanged, or when the piece entity is not a Point.
        /// </summary>
        private Point3D point_at_vertex_index(ref int vid)
        {
            int old_vid = vid;
            var piece = _guide?.GuidePiece as EntityPiece;
            vid = GetVertexIndexFromPiece(piece);
            if (vid == -1 || vid == old_vid) return null;
            var pt = (piece?.Entity as devDept.Eyeshot.Entities.Point)?.Position?.Clone() as Point3D;
            return pt;
        }

        /// <summary>
        /// Builds a new LinearPath from _complete_path on every read. It returns null while the
        /// path is empty.
        /// </summary>
        public override Entity DrawnPolyline
        {
            get
            {
                LinearPath path = null;
                if (_complete_path != null && _complete_path.Count > 0)
                {
                    path = new LinearPath(_complete_path);
                    path.LineWeightMethod = colorMethodType.byLayer;
                    path.LineWeight = 10;
                }
                return path;
            }
        }
        public LinearPath GeodesicPath => DrawnPolyline as LinearPath;

        /// <summary>
        /// All new points except the last are recorded with false, and the last with true. The
        /// first time points are produced, initial_index takes _previous_index, which by then
        /// equals index.
        /// </summary>
        public void RecordVertex(int index)
        {
            List<Point3D> new_pts = CreateGeodesicPathToCurrentPoint(index);
            if (new_pts != null)
            {
                for (int i = 0; i < new_pts.Count - 1; i++)
                {
                    Point3D pt = new_pts[i];
                    RecordVertex(pt, false);
                }
                RecordVertex(new_pts.Last(), true);
                if (initial_index == -1)
                {
                    initial_index = _previous_index;
                }
            }
        }

        /// <summary>
        /// A length below CLOSE_POLYLINE_DISTANCE_THRESHOLD is treated as a closing gesture, and
        /// explicit_reset forces the same outcome. The return value tells whether the polyline was
        /// finished and cleared.
        /// </summary>
        public override bool ResetVertices(double length, bool explicit_reset = false)
        {
            bool ui_manipulation = length < CLOSE_POLYLINE_DISTANCE_THRESHOLD;
            if (length < CLOSE_POLYLINE_DISTANCE_THRESHOLD)
                Custom.UpdateCoordinates(Vertices.Last(), Vertices.First());

            bool close = ui_manipulation || explicit_reset;

            if (close)
            {
                // CREATE_NODE is raised for an open polyline of at least two vertices or a closed
                // one of at least three. Two vertices that close onto each other raise nothing.
                bool closed = close_and_update_polyline(ref Vertices);
                // have more than 2 vertices, or exactly 2 while closing polyline (first == last)
                if ((Vertices.Count > 2 && closed != false) ||
                    (Vertices.Count > 1 && !closed))
                    RaisePropertyChanged(CREATE_NODE);

                // After the node event, the picked vertices, the indices, the edge maps and the
                // path are all cleared, so the next polyline starts empty.
                clear_guide();
                Vertices.Clear();

                _previous_index = -1;
                _current_index = -1;
                initial_index = -1;

                _vv2mtid.ClearMap();
                _vv2pt.ClearMap();

                _complete_path.Clear();

                RaisePropertyChanged(DONE);
            }
            return close;
        }

        /// <summary>
        /// Undo and redo restore the saved state and raise UNDO_REDO. Other property names are
        /// ignored.
        /// </summary>
        public override void OnUndoRedoSync(object sender, PropertyChangedExtendedEventArgs args)
        {
            var action = args.NewValue as PreviewTemporaryGeometryAction;

            if (args.PropertyName == "UndoAction" ||
                args.PropertyName == "DoAction")
            {
                parse_undo_redo_data(action.UIData);
                RaisePropertyChanged(UNDO_REDO);
            }
        }

        public override List<object> UI_Pointer
        {
            get
            {
                // Each read rebuilds the undo data from the current state.
                generate_undo_redo_data();
                return ui_pointer;
            }
        }

        /// <summary>
        /// The order is fixed: vertices, complete path, previous index, current index.
        /// parse_undo_redo_data reads the same positions. The lists are added as references, not
        /// copies.
        /// </summary>
        private void generate_undo_redo_data()
        {
            if (ui_pointer == null) ui_pointer = new List<object>();
            ui_pointer.Clear();
            ui_pointer.Add(Vertices);
            ui_pointer.Add(_complete_path);
            ui_pointer.Add(_previous_index);
            ui_pointer.Add(_current_index);
        }

        private void parse_undo_redo_data(List<object> data)
        {
            // Only a four-item list is accepted. An item of the wrong type leaves its field
            // unchanged.
            if (data != null && data.Count == 4)
            {
                if (data[0] is List<Point3D>)
                {
                    Vertices.Clear();
                    Vertices.AddRange(data[0] as List<Point3D>);
                }
                if (data[1] is List<Point3D>)
                {
                    _complete_path.Clear();
                    _complete_path.AddRange(data[1] as List<Point3D>);
                }
                if (data[2] is int) _previous_index = (int)data[2];
                if (data[3] is int) _current_index = (int)data[3];
            }
        }

        public GeometryNode Node => _node;

        public IList<IndexTriangle> Ts { get; private set; }

        public IList<Point3D> Vs { get; private set; }
        public int InitialPoint => initial_index;

        public IReadOnlyList<Point3D> CompletePath => _complete_path;

        public int PreviousIndex => _previous_index;
        public int CurrentIndex => _current_index;
    }
}
