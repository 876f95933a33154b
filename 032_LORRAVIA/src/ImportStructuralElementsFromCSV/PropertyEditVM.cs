/*
 * Holds the editable property and staging choice for one imported line segment element, seeded
 * from a LineSegmentNodeEditState. Install and removal stages are coupled: moving the install
 * stage can reset removal to AFTER_LAST, and the removal list and validity flag are re-raised
 * after each change. In single-stage mode the removal list offers only AFTER_LAST, and the setting
 * always counts as valid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    public class PropertyEditVM : ViewModelBase
    {
        /// <summary>
        /// Shared single-stage removal list, returned as the same instance on every get.
        /// </summary>
        private static readonly ObservableCollection<Stage> DefaultRemovalStageList = new ObservableCollection<Stage> { Stage.AFTER_LAST };

        private PropertyData _selectedPropertyData;
        private readonly IReadOnlyObservableCollection<Stage> _stages;
        private Stage _installStage;
        private Stage _removalStage;

        private readonly IStagedProject _proj;

        /// <summary>
        ///     Whether the current structure is multi stage.
        /// </summary>
        public bool IsMultiStage { get; }

        public string PropertyLabel { get; }

        public IReadOnlyList<PropertyData> PropertiesLibrary { get; }

        public PropertyData SelectedPropertyData
        {
            get => _selectedPropertyData;
            set
            {
                // A same reference or an equal value is a no-op; a change to or from null always
                // notifies.
                if (ReferenceEquals(_selectedPropertyData, value))
                    return;

                if (value != null && _selectedPropertyData != null && _selectedPropertyData.Equals(value))
                    return;

                _selectedPropertyData = value;
                NotifyPropertyChanged();
            }
        }

        public Stage InstallStage
        {
            get => _installStage;
            set
            {
                if (_installStage.Equals(value))
                    return;

                _installStage = value;
                // If _proj.lessThanOrEqual says the current removal stage is not after the new
                // install stage, removal falls back to AFTER_LAST through its own setter, which
                // raises its own notifications.
                if (_proj != null && _proj.lessThanOrEqual(RemovalStage, value))
                    RemovalStage = Stage.AFTER_LAST;

                NotifyPropertyChanged();
                // The removal list is derived from InstallStage, so bindings must re-read it.
                NotifyPropertyChanged(nameof(RemovalStageList));
                NotifyPropertyChanged(nameof(StageSettingValid));
            }
        }

        public Stage RemovalStage
        {
            get => _removalStage;
            set
            {
                if (_removalStage.Equals(value))
                    return;

                _removalStage = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(StageSettingValid));
            }
        }

        public ObservableCollection<Stage> InstallStageList { get; }

        public ObservableCollection<Stage> RemovalStageList
        {
            get
            {
                if (IsMultiStage)
                {
                    // Built anew on every get: the stages s for which _proj.lessThan(InstallStage,
                    // s) holds, with AFTER_LAST appended at the end.
                    var res = new ObservableCollection<Stage>(_stages.Where(s => _proj.lessThan(InstallStage, s)));
                    res.Add(Stage.AFTER_LAST);
                    return res;
                }

                return DefaultRemovalStageList;
            }
        }

        public bool StageSettingValid
        {
            get
            {
                // Multi-stage validity is delegated to StagingSettingsValidator.
                if (IsMultiStage)
                {
                    if (IsMultiStage)
                        return StagingSettingsValidator.Validate(_stages, InstallStage, RemovalStage).Res;

                    return false;
                }

                return true;
            }
        }

        public PropertyEditVM(IStagedProject proj, bool multiStage, IReadOnlyList<PropertyData> propertiesLibrary, string propertyLabel, LineSegmentNodeEditState state)
        {
            // Arguments are checked in the order proj, state, propertyLabel, propertiesLibrary; an
            // empty library is rejected as well as a null one.
            _proj = proj ?? throw new ArgumentNullException(nameof(proj));
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            _stages = proj.Stages;
            IsMultiStage = multiStage;

            if (string.IsNullOrEmpty(propertyLabel))
                throw new ArgumentException($"{nameof(propertyLabel)} cannot be null or empty", nameof(propertyLabel));

            if (propertiesLibrary == null || propertiesLibrary.Empty())
                throw new ArgumentException($"{nameof(propertiesLibrary)} cannot be null or empty", nameof(propertiesLibrary));

            PropertiesLibrary = propertiesLibrary;
            _selectedPropertyData = state.SelectedPropertyData;

            // The backing fields are set directly, so the initial state skips the setters' removal
            // reset and notifications.
            _installStage = state.InstallStage;
            _removalStage = state.RemovalStage;

            var installStageCollection = new ObservableCollection<Stage>();
            // A snapshot copy of the project's stages taken at construction; later changes to
            // proj.Stages do not appear here.
            foreach (Stage stage in proj.Stages)
            {
                installStageCollection.Add(stage);
            }
            InstallStageList = installStageCollection;

            PropertyLabel = propertyLabel;
        }
    }
}
