/*
 * Undoable, background-capable action that intersects two geometry nodes by adding an
 * IntersectionNode to the graph. The first Do computes the node from GeomArgs and Worker and keeps
 * it. Redo re-adds the stored node on the GUI thread when possible. Success hides both inputs, and
 * Undo removes the node's subtree and unhides them. Common exposes the node's shared pieces once
 * the node is built.
 */
using System.Collections.Generic;
using static CM2Util.VolumeSkin;
using EntityOperators;

namespace LORRAVIA
{
    public class IntersectGeomAction : UndoableAction, IAsyncAction, ICM2GeomProc
    {
        /// <summary>
        /// Default quality settings; setting this to null makes Do return false with an empty log.
        /// </summary>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default, null, null, null, false);

        private CAD3DGraph _graph;
        private GeometryNode _volume0;
        private GeometryNode _volume1;
        
        private IntersectionNode _newNode;

        public IntersectGeomAction(CAD3DGraph graph, GeometryNode volume0, GeometryNode volume1)
            :base("Intersect " + volume0.Name + " and " + volume1.Name)
        {
            _graph = graph;
            _volume0 = volume0;
            _volume1 = volume1;

            _newNode = null;

            // Both volumes are passed so the graph can set this action's affects flags from them.
            graph.SetAffectsFlagsForCommonActions(this, new List<GeometryNode>{ volume0, volume1 });
        }

        public RFCBackgroundWorker Worker { get; set; }

        public override bool Do()
        {
            Log = ""; 

            if (GeomArgs == null)
                return false;

            bool success = false;
            if (_newNode == null)
            {
                _newNode = _graph.addIntersection(_volume0, _volume1, GeomArgs, Worker);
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
                // Visibility changes go through the same GUI-thread helper as the graph insert.
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    _volume0.IsVisibleOverride = false;
                    _volume1.IsVisibleOverride = false;

                }, Worker);
            }
            else
            {
                Log = "Failed to intersect " + _volume0.Name + " and " + _volume1.Name;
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

            // Both volumes are unhidden even if removal failed.
            _volume0.IsVisibleOverride = true;
            _volume1.IsVisibleOverride = true;
            
            return goodRemove;
        }

        public IList<GeometryNode> Common
        {
            get
            {
                if (_newNode != null)
                {
                    // Null before the first successful Do.
                    return _newNode.Common;
                }

                return null;
            }
        }
    }
}
