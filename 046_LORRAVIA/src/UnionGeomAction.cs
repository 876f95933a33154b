/*
 * Undoable action that unions a list of geometry nodes and serves as the base for variants that
 * override addNode. The first Do validates the inputs, calls addNode and keeps the resulting
 * OperationNode list in _ops. Redo re-adds each stored operation on the GUI thread when possible.
 * Success hides the distinct geometry parents of those operations, kept in _pgns, and refreshes
 * the graph's external-divided state. Undo removes each operation, shows _pgns again and refreshes
 * that state only if every removal worked.
 */
using System.Collections.Generic;
using EntityOperators;
using Deswik.Duf;
using System.Linq;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    public class UnionGeomAction : OptionalConformityAction, ICM2GeomProc
    {
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default, null, null, null, false);

        /// <summary>
        /// Inputs are kept read-only so subclasses can pass them to their own graph call.
        /// </summary>
        protected readonly IList<GeometryNode> _volumes;
        /// <summary>
        /// Parents hidden by the last successful Do. Undo shows these again, and skips that step
        /// while this is null.
        /// </summary>
        protected IList<GeometryNode> _pgns;

        public UnionGeomAction(CAD3DGraph graph, IList<GeometryNode> volumes)
            :base("Union " + (volumes != null ? volumes.Count.ToString() : "no") + " pieces", graph)
        {
            _volumes = volumes;

            if (graph != null)
            {
                graph.SetAffectsFlagsForCommonActions(this, volumes);
            }
        }

        public override bool Do()
        {
            if (GeomArgs == null || _graph == null)
            {
                Log = "Unable to find graph or partition settings";
                return false;
            }

            bool success = false;

            if (_ops == null)
            {
                if (validate())
                {
                    _ops = addNode();
                    // An empty result counts as failure, just like a null one.
                    success = _ops != null && _ops.Count > 0;
                }

                if (success)
                {
                    TryDetachProps();
                }
            }
            else
            {
                // Redo fails if WhereInstanced yields nothing, and All stops at the first add that
                // fails.
                success = RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                                    _ops.WhereInstanced().Any() &&
                                    _ops.WhereInstanced().All(op => _graph.addExistingNode(op)),
                                    Worker);
            }

            Log = "";

            if (success)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    // Parents are collected from every operation, keeping only GeometryNode
                    // entries and each one once. For example, two operations that share a parent
                    // hide it just once.
                    _pgns = _ops.WhereInstanced()
                        .SelectMany(op => op.Parents?.OfType<GeometryNode>())
                        .WhereInstanced().Distinct().ToArray();

                    foreach (var v in _pgns)
                    {
                        v.IsVisibleOverride = false;
                    }

                    _graph.SetIsExternalDivided();
                }, Worker);
            }
            else
            {
                Log = "Failed to union ";
            }

            return success;
        }

        public override bool Undo()
        {
            if (_ops == null || _graph == null)
            {
                Log = "Unable to find operation or graph";
                return false;
            }

            var goodRemove = true;
            Log = "";
            foreach (var op in _ops.WhereInstanced())
            {
                if (!_graph.removeSubTreeFromGraph(op))
                {
                    goodRemove = false;
                    if (!string.IsNullOrEmpty(op.Name))
                    {
                        // Names of failed removals are joined with no separator and then prefixed
                        // once below.
                        Log += op.Name;
                    }
                }
            }

            Log = !string.IsNullOrEmpty(Log) ? "Failed to remove " + Log : Log;

            if (_pgns != null)
            {
                foreach (var g in _pgns)
                {
                    g.IsVisibleOverride = true;
                }
            }

            if (goodRemove)
            {
                _graph.SetIsExternalDivided();
            }

            return goodRemove;
        }

        protected override bool validate()
        {
            if (_volumes == null || _volumes.Count == 0)
            {
                return false;
            }

            // Validation passes if no input is an external piece; only otherwise is external
            // conformity checked. Empty or null input always fails.
            return  RFCBackgroundWorker.RunOnGUIIfPossible(() => 
                        _volumes.All(v => !CAD3DGraph.GetIsExternalPiece(v)),
                        Worker)
                    ||
                    check_conformity_of_external_pieces();
        }

        protected virtual IList<OperationNode> addNode()
        {
            var nodes = _graph.addUnion(_volumes, GeomArgs, Worker);
            if (nodes == null)
            {
                return null;
            }

            var ops = nodes.OfType<OperationNode>();
            if (ops == null)
            {
                return null;
            }

            return ops.ToArray();
        }
    }
}
