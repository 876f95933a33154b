using LORRAVIA.Bolts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class SetExternalAction : UndoableAction
    {
        /// <summary>
        /// The old external volume is captured in the constructor, so create this action right
        /// before running it.
        /// </summary>
        private CAD3DGraph _graph;

        //////////////////////////Unset///////////////////////
        /// <summary>
        /// The old external node
        /// </summary>
        protected GeometryNode _oldVal;

        /// <summary>
        /// The old external node's OperationNode children
        /// </summary>
        private IList<OperationNode> _oldSubtrees;

        /// <summary>
        /// Remember the old role
        /// during the graph.setExternal(), the newVal's role is set to External
        /// after setting back to non-External node's original role
        /// </summary>
        private string _oldRole;
        //////////////////////////////////////////////////////

        /// <summary>
        /// The newly set external node
        /// </summary>
        protected GeometryNode _newVal;

        /// <summary>
        /// The newly set external node's OperationNode children
        /// </summary>
        private IList<OperationNode> _newSubtrees;

        private Project proj;

        /// <summary>
        /// By default, divided pieces of the old external are removed.
        /// </summary>
        internal protected SetExternalAction(Project proj_, CAD3DGraph graph, GeometryNode newVal) : this(proj_, graph, newVal, true)
        {
        }


        private bool _remove_divided = true;
        internal protected SetExternalAction(Project proj_, CAD3DGraph graph, GeometryNode newVal, bool remove_divided) : base(newVal == null ? "Unset External volume" : "Set " + newVal.Name + " as External volume")
        {
            proj = proj_;
            _graph = graph;
            _oldVal = _graph.External;
            _newVal = newVal;
            _remove_divided = remove_divided;

            Affects.Add("External", true);
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public override bool Do()
        {
            // get geometry leaves before external is set
            // used to set visibility based on changes to leaves after external is set
            List<CAD3DNode> beforeLeaves = new List<CAD3DNode>( _graph.getModelLeaves() );

            // note: _oldSubtrees will have been filled by setExternal
            // so do this before reconstructing children

            if (_newSubtrees == null)
            {
                // First run: setExternal creates the new cut subtrees and reports the old ones,
                // and both are stored for undo and redo.
                _graph.setExternal(proj, _newVal, out _oldSubtrees, out _newSubtrees, _remove_divided);
            }
            else
            {
                // use created cuts:
                IList<OperationNode> dummy;
                // Redo: pass the cuts made on the first run back in so node identity is kept
                // instead of cutting again.
                _graph.setExternal(proj, _newVal, out dummy, _remove_divided);
                _graph.addExistingNodes(_newSubtrees);
            }

            if (_oldVal != null && _oldVal != _newVal)
            {
                // The previous external can be deleted again once it is no longer the external.
                CAD3DGraph.SetIsNonDeletablePiece(_oldVal, false);
            }

            // get geometry leaves after
            var afterLeaves = _graph.getModelLeaves();

            // Update leaf Visibility
            SetVisibilityFromLeaves(beforeLeaves, afterLeaves);

            // update view
            _graph.suggestZoomFit();

            // enable setting back to non-external role
            if (_newVal != null)
            {
                // The role is saved after setExternal, which sets it to External. Undo then
                // restores that value only if it is a geometry role.
                _oldRole = _newVal.Role;
            }

            if ((_newVal != null) && (_newVal.Role == CAD3DGraph.CONSTRUCTION_ROLE))
            {
                // A construction volume that becomes the external is given the Geology role.
                _newVal.Role = "Geology";
            }

            Log = "";
            return true;
        }

        public override bool Undo()
        {
            // retrieve geometry leaves before external is unset
            var beforeLeaves = new List<CAD3DNode>(_graph.getModelLeaves());

            // retrieve old subtrees first -- this
            // wipes out subtrees
            _graph.setExternal(proj, _oldVal, out _, true);
            // Put back the subtrees the old external owned before Do ran.
            _graph.addExistingNodes(_oldSubtrees);

            if (_newVal != null && _oldVal != _newVal)
            {
                CAD3DGraph.SetIsNonDeletablePiece(_newVal, false);
            }

            // Revert back to its original role when unset external
            if (CAD3DGraph.IsGeometryRole(_oldRole))
            {
                // Only runs when the saved role is a geometry role, and _oldRole is only set when
                // _newVal was non-null.
                _newVal.Role = _oldRole;
            }

            // get geometry leaves after
            var afterLeaves = _graph.getModelLeaves();

            // Update leaf Visibility
            SetVisibilityFromLeaves(beforeLeaves, afterLeaves);

            Log = "";
            return true;
        }

        /// <summary>
        /// Leaves that are new after the change are shown and leaves that are gone are hidden.
        /// Divided external pieces marked hide_from_visibility_tree are hidden regardless.
        /// </summary>
        protected void SetVisibilityFromLeaves(IEnumerable<CAD3DNode> beforeLeaves, IEnumerable<CAD3DNode> afterLeaves)
        {
            // ensure that newly added leaves are visible
            foreach (var leaf in afterLeaves)
            {
                // The Contains lookups are linear scans, so the cost grows as before count times
                // after count.
                if (leaf is GeometryNode geo && !beforeLeaves.Contains(leaf))
                {
                    geo.IsVisibleOverride = true;
                }
            }

            // hide leaves that are no longer leaves
            foreach (var leaf in beforeLeaves)
            {
                if (leaf is GeometryNode geo && !afterLeaves.Contains(leaf))
                {
                    geo.IsVisibleOverride = false;
                }
            }

            // But do not show divided external pieces
            foreach (CAD3DNode n in _graph.Nodes)
            {
                if (n is GeometryNode geometry && geometry.hide_from_visibility_tree)
                {
                    geometry.IsVisibleOverride = false;
                }
            }
        }
    }
}
