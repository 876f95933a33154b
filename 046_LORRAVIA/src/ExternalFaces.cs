/*
 * Collects face-level EntityPiece items on the external geometry of a CAD3DGraph. The base class
 * guards against a missing external node and matches mesh triangles back to coloured boundary-map
 * faces by vertex index and by Ordered index triple. ExternalShellFaces takes a subclass-chosen
 * subset of the external shell's triangles, compacts their vertices, and maps them to faces of the
 * selected or all external leaves. ExternalFacesBySide chooses triangles closest to planes just
 * outside the shell's bounding box. SharedFaces starts from given face pieces and returns the
 * faces shared between their nodes and neighbouring volumes; failures set Log with a reason.
 */
using EntityOperators;
using static EntityOperators.MeshUtility;
using CMUtil;
using Eyeshot = devDept.Eyeshot;
using Entities = devDept.Eyeshot.Entities;
using Geometry = devDept.Geometry;
using DeswikEntities = Deswik.Entities.Cad;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class ExternalFacesBase
    {
        protected readonly CAD3DGraph _graph;

        protected ExternalFacesBase(CAD3DGraph graph)
        {
            _graph = graph;
        }

        /// <summary>
        /// Callers use this entry point and read Log when it returns false. Log is set only by the
        /// subclasses' own failure branches, so it can still hold an earlier message.
        /// </summary>
        public bool GetPieces(out IEnumerable<EntityPiece> pieces)
        {
            pieces = null;
            if (_graph?.External == null) return false;

            return getPieces(out pieces);
        }
        protected abstract bool getPieces(out IEnumerable<EntityPiece> pieces);
        public string Log { get; protected set; }

        /// <summary>
        /// Maps each triangle of mesh to the faces of gns whose coloured boundary triangles share
        /// its vertex points. The result is true only if at least one face piece was found.
        /// </summary>
        protected static bool getFacePiecesFromMesh(
            IEnumerable<GeometryNode> gns,
            Entities.Mesh mesh,
            out HashSet<EntityPiece> pieces
            )
        {
            pieces = null;
            if (mesh?.Triangles == null || mesh.Vertices == null) return false;

            /// prepare indexing
            /// [ missing points (to establish, e.g., MeshPiece associations) ]
            /// assumption: the right order of points are preserved in the
            /// Mesh => no need for reordering points to ensure their indices

            var map = FaceColouredBoundaryMap.Create(gns);
            if (map == null) return false;

            // CleanConcat yields merged triangles and points, plus a lookup from triangle index to
            // the face colour indices covering it.
            if (!map.CleanConcat(out var tris, out var pts, out var tri2mf)) return false;

            var ptris2mf = tris.Select((mt, index) => (mt, index)).ToDictionary(
                mt_index => mt_index.mt.Ordered(),
                mt_index => mt_index.index
                );
            // Input vertices are looked up by point value in this map, so a mesh vertex not
            // coinciding with a concatenated point drops its triangle.
            if (!pts.MapPointToIndex(out var it2pt)) return false;

            /// get the face pieces from the external face triangles of input mesh
            pieces = new HashSet<EntityPiece>();
            foreach (var itri in mesh.Triangles.WhereInstanced())
            {
                var tpts = itri.GetPoints(mesh.Vertices);
                // Triangles without exactly three points, or with any vertex missing from the map,
                // are skipped.
                if (tpts == null || tpts.Count != 3 ||
                    !it2pt.TryGetValue(tpts[0], out int a) ||
                    !it2pt.TryGetValue(tpts[1], out int b) ||
                    !it2pt.TryGetValue(tpts[2], out int c)
                    ) continue;

                var abc = Tri.Ordered(a, b, c);
                if (!ptris2mf.TryGetValue(abc, out int mt)) continue;
                if (!tri2mf.TryGetValue(mt, out var mfis)) continue;

                // One triangle may carry several face colours; each colour resolved to a (UID,
                // face id) and a known node yields one FACE piece.
                foreach (var mfi in mfis)
                {
                    if (!map.Colr2FID.TryGetValue(mfi, out var uid_fid) ||
                        !map.UID2IGN.TryGetValue(uid_fid.Item1, out var ign)
                        )
                        continue;

                    pieces.Add(new EntityPiece(ign, EntityLevel.FACE, uid_fid.Item2));
                }
            }
            return pieces.Any();
        }
    }

    /// <summary>
    /// Turns a subclass-selected set of external shell triangles into face pieces.
    /// </summary>
    public abstract class ExternalShellFaces : ExternalFacesBase
    {
        protected readonly IEnumerable<GeometryNode> _nodes;

        protected ExternalShellFaces(CAD3DGraph graph, IEnumerable<GeometryNode> nodes) : base(graph)
        {
            _nodes = nodes;
        }

        protected sealed override bool getPieces(out IEnumerable<EntityPiece> pieces)
        {
            pieces = null;

            /// external leaf nodes
            var external_leaf_nodes = _graph.getExternalGeometryLeaves().ToHashSet();
            if (external_leaf_nodes == null || !external_leaf_nodes.Any())
            {
                Log = "No external leaf nodes for processing";
                return false;
            }
            // When nodes are given, every one must be an external leaf; a single outsider fails
            // the whole call.
            if (_nodes != null && _nodes.Any() &&
                !_nodes.All(ign => external_leaf_nodes.Contains(ign))
                )
            {
                Log = "None of the selected nodes are external leaf nodes";
                return false;
            }

            /// external shell
            var shell = _graph.ExternalShell;
            if (shell == null)
            {
                Log = "Null external shell";
                return false;
            }

            /// indices of processing triangles
            if (!getTriangleIndices(shell, out var processing_regions))
            {
                Log = "Error getting the triangle indices for processing";
                return false;
            }
            // Keeps only the triangles at the indices chosen by the subclass.
            var tris = shell.Triangles.SubSet(processing_regions);

            /// selected triangles and their vertices
            if (!tris.FilterOutUnusedVertices(
                shell.Vertices,
                out var tris_filtered, out var pts_filtered,
                out var unreferenced_indices
                ))
            {
                Log = "Cannot filter out the unreferenced vertices";
                return false;
            }

            /// external faces
            var _gns = _nodes == null || !_nodes.Any() ? external_leaf_nodes : _nodes;
            if (getFacePiecesFromMesh(_gns, new Entities.Mesh(pts_filtered, tris_filtered), out var _pieces))
            {
                var __pieces = _pieces;
                pieces = __pieces;
                return pieces.Any();
            }
            return false;
        }

        protected abstract bool getTriangleIndices(
            Entities.Mesh mesh,
            out IEnumerable<int> triangle_indices);
    }

    public class ExternalFacesBySide : ExternalShellFaces
    {
        /// <summary>
        /// Passed to SurfaceClosestToPlane for each side; defaults to -1E-3.
        /// </summary>
        private readonly double _dotProductTolerance;

        /// <summary>
        /// Values combine as bit flags, e.g. TOP | BOTTOM = 0x0003.
        /// </summary>
        [Flags]
        public enum Side
        {
            NONE = 0x0000,
            TOP = 0x0001,
            BOTTOM = 0x0002,
            LEFT = 0x0004,
            RIGHT = 0x0008,
            FRONT = 0x0010,
            BACK = 0x0020
        }
        private readonly Side _sides_included;
        private readonly Side _sides_excluded;

        public ExternalFacesBySide(
            CAD3DGraph graph,
            IEnumerable<GeometryNode> nodes,
            Side sides_included,
            Side sides_excluded = Side.NONE,
            double tol = -1E-3
            ) : base(graph, nodes)
        {
            _dotProductTolerance = tol;
            _sides_included = sides_included;
            _sides_excluded = sides_excluded;
        }

        /// <summary>
        /// Union of the triangles on each included side, minus those on any excluded side. For
        /// example, included TOP | LEFT with excluded LEFT gives top triangles that are not also on
        /// the left side.
        /// </summary>
        protected sealed override bool getTriangleIndices(
            Entities.Mesh mesh,
            out IEnumerable<int> triangle_indices)
        {
            var include_indices = Enum.GetValues(typeof(Side)).OfType<Side>()
                .Where(side => side != Side.NONE).Where(side => _sides_included.HasFlag(side))
                .SelectMany(side => onSide(mesh, side));
            var exclude_indices = Enum.GetValues(typeof(Side)).OfType<Side>()
                .Where(side => side != Side.NONE).Where(side => _sides_excluded.HasFlag(side))
                .SelectMany(side => onSide(mesh, side));

            triangle_indices = include_indices.Except(exclude_indices).Distinct();
            return triangle_indices.Any();
        }

        #region plane
        /// <summary>
        /// Each plane lies one unit outside a bounding-box face, with its normal pointing into the
        /// box. For a box with z in [0,10], TOP is the plane z = 11 with normal −Z. LEFT, FRONT and
        /// TOP use the maximum x, y and z faces; RIGHT, BACK and BOTTOM use the minimum ones.
        /// </summary>
        private static Geometry.Plane get_plane(Entities.Mesh mesh, Side side)
        {
            Geometry.Plane get_plane_with_offset(Geometry.Point3D origin, Geometry.Vector3D direction)
            {
                return new Geometry.Plane(origin - direction, direction);
            }
            if (mesh?.BoxMin == null || mesh.BoxMax == null) return null;
            switch (side)
            {
                case Side.TOP:
                    return get_plane_with_offset(mesh.BoxMax, -1 * Geometry.Vector3D.AxisZ);
                case Side.BOTTOM:
                    return get_plane_with_offset(mesh.BoxMin, Geometry.Vector3D.AxisZ);
                case Side.LEFT:
                    return get_plane_with_offset(mesh.BoxMax, -1 * Geometry.Vector3D.AxisX);
                case Side.RIGHT:
                    return get_plane_with_offset(mesh.BoxMin, Geometry.Vector3D.AxisX);
                case Side.FRONT:
                    return get_plane_with_offset(mesh.BoxMax, -1 * Geometry.Vector3D.AxisY);
                case Side.BACK:
                    return get_plane_with_offset(mesh.BoxMin, Geometry.Vector3D.AxisY);
                default:
                    return null;
            }
        }

        private IEnumerable<int> onSide(Entities.Mesh mesh, Side side)
        {
            var plane = get_plane(mesh, side);
            var surface = new SurfaceClosestToPlane(mesh?.Triangles, mesh?.Vertices, plane, _dotProductTolerance);
            // A side whose surface lookup fails contributes no triangles instead of failing the
            // whole selection.
            if (!surface.GetTriangleIndices(out var side_indices)) return Enumerable.Empty<int>();

            return side_indices;
        }
        #endregion
    }

    /// <summary>
    /// Given face pieces, returns the faces that their nodes share with adjacent external volume
    /// leaves.
    /// </summary>
    public class SharedFaces : ExternalFacesBase
    {
        private readonly IEnumerable<EntityPiece> _pieces;

        public SharedFaces(
            CAD3DGraph graph,
            IEnumerable<EntityPiece> pieces
            ) : base(graph)
        {
            _pieces = pieces;
        }

        protected override bool getPieces(out IEnumerable<EntityPiece> pieces)
        {
            pieces = null;
            // Only FACE-level pieces whose node has a non-empty UID are used.
            var face_pieces = _pieces?.Where(piece => !string.IsNullOrEmpty(piece?.Node?.UID) && piece.EntityLevel == EntityLevel.FACE);
            if (face_pieces == null || !face_pieces.Any())
            {
                Log = "Invalid pieces";
                return false;
            }

            // FID2FIDs gives, for each (UID, face id) across all external volume leaves, the
            // adjacent (UID, face id) pairs.
            var map = FaceColouredBoundaryMap.Create(_graph.getExternalVolumeLeaves());
            if (map == null ||
                !map.CleanConcat(out var tris, out var pts, out var tri2ign) ||
                !map.FID2FIDs(tris, tri2ign, out var fid2fids)
                )
            {
                Log = "Cannot prepare the data needed for finding the shared faces";
                return false;
            }

            /// pairs of (selected node, adjacent node)
            var uid_pairs = new HashSet<(string, string)>();
            // Records the node pairs (selected UID, neighbour UID) for each face adjacent to a
            // selected face; pieces whose node is not in the map are ignored.
            foreach (var piece in face_pieces.Where(piece => map.UID2IGN.ContainsKey(piece.Node.UID)))
            {
                if (!fid2fids.TryGetValue((piece.Node.UID, piece.RefID), out var adjs)) continue;

                foreach (var adj in adjs)
                {
                    uid_pairs.Add((piece.Node.UID, adj.Item1));
                }
            }

            var pieces_shared = new HashSet<EntityPiece>();
            // Emits faces of the selected node touching each recorded neighbour, plus faces of
            // that neighbour touching the selected node.
            foreach (var kv in fid2fids)
            {
                foreach (var adj in kv.Value)
                {
                    // Pairs are matched in either order, and the match is by node, not by the
                    // originally selected face. If A's face 3 touches B's face 7, then every face
                    // of A adjacent to any face of B, and every face of B adjacent to any face of
                    // A, is emitted.
                    if ((uid_pairs.Contains((kv.Key.Item1, adj.Item1)) ||
                         uid_pairs.Contains((adj.Item1, kv.Key.Item1))) &&
                        map.UID2IGN.TryGetValue(kv.Key.Item1, out var ign))
                    {
                        pieces_shared.Add(new EntityPiece(ign, EntityLevel.FACE, kv.Key.Item2));
                    }
                }
            }
            // True only if at least one shared face was found.
            pieces = pieces_shared;
            return pieces.Any();
        }
    }
}
