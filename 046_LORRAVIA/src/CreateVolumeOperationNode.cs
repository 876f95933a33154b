/*
 * Builds solid volume nodes from surface-mesh geometry. perform groups the input nodes either as
 * one combined set or as one set per node. calcVolume turns each group's input meshes into a
 * tetrahedral model, and each domain of that model becomes a closed surface mesh paired with its
 * volume. All meshing finishes first, with each group's results held under a fresh GUID in two
 * maps. Only if every group succeeds does a GUI-thread step clear this node's children, create one
 * derived node per domain mesh and connect them to the inputs through the graph.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Translators;

using CM2Util;
using static CM2Util.VolumeSkin;


using LORRAVIA;

using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
    public class CreateVolumeOperationNode : OperationNode
    {
        /// <summary>
        /// The short constructor passes NotSet, and perform returns false for NotSet without
        /// computing anything.
        /// </summary>
        public enum Option
        {
            NotSet,
            Combine,
            Individual
        }

        private readonly Option _option = Option.NotSet;
        private RFCBackgroundWorker _bw = null;

        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }
        public GeomProcArgs      GPA      { get; private set; }

        public CreateVolumeOperationNode(string uid, string name, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : this(uid, name, null, graph, Option.NotSet, gpa, bw)
        {
        }

        /// <summary>
        /// Geoms may be null here, and perform then returns false; a missing GeomProcArgs is
        /// replaced by default-quality settings, so GPA is never null.
        /// </summary>
        public CreateVolumeOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, CAD3DGraph graph, Option option, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, graph)
        {
            NodeType += "CreateVolumeOperationNode";
            FileLabel = "CreateVolumeOperationNode";
            this._option = option;

            Geoms = gns;
            GPA = gpa ?? new GeomProcArgs(CM2Util.VolumeSkin.PartitionSettings.Quality.Default);
            this._bw    = bw;
        }


        public override bool perform()
        {
            if (Geoms == null || Geoms.Count == 0)
            {
                return false;
            }

            var pcb = GeomProcArgs.ProgressUpdateCallBack(_bw);

            IEnumerable<IEnumerable<GeometryNode>> gnss = null;
            // Combine yields a single group holding every input node, so all their meshes are
            // merged into one tetra model; Individual yields one group per node.
            switch (_option)
            {
            case Option.Combine:
                gnss = Geoms.GetEnumerable();
                break;

            case Option.Individual:
                gnss = Geoms.Select(gn => gn.GetEnumerable());
                break;

            default:
                return false;
            }

            // Each group gets a fresh GUID key, and its parent set and its domain meshes share
            // that key so they can be paired again on the GUI thread; because parents are held in
            // a set, a node repeated within a group counts once.
            var id2parents = new KeyedHashset<string, GeometryNode>();
            var id2oms     = new KeyedList<string, Tuple<Mesh, double>>();

            foreach (var gns in gnss)
            {
                // Any failing group aborts the whole operation before the graph is touched, so no
                // partial result is written.
                if(!calcVolume(gns, pcb, out var oms))
                {
                    return false;
                }

                var id = Guid.NewGuid().ToString();
                id2parents.AddRange(id, gns);
                id2oms.Add(id, oms);
            }

            return RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    clearChildren();

                    var newns = new List<GeometryNode>();
                    // The counter runs across all groups but only advances for groups with more
                    // than one parent: Combine over three nodes giving two domains yields Volume 0
                    // and Volume 1, while Individual on a node named Pipe giving two domains
                    // yields two nodes both named Pipe.
                    var i = 0;

                    foreach (var kv in id2oms)
                    {
                        HashSet<GeometryNode> parents;
                        if (!id2parents.TryGetValue(kv.Key, out parents))
                        {
                            return false;
                        }

                        // Properties and role come from the first non-null parent; with no such
                        // parent, the graph's current default property and the construction role
                        // are used instead.
                        var parent = parents.Any(gn => gn != null) ? parents.First(gn => gn != null) : null;
                        var name   = parents.Count == 1 && !string.IsNullOrEmpty(parent?.Name) ? parent.Name : "Volume ";

                        foreach (var monv in kv.Value)
                        {
                            var compm = monv.Item1;

                            var newn  = new DerivedGeometryNode(Guid.NewGuid().ToString(), name + (parents.Count != 1 ? (i++).ToString() : ""), null, compm, null, GeomGraph);
                            // The stored volume is the one computed for that domain from its
                            // tetrahedra in calcVolume.
                            newn.UpdateVolume(monv.Item2);
                            newns.Add(newn);

                            if (parent != null)
                            {
                                newn.ApplyProperties(parent);
                                newn.Role = parent.Role;
                            }
                            else
                            {
                                newn.ApplyPropertyForAllStages(GeomGraph.GetCurrentDefaultProperty());
                                newn.Role = CAD3DGraph.CONSTRUCTION_ROLE;
                            }

                        }
                    }

                    // The written set is the new nodes plus this operation node itself.
                    var towrite = newns.Select(newn => (CAD3DNode)newn).Concat(((CAD3DNode)this).GetEnumerable());

                    return this.ConnectNodesToOperation(Geoms, newns, towrite, GeomGraph.addNodesWritable, GeomGraph);
                }, _bw);
        }


        /// <summary>
        /// Returns false when no group member has an input mesh or when cleanup or tetra meshing
        /// fails; otherwise returns true only if at least one domain yielded both a surface mesh
        /// and a volume.
        /// </summary>
        private bool calcVolume(IEnumerable<GeometryNode> gns, CM2Util.Misc.UpdateProgressCallBack pcb, out List<Tuple<Mesh, double>> oms)
        {
            oms = null;
            
            // ---- Get meshes ---- //
            var ms = gns?.Select(gn => gn?.Sub?.Mesh?.Input)?.Where(m => m != null);
            if (ms == null || !ms.Any())
            {
                return false;
            }


            // ---- Create tetra model ---- //
            CM2Util.Misc.Concat(ms, out var ts, out var vs, out var ci2col, 0, 0);
            if (!CM2Util.Repair.BasicCleanUp(ts, out ts, vs, out vs, ci2col, out ci2col, GPA.Msg, false, true, false))
            {
                return false;
            }

            // Vertices are shifted so the bounding-box centre sits at the origin before meshing,
            // and the mesher's output points are shifted back by the same offset; for a box
            // spanning x 100 to 110, the mesher sees -5 to 5.
            var offset = CM2Util.Misc.GetBoundingBoxCentre(vs);
            if (offset != null)
            {
                vs = vs.Select(pt => pt - offset).ToList();
            }

            var tm = new TetraMesh(ts, vs) { Idx2Colr = ci2col };

            if (!tm.Run(GPA, pcb))
            {
                return false;
            }

            var ovs = tm.OPts.ToList();
            if (offset != null)
            {
                ovs = ovs.Select(pt => pt + offset).ToList();
            }

            // ---- Boolean ---- //
            var dom2tets = tm.Dom2Tets;
            // Volumes are computed from the centred OPts, which gives the same values because
            // translation does not change volume, while the output meshes use the shifted-back
            // ovs.
            var dom2vol = EntityOperators.MeshUtility.Dom.DomainToVolume(dom2tets, tm.OPts.ToArray(), true);
                                            
            oms = new List<Tuple<Mesh, double>>();
            foreach (var pair in dom2tets)
            {
                // A domain is dropped silently if its surface extraction fails or it has no volume
                // entry; calcVolume fails only when every domain is dropped.
                if (CM2Util.Boolean.ProcessDomains(pair.Value, out var ots, ovs, out var ovs2, out _) &&
                    dom2vol.TryGetValue(pair.Key, out var v))
                {
                    var om = new Mesh(ovs2, ots);
                    oms.Add(new Tuple<Mesh, double>(om, v));
                }
            }

            return oms != null && oms.Any();
        }
    }
}
