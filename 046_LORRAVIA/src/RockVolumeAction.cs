/*
 * Crops volume geometry against a single cropper mesh through the generic divide-all machinery.
 * CropExternalOperation supplies the cropper as the splitter, runs an ExternalCropper with it,
 * optionally drops the pieces attributed to the cropper, and provides the callback that assigns a
 * source surface to each resulting domain. ExternalCropper builds its region of interest and
 * face-coloured boundary map from the splitters and accepts every result in its validation
 * overrides. CropExternalAction refreshes the geometry arguments and asks the graph to create the
 * operation.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using EntityOperators;
using static EntityOperators.MeshUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class CropExternalOperation : DivideAllOperationNode
    {
        GeometryNode _cropper;
        bool _keep_pieces_outside_external;
        public CropExternalOperation(GeometryNode cropper,
            bool keep_pieces_outside_external,
            string uid,
            string name,
            CAD3DGraph g,
            GeomProcArgs gpa = null,
            RFCBackgroundWorker bw = null) : base(uid, name, null, null, g, gpa, bw)
        {
            _cropper = cropper;
            _keep_pieces_outside_external = keep_pieces_outside_external;
        }

        /// <summary>
        /// The cropper is accepted only when it is a mesh whose triangles FindDisjoint reports as
        /// exactly one group; otherwise there are no splitters and this returns false.
        /// </summary>
        protected override bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
        {
            igns = null;
            if ((_cropper?.CleanEntity as Mesh)?.Triangles.FindDisjoint(out var conns) != true || conns.Count != 1)
            {
                return false;
            }
            igns = _cropper?.GetEnumerable();
            return igns != null;
        }
        protected override bool run(IEnumerable<IGraphGeometryNode> exps, IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            // Tolerance is 0.5 when exactly one geometry node is cropped, and 0.001 otherwise,
            // including when exps is null.
            exd = new ExternalCropper(_gpa, _bw){VolumeDeltaTolerance = exps != null && exps.Count() == 1 ? 0.5 : 0.001};
            // find_source_geometry is passed as the callback that maps each domain to its source
            // geometry.
            bool ks = exd.Run(exps, spls, find_source_geometry, _inactiveExps, collapseVolumeParams());
            // When outside pieces are not kept, a failed removal makes run return false even
            // though exd has already been created.
            if(!_keep_pieces_outside_external)
                ks &= exd.RemovePieces(new HashSet<IGraphGeometryNode>() { _cropper });
            return ks;
        }
        /// <summary>
        /// Fills d2src with one entry per domain that gets a surface; returns false on abort, on
        /// missing map data or when no domain could be assigned.
        /// </summary>
        public bool find_source_geometry(ColouredBoundaryMap map, Domain.Info di, out Dictionary<int, SourceGeomInfo> d2src, Misc.UpdateProgressCallBack pcb = null)
        {
            d2src = null;

            if (Misc.Abort(pcb, 0, "Assigning material properties to volume pieces..."))
                return false;

            // On these early exits d2src stays null.
            if (map?.ESNs == null || map.ESNColrs == null || map.SplColrs == null || map.Colr2IGN == null || di?.D2Bs == null)
                return false;

            d2src = new Dictionary<int, SourceGeomInfo>();

            var hdd = 0;
            foreach (var a in di.D2Bs)
            {
                // Null domain entries are skipped before the progress counter advances, so the
                // progress reported can lag the true position.
                var b = a.Value;
                if (b == null)
                    continue;

                //estimated progress
                if (pcb != null)
                    pcb(hdd++ * 100 / di.D2Bs.Count, null);

                IGraphGeometryNode surface = null;
                PropertyData properties = null;
                IReadOnlyList<KeyValuePair<Stage, PropertyData>> buildProperties = null;

                // The source lookup ignores splitter colours; if FindSource gives nothing, the
                // cropper itself becomes the source.
                if (b.Colr2GlobalMTs?.Keys is IEnumerable<int> cs)
                {
                    map.FindSource(di, a.Key, cs.Except(map.SplColrs), out surface, pcb);

                    surface = surface ?? _cropper;
                }

                // Domains without a colour map fall back to the first external node, if any.
                if (surface == null && map.ESNs.Any())
                    surface = map.ESNs.First();
                if (surface != null)
                    d2src.Add(b.ID, new SourceGeomInfo(surface, properties, buildProperties));
            }

            return d2src.Count > 0;
        }
    }
    public class ExternalCropper : GeometryDivider
    {
        public ExternalCropper(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(gpa, bw) { }

        /// <summary>
        /// The region of interest is the mesh built from the volume nodes whose UIDs are splitter
        /// UIDs, excluding not_roi, and is tagged with the splitter colours.
        /// </summary>
        protected override bool defineROI(out Shell roi, IEnumerable<IGraphGeometryNode> not_roi = null)
        {
            roi = null;
            if (ColouredBoundaryMap?.SplUID == null || ColouredBoundaryMap.VolumeIGNs == null)
                return false;

            if (!LORRAVIA.ColouredBoundaryMap.CreateROIMesh(ColouredBoundaryMap.VolumeIGNs.Where(ign => ign != null && ColouredBoundaryMap.SplUID.Contains(ign.UID)).Except(not_roi.GetInstanced()).Select(ign => ColouredBoundaryMap.GetMesh(ign)).Where(m => m != null), out var ms))
                return false;

            roi = new Shell(){Meshes = ms, Colrs = ColouredBoundaryMap.SplColrs};
            return roi != null;
        }

        protected override bool getColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esns, IEnumerable<IGraphGeometryNode> spls)
        {
            // Only instanced nodes are used, and the splitter UIDs are passed alongside them;
            // success needs at least one mapped node.
            ColouredBoundaryMap = FaceColouredBoundaryMap.Create(esns.WhereInstanced(), spls.WhereInstanced(), spls.WhereInstanced().Select(spl => spl.UID));
            return ColouredBoundaryMap?.IGNs != null && ColouredBoundaryMap.IGNs.Count > 0;
        }

        /// <summary>
        /// Both validation overrides report success unconditionally, whatever tolerance is given.
        /// </summary>
        protected override bool validateByDividedVolume(double tol = 0.001)
        {
            return true;
        }
        protected override bool validateByNumberOfDividePieces()
        {
            return true;
        }
    }

    public class CropExternalAction : PartitionExternalAction
    {
        GeometryNode _cropper;
        bool _keep_pieces_outside_external;
        public CropExternalAction(
            GeometryNode cropper,
            bool keep_pieces_outside_external,
            CAD3DGraph graph) : base(graph)
        {
            _cropper = cropper;
            _keep_pieces_outside_external = keep_pieces_outside_external;
        }
        protected override bool addNode()
        {
            // Arguments are refreshed first so the new operation receives the current GeomArgs.
            updateGeomArgs();
            var op = _graph?.addExternalCropper(_cropper, _keep_pieces_outside_external, GeomArgs, Worker);
            // _op is overwritten even when creation fails; a null graph yields null and false.
            return (_op = op) != null;
        }
    }

}
