/*
 * Undoable action that attaches one geometry node to the graph's external model as an operation
 * node, optionally trimmed. The first Do checks external-piece conformity, asks the graph to build
 * the operation and keeps it in _op. Later Do calls re-add that same node rather than rebuilding
 * it. On success the extension and the operation's geometry parents are hidden and the graph's
 * external-divided state is refreshed. Undo removes the subtree, unhides those nodes and refreshes
 * the same state.
 */
using Deswik.Duf;
using System.Linq;
using static CM2Util.VolumeSkin;
using EntityOperators;

namespace LORRAVIA
{
    public class AddToExternalAction : OptionalConformityAction, ICM2GeomProc
    {
        /// <summary>
        /// Default quality settings; Do fails with a log message if this is set to null.
        /// </summary>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default, null, null, null, false);

        private GeometryNode _extension;
        private bool _trim = true;

        /// <summary>
        /// A null extension gives an empty action name, but Do needs the extension to run.
        /// </summary>
        public AddToExternalAction(CAD3DGraph graph, GeometryNode extension, bool trim)
            : base(extension != null ? "Add " + extension.Name + " to external" : "", graph)
        {
            _trim = trim;
            _extension = extension;
            
            if (graph != null)
            {
                graph.SetAffectsFlagsForCommonActions(this, null);
            }
        }
        
        public override bool Do()
        {
            if (GeomArgs == null || _graph == null)
            {
                Log = "Unable to find graph or partition settings";
                return false;
            }

            var success = false;
            // A null _op means this is the first run, so the node is built. Otherwise it is a redo
            // of a node built earlier.
            if (_op == null)
            {
                if (validate())
                {
                    _op = _graph.addExtensionToExternal(_extension, _trim, GeomArgs, Worker);
                    success = _op != null;
                }

                if (success)
                {
                    TryDetachProps();
                }
            }
            else
            {
                // Redo re-inserts the stored node, on the GUI thread when possible, so the first
                // result is kept instead of recomputing the geometry.
                success = RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                    _graph.addExistingNode(_op),
                    Worker);
            }

            Log = "";

            if (success)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    _extension.IsVisibleOverride = false;
                    // Parents that are not GeometryNode become null in the Select and are skipped
                    // below.
                    foreach (var p in _op.Parents.Select(gn => gn as GeometryNode))
                    {
                        if (p != null)
                        {
                            p.IsVisibleOverride = false;
                        }
                    }

                    _graph.SetIsExternalDivided();
                }, Worker);
            }
            else
            {
                Log = "Failed to add " + _extension.Name + " to external";
            }

            return success;
        }

        public override bool Undo()
        {
            if (_op == null)
            {
                Log = "Unable to find operation";
                return false;
            }

            if (_graph == null || !_graph.removeSubTreeFromGraph(_op))
            {
                Log = "Failed to remove " + (string.IsNullOrEmpty(_op.Name) ? "operation" : _op.Name);
                return false;
            }

            Log = "";

            _extension.IsVisibleOverride = true;
            foreach (var p in _op.Parents.Select(gn => gn as GeometryNode))
            {
                if (p != null)
                {
                    p.IsVisibleOverride = true;
                }
            }

            _graph.SetIsExternalDivided();

            return true;
        }

        protected override bool validate()
        {
            return check_conformity_of_external_pieces();
        }
    }
}
