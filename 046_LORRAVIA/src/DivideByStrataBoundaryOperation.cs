/*
 * Picks strata surface leaves of the geometry graph as splitters, drops the inactive ones and
 * orders them, then runs a strata boundary divider over the expression volumes. Each piece whose
 * source is a strata surface gets that surface's property for every stage and is marked as
 * geology.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    public class DivideByStrataBoundaryOperation : DivideAllOperationNode
    {
        public DivideByStrataBoundaryOperation(string uid, string name, IEnumerable<IGraphGeometryNode> inactv_exps,
            IEnumerable<IGraphGeometryNode> inactv_spls, CAD3DGraph g, GeomProcArgs gpa = null,
            RFCBackgroundWorker bw = null) : base(uid, name, inactv_exps, inactv_spls, g, gpa, bw)
        {
        }

        protected override bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
        {
            // Only strata surfaces that have a mesh and are not external pieces qualify. A null
            // graph or a null leaf list gives null, and the method then returns false.
            igns = GeomGraph?.getVolumeLeaves()
                ?.Where(gn => gn is IStrataSurface && gn?.Sub?.Mesh != null && !CAD3DGraph.GetIsExternalPiece(gn));

            if (igns == null)
            {
                return false;
            }

            if (_inactiveSpls != null && _inactiveSpls.Any())
            {
                // Inactive splitters are matched by UID. Inactive entries with a null UID are
                // ignored, and candidates without a UID are dropped.
                var inactv_ids = new HashSet<string>(_inactiveSpls.Where(spl => spl?.UID != null).Select(spl => spl.UID));
                igns = igns.Where(gn => gn != null && gn.UID != null && !inactv_ids.Contains(gn.UID));
            }

            return orderSpls(igns, out igns);
        }

        protected override bool run(IEnumerable<IGraphGeometryNode> exps, IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            // A single expression volume gets a loose volume tolerance of 0.5. Null, zero or
            // several volumes get 0.001.
            exd = new StrataBoundaryDivider(_gpa, _bw)
            {
                VolumeDeltaTolerance = ((exps != null) && (exps.Count() == 1)) ? 0.5 : 0.001
            };

            return exd.Run(exps, spls, StrataBoundaryDivider.FindMaterialPerVolume, _inactiveExps,
                collapseVolumeParams());
        }

        /// <summary>
        /// Applies the same filter as getSpls but ignores inactive splitters. The result is false
        /// for a null graph.
        /// </summary>
        public static bool AnySplitter(CAD3DGraph g) =>
            g?.getVolumeLeaves()?.Where(gn => gn is IStrataSurface && gn?.Sub?.Mesh != null && !CAD3DGraph.GetIsExternalPiece(gn)).Any() == true;

        protected override void determineMaterialFromSource(GeometryNode gn, SourceGeomInfo src, Dictionary<Stage, int> s2id)
        {
            if (gn == null || !(src?.IGN is IStrataSurface) || src?.Prop == null || s2id == null)
            {
                return;
            }

            var prop = src.Prop;
            // The property is applied once per stage key; the int values of s2id are not read
            // here.
            foreach (var stg in s2id.Keys)
            {
                gn.ApplyProperty(stg, prop);
            }

            gn.Role = "Geology";
        }
    }
}
