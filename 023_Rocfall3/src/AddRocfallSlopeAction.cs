/*
 * An undoable action that adds a slope node to the model graph. The first Do builds the node from
 * the given entities and keeps it in NewNode. Undo removes that node's subtree, and a later Do
 * puts the same stored node back rather than building a new one. Each Do and Undo recomputes the
 * graph's scale factors afterwards.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using RF3Engine;
using static Rocfall3.Rocfall3GeometryNodeExtension;

namespace Rocfall3
{
    public partial class AddRocfallSlopeAction : UndoableAction
    {
        public AddRocfallSlopeAction(Rocfall3ModelGraph graph, string slopeName, devDept.Eyeshot.Entities.Entity origEntity,
                        devDept.Eyeshot.Entities.Entity cleanEntity)
            : base("Add Slope")
        {
            _createSubEntities = true;

            _graph = graph;
            _slopeName = slopeName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            NewNode = null;

            graph.SetAffectsFlagsForCommonActions(this);
        }

        public override bool Do()
        {
            bool success = false;
            Log = "";
            // A null NewNode means the node has never been built. Otherwise this is a redo, and
            // the node Undo detached is re-inserted.
            if (NewNode == null)
            {
                // Creation is refused only when both entities are null. If just one is null, the
                // call still goes ahead.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create slope.";
                }
                else
                {
                    NewNode = _graph.addRocfallSlopeNode(_cleanEntity, _originalEntity, _slopeName);
                    if (NewNode == null)
                    {
                        Log = "Failed to add " + _slopeName;
                    }
                    else
                        success = true;
                }

            }
            else
            {
                //multi stage projects, undo was ran, now redo
                success = _graph.addExistingNode(NewNode);
                if (!success)
                {
                    Log = "Failed to add " + _slopeName;
                }
            }

            // This runs even when the add failed, so the scale factors always match the current
            // graph contents.
            _graph.computeScaleFactors(true);

            return success;
        }

        public override bool Undo()
        {
            Log = "";

            // NewNode is not cleared here, so the next Do takes the redo branch and re-adds this
            // same node.
            bool success = _graph.removeSubTreeFromGraph(NewNode);
            if (!success)
            {
                Log = "Failed to remove " + _slopeName;
            }

            _graph.computeScaleFactors(true);

            return success;
        }
    }
}
