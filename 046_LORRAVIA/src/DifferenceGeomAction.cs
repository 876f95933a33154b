/*
 * Undoable, background-capable action that subtracts one geometry node from another by adding a
 * DifferenceNode to the graph. The first Do computes the node with GeomArgs and Worker and stores
 * it. Redo re-adds the stored node on the GUI thread when possible. Success hides both inputs, and
 * Undo removes the node's subtree and unhides them. Subtracted exposes the node's result list once
 * Do has built it.
 */
using System.Collections.Generic;
using Deswik.Duf;
using System.Linq;
using static CM2Util.VolumeSkin;
using EntityOperators;

namespace LORRAVIA
{
    public class DifferenceGeomAction : UndoableAction, IAsyncAction, ICM2GeomProc
    {
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default, null, null, null, false);

        private CAD3DGraph _graph;
        private GeometryNode _toCutFrom;
        private GeometryNode _toCutOut;
        /// <summary>
        /// When true, the graph call is told to reverse the normals of the cut-out piece.
        /// </summary>
        private bool _reverseCutOutNormals;
        
        private DifferenceNode _newNode;

        public DifferenceGeomAction(CAD3DGraph graph, GeometryNode toCutFrom, GeometryNode toCutOut,
            bool reverseCutOutNormals = false)
            : base("Subtract " + toCutOut.Name + " from " + toCutFrom.Name)
        {

            _graph = graph;
            _toCutFrom = toCutFrom;
            _toCutOut = toCutOut;
            _reverseCutOutNormals = reverseCutOutNormals;

            _newNode = null;

            // Both inputs are passed so the graph can set this action's affects flags from them.
            graph.SetAffectsFlagsForCommonActions(this, new List<GeometryNode>{ toCutFrom, toCutOut });
        }

        /// <summary>
        /// Worker used for the geometry call and for running graph and visibility changes on the
        /// GUI thread when possible.
        /// </summary>
        public RFCBackgroundWorker Worker { get; set; }

        public override bool Do()
        {
            Log = ""; 

            // A null GeomArgs fails without setting any log message.
            if (GeomArgs == null)
                return false;

            bool success = false;
            if (_newNode == null)
            {
                _newNode = _graph.addDifference(_toCutFrom, _toCutOut, _reverseCutOutNormals, GeomArgs, Worker);
                success = _newNode != null;
            }
            else
            {
                success = RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                                                _graph.addExistingNode(_newNode),
                                                Worker);
            }

            if (success)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    _toCutFrom.IsVisibleOverride = false;
                    _toCutOut.IsVisibleOverride = false;
                }, Worker);
            }
            else
            {
                Log = "Failed to subtract " + _toCutOut.Name + " from " + _toCutFrom.Name+"\n\n";
            }

            return success;
        }

        public override bool Undo()
        {
            Log = ""; 

            bool goodRemove = _graph.removeSubTreeFromGraph(_newNode);
            if (!goodRemove)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            // Inputs are unhidden whether or not removal succeeded.
            _toCutFrom.IsVisibleOverride = true;
            _toCutOut.IsVisibleOverride = true;
            
            return goodRemove;
        }

        public IList<GeometryNode> Subtracted
        {
            get
            {
                // Null until the first successful Do.
                if (_newNode != null)
                {
                    return _newNode.Subtracted;
                }

                return null;
            }
        }
    }
}
