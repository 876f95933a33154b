/*
 * Edits an imported bolt node's name, entry positions, bolt data, install and removal stages, and
 * auto-remove flag as one undoable action. The old values are captured on the first Do and
 * refreshed from the node on each later Do, so Undo restores what the node held just before the
 * most recent Do. Exceptions in either direction are caught, written to Log and reported as false.
 */
namespace LORRAVIA {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using LORRAVIA.Bolts;

    /// <summary>
    /// Action to change the type of imported bolts.
    /// </summary>
    public class EditSingleImportedBoltsAction : UndoableAction {
        /// <summary>
        /// One complete set of editable values; the stages are copied out of the StagingSettings
        /// when it is built.
        /// </summary>
        private class ImportedBoltsData {
            public string Name { get; set; }
            public IEnumerable<ImportedBoltGeometryData> BoltEntryPositions { get; set; }
            public BoltData BoltData { get; set; }
            public Stage InstallStage { get; set; }
            public Stage RemoveStage { get; set; }

            public ImportedBoltsData(
                string name,
                IEnumerable<ImportedBoltGeometryData> boltEntryPositions,
                BoltData boltData,
                StagingSettings stageSettings) {

                Name = name;
                BoltEntryPositions = boltEntryPositions;
                BoltData = boltData;
                InstallStage = stageSettings.InstallStage;
                RemoveStage = stageSettings.RemovalStage;
            }

            /// <summary>
            /// Null or empty positions mean the node's current positions are kept.
            /// </summary>
            public bool HasBoltEntryPositions {
                get {
                    return BoltEntryPositions != null && BoltEntryPositions.Any();
                }
            }
        }



        private readonly ImportedBoltGeometryNode _target;
        private readonly ImportedBoltsData _newData;
        private ImportedBoltsData _oldData;
        private readonly bool _oldAutoRemoveInExcavated;
        private readonly bool _newAutoRemoveInExcavated;
        /// <summary>
        /// Construct the action.
        /// </summary>
        /// <param name="target">Node representing the bolts to change.</param>
        /// <param name="newName">New name of the node.</param>
        /// <param name="newBoltEntryPositions">New bolt entry positions.</param>
        /// <param name="newBoltData">New bolt data.</param>
        /// <param name="newStageSettings">New stage setting.</param>
        public EditSingleImportedBoltsAction(
            ImportedBoltGeometryNode target,
            string newName,
            IEnumerable<ImportedBoltGeometryData> newBoltEntryPositions,
            BoltData newBoltData,
            StagingSettings newStageSettings,
            bool autoRemoveInExcavated = false) : base($"Edit {target.Name}") {

            if (target == null) {
                throw new ArgumentNullException("The target ImportedBoltsNode cannot be null.");
            }

            _target = target;
            _newData = new ImportedBoltsData(newName, newBoltEntryPositions, newBoltData, newStageSettings);
            _newAutoRemoveInExcavated = autoRemoveInExcavated;
            // The old auto-remove flag is read once, at construction, not at each Do.
            _oldAutoRemoveInExcavated = target.BoltAppProps.AutoRemoveInExcavated;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public ImportedBoltGeometryNode TargetNode {
            get { return _target; }
        }

        public override bool Do() {
            try {
                // First Do: snapshot the node's current values before overwriting them.
                if (_oldData == null) {
                    _oldData = new ImportedBoltsData(
                        _target.Name,
                        _target.BoltGeometryDataList,
                        _target.Property.ImportedBoltData,
                        _target.Property.StagingSettings);
                }
                else {
                    // Positions are refreshed only when this action replaces them; otherwise the
                    // node's positions are left unchanged and the snapshot from the first Do still
                    // applies.
                    if (_newData.HasBoltEntryPositions) {
                        _oldData.BoltEntryPositions = _target.BoltGeometryDataList;
                    }
                    _oldData.Name = _target.Name;
                    _oldData.BoltData = _target.Property.ImportedBoltData;
                    _oldData.InstallStage = _target.Property.StagingSettings.InstallStage;
                    _oldData.RemoveStage = _target.Property.StagingSettings.RemovalStage;
                }

                if (_newData.HasBoltEntryPositions) {
                    // A fresh collection is built from the new positions on each Do.
                    _target.BoltGeometryDataList = new System.Collections.ObjectModel.ObservableCollection<ImportedBoltGeometryData>(_newData.BoltEntryPositions);
                }
                _target.Name = _newData.Name;
                _target.Property.ImportedBoltData = _newData.BoltData;
                // SetStages sets install and removal stages in one call.
                _target.Property.StagingSettings.SetStages(_newData.InstallStage, _newData.RemoveStage);
                _target.BoltAppProps.AutoRemoveInExcavated = _newAutoRemoveInExcavated;
            }
            catch (Exception e) {
                Log = $"Fail to execute Edit Imported Bolts action on {_target.Name}. The reason is {e.Message}";
                return false;
            }

            return true;
        }

        public override bool Undo() {
            try {
                _target.Name = _oldData.Name;
                // Undo always reassigns the positions, even when Do left them unchanged. Called
                // before any Do, _oldData is null and the exception is caught, returning false.
                _target.BoltGeometryDataList = new System.Collections.ObjectModel.ObservableCollection<ImportedBoltGeometryData>(_oldData.BoltEntryPositions);
                _target.Property.ImportedBoltData = _oldData.BoltData;
                _target.Property.StagingSettings.SetStages(_oldData.InstallStage, _oldData.RemoveStage);
                _target.BoltAppProps.AutoRemoveInExcavated = _oldAutoRemoveInExcavated;
            }
            catch (Exception e) {
                Log = $"Fail to undo Edit Imported Bolts action on {_target.Name}. The reason is {e.Message}";
                return false;
            }

            return true;
        }
    }
}
