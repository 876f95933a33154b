/*
 * Undoable action that deletes a wick drain node from the graph and, when the node is an
 * operation, removes its property data too. The constructor picks the node to delete: an operation
 * node as given, or for a geometry node its parent operation if it has one, else the geometry
 * itself. For an operation that is not a property applicator, Do also makes visible any parent
 * geometry left without children. Undo hides every parent again after reinserting the node. The
 * Mesh and Results flags come from the role of the node passed in.
 */
using LORRAVIA;
using System.Linq;

namespace RS3
{
    public class DeleteWickDrainNodeAction : UndoableAction
    {
        protected CAD3DGraph _graph;
        protected CAD3DNode _node;
        protected RS3Project _proj;

        public DeleteWickDrainNodeAction(RS3Project proj, CAD3DGraph graph, CAD3DNode node) : base("Delete " + node.Name)
        {
            _proj = proj;
            _graph = graph;
            var geom = node as GeometryNode;
            if (geom == null)
            {
                // A node that is not geometry is cast directly, so anything other than an
                // OperationNode throws InvalidCastException here.
                var op = (OperationNode)node;
                _node = op;
            }
            else
            {
                // A geometry that has a parent operation is replaced by that operation, so Do and
                // Undo work on the operation rather than on the single geometry.
                var op = geom.ParentOperation;
                if (op == null)
                {
                    _node = geom;
                }
                else
                {
                    _node = op;
                }
            }
            // The flags use the role of the node passed in, not of the _node chosen above.
            Affects.Add("Mesh", node.GeomGraph.RoleAffects(node.Role, "Mesh"));
            Affects.Add("Results", node.GeomGraph.RoleAffects(node.Role, "Results"));
        }

        public override bool Do()
        {
            bool success = true;
            Log = "";
            // This branch is taken only for a wick drain geometry with no parent operation; it is
            // removed alone and no property data is touched.
            if (_node is WickDrainGeometryNode)
            {
                success = _graph.removeSubTreeFromGraph((GeometryNode)_node);
            }
            else
            {
                success = _graph.removeSubTreeFromGraph((OperationNode)_node);
                if (success && !(_node is PropertyApplicatorNode))
                {
                    foreach (var parent in _node.Parents) //bring back shared nodes after pondedwater
                    {
                        // Only parents with no children left are made visible; a parent still
                        // shared by another operation is not changed.
                        if (!parent.Children.Any())
                        {
                            var parentgeom = parent as GeometryNode;
                            parentgeom.IsVisibleOverride = true;//might trigger undo graph
                        }
                    }
                }
                // The as-cast expects a WickDrainOperationNode; from here on, success holds the
                // result of the property removal only.
                WickDrainAppProperties property = (_node as WickDrainOperationNode).AppliedProperty as WickDrainAppProperties;
                success = _proj.RemovePropertyData(property);
                if (!success)
                {
                    Log = "Failed to remove property data";
                }
            }
            if (!success)
            {
                Log = "Failed to remove " + _node.Name;
            }
            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            Log = "";
            // Undo tests for any GeometryNode, whereas Do tests for WickDrainGeometryNode; a
            // geometry _node is the case the constructor chose when there was no parent operation.
            if (_node is GeometryNode)
            {
                success = _graph.addExistingNode((GeometryNode)_node);
            }
            else
            {
                success = _graph.addExistingNode((OperationNode)_node);
                if (success && !(_node is PropertyApplicatorNode))
                {
                    foreach (var parent in _node.Parents) //remove shared nodes after pondedwater
                    {
                        var parentgeom = parent as GeometryNode;
                        parentgeom.IsVisibleOverride = false;//might trigger undo graph
                    }
                }
                WickDrainAppProperties property = (_node as WickDrainOperationNode).AppliedProperty as WickDrainAppProperties;
                // The property data goes back after the node is reinserted, and success then holds
                // the result of adding it.
                success = _proj.AddPropertyData(property);
                if (!success)
                {
                    Log = "Failed to remove property data";
                }
            }
            if (!success)
            {
                Log = "Failed to add " + _node.Name;
            }
            return success;
        }
    }

}
