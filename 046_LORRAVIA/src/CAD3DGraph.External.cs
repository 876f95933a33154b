/*
 * Extends the graph with the operations that build and manage the external volume. These cover
 * imprinting vertices and edges onto geometry, and replacing nodes' construction history with
 * standalone primitives, with matching redo and undo. They also report which geometry nodes need
 * their data at once and add imported bolt and pile nodes. External state is kept in attached WPF
 * dependency properties on the nodes, and the shell and merged meshes are built from the external
 * volume leaves, with the shell cached in _external_shell until it is invalidated. Changes that
 * add or remove many nodes are wrapped in beginLongNodeListOperation/endLongNodeListOperation, and
 * geometry-processing operations are constructed on the GUI thread where possible before
 * addGeomProcOperationNode takes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;
using EntityOperators;
using EntityOperators.Map;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using LORRAVIA.DataModel;

namespace LORRAVIA
{
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        #region UserAPI

        /// <summary>
        /// Attaches a vertex imprint operation to src and runs it. On success the operation and its
        /// VertexImprintedGeometryNode children join the node list and the operation is returned;
        /// on failure nothing is added and null is returned.
        /// </summary>
        public ImprintVertexNode addVertexImprinted(GeometryNode src, IList<Point3D> pts, bool requireVerticesOnMesh = false)
        {
            ImprintVertexNode ret = null;
            ImprintVertexNode on = new ImprintVertexNode(Guid.NewGuid().ToString(), "<vertex imprinted>", src, pts, this, requireVerticesOnMesh);
            // The operation is attached before perform runs, so the else branch must detach it
            // again or src would keep a failed operation as a child.
            src.attachOperation(on);
            if (on.perform())
            {
                // The count covers the operation plus every child, so 3 children give 4, even
                // though only children of type VertexImprintedGeometryNode are added below.
                bool shouldBeginLongNodeListOperation = this.getShouldBeginLongNodeListOperation(1 + on.Children.Count);
                if (shouldBeginLongNodeListOperation)
                {
                    // Begin and end are both guarded by the same flag, so they always come as a
                    // pair.
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(on);
                foreach (VertexImprintedGeometryNode child in on.Children.OfType<VertexImprintedGeometryNode>())
                {
                    NodesWritable.Add(child);
                }
                if (shouldBeginLongNodeListOperation)
                {
                    endLongNodeListOperation();
                }
                ret = on;
            }
            else
            {
                src.detachOperation(on);
            }
            return ret;
        }

        /// <summary>
        /// Edge counterpart of addVertexImprinted: it follows the same attach, perform,
        /// add-or-detach sequence, but the children added are EdgeImprintedGeometryNode.
        /// </summary>
        public ImprintEdgeNode addEdgeImprinted(GeometryNode parent, ImprintPolyline polyline)
        {
            ImprintEdgeNode ret = null;
            ImprintEdgeNode on = new ImprintEdgeNode(Guid.NewGuid().ToString(), "<edge imprinted>", parent, polyline, this);
            parent.attachOperation(on);
            if (on.perform())
            {
                bool shouldBeginLongNodeListOperation = this.getShouldBeginLongNodeListOperation(1 + on.Children.Count);
                if (shouldBeginLongNodeListOperation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(on);
                foreach (EdgeImprintedGeometryNode child in on.Children.OfType<EdgeImprintedGeometryNode>())
                {
                    NodesWritable.Add(child);
                }
                if (shouldBeginLongNodeListOperation)
                {
                    endLongNodeListOperation();
                }
                ret = on;
            }
            else
            {
                // Detaching on failure leaves parent exactly as it was before the call.
                parent.detachOperation(on);
            }
            return ret;
        }

        /// <summary>
        /// Builds and runs a simplification over the two node sets, using fid2uidx as the mapping
        /// it is given. Returns null when either set is null or empty, or when perform fails.
        /// </summary>
        public ExternalGraphSimplificationOperationNode addExternalGraphSimplification(IEnumerable<GeometryNode> rgns, IEnumerable<GeometryNode> lgns, KeyedHashset<(string, int), (string, int)> fid2uidx)
        {
            if (rgns == null || !rgns.Any() ||
                lgns == null || !lgns.Any())
            {
                return null;
            }
            // Unlike the imprint methods, nothing is attached to a parent or added to
            // NodesWritable here.
            ExternalGraphSimplificationOperationNode ret = new ExternalGraphSimplificationOperationNode(
                Guid.NewGuid().ToString(), "<remove history>", this, rgns, lgns, fid2uidx);
            if (!ret.perform())
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Replaces each removable node with a standalone primitive, moves surviving downstream
        /// operations onto those primitives, then deletes the old history from the graph. The
        /// returned map records, for each child operation, the (parent slot, old node, new node)
        /// triples that were rewired. Together with removedNodes and replacements, these are the
        /// inputs that redo and undo expect.
        /// </summary>
        public Dictionary<OperationNode, HashSet<(int, GeometryNode, GeometryNode)>> replaceGeometryHistoryWithPrimitives(List<GeometryNode> removableNodes,
            out IEnumerable<CAD3DNode> removedNodes, out Dictionary<GeometryNode, GeometryNode> replacements)
        {
            Dictionary<OperationNode, HashSet<(int, GeometryNode, GeometryNode)>> ret = null;
            IDNodeMap removed = new IDNodeMap();
            
            HashSet<OperationNode> ops = new HashSet<OperationNode>();
            foreach(GeometryNode rn in removableNodes)
            {
                // Everything that produced rn goes into the removed map, so the later removal pass
                // can drop the whole history.
                rn.collectAncestorSubtree(removed);
                if (rn.Children == null)
                {
                    continue;
                }
                // Every child operation of a removable node is collected once; rewiring later
                // decides which of them survive.
                foreach (OperationNode cn in rn.Children)
                {
                    if (!ops.Contains(cn))
                    {
                        ops.Add(cn);
                    }
                }
            }
            // The long operation opened here is closed only after the suppressed removal block
            // below, so one notification span covers both the additions and the removals.
            var shouldBeginLongNodeListOperation = removableNodes.Any();
            if (shouldBeginLongNodeListOperation)
            {
                beginLongNodeListOperation();
            }
            replacements = new Dictionary<GeometryNode, GeometryNode>();
            foreach (GeometryNode rn in removableNodes)
            {
                PrimitiveGeomNode prim = null;
                // A DiscardedGeometryNode gets a null replacement. It stays in replacements, but
                // later lookups ignore it, so its dependents are not rewired.
                if (rn is DiscardedGeometryNode == false)
                {
                    // The primitive starts with the default value of the applied properties; the
                    // staged values and the node grouping are then copied stage by stage in their
                    // stored order.
                    prim = this.addPrimitive(null, rn.CleanEntity, rn.Name, rn.Role, rn.AppliedProperties.GetDefaultValue(), true, false);
                    foreach (var kvp in rn.AppliedProperties.OrderedStageValues())
                    {
                        prim.AppliedProperties.Update(kvp.Key, kvp.Value);
                    }
                    foreach (var kvp in rn.NodeGrouping.OrderedStageValues())
                    {
                        prim.UpdateNodeGrouping(kvp.Key, kvp.Value);
                    }
                }
                // A node listed twice in removableNodes makes Dictionary.Add throw.
                replacements.Add(rn, prim);
            }

            ret = new Dictionary<OperationNode, HashSet<(int, GeometryNode, GeometryNode)>>(ops.Count);
            foreach (OperationNode op in ops)
            {
                HashSet<(int, GeometryNode, GeometryNode)> val = new HashSet<(int, GeometryNode, GeometryNode)>();
                ret.Add(op, val);
            }
            foreach (var op2dns in ret)
            {
                // Operations that are themselves part of a removed history are skipped, because
                // they disappear with it and need no rewiring.
                if (removed.Contains(op2dns.Key.UID))
                {
                    continue;
                }
                for (var i = 0; i < op2dns.Key.Parents.Count; i++)
                {
                    // Each parent slot is checked by index, so an operation that uses the same
                    // replaced node in two slots gets two records.
                    GeometryNode rp = (GeometryNode)op2dns.Key.Parents[i];
                    GeometryNode rep;
                    if (replacements.TryGetValue(rp, out rep) && rep != null)
                    {
                        // For example, an operation with parents [A, B] where only B was replaced
                        // records (1, B, B'), then moves from B to B' in both directions of the
                        // link.
                        op2dns.Value.Add(ValueTuple.Create(i, rp, rep));
                        rp.removeChild(op2dns.Key);
                        op2dns.Key.setParent(i, rep);
                        rep.addChild(op2dns.Key);
                    }
                }
            }

            IList<CAD3DNode> sortedRemoved = null;
            // While total suppression is active, removals are made without the usual per-change
            // handling; EndTotalSuppression closes the block before the long operation ends.
            BeginTotalSuppression();
            {
                ListChanges<CAD3DNode> changes = new ListChanges<CAD3DNode>();
                // Removed nodes are processed in topological order from the sorted list, and that
                // sorted list is also returned to the caller as removedNodes.
                topoSort(removed.Values.ToList(), false, false, out sortedRemoved);
                foreach (CAD3DNode node in sortedRemoved)
                {
                    // A node may already be gone because an earlier subtree removal took it, hence
                    // the hasNode check.
                    if (this.hasNode(node.UID))
                    {
                        removeArbitrarySubTreeFromGraph(node, changes);
                        // Only the changes that are removals and whose id is still in _idToNode
                        // are pruned; changes is cleared so the next subtree starts empty.
                        foreach (var change in changes.Where(change => change.Item2.IsRemoval && _idToNode.Contains(change.Item1)))
                        {
                            _idToNode.Remove(change.Item1);
                        }
                        changes.Clear();
                    }
                }
                EndTotalSuppression();
                if (shouldBeginLongNodeListOperation)
                {
                    endLongNodeListOperation();
                }
            }
            removedNodes = sortedRemoved;
            return ret;
        }

        /// <summary>
        /// Reapplies a replacement recorded by replaceGeometryHistoryWithPrimitives. It re-adds the
        /// non-null primitives, moves each recorded slot from the old node to its primitive, and
        /// then removes the old nodes still in the graph. Returns false at the first failure and
        /// stops there.
        /// </summary>
        public bool redoReplaceGeometryHistoryWithPrimitives(IEnumerable<CAD3DNode> removedNodes, 
            Dictionary<GeometryNode, GeometryNode> replacements, 
            Dictionary<OperationNode, HashSet<(int, GeometryNode, GeometryNode)>> referencesToRemovable)
        {
            bool ret = true;

            var shouldBeginLongNodeListOperation = removedNodes.Any();
            if (shouldBeginLongNodeListOperation)
            {
                this.beginLongNodeListOperation();
            }

            List<GeometryNode> replacementsList = new List<GeometryNode>(replacements.Count);
            foreach (var kvp in replacements)
            {
                if (kvp.Value != null)
                {
                    replacementsList.Add(kvp.Value);
                }
            }
            // Null replacements, which stand for discarded nodes, were never added to the graph,
            // so they are skipped here as well.
            ret = this.addExistingNodes(replacementsList);
            foreach (var op2dns in referencesToRemovable)
            {
                if (!ret)
                {
                    break;
                }
                foreach (var idx_removed_rep in op2dns.Value)
                {
                    // The break only leaves the inner loop; the outer loop then sees ret is false
                    // and stops too.
                    if (!idx_removed_rep.Item2.removeChild(op2dns.Key))
                    {
                        ret = false;
                        break;
                    }
                    // Item1 is the parent slot, Item2 the old node and Item3 the replacement; redo
                    // moves each slot from Item2 to Item3.
                    op2dns.Key.setParent(idx_removed_rep.Item1, idx_removed_rep.Item3);
                    idx_removed_rep.Item3.addChild(op2dns.Key);
                }
            }

            foreach (var rn in removedNodes)
            {
                if (!ret)
                {
                    break;
                }
                // Nodes that are no longer present are skipped rather than treated as failures.
                if (this.hasNode(rn.UID) && !this.removeArbitrarySubTreeFromGraph(rn, null))
                {
                    ret = false;
                }
            }

            if (shouldBeginLongNodeListOperation)
            {
                this.endLongNodeListOperation();
            }

            return ret;
        }

        /// <summary>
        /// Reverses a replacement. It re-adds the removed history, moves each recorded slot back
        /// from the primitive (Item3) to the old node (Item2), and then removes the primitives.
        /// Stops at the first failure and returns false.
        /// </summary>
        public bool undoReplaceGeometryHistoryWithPrimitives(IEnumerable<CAD3DNode> removedNodes,
            Dictionary<GeometryNode, GeometryNode> replacements,
            Dictionary<OperationNode, HashSet<(int, GeometryNode, GeometryNode)>> referencesToRemovable)
        {
            bool ret = true;

            var shouldBeginLongNodeListOperation = removedNodes.Any();
            if(shouldBeginLongNodeListOperation)
            {
                this.beginLongNodeListOperation();
            }

            ret = this.addExistingNodes(removedNodes);
            foreach (var op2dns in referencesToRemovable)
            {
                if (!ret)
                {
                    break;
                }
                foreach (var idx_removed_rep in op2dns.Value)
                {
                    if (!idx_removed_rep.Item3.removeChild(op2dns.Key))
                    {
                        ret = false;
                        break;
                    }
                    op2dns.Key.setParent(idx_removed_rep.Item1, idx_removed_rep.Item2);
                    idx_removed_rep.Item2.addChild(op2dns.Key);
                }
            }

            foreach (var rkvp in replacements)
            {
                if (!ret)
                {
                    break;
                }
                // Primitives are removed with removeSubTreeFromGraph, whereas redo removes the
                // history with removeArbitrarySubTreeFromGraph.
                if (rkvp.Value != null && this.hasNode(rkvp.Value.UID) && !this.removeSubTreeFromGraph(rkvp.Value, null))
                {
                    ret = false;
                }
            }
            
            if(shouldBeginLongNodeListOperation)
            {
                this.endLongNodeListOperation();
            }

            return ret;
        }

        /// <summary>
        /// Lists the geometry nodes whose data must be present right away. These are model leaves,
        /// nodes marked IAmRequiredImmediately, nodes with a grandchild operation marked
        /// IHaveParentsRequiredImmediately, nodes with a PropertyApplicatorNode child, and parents
        /// of operations marked IHaveParentsRequiredImmediately.
        /// </summary>
        public static IEnumerable<GeometryNode> GeometryNodeDataRequiredImmediately(CAD3DGraph graph)
        {
            // A null graph or node list yields null, not an empty sequence, so callers must check
            // for it.
            if (graph?.Nodes == null)
            {
                return null;
            }

            var all = graph.Nodes.OfType<GeometryNode>();
            var leaves = all.Where(gn => graph.IsModelLeaf(gn));
            var immediate = all.Where(gn => gn is IAmRequiredImmediately);
            // The node -> child -> grandchild test looks two levels down, to find nodes that feed
            // an operation whose own output feeds an operation needing its parents immediately.
            var childDependent = all.Where(
                gn => gn.Children != null &&
                gn.Children.Any(
                    c => c.Children != null &&
                    c.Children.Any(
                        gc => gc is IHaveParentsRequiredImmediately)));
            var propertyDependent = all.Where(
                gn => gn.Children != null &&
                gn.Children.Any(
                    c => c is PropertyApplicatorNode));
            // Only operations that are both IHaveParentsRequiredImmediately and OperationNode
            // contribute; their non-geometry parents are dropped by the final OfType.
            var parentsDependent = graph.Nodes.OfType<IHaveParentsRequiredImmediately>().
                OfType<OperationNode>().SelectMany(
                operation =>
                {
                    var parents = operation.Parents;
                    return (parents != null ? parents : Enumerable.Empty<CAD3DNode>());
                }).
                OfType<GeometryNode>();
            // Union yields distinct elements across the whole chain, so a node that matches
            // several rules appears once. The query is lazy and reflects the graph at the time it
            // is enumerated.
            return leaves.Concat(immediate).Concat(childDependent).Union(propertyDependent).Union(parentsDependent);
        }

        /// <summary>
        /// Creates a parentless node for a group of imported bolts, applies the bolt data over the
        /// install-to-removal stage range, and adds it to the node list.
        /// </summary>
        public Bolts.ImportedBoltGeometryNode addImportedBoltsGeometryNode(List<Bolts.ImportedBoltGeometryData> boltGeometryDataList, Bolts.ImportedBoltProperty property, string name)
        {
            string id = Guid.NewGuid().ToString();
            // The requested name is registered under the new id and made unique if it is already
            // taken.
            string nm = NodeNames.AddOrMakeUniqueName(id, name);
            Bolts.ImportedBoltGeometryNode ret = new Bolts.ImportedBoltGeometryNode(id, nm, null, this, boltGeometryDataList, property);
            ret.ApplyPropertyForStages(property.ImportedBoltData, property.StagingSettings.InstallStage, property.StagingSettings.RemovalStage);

            this.NodesWritable.Add(ret);

            return ret;
        }

        /// <summary>
        /// Adds a node for a group of imported piles. The node applies the property for the
        /// property's installation-to-removal stage range itself.
        /// </summary>
        public Piles.ImportedPileGeometryNode addImportedPilesGeometryNode(List<LineSegmentStructuralElementGeometry> segmentList, Piles.ImportedPileProperty property, PFPApplicationProperties pfpAppProps, string name)
        {
            string id = Guid.NewGuid().ToString();
            // Names are made unique in the same way as for bolts.
            string nm = NodeNames.AddOrMakeUniqueName(id, name);
            Piles.ImportedPileGeometryNode ret = new Piles.ImportedPileGeometryNode(id, nm, this, segmentList, property, pfpAppProps);

            this.NodesWritable.Add(ret);

            return ret;
        }

        #endregion // UserAPI

        #region External

        /// <summary>
        /// Attached-property accessors for IsExternal on any DependencyObject; the change callback
        /// does nothing.
        /// </summary>
        [Browsable(false)]
        public static bool GetIsExternal(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsExternalProperty);
        }
        public static void SetIsExternal(DependencyObject obj, bool isExternal)
        {
            obj.SetValue(IsExternalProperty, isExternal);
        }
        private static void OnIsExternalChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // no further implementation necessary
        }

        [Browsable(false)]
        public static bool GetIsExternalDivided(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsExternalDividedProperty);
        }
        /// <summary>
        /// Unlike the getter, the setter does nothing when obj is null.
        /// </summary>
        public static void SetIsExternalDivided(DependencyObject obj, bool isExternalDivided)
        {
            obj?.SetValue(IsExternalDividedProperty, isExternalDivided);
        }
        private static void OnIsExternalDividedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // no further implementation necessary
        }

        /// <summary>
        /// Brings the IsExternalDivided flag on External in line with ExternalSubTreeExists, and
        /// writes it only when the value differs.
        /// </summary>
        public void SetIsExternalDivided()
        {
            if (External == null)
            {
                return;
            }
            bool isExternalDivided = this.ExternalSubTreeExists;
            if (GetIsExternalDivided(External) != isExternalDivided)
            {
                SetIsExternalDivided(External, isExternalDivided);
            }
        }

        /// <summary>
        /// True when External is set but no longer counts as an external volume leaf: it is not an
        /// external piece, its role is neither geology nor excavation, or it has an
        /// IExternalModifier child.
        /// </summary>
        public bool ExternalSubTreeExists
        {
            get
            {
                return External != null && !this.GetIsExternalVolumeLeaf(External);
            }
        }

        [Browsable(false)]
        public static bool GetIsExternalPiece(DependencyObject obj)
        {
            // A null object reads as not being an external piece.
            return obj != null && (bool)obj.GetValue(IsExternalPieceProperty);
        }
        public static void SetIsExternalPiece(DependencyObject obj, bool isExternalPiece)
        {
            obj.SetValue(IsExternalPieceProperty, isExternalPiece);
            // Marking a piece as external also makes it non-deletable with the external message;
            // setting false leaves those two flags as they are.
            if (isExternalPiece)
            {
                //pieces of external cannot be deleted
                SetIsNonDeletablePiece(obj, isExternalPiece);
                SetNonDeletableMessage(obj, EXTERNAL_NON_DELETABLE_MSG);
            }
        }
        private static void OnIsExternalPieceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // no further implementation necessary
        }

        /// <returns>true if graph has no simplifications and new external node is set</returns>
        public virtual bool setExternal(GeometryNode newExt)
        {
            // The base graph never sets an external node; derived graphs supply the behaviour.
            return false;
        }

        /// <summary>
        /// Set new external node.
        /// </summary>
        /// <param name="oldSubTrees">All previous subtrees in activation order (parents dependency order)</param>
        /// <returns>True is successful</returns>
        public virtual bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, bool remove_divided = true)
        {
            // The out list is assigned empty so callers can enumerate it even though the base
            // reports failure.
            oldSubTrees = new List<OperationNode>();
            return false;
        }

        public virtual bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees, bool remove_divided = true)
        {
            oldSubTrees = new List<OperationNode>();
            newSubTrees = new List<OperationNode>();
            return false;
        }

        #endregion // External

        #region ExternalShell

        /// <summary>
        /// Read-only here; _external is assigned elsewhere in the class.
        /// </summary>
        public virtual GeometryNode External { get { return _external; } }

        public virtual Mesh ExternalShell
        {
            get
            {
                // The shell is built on first access and cached. A null result is not kept, so a
                // failed build is tried again on the next access.
                _external_shell = _external_shell ?? ExternalConstruct(ConstructType.Shell);
                return _external_shell;
            }
        }

        /// <summary>
        /// Drops the cached shell only when the action's Affects map holds "External" set to true;
        /// a null action or map does nothing.
        /// </summary>
        public void InvalidateExternalShell(UndoableAction action)
        {
            if (action?.Affects == null)
            {
                return;
            }
            bool isAffected;
            if (action.Affects.TryGetValue("External", out isAffected) && isAffected)
            {
                this.InvalidateExternalShell();
            }
        }

        public void InvalidateExternalShell()
        {
            _external_shell = null;
        }

        public bool IsExternalDivided
        {
            get
            {
                // && binds tighter than ||, so this reads as (External set and flagged divided) or
                // more than one external piece.
                return this.External != null && GetIsExternalDivided(this.External) || this.HasMoreThanOneExternalPiece();
            }
        }

        public bool HasAnyExternalPiece
        {
            get
            {
                if (GeometryNodeEnumerator != null)
                {
                    // Stops at the first geometry node flagged as an external piece.
                    return GeometryNodeEnumerator.Any(gn =>
                    {
                        return GetIsExternalPiece(gn);
                    });
                }

                return false;
            }
        }

        /// <summary>
        /// Counts external pieces but returns as soon as a second one is found, so long node lists
        /// are not fully scanned.
        /// </summary>
        public bool HasMoreThanOneExternalPiece()
        {
            if (GeometryNodeEnumerator == null)
            {
                return false;
            }
            int n_pieces = 0;
            foreach (var gn in GeometryNodeEnumerator)
            {
                if (GetIsExternalPiece(gn))
                {
                    n_pieces++;
                }
                if (n_pieces > 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Not cached: each access builds the merged mesh again.
        /// </summary>
        public virtual Mesh ExternalMerged => ExternalConstruct(ConstructType.Merged);

        /// <summary>
        /// Builds a mesh from the external volume leaves. When they are conformal,
        /// ConformalConstruct does the work; otherwise only a Shell request falls back to the
        /// legacy shell, and a Merged request returns null.
        /// </summary>
        public Mesh ExternalConstruct(ConstructType type)
        {
            IList<GeometryNode> ext_leaves = this.getExternalVolumeLeaves();
            if (ext_leaves == null || ext_leaves.Count == 0)
            {
                return null;
            }
            Mesh construct = null;
            Stats stats;
            if (Geometer.CheckConformity(ext_leaves, out stats))
            {
                construct = ConformalConstruct(ext_leaves, type);
            }
            else
            {
                if (type == ConstructType.Shell)
                {
                    construct = Geometer.ConvertToMesh(Legacy.ExternalShell(this));
                }
            }
            return construct;
        }

        /// <summary>
        /// Joins the nodes' sub-meshes into one mesh, as a conformal union for Shell or a merge for
        /// Merged. Returns null for null input, any other construct type, or a result that is not
        /// exactly one mesh.
        /// </summary>
        public static Mesh ConformalConstruct(IEnumerable<IGraphGeometryNode> igns, ConstructType type)
        {
            if (igns == null)
            {
                return null;
            }
            // Nodes without a sub-mesh, or whose mesh lacks triangles (Ts) or vertices (Vs), are
            // silently left out.
            var igns_cm = igns.Select(ign => ign?.Sub?.Mesh).Where(cm => cm?.Ts != null && cm?.Vs != null);
            IEnumerable<Mesh> input_poly_soups = igns_cm.Select(cm => cm.Input);
            List<Mesh> output_construct = null;
            switch (type)
            {
                case ConstructType.Shell:
                    output_construct = CM2Util.Boolean.Conformal.Union(input_poly_soups);
                    break;
                case ConstructType.Merged:
                    output_construct = CM2Util.Boolean.Conformal.Merge(input_poly_soups);
                    break;
            }
            // A union that splits into, say, two disjoint pieces gives a count of 2 and is
            // rejected.
            if (output_construct == null || output_construct.Count != 1)
            {
                return null;
            }
            Mesh ret = output_construct.First();
            // The bounding box is computed only when missing, so callers can rely on BoxMin and
            // BoxMax being set.
            if (ret.BoxMin == null || ret.BoxMax == null)
            {
                ret.UpdateBoundingBox();
            }
            return ret;
        }

        /// <summary>
        /// Rechecks conformity on every access; the stats are discarded.
        /// </summary>
        public bool IsExternalConformal
        {
            get
            {
                Stats ignore;
                return Geometer.CheckConformity(getExternalVolumeLeaves(), out ignore);
            }
        }

        /// <summary>
        /// Folds the bounding boxes of all external volume leaves into one box. Returns false when
        /// there are no leaves.
        /// </summary>
        public bool BoundingBoxOfExternalShell(out Point3D min, out Point3D max)
        {
            min = CustomVector.MinPoint();
            max = CustomVector.MaxPoint();
            IList<GeometryNode> volumes = this.getExternalVolumeLeaves();
            if (volumes == null || volumes.Count == 0)
            {
                return false;
            }
            // The running min and max are reseeded through CustomVector before the fold.
            CustomVector.MaxPoint(min);
            CustomVector.MinPoint(max);
            foreach (GeometryNode gn in volumes)
            {
                Entity cleanEntity = gn?.CleanEntity;
                if (cleanEntity != null)
                {
                    // Leaves whose box is missing get it computed; leaves that still have no box,
                    // or no clean entity, are skipped.
                    if (cleanEntity.BoxMin == null || cleanEntity.BoxMax == null)
                    {
                        cleanEntity.UpdateBoundingBox();
                    }
                    if (cleanEntity.BoxMin != null && cleanEntity.BoxMax != null)
                    {
                        // Per-axis fold: boxes (0,0,0)-(1,1,1) and (-2,0.5,0)-(0.5,3,1) give
                        // (-2,0,0)-(1,3,1).
                        min.X = min.X < cleanEntity.BoxMin.X ? min.X : cleanEntity.BoxMin.X;
                        min.Y = min.Y < cleanEntity.BoxMin.Y ? min.Y : cleanEntity.BoxMin.Y;
                        min.Z = min.Z < cleanEntity.BoxMin.Z ? min.Z : cleanEntity.BoxMin.Z;

                        max.X = max.X > cleanEntity.BoxMax.X ? max.X : cleanEntity.BoxMax.X;
                        max.Y = max.Y > cleanEntity.BoxMax.Y ? max.Y : cleanEntity.BoxMax.Y;
                        max.Z = max.Z > cleanEntity.BoxMax.Z ? max.Z : cleanEntity.BoxMax.Z;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// An external volume leaf is an external piece whose role is geology or excavation and
        /// that has no IExternalModifier child operation.
        /// </summary>
        public virtual bool GetIsExternalVolumeLeaf(GeometryNode gn)
        {
            if (!GetIsExternalPiece(gn))
            {
                return false;
            }
            if (gn.Role != GEOLOGY_ROLE && gn.Role != EXCAVATION_ROLE)
            {
                return false;
            }
            return !gn.Children.Any(o => { return o is IExternalModifier; });
        }

        /// <summary>
        /// Splits the single external leaf along predivided pieces found among the volume leaves.
        /// wasExternalDivided is true only when the lean split was added; every early exit leaves
        /// it false.
        /// </summary>
        public virtual bool createPredefinedRegions(out bool wasExternalDivided, ListChanges<CAD3DNode> nodeIndexInList)
        {
            wasExternalDivided = false;
            IList<GeometryNode> externalLeaves = this.getExternalVolumeLeaves();
            // Exactly one external leaf is required; zero or several end the call.
            if (externalLeaves == null || externalLeaves.Count != 1)
            {
                return false;
            }

            IEnumerable<GeometryNode> ignVolumes = this.getVolumeLeaves();
            if (ignVolumes == null)
            {
                return false;
            }

            var predividedPieces = ignVolumes.OfType<PredividedExternalPieceNode>().ToList();
            if (predividedPieces.Count == 0)
            {
                return false;
            }

            Stats csStats;
            // The predivided pieces must form a conformal set, or the split is not attempted.
            if (!Geometer.CheckConformity(predividedPieces, out csStats))
            {
                return false;
            }

            IDNodeMap gns = new IDNodeMap();
            IDNodeLightMap splitPieceLights = new IDNodeLightMap(this);
            IDNodeLightMap extUsed = new IDNodeLightMap(this);
            // The same uid is used for the light node below and for addLeanExternalSplit, which
            // ties the two together.
            string uid = System.Guid.NewGuid().ToString();
            foreach (GeometryNode gn in externalLeaves)
            {
                if(gn == null)
                {
                    continue;
                }
                // Captures the leaf's id, name, clean entity, role, staged properties and sub-mesh
                // in a light split node registered in splitPieceLights.
                var li = new ExternalSplitNodeLight(splitPieceLights, uid, gn.UID, gn.Name, gn.CleanEntity, gn.Role, gn.AppliedProperties.OrderedStageValues().ToArray(), null, null, true, false, null, null, gn.Sub);
                extUsed.Add(li);
            }

            // Null leaves are skipped above, so this also fails when the one leaf was null.
            if (extUsed.Count != 1)
            {
                return false;
            }
            this.addExternalPredefinedSplit(extUsed.Single(), predividedPieces);

            foreach (PredividedExternalPieceNode gn in predividedPieces)
            {
                gns.Add(gn);
            }

            // The split runs over the external leaf plus all predivided pieces; Union drops a node
            // listed in both.
            List<GeometryNode> gnsForSplit = externalLeaves.Union(gns.ToDerivedValueList<GeometryNode>()).ToList();
            this.beginLongNodeListOperation();
            wasExternalDivided = this.addLeanExternalSplit(uid, gnsForSplit, splitPieceLights, nodeIndexInList) != null;
            this.endLongNodeListOperation();
            if (!wasExternalDivided)
            {
                return false;
            }

            // After a successful split, the divided flag on External is brought up to date.
            SetIsExternalDivided();
            return wasExternalDivided;
        }

        #endregion // ExternalShell

        #region Operations

        /// <summary>
        /// Creates the divide operation through RunOnGUIIfPossible, passing bw, and then hands it
        /// to addGeomProcOperationNode with the same arguments. The other add methods in this
        /// region follow the same pattern.
        /// </summary>
        public DivideAllOperationNode addDivideAll(IEnumerable<IGraphGeometryNode> inactive_exps = null, IEnumerable<IGraphGeometryNode> inactive_spls = null, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            DivideAllOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                op = new DivideAllOperationNode(
                Guid.NewGuid().ToString(), "<divide>", inactive_exps, inactive_spls, this, gpa, bw);
            }), bw);
            return this.addGeomProcOperationNode<DivideAllOperationNode>(op, gpa, bw);
        }

        public ConditionExternalOperation addExternalConditioner(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            ConditionExternalOperation op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                op = new ConditionExternalOperation(Guid.NewGuid().ToString(), "<condition>", this, gpa, bw);
            }), bw);
            return this.addGeomProcOperationNode<ConditionExternalOperation>(op, gpa, bw);
        }
        /// <summary>
        /// partitions gives the voxel counts along X, Y and Z, which are passed straight to the
        /// operation.
        /// </summary>
        public VoxelizeExternalOperation addExternalVoxelizer((int X, int Y, int Z) partitions, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            VoxelizeExternalOperation op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                op = new VoxelizeExternalOperation(Guid.NewGuid().ToString(), "<voxelize>", this, partitions, gpa, bw);
            }), bw);
            return this.addGeomProcOperationNode<VoxelizeExternalOperation>(op, gpa, bw);
        }
        /// <summary>
        /// keep_pieces_outside_external is passed to the crop operation unchanged along with the
        /// cropper node.
        /// </summary>
        public CropExternalOperation addExternalCropper(GeometryNode cropper, bool keep_pieces_outside_external, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            CropExternalOperation op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                op = new CropExternalOperation(cropper, keep_pieces_outside_external, Guid.NewGuid().ToString(), "<crop>", this, gpa, bw);
            }), bw);
            return this.addGeomProcOperationNode<CropExternalOperation>(op, gpa, bw);
        }
        /// <summary>
        /// Builds a DivideByStrataBoundaryOperation but returns it as a DivideAllOperationNode.
        /// </summary>
        public DivideAllOperationNode addDivideByStrataBoundary(IEnumerable<IGraphGeometryNode> inactive_exps = null, IEnumerable<IGraphGeometryNode> inactive_spls = null, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            DivideByStrataBoundaryOperation op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
            {
                op = new DivideByStrataBoundaryOperation(
                Guid.NewGuid().ToString(), "<divide>", inactive_exps, inactive_spls, this, gpa, bw);
            }), bw);
            return this.addGeomProcOperationNode<DivideByStrataBoundaryOperation>(op, gpa, bw);
        }

        #endregion // Operations
    }
}
