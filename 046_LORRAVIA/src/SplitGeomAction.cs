/*
 * Undoable, background-capable action that splits a volume with a surface by adding a SplitterNode
 * to the graph. The first Do computes the node from GeomArgs and Worker and stores it. Later Do
 * calls re-add that stored node on the GUI thread when possible, instead of recomputing it.
 * Success hides the volume and the splitter, and Undo removes the node's subtree and unhides both.
 */
using System.Collections.Generic;
using Deswik.Duf;
using static CM2Util.VolumeSkin;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Splits a volume using a surface.
    /// </summary>
    public class SplitGeomAction : UndoableAction, IAsyncAction, ICM2GeomProc
    {
        /// <summary>
        /// Default quality settings; a null value makes Do fail before any graph call.
        /// </summary>
        public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs(PartitionSettings.Quality.Default, null, null, null, false); 

        private CAD3DGraph _graph;
        private GeometryNode _volume;
        private GeometryNode _splitter;
        
        private SplitterNode _newNode;

        /// <summary>
        /// Constructor for the SplitGeomAction.
        /// </summary>
        /// <param name="graph">The current graph</param>
        /// <param name="volume">The volume to split</param>
        /// <param name="splitter">The surface to split the volume with</param>
        public SplitGeomAction(CAD3DGraph graph, GeometryNode volume, GeometryNode splitter)
            :base("Split " + volume.Name + " using " + splitter.Name)
        {

            _graph = graph;
            _volume = volume;
            _splitter = splitter;

            _newNode = null;

            // Both inputs are passed so the graph can set this action's affects flags from them.
            graph.SetAffectsFlagsForCommonActions(this, new List<GeometryNode>{ volume, splitter });
        }

        /// <summary>
        /// Worker passed to the split and used to run graph and visibility updates on the GUI
        /// thread when possible.
        /// </summary>
        public RFCBackgroundWorker Worker { get; set; }

        public override bool Do()
        {
            Log = ""; 

            if (GeomArgs == null)
                return false;

            bool success = false;
            // A null node means this is the first run; otherwise the earlier result is reused.
            if (_newNode == null)
            {
                _newNode = _graph.addSplit(_volume, _splitter, GeomArgs, Worker);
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
                    _volume.IsVisibleOverride = false;
                    _splitter.IsVisibleOverride = false;
                }, Worker);
            }
            else
            {
                Log = "Failed to split " + _volume.Name + " using " + _splitter.Name+"\n\n";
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

            // Both inputs are unhidden whether or not removal succeeded.
            _volume.IsVisibleOverride = true;
            _splitter.IsVisibleOverride = true;
            
            return goodRemove;
        }
    }
}
