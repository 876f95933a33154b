/*
 * Adds an SSR geometry node to the model graph as an undoable action, and removes it on Undo. The
 * first Do creates the node with addSSR and remembers it in NewNode. After an Undo, Do puts that
 * remembered node back with addExistingNode rather than creating a fresh one. Scale factors are
 * recomputed after every Do and Undo, even on failure, and failures are reported through Log and a
 * false result.
 */
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace Examine3
{
    public partial class AddSSRGeomAction : UndoableAction
    {
        private Examine3ModelGraph _graph;
        private PropertyData _appliedProperty;
        private string _ssrName;
        private Entity _originalEntity;
        private Entity _cleanEntity;
        private string _role;
        public SSRGeomNode NewNode { get; private set; }

        public AddSSRGeomAction(Examine3ModelGraph graph, PropertyData appliedProperty, string ssrName,
            Entity origEntity, Entity cleanEntity,
            string role) :
            base("Add " + ssrName)
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            _ssrName = ssrName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            _role = role;
            NewNode = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            var toReturn = false;
            Log = "";

            // Null only until the first successful creation; once set, Do re-adds the same node
            // instance instead of calling addSSR again.
            if (NewNode == null)
            {
                // Only the case where both entities are missing is rejected here; one null entity
                // still reaches addSSR.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create " + _ssrName;
                }
                else
                {
                    NewNode = _graph.addSSR(_originalEntity, _cleanEntity, _ssrName, _role, _appliedProperty, false);
                    if (NewNode == null)
                    {
                        Log = "Failed to add " + _ssrName;
                    }
                    else
                    {
                        toReturn = true;
                    }
                }
            }
            else
            {
                toReturn = _graph.addExistingNode(NewNode);
                if (!toReturn)
                {
                    Log = "Failed to add " + _ssrName;
                }
            }
            _graph.computeScaleFactors(true);
            return toReturn;
        }

        public override bool Undo()
        {
            Log = "";

            // NewNode is not cleared, so a following Do re-adds this exact node.
            var toReturn = _graph.removeSubTreeFromGraph(NewNode);

            if (!toReturn)
            {
                Log = "Failed to remove " + _ssrName;
            }

            _graph.computeScaleFactors(true);

            return toReturn;
        }
    }
}
