/*
 * Maps geometry graph nodes to integer colours and merges their per-colour meshes into one indexed
 * triangle set, with a table giving each triangle's colour. Colours come from the lazily built
 * Colr2IGN, which numbers the non-null nodes of OrderedIGNs from zero and caches the result.
 * Concat and Connected both resolve colours through that table. Instances come only from the
 * Create factories, which return null instead of constructing when the node input is null or
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using CM2Util;

namespace LORRAVIA
{
    /// <remarks>
    /// Example:  ColouredBoundaryMap cbm = new ColouredBoundaryMap(new IGraphGeometryNode[]{}, new string[]{})
    /// </remarks>
    public class GeometryBoundaryMap : ColouredBoundaryMap
    {
        #region cstr

        /// <summary>
        /// This map IGraphGeometryNode to coloured boundary
        /// </summary>
        protected GeometryBoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns,
                                      IEnumerable<string> priority = null) :
            base(esn_igns, priority)
        { }
        /// <summary>
        /// Takes a second node set alongside the first and hands both to the base class unchanged.
        /// </summary>
        protected GeometryBoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<IGraphGeometryNode> spl_igns,
            IEnumerable<string> priority = null) : base(esn_igns, spl_igns, priority) { }

        public static GeometryBoundaryMap Create(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<string> priority = null)
        {
            // A null or empty node set yields null rather than an empty map, so callers must check
            // the result.
            if (esn_igns == null || !esn_igns.Any()) return null;
            return new GeometryBoundaryMap(esn_igns, priority);
        }

        public static GeometryBoundaryMap Create(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<IGraphGeometryNode> spl_igns, IEnumerable<string> priority = null)
        {
            // Both sets must be non-empty; if either is null or empty, no map is created.
            if (esn_igns == null || !esn_igns.Any() || spl_igns == null || !spl_igns.Any()) return null;
            return new GeometryBoundaryMap(esn_igns, spl_igns, priority);
        }
        #endregion

        #region methods
        public override bool Concat(out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr)
        {
            cmts = null;
            cpts = null;
            idx2colr = null;
            // The outputs stay null and false is returned when either colour table is unavailable.
            if (Colr2IGN == null || Colr2Mesh == null) return false;

            cmts = new List<IndexTriangle>();
            cpts = new List<Point3D>();
            idx2colr = new KeyedHashset<int, int>();
            foreach (var colr_ign in Colr2IGN)
            {
                // Colours whose node is null, or that have no mesh, are skipped, so none of their
                // triangles appear in the output.
                if (colr_ign.Value != null && Colr2Mesh.TryGetValue(colr_ign.Key, out var mesh))
                {
                    var triangles = mesh.Triangles;
                    var vertices = mesh.Vertices;
                    if (triangles != null && vertices != null) // non-empty mesh?
                    {
                        // The offsets are taken before appending. Each vertex index is shifted by
                        // the number of points already gathered, so after 10 earlier points a
                        // triangle that refers to its local vertex 0 is rewritten to index 10.
                        int tri_offset = cmts.Count;
                        int pt_offset = cpts.Count;
                        cmts.AddRange(triangles.Select(mt => new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));
                        cpts.AddRange(vertices);

                        // build map for triangle_index to colour index map
                        for (int i = 0; i < triangles.Length; i++)
                        {
                            // Each triangle of this mesh is keyed by its global position
                            // (tri_offset plus its local index) to the current colour.
                            idx2colr.Add(i + tri_offset, colr_ign.Key);
                        }
                    }
                }
            }

            // Success needs at least one triangle and one point, and every triangle must have
            // received a colour entry.
            return cmts.Count > 0 && cpts.Count > 0 && idx2colr.Keys.Count == cmts.Count;
        }

        public override IReadOnlyDictionary<int, IGraphGeometryNode> Colr2IGN
        {
            get
            {
                // The table is built once and cached, so later changes to OrderedIGNs are not
                // reflected in it.
                if (_colr2ign != null) return _colr2ign;
                var igns = OrderedIGNs;
                if (igns == null) return null;
                _colr2ign = new Dictionary<int, IGraphGeometryNode>();
                var c = 0;
                foreach(var ign in igns)
                {
                    // Null nodes are skipped without using up a colour number, so colours stay
                    // dense: nodes [A, null, B] get colours 0 and 1.
                    if (ign == null) continue;
                    _colr2ign.Add(c, ign);
                    c++;
                }
                return _colr2ign;
            }
        }
        Dictionary<int, IGraphGeometryNode> _colr2ign;

        public override bool Connected(Boundary.Adjacency adjacency, out KeyedHashset<IGraphGeometryNode, IGraphGeometryNode> ign2igns)
        {
            ign2igns = null;
            // The base overload supplies colour-to-colours adjacency, which is then translated
            // through Colr2IGN.
            if (!Connected(adjacency, out KeyedHashset<int, int> colr2colrs)) return false;

            ign2igns = new KeyedHashset<IGraphGeometryNode, IGraphGeometryNode>();
            // Colours with no neighbours are dropped, and any neighbour colour that has no node is
            // ignored.
            foreach (var kv in colr2colrs.Where(kv => kv.Value != null && kv.Value.Count > 0))
            {
                if (Colr2IGN.TryGetValue(kv.Key, out var ign) && ign != null)
                {
                    foreach (var i in kv.Value)
                    {
                        if (Colr2IGN.TryGetValue(i, out var igni) && igni != null) ign2igns.Add(ign, igni);
                    }
                }
            }
            // This is false when no pair survived the translation, even if the colour adjacency
            // succeeded.
            return ign2igns != null && ign2igns.Count > 0;
        }

        #endregion
    }
}
