/*
 * Developer commands that cut, merge and select geometry in the workspace's geometry graph, each
 * run through Execute against the current selection. The sectioning commands build volume–surface
 * pairs and pass them to the shared static SurfaceCroppingUIC.Crop. The closed boundary loops of
 * each cropped mesh then become construction geometry. The selection commands derive a new
 * selection from adjacency maps, face-id mappings or graph ancestry, and the merge commands add
 * one cleaned mesh for each connected group of selected meshes. Most geometry changes go through
 * UndoRedo.DoAction so they can be undone.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using EntityOperators;
using LORRAVIA;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using MouseButtons = devDept.Graphics.MouseButtons;

namespace LORRAVIA
{
    public partial class DeveloperCommands : CommandList
    {
        public partial class ExternalSectionUIC : MeshSectionUIC
        {
            /// <summary>
            /// One selection: the sectioning surface; the volumes are the external leaves.
            /// </summary>
            public ExternalSectionUIC(Workspace context) : base(context, 1)
            {

            }

            /// <summary>
            /// Pairs every external volume leaf of the graph with the single selected surface, in
            /// (volume, surface) order. It returns null after a message when the selection is empty
            /// or the leaves can't be read. Crop then yields null, which ends the command.
            /// </summary>
            protected override IEnumerable<(IViewIndependentEntityWrapper vol, IViewIndependentEntityWrapper sur)> get_geoms()
            {
                IViewIndependentEntityWrapper sur = null;
                IList<IViewIndependentEntityWrapper> vols = null;
                try
                {
                    // First throws on an empty selection, and the catch turns that into the user
                    // message.
                    sur = IVIEWs.First();
                    vols = GeomGraph.getExternalVolumeLeaves().OfType<IViewIndependentEntityWrapper>().ToArray();
                }
                catch (Exception)
                {
                    MessageBox.Show("Please select only one geometry as the surface that sections the external pieces and make sure the external pieces do exist");
                    return null;
                }
                return vols.Select(vol => (vol, sur));
            }
        }

        public class SectionSelectedUIC : MeshSectionUIC
        {
            /// <summary>
            /// Passes -1 as the selection count, the same default that MeshSectionUIC declares.
            /// </summary>
            public SectionSelectedUIC(Workspace context) : base(context, -1)
            {

            }

            /// <summary>
            /// Selection order matters here: the first pick is the sectioning surface and every
            /// later pick is a volume, so picking A, B, C yields (B, A) and (C, A). With only one
            /// pick the sequence is empty and nothing is added.
            /// </summary>
            protected override IEnumerable<(IViewIndependentEntityWrapper vol, IViewIndependentEntityWrapper sur)> get_geoms()
            {
                IViewIndependentEntityWrapper sur = null;
                IList<IViewIndependentEntityWrapper> vols = null;
                try
                {
                    sur = IVIEWs.First();
                    vols = IVIEWs.Skip(1).ToArray();
                }
                catch (Exception)
                {
                    MessageBox.Show("Please ensure the first selected geometry is the sectioning plane/surface and the rest of geometries are volumes for sectioning");
                    return null;
                }
                return vols.Select(vol => (vol, sur));
            }
        }

        public abstract class MeshSectionUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            protected MeshSectionUIC(Workspace context, int n_selection = -1) : base(context, "", n_selection) { }

            /// <summary>
            /// Subclasses return (volume, surface) pairs. The tuple names are only labels, because
            /// Crop reads the pairs by position as Item1 and Item2.
            /// </summary>
            protected abstract IEnumerable<(IViewIndependentEntityWrapper vol, IViewIndependentEntityWrapper sur)> get_geoms();

            public override void Execute(object parameter)
            {
                _ = get_geoms();
                IEnumerable<(IViewIndependentEntityWrapper vol, IViewIndependentEntityWrapper sur, Mesh cropped)> outputs;
                List<UndoableAction> acts;
                List<ICurve> curves = default;
                try
                {
                    // Crop catches its own errors. A null result means Crop threw before producing
                    // its array, so the command stops without adding anything.
                    outputs = SurfaceCroppingUIC.Crop(get_geoms());
                    if (outputs == null) { return; }

                    // Every action is collected before any is applied, so an exception while
                    // reading curves or building names reaches the catch with nothing yet added to
                    // the graph.
                    acts = new List<UndoableAction>(outputs.Count());
                    foreach (var output in outputs)
                    {
                        // Only closed LinearPath boundaries become new geometry; open paths and
                        // other curve types are skipped.
                        Geometer.GetBoundingCurves(output.cropped, out curves);
                        // The counter restarts for each cropped mesh, so names are unique per
                        // pair. For example, volume "Block" cut by surface "Fault" with two closed
                        // loops gives "Block_on_Fault_1" and "Block_on_Fault_2".
                        int i = 1;
                        foreach (LinearPath lp in curves.OfType<LinearPath>().Where(lp => lp.IsClosed))
                        {
                            string name = string.Format("{0}_on_{1}_{2}", output.vol.ViewIndependentNode.Name, output.sur.ViewIndependentNode.Name, i);
                            acts.Add(new AddPrimitiveGeomAction(GeomGraph, name, null, lp, CAD3DGraph.CONSTRUCTION_ROLE));
                            ++i;
                        }
                    }

                    foreach (UndoableAction act in acts)
                    {
                        // Each loop is applied as its own undo step rather than as one grouped
                        // action.
                        UndoRedo.DoAction(act);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Enable cropping the second selected surface by the first selected surface and save the result as a new surface.
        /// </summary>
        public class SurfaceCroppingUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {

            public SurfaceCroppingUIC(Workspace context) : this(context, 2)
            {
            }

            protected SurfaceCroppingUIC(Workspace context, int n_selections) : base(context, "", n_selections)
            {
            }


            public override void Execute(object parameter)
            {
                // s1 is the first pick and s2 the last; with the two-selection constructor they
                // are the cropping surface and the surface being cropped.
                var s1 = IVIEWs.First();
                var s2 = IVIEWs.Last();
                try
                {
                    // The pair is wrapped as the sequence Crop expects, so s1 reaches
                    // Geometer.SurfaceCropping as the first mesh and s2 as the second.
                    var result_mesh = Crop((s1, s2).GetEnumerable());
                    if (result_mesh == null) { return; }
                    foreach (var mesh in result_mesh)
                    {
                        // The result is named after s2 with " cropped" appended; if the node or
                        // its name is null, the name is just " cropped". It gets the "Geology"
                        // role rather than the construction role.
                        UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, s2?.ViewIndependentNode?.Name + " cropped", null, mesh.cropped, "Geology"));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }

            /// <summary>
            /// Runs Geometer.SurfaceCropping on each pair, with Item1 as the cropping mesh and
            /// Item2 as the mesh being cropped, and keeps the pairs whose output mesh is not null.
            /// Both entities are cast with as, so a non-Mesh entity reaches SurfaceCropping as
            /// null. Benchmark timing is reported after the try/catch, so it is reported on failure
            /// too.
            /// </summary>
            public static IEnumerable<(IViewIndependentEntityWrapper cropper, IViewIndependentEntityWrapper cropee, Mesh cropped)> Crop(IEnumerable<(IViewIndependentEntityWrapper, IViewIndependentEntityWrapper)> geoms)
            {
                IEnumerable<(IViewIndependentEntityWrapper cropper, IViewIndependentEntityWrapper cropee, Mesh cropped)> result = null;

                Benchmark b = new Benchmark();
                b.Start("cropping");
                try
                {
                    // Failures are gathered as one line per pair instead of stopping at the first
                    // one.
                    string err = "";
                    // ToArray forces every crop to run inside the try before err is checked. With
                    // lazy evaluation, err would still be empty at the check and the crops would
                    // run later, outside this catch.
                    result = geoms.Select(geom =>
                    {
                        if (!Geometer.SurfaceCropping(geom.Item1.Entity as Mesh, geom.Item2.Entity as Mesh, out Mesh m))
                        {
                            err += "Error cropping the surface " + geom.Item2.ViewIndependentNode.Name + " with " + geom.Item1.ViewIndependentNode.Name + "\n";
                        }
                        return (geom.Item1, geom.Item2, m);
                    }).Where(item => item.Item1 != null && item.Item3 != null).ToArray();

                    // result is already assigned before this throw. On a partial failure the
                    // message lists the failed pairs, and every pair with a non-null mesh is still
                    // returned to the caller.
                    if (!string.IsNullOrEmpty(err)) { throw new Exception(err); }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                b.Report();
                return result;
            }

        }

        public class UpdateComponentsUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            public UpdateComponentsUIC(Workspace context) : base(context)
            {
            }

            public override void Execute(object parameter)
            {
                // Only external volume leaves that carry a sub-mesh take part. The array fixes the
                // order used as the key into the component map.
                var gns = GeomGraph.getExternalVolumeLeaves()?.Where(gn => gn?.Sub?.Mesh != null).ToArray();
                if (gns == null || gns.Length == 0) { return; }

                // The map is keyed by position in gns: key 0 belongs to the first leaf's input
                // mesh, key 1 to the second, and so on. The out value is discarded.
                var map = CM2Util.Boundary.X.ConformalMeshComponents(gns.Select(gn => gn.Sub.Mesh.Input), out var _);
                if (map == null) { return; }

                for (int i = 0; i < gns.Length; i++)
                {
                    // Leaves with no entry in the map keep their current components.
                    if (map.TryGetValue(i, out var vs))
                    {
                        gns[i].Sub.OverrideAndUpdateComponents(vs);
                    }
                }
            }
        }


        public class SelectAdjacentByFace : SelectAdjacent
        {
            public SelectAdjacentByFace(Workspace context) : base(context, Boundary.Adjacency.ByFace) { }
        }

        public class SelectAdjacentByEdge : SelectAdjacent
        {
            public SelectAdjacentByEdge(Workspace context) : base(context, Boundary.Adjacency.ByEdge) { }
        }

        public class SelectAdjacentByVert : SelectAdjacent
        {
            public SelectAdjacentByVert(Workspace context) : base(context, Boundary.Adjacency.ByVertex) { }
        }

        public class SelectAdjacent : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            /// <summary>
            /// Adjacency criterion, always set by the constructor; the subclasses choose face, edge
            /// or vertex.
            /// </summary>
            private Boundary.Adjacency _adj = Boundary.Adjacency.ByVertex;
            public SelectAdjacent(Workspace context, Boundary.Adjacency adj) : base(context) { _adj = adj; }
            public override void Execute(object parameter)
            {
                // Only selected nodes that are external pieces seed the search; other selected
                // geometry is ignored.
                var selecteds = UID2GN?.Values?.Where(gn => CAD3DGraph.GetIsExternalPiece(gn))?.ToList();
                if (selecteds == null || selecteds.Count == 0)
                {
                    MessageBox.Show("Please select at least one valid surface geometries\n");
                    return;
                }

                // The map covers all external volume leaves, not just the selection, so neighbours
                // that are not selected are found.
                var bmap = FaceColouredBoundaryMap.Create(GeomGraph.getExternalVolumeLeaves(), null);
                // Stops silently when the map can't be built or the connectivity query fails.
                if (bmap == null || !bmap.Connected(_adj, out EntityOperators.Map.KeyedHashset<IGraphGeometryNode, IGraphGeometryNode> nb2nghbrs)) { return; }
                List<IGraphGeometryNode> nbs = new List<IGraphGeometryNode>();
                foreach (var selected in selecteds)
                {
                    if (nb2nghbrs.TryGetValue(selected, out var nghbrs))
                    {
                        nbs.AddRange(nghbrs);
                    }
                }
                // Neighbours shared by several seeds are de-duplicated. Nodes are marked selected
                // directly, without clearing the current selection first, and only GeometryNode
                // instances are marked.
                foreach (var gn in nbs.Distinct().Select(ign => ign as GeometryNode).Where(gn => gn != null))
                {
                    gn.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Select those entity pieces mapped from the first selected entity pieces
        /// </summary>
        public class SelectMappedUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public SelectMappedUIC(Workspace context) : base(context) { }

            public override void Execute(object parameter)
            {
                // An external graph is required; without one there is nothing to map into.
                if (GeomGraph.External == null) { return; }

                var graphgns = new HashSet<GeometryNode>();
                GeomGraph.External.CollectDescendants(graphgns);
                if (graphgns.Count == 0) { return; }
                // The boundary map over all external descendants supplies the uid-to-node lookup
                // used later to build EntityPiece results.
                var map = GeometryBoundaryMap.Create(graphgns, null);
                if (map == null) { return; }
                var uid2gn = map.UID2IGN.ToDictionary(kv => kv.Key, kv => kv.Value);


                // Holds the (node uid, face id) targets; the HashSet drops a face reached from
                // more than one pick.
                var from_ePieces = new HashSet<(string uid, int rid)>();
                foreach (var item in UID2GN)
                {
                    if (item.Value == null) { continue; }
                    // Only selected nodes that have picked pieces are considered.
                    if (!UID2PCs.TryGetValue(item.Key, out var picks)) { continue; }

                    var gn = item.Value;
                    var oppnodes = new HashSet<CAD3DNode>();
                    gn.CollectDescendants(oppnodes);
                    var fminodes = oppnodes.OfType<FidMappedOperationNode>();
                    var geomiermnodes = oppnodes.OfType<GeometryNode>();
                    // A node is processed only if its descendants include both a
                    // FidMappedOperationNode and a GeometryNode; otherwise no face mapping can be
                    // derived.
                    if (!fminodes.Any() || !geomiermnodes.Any()) { continue; }

                    EntityOperators.Map.KeyedHashset<(string, int), (string, int)> fMin_NndMaps_s2t = default;
                    EntityOperators.Map.KeyedHashset<(string, int), (string, int)> fMmins2fPieces = default;
                    // Merges the face-id maps of all mapping nodes into one source-to-target map;
                    // if that fails, this node is skipped.
                    if (!fminodes.ConcatFid2Uidx(out fMin_NndMaps_s2t)) { continue; }
                    // Follows the merged map from gn to end nodes, accepting only GeometryNode
                    // model leaves, and produces sets of target faces keyed by (uid, face id).
                    if (!gn.MapFidsToEndNode(uid2gn, fMin_NndMaps_s2t, (node) =>
                        {
                            return node is GeometryNode leaf && GeomGraph.IsModelLeaf(leaf);
                        },
                        out fMmins2fPieces)) { continue; }


                    // Only face-level picks are mapped. The lookup key is the selected node's uid
                    // with the pick's RefID, so picking face 4 on node "U1" looks up ("U1", 4).
                    foreach (var pick in picks.Where(pc => pc.EntityLevel == EntityLevel.FACE).OfType<EntityPiece>())
                    {
                        if (fMmins2fPieces.TryGetValue((item.Key, pick.RefID), out var mapped_faces))
                        {
                            foreach (var mapped_face in mapped_faces)
                            {
                                from_ePieces.Add(mapped_face);
                            }
                        }
                    }
                }


                // Groups the targets by node uid so each node's faces are built together.
                var gn2fids = new EntityOperators.Map.KeyedHashset<string, int>();
                foreach (var (uid, rid) in from_ePieces)
                {
                    gn2fids.Add(uid, rid);
                }

                List<ISelectableEntityModel> gepieces = new List<ISelectableEntityModel>();
                foreach (var item in gn2fids)
                {
                    // Targets whose uid is not in the boundary map are dropped.
                    if (uid2gn.TryGetValue(item.Key, out var ign))
                    {
                        gepieces.AddRange(from f in item.Value
                                          select new EntityPiece(ign, EntityLevel.FACE, f));
                    }
                }

                // The current selection is cleared even when no face was mapped, and then the
                // mapped faces are set as the selection.
                GeomGraph.GeometryDisplayControl.ClearSelection(this);
                GeomGraph.GeometryDisplayControl.modifyGeometrySelectionWithHit(SelectionBehaviour.SET, gepieces, this);
            }
        }

        /// <summary>
        /// Select the ancestors of the selected geometries
        /// </summary>
        public class SelectAncestorsUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public SelectAncestorsUIC(Workspace context) : base(context) { }

            public override void Execute(object parameter)
            {
                // Ancestors of every selected node are gathered into one set, so a shared ancestor
                // appears once.
                var graphgns = new HashSet<GeometryNode>();
                foreach (var item in UID2GN)
                {
                    item.Value.CollectAncestors(graphgns);
                }

                // Every selected node is removed, so a selected node that is also an ancestor of
                // another selected node is not selected either.
                var from_ePieces = graphgns.Except(UID2GN.Values).ToArray();

                GeomGraph.GeometryDisplayControl.ClearSelection(this);
                GeomGraph.GeometryDisplayControl.modifyGeometrySelectionWithHit(SelectionBehaviour.SET, from_ePieces, this);
            }
        }


        public class MergeByConnectedFacesUIC : MergeByConnectivityUIC
        {
            public MergeByConnectedFacesUIC(Workspace context) : base(context, Boundary.Adjacency.ByFace) { }
        }

        public class MergeByConnectedEdgesUIC : MergeByConnectivityUIC
        {
            public MergeByConnectedEdgesUIC(Workspace context) : base(context, Boundary.Adjacency.ByEdge) { }
        }

        public class MergeByConnectedVertsUIC : MergeByConnectivityUIC
        {
            public MergeByConnectedVertsUIC(Workspace context) : base(context, Boundary.Adjacency.ByVertex) { }
        }


        public class MergeByConnectivityUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            /// <summary>
            /// Adjacency criterion, always set by the constructor from the subclass.
            /// </summary>
            private Boundary.Adjacency _adj = Boundary.Adjacency.ByVertex;
            public MergeByConnectivityUIC(Workspace context, Boundary.Adjacency adj) : base(context) { _adj = adj; }
            public override void Execute(object parameter)
            {
                // Only selected entities whose CleanEntity is a Mesh take part. i2ms maps an id to
                // each mesh, and lists_ids holds the face-connected groups of those ids.
                if (!Boundary.FindDisjoint((from kv in UID2GN
                                            select kv.Value?.CleanEntity as Mesh into m
                                            where m != null
                                            select m),
                                            out var i2ms,
                                            out List<List<int>> lists_ids, true)) { return; }
                // FindDisjoint links meshes by shared faces only; edge and vertex merging regroup
                // them by the command's own adjacency.
                if (_adj != Boundary.Adjacency.ByFace)
                {
                    // For each mesh id, d2d holds the ids adjacent to it under the chosen
                    // criterion and is used to regroup lists_ids. For example, if meshes 0 and 1
                    // share only an edge, face grouping keeps them apart, while edge grouping puts
                    // them together.
                    var d2d = new EntityOperators.Map.KeyedHashset<int, int>(0);
                    foreach (var id in i2ms.Keys)
                    {
                        if (Boundary.Adjacent(id, i2ms, _adj, out var adjs)) { d2d.Add(id, adjs); }
                    }
                    if (!MeshUtility.Dom.FindDisjoint(i2ms.Keys, d2d, ref lists_ids)) { return; }
                }
                var acts = new List<UndoableAction>();
                foreach (var id_list in lists_ids)
                {
                    var ms = new List<Mesh>();
                    foreach (var id in id_list)
                    {
                        if (i2ms.TryGetValue(id, out var m))
                        {
                            ms.Add(m);
                        }
                    }
                    // Each group's meshes are joined into one vertex and triangle set and then
                    // cleaned. A group whose cleaning fails is skipped without a message.
                    Misc.Concat(ms, out var tri, out var vts);
                    if (MeshUtility.CleanMesh(vts, tri, ref vts, ref tri, true))
                    {
                        // The source meshes are left in place; each group adds a new construction
                        // mesh named "Connected".
                        acts.Add(new AddPrimitiveGeomAction(GeomGraph, "Connected", null, new Mesh(vts, tri), CAD3DGraph.CONSTRUCTION_ROLE));
                    }
                }
                if (acts.Count == 0) { return; }

                // All groups are added as one undo step, so a single undo removes every merged
                // mesh.
                UndoRedo.DoAction(new MultipleUndoableActions("Group connected meshes", acts));
            }
        }

        public class SimplifyNonExternalGraphUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            public SimplifyNonExternalGraphUIC(Workspace context) : base(context) { }
            public override void Execute(object parameter)
            {
                // Collects the nodes whose processing history can be removed and passes them, with
                // the project location, to one undoable simplification action.
                List<GeometryNode> simp_targets = GeometryProcessingHistory.getNodesWithRemovableGeometryProcessingHistory(GeomGraph);
                UndoRedo.DoAction(new NonExternalGraphSimplificationAction(simp_targets, GeomGraph, Proj.Location));
            }
        }

        public class SimplifyExternalGraphUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            public SimplifyExternalGraphUIC(Workspace context) : base(context) { }
            public override void Execute(object parameter)
            {
                // Does nothing when the graph has no external part.
                if (GeomGraph.External == null) { return; }
                UndoRedo.DoAction(new ExternalGraphSimplificationAction(GeomGraph));
            }
        }

        /// <summary>
        /// divideAll operation that divide a given feature into closed loops and divided faces. 
        /// This divide operation is face preserving, which means it will not merge two faces that
        /// used to be different faces before dividing.
        /// </summary>
        public partial class FacePreservingPartitionExternalUIC : GeometryCommands.PartitionExternalUIC
        {
            /// <summary>
            /// All partition behaviour is inherited; this constructor only passes a different
            /// command name string to the base.
            /// </summary>
            public FacePreservingPartitionExternalUIC(Workspace context) : base(context, "FacePreservingDivideAllCommand") { }
        }
    }
}
