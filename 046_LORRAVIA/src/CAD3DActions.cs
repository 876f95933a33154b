/*
 * Undoable edit actions on a CAD3DGraph that delete, discard, add, copy, edit, extrude,
 * extrude-and-cut and revolve geometry nodes. Each action takes its inputs in the constructor and
 * builds its new nodes on the first Do. Later Do calls (redo) hand the same node objects back to
 * the graph with addExistingNode, and Undo takes them out with removeSubTreeFromGraph. Deleting
 * and discarding wrap their work in the graph's BeginTotalSuppression and EndTotalSuppression when
 * more than two items are involved. The creation actions hide their source nodes through
 * IsVisibleOverride when they succeed and show them again on a successful undo.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA.IO;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    #region DeleteNodes
    /// <summary>
    /// Composite delete. SetupAction builds one sub-action per distinct node to delete, in
    /// topological order. Do runs the sub-actions in that order and Undo runs them in reverse.
    /// </summary>
    public abstract class DeleteMultipleNodesAction : UndoableAction
    {
        /// <summary>
        /// Stays false unless the constructor ran SetupAction (doPreActions true) or a derived
        /// class sets it.
        /// </summary>
        public bool IsOK { get; protected set; }
        public string ErrorMsg { get; protected set; }
        /// <summary>
        /// Returns the node list exactly as given to the constructor, not the sorted and
        /// deduplicated set that the sub-actions act on.
        /// </summary>
        public IReadOnlyList<CAD3DNode> DeletedNodes { get { return _nodes; } }
        /// <summary>
        /// Decided in Do and read again in Undo, so Undo brackets the restore the same way Do
        /// bracketed the delete. If Undo runs before any Do, it sees false.
        /// </summary>
        private bool _suppress_deletion = false;
        private CAD3DGraph _geomGraph;

        protected IReadOnlyList<CAD3DNode> _nodes;
        /// <summary>
        /// Starts as an empty list, so getAnySubActionsAffectKey and Do work even when SetupAction
        /// never ran. In that case Do runs no sub-actions but still calls PostProcessNodesDeleted.
        /// </summary>
        protected List<UndoableAction> _deleteSubActions = new List<UndoableAction>();

        /// <summary>
        /// With doPreActions false, no sub-actions are built here, and IsOK and ErrorMsg stay at
        /// their defaults.
        /// </summary>
        public DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes, CAD3DGraph geomGraph, bool doPreActions, bool addAffectsResults) : 
            base("Delete multiple nodes")
        {
            _nodes = nodes;
            _geomGraph = geomGraph;

            // Only sets the "Results" key. When addAffectsResults is false, whatever the base
            // constructor put in Affects is left as it is.
            if (addAffectsResults)
            {
                this.Affects["Results"] = true;
            }

            if (doPreActions)
            {
                string msg;
                IsOK = this.SetupAction(out msg);
                ErrorMsg = msg;
            }

            // A single node replaces the default label with its own name. For example, a node
            // named "Wall1" gives "Delete Wall1".
            if (nodes.Count == 1)
                Name = "Delete " + nodes[0].Name;

        }

        /// <summary>
        /// Fails the whole batch as soon as any input is an external piece. The list has already
        /// been reset at that point, so a failed setup leaves no sub-actions and an empty list.
        /// </summary>
        protected virtual bool SetupAction(out string error_str)
        {
            _deleteSubActions = new List<UndoableAction>();
            foreach (var node in _nodes)
            {
                if (CAD3DGraph.GetIsExternalPiece(node))
                {
                    error_str = "Cannot delete an entity used for another operation, or a piece of the External volume." + Environment.NewLine + "To remove a piece of the External volume, set its Role as Construction, then use \"Discard Selected Construction Geometry\".";
                    return false;
                }
            }

            // Inputs are mapped, deduplicated and ordered by CAD3DGraph.topoSort, and the
            // sub-actions are created in that order.
            var sortedNodesToDelete = getSortedNodesToDelete(_nodes);

            // Shared across every AddSubAction call, so two inputs that resolve to the same node
            // produce only one sub-action.
            var uniqueNodesToDelete = new HashSet<CAD3DNode>();
            this.AddSubActions(sortedNodesToDelete, uniqueNodesToDelete);
            error_str = "";
            return true;
        }

        /// <summary>
        /// Each input is mapped through DeleteNodeAction.getNodeToDelete. Null inputs and null
        /// mappings are dropped, Distinct removes repeats, and the remainder is topologically
        /// sorted. For example, [A, B, null] where A and B both map to P gives [P]. A null list
        /// gives an empty list.
        /// </summary>
        public static IList<CAD3DNode> getSortedNodesToDelete(IReadOnlyList<CAD3DNode> nodes)
        {
            IList<CAD3DNode> result;
            if (nodes == null)
            {
                result = new List<CAD3DNode>();
            }
            else
            {
                // Both topoSort flags are passed as false, and the sorted result comes back
                // through the out parameter.
                CAD3DGraph.topoSort(nodes.Select(n => { return n != null ? DeleteNodeAction.getNodeToDelete(n): null; }).Where(n => { return n != null; })
                    .Distinct().ToList(), false, false, out result);
            }
            return result;
        }

        /// <summary>
        /// Scans the sub-actions and stops at the first one whose Affects has the key set to true.
        /// A missing key, a false value, a null action or an empty list all leave the result false.
        /// </summary>
        public bool getAnySubActionsAffectKey(string key)
        {
            bool result = false;
            if(_deleteSubActions != null)
            {
                foreach(var action in _deleteSubActions)
                {
                    bool value;
                    if(action?.Affects != null && action.Affects.TryGetValue(key, out value))
                    {
                        if(value)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Virtual so a derived class can add more sub-actions. The default adds one per sorted
        /// node, and AddSubAction skips duplicates.
        /// </summary>
        protected virtual void AddSubActions(IList<CAD3DNode> sortedNodes, HashSet<CAD3DNode> uniqueNodesToDelete)
        {
            foreach (var node in sortedNodes)
            {
                this.AddSubAction(node, uniqueNodesToDelete);
            }

        }

        /// <summary>
        /// Returns the node recorded for uniqueness, or null when that node was already recorded,
        /// in which case no sub-action is added.
        /// </summary>
        protected CAD3DNode AddSubAction(CAD3DNode node, HashSet<CAD3DNode> uniqueNodesToDelete)
        {
            CAD3DNode nodeToDelete = null;
            UndoableAction nextAction = null;
            // A load operation node is tracked and deleted as itself through DeleteLoadAction. It
            // is not mapped through getNodeToDelete.
            if (node is LoadOperationNode)
            {
                var nodeAsLoad = node as LoadOperationNode;
                CAD3DNode loadNodeToDelete = node;
                if (!uniqueNodesToDelete.Contains(loadNodeToDelete))
                {
                    nodeToDelete = loadNodeToDelete;
                    nextAction = new DeleteLoadAction(node.GeomGraph, nodeAsLoad);
                }
            }
            else
            {
                // Uniqueness is checked on the mapped node, but DeleteNodeAction receives the
                // original node.
                CAD3DNode tempNodeToDelete = DeleteNodeAction.getNodeToDelete(node);
                if (!uniqueNodesToDelete.Contains(tempNodeToDelete))
                {
                    nodeToDelete = tempNodeToDelete;
                    nextAction = new DeleteNodeAction(node.GeomGraph, node);
                }
            }

            // The mapped node and its sub-action are recorded together, so the set and the list
            // stay in step.
            if(nextAction != null)
            {
                uniqueNodesToDelete.Add(nodeToDelete);
                _deleteSubActions.Add(nextAction);
            }
            return nodeToDelete;
        }

        /// <summary>
        /// Runs every sub-action even after one fails, because &amp;= evaluates its right side
        /// every time. The result is false if any sub-action returned false.
        /// </summary>
        public override bool Do()
        {
            bool retval = true;

            // The threshold counts sub-actions, not input nodes. For example, 3 sub-actions
            // bracket the loop with suppression and 2 do not.
            _suppress_deletion = (_deleteSubActions.Count > 2);

            if (_suppress_deletion)
                _geomGraph.BeginTotalSuppression();

           foreach (var node in _deleteSubActions)
            {
                retval &= node.Do();
            }

            if (_suppress_deletion)
                _geomGraph.EndTotalSuppression();

            // Only the GeometryNode instances from the original input list are passed. This call
            // happens whether or not the sub-actions succeeded.
            _geomGraph.PostProcessNodesDeleted(_nodes.OfType<GeometryNode>().ToList());

            return retval;
        }

        /// <summary>
        /// Undoes the sub-actions from last to first, so the node deleted last is restored first,
        /// reversing the topological order used by Do. Like Do, it keeps going after a failure.
        /// </summary>
        public override bool Undo()
        {
            bool retval = true;

            if (_suppress_deletion)
                _geomGraph.BeginTotalSuppression();

            for (int i = _deleteSubActions.Count - 1; i >= 0; i--)
            {
                retval &= _deleteSubActions[i].Undo();
            }

            if (_suppress_deletion)
                _geomGraph.EndTotalSuppression();

            return retval;
        }
    }
    #endregion 
    #region DiscardNodes
    /// <summary>
    /// Replaces each node with a DiscardedOperationNode through graph.addDiscard. It remembers each
    /// node's previous role and applied properties by UID, so Undo can give them back.
    /// </summary>
    public class DiscardNodesAction : UndoableAction
    {
        protected CAD3DGraph _graph;
        /// <summary>
        /// Enumerated many times (Count, First, Any and several foreach loops), so each pass walks
        /// the same sequence again.
        /// </summary>
        protected IEnumerable<GeometryNode> _toDiscard;
        /// <summary>
        /// Keyed by GeometryNode.UID and filled on the first Do from addDiscard's out values,
        /// including for nodes whose discard failed.
        /// </summary>
        protected Dictionary<string, StageDictionary<PropertyData>> _discardedAppliedProperties;
        protected Dictionary<string, string> _discardedRole;
        /// <summary>
        /// Null until the first Do. A non-null list sends later Do calls down the re-add branch.
        /// </summary>
        protected List<DiscardedOperationNode> _newNodes;
        /// <summary>
        /// More than two nodes turns on suppression for both Do and Undo. For example, 3 nodes use
        /// it and 2 do not.
        /// </summary>
        protected readonly bool _shouldUseSuppression;
        /// <summary>
        /// One entry per node that failed to discard, holding the node and its message. Entries are
        /// only added on the first Do.
        /// </summary>
        public List<Tuple<GeometryNode, string>> ErrorSet = new List<Tuple<GeometryNode, string>>();
        public DiscardNodesAction(CAD3DGraph graph, IEnumerable<GeometryNode> toDiscard) : 
            base(toDiscard.Count() == 1 ? ("Discard " + toDiscard.First().Name) : "Discarding Nodes")
        {
            _graph = graph;
            _toDiscard = toDiscard;
            _newNodes = null;
            _shouldUseSuppression = _toDiscard.Count() > 2;

            // Mesh and Results are both flagged when any node has the excavation or geology role;
            // otherwise both are set to false.
            bool hasMeshOrBC = _toDiscard.Any(n => { return n.Role == CAD3DGraph.EXCAVATION_ROLE || n.Role == CAD3DGraph.GEOLOGY_ROLE; });
            this.Affects["Mesh"] = hasMeshOrBC;
            this.Affects["Results"] = hasMeshOrBC;
        }

        public override bool Do()
        {
            bool retval = true;
            this.Log = "";
            // Overwritten by each addDiscard call, so the overall Log only carries the warning
            // from the last node processed.
            string warning = null;
            if (_shouldUseSuppression)
            {
                _graph.BeginTotalSuppression();
            }

            // The first run creates the discard nodes. Later runs put the same
            // DiscardedOperationNode objects back with addExistingNode.
            if (_newNodes == null)
            {
                _newNodes = new List<DiscardedOperationNode>(_toDiscard.Count());
                _discardedRole = new Dictionary<string, string>(_toDiscard.Count());
                _discardedAppliedProperties = new Dictionary<string, StageDictionary<PropertyData>>(_toDiscard.Count());
                foreach (var discard in _toDiscard)
                {
                    StageDictionary<PropertyData> oldAppliedProperties;
                    string oldRole;
                    // The graph is passed both as the receiver and as an argument. The old role
                    // and properties come back through the out parameters.
                    var newNode = _graph.addDiscard(discard, _graph, out oldAppliedProperties, out oldRole, out warning);
                    if (newNode != null)
                    {
                        // The source node is deselected only when its discard node was created.
                        discard.IsSelected = false;
                        _newNodes.Add(newNode);
                    }
                    else
                    {
                        var newError = "Failed to discard " + discard.Name + ".";
                        if (warning != null)
                        {
                            newError += " " + warning;
                        }
                        ErrorSet.Add(Tuple.Create(discard, newError));
                        retval = false;
                    }
                    // Stored even when the discard failed, so Undo's lookups by UID find an entry
                    // for every node in _toDiscard.
                    _discardedRole[discard.UID] = oldRole;
                    _discardedAppliedProperties[discard.UID] = oldAppliedProperties;
                    
                }
            }
            else
            {
                // Keeps re-adding after a failure and ANDs every result.
                foreach (var discard in _newNodes)
                {
                    retval &= _graph.addExistingNode(discard);
                }
            }
            // Hiding happens only when every node succeeded. On any failure, discard nodes already
            // added stay in the graph and nothing is hidden.
            if (retval)
            {
                foreach (GeometryNode toDiscard in _toDiscard)
                {
                    // Hides the discarded node together with every ancestor that feeds nothing
                    // else, found by the helper below.
                    var addedNodes = collectAncestorsWithoutOtherChildren(toDiscard);
    
                    foreach (var discard in addedNodes)
                    {
                        discard.IsVisibleOverride = false;
                    }
                }
            }
            else
            {
                // Uses the per-run failure text rather than the per-node messages kept in
                // ErrorSet.
                this.Log = "Failed to discard all nodes.";
                if (warning != null)
                {
                    this.Log += " " + warning;
                }
            }
            if (_shouldUseSuppression)
            {
                _graph.EndTotalSuppression();
            }
            return retval;
        }
        
        /// <summary>
        /// Removes every discard node and keeps going after a failure. The old role, properties and
        /// visibility are restored only when all removals succeeded.
        /// </summary>
        public override bool Undo()
        {
            bool retval = true;
            this.Log = "";
            if (_shouldUseSuppression)
            {
                _graph.BeginTotalSuppression();
            }
            // Uses the nodes created on the first Do, so Undo expects Do to have run first.
            foreach (var discard in _newNodes)
            {
                retval &= _graph.removeSubTreeFromGraph(discard, null);
            }
            if (retval)
            {
                foreach (GeometryNode toDiscard in _toDiscard)
                {
                    toDiscard.Role = this._discardedRole[toDiscard.UID];
                    toDiscard.AppliedProperties.CopyFrom(_discardedAppliedProperties[toDiscard.UID]);
                    // Both flags are set unconditionally rather than from values saved in Do.
                    toDiscard.hide_from_visibility_tree = false;
                    toDiscard.IsVisibleOverride = true;
                }
            }
            else
            {
                this.Log = "Failed to add back some discarded nodes.";
            }
            if (_shouldUseSuppression)
            {
                _graph.EndTotalSuppression();
            }
            return retval;
        }
        
        /// <summary>
        /// Collects the ancestors without other children.
        /// </summary>
        /// <param name="descendant">The descendant.</param>
        /// <returns>The descendant and its collected ancestors.</returns>
        private static HashSet<GeometryNode> collectAncestorsWithoutOtherChildren(GeometryNode descendant)
        {
            var ancestors = new HashSet<GeometryNode>();
            // The visited set is seeded with the start node so the walk never comes back to it.
            // Each parent is examined at most once.
            var visited = new HashSet<GeometryNode>() { descendant };
            collectAncestorsWithoutOtherChildren(descendant, ancestors, visited);
            return ancestors;
        }

        /// <summary>
        /// Collects the ancestors without other children.
        /// </summary>
        /// <param name="descendant">The descendant.</param>
        /// <param name="ancestors">The ancestors.</param>
        private static void collectAncestorsWithoutOtherChildren(GeometryNode descendant, HashSet<GeometryNode> ancestors, HashSet<GeometryNode> visited)
        {
            // The descendant itself is always part of the result.
            ancestors.Add(descendant);
            if (descendant.ParentOperation != null && descendant.ParentOperation.Parents != null)
            {
                foreach (GeometryNode parNode in descendant.ParentOperation.Parents)
                {
                    if (!visited.Contains(parNode))
                    {
                        visited.Add(parNode);
                        if (!ancestors.Contains(parNode))
                        {
                            // A parent qualifies when every operation it feeds outputs only the
                            // current descendant. For example, parent P whose only child operation
                            // outputs only D qualifies, but if that operation also outputs E, P is
                            // left out. All returns true on an empty sequence, so a parent with no
                            // child operations also qualifies.
                            bool allParentChildrenAreInSubTree =
                                parNode.Children.All(p =>
                                    p.Children.All(gn => gn == descendant));
                            // The recursion continues from the parent, so grandparents are tested
                            // against that parent, not against the original node.
                            if (allParentChildrenAreInSubTree)
                            {
                                collectAncestorsWithoutOtherChildren(parNode, ancestors, visited);
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion 
    #region AddPrimitiveGeomAction
    /// <summary>
    /// The first Do creates one PrimitiveGeomNode from the given entities. Redo puts the same node
    /// back, and Undo removes it. Scale factors are recomputed after each of these.
    /// </summary>
    public class AddPrimitiveGeomAction : UndoableAction
    {
        CAD3DGraph _graph;
        /// <summary>
        /// Property applied to the new geometry.
        /// </summary>
        PropertyData _appliedProperty;

        string _primitiveName;
        Entity _originalEntity;
        Entity _cleanEntity;
        public string _role;
        PrimitiveParameters _parameters;
        /// <summary>
        /// Only the second constructor can change this. The first always creates sub-entities.
        /// </summary>
        protected bool _createSubEntities = true;
        public PrimitiveGeomNode NewNode { get; private set; }
        public PrimitiveParameters Parameters { get { return _parameters; } }
        public BCApplicationWizardParameters application_data { get; set; }


        /// <summary>
        /// AddPrimitiveGeomAction constructor.
        /// One of the entities can be null.
        /// </summary>
        /// <param name="graph">The graph.</param>
        /// <param name="primitiveName">The primitive name.</param>
        /// <param name="property">The applied property.</param>
        /// <param name="origEntity">The original entity.</param>
        /// <param name="cleanEntity">The clean entity.</param>
        public AddPrimitiveGeomAction(CAD3DGraph graph, string primitiveName, PropertyData property,
            Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters paramters = null, BCApplicationWizardParameters bc_params = null) :
            base("Add Primitive " + primitiveName)
        {
            this._graph = graph;
            _primitiveName = primitiveName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            _role = role;
            _parameters = paramters;
            this.NewNode = null;
            _appliedProperty = property;
            graph.SetAffectsFlagsForCommonActions(this);
        }

        /// <summary>
        /// Unlike the first constructor, this one takes no property. It uses the graph's default
        /// property for the role and accepts a create_subentities flag.
        /// </summary>
        public AddPrimitiveGeomAction(CAD3DGraph graph, string primitiveName,
            Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters paramters = null, BCApplicationWizardParameters bc_params = null, bool create_subentities = true) :
            base("Add Primitive " + primitiveName)
        {
            this._graph = graph;
            _primitiveName = primitiveName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            _role = role;
            _parameters = paramters;
            this.NewNode = null;
            _createSubEntities = create_subentities;
            _appliedProperty = graph.GetDefaultProperty(_role);
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public override bool Do()
        {
            bool retval = false;
            this.Log = "";
            if (this.NewNode == null)
            {
                // With both entities null nothing is created and NewNode stays null, so the next
                // Do takes the creation branch again.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create primitive.";
                }
                else
                {
                    // The third-from-last argument is passed as a constant false. The explicit
                    // property, the sub-entity flag and the parameters are forwarded as stored.
                    this.NewNode = _graph.addPrimitive(_originalEntity, _cleanEntity, _primitiveName, _role, _appliedProperty, _createSubEntities, false, _parameters);
                    if (this.NewNode == null)
                    {
                        Log = "Failed to add " + _primitiveName;
                    }
                    else
                    {
                        retval = true;
                    }
                }
            }
            else
            {
                // Redo re-inserts the node created earlier instead of building a new one.
                retval = _graph.addExistingNode(this.NewNode);
                if (!retval)
                {
                    Log = "Failed to add " + _primitiveName;
                }
            }
            // Runs whether or not the add succeeded.
            _graph.computeScaleFactors();
            return retval;
        }

        /// <summary>
        /// Post-processing and scale-factor recomputation run even when removal failed. NewNode is
        /// kept so a redo can re-add it.
        /// </summary>
        public override bool Undo()
        {
            this.Log = "";
            bool retval = _graph.removeSubTreeFromGraph(this.NewNode, null);
            if (!retval)
            {
                Log = "Failed to remove " + _primitiveName;
            }
            _graph.PostProcessNodeDeleted(this.NewNode);
            _graph.computeScaleFactors();
            return retval;
        }
    }
    #endregion 
    #region EditPrimitiveGeomAction

    /// <summary>
    /// Swaps a primitive's clean entity between the new and old versions, rebuilds the original
    /// entity from it, and sets the matching parameters. Do and Undo are symmetric and both return
    /// true unless the new entity is missing.
    /// </summary>
    public class EditPrimitiveGeomAction : UndoableAction
    {

        bool _notifyOnUpdateOriginalFromClean;
        PrimitiveGeomNode _node;
        Entity _newCleanEntity;
        Entity _oldCleanEntity;

        PrimitiveParameters _newParams;
        PrimitiveParameters _oldParams;

        public EditPrimitiveGeomAction(PrimitiveGeomNode node, Entity newCleanEntity, Entity oldCleanEntity,
            PrimitiveParameters newParams = null, PrimitiveParameters oldParams = null, bool notifyOnUpdateOriginalFromClean = false) :
            base("Edit Primitive " + node.Name)
        {
            _node = node;
            // Clones are taken here, so later edits to the caller's entities do not change what Do
            // and Undo apply. Every redo reuses the same cloned instance.
            _newCleanEntity = (Entity)newCleanEntity.Clone();
            _oldCleanEntity = (Entity)oldCleanEntity.Clone();
            _newParams = newParams;
            _oldParams = oldParams;
            _notifyOnUpdateOriginalFromClean = notifyOnUpdateOriginalFromClean;
            node.GeomGraph.SetAffectsFlagsForCommonActions(this, node.Role);
        }

        /// <summary>
        /// Order matters here. The clean entity is set first, because updateOriginalEntityFromClean
        /// works from the clean entity just set.
        /// </summary>
        public override bool Do()
        {
            this.Log = "";
            if(_newCleanEntity == null)
            {
                this.Log = "Could not create edited primitive.";
                return false;
            }
            _node.setCleanEntity(_newCleanEntity, false, true);
            _node.updateOriginalEntityFromClean(_notifyOnUpdateOriginalFromClean);
            _node.GeometryPrimitiveParameters = _newParams;
            return true;
        }

        /// <summary>
        /// Restores the old clone and the old parameters in the same order Do used.
        /// </summary>
        public override bool Undo()
        {
            this.Log = "";
            _node.setCleanEntity(_oldCleanEntity, false, true);
            _node.updateOriginalEntityFromClean(_notifyOnUpdateOriginalFromClean);
            _node.GeometryPrimitiveParameters = _oldParams;
            return true;
        }
        public PrimitiveGeomNode AffectedNode
        {
            get { return _node; }
        }
    }
    #endregion
    #region AddGeomCopyAction
    /// <summary>
    /// Adds one new primitive per source node, built from a clone of the source's clean entity.
    /// Redo re-adds the same copies and Undo removes them.
    /// </summary>
    public class AddGeomCopyAction : UndoableAction
    {
        CAD3DGraph _graph;
        /// <summary>
        /// Geometry being copied.
        /// </summary>
        IList<GeometryNode> _origNodes;
        /// <summary>
        /// Null until the first Do. After that, Do re-adds these nodes instead of copying again.
        /// </summary>
        private IList<PrimitiveGeomNode> _newNodes;

        public AddGeomCopyAction(CAD3DGraph graph, IList<GeometryNode> origNodes) :
            base("Copy " + (origNodes.Count == 1 ? origNodes[0].Name : origNodes.Count.ToString() + " pieces") )
        {
            _graph = graph;
            _origNodes = origNodes;
            _newNodes = null;
            graph.SetAffectsFlagsForCommonActions(this, origNodes);
        }

        public override bool Do()
        {
            bool retval = true;
            this.Log = "";
            if (_newNodes == null)
            {
                _newNodes = new List<PrimitiveGeomNode>(this._origNodes.Count);

                // Asks for geometry to be loaded for sources whose CleanEntity is null. The check
                // that follows fails the action if any source still lacks one.
                new LORRAVIA.IO.NodeGeometryDynamicLoadingFreeing.SetIsDynamicallyLoadedAction(_graph, true, _origNodes.Where(gn => { return gn.CleanEntity == null; }).Select(gn => gn.UID).ToArray()).Do();

                if (_origNodes.Any(gn => { return gn.CleanEntity == null; }))
                {
                    Log += "Not all selected items have a valid geometry for copying\n";
                    return false;
                }


                foreach (GeometryNode node in this._origNodes)
                {
                    // The copy gets the source role converted to a geometry role. Its properties
                    // come from the source only when the source role is already a geometry role.
                    var role = this._graph.ConvertToGeometryRole(node.Role);
                    var primNodeName = NameUtility.AppendedName(null, node, "copy", "node", "_");
                    var primNode = this._graph.addPrimitive(null, (Entity)node.CleanEntity.Clone(), primNodeName, role, null, true, false, null);
                    if (primNode == null)
                    {
                        Log += "Failed to copy " + node.Name + "\n";
                        retval = false;
                        // Stops at the first failure. Copies made before it stay in the graph and
                        // in _newNodes, so Undo can remove them.
                        break;
                    }
                    if (CAD3DGraph.IsGeometryRole(node.Role))
                    {
                        primNode.ApplyProperties(node);
                    }
                    else
                    {
                        // When the source role is not a geometry role, the default property for
                        // the converted role is applied to every stage.
                        PropertyData boreholeProperty = _graph.GetDefaultProperty(role);
                        primNode.ApplyPropertyForAllStages(boreholeProperty);
                    }
                    _newNodes.Add(primNode);
                }
            }
            else
            {
                // Stops at the first node that cannot be re-added. Nodes re-added before it stay
                // in the graph.
                for (int i = 0; i < this._newNodes.Count; i++)
                {
                    if (!this._graph.addExistingNode(_newNodes[i]))
                    {
                        Log += "Failed to add " + _newNodes[i].Name + "\n";
                        retval = false;
                        break;
                    }
                }

            }
            return retval;
        }


        /// <summary>
        /// Removes the copies in creation order and stops at the first failed removal, leaving
        /// later copies in place.
        /// </summary>
        public override bool Undo()
        {
            bool retval = true;
            this.Log = "";
            for (int i = 0; i < this._newNodes.Count; i++)
            {
                if (!this._graph.removeSubTreeFromGraph(_newNodes[i], null))
                {
                    Log += "Failed to remove " + _newNodes[i].Name + "\n";
                    retval = false;
                    break;
                }
            }

            return retval;
        }
    }
    #endregion

    #region ExtrudeGeomAction

    /// <summary>
    /// Extrudes each source curve or surface into an ExtrusionNode along the stored direction,
    /// offset and depth. A failure removes the extrusions created so far. On success the sources
    /// are hidden, and a successful Undo shows them again.
    /// </summary>
    public class ExtrudeGeomAction : UndoableAction
    {
        protected CAD3DGraph _graph;
        protected PropertyData _appliedProperty;
        /// <summary>
        /// Only the wrapper's Node is used, for the name, the role and the visibility flag.
        /// </summary>
        protected IReadOnlyList<ObservableIndexedGeometryNode> _curves;
        protected Vector3D _direction;
        protected double _offset;
        protected double _depth;

        protected bool _close_volume;

        /// <summary>
        /// Private, so ExtrudeSurfaceAndCut keeps its own separate list and overrides Do and Undo
        /// to use it.
        /// </summary>
        private List<ExtrusionNode> _newNodes;

        public ExtrudeGeomAction(CAD3DGraph graph, IReadOnlyList<ObservableIndexedGeometryNode> curves, Vector3D direction, double offset, double depth, bool closeVolume) :
            base("Extrude " + (curves.Count == 1 ? curves[0].Node.Name : curves.Count.ToString() + " pieces"))
        {
            _graph = graph;
            _curves = curves;
            _direction = direction;
            _offset = offset;
            _depth = depth;
            _close_volume = closeVolume;
        }

        /// <summary>
        /// For any entity that has an outlined 2d shape (curve or planar surface with holes), 
        /// creates a volume by extrusion along the specified direction with the specified depth.
        /// </summary>
        public override bool Do()
        {
            bool retval = false;
            this.Log = "";
            if (_newNodes == null)
            {
                _newNodes = new List<ExtrusionNode>(_curves.Count);
                retval = true;
                foreach (var surface in _curves)
                {
                    // Each extrusion gets the graph's default property for the source node's role.
                    var volumeNode = _graph.addExtrusion(surface.Node, this._direction, this._offset, this._depth, this._close_volume, _graph.GetDefaultProperty(surface.Node.Role));
                    if (volumeNode == null)
                    {
                        retval = false;
                        Log = "Failed to extrude " + surface.Node.Name;
                        // The partial results are taken out of the graph but stay in _newNodes.
                        // Because the list is now non-null, another Do goes down the re-add
                        // branch.
                        foreach (var n in _newNodes)
                        {
                            _graph.removeSubTreeFromGraph(n, null);
                        }
                        break;
                    }
                    _newNodes.Add(volumeNode);
                }
            }
            else
            {
                retval = true;
                foreach (var n in _newNodes)
                {
                    if (!_graph.addExistingNode(n))
                    {
                        retval = false;
                        Log = "Failed to add " + n.Name;
                        // After a failed re-add, every node in the list is passed to
                        // removeSubTreeFromGraph.
                        foreach (var n2 in _newNodes)
                        {
                            _graph.removeSubTreeFromGraph(n2, null);
                        }
                        break;
                    }
                }
            }
            if (retval)
            {
                foreach (var curve in _curves)
                {
                    curve.Node.IsVisibleOverride = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// Removes the nodes in order. When the removal at index i fails, nodes 0 to i-1 are
        /// re-added; for example, with 3 nodes a failure at index 1 re-adds node 0. Sources are
        /// shown again only when every removal succeeded.
        /// </summary>
        public override bool Undo()
        {
            bool retval = true;
            this.Log = "";
            for (int i = 0; i < this._newNodes.Count; i++)
            {
                if (!this._graph.removeSubTreeFromGraph(_newNodes[i], null))
                {
                    retval = false;
                    Log = "Failed to remove " + this._newNodes[i].Name;
                    for (int j = 0; j < i; ++j)
                    {
                        _graph.addExistingNode(_newNodes[j]);
                    }
                }
            }
            if (retval)
            {
                foreach (var curve in _curves)
                {
                    curve.Node.IsVisibleOverride = true;
                }
            }
            return retval;
        }
    }

    #endregion 

    #region ExtrudeSurfaceAndCut

    /// <summary>
    /// Reuses the base class's stored inputs, but builds ExtrudeAndCutNode objects through
    /// addExtrudedAndCutSurface. The elevation argument becomes the base's depth, and the
    /// close-volume flag is fixed to false.
    /// </summary>
    public class ExtrudeSurfaceAndCut : ExtrudeGeomAction
    {
        /// <summary>
        /// Hides the base class's private list with its own, so only ExtrudeAndCutNode results are
        /// tracked here.
        /// </summary>
        private List<ExtrudeAndCutNode> _newNodes;

        public ExtrudeSurfaceAndCut(CAD3DGraph graph, IReadOnlyList<ObservableIndexedGeometryNode> surfaces, Vector3D dir, double offset, double elevation) : 
            base(graph, surfaces, dir, offset, elevation, false)
        {
        }

        /// <summary>
        /// Null until the first Do. After that it holds the created nodes, including any that a
        /// failed first run took back out of the graph.
        /// </summary>
        public List<ExtrudeAndCutNode> ExtrudeAndCutOperationNodes
        {
            get
            {
                return _newNodes;
            }
        }

        public override bool Do()
        {
            bool retval = false;
            this.Log = "";
            if (_newNodes == null)
            {
                this._newNodes = new List<ExtrudeAndCutNode>(this._curves.Count);
                retval = true;
                foreach (var surface in _curves)
                {
                    // The close-volume flag is not passed here. Offset and depth come from the
                    // base fields and the property from the surface's role.
                    var volumeNode = _graph.addExtrudedAndCutSurface(surface.Node, this._direction, this._offset, this._depth, _graph.GetDefaultProperty(surface.Node.Role));
                    if (volumeNode == null)
                    {
                        retval = false;
                        Log = "Failed to extrude the surface and produce a close volume " + surface.Node.Name;
                        foreach (var n in _newNodes)
                        {
                            this._graph.removeSubTreeFromGraph(n, null);
                        }
                        break;
                    }
                    this._newNodes.Add(volumeNode);
                }
            }
            else
            {
                retval = true;
                foreach (var n in _newNodes)
                {
                    if (!_graph.addExistingNode(n))
                    {
                        retval = false;
                        Log = "Failed to add " + n.Name;
                        foreach (var n2 in _newNodes)
                        {
                            _graph.removeSubTreeFromGraph(n2, null);
                        }
                        break;
                    }
                }
            }

            if (retval)
            {
                foreach (var surface in _curves)
                {
                    surface.Node.IsVisibleOverride = false;
                }
            }

            return retval;
        }

        public override bool Undo()
        {
            bool retval = true;
            this.Log = "";
            for (int i = 0; i < this._newNodes.Count; i++)
            {
                if (!this._graph.removeSubTreeFromGraph(_newNodes[i], null))
                {
                    retval = false;
                    Log = "Failed to remove " + this._newNodes[i].Name;
                    for (int j = 0; j < i; ++j)
                    {
                        _graph.addExistingNode(_newNodes[j]);
                    }
                }
            }
            if (retval)
            {
                foreach (var curve in _curves)
                {
                    curve.Node.IsVisibleOverride = true;
                }
            }
            return retval;
        }
    }

    #endregion

    #region Revolve
    /// <summary>
    /// Revolves each source curve or surface into a RevolveNode, using the same create, re-add,
    /// remove and visibility pattern as ExtrudeGeomAction.
    /// </summary>
    public class RevolveGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private IReadOnlyList<ObservableIndexedGeometryNode> _curves;
        private double _startAngle;
        private double _deltaAngle;
        private Vector3D _revolvingAxis;
        private Point3D _center;
        /// <summary>
        /// The slice count and tolerance are forwarded unchanged to addRevolve.
        /// </summary>
        private int _slices;
        private double _tolerance;

        private List<RevolveNode> _newNodes;

        public RevolveGeomAction(CAD3DGraph graph, IReadOnlyList<ObservableIndexedGeometryNode> curves, double startAngle, double deltaAngle, Vector3D revolvingAxis, Point3D center, int slices, double tolerance) :
            base("Revolve " + (curves.Count == 1 ? curves[0].Node.Name : curves.Count.ToString() + " pieces"))
        {
            _graph = graph;
            _curves = curves;
            _startAngle = startAngle;
            _deltaAngle = deltaAngle;
            _revolvingAxis = revolvingAxis;
            _center = center;
            _slices = slices;
            _tolerance = tolerance;
        }

        /// <summary>
        /// For any entity that has an outlined 2d shape (curve or planar surface with holes),  
        /// creates a volume by revolution around the revolving axis through the center.
        /// </summary>
        public override bool Do()
        {
            bool retval = false;
            this.Log = "";
            if (_newNodes == null)
            {
                _newNodes = new List<RevolveNode>(_curves.Count);
                retval = true;
                foreach (var child in _curves)
                {
                    // The start angle, the sweep, and the axis through the center point are passed
                    // as given, with the default property for the source's role.
                    var newNode = _graph.addRevolve(child.Node, _graph.GetDefaultProperty(child.Node.Role), _startAngle, _deltaAngle, _revolvingAxis, _center, _slices, _tolerance);
                    if (newNode == null)
                    {
                        retval = false;
                        Log = "Failed to revolve " + child.Node.Name;
                        foreach (var n in _newNodes)
                        {
                            _graph.removeSubTreeFromGraph(n, null);
                        }
                        break;
                    }
                    _newNodes.Add(newNode);
                }
            }
            else
            {
                retval = true;
                foreach (var n in _newNodes)
                {
                    if (!_graph.addExistingNode(n))
                    {
                        retval = false;
                        Log = "Failed to add " + n.Name;
                        foreach (var n2 in _newNodes)
                        {
                            _graph.removeSubTreeFromGraph(n2, null);
                        }
                        break;
                    }
                }
            }
            if (retval)
            {
                foreach (var curve in _curves)
                {
                    curve.Node.IsVisibleOverride = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// When a removal fails, the nodes removed before it are re-added. Sources are shown again
        /// only when every removal succeeded.
        /// </summary>
        public override bool Undo()
        {
            bool retval = true;
            this.Log = "";
            for (int i = 0; i < this._newNodes.Count; i++)
            {
                if (!this._graph.removeSubTreeFromGraph(_newNodes[i], null))
                {
                    retval = false;
                    Log = "Failed to remove " + this._newNodes[i].Name;
                    for (int j = 0; j < i; ++j)
                    {
                        _graph.addExistingNode(_newNodes[j]);
                    }
                }
            }
            if (retval)
            {
                foreach (var curve in _curves)
                {
                    curve.Node.IsVisibleOverride = true;
                }
            }
            return retval;
        }
    }
    #endregion
}
