/*
 * Defines a geometry node type for user-defined result volumes and an undoable action that inserts
 * one into a SlideModelGraph. The action's constructor resolves the default property for its role.
 * The first Do asks the graph to build the node and keeps it in NewNode, later Do calls put that
 * same node back, and Undo removes its subtree. Each Do and Undo ends by having the graph
 * recompute its scale factors.
 */
namespace Slide3.Model
{
    using devDept.Eyeshot.Entities;
    using LORRAVIA;

    public class UserDefinedResultsVolumeNode : PrimitiveGeomNode
    {
        /// <summary>
        /// All arguments pass unchanged to PrimitiveGeomNode, and FileLabel is then set to the
        /// result-volume label.
        /// </summary>
        public UserDefinedResultsVolumeNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, PrimitiveParameters parameters = null) : base(uid, name, origEnt, cleanEnt, graph, requiresSubEntities, initializeLater, parameters)
        {
            FileLabel = "UserDefinedResultsVolume";
        }
    }


    public class AddUserDefinedResultsVolumeAction : UndoableAction
    {
        private SlideModelGraph _graph;

        private PropertyData _appliedProperty;

        private string _primitiveName;
        private Entity _originalEntity;
        private Entity _cleanEntity;
        public string _role;
        private PrimitiveParameters _parameters;
        private bool _addNodeToDatabase;
        public AddUserDefinedResultsVolumeAction(SlideModelGraph graph, string resultVolName, Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters paramters = null, bool addNodeToDatabase = true) : base("Add User Defined Result Volume " + resultVolName)
        {
            _graph = graph;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;
            _role = role;
            _parameters = paramters;
            this.NewNode = null;

            _primitiveName = resultVolName;
            _addNodeToDatabase = addNodeToDatabase;

            // Resolved once, at construction, so the first Do hands the graph the default property
            // for the role as it stood when the action was built.
            _appliedProperty = graph.GetDefaultProperty(_role);
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public UserDefinedResultsVolumeNode NewNode { get; private set; }

        public override bool Do()
        {
            bool ret = false;
            Log = "";

            // NewNode doubles as the first-run marker. Null means the node has never been built.
            // Otherwise this is a redo, and the node kept from the first run goes back into the
            // graph, so it keeps its identity across undo and redo.
            if (NewNode == null)
            {
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create primitive.";
                }
                else
                {
                    NewNode = _graph.addUserDefinedResultsVolume(_originalEntity, _cleanEntity, _primitiveName, _role, _appliedProperty, true, false, _parameters, _addNodeToDatabase);
                    if (NewNode == null)
                    {
                        Log = "Failed to add " + _primitiveName;
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }

            else
            {
                ret = _graph.addExistingNode(NewNode);

                if (!ret) { Log = "Failed to add " + _primitiveName; }
            }
            // Runs on success and failure alike, including when both entities are null.
            _graph.computeScaleFactors(true);

            return ret;
        }

        public override bool Undo()
        {
            Log = "";

            bool ret = _graph.removeSubTreeFromGraph(NewNode);
            if (!ret) { Log = "Failed to remove " + _primitiveName; }
            _graph.PostProcessNodeDeleted(NewNode);
            _graph.computeScaleFactors(true);
            return ret;
        }
    }

}
