/*
 * Abstract base for undoable actions that build an operation node over the external geometry
 * through a subclass's addNode, with GeomArgs as the processing settings. On the first Do, addNode
 * creates the node into the inherited _op; on success, properties are detached and the worker
 * result is marked completed. On redo, the kept _op is re-added, on the GUI thread when possible.
 * After success the operation's geometry parents are hidden. Undo removes the subtree, shows every
 * leaf again, post-processes the removed children and suggests a zoom fit.
 */
using static CM2Util.VolumeSkin;
using devDept.Geometry;
using System.Linq;

namespace LORRAVIA
{
    public abstract class ExternalProcessingAction : OptionalPropRemovalAction, ICM2GeomProc
    {
        /// <summary>
        /// Starts with default quality and no other settings; Do fails early if a caller sets this
        /// to null.
        /// </summary>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(default(PartitionSettings.Quality), null, null, null, false);

        protected ExternalProcessingAction(string name, CAD3DGraph g) : base(name, g) { }

        public override bool Do()
        {
            var args = GeomArgs;
            var graph = _graph;
            if (args == null || graph == null)
            {
                Log = "Unable to find graph or partition settings";
                return false;
            }

            var success = false;
            if (_op == null)
            {
                success = addNode();
                if (success)
                {
                    TryDetachProps();
                }

                if (Worker?.Result is AsyncActionArg args2)
                {
                    // On failure the worker keeps whatever exit state it already recorded; only
                    // success overwrites it with Completed.
                    args2.ExitState = success ? ExitState.Completed : args2.ExitState;
                }
            }
            else
            {
                success = RFCBackgroundWorker.RunOnGUIIfPossible(() => _op != null && graph.addExistingNode(_op), Worker);
            }

            Log = "";

            if(success)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    if (_op.Parents == null) return;

                    foreach (var n in _op.Parents.OfType<GeometryNode>())
                        n.IsVisibleOverride = false;
                }, Worker);
            }
            else
            {
                var worker = Worker;
                string log = (worker?.Result as AsyncActionArg)?.Msg;
                Log = string.IsNullOrEmpty(log) ? "Failed to process external" : log;
            }

            return success;
        }

        public override bool Undo()
        {
            if (_graph == null || _op == null ||  !_graph.removeSubTreeFromGraph(_op))
            {
                Log = "Failed to remove External leaves";
                return false;
            }
            Log = "";

            var nodes = _graph.getLeaves()
                .Cast<GeometryNode>()
                .Union(_graph.getModelLeaves());
            foreach (var n in nodes)
                n.IsVisibleOverride = true;

            _graph.PostProcessNodesDeleted(_op.Children.OfType<GeometryNode>().ToList());

            _graph.PostProcessLoadOperationNodesDeleted(_op.Children.OfType<LoadOperationNode>().ToList());

            _graph.suggestZoomFit();

            return true;
        }
        protected abstract bool addNode();
    }
}
