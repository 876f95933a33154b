/*
 * Pairs a pile's PFPData with its install and removal staging, and raises PropertyChanged when
 * either one changes. The staging object is created once per instance and then mutated in place by
 * the StagingSettings setter, so the reference returned by the getter stays the same across edits.
 * Equality compares the data through IsPropertyEqual plus the staging settings, and Clone builds a
 * new instance that shares the data reference but passes the staging through
 * StagingSettings.Clone.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORRAVIA.Piles
{
    /// <summary>
    /// ImportedPileProperty is the wrapper class to return, to be applied on ImportedPileGeometryNode.
    /// </summary>
    public class ImportedPileProperty : INotifyPropertyChanged, IEquatable<ImportedPileProperty>, ICloneable
    {
        private PFPData _importedPileData;
        /// <summary>
        /// This reference is readonly: the setter copies the install and removal stages into this
        /// object rather than replacing it, so anyone holding the getter's result sees later edits.
        /// </summary>
        private readonly StagingSettings _stagingSettings;

        public ImportedPileProperty(IReadOnlyObservableCollection<Stage> stages, PFPData importedPileData, Stage installationStage, Stage removalStage)
        {
            _importedPileData = importedPileData ?? throw new ArgumentNullException(nameof(importedPileData));
            _stagingSettings = new StagingSettings(stages, installationStage, removalStage);
        }

        private ImportedPileProperty(PFPData importedPileData, StagingSettings stageSettings)
        {
            _importedPileData = importedPileData ?? throw new ArgumentNullException(nameof(importedPileData));
            // The passed settings go through Clone rather than being stored directly, while
            // importedPileData is kept by reference.
            _stagingSettings = (StagingSettings)stageSettings.Clone();
        }
        
        public PFPData ImportedPileData
        {
            get => _importedPileData;
            set
            {
                // The comparison runs against the current value, so the event is raised only when
                // IsPropertyEqual reports a difference; an equal value leaves the old reference in
                // place.
                if (!_importedPileData.IsPropertyEqual(value))
                {
                    _importedPileData = value ?? throw new ArgumentNullException(nameof(value));
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public StagingSettings StagingSettings
        {
            get => _stagingSettings;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Only the install and removal stages are copied across, and no event fires if the
                // settings already compare equal.
                if (!_stagingSettings.Equals(value))
                {
                    _stagingSettings.InstallStage = value.InstallStage;
                    _stagingSettings.RemovalStage = value.RemovalStage;
                    OnPropertyChanged();
                }
            }
        }

        public bool Equals(ImportedPileProperty other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return ImportedPileData.IsPropertyEqual(other.ImportedPileData) && this.StagingSettings.Equals(other.StagingSettings);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ImportedPileProperty);
        }

        public override int GetHashCode()
        {
            return 17 * ImportedPileData.ID.GetHashCode() 
                 + 23 * this.StagingSettings.GetHashCode();
        }

        public bool Validate()
        {
            return ImportedPileData != null
                 & this.StagingSettings.Validate()
                    .Res;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Clone()
        {
            return new ImportedPileProperty(ImportedPileData, this.StagingSettings);
        }
    }
}
