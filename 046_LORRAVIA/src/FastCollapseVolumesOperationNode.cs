/*
 * Merges the graph's exterior volumes through a face-coloured boundary map. perform numbers each
 * mapped volume and passes Boundary.Collapse every number except those of Geoms. Then, on the GUI
 * thread, it builds one derived node for each resulting group of more than one number. The new
 * nodes are connected to the operation with Geoms and the key nodes as parents, and face ids are
 * then mapped from the map's colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Graphics;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
    public class FastCollapseVolumesOperationNode :
        FidMappedOperationNode,
        LORRAVIA.IExternalModifier,
        ITaggable,
        DataModel.IHaveParentsRequiredImmediately
    {
        /// <summary>
        /// Drives progress reports, abort checks and the GUI-thread dispatch in perform; it may be
        /// null.
        /// </summary>
        private readonly RFCBackgroundWorker _bw;

        public FastCollapseVolumesOperationNode(
            string uid,
            string name,
            IReadOnlyCollection<GeometryNode> gns,
            CAD3DGraph graph,
            RFCBackgroundWorker bw = null) :
            base(uid, name, graph)
        {
            FileLabel = nameof(FastCollapseVolumesOperationNode);

            Geoms = gns;
            _bw = bw;
        }

        public override bool perform()
        {
            // With nothing selected there is nothing to do, so the operation reports failure and
            // creates no children.
            if (Geoms == null || !Geoms.Any())
            {
                return false;
            }

            var pmCallBack = GeomProcArgs.ProgressUpdateCallBack(_bw);
            var map = FaceColouredBoundaryMap.Create(GeomGraph?.getExternalVolumeLeaves());
            // A missing map or face-colour table ends the run with failure before any numbering.
            if (map?.FID2Colr == null)
            {
                return false;
            }

            // The abort checks report progress at 10 and 95 percent, and the run ends with failure
            // when Misc.Abort returns true.
            if (Misc.Abort(pmCallBack, 10))
            {
                return false;
            }

            var toImport = new HashSet<int>();
            var gn2d = new Oneto1<GeometryNode, int>();
            var id2m = new Dictionary<int, ColouredMesh>();
            // Numbers are dense and start at 0, in map order; nodes already numbered or without a
            // coloured mesh get none. gn2d maps node to number in both directions.
            var cur = 0;
            foreach (var gn in map.IGNs.OfType<GeometryNode>())
            {
                if (!gn2d.Forward.ContainsKey(gn))
                {
                    ColouredMesh m;
                    if (map.GetColouredMesh(gn, out m))
                    {
                        gn2d.Add(gn, cur);
                        id2m.Add(cur, m);
                        toImport.Add(cur);
                        cur++;
                    }
                }
            }

            var pgns = new HashSet<GeometryNode>();
            // Selected nodes are removed from toImport and become parents; selected nodes absent
            // from the map are ignored.
            foreach (var gn in Geoms)
            {
                int dbIdx;
                if (gn != null && gn2d.Forward.TryGetValue(gn, out dbIdx))
                {
                    toImport.Remove(dbIdx);
                    pgns.Add(gn);
                }
            }

            Dictionary<int, ColouredMesh> od2m = null;
            KeyedHashset<int, int> d2cl = null;
            if (!Boundary.Collapse(toImport, id2m, out od2m, out d2cl, null, pmCallBack))
            {
                return false;
            }

            // 95% done
            if (Misc.Abort(pmCallBack, 95, "Almost done! Creating geometries..."))
            {
                return false;
            }

            // Node creation and graph changes run through RunOnGUIIfPossible with the worker, and
            // its bool becomes the result of perform.
            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                clearChildren();

                var maps = Boundary.X.ConformalMeshComponents(od2m);
                if (maps == null)
                {
                    return false;
                }

                var newGNs = new List<GeometryNode>();
                foreach (var kvp in d2cl)
                {
                    var od = kvp.Value;
                    // A group with a single number yields no new node, and the key's node,
                    // original mesh and output mesh must all be found.
                    if (od != null && od.Count > 1)
                    {
                        ColouredMesh oneM;
                        GeometryNode oneGN;
                        ColouredMesh newM;
                        if (id2m.TryGetValue(kvp.Key, out oneM) &&
                            gn2d.Reverse.TryGetValue(kvp.Key, out oneGN) &&
                            od2m.TryGetValue(kvp.Key, out newM) &&
                            newM != null)
                        {
                            double totalVolume = 0.0;
                            // The new volume is the sum of the members' volumes, skipping NaN.
                            // Example: 2.0, NaN and 3.5 give 5.5.
                            foreach (var d1 in od)
                            {
                                GeometryNode gn;
                                if (gn2d.Reverse.TryGetValue(d1, out gn))
                                {
                                    var vol = gn.Volume;
                                    if (!double.IsNaN(vol))
                                    {
                                        totalVolume += vol;
                                    }
                                }
                            }

                            var newGN = new DerivedGeometryNode(
                                Guid.NewGuid().ToString(),
                                oneGN.Name,
                                null,
                                newM,
                                null,
                                GeomGraph,
                                components: maps[kvp.Key]);
                            newGN.UpdateVolume(totalVolume);
                            // The merged node takes the name, properties and role of the key's
                            // node, which also becomes a parent.
                            newGN.ApplyProperties(oneGN);
                            newGN.Role = oneGN.Role;
                            newGNs.Add(newGN);
                            pgns.Add(oneGN);
                        }
                    }
                }

                // This backup list holds the new nodes followed by the nodes this operation
                // already enumerates, and it is passed to ConnectNodesToOperation.
                var gnBackup = newGNs.Select(newn => (CAD3DNode)newn)
                    .Concat(
                        this.GetEnumerable<CAD3DNode>());

                if (this.ConnectNodesToOperation(
                    pgns,
                    newGNs,
                    gnBackup,
                    GeomGraph.addNodesWritable,
                    GeomGraph,
                    true))
                {
                    // Face ids are mapped from the map's colour table only after connecting
                    // succeeds.
                    return GenerateFid2Uidx(map?.Colr2FID);
                }

                return false;
            }), _bw);
        }

        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }
    }
}
