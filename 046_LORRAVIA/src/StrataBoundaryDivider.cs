using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using CM2Util;
using devDept.Eyeshot.Entities;
using IGL_Interop;
using IGLUtil;

namespace LORRAVIA
{
    /// <summary>
    /// Picks a material for each divided volume piece from the strata surfaces, using winding
    /// numbers to tell which side of a surface the piece lies on.
    /// </summary>
    public class StrataBoundaryDivider : GeometryDivider
    {   
        public StrataBoundaryDivider(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(gpa, bw) { }

        protected override bool procPersistentSurface(CM2Base v, Point3D offset = null)
        {
            return true;
        }

        protected override bool validateByNumberOfDividePieces()
        {
            return _dinfo?.D2Vol != null && _dinfo.D2Vol.Count > 0;
        }

        /// <summary>
        /// Tries four sources in order for each piece: an intersected strata surface, the nearest
        /// strata surface, the piece's first non-surface colour, then the first ESN. Returns false
        /// when nothing was assigned to any piece.
        /// </summary>
        public static bool FindMaterialPerVolume(ColouredBoundaryMap map, Domain.Info di, 
            out Dictionary<int, SourceGeomInfo> d2src, 
            Misc.UpdateProgressCallBack pcb = null)
        {
            d2src = null;
            if (Misc.Abort(pcb, 0, "Assigning material properties to volume pieces...")) return false;
            if (map == null || map.ESNs == null || map.ESNColrs == null || map.SplColrs == null ||
                map.Colr2IGN == null || map.IGN2Mesh == null || (di == null || di.D2Bs == null)) return false;

            // create the WindingNumberBases for all strataSurfaces
            // (the key is the UID of the strata surface and value is its WN)
            var entries = from ign in map.Spls
                          where ign is IStrataSurface && ign.Sub?.Mesh != null
                          select Tuple.Create(ign.Sub.Mesh.Input, ign.UID);
            const WindingNumberBase.Topology top = WindingNumberBase.Topology.Open;
            if (!IGLUtil.WindingNumberBaseExtension.UID2WN<FastWindingNumber>(entries, out EntityOperators.Map.KeyedList<string, WindingNumberBase> uid2wns, top))
            {
                return false;
            }

            d2src = new Dictionary<int, SourceGeomInfo>(); int j = 0;
            foreach (var kv in di.D2Bs)
            {
                var v = kv.Value; if (v == null) continue;
                // Progress is counted over all entries, so a null value still takes a slot in the
                // count but never advances j.
                if (pcb != null) pcb(j++ * 100 / di.D2Bs.Count);
                IGraphGeometryNode src = null; PropertyData prop = null;
                Side side = Side.Unknown;

                // (1) Assign the material of the StrataSurfaceNode from which this outline is extruded
                bool found = getMaterialFromIntersectedSurface(uid2wns, di, kv.Key, map, out src, out side);
                // A later step runs only while src is still null, so an earlier match always wins.
                if (found)
                {
                    prop = getMaterial(src as IStrataSurface, side);
                }

                // (2) Assign the material of the StrataSurfaceNode with the side that this outline is on
                if (src == null)
                {
                    found = getSideOfNearestStrataSurface(uid2wns, di, kv.Key, map, out src, out var sideCache);
                    if (found)
                    {
                        prop = getMaterial(src as IStrataSurface, sideCache);
                    }
                }

                // (3) Find the first colour in v.Colr2GlobalMTs that is not in map.SplColrs and use the corresponding ESN or SGLN...
                if (src == null && v.Colr2GlobalMTs != null)
                {
                    // The colours of strata surfaces are excluded here, so this step can only
                    // resolve to a source that is not a strata surface.
                    map.FindSource(di, kv.Key, v.Colr2GlobalMTs.Keys.Except(map.SplColrs), out src, pcb);
                }

                // (4) Finally, assign the first ESN to all of the outlines
                if (src == null && map.ESNs != null && map.ESNs.Count > 0) 
                {
                    // Only src is set in this fallback, so prop stays null.
                    src = map.ESNs.First();
                }

                if (src != null)
                {
                    // Keyed by the boundary's own ID, not the dictionary key; two boundaries with
                    // the same ID would make Add throw.
                    d2src.Add(v.ID, new SourceGeomInfo(src, prop)); 
                }
            }
            return d2src.Count > 0;
        }

        /// <summary>
        /// Prefers the material on the matching side and falls back to the other side when that one
        /// is null. Any side that is not Positive is treated as negative.
        /// </summary>
        protected static PropertyData getMaterial(IStrataSurface gn, Side side)
        {
            if (gn == null || (side == Side.Unknown)) return null;
            PropertyData prop = side != Side.Positive ? gn.MaterialNegative ?? gn.MaterialPositive : gn.MaterialPositive ?? gn.MaterialNegative;
            return prop;
        }

        /// <summary>
        /// Tests only colours that belong to a strata surface with winding number bases. Returns on
        /// the first basis that gives a side, so the order of Colr2GlobalMTs decides ties.
        /// </summary>
        protected static bool getMaterialFromIntersectedSurface(EntityOperators.Map.KeyedList<string, WindingNumberBase> uid2wns, Domain.Info di, int id, ColouredBoundaryMap map, out IGraphGeometryNode ign, out Side side)
        {
            ign = null; side = Side.Unknown;
            if (uid2wns == null || map == null) return false;

            // (1) Assign the material of the strata surface from which this outline is extruded 
            //     (that's why we perform QueryData on the MIDDLE of the patch)
            var v = !(di?.Pts == null) ? di.D2Bs.TryGetValue(id, out Boundary bd) ? bd : null : null;
            var vol_mtsLOCAL_Colr2GMT = v?.Colr2GlobalMTs;
            if (vol_mtsLOCAL_Colr2GMT == null || !vol_mtsLOCAL_Colr2GMT.Any()) return false;
            foreach (var kv in vol_mtsLOCAL_Colr2GMT)
            {
                if (!map.Colr2IGN.TryGetValue(kv.Key, out var gn)) continue;
                if (!(gn is IStrataSurface) || string.IsNullOrEmpty(gn.UID) || !uid2wns.TryGetValue(gn.UID, out var wns))
                {
                    continue;
                }

                foreach (var wn in wns) // for each winding number basis of the given strata surface...
                {
                    side = getSideOfStrataSurface(wn, kv.Value, v.MT2OV);
                    if (side != Side.Unknown)
                    {
                        ign = gn; return ign != null;
                    }
                }
            }

            return false;
            // we look for surfaces that have 'this' colour in their meshes. When finded,
            // we simply look at whether the colour is onthe +ve side of the intersected mesh
            // or onthe -ve side.
            Side getSideOfStrataSurface(WindingNumberBase wn, IList<IndexTriangle> vol_mts, Dictionary<IndexTriangle, int> mt2ov)
            {
                Side result = Side.Unknown;
                if (wn == null || vol_mts == null || mt2ov == null) return result;
                foreach (var vol_mt in vol_mts)
                {
                    if (!mt2ov.TryGetValue(vol_mt, out int ov)) continue;
                    if (!di.Pts.IsValidIndex(vol_mt.V1, vol_mt.V2, vol_mt.V3, ov)) continue;
                    // The query point is the average of the triangle's three corners and its
                    // opposite vertex ov. That places it inside the adjoining tetrahedron rather
                    // than on the surface, where the winding number would be ambiguous.
                    Point3D pt = di.Pts.SubSet(vol_mt.V1, vol_mt.V2, vol_mt.V3, ov).Average();
                    if (pt == null) continue;
                    if (!wn.Run(pt)) continue;
                    // Only the sign of the first winding number is used. Zero counts as Negative.
                    return result = wn.WindingNumbers.First() > 0 ? Side.Positive : Side.Negative;
                }
                return result;
            }
        }

        /// <summary>
        /// Queries every strata surface with the centroids of this piece's tetrahedra. It keeps the
        /// surface whose mean winding number has the largest magnitude and takes its sign as the
        /// side.
        /// </summary>
        protected static bool getSideOfNearestStrataSurface(EntityOperators.Map.KeyedList<string, WindingNumberBase> uid2wns, Domain.Info di, int id, ColouredBoundaryMap map, out IGraphGeometryNode ign, out Side side)
        {
            // (2) Assign the material of the strata surface that's nearest and on the side of this outline
            ign = null; side = Side.Unknown;
            if (uid2wns == null || 
                (di?.Pts == null || di.DomToTets == null) ||
                !di.DomToTets.TryGetValue(id, out var tets) || 
                map == null) return false;

            // create query data
            var qpts = tets.Where(tet => (di.Pts.IsValidIndex(tet.Item1, tet.Item2, tet.Item3, tet.Item4)))
                           .Select(tet => di.Pts.SubSet(tet.Item1, tet.Item2, tet.Item3, tet.Item4).Average())
                           .WhereInstanced().ToArray(); // avoids multiple enumerations
            if (!IGLUtil.WindingNumberBaseExtension.CreateQueryData(qpts, out QueryDataInterop qd)) return false;

            // run queries for all wns
            double d2wn = double.MinValue;
            foreach (var kv in uid2wns.Where(kv => kv.Value != null))
            {
                foreach (var wn in kv.Value.WhereInstanced())
                {
                    if (!wn.Run(qd)) continue;
                    double avgWN = wn.WindingNumbers.Average();
                    // A surface whose UID has no graph node is skipped without raising the best
                    // value.
                    if (Math.Abs(avgWN) <= d2wn || !map.UID2IGN.TryGetValue(kv.Key, out var gn)) continue;
                    d2wn = Math.Abs(avgWN);
                    ign = gn; side = avgWN > 0 ? Side.Positive : Side.Negative;
                }
            }
            return ign != null && side != Side.Unknown;
        }

        protected enum Side { Unknown, Positive, Negative }
    }
}
