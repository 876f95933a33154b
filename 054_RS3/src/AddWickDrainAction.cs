/*
 * Undoable action that applies a wick drain property to chosen faces of parent geometry nodes in
 * the project's model graph. The first Do registers the property data and asks the graph to build
 * a new operation node, which it caches. A later Do (redo) reinserts that same cached node instead
 * of building another, then recomputes scale factors. Undo tells each wick drain geometry child to
 * remove itself, removes the cached node's subtree and the property data, and recomputes scale
 * factors. Failures are reported as a false return and through Log, which names the property and
 * every parent.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class AddWickDrainAction : UndoableAction
    {
        RS3Project _project;
        List<GeometryNode> _parentNodes;
        IList<EntityPiece> _faces;
        WickDrainAppProperties _appliedProperty;
        BoundaryApplicationDuration _duration;
        OperationNode _newNode;
        public AddWickDrainAction(RS3Project project, IEnumerable<GeometryNode> parentNodes, IList<EntityPiece> faces, WickDrainAppProperties appliedProperty,
                                  BoundaryApplicationDuration duration) : base("Add WickDrain")
        {

            _project = project;
            // The parents are copied into a new list, so later changes to the caller's sequence do
            // not change the parents this action works on; the faces list is kept as passed.
            _parentNodes = new List<GeometryNode>(parentNodes);
            _faces = faces;
            _appliedProperty = appliedProperty;
            _duration = duration;
            _newNode = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);

        }
        public override bool Do()
        {
            bool success = false;

            Log = "";

            _project.AddPropertyData(_appliedProperty);
            // Stays null until a Do has built a node, so a failed first build retries on the next
            // Do; once set, Do takes the redo branch.
            if (_newNode == null)
            {
                _newNode = _project.RS3ModelGraph.addWickDrain(_parentNodes, _faces, _appliedProperty, _duration);

                if (_newNode == null)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (var parent in _parentNodes)
                    {
                        Log += "\t" + parent.Name;
                    }
                }
                else
                {

                    success = true;
                }
            }
            else
            {
                // On redo the node built by the first Do is put back as it was, so the graph gets
                // the same node object that Undo removed.
                success = _project.RS3ModelGraph.addExistingNode(_newNode);

                if (!success)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (var parent in _parentNodes)
                    {
                        Log += "\t" + parent.Name;
                    }
                }

                // Scale factors are recomputed after the node is reinserted; the first-build
                // branch leaves this step out.
                _project.RS3ModelGraph.computeScaleFactors(true);
            }
            return success;
        }

        public override bool Undo()
        {
            bool success = false;
            Log = "";

            // The foreach casts each child to WickDrainGeometryNode, and each one runs its Remove
            // handler before the subtree leaves the graph. Undo needs a prior Do that set
            // _newNode, because _newNode is dereferenced here.
            foreach (WickDrainGeometryNode node in _newNode.Children)
            {
                node.Call("Remove", null);
            }

            success = _project.RS3ModelGraph.removeSubTreeFromGraph(_newNode);
            if (success)
            {
                // Property data is removed only when the subtree removal succeeded, so a failed
                // graph removal leaves the property registered.
                success = _project.RemovePropertyData(_appliedProperty);
                if (!success)
                {
                    Log = "Failed to remove property data";
                }
            }
            if (!success)
            {
                // The += appends this message, so when removing the property data failed, Log
                // holds both messages one after the other.
                Log += " Failed to remove " + _newNode.Name;
            }

            _project.RS3ModelGraph.computeScaleFactors();

            return success;
        }
    }
}
