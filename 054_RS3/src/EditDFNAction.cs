using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DFN3DModel;
using LORRAVIA;
using Tooler;

namespace RS3
{
    /// <summary>
    /// This undoable action type corresponds to editing a DFN
    /// </summary>
    public partial class EditDFNAction : UndoableAction, IAsyncAction
    {
        private RFCBackgroundWorker _bw;
        private RS3Project _proj;
        private DFNOperationNode _oldDFNOp;
        private DFNApplicationSettings _dfn_settings;
        private IReadOnlyList<DFNData> _dfn_data;
        private List<DFNSetNode> _oldDFNSubtree;
        private IList<DFNSetNode> _newDFNSubtree;

        /// <summary>
        /// This swaps the whole DFN subtree: Do removes the old set nodes and adds new geometry,
        /// and Undo reverses that.
        /// </summary>
        public EditDFNAction(RS3Project proj, DFNOperationNode dfn_op, DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data) : base("Edit DFN")
        {
            _proj = proj;
            _oldDFNOp = dfn_op;
            _dfn_settings = dfn_settings;
            _dfn_data = dfn_data;
            Log = ""; // default value does not exist

            // Add affected targets
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Do edit DFN
        /// </summary>
        /// <returns>The DFN may be successfully edited or unable to preprocess</returns>
        public override bool Do()
        {
            // remove the old curves
            // check everything is DFNSetNode
            if (_oldDFNOp.Parents == null || !_oldDFNOp.Parents.Any() || !_oldDFNOp.Parents.All(p => p is DFNSetNode))
            {
                return false;
            }
            // The old set nodes are kept so that Undo can add them back.
            _oldDFNSubtree = _oldDFNOp.Parents.Cast<DFNSetNode>().ToList();
            var success = true;
            foreach (var p in _oldDFNSubtree)
            {
                // must run on the main thread
                Application.Current.Dispatcher.Invoke(() => success &= _proj.RS3ModelGraph.removeSubTreeFromGraph(p));
            }

            if (!success)
            {
                Log = "Failed to remove DFN";
                return false;
            }

            // addition
            success = false;
            Log = "";
            // Preprocessing is done only on the first Do; a redo reuses the subtree it built.
            if (_newDFNSubtree == null)
            {
                // addition for the first time, update _newDFNSubtree
                var dfn_updated = DFNUtil.PreProcessDFN(_proj, _dfn_settings, _dfn_data, _bw);
                // A null or empty result also covers a cancelled worker.
                if (dfn_updated == null || !dfn_updated.Any())
                {
                    Log = "Can not apply DFN or operation canceled.";
                    // put the old set nodes back, on the main thread
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _proj.RS3ModelGraph.addExistingNodes(_oldDFNSubtree);
                        foreach (var node in _oldDFNSubtree)
                        {
                            node.IsVisibleOverride = false; // hide DFN subtree
                        }
                    });
                    return false;
                }

                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    _newDFNSubtree = _proj.RS3ModelGraph.addDFN(_dfn_settings, dfn_updated);
                }, _bw);

                success = _newDFNSubtree != null;
            }
            else
            {
                success = _proj.RS3ModelGraph.addExistingNodes(_newDFNSubtree);
                // fix double vis
                foreach (var node in _newDFNSubtree)
                {
                    // Nodes added back are hidden explicitly so the DFN subtree is not shown
                    // twice.
                    node.IsVisibleOverride = false; // hide DFN subtree
                }
                if (!success)
                    Log = "Unable to update edited dfn";
            }

            return success;
        }

        /// <summary>
        /// Undo edit DFN
        /// </summary>
        /// <returns>The DFN may be fully undo or unable to remove</returns>
        public override bool Undo()
        {
            var Ok = true;
            Log = "";

            // removal
            if (_newDFNSubtree != null)
            {
                foreach (var p in _newDFNSubtree)
                {
                    Ok &= _proj.RS3ModelGraph.removeSubTreeFromGraph(p);
                }

                if (!Ok)
                {
                    Log = "Failed to undo edited DFN";
                    return false;
                }

                // addition
                Ok = _proj.RS3ModelGraph.addExistingNodes(_oldDFNSubtree);
                // fix double vis
                foreach (var node in _oldDFNSubtree)
                {
                    node.IsVisibleOverride = false; // hide DFN subtree
                }
                if (!Ok)
                    Log = "Unable to update edited dfn";
            }

            return Ok;
        }

        public RFCBackgroundWorker Worker { get => _bw; set => _bw = value; }
    }
}
