/*
 * Implements an undoable command that adds a load to a project's model graph, optionally replacing
 * a load that already exists. Do first removes any replaced load. On its first run it builds the
 * new load node through the graph's addLoad and registers the applied property; on later runs it
 * reinstalls the node built earlier. Undo removes the new node and then reinstalls the replaced
 * one. RemovePrevLoad and ReinstallPrevLoad mirror each other, keeping the graph, the magnitude
 * table, the project's property data and hidden parent nodes in step, and both recompute scale
 * factors at the end.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Holds everything needed to build or restore the load, so the same instance can be done,
    /// undone and redone repeatedly.
    /// </summary>
    public class AddLoadAction : UndoableAction
    {
        BCApplicationWizardParameters _params;
        GeometryNode _imprint_operand;
        List<GeometryNode> _imprint_operand0;
        LoadOperationNode _replacement_node;
        SlideProject _project;
        List<GeometryNode> _parentNodes;
        IList<EntityPiece> _faces;
        IList<EntityPiece> _edges;
        IList<EntityPiece> _vertices;
        SlideLoadConditions _appliedProperty;
        BoundaryApplicationDuration _duration;
        /// <summary>
        /// Null until the first successful Do; after that, Do reinstalls this node instead of
        /// calling addLoad again, and Undo removes it.
        /// </summary>
        OperationNode _newNode;

        public OperationNode op_node
        {
            get { return _newNode; }
        }

        #region Constructors and Factory Methods

        public AddLoadAction(SlideProject project,
                             IEnumerable<GeometryNode> parentNodes,
                             IList<EntityPiece> faces, IList<EntityPiece> edges, IList<EntityPiece> vertices,
                             SlideLoadConditions appliedProperty, BoundaryApplicationDuration duration,
                             GeometryNode imprint_operand = null, List<GeometryNode> imprint_operand0 = null,
                             BCApplicationWizardParameters params_ = null, LoadOperationNode replacement_node_ = null)
            : base("Add Load")
        {
            _params = params_;
            _imprint_operand = imprint_operand;
            _imprint_operand0 = imprint_operand0;
            _replacement_node = replacement_node_;

            _project = project;
            // The parents are copied into a new list, so later changes to the caller's sequence
            // don't change this action; the face, edge and vertex lists are kept as given.
            _parentNodes = new List<GeometryNode>(parentNodes);
            _faces = faces;
            _edges = edges;
            _vertices = vertices;
            _appliedProperty = appliedProperty;
            _duration = duration;

            _newNode = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }


        /// <summary>
        /// Takes a load out of the project in the reverse order of ReinstallPrevLoad: geometry
        /// children, magnitude entry, the load's subtree, its property data, then hidden parents,
        /// with scale factors recomputed after the magnitude table has changed.
        /// </summary>
        bool RemovePrevLoad(LoadOperationNode old_load)
        {
            bool success = true;

            Log = "";

            //remove geometry nodes from tree and detach from parent nodes
            foreach (LoadGeometryNode geom in old_load.Children)
            {
                geom.Call("Remove");
            }

            //remove from magnitudes
            _project.SlideModelGraph.Magnitudes.Remove(old_load.UID);

            //remove from project's model graph
            success = _project.SlideModelGraph.removeSubTreeFromGraph(old_load);

            //remove the node's property, if not used anywhere else
            if ((old_load.AppliedProperty as LoadConditions) is LoadConditions load_conditions)
            {
                success &= _project.RemovePropertyData(load_conditions);
            }

            //remove hidden children
            foreach (CAD3DNode op_parent in old_load.Parents)
            {
                // Only parents hidden from the visibility tree leave with the load; visible parent
                // geometry stays in the graph.
                if (op_parent as GeometryNode != null && (op_parent as GeometryNode).hide_from_visibility_tree)
                {
                    success &= _project.SlideModelGraph.removeSubTreeFromGraph(op_parent as GeometryNode);
                }
            }

            _project.SlideModelGraph.computeScaleFactors();

            return success;
        }

        /// <summary>
        /// Restores a load removed by RemovePrevLoad. Hidden parents are added back before the load
        /// node itself, then its property data, then its magnitude taken from the load conditions'
        /// greatest magnitude.
        /// </summary>
        bool ReinstallPrevLoad(LoadOperationNode old_load)
        {
            bool success = true;

            //add hidden children
            foreach (CAD3DNode op_parent in old_load.Parents)
            {
                if (op_parent as GeometryNode != null && (op_parent as GeometryNode).hide_from_visibility_tree)
                {
                    success &= _project.SlideModelGraph.addExistingNode(op_parent);
                }
            }

            success &= _project.SlideModelGraph.addExistingNode(old_load);

            LoadConditions load_conditions = old_load.AppliedProperty as LoadConditions;
            if (load_conditions != null)
            {
                success &= _project.AddPropertyData(load_conditions);
            }

            _project.SlideModelGraph.Magnitudes[old_load.UID] = load_conditions.greatestMagnitude();

            _project.SlideModelGraph.computeScaleFactors();

            return success;
        }

        #endregion Constructors and Factory Methods

        #region Public Methods

        public override bool Do()
        {
            bool success = true;

            Log = "";

            if (_replacement_node != null)
            {
                success &= RemovePrevLoad(_replacement_node);
            }

            // A null node means this is the first run, so the load is built; otherwise this is a
            // redo, and the same node object is put back.
            if (_newNode == null)
            {
                _newNode = _project.SlideModelGraph.addLoad(_parentNodes, _faces, _edges, _vertices,
                                                                            _appliedProperty, _duration, _imprint_operand, _imprint_operand0,
                                                                            _params);

                if (_newNode == null)
                {
                    success = false;
                    // The message names the property, a newline, then each parent after a tab; for
                    // parents A and B it ends with a tab, A, a tab, B.
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (GeometryNode parent in _parentNodes)
                    {
                        Log += "\t" + parent.Name;
                    }
                }
                else
                {
                    // The property is registered only when addLoad returned a node.
                    _project.AddPropertyData(_appliedProperty);

                    // When an operand list was passed, the wizard parameters get its UIDs. An
                    // empty list stores the not_direct_host marker instead, so geom_node_ids is
                    // never left empty.
                    if (_imprint_operand0 != null)
                    {
                        _params.geom_node_ids.Clear();

                        foreach (var imprint_operand in _imprint_operand0)
                        {
                            _params.geom_node_ids.Add(imprint_operand.UID);
                        }

                        if (_imprint_operand0.Count == 0)
                        {
                            _params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
                        }
                    }
                }
            }
            else
            {
                // Reinstallation brings back the node's graph entry, its property data and its
                // magnitude, which the last Undo removed.
                success &= ReinstallPrevLoad(_newNode as LoadOperationNode);
                if (!success)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (GeometryNode parent in _parentNodes)
                    {
                        Log += "\t" + parent.Name;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Undoes in the opposite order to Do: the new load is removed before the replaced load is
        /// reinstalled. Failures from both steps are combined into one result.
        /// </summary>
        public override bool Undo()
        {
            bool success = true;

            Log = "";

            if (_newNode != null)
            {
                success &= RemovePrevLoad(_newNode as LoadOperationNode);
            }

            if (_replacement_node != null)
            {
                success &= ReinstallPrevLoad(_replacement_node);
            }

            if (!success)
            {
                Log += " Failed to remove " + _newNode.Name;
            }

            return success;
        }

        #endregion Public Methods
    }
}
