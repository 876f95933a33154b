/*
 * Manages how nodes of a CAD graph enter and leave its writable node collection, and answers
 * queries about which geometry nodes count as leaves. Removal collects the subtree below a node,
 * unlinks it from parents outside that subtree, topologically sorts it descendants first, marks
 * each node dormant and removes it; adding does the reverse, waking nodes, adding them and
 * re-attaching operations to parents that do not yet list them. Batch paths wrap more than two
 * changes in a long node-list operation, a nesting counter that silences NodeChildrenChanged and
 * raises one Reset when the outermost level ends. Leaf queries filter GeometryNodeEnumerator or
 * walk the graph from External, and createClusters groups geometry nodes by the corners of their
 * bounding boxes.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract
    /// Base class for the graphs
    /// Mainly to avoid code duplication between GeomGraph and StagedGeomGraph
    /// </summary>
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        /// <summary>
        /// Collects the distinct PropertyApplicatorNode parents of model leaves that are
        /// BoundaryApplicationGeometryNode; the HashSet keeps an applicator once even when several
        /// leaves share it.
        /// </summary>
        public IEnumerable<PropertyApplicatorNode> getBCLeaveOperations()
        {
            var leaves = this.getModelLeaves().Where(i => i is BoundaryApplicationGeometryNode);
            var parents = new HashSet<PropertyApplicatorNode>();
            // Count() runs the leaf query in full; when it finds nothing, the same empty set is
            // returned that the loop would have produced.
            if (leaves.Count() == 0) return parents;
            foreach(var l in leaves)
            {
                foreach (var p in l.Parents)
                    if (p is PropertyApplicatorNode)
                        parents.Add(p as PropertyApplicatorNode);
            }

            return parents;
        }

        /// <summary>
        /// Each node accepted by the predicate contributes the eight corners of its clean entity's
        /// bounding box as points, and clusterPIDToNode maps every point index back to its node.
        /// With two matching nodes, indices 0-7 belong to the first and 8-15 to the second. When
        /// nothing matches, both the result and the out map are null.
        /// </summary>
        public OpticsClustering createClusters(Predicate<GeometryNode> inclusionPredicate, out Dictionary<int, GeometryNode> clusterPIDToNode)
        {
            OpticsClustering opticsClusters = null;
            clusterPIDToNode = null;
            var filteredNodes = GeometryNodeEnumerator.Where(gn => inclusionPredicate(gn));
            if (filteredNodes.Any())
            {
                var pids = new List<Tuple<Point3D, int>>();
                clusterPIDToNode = new Dictionary<int, GeometryNode>();
                foreach (var gn in filteredNodes)
                {
                    // A null BoxMin means the box has not been computed yet, so it is computed
                    // before the corners are read.
                    if (gn.CleanEntity.BoxMin == null)
                    {
                        gn.CleanEntity.UpdateBoundingBox(new TraversalParams());
                    }

                    foreach (var pt in new[] {
                        new Point3D(gn.CleanEntity.BoxMin.X, gn.CleanEntity.BoxMin.Y, gn.CleanEntity.BoxMin.Z),
                        new Point3D(gn.CleanEntity.BoxMin.X, gn.CleanEntity.BoxMin.Y, gn.CleanEntity.BoxMax.Z),
                        new Point3D(gn.CleanEntity.BoxMin.X, gn.CleanEntity.BoxMax.Y, gn.CleanEntity.BoxMin.Z),
                        new Point3D(gn.CleanEntity.BoxMin.X, gn.CleanEntity.BoxMax.Y, gn.CleanEntity.BoxMax.Z),
                        new Point3D(gn.CleanEntity.BoxMax.X, gn.CleanEntity.BoxMin.Y, gn.CleanEntity.BoxMin.Z),
                        new Point3D(gn.CleanEntity.BoxMax.X, gn.CleanEntity.BoxMin.Y, gn.CleanEntity.BoxMax.Z),
                        new Point3D(gn.CleanEntity.BoxMax.X, gn.CleanEntity.BoxMax.Y, gn.CleanEntity.BoxMin.Z),
                        new Point3D(gn.CleanEntity.BoxMax.X, gn.CleanEntity.BoxMax.Y, gn.CleanEntity.BoxMax.Z)
                    })
                    {
                        // The index is the point's position in pids, so the tuple id, the
                        // dictionary key and the list position are the same number; opticsDistance
                        // relies on this when it indexes pids with point ids.
                        var index = pids.Count;
                        pids.Add(Tuple.Create(pt, index));
                        clusterPIDToNode.Add(index, gn);
                    }
                }

                // Points from the same node are at distance 0, so a node's eight corners are never
                // separated from each other; points from different nodes use the Euclidean
                // distance between corners. With the numbering above, ids 3 and 5 both map to the
                // first node and give 0, while ids 3 and 9 give the real corner distance.
                Func<int, int, object, double> opticsDistance = (pi0, pi1, customData) =>
                {
                    var distance = double.MaxValue;
                    var dictionary = (Dictionary<int, GeometryNode>)customData;
                    dictionary.TryGetValue(pi0, out var gn0);
                    dictionary.TryGetValue(pi1, out var gn1);
                    if (gn0 == gn1)
                    {
                        distance = 0.0;
                    }
                    else
                        distance = Point3D.Distance(pids[pi0].Item1, pids[pi1].Item1);
                    return distance;
                };

                // The node map is passed together with the points, and the distance lambda casts
                // its customData argument to that same dictionary type.
                opticsClusters = new OpticsClustering(pids, clusterPIDToNode, opticsDistance, 1, -1);
                opticsClusters.getClusterIndices();
            }

            return opticsClusters;
        }

        /// <summary>
        /// Threshold for batching: 3 or more changes return true, while 2 or fewer return false, so
        /// small edits notify listeners one by one.
        /// </summary>
        public bool getShouldBeginLongNodeListOperation(int numChanges)
        {
            return 2 < numChanges;
        }

        /// <summary>
        /// Calls nest. Only the outermost call disables NodeChildrenChanged and raises
        /// BeginLongNodeListOperation; inner calls only raise the level. Each call must be matched
        /// by endLongNodeListOperation, or the event stays silenced.
        /// </summary>
        public void beginLongNodeListOperation()
        {
            if (_longNodeListLevel == 0)
            {
                DisableNodeChildrenChangedEvent = true;
                RaisePropertyChanged("BeginLongNodeListOperation");
            }
            _longNodeListLevel++;
        }

        public void endLongNodeListOperation()
        {
            // The level drops first, and only the call that brings it back to zero restores
            // notifications. The flag must be cleared before HandleNodeChildrenChanged runs, or
            // the single Reset announcing the whole batch would itself be suppressed.
            _longNodeListLevel--;
            if (_longNodeListLevel == 0)
            {
                RaisePropertyChanged("EndLongNodeListOperation");
                DisableNodeChildrenChangedEvent = false;

                HandleNodeChildrenChanged(null, NotifyCollectionChangedAction.Reset, null);
            }
        }

        #region NodeChildren/LongOperation code

        /// <summary>
        /// The setter raises a change notification with old and new values only when the value
        /// actually flips.
        /// </summary>
        public bool DisableNodeChildrenChangedEvent
        {
            get { return _disableNodeChildrenChangedEvent; }
            protected set
            {
                if (_disableNodeChildrenChangedEvent != value)
                {
                    var old = _disableNodeChildrenChangedEvent;
                    _disableNodeChildrenChangedEvent = value;
                    RaisePropertyChanged("DisableNodeChildrenChangedEvent", old, value);
                }
            }
        }

        /// <summary>
        /// Nothing is raised while suppression is on or when there are no subscribers. With this
        /// single-item NotifyCollectionChangedEventArgs constructor, a Reset requires a null child,
        /// which is how endLongNodeListOperation calls it.
        /// </summary>
        public void HandleNodeChildrenChanged(CAD3DNode parent, NotifyCollectionChangedAction action, CAD3DNode child)
        {
            if (DisableNodeChildrenChangedEvent == false && NodeChildrenChanged != null)
            {
                NodeChildrenChanged(parent, new NotifyCollectionChangedEventArgs(action, child));
            }
        }

        #endregion

        /// <summary>
        /// Only raises a notification; any suppression that follows is up to listeners of
        /// BeginSuppressedActions.
        /// </summary>
        public void BeginSuppressedActions()
        {
            RaisePropertyChanged("BeginSuppressedActions");
        }

        public void EndSuppressedActions()
        {
            RaisePropertyChanged("EndSuppressedActions");
        }

        /// <summary>
        /// Stacks three layers: the long node-list level, the suppressed-actions notification, and
        /// NodesWritable's own suppression. EndTotalSuppression ends them in the same order, and
        /// the two calls must be paired.
        /// </summary>
        public void BeginTotalSuppression()
        {
            beginLongNodeListOperation();
            BeginSuppressedActions();
            NodesWritable.beginSuppressedActions();
        }

        public void EndTotalSuppression()
        {
            endLongNodeListOperation();
            EndSuppressedActions();
            NodesWritable.endSuppressedActions();
        }

        #region Node Import Suppression
        /// <summary>
        /// The setter derives the old value by negating the new one, which holds because it only
        /// raises after an actual flip. The begin and end methods below write the backing field
        /// directly, so they raise no notification.
        /// </summary>
        public bool LoadingNodesFromFileForBoundingBox
        {
            get
            {
                return _loadingNodesFromFileForBoundingBox;
            }

            protected set
            {
                if (_loadingNodesFromFileForBoundingBox != value)
                {
                    _loadingNodesFromFileForBoundingBox = value;
                    RaisePropertyChanged("LoadingNodesFromFileForBoundingBox", !_loadingNodesFromFileForBoundingBox, _loadingNodesFromFileForBoundingBox);
                }
            }
        }

        public void beginLoadNodesFromFileForBoundingBox()
        {
            _loadingNodesFromFileForBoundingBox = true;
        }

        /// <summary>
        /// Finishes a bounding-box load. Geometry nodes are topologically sorted with ancestors
        /// first, each is subscribed to the graph's preview and change handlers, and each is added
        /// to the bounding box of the whole graph. After that, some ancestors are taken back out of
        /// the box, and the global offset is recomputed from the result.
        /// </summary>
        public void endLoadNodesFromFileForBoundingBox()
        {
            _loadingNodesFromFileForBoundingBox = false;
            topoSort(Nodes.Cast<CAD3DNode>().OfType<GeometryNode>().Cast<CAD3DNode>().ToList(),
                false,
                true,
                out var loadedNodes);
            var loadedModifiers = loadedNodes.Cast<GeometryNode>().ToList();
            var updateBoundingBoxFromChildren = new HashSet<CAD3DNode>();
            foreach (var node in loadedModifiers)
            {
                node.PropertyChangePreview += OnPreviewGeometryNodeChanged;
                node.PropertyChangedExtended += OnGeometryNodeChanged;

                if (_loadingNodesFromFileForBoundingBox == false)
                {
                    if (node.ParentOperation is TransformationNode)
                    {
                        // For a node produced by a TransformationNode, the ancestors of that
                        // operation are gathered into the set. They are removed from the overall
                        // box only after every node has been added, so a later addition in the
                        // loop cannot put them back.
                        var map = new IDNodeMap();
                        node.ParentOperation.collectAncestorSubtree(map);

                        foreach (var n in map)
                        {
                            if (!updateBoundingBoxFromChildren.Contains(n.Value))
                                updateBoundingBoxFromChildren.Add(n.Value);
                        }                  
                    }
                    this.AddToBoundingBoxOfEntireGraph(node);
                }
            }

            foreach (var n in updateBoundingBoxFromChildren)
            {
                var g = n as GeometryNode;
                if (g != null) this.RemoveFromBoundingBoxOfEntireGraph(g);
            }
            updateGlobalOffset();
        }

        #endregion

        #region Remove SubTree From Collection code

        /// <summary>
        /// Dispatches on node type: anything that is not a GeometryNode is cast to OperationNode,
        /// so callers must pass one of these two kinds.
        /// </summary>
        public virtual bool removeArbitrarySubTreeFromGraph(CAD3DNode n, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            bool result;
            if (n is GeometryNode)
            {
                result = removeSubTreeFromGraph((GeometryNode)n, nodeIndexInList);
            }
            else
            {
                result = removeSubTreeFromGraph((OperationNode)n, nodeIndexInList);
            }
            return result;
        }

        /// <summary>
        /// Cuts every parent and child link in both directions before removal. It iterates array
        /// copies because removeParent and removeChild change the collections being walked. With
        /// the links gone, the subtree removal that follows cannot reach former neighbours through
        /// them.
        /// </summary>
        public void removeNodeWithoutCollatoral(CAD3DNode node)
        {
            foreach (var p in node.Parents.ToArray())
            {
                node.removeParent(p);
                p.removeChild(node);
            }
            foreach (var c in node.Children.ToArray())
            {
                node.removeChild(c);
                c.removeParent(node);
            }
            this.removeArbitrarySubTreeFromGraph(node);
        }

        /// <summary>
        /// A node not in the collection counts as already removed and returns true. An external
        /// piece is refused with false and nothing is removed. A root node takes its whole subtree
        /// down. Any other node climbs to its ParentOperation and removes that operation's subtree
        /// instead, so it goes down together with whatever that operation collects.
        /// </summary>
        public virtual bool removeSubTreeFromGraph(GeometryNode rg, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            if (NodesWritable.Contains(rg) == false)
                return true;

            var success = true;
            if (GetIsExternalPiece(rg))
            {
                success = false;
            }
            else if (rg.Parents.Count == 0)
            {
                // if no parent operations, the whole tree is going down, so let's not harp on disconnecting things
                var subtreeNodes = new IDNodeMap();
                rg.collectSubtree(subtreeNodes);

                // remove links to operations, but do NOT use disconnectSubtree from parents
                // as it will end up in an infinite loop cos parents know the children
                disconnectSubtreeFromParents(subtreeNodes, false);

                IList<CAD3DNode> sortedChildren;
                // Descendants come first, so children leave the collection before the nodes they
                // hang from.
                topoSort(subtreeNodes.ToValueList(), includeEntireSubgraph: false,
                    ancestorsFirst: false, sorted: out sortedChildren);

                // Suppression here is only NodesWritable's own, not the graph-level long
                // operation.
                var suppressLongOperation = getShouldBeginLongNodeListOperation(sortedChildren.Count());
                if (suppressLongOperation) NodesWritable.beginSuppressedActions();
                foreach (var n in sortedChildren)
                {
                    // The index is read just before RemoveAt, so each recorded index matches the
                    // list as it stands after the earlier removals in this loop. Here the change
                    // is recorded before the -1 test, so a node missing from the list is logged
                    // with index -1; the operation overload below logs only nodes it finds.
                    n.IsDormant = true;
                    var index = NodesWritable.IndexOf(n);
                    nodeIndexInList?.ChangeListWithRemove(n, index);
                    if (index != -1)
                        NodesWritable.RemoveAt(index);
                }
                if (suppressLongOperation) NodesWritable.endSuppressedActions();
            }
            else
            {
                success = removeSubTreeFromGraph(rg.ParentOperation, nodeIndexInList); // removeSubTreeFromGraph checks for isExternalChild before it gets to this point
            }
            return success;
        }

        /// <summary>
        /// A null operation returns false. Otherwise the operation's subtree is collected, unlinked
        /// from outside parents with the long operation on, sorted descendants first and removed;
        /// this path then returns true.
        /// </summary>
        public virtual bool removeSubTreeFromGraph(OperationNode ro, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            if (ro == null)
                return false;
            var success = true;

            #region if removing external modifier, set its NON-DISCARDED parents to be no longer external children
            // Before anything is unlinked, each parent that is an external piece has its divided
            // flag cleared; null parents are skipped.
            if (ro is IExternalModifier && ro.Parents != null)
                foreach (var externalChild in ro.Parents.Where(p => p != null && GetIsExternalPiece(p)).Cast<GeometryNode>())
                    SetIsExternalDivided(externalChild, false);
            #endregion

            var subtreeNodes = new IDNodeMap();
            ro.collectSubtree(subtreeNodes);
            
            disconnectSubtreeFromParents(subtreeNodes, true);

            IList<CAD3DNode> sortedList;
            topoSort(subtreeNodes.ToValueList(), includeEntireSubgraph: false, ancestorsFirst: false,
                sorted: out sortedList);

            var suppress = getShouldBeginLongNodeListOperation(sortedList.Count());
            if (suppress) NodesWritable.beginSuppressedActions();
            foreach (var n in sortedList)
            {
                if (n == null)
                    continue;
                n.IsDormant = true;
                var index = NodesWritable.IndexOf(n);
                if (index != -1)
                {
                    nodeIndexInList?.ChangeListWithRemove(n, index);
                    NodesWritable.RemoveAt(index);
                }
            }
            if (suppress) NodesWritable.endSuppressedActions();

            return success;
        }

        /// <summary>
        /// For every node in the subtree, each parent outside the subtree detaches that node as an
        /// operation. This requires such a parent to be a GeometryNode and the child an
        /// OperationNode. The method returns true in every case.
        /// </summary>
        protected bool disconnectSubtreeFromParents(IDNodeMap subtreeNodes, bool suppress = false)
        {
            var ok = true;
            // The OperationNode overload passes true; the root path of the GeometryNode overload
            // keeps the default false.
            if (suppress) beginLongNodeListOperation();
            foreach (var kv in subtreeNodes)
            {
                foreach (var p in kv.Value.Parents)
                {
                    if (subtreeNodes.Contains(p) == false)
                    {
                        // if any parents in this tree are not in the subtree,
                        // we have to delink
                        (p as GeometryNode).detachOperation(kv.Value as OperationNode);
                    }
                }
            }
            if (suppress) endLongNodeListOperation();

            // PostProcessNodesDeleted is called only when at least one projected load is in the
            // subtree, and it receives just those LoadGeometryNodes.
            if (subtreeNodes.Any(s =>
            {
                var l = s.Value as LoadGeometryNode;
                return l != null && l.IsProjectedLoad();
            }))
            {
                PostProcessNodesDeleted(subtreeNodes.Values.OfType<GeometryNode>().Where(n =>
                {
                    var l = n as LoadGeometryNode;
                    return l != null && l.IsProjectedLoad();
                }).Cast<GeometryNode>().ToList());
            }
            return ok;
        }

        /// <summary>
        /// Walks the old descendants in the order given, which callers are expected to have sorted.
        /// A geometry node with a counterpart in oldToNewNodeMap has its properties applied to that
        /// new node. An operation is reapplied only when every parent is either mapped to a new
        /// node or still registered in _idToNode; otherwise it is skipped without any report.
        /// </summary>
        public virtual void reapplySubgraph(IList<CAD3DNode> sortedOldDescendents,
            Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            // unless all pre-req's are satisfied, we don't want to perform this op
            // note assumption is made that the modified node is updated with everything that
            // does not require the old operation to complete
            foreach (var node in sortedOldDescendents)
            {
                var currentOp = node as OperationNode;
                if (null == currentOp)
                {
                    // just update the appliedProperty to now have bc's from the new sub tree
                    var cn = node as GeometryNode;
                    if(oldToNewNodeMap.TryGetValue(cn, out CAD3DNode t)) (t as GeometryNode).ApplyProperties(cn);
                }
                else // reapply operation
                {
                    var reapply = true;
                    foreach (var p in currentOp.Parents)
                    {
                        if (!oldToNewNodeMap.ContainsKey(p) && !_idToNode.Contains(p))
                        {
                            reapply = false;
                            break;
                        }
                    }
                    if (reapply)
                        reapplyOperation(currentOp, oldToNewNodeMap);
                }
            }
        }

        /// <summary>
        /// Dispatches on three operation kinds. Any other kind is left alone and returns false, and
        /// a supported kind returns true when its reapply method yields a non-null result.
        /// </summary>
        public virtual bool reapplyOperation(OperationNode oldOp, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            var modified = false;
            if (oldOp is ExtrusionNode)
            {
                var r = (ExtrusionNode)oldOp;
                modified = (null != reapplyExtrusion(r, oldToNewNodeMap));
            }
            else if (oldOp is SweepNode)
            {
                var r = (SweepNode)oldOp;
                modified = (null != reapplySweep(r, oldToNewNodeMap));
            }
            else if (oldOp is TransformationNode)
            {
                var r = (TransformationNode)oldOp;
                modified = (null != reapplyTransformation(r, oldToNewNodeMap));
            }
            return modified;
        }

        #endregion


        #region AddSubTree code

        /// <summary>
        /// A node already registered returns true at once. Otherwise its subtree is woken and added
        /// in map order, without a topological sort, and every parent that does not yet list a node
        /// as a child re-attaches it as an operation. Only the root node is checked for
        /// external-modifier and discard bookkeeping.
        /// </summary>
        public virtual bool addExistingNode(CAD3DNode node)
        {
            if (_idToNode.Contains(node))
                return true;

            var success = true;
            var subtreeNodes = new IDNodeMap();
            node.collectSubtree(subtreeNodes);
            var suppress = getShouldBeginLongNodeListOperation(subtreeNodes.Count());
            if (suppress) beginLongNodeListOperation();
            foreach (var kv in subtreeNodes)
            {
                kv.Value.IsDormant = false;
                NodesWritable.Add(kv.Value);
            }
            foreach (var kv in subtreeNodes)
            {
                foreach (var p in kv.Value.Parents)
                {
                    // Attaching only when the parent lacks the child keeps links from being
                    // doubled; the cast again requires a GeometryNode parent and an OperationNode
                    // child.
                    if (p.Children.Contains(kv.Value) == false)
                    {
                        // if a parent does not know this child yet,
                        // we have to relink
                        (p as GeometryNode).attachOperation(kv.Value as OperationNode);
                    }
                }
            }
            if (suppress) endLongNodeListOperation();

            #region if adding an external modifier, add to bookkeeping as well
            if (node is IExternalModifier && node.Parents != null)
                foreach (var externalChild in node.Parents.Where(p => GetIsExternalPiece(p)).Cast<GeometryNode>())
                    SetIsExternalDivided(externalChild, true);
            #endregion

            var discNode = node as DiscardedOperationNode;
            // A re-added DiscardedOperationNode discards its ToDiscard target again within
            // StagedProject.
            if (discNode != null)
                DiscardedOperationNode.discardNode(discNode.ToDiscard, StagedProject);

            return success;
        }

        /// <summary>
        /// Unlike addExistingNode, there is no check for nodes that are already registered. The
        /// collected subtrees are added ancestors first, and relinking runs after the long
        /// operation has ended, outside the suppression. The bookkeeping looks only at nodes in
        /// nodeList itself and tests for ExternalSplitterNode rather than IExternalModifier.
        /// </summary>
        public virtual bool addExistingNodes(IEnumerable<CAD3DNode> nodeList)
        {
            var success = true;
            var subtreeNodes = new IDNodeMap();
            foreach (var node in nodeList)
                node.collectSubtree(subtreeNodes);
            IList<CAD3DNode> sortedList;
            topoSort(subtreeNodes.ToValueList(), false, true, out sortedList);

            var suppress = getShouldBeginLongNodeListOperation(sortedList.Count());
            if (suppress) beginLongNodeListOperation();
            foreach (var n in sortedList)
            {
                n.IsDormant = false;
                NodesWritable.Add(n);
            }
            if (suppress) endLongNodeListOperation();

            foreach (var n in sortedList)
            {
                foreach (var p in n.Parents)
                {
                    if (p.Children.Contains(n) == false)
                        (p as GeometryNode).attachOperation(n as OperationNode);
                }
            }

            foreach (var n in nodeList)
            {
                #region if adding an external splitter, add to bookkeeping as well
                var externalSplitter = n as ExternalSplitterNode;
                if (externalSplitter != null)
                    foreach (var externalChild in externalSplitter.Parents.Where(p => GetIsExternalPiece(p)).Cast<GeometryNode>())
                        SetIsExternalDivided(externalChild, true);
                #endregion

                var discNode = n as DiscardedOperationNode;
                if (discNode != null)
                    DiscardedOperationNode.discardNode(discNode.ToDiscard, StagedProject);
            }


            return success;
        }

        /// <summary>
        /// Adds a single node with no suppression and no change to its dormancy.
        /// </summary>
        public virtual void addNode(CAD3DNode node)
        {
            NodesWritable.Add(node);
        }

        /// <summary>
        /// For example, three nodes are wrapped in a long operation, while two are added with
        /// per-node notifications.
        /// </summary>
        public virtual void addNodes(IList<CAD3DNode> nodes)
        {
            // don't trick out the container with suppression unless we need to have it on,
            // to avoid slow downs without having it on
            var suppress = getShouldBeginLongNodeListOperation(nodes.Count());
            if (suppress) beginLongNodeListOperation();
            addNodesWritable(nodes);
            if (suppress) endLongNodeListOperation();
        }

        /// <summary>
        /// Returns early on a null or empty sequence and skips null entries.
        /// </summary>
        public void addNodesWritable(IEnumerable<CAD3DNode> ns)
        {
            if (ns == null || !ns.Any())
                return;
            foreach (var n in ns.Where(n => n != null))
                NodesWritable.Add(n);
        }

        #endregion

        /// <summary>
        /// Boundaries are combined in the order surfaces, edges, vertices, and null lists are
        /// skipped. The operation gets a fresh GUID as its id. It returns null when perform fails
        /// and the new operation when it succeeds.
        /// </summary>
        public virtual LoadOperationNode AddLoad(IList<GeometryNode> parents,
            IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices,
            PropertyData appliedProperty,
            BoundaryApplicationDuration duration, GeometryNode imprint_operand = null,
            List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
        {
            LoadOperationNode addedLoad = null;
            // aggregate all GeometryBoundaryOperands
            var boundaries = new List<EntityPiece>(3);
            if (surface != null)
            { boundaries.AddRange(surface); }
            if (edges != null)
            { boundaries.AddRange(edges); }
            if (vertices != null)
            { boundaries.AddRange(vertices); }

            var op = new LoadOperationNode(Guid.NewGuid().ToString(), "<load>",
                parents,
                boundaries, appliedProperty, duration, this, imprint_operand, imprint_nodes, params_);
            // The parents are attached before perform so the operation can reach them. On failure
            // every parent is detached again.
            foreach (GeometryNode n in parents) n.attachOperation(op);

            if (op.perform())
            {
                // The count covers the operation plus all of its children, so two children give 3
                // and turn suppression on. Only the GeometryNode children are added afterwards.
                var suppressLongOperation = getShouldBeginLongNodeListOperation(1 + op.Children.Count);
                if (suppressLongOperation) beginLongNodeListOperation();

                NodesWritable.Add(op);

                foreach (var n in op.Children.OfType<GeometryNode>())
                {
                    NodesWritable.Add(n);
                }

                if (suppressLongOperation) endLongNodeListOperation();

                addedLoad = op;
            }
            else
            {
                foreach (GeometryNode n in parents)
                    n.detachOperation(op);
            }
            return addedLoad;
        }

        #region Things added from Joint Branch

        /// <summary>
        /// Adds or removes the given node directly, with no suppression and no dormancy change.
        /// </summary>
        public virtual void addSurfaceImprintWritable(GeometryNode parents)
        {
            NodesWritable.Add(parents);
        }
        
        public virtual void removeSurfaceImprintWritable(GeometryNode parents)
        {
            NodesWritable.Remove(parents);
        }

        /// <summary>
        /// Hidden or discarded nodes are never leaves. A node with no children passes, because All
        /// on an empty sequence is true.
        /// </summary>
        public virtual bool IsModelLeaf(GeometryNode n)
        {
            // true if I'm a non Discarded node with children that are validModelLeafChildren
            return n.hide_from_visibility_tree == false && !(n is DiscardedGeometryNode) ? modelLeafChildrenNodeCheck(n) : false;
        }

        /// <summary>
        /// A null node or null Children gives false; otherwise every child must implement
        /// IValidChildNodeOfModelLeaf.
        /// </summary>
        protected bool modelLeafChildrenNodeCheck(CAD3DNode node)
        {
            if (node?.Children != null)
                return node.Children.All(c => c is IValidChildNodeOfModelLeaf);

            return false;
        }

        /// <summary>
        /// Rejects null and any node marked IUnusableGeometryNode.
        /// </summary>
        protected virtual bool canGeometryNodeBeFurtherUsed(GeometryNode gn)
        {
            return gn != null && !(gn is IUnusableGeometryNode);
        }
        
        /// <summary>
        /// Specify which GeometryNodes can have properties applied to them (check if modelLeaf & not discarded)
        /// </summary>
        /// <param name="gn"></param>
        /// <returns></returns>
        public virtual bool IsQualifiedForDivide(GeometryNode gn)
        {
            if (gn == null)
                return false;
            // Since && binds tighter than ||, the ISurfaceForDivide test also requires IsEndNode,
            // while each of the three roles qualifies on its own. Being a model leaf and not an
            // external piece is required in every case.
            return this.IsModelLeaf(gn) &&
                !GetIsExternalPiece(gn) &&
                (gn.Role == GEOLOGY_ROLE
                || gn.Role == EXCAVATION_ROLE || gn.Role == BOREHOLE_SURFACE_ROLE
                || gn is ISurfaceForDivide && gn.IsEndNode());
        }

        /// <summary>
        /// The query is lazy, so IsModelLeaf runs again on every enumeration.
        /// </summary>
        public virtual IEnumerable<GeometryNode> getModelLeaves()
        {
            return GeometryNodeEnumerator.Where(n => IsModelLeaf(n));
        }
        
        /// <summary>
        /// Keeps the model leaves that canGeometryNodeBeFurtherUsed accepts and whose children all
        /// pass modelLeafChildrenNodeCheck.
        /// </summary>
        public virtual IEnumerable<GeometryNode> getVolumeLeaves()
        {
            var modelLeaves = getModelLeaves();
            if (modelLeaves == null)
                return null;

            return modelLeaves.Where(n =>
            {
                return canGeometryNodeBeFurtherUsed(n) && modelLeafChildrenNodeCheck(n);
            });
        }

        /// <summary>
        /// The model leaves are enumerated once into a HashSet, so each membership test is a
        /// lookup. Only geology or excavation nodes whose clean entity is a volume are kept.
        /// </summary>
        public virtual IEnumerable<GeometryNode> GetCutableNodes()
        {
            IEnumerable<GeometryNode> modelLeaves = getModelLeaves();
            HashSet<GeometryNode> modelLeavesHash = new HashSet<GeometryNode>(modelLeaves);
            return GeometryNodeEnumerator.Where(n =>
            {
                return (modelLeavesHash.Contains(n))
                    && (n.Role == GEOLOGY_ROLE || n.Role == EXCAVATION_ROLE)
                    && n.CleanEntity.IsVolume();
            });
        }

        /// <summary>
        /// Returns the same sequence as getVolumeLeaves; the method is virtual.
        /// </summary>
        public virtual IEnumerable<GeometryNode> getVolumeAndBoreholeLeaves()
        {
            return getVolumeLeaves();
        }
        
        /// <summary>
        /// Returns null when there is no External root. Otherwise it returns the leaves reachable
        /// from External, excluding GeometryLessNode.
        /// </summary>
        public IEnumerable<GeometryNode> getExternalGeometryLeaves()
        {
            if (External == null)
                return null;
            var leaves = new List<GeometryNode>();
            collectGeometryLeaves(External, leaves);
            return leaves.Distinct().Where(gn => !(gn is GeometryLessNode));
        }

        /// <summary>
        /// Turns a null result into an empty list and drops IPersistentSurface leaves.
        /// </summary>
        public IList<GeometryNode> getExternalVolumeLeaves()
        {
            var leaves = getExternalGeometryLeaves();
            if (leaves == null)
                return new List<GeometryNode>();
            return leaves.Where(lgn => { return !(lgn is IPersistentSurface); }).ToList();
        }

        /// <summary>
        /// Each call uses fresh visited and leaf sets, then appends the leaves to the caller's list
        /// without clearing what the list already holds.
        /// </summary>
        public static void collectGeometryLeaves(GeometryNode root, List<GeometryNode> leaves)
        {
            var visitted = new HashSet<GeometryNode>();
            var leafSet = new HashSet<GeometryNode>();
            collectVolumeLeaves(root, visitted, leafSet);
            foreach (var v in leafSet)
                leaves.Add(v);
        }

        /// <summary>
        /// Depth-first walk in which each node is visited once, so shared nodes in a diamond are
        /// not repeated. A discarded geometry node, or any node with a DiscardedOperationNode
        /// child, yields nothing and is not descended. A node with no qualifying operation becomes
        /// a leaf. Example: a root whose only child is an operation X that is not
        /// IValidChildNodeOfModelLeaf, where X's geometry child C has no qualifying operations,
        /// makes C the leaf and not the root.
        /// </summary>
        public static void collectVolumeLeaves(GeometryNode root, HashSet<GeometryNode> visitted, HashSet<GeometryNode> leaves)
        {
            //assumes DAG with no harmful cycles
            if (!visitted.Contains(root))
            {
                visitted.Add(root);
                if (root is DiscardedGeometryNode == false)
                {
                    if (!root.Children.Any(c => c is DiscardedOperationNode))
                    {
                        // The filter is asked of the node's own GeomGraph, so an override of
                        // isOperationToVolumeLeaf in that graph decides which operations lead
                        // onward.
                        var ops = root.Children.Where(on => root.GeomGraph.isOperationToVolumeLeaf(on)).Cast<OperationNode>();

                        if (!ops.Any())
                        {
                            if (!leaves.Contains(root))
                                leaves.Add(root);
                        }
                        else
                        {
                            foreach (OperationNode on in ops)
                            {
                                foreach (GeometryNode child in on.Children.OfType<GeometryNode>())
                                    collectVolumeLeaves(child, visitted, leaves);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Children that are valid model-leaf children or discarded operations do not lead to
        /// further leaves.
        /// </summary>
        protected virtual bool isOperationToVolumeLeaf(CAD3DNode n)
        {
            return !(n is IValidChildNodeOfModelLeaf) && !(n is DiscardedOperationNode);
        }
        #endregion

        /// <summary>
        /// Creates the result node with a fresh GUID, sets its role, adds it without suppression
        /// and returns it.
        /// </summary>
        public virtual Slide3DResultNode addSlide3dResult(Entity origEnt, Entity cleanEnt, string name)
        {
            Slide3DResultNode node = null;
            node = new Slide3DResultNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, null, this, false, false)
            {
                Role = SLIDE3D_RESULT_ROLE
            };

            NodesWritable.Add(node);
            return node;
        }
    }
}
