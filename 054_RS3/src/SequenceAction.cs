/*
 * Creates and edits sequence nodes on a model graph as undoable actions. SequenceAction builds a
 * sequence node from a volume, a segment path and the line and region design entries on its first
 * Do, keeps that node, and re-adds the same instance on any later Do; Undo removes the node's
 * subtree and makes the volume visible again. EditSequenceAction builds a replacement sequence the
 * same way and then removes the old node's subtree, and its Undo reverses those two steps in the
 * opposite order. Both ask the graph, using the volume's role, whether mesh and results are
 * affected.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class SequenceAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        /// <summary>
        /// Null until the first successful Do, so it also tells Do whether to build a node or to
        /// re-add the one it kept.
        /// </summary>
        private SequenceNode _newNode;
        private GeometryNode _volume;
        private SegmentPath _path;
        private System.Collections.Generic.IList<SeqDesignLineEntry> _lines;
        private System.Collections.Generic.IList<SeqDesignRegionEntry> _regions;

        /// <summary>
        /// Null before the first successful Do.
        /// </summary>
        public SequenceNode NewNode
        {
            get { return _newNode; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="volume"></param>
        /// <param name="path">Path geometry used for the sequence.</param>
        public SequenceAction(RS3ModelGraph graph, GeometryNode volume, SegmentPath path, IList<SeqDesignLineEntry> lines, IList<SeqDesignRegionEntry> regions)
            : base("Sequence " + volume.Name)
        {
            _graph = graph;
            _newNode = null;
            _volume = volume;
            _path = path;
            _lines = lines;
            _regions = regions;

            // The volume's role decides, through the graph, which of the two keys this action
            // marks as affected.
            Affects.Add("Mesh", graph.RoleAffects(volume.Role, "Mesh"));
            Affects.Add("Results", graph.RoleAffects(volume.Role, "Results"));
        }

        /// <summary>
        /// Adds the sequence node to the volume. 
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Do()
        {

            bool success = false;

            Log = "";

            // On the first Do the node is built. Any later Do (a redo after Undo) re-adds the
            // stored node instead. If addSequence returns null, _newNode stays null and the next
            // Do tries to build it again.
            if (_newNode == null)
            {
                string logstr="";
                _newNode = _graph.addSequence(_volume, _path, _lines, _regions, out logstr);


                if (_newNode == null)
                {
                    // logstr carries the graph's own reason from addSequence and is appended
                    // directly after the volume name.
                    Log = "Failed to sequence " + _volume.Name + logstr;
                }
                else
                {
                    success = true;

                    // This clean-up is queued only when the node is first built, not on the re-add
                    // branch.
                    if (CAD3DGraph.GetIsExternalPiece(_volume))
                    {
                        //We need to defer deletion to the end of this action because do actions are run in reverse order
                        var propApplicators = _volume.Children.Where(c => c is PropertyApplicatorNode);
                        if (propApplicators.Any())
                        {
                            // ToList runs the lazy Where query now, so the list holds the
                            // applicators that are children at this moment and not whatever the
                            // children are when the post action runs.
                            var delete_prop_nodes = new DeleteMultipleNodesAction(_graph.RS3Proj, propApplicators.ToList());

                            PostActions.Add(delete_prop_nodes);
                        }
                    }
                }
            }
            else
            {
                success = _graph.addExistingNode(_newNode);

                if (!success)
                {
                    Log = "Failed to add " + _newNode.Name;
                }
            }
            //The sequenced volume itself is hidden once the sequence exists
            if (success)
                _volume.IsVisibleOverride = false;

            return success;
        }

        /// <summary>
        /// Removes the sequence node and shows the volume again.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Undo()
        {
            Log = "";

            // The volume is shown again only when removal succeeds, which mirrors Do hiding it
            // only on success.
            bool success = _graph.removeSubTreeFromGraph(_newNode);

            if (success)
                _volume.IsVisibleOverride = true;
            else
                Log = "Failed to remove " + _newNode.Name;

            return success;
        }
    }

    public class EditSequenceAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        private SequenceNode _oldNode;
        /// <summary>
        /// The old node stays referenced after Do removes it, so that Undo can put back the exact
        /// same instance.
        /// </summary>
        private SequenceNode _newNode;
        private GeometryNode _volume;
        private SegmentPath _path;
        private System.Collections.Generic.IList<SeqDesignLineEntry> _lines;
        private System.Collections.Generic.IList<SeqDesignRegionEntry> _regions;

        public SequenceNode NewNode
        {
            get { return _newNode; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="oldNode"></param>
        /// <param name="volume"></param>
        /// <param name="path">Path geometry used for the sequence.</param>
        public EditSequenceAction(RS3ModelGraph graph, SequenceNode oldNode, GeometryNode volume, SegmentPath path, IList<SeqDesignLineEntry> lines, IList<SeqDesignRegionEntry> regions)
            : base("Edit Sequence " + oldNode.ParentVolume.Name)
        {

            _graph = graph;
            _oldNode = oldNode;
            _newNode = null;
            _volume = volume;
            _path = path;
            _lines = lines;
            _regions = regions;

            Affects.Add("Mesh", graph.RoleAffects(volume.Role, "Mesh"));
            Affects.Add("Results", graph.RoleAffects(volume.Role, "Results"));

        }

        /// <summary>
        /// Replaces the existing sequence node with the edited one. 
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Do()
        {

            bool success = false;

            Log = "";

            // A redo re-adds the node built by the first Do rather than building a new one.
            if (_newNode != null)
            {
                success = _graph.addExistingNode(_newNode);
                if (!success)
                {
                    Log = "Failed to redo sequence";
                }
            }
            else
            {
                string logstr = "";
                _newNode = _graph.addSequence(_volume, _path, _lines, _regions, out logstr);

                if (_newNode == null)
                {
                    success = false;
                    // Only the graph's message is logged here, with no prefix naming the volume.
                    Log = logstr;

                }
                else
                {
                    success = true;
                }
            }
            // The old sequence is removed only after the new one is in the graph. If building or
            // re-adding fails, the old node is left untouched. If this removal fails, the new node
            // stays added and Do returns false.
            if (success)
            {
                success = _graph.removeSubTreeFromGraph(_oldNode);

                if (!success)
                {
                    Log = "Failed to undo existing sequence";
                }
            }

            return success;
        }

        /// <summary>
        /// Removes the edited sequence node and restores the previous one.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Undo()
        {
            bool success = false;

            Log = "";

            // Undo reverses Do: it removes the new node first and then restores the old one. If
            // the first step fails, it returns early and the old node is not re-added.
            success = _graph.removeSubTreeFromGraph(_newNode);

            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
                return success;
            }

            success = _graph.addExistingNode(_oldNode);

            if (!success)
            {
                Log = "Failed to add " + _oldNode.Name;
            }

            return success;
        }
    }
}
