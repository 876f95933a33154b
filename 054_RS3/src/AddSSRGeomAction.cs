/*
 * Defines four undoable graph commands: adding and editing SSR geometry, and adding and editing
 * SSR exclude geometry. The add commands create the node through the graph on their first Do and
 * keep it in NewNode. Redo re-inserts that same node and Undo removes its subtree. The edit
 * commands replace the node's clean entity, rebuild its original entity from it, and trade
 * parameters with the command through a swap. Every Do and Undo that reaches the graph recomputes
 * its scale factors afterwards.
 */
using System.Windows;
using Tooler;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// This class defines the command corresponding to adding an SSR
    /// </summary>
    public partial class AddSSRGeomAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        private PropertyData _appliedProperty;
        private string _ssrName;
        private Entity _originalEntity;
        private Entity _cleanEntity;
        private string _role;
        private PrimitiveParameters _params;
        /// <summary>
        /// Null until the first successful Do. After that it is the node that Undo removes and redo
        /// re-inserts, so callers can read the created node once the action has run.
        /// </summary>
        public SSRGeomNode NewNode { get; private set; }

        public AddSSRGeomAction(RS3ModelGraph graph, PropertyData appliedProperty, string ssrName, Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters Params = null) : base("Add " + ssrName)
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            _ssrName = ssrName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            _role = role;
            _params = Params;

            NewNode = null;

            // Add affect target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool done = false;
            base.Log = "";

            if (NewNode == null)
            {
                // Creation needs at least one of the two entities. With both null, nothing is
                // added and Do returns false.
                if (_originalEntity == null && _cleanEntity == null) { base.Log = "Could not create " + _ssrName; }
                else {
                    NewNode = _graph.addSSR(_originalEntity, _cleanEntity, _ssrName, _role, appliedProperty: _appliedProperty, initializeLater: false);
                    if (NewNode == null) { base.Log = "Failed to add " + _ssrName; }
                    else
                    {
                        // Parameters are attached only after the graph returns the node, and they
                        // may be null when none were given.
                        NewNode.Params = _params;
                        done = true;
                    }

                }
            } else {
                // On redo the very same node object returns to the graph, so references to NewNode
                // held elsewhere stay valid.
                done = _graph.addExistingNode(NewNode);
                if (!done) { base.Log = "Failed to add " + _ssrName; }
            }
            // Scale factors are recomputed on every path, failures included, so they match the
            // graph as it stands after this call.
            _graph.computeScaleFactors();
            return done;
        }

        public override bool Undo()
        {
            base.Log = "";
            var success = _graph.removeSubTreeFromGraph(NewNode);

            if (!success)
            {
                base.Log = "Failed to remove " + _ssrName;
            }
            _graph.computeScaleFactors();
            return success;
        }
    }

    /// <summary>
    /// This class defines the command corresponding to editing an SSR
    /// </summary>
    public partial class EditSSRGeomAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        private SSRGeomNode _node;
        private Entity _newCleanEntity;
        private Entity _oldCleanEntity;
        private PrimitiveParameters _params;

        public EditSSRGeomAction(RS3ModelGraph graph, SSRGeomNode node, Entity newCleanEntity, Entity oldCleanEntity, PrimitiveParameters Params = null) : base("Edit " + node.Name)
        {
            _graph = graph;
            _node = node;
            _newCleanEntity = newCleanEntity;
            _oldCleanEntity = oldCleanEntity;
            _params = Params;

            // Add affect target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            base.Log = "";

            // A null new entity stops Do before the node is touched, so its geometry and
            // parameters are unchanged.
            if (_newCleanEntity == null) { base.Log = "Could not create edited SSR Geometry."; return false; }
            if (_node != null)
            {
                // The clean entity is set first, then the original entity is rebuilt from it, then
                // scale factors are recomputed for the new geometry.
                _node.setCleanEntity(_newCleanEntity, true);
                _node.updateOriginalEntityFromClean();
                _graph.computeScaleFactors();

                // Swapping rather than assigning leaves the node's previous parameters in _params
                // for Undo. For example, with P0 on the node and P1 in the field: after Do the
                // node has P1 and the field P0, and after Undo the node has P0 and the field P1,
                // ready for redo.
                var tmp = _node.Params;
                _node.Params = _params;
                _params = tmp;

                return true;
            }
            return false;
        }

        public override bool Undo()
        {
            base.Log = "";
            if (_node != null)
            {
                _node.setCleanEntity(_oldCleanEntity, true);
                _node.updateOriginalEntityFromClean();
                _graph.computeScaleFactors();

                // The same swap as in Do, so parameters only round-trip correctly while Do and
                // Undo alternate.
                var tmp = _node.Params;
                _node.Params = _params;
                _params = tmp;

                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// This class defines the command corresponding to adding an SSR exclude
    /// </summary>
    public partial class AddSSRExcludeGeomAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        private PropertyData _appliedProperty;
        private string _ssrExcludeName;
        private Entity _originalEntity;
        private Entity _cleanEntity;
        private string _role;
        private PrimitiveParameters _params;
        /// <summary>
        /// Plays the same role as AddSSRGeomAction.NewNode, but for an exclude node.
        /// </summary>
        public SSRExcludeGeomNode NewNode { get; private set; }

        public AddSSRExcludeGeomAction(RS3ModelGraph graph, PropertyData appliedProperty, string ssrExcludeName, Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters Params = null) : base("Add " + ssrExcludeName)
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            _ssrExcludeName = ssrExcludeName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            _role = role;
            _params = Params;

            NewNode = null;

            // Add affect target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool done = false;
            base.Log = "";

            if (NewNode == null)
            {
                // Creation needs at least one entity, as for a plain SSR.
                if (_originalEntity == null && _cleanEntity == null) { base.Log = "Could not create " + _ssrExcludeName; }
                else {
                    // Creation goes through addExcludeSSR, and the node's parameters are set only
                    // when a node comes back.
                    NewNode = _graph.addExcludeSSR(_originalEntity, _cleanEntity, _ssrExcludeName, _role, appliedProperty: _appliedProperty, initializeLater: false);
                    if (NewNode == null) { base.Log = "Failed to add " + _ssrExcludeName; }
                    else
                    {
                        NewNode.Params = _params;
                        done = true;
                    }
                }
            } else {
                // A redo re-adds the kept node instead of creating another one.
                done = _graph.addExistingNode(NewNode);
                if (!done) { base.Log = "Failed to add " + _ssrExcludeName; }
            }
            // Recomputed whether or not the add succeeded.
            _graph.computeScaleFactors();
            return done;
        }

        public override bool Undo()
        {
            base.Log = "";
            var success = _graph.removeSubTreeFromGraph(NewNode);

            if (!success)
            {
                base.Log = "Failed to remove " + _ssrExcludeName;
            }
            _graph.computeScaleFactors();
            return success;
        }
    }

    /// <summary>
    /// This class defines the command corresponding to editing an SSR Exclude
    /// </summary>
    public partial class EditSSRExcludeGeomAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        private SSRExcludeGeomNode _node;
        private Entity _newCleanEntity;
        private Entity _oldCleanEntity;
        private PrimitiveParameters _params;

        public EditSSRExcludeGeomAction(RS3ModelGraph graph, SSRExcludeGeomNode node, Entity newCleanEntity, Entity oldCleanEntity, PrimitiveParameters Params = null) : base("Edit " + node.Name)
        {
            _graph = graph;
            _node = node;
            _newCleanEntity = newCleanEntity;
            _oldCleanEntity = oldCleanEntity;
            _params = Params;

            // Add affect target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            base.Log = "";

            // A null new entity aborts before the exclude node changes.
            if (_newCleanEntity == null) { base.Log = "Could not create edited SSR Exclude Geometry."; return false; }
            if (_node != null)
            {
                _node.setCleanEntity(_newCleanEntity, true);
                _node.updateOriginalEntityFromClean();
                _graph.computeScaleFactors();

                // The swap leaves the previous parameters in _params for Undo to swap back, as in
                // EditSSRGeomAction.
                var tmp = _node.Params;
                _node.Params = _params;
                _params = tmp;

                return true;
            }
            return false;
        }

        public override bool Undo()
        {
            base.Log = "";
            if (_node != null)
            {
                _node.setCleanEntity(_oldCleanEntity, true);
                _node.updateOriginalEntityFromClean();
                _graph.computeScaleFactors();

                // Swaps back, so the field again holds the edited parameters for a redo.
                var tmp = _node.Params;
                _node.Params = _params;
                _params = tmp;

                return true;
            }
            return false;
        }
    }

}
