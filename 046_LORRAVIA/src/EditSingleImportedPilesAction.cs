/*
 * Keeps a snapshot of an imported pile group's name, segments, pile data, stages and application
 * properties so an edit can be applied and reverted. The new values are fixed in the constructor.
 * The old values are read from the target on each Do. The old application properties are taken
 * from the target once, when the action is built. Do and Undo then write one set or the other back
 * into the same node.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Dallatix.RTree;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Point3D = devDept.Geometry.Point3D;
using IndexTriangle = devDept.Geometry.IndexTriangle;
using Vector3D = devDept.Geometry.Vector3D;
namespace LORRAVIA
{
    /// <summary>
    /// Represents an edit to a name, geometry, pile data, and staging settings set of <see cref="Piles.ImportedPileGeometryNode"/>.
    /// </summary>
    public class EditSingleImportedPilesAction : UndoableAction
    {
        private readonly Piles.ImportedPileGeometryNode _target;

        private readonly ImportedPilesData _newData;
        private ImportedPilesData _oldData;

        private readonly PFPApplicationProperties _newAppProp;
        private readonly PFPApplicationProperties _oldAppProp;

        /// <summary>
        /// Only target, newGeometryList and newPileData are checked; a null newName,
        /// newStageSettings or newAppProps is stored as given, and a null newStageSettings becomes
        /// null install and removal stages.
        /// </summary>
        public EditSingleImportedPilesAction(Piles.ImportedPileGeometryNode target, string newName, IEnumerable<LineSegmentStructuralElementGeometry> newGeometryList, PFPData newPileData, StagingSettings newStageSettings, PFPApplicationProperties newAppProps)
            :base($"Edit {target?.Name ?? "Imported Piles"}")
        {
            if (target == null) throw new System.ArgumentNullException(nameof(target));

            if (newGeometryList == null) throw new System.ArgumentNullException(nameof(newGeometryList));
            if (newPileData == null) throw new System.ArgumentNullException(nameof(newPileData));

            _target = target;
            _newData = new ImportedPilesData(newName, newGeometryList, newPileData, newStageSettings);
            _newAppProp = newAppProps;
            // Taken from the target when the action is built, not on Do, so Undo restores the
            // values held at construction time even if they changed before the first Do.
            _oldAppProp = new PFPApplicationProperties(this._target.PFPAppProps);

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }
        public override bool Do()
        {
            try
            {
                // The first Do creates the snapshot; a redo reuses the object and overwrites its
                // fields, so Undo always restores what the target held just before the most recent
                // Do.
                if (_oldData == null)
                {
                    _oldData = new ImportedPilesData(_target.Name, _target.GeometryDataList, _target.Property.ImportedPileData, _target.Property.StagingSettings);
                }
                else
                {
                    _oldData.Name = _target.Name;
                    // A copy of the list is required because the target's list is cleared just
                    // below; keeping the same instance would leave the snapshot empty.
                    _oldData.GeometryList = _target.GeometryDataList.ToList();
                    _oldData.PileData = _target.Property.ImportedPileData;
                    _oldData.InstallStage = _target.Property.StagingSettings.InstallStage;
                    _oldData.RemovalStage = _target.Property.StagingSettings.RemovalStage;
                }

                this._target.Name = _newData.Name;
                // Clears and refills the target's existing list rather than assigning a new one,
                // so anything holding a reference to that list sees the change.
                _target.GeometryDataList.Clear();
                foreach (var geometry in _newData.GeometryList)
                {
                    _target.GeometryDataList.Add(geometry);
                }
                // Assigns the stored object itself, so pile data is swapped by reference between
                // the two snapshots.
                _target.Property.ImportedPileData = _newData.PileData;

                this._target.Property.StagingSettings.SetStages(_newData.InstallStage, _newData.RemovalStage);
                this._target.PFPAppProps.SetProperties(_newAppProp);
            }
            catch (System.Exception e)
            {
                this.Log = "Fail to execute Edit Imported Piles action on " + _target.Name + ". The reason is "+ e.Message;
                return false;
            }

            return true;
        }

        public override bool Undo()
        {
            // If Undo runs before any Do, _oldData is still null, the access throws, and the catch
            // below returns false.
            try
            {
                this._target.Name = _oldData.Name;

                _target.GeometryDataList.Clear();
                foreach (var geometry in _oldData.GeometryList)
                {
                    _target.GeometryDataList.Add(geometry);
                }
                _target.Property.ImportedPileData = _oldData.PileData;
                this._target.Property.StagingSettings.SetStages(_oldData.InstallStage, _oldData.RemovalStage);
                this._target.PFPAppProps.SetProperties(_oldAppProp);
            }
            catch (System.Exception e)
            {
                this.Log = $"Fail to undo Edit Imported Piles action on {_target.Name}. The reason is {e.Message}";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Node affected by this action.
        /// </summary>
        public Piles.ImportedPileGeometryNode TargetNode
        {
            get { return _target; }
        }

        /// <summary>
        /// A mutable holder for one side of the edit. The constructor copies the geometry into a
        /// new list, with null becoming an empty list, and reads both stages from the staging
        /// settings, with null giving null stages.
        /// </summary>
        private class ImportedPilesData
        {
            public string Name { get; set; }

            public List<LineSegmentStructuralElementGeometry> GeometryList { get; set; }

            public PFPData PileData { get; set; }

            public Stage InstallStage { get; set; }

            public Stage RemovalStage { get; set; }

            public ImportedPilesData(string name, IEnumerable<LineSegmentStructuralElementGeometry> geometryList, PFPData pileData, StagingSettings stageSettings)
            {
                this.Name = name;
                this.GeometryList = geometryList?.ToList() ?? new List<LineSegmentStructuralElementGeometry>();
                this.PileData = pileData;
                this.InstallStage = stageSettings?.InstallStage;
                this.RemovalStage = stageSettings?.RemovalStage;
            }
        }
    }
}
