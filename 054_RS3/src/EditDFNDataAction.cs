/*
 * Edits a DFN's piece names and interface properties as an undoable step, without changing its
 * geometry. Do checks that the operation's parents are DFN set nodes and that its child count
 * equals the new data count. It snapshots the old settings and data once, updates each child by
 * index, then stores the new settings and data on the operation. Undo walks the children the same
 * way with the snapshot. Do makes its node changes through the application dispatcher, while Undo
 * changes them on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DFN3DModel;
using LORRAVIA;
using Tooler;

namespace RS3
{
    /// <summary>
    /// This undoable action type corresponds to editing DFN data
    /// </summary>
    public partial class EditDFNDataAction : UndoableAction, IAsyncAction
    {
        private RFCBackgroundWorker _bw;
        private RS3Project _proj;
        private DFNOperationNode _DFNOp;
        private DFNApplicationSettings _newSettings;
        private IReadOnlyList<DFNData> _newDFNData;
        private DFNApplicationSettings _oldSettings;
        private IReadOnlyList<DFNData> _oldDFNData;
        /// <summary>
        /// When true, only properties change and node names are kept.
        /// </summary>
        private bool _isPropertyOnly;

        public EditDFNDataAction(RS3Project proj, DFNOperationNode dfn_op, DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data, bool isPropOnly = false) : base("Edit DFN Data")
        {
            _proj = proj;
            _DFNOp = dfn_op;
            _newSettings = dfn_settings;
            _newDFNData = dfn_data;
            _isPropertyOnly = isPropOnly;
            Log = ""; // default value does not exist

            // Add affect target
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Do edit DFN
        /// </summary>
        /// <returns>The DFN may be successfully edited</returns>
        public override bool Do()
        {
            // check everything is DFNSetNode
            if (_DFNOp.Parents == null || !_DFNOp.Parents.Any() || !_DFNOp.Parents.All(p => p is DFNSetNode))
            {
                // An operation with no parents, or with any parent that is not a DFN set node, is
                // rejected.
                return false;
            }

            // check the number of dfn data is equal to the number of geometries applied to
            if (_DFNOp == null || _DFNOp.AppliedSettings == null || _DFNOp.DFNData == null || _DFNOp.Children.Count != _newDFNData.Count)
            {
                // Children are paired with new data by index, so the counts must agree. An
                // operation whose perform skipped pieces fails here.
                return false;
            }

            // Taken only on the first Do, so every Undo restores the state from before the first
            // run.
            if (_oldSettings == null)
            {
                _oldSettings = _DFNOp.AppliedSettings;
                _oldDFNData = _DFNOp.DFNData;
            }

            for (var i = 0; i < _newDFNData.Count; i++)
            {
                if (i < _DFNOp.Children.Count && i < _oldDFNData.Count) // should always be true
                {
                    if (_DFNOp.Children[i] is DFNGeometryNode DFN_Node)
                    {
                        // The child's own model ID is passed in, so the top-level match always
                        // holds. The recursion then gives the same name and property to any
                        // descendant with that ID.
                        UpdateNonGeometricData(DFN_Node, DFN_Node.DFNModelID, _newDFNData[i].Name, _newDFNData[i].PropertyID);
                    }
                }
            }

            // Settings and data are stored only after the children are updated.
            _DFNOp.UpdateEditedData(_newSettings, _newDFNData);
            return true;
        }

        private void UpdateNonGeometricData(CAD3DNode g, DFNToolModelID dfnID, string name, string propID)
        {
            if (g is DFNGeometryNode dfn_node && dfn_node.DFNModelID.IsEqualTo(dfnID))
            {
                // name could be null, if EditDFN is loaded from xml
                if (!_isPropertyOnly)
                {
                    // Runs on the UI thread through the dispatcher, so Do can be called from a
                    // worker while nodes change on the UI thread.
                    Application.Current.Dispatcher.Invoke(() => dfn_node.Name = _newSettings.DFN.Name + ": " + name);
                }

                // An unknown property ID returns before the property is set and before the
                // children are visited, so descendants keep their old values.
                if (!DFNUtil.GetDFNPropertyFromID(_proj, propID, out InterfaceData jprop))
                {
                    return;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    dfn_node.SetAppliedProperty(jprop, _newSettings.InstallStage, _newSettings.RemoveStage);
                });
            }

            foreach (var child in g.Children)
            {
                UpdateNonGeometricData(child, dfnID, name, propID);
            }
        }

        public override bool Undo()
        {
            var Ok = true;
            Log = "";
            // Pairs child i with old data i, skipping indices past either the child count or the
            // new data count.
            for (var i = 0; i < _oldDFNData.Count; i++)
            {
                if (i < _DFNOp.Children.Count && i < _newDFNData.Count)
                {
                    if (_DFNOp.Children[i] is DFNGeometryNode DFN_Node)
                    {
                        RevertNonGeometricDataChange(DFN_Node, DFN_Node.DFNModelID, _oldDFNData[i].Name, _oldDFNData[i].PropertyID);
                    }
                }
            }
            _DFNOp.UpdateEditedData(_oldSettings, _oldDFNData);

            // Ok is never cleared, so Undo always returns true.
            return Ok;
        }

        /// <summary>
        /// Mirrors UpdateNonGeometricData with the old settings and names, but assigns directly
        /// instead of through the dispatcher.
        /// </summary>
        private void RevertNonGeometricDataChange(CAD3DNode g, DFNToolModelID dfnID, string name, string propID)
        {
            if (g is DFNGeometryNode dfn_node && dfn_node.DFNModelID.IsEqualTo(dfnID))
            {
                if (!_isPropertyOnly)
                {
                    dfn_node.Name = _oldSettings.DFN.Name + ": " + name;
                }
                if (!DFNUtil.GetDFNPropertyFromID(_proj, propID, out InterfaceData jprop))
                {
                    return;
                }
                dfn_node.SetAppliedProperty(jprop, _oldSettings.InstallStage, _oldSettings.RemoveStage);
            }

            foreach (var child in g.Children)
            {
                RevertNonGeometricDataChange(child, dfnID, name, propID);
            }
        }

        public RFCBackgroundWorker Worker { get => _bw; set => _bw = value; }
    }
}
