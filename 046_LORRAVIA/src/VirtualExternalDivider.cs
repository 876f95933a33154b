/*
 * Encloses the input geometry in a large cube, the virtual external, divides it with the inputs
 * through the GeometryDivider base run, then removes the divided piece that came from the cube.
 * Run builds the cube from the combined bounds of the input and split nodes and stores it in
 * _virtualExternal. It prepends the cube to the inputs for base.Run and calls postRun only if that
 * succeeds. postRun and defineROI both read _virtualExternal and ColouredBoundaryMap, so they
 * depend on Run having built the cube first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using CM2Interop;
using CM2Util;



namespace LORRAVIA
{
    /// <summary>
    /// Does divide geometry but then attempts a final step to take out the virtual 'external' piece
    /// This assumes that the given shells are one watertight region, that will be carved out.
    /// </summary>
    public class VirtualExternalDivider : GeometryDivider
    {
        /// <summary>
        /// Read only by postRun; when false, the piece made from the cube stays in the divided
        /// output.
        /// </summary>
        public bool ExcludeVirtualExternal = true;
        protected CAD3DGraph _g;
        /// <summary>
        /// Set during Run by setVirtualExternalGeometry; read by Run's input list, postRun and
        /// defineROI.
        /// </summary>
        protected GeometryNode _virtualExternal;

        public const double DefaultVirtualExtentScalar = 5;

        public VirtualExternalDivider(CAD3DGraph g, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(gpa, bw)
        {
            _g = g;
        }


        public override bool Run(IEnumerable<IGraphGeometryNode> igns, IEnumerable<IGraphGeometryNode> spls, FindSource find_source = null, IEnumerable<IGraphGeometryNode> not_roi = null, params Tuple<VolumeCollapsingMethods.GetPivotDelegate, object>[] pivot_params)
        {
            // Both lists feed the extent, so the cube encloses the split nodes as well as the
            // inputs. Null lists or a failed build return before any division.
            if (igns == null || spls == null || !getVirtualExternal(igns.Concat(spls)))
                return false;

            // The cube is placed ahead of igns. Because && short-circuits, postRun runs only when
            // base.Run returns true.
            return base.Run(_virtualExternal.GetEnumerable().Concat<IGraphGeometryNode>(igns), spls, find_source, not_roi, pivot_params) && postRun();
        }
        #region Tasks

        #region Iterables
        /// <summary>
        /// Uses ColouredBoundaryMap.IGN2Colr to get the cube's colours. For each _p2m entry with a
        /// colour map, it inverts that map to colour-to-index sets and gathers the triangles that
        /// carry any cube colour. The first entry whose gathered triangles form a closed set is
        /// removed.
        /// </summary>
        protected virtual bool postRun()
        {
            if (!ExcludeVirtualExternal)  // you don't want to remove it by any chance, say you want to use it for ROI
                return true;
            
            if (_p2m == null)
                return false;

            HashSet<Int32> to_remove_colr;
            if (ColouredBoundaryMap?.IGN2Colr == null || !ColouredBoundaryMap.IGN2Colr.TryGetValue(_virtualExternal, out to_remove_colr))
                return false;

            // Stays -1 when no entry qualifies; the result is then whatever removing key -1
            // returns.
            Int32 key = -1;
            foreach (var kv in _p2m.Where(kv => kv.Value?.Idx2Colr != null).ToArray())
            {
                var im = kv.Value.Idx2Colr.InverseMap();
                var lst = new List<Int32>();
                foreach (var colr in to_remove_colr)
                {
                    HashSet<Int32> hs; 
                    if (im != null && im.TryGetValue(colr, out hs))                    
                        lst.AddRange(hs);                    
                }

                if (!lst.Any())
                    continue;

                var ts = kv.Value.Triangles?.SubSet(lst.Distinct());
                // A partial or open set of cube-coloured triangles is skipped.
                if (!ts.IsClosed())
                    continue;

                key = kv.Key;
                break;
            }

            return _p2m.Remove(key);
        }

        /// <summary>
        /// With no not_roi, or none of those nodes among the map's non-persistent surfaces, this
        /// succeeds and leaves roi null. Otherwise each chosen surface has its triangle vertex
        /// order reversed, which flips its orientation, and is merged with the cube mesh. The
        /// merged triangles are then passed through FindSkin, and their unused vertices are
        /// filtered out before the Shell is built with the map's ESN colours.
        /// </summary>
        protected override bool defineROI(out Shell roi, IEnumerable<IGraphGeometryNode> not_roi = null)
        {
            roi = null;
            if (not_roi == null || !not_roi.Any())
                return true;

            var virtual_mesh = _virtualExternal?.Sub?.Mesh?.Input;
            // A missing cube mesh or boundary map is a failure, not an empty region.
            if (virtual_mesh == null || ColouredBoundaryMap?.ESNs == null)
                return false;

            var roi_igns = ColouredBoundaryMap.ESNs.Where(ign => ign != null && !(ign is IPersistentSurface)).Intersect(not_roi == null ? Enumerable.Empty<IGraphGeometryNode>() : not_roi); // only surfaces included in RoI
            if (!roi_igns.Any())
                return true;

            List<IndexTriangle> ts, _ts;
            List<Point3D> vs;
            
            if (!Boundary.Merge(roi_igns.Select(ign => ColouredBoundaryMap.GetMesh(ign)).Where(m => m != null).Select(m => new Mesh(m.Vertices, m.Triangles.Select(mt => new IndexTriangle(mt.V3, mt.V2, mt.V1)).ToArray())).Concat(virtual_mesh.GetEnumerable()), out ts, out vs, false))
                return false;

            List<IndexTriangle> _om;
            List<Point3D> _vs;
            int[] _idx;

            if (!MeshUtility.Tri.FindSkin(ts, out _ts) || !Filter.FilterOutUnusedVertices(_ts, vs, out _om, out _vs, out _idx))
                return false;

            roi = new Shell() { Mesh = new Mesh(_vs, _om), Colrs = ColouredBoundaryMap.ESNColrs };

            return roi != null;
        }
        #endregion

        #region Create Virtual External

        /// <summary>
        /// Scalars below 1 are refused, so the cube's half-size is never smaller than any
        /// half-extent of the input bounds.
        /// </summary>
        protected virtual bool getVirtualExternal(IEnumerable<IGraphGeometryNode> igns, double scalar = DefaultVirtualExtentScalar)
        {
            if (_g == null || scalar < 1)
                return false;

            Mesh virtual_mesh;
            if (!CreateVirtualExternalMesh(igns, out virtual_mesh, scalar: scalar))
                return false;

            return setVirtualExternalGeometry(virtual_mesh);
        }

        /// <summary>
        /// When m is not closed, this fails and leaves _virtualExternal null.
        /// </summary>
        protected bool setVirtualExternalGeometry(Mesh m)
        {
            return CreateVirtualExternalGeometryNode(_g, m, out _virtualExternal);
        }

        protected override bool validateByDividedVolume(double tol = 1E-3)
        {
            // don't do the 'external' volume test with this run. 
            return true;
        }

        /// <summary>
        /// Rejects m unless its triangles are closed. The node gets a fresh GUID, the name "Virtual
        /// External", m as its clean entity and the role "Geology".
        /// </summary>
        public static bool CreateVirtualExternalGeometryNode(CAD3DGraph g, Mesh m, out GeometryNode gn)
        {
            gn = null;
            if (!(m?.Triangles).IsClosed())
                return false;
            
            gn = new VirtualExtent(Guid.NewGuid().ToString(), "Virtual External", null, m, g, true, false) { Role = "Geology" };

            return gn != null;
        }

        public static bool CreateVirtualExternalMesh(IEnumerable<IGraphGeometryNode> igns, out Mesh m, IEnumerable<IGraphGeometryNode> pieces_to_carve_out = null, double scalar = DefaultVirtualExtentScalar)
        {
            m = null;
            Point3D min, max;
            if (!GetExtent(igns, out min, out max, scalar))
                return false;

            return CreateVirtualExternalMesh(min, max, out m, pieces_to_carve_out);
        }

        /// <summary>
        /// Builds the box from min and max with Custom.CustomBox. When pieces_to_carve_out is
        /// given, the box and each piece with a mesh get per-triangle colours from
        /// Misc.IdxToColour. FastUnion then fuses them into one mesh, which replaces the plain box.
        /// </summary>
        public static bool CreateVirtualExternalMesh(Point3D min, Point3D max, out Mesh m, IEnumerable<IGraphGeometryNode> pieces_to_carve_out = null)
        {
            m = null;
            if (min == null || max == null)
                return false;

            m = Custom.CustomBox(min, max);
            if (m == null)
                return false;

            if (pieces_to_carve_out != null)
            {
               var cli = ColouredMesh.Create(m.Triangles, m.Vertices, Misc.IdxToColour(m.Triangles.Length)).GetEnumerable();

                ColouredMesh d;
                if (!CM2Util.Boolean.Conformal.FastUnion(pieces_to_carve_out.Where(ign => ign?.Sub?.Mesh != null).Select(ign => ColouredMesh.Create(ign.Sub.Mesh.Ts, ign.Sub.Mesh.Vs, Misc.IdxToColour(ign.Sub.Mesh.Ts.Count))).Concat(cli), out d, null))
                    return false;

                m = d;
            }

            return m != null;
        }

        /// <summary>
        /// Produces a cube centred on the bounding box of all instanced nodes with meshes. Its
        /// half-size is the largest half-extent times scalar, but no less than tol. Example: bounds
        /// (0,0,0)-(10,4,2) with scalar 5 give centre (5,2,1) and half-vector (25,10,5). The
        /// half-size is 25, so the cube runs from (-20,-23,-24) to (30,27,26).
        /// </summary>
        public static bool GetExtent(IEnumerable<IGraphGeometryNode> igns, out Point3D min, out Point3D max, double scalar = DefaultVirtualExtentScalar, double tol = 1)
        {
            min = null;
            max = null;

            if (igns == null || !igns.Any())
                return false;

            var ends = new List<Point3D>();
            // Each mesh adds only its two box corners, so the box of all corners spans every mesh.
            // Nodes without vertices or a box are skipped.
            foreach (var m in igns.WhereInstanced().Select(ign => ign.Sub?.Mesh?.Vs))
            {
                if (m == null || !m.Any())
                    continue;

                Point3D lmn, lmx;
                Utility.BoundingBox(m, out lmn, out lmx);
                if (lmn == null || lmx == null)
                    continue;

                ends.AddRange(new[] { lmn, lmx });
            }

            if (!ends.Any())
                return false;

            Utility.BoundingBox(ends, out min, out max);
            bool b = (min != null && max != null);

            if (b)
            {
                var m = (min + max) / 2;
                var v = new Vector3D(min, max) / 2 * scalar;
                var x = Math.Abs(v.X);
                var y = Math.Abs(v.Y);
                var z = Math.Abs(v.Z);
                // The nested conditional picks the largest of the three components.
                var d = x < y ? y < z ? z : y : x < z ? z : x;
                // A single point still yields a cube of half-size tol, which is 1 by default.
                d = d < tol ? tol : d;

                v.X = d;
                v.Y = d;
                v.Z = d;

                min = m - v;
                max = m + v;
            }

            return b;
        }
        #endregion

        #region Sanity Checks
        /// <summary>
        /// True only for the nested VirtualExtent type, which CreateVirtualExternalGeometryNode
        /// creates.
        /// </summary>
        public static bool IsGeomVirtualExternal(IGraphGeometryNode ign)
        {
            return ign is VirtualExtent;
        }
        #endregion
        #endregion

        #region Nested Types
        /// <summary>
        /// Marker subclass that lets the cube's node be recognised by type; it passes a null label
        /// to the base.
        /// </summary>
        protected class VirtualExtent : PrimitiveGeomNode
        {
            public VirtualExtent(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater,
                    PrimitiveParameters parameters = null)
            : base(uid, name, origEnt, cleanEnt, null, graph, requiresSubEntities, initializeLater, parameters)
            {

            }
        }
        #endregion
    }
}
