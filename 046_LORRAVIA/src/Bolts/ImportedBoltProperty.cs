using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORRAVIA.Bolts
{
    public class ImportedBoltProperty : INotifyPropertyChanged, IEquatable<ImportedBoltProperty>, ICloneable
    {
        private readonly ICollectionView _boltPropsLibrary;

        private BoltData _importedBoltData;
        private readonly StagingSettings _stagingSettings;

        public ImportedBoltProperty(IReadOnlyObservableCollection<Stage> stages, ICollectionView boltPropsLibrary, BoltData importedBoltData, Stage installationStage, Stage removalStage)
        {
            _boltPropsLibrary = boltPropsLibrary;
            _importedBoltData = importedBoltData;
            _stagingSettings = new StagingSettings(stages, installationStage, removalStage);
        }

        private ImportedBoltProperty(BoltData importedBoltData, StagingSettings stageSettings, ICollectionView boltPropsLibrary)
        {
            _boltPropsLibrary = boltPropsLibrary;
            _importedBoltData = importedBoltData;
            // The staging settings are cloned so that a cloned property does not share the mutable
            // StagingSettings instance.
            _stagingSettings = stageSettings.Clone() as StagingSettings;
        }

        public BoltData ImportedBoltData
        {
            get => _importedBoltData;
            set
            {
                // Equality is by property values, so assigning an equal BoltData keeps the old
                // instance and raises no notification.
                if (!_importedBoltData.IsPropertyEqual(value))
                {
                    _importedBoltData = value;
                    OnPropertyChanged(nameof(ImportedBoltData));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public StagingSettings StagingSettings
        {
            get => _stagingSettings;
            set
            {
                // The existing StagingSettings object is updated in place rather than replaced, so
                // anyone holding a reference sees the new stages.
                if (!_stagingSettings.Equals(value))
                {
                    _stagingSettings.InstallStage = value.InstallStage;
                    _stagingSettings.RemovalStage = value.RemovalStage;
                    OnPropertyChanged(nameof(StagingSettings));
                }
            }
        }

        public bool Equals(ImportedBoltProperty other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == other)
            {
                return true;
            }

            return ImportedBoltData.IsPropertyEqual(other.ImportedBoltData) && StagingSettings.Equals(other.StagingSettings);
        }

        public override bool Equals(object obj) => Equals(obj as ImportedBoltProperty);

        /// <summary>
        /// Hashes on the bolt ID, while Equals compares full property values.
        /// </summary>
        public override int GetHashCode() => 17 * ImportedBoltData.ID.GetHashCode() + 23 * StagingSettings.GetHashCode();

        public bool Validate()
        {
            bool res = ImportedBoltPropertyValidator.Validate(_boltPropsLibrary, ImportedBoltData, out var invalidReason);
            var stagingSettingsReason = StagingSettings.Validate();
            // The reason strings are discarded, and both checks always run.
            return res && stagingSettingsReason.Res;
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Clone()
        {
            return new ImportedBoltProperty(ImportedBoltData, StagingSettings, _boltPropsLibrary);
        }
    }

    public static class ImportedBoltPropertyValidator
    {
        public const string BoltDataUndefined = "Bolt Property is undefined";
        public static bool Validate(ICollectionView boltPropsLibrary, BoltData bolt, out string invalidReason)
        {
            invalidReason = string.Empty;

            // A bolt is valid only if it is contained in the library view.
            bool res = boltPropsLibrary.Contains(bolt);
            if (!res)
            {
                invalidReason = BoltDataUndefined;
            }

            return res;
        }
    }
}
