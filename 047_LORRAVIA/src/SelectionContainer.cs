using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    #region UI Selection Item Classes

    /// <summary>
    /// Manages the currently selected geometries and current selection states. Responsible for updating the UI in
    /// response to selection events
    /// </summary>
    public class SelectionContainer
    {
        /// <summary>
        /// Current selection mode, indicating what geometry is selectable and adding/removing geometry from the selection
        /// container of necessary.
        /// </summary>
        private ViewportSelectionMode _activeSelectionMode;
        public ViewportSelectionMode ActiveSelectionMode => _activeSelectionMode;

        /// <summary>
        /// List of rules used to select additional geometry based on a selection event.
        /// </summary>
        public List<SelectionRule> SelectionRules = new List<SelectionRule>();

        /// <summary>
        /// The items currently selected
        /// </summary>
        private SelectedPieces _selection = new SelectedPieces();

        public NotifyNodeSelectionChanged NodeSelectionChanged;

        private ViewportSelectionMode selectionModeBackup_;

        public SelectionContainer()
        {
            // The container starts with only whole-node picking enabled, and the handler is
            // attached to this one instance for its whole life. The mode setters below copy into
            // it rather than replace it, so the subscription is never lost.
            _activeSelectionMode = new ViewportSelectionMode(eSelectionMode.SelectNodes);
            _activeSelectionMode.NotifyFlagsChanged += onSelectionModeChanged;
        }

        #region Selection Mode Interface

        public void SetTemporarySelectionMode(ViewportSelectionMode newMode)
        {
            // A clone is taken because the active mode is changed in place afterwards. Calling
            // this twice before a restore overwrites the first backup, so only the most recent
            // prior mode can be restored.
            selectionModeBackup_ = ActiveSelectionMode.Clone();
            SetNewTemporarySelectionMode(newMode);
        }

        public void SetTemporarySelectionMode(params eSelectionMode[] newModes) =>
            SetTemporarySelectionMode(new ViewportSelectionMode(newModes));

        public void SetNewTemporarySelectionMode(ViewportSelectionMode newMode)
        {
            // Clearing first raises the flag-change notification for every removed mode, so
            // selections of a kind the new mode drops are removed before the new flags are copied
            // in.
            ActiveSelectionMode.ClearFlags();
            ActiveSelectionMode.Copy(newMode);
        }

        public void SetNewTemporarySelectionMode(params eSelectionMode[] newModes) =>
            SetNewTemporarySelectionMode(new ViewportSelectionMode(newModes));

        /// <summary>
        /// This must follow a SetTemporarySelectionMode call. The backup is cleared afterwards, so
        /// a second restore passes null to Copy.
        /// </summary>
        public void RestoreSelectionMode()
        {
            ActiveSelectionMode.Copy(selectionModeBackup_);
            selectionModeBackup_ = null;
        }

        #endregion

        #region Node Selection Interface
        
        /// <summary>
        /// Adds a list of nodes to the selection container. Does not add any nodes if they are already selected.
        /// </summary>
        /// <param name="newSelection">A list of nodes that should be added to this container.</param>
        public void AddSelectedNodes(IEnumerable<CAD2DGeometryNode> newSelection)
        {
            SelectedPieces newSelections = new SelectedPieces();
            CollectionUtil.AddRange(newSelections.SelectedNodes, newSelection);

            this.AddSelections(newSelections);
        }

        /// <summary>
        /// Adds a single node to the selection container, if it is not already selected.
        /// </summary>
        /// <param name="node">The node to select.</param>
        public void AddSelectedNode(CAD2DGeometryNode node)
        {
            SelectedPieces newSelections = new SelectedPieces();
            newSelections.SelectedNodes.Add(node);

            this.AddSelections(newSelections);
        }

        /// <summary>
        /// Toggles the selection state of the given nodes. 
        /// If a node is not currently selected, it will be.
        /// If it is currently selected, it will be removed this selection.
        /// </summary>
        /// <param name="node">The nodes whose selection state to toggle.</param>
        public void ToggleNodeSelections(IEnumerable<CAD2DGeometryNode> nodes)
        {
            SelectedPieces newSelections = new SelectedPieces();
            CollectionUtil.AddRange(newSelections.SelectedNodes, nodes);

            this.ToggleSelections(newSelections);
        }

        /// <summary>
        /// Toggles the selection state of the given node. 
        /// If it is not currently selected, it will be.
        /// If it is currently selected, it will be removed this selection.
        /// </summary>
        /// <param name="node">The node whose selection state to toggle.</param>
        public void ToggleNodeSelection(CAD2DGeometryNode node)
        {
            SelectedPieces newSelections = new SelectedPieces();
            newSelections.SelectedNodes.Add(node);

            this.ToggleSelections(newSelections);
        }

        /// <summary>
        /// Removes a list of nodes from the selection container. Does nothing for any given node
        /// that is not currently selected.
        /// </summary>
        /// <param name="nodes">A list of nodes that should be removed from this container.</param>
        public void RemoveSelectedNodes(IEnumerable<CAD2DGeometryNode> nodes)
        {
            SelectedPieces removedSelections = new SelectedPieces();
            CollectionUtil.AddRange(removedSelections.SelectedNodes, nodes);

            this.RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Removes a single node from the selection container, if it is currently selected.
        /// </summary>
        /// <param name="node">A node that should be removed from this container.</param>
        public void RemoveSelectedNode(CAD2DGeometryNode node)
        {
            SelectedPieces removedSelections = new SelectedPieces();
            removedSelections.SelectedNodes.Add(node);

            this.RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Queries whether a given node is selected.
        /// </summary>
        /// <param name="node">The node to query.</param>
        /// <returns>True if the node is selected. False otherwise.</returns>
        public bool IsNodeSelected(CAD2DGeometryNode node) => _selection.SelectedNodes.Contains(node);

        /// <summary>
        /// Gets the currently selected nodes.
        /// </summary>
        /// <returns>A list containing all the currently selected nodes.</returns>
        public List<CAD2DGeometryNode> GetSelectedNodes() => _selection.SelectedNodes.ToList();

        /// <summary>
        /// Queries whether any nodes are selected.
        /// </summary>
        /// <returns>True if any nodes are selected. False otherwise.</returns>
        public bool IsAnyNodeSelected() => _selection.SelectedNodes.Any();

        /// <summary>
        /// Queries whether any node in this container is selected and satisfies the given predicate.
        /// </summary>
        /// <param name="predicate">The predicate a node needs to satisfy to count against this query.</param>
        /// <returns>True if at least one selected node satisfies the given predicate.</returns>
        public bool IsAnyNodeSelected(Func<CAD2DGeometryNode, bool> predicate)
        {
            foreach (var node in _selection.SelectedNodes)
            {
                if (predicate(node))
                    return true;
            }
            return false;
        }
        #endregion

        #region Vertex Selection Interface
        /// <summary>
        /// Adds a list of vertices to the selection container. Does not add any vertices if they are already selected.
        /// </summary>
        /// <param name="newSelection">A list of vertices that should be added to this container.</param>
        public void AddSelectedVertices(IEnumerable<VertexIntersectionContext> newSelection)
        {
            SelectedPieces newSelections = new SelectedPieces();
            foreach (var v in newSelection)
                CollectionUtil.AddValue(newSelections.SelectedVertices, v.Entity.Node, v.VertexIndex);

            this.AddSelections(newSelections);
        }

        /// <summary>
        /// Adds a single vertex to the selection container, if it is not already selected.
        /// </summary>
        /// <param name="vertex">The vertex to select.</param>
        public void AddSelectedVertex(VertexIntersectionContext vertex)
        {
            SelectedPieces newSelections = new SelectedPieces();
            CollectionUtil.AddValue(newSelections.SelectedVertices, vertex.Entity.Node, vertex.VertexIndex);

            this.AddSelections(newSelections);
        }

        /// <summary>
        /// Toggles the selection state of the given vertices. 
        /// For any given vertex, if it is not currently selected, it will be.
        /// If it is currently selected, it will be removed this selection.
        /// </summary>
        /// <param name="vertices">The vertices whose selection state to toggle.</param>
        public void ToggleVertexSelections(IEnumerable<VertexIntersectionContext> vertices)
        {
            SelectedPieces newSelections = new SelectedPieces();
            foreach (var v in vertices)
                CollectionUtil.AddValue(newSelections.SelectedVertices, v.Entity.Node, v.VertexIndex);

            this.ToggleSelections(newSelections);
        }

        /// <summary>
        /// Removes a list of vertices from the selection container. Does nothing for any given vertex
        /// that is not currently selected.
        /// </summary>
        /// <param name="vertices">A list of vertices that should be removed from this container.</param>
        public void RemoveSelectedVertices(IEnumerable<VertexIntersectionContext> vertices)
        {
            SelectedPieces removedSelections = new SelectedPieces();
            foreach (var v in vertices)
                CollectionUtil.AddValue(removedSelections.SelectedVertices, v.Entity.Node, v.VertexIndex);

            this.RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Removes a collection of vertices from the selection container. Does nothing for any given vertex
        /// that is not currently selected.
        /// </summary>
        /// <param name="vertices">A dictionary of vertices that should be removed from this container, where the key is a CAD node
        /// and the value is a set of vertex indices of this node.</param>
        public void RemoveSelectedVertices(Dictionary<CAD2DGeometryNode, HashSet<int>> vertices)
        {
            SelectedPieces removedSelections = new SelectedPieces();
            // The caller's dictionary is used directly, not copied. When the caller passes the
            // container's own vertex dictionary, as the mode-change handler does, the removal
            // reads and edits the same dictionary.
            removedSelections.SelectedVertices = vertices;

            this.RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Queries whether a given vertex is selected.
        /// </summary>
        /// <param name="ent">The entity the vertex is a part of.</param>
        /// <param name="vertexIndex">The index of the vertex to query.</param>
        /// <returns>True if the vertex is selected. False otherwise.</returns>
        public bool IsVertexSelected(RFC2DEntity ent, int vertexIndex) =>
            _selection.SelectedVertices.TryGetValue(ent.Node, out var vs) && vs.Contains(vertexIndex);

        /// <summary>
        /// Gets the currently selected vertices.
        /// </summary>
        /// <returns>A Dictionary where the key is a CAD node and the value is a set of vertex indices of said node.</returns>
        public Dictionary<CAD2DGeometryNode, HashSet<int>> GetSelectedVertices() => _selection.SelectedVertices;
        #endregion

        #region Segment Selection Interface

        /// <summary>
        /// Adds a list of segments to the selection container. Does not add any segments if they are already selected.
        /// </summary>
        /// <param name="newSelection">A list of segments that should be added to this container.</param>
        public void AddSelectedSegments(IEnumerable<SegmentIntersectionContext> newSelection)
        {
            SelectedPieces newSelections = new SelectedPieces();
            foreach (var seg in newSelection)
                CollectionUtil.AddValue(newSelections.SelectedSegments, seg.Entity.Node, seg.SegmentIndex);

            this.AddSelections(newSelections);
        }

        /// <summary>
        /// Adds a single segment to the selection container, if it is not already selected.
        /// </summary>
        /// <param name="segment">The segment to select.</param>
        public void AddSelectedSegment(SegmentIntersectionContext segment)
        {
            SelectedPieces newSelections = new SelectedPieces();
            CollectionUtil.AddValue(newSelections.SelectedSegments, segment.Entity.Node, segment.SegmentIndex);

            this.AddSelections(newSelections);
        }

        /// <summary>
        /// Toggles the selection state of the given segments. 
        /// If a segment is not currently selected, it will be.
        /// If it is currently selected, it will be removed this selection.
        /// </summary>
        /// <param name="segments">The segments whose selection state to toggle.</param>
        public void ToggleSegmentSelections(IEnumerable<SegmentIntersectionContext> segments)
        {
            SelectedPieces newSelections = new SelectedPieces();
            foreach (var seg in segments)
                CollectionUtil.AddValue(newSelections.SelectedSegments, seg.Entity.Node, seg.SegmentIndex);

            this.ToggleSelections(newSelections);
        }

        /// <summary>
        /// Removes a list of segments from the selection container. Does nothing for any given segment
        /// that is not currently selected.
        /// </summary>
        /// <param name="Segments">A list of segments that should be removed from this container.</param>
        public void RemoveSelectedSegments(IEnumerable<SegmentIntersectionContext> segments)
        {
            SelectedPieces removedSelections = new SelectedPieces();
            foreach (var seg in segments)
                CollectionUtil.AddValue(removedSelections.SelectedSegments, seg.Entity.Node, seg.SegmentIndex);

            this.RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Removes a collection of segments from the selection container. Does nothing for any given segments
        /// that is not currently selected.
        /// </summary>
        /// <param name="Segments">A dictionary of segments that should be removed from this container, where the key is a CAD node
        /// and the value is a set of segment indices of this node.</param>
        public void RemoveSelectedSegments(Dictionary<CAD2DGeometryNode, HashSet<int>> segments)
        {
            SelectedPieces removedSelections = new SelectedPieces();
            // The caller's dictionary is used directly, as with vertices. Passing
            // GetSelectedSegments() here hands in the live selection itself.
            removedSelections.SelectedSegments = segments;

            this.RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Queries whether a given segment is selected.
        /// </summary>
        /// <param name="ent">The entity the segment is a part of.</param>
        /// <param name="segmentIndex">The index of the segment to query.</param>
        /// <returns>True if the segment is selected. False otherwise.</returns>
        public bool IsSegmentSelected(RFC2DEntity ent, int segmentIndex) =>
            _selection.SelectedSegments.TryGetValue(ent.Node, out var vs) && vs.Contains(segmentIndex);

        /// <summary>
        /// Gets the currently selected segments.
        /// </summary>
        /// <returns>A Dictionary where the key is a CAD node and the value is a set of segment indices of said node.</returns>
        public Dictionary<CAD2DGeometryNode, HashSet<int>> GetSelectedSegments() => _selection.SelectedSegments;

        #endregion

        /// <summary>
        /// Clears the current selection.
        /// </summary>
        public void ClearSelection()
        {
            // The nodes are captured before removal so that listeners are told about every node
            // that was deselected.
            HashSet<CAD2DGeometryNode> changedSelections = new HashSet<CAD2DGeometryNode>(_selection.SelectedNodes);
            while (_selection.SelectedNodes.Any())
            {
                var node = _selection.SelectedNodes.First();
                _selection.SelectedNodes.Remove(node);
            }

            // Nodes that only had vertices or edges picked also count as changed. They must be
            // gathered before the sub-selections are cleared below.
            CollectionUtil.AddRange(changedSelections, _selection.GetSubSelectedNodes());

            _selection.SelectedVertices.Clear();
            _selection.SelectedSegments.Clear();
            this.postProcessSelections(changedSelections);
        }

        /// <summary>
        /// Clears the current selection, with the exception of certain listed items.
        /// </summary>
        /// <param name="selectionsToPreserve">The items that should remain selected.</param>
        public void ClearSelection(IEnumerable<SelectedPieces> selectionsToPreserve)
        {
            // This starts from a copy of everything selected and subtracts the items to keep. What
            // remains goes through the rules, so picks linked to removed items are removed too.
            SelectedPieces removedSelections = new SelectedPieces(_selection);
            foreach (var toPreserve in selectionsToPreserve)
                removedSelections.RemoveSelections(toPreserve);

            //This handles redirecting anything related to selection rules.
            RemoveSelections(removedSelections);
        }

        /// <summary>
        /// Adds a list of selections to this container post-selection rule processing.
        /// </summary>
        /// <param name="newSelections">The list of additional selected items.</param>
        public void AddSelections(SelectedPieces newSelections)
        {
            // Linked picks are added to the request before it is applied. The result still
            // contains the original request, because the rule output is merged into a copy of it.
            addSelections(getAdditionalSelectionsFromRules(newSelections));
        }

        /// <summary>
        /// Adds a list of selections to this container pre-selection rule processing.
        /// </summary>
        /// <param name="newSelections">The list of additional selected items.</param>
        protected void addSelections(SelectedPieces newSelections)
        {
            _selection.AddSelections(newSelections);

            HashSet<CAD2DGeometryNode> changedSelections = new HashSet<CAD2DGeometryNode>(newSelections.SelectedNodes);
            CollectionUtil.AddRange(changedSelections, newSelections.GetSubSelectedNodes());
            this.postProcessSelections(changedSelections);
        }

        /// <summary>
        /// This does clean up for whenever the selection is changed.
        /// </summary>
        protected void postProcessSelections(IEnumerable<CAD2DGeometryNode> changedNodeSelections)
        {
            // A whole-node pick takes precedence over its vertex and edge picks. This keeps a node
            // from appearing in both the node set and the sub-selection maps after any change.
            foreach (CAD2DGeometryNode selectedNode in _selection.SelectedNodes)
            {
                //If something is selected as a node, remove any subselections.
                _selection.SelectedVertices.Remove(selectedNode);
                _selection.SelectedSegments.Remove(selectedNode);
            }

            // The notification is raised only after the cleanup, so listeners see the final state.
            NodeSelectionChanged?.Invoke(changedNodeSelections);
        }

        /// <summary>
        /// Constructs a list of selections based off of selection rules.
        /// </summary>
        /// <param name="selections">The originating selection.</param>
        /// <returns>A list of additionally selected geometries due to selection rules being applied.</returns>
        protected SelectedPieces getAdditionalSelectionsFromRules(SelectedPieces selections)
        {
            // Each rule receives the original request, not the growing result, so linked picks are
            // not followed transitively. For example, if rule A links X to Y and rule B links Y to
            // Z, picking X adds Y but not Z.
            SelectedPieces additionalSelections = new SelectedPieces(selections);

            foreach (var rule in SelectionRules)
            {
                additionalSelections.AddSelections(rule.GetLinkedSelections(selections));
            }

            return additionalSelections;
        }

        /// <summary>
        /// Removes a list of selections to this container post-selection rule processing.
        /// </summary>
        /// <param name="removedSelections">The list of additional unselected items.</param>
        public void RemoveSelections(SelectedPieces removedSelections)
        {
            removeSelections(getAdditionalSelectionsFromRules(removedSelections));
        }

        /// <summary>
        /// Removes a list of selections to this container pre-selection rule processing.
        /// </summary>
        /// <param name="removedSelections">The list of additional unselected items.</param>
        protected void removeSelections(SelectedPieces removedSelections)
        {
            _selection.RemoveSelections(removedSelections);

            HashSet<CAD2DGeometryNode> changedSelections = new HashSet<CAD2DGeometryNode>(removedSelections.SelectedNodes);
            CollectionUtil.AddRange(changedSelections, removedSelections.GetSubSelectedNodes());
            this.postProcessSelections(changedSelections);
        }

        /// <summary>
        /// Toggles the selection state of a list of selections to this container post-selection rule processing.
        /// </summary>
        /// <param name="selectionsToToggle">The list of additional selections to toggle.</param>
        public void ToggleSelections(SelectedPieces selectionsToToggle)
        {
            toggleSelections(getAdditionalSelectionsFromRules(selectionsToToggle));
        }

        /// <summary>
        /// Toggles the selection state of a list of selections to this container pre-selection rule processing.
        /// </summary>
        /// <param name="selectionsToToggle">The list of additional selections to toggle.</param>
        protected void toggleSelections(SelectedPieces selectionsToToggle)
        {
            // Rule-linked picks are toggled too, so a linked item that was already in a different
            // state from the original flips the opposite way.
            _selection.ToggleSelections(selectionsToToggle);

            HashSet<CAD2DGeometryNode> changedSelections = new HashSet<CAD2DGeometryNode>(selectionsToToggle.SelectedNodes);
            CollectionUtil.AddRange(changedSelections, selectionsToToggle.GetSubSelectedNodes());
            this.postProcessSelections(changedSelections);
        }

        /// <summary>
        /// This returns a copy, so callers can edit it without changing the selection.
        /// </summary>
        public SelectedPieces GetSelections() => new SelectedPieces(_selection);

        /// <summary>
        /// Triggers whenever the selection mode is changed. When items are no longer selectable, this
        /// will remove them from the selection container.
        /// </summary>
        /// <param name="removedFlags">The selection modes that are no longer active.</param>
        /// <param name="_">The selection modes that were added.</param>
        protected void onSelectionModeChanged(IEnumerable<eSelectionMode> removedFlags, IEnumerable<eSelectionMode> _)
        {
            // Only modes that were switched off matter. Added modes leave the current selection
            // unchanged.
            foreach (var removedFlag in removedFlags)
            {
                switch (removedFlag)
                {
                    case eSelectionMode.SelectNodes:
                        // The live collections are passed in. Removal also goes through the
                        // selection rules, so linked picks of other kinds may be dropped as well.
                        this.RemoveSelectedNodes(_selection.SelectedNodes);
                        break;
                    case eSelectionMode.SelectVertices:
                        this.RemoveSelectedVertices(_selection.SelectedVertices);
                        break;
                    case eSelectionMode.SelectSegments:
                        this.RemoveSelectedSegments(_selection.SelectedSegments);
                        break;
                }
            }
        }
    }
    #endregion
}
