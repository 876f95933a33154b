/*
 * Replaces the DFN sets feeding a DFN operation with ones built from new settings and data, as an
 * undoable action. Do requires every parent of the old operation to be a DFNSetNode and removes
 * those subtrees. It then generates the new DFN on the first run, through the worker on the GUI
 * thread where possible, or re-adds the stored nodes on later runs. Undo removes the new subtrees
 * and re-adds the old ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using EntityOperators;
using DFN3DModel;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using LORRAVIA;

namespace RS3
{
    public partial class EditDFNAction : UndoableAction, IAsyncAction
    {
        public EditDFNAction(RS3Project proj, DFNOperationNode dfn_op, DFN3DModel.DFNApplicationSettings dfn_args, IReadOnlyList<DFNData> dfn_data) : base("Edit DFN")
        {
            _proj = proj;
            _oldDFNOp = dfn_op;
            _newDFNSettings = dfn_args;
            _newDFNdata = dfn_data;
            Log = "";
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);

        }

        #region IUndoable Members

        public override bool Do()
        {
            //for ops with multiple layers of DFN generated, we need the parents
            if (_oldDFNOp.Parents == null || !_oldDFNOp.Parents.Any() || !_oldDFNOp.Parents.All(p => p is DFNSetNode))
            {
                return false;
            }
            _oldDFNSubtree = _oldDFNOp.Parents.Cast<DFNSetNode>().ToList();

            var success = true;
            // &= keeps going after a failed removal, so every old set is attempted before Do
            // returns false.
            foreach (var oldDFN in _oldDFNSubtree)
            {
                success &= _proj.RS3ModelGraph.removeSubTreeFromGraph(oldDFN, null);
            }
            if (!success)
            {
                Log = "Failed to remove DFN";
                return false;
            }

            success = false;
            Log = "";

            // Null means the DFN has not been generated; once set, it is kept so a redo re-adds
            // the same nodes instead of generating again.
            if (_newDFNSubtree == null)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    _newDFNSubtree = _proj.RS3ModelGraph.addDFN(_newDFNSettings, _newDFNdata);

                }, _bw);
                // success is judged from _newDFNSubtree as it stands once RunOnGUIIfPossible
                // returns.
                success = _newDFNSubtree != null;
            }
            else
            {
                success = _proj.RS3ModelGraph.addExistingNodes(_newDFNSubtree);
                foreach (var node in _newDFNSubtree)
                {
                    node.IsVisibleOverride = false;
                }
                if (!success)
                {
                    Log = "Unable to update edited dfn";
                }
            }


            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            Log = "";

            // If Do never produced a new subtree, Undo changes nothing and returns true.
            if (_newDFNSubtree != null)
            {
                foreach (var node in _newDFNSubtree)
                {
                    success &= _proj.RS3ModelGraph.removeSubTreeFromGraph(node, null);
                }
                if (!success)
                {
                    Log = "Failed to undo edited DFN";
                    return false;
                }

                success = _proj.RS3ModelGraph.addExistingNodes(_oldDFNSubtree);
                foreach (var node in _oldDFNSubtree)
                {
                    node.IsVisibleOverride = false;
                }
                if (!success)
                {
                    Log = "Unable to update edited dfn";
                }
            }

            return success;
        }
        #endregion

        public RFCBackgroundWorker Worker
        {
            get { return _bw; }
            set { _bw = value; }
        }

        private void performDFNtasks()
        {
            _newDFNSubtree = _proj.RS3ModelGraph.addDFN(_newDFNSettings, _newDFNdata);
        }
    }

}
