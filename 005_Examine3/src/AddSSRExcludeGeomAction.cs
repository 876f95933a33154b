/*
 * Puts an exclude-SSR geometry node into the model graph as an undoable action and takes it out
 * again on Undo. The first successful Do builds the node from the two entities through
 * addExcludeSSR and keeps it in NewNode. A later Do, such as a redo, re-adds that same node
 * through addExistingNode. Every Do and Undo recomputes scale factors whatever the outcome, and
 * reports failure through its bool result and Log.
 */
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace Examine3
{
    public partial class AddSSRExcludeGeomAction : UndoableAction
    {
        private Examine3ModelGraph _graph;
        private PropertyData _appliedProperty;
        private string _ssrExcludeName;
        private Entity _originalEntity;
        private Entity _cleanEntity;
        private string _role;
        public SSRExcludeGeomNode NewNode { get; private set; }

        public AddSSRExcludeGeomAction(Examine3ModelGraph graph, PropertyData appliedProperty, string ssrExcludeName,
            Entity origEntity, Entity cleanEntity,
            string role) :
            base("Add " + ssrExcludeName)
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            _ssrExcludeName = ssrExcludeName;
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

            // A non-null NewNode means creation already succeeded once, so the stored node is
            // reused and keeps its identity across undo and redo.
            if (NewNode == null)
            {
                // Creation is refused only when both entities are null; a single null entity is
                // passed on to the graph.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create " + _ssrExcludeName;
                }
                else
                {
                    NewNode = _graph.addExcludeSSR(_originalEntity, _cleanEntity, _ssrExcludeName, _role, _appliedProperty, false);
                    if (NewNode == null)
                    {
                        Log = "Failed to add " + _ssrExcludeName;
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
                    Log = "Failed to add " + _ssrExcludeName;
                }
            }
            _graph.computeScaleFactors(true);
            return toReturn;
        }

        public override bool Undo()
        {
            Log = "";

            // NewNode stays set after removal, which is what sends the next Do down the re-add
            // branch.
            var toReturn = _graph.removeSubTreeFromGraph(NewNode);

            if (!toReturn)
            {
                Log = "Failed to remove " + _ssrExcludeName;
            }

            _graph.computeScaleFactors(true);

            return toReturn;
        }
    }
}
