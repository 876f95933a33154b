using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace LORRAVIA
{
	/// <summary>
	/// The settings for a piece of <see cref="Attributable">attributable</see> 
	/// that uses stage-lifetime.
	/// </summary>
	public class StagingSettings : INotifyPropertyChanged, IEquatable<StagingSettings>, IDuration, ICloneable
	{
		#region Fields
		readonly IReadOnlyObservableCollection<Stage> _stages;
		int _installStageIdx;
		int _removalStageIdx;
		readonly BoundaryApplicationDuration _duration;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a <see cref="StagingSettings"/> instance.
		/// </summary>
		/// <param name="stages">The stages.</param>
		/// <param name="installStage">The install stage.</param>
		/// <param name="removalStage">The removal stage.</param>
		public StagingSettings(IReadOnlyObservableCollection<Stage> stages,
			Stage installStage, Stage removalStage) 
		{
			_stages = stages;
			_duration = new BoundaryApplicationDuration(
				installStage, removalStage);
			UpdateStageIdx();
		}
		#endregion

		#region Properties
		/// <summary>
		/// The stage at which the object is installed
		/// </summary>
		public Stage InstallStage{ 
			get { return _duration.InstallationStage; }
			set {
				if (_duration.InstallationStage != value) {
					_duration.InstallationStage = value;
					UpdateInstallStageIdx();
				}
			}
		}

		/// <summary> Sets the staging</summary>
		/// <param name="install">The install staging.</param>
		/// <param name="removal">The removal staging.</param>
		public void SetStages (Stage install, Stage removal){
			InstallStage = install;
			RemovalStage = removal;
			// The setters only refresh an index when the value changes. This refresh re-syncs both
			// indices with the list even when the stages are unchanged.
			UpdateStageIdx();
			OnPropertyChanged("StagingSettings");
		}

		/// <summary>
		/// The stage at which the object is removed
		/// </summary>
		public Stage RemovalStage {
			get { return _duration.RemovalStage; }
			set { 
				if (_duration.RemovalStage != value) {
					_duration.RemovalStage = value;
					UpdateRemovalStageIdx();
				}
			}
		}

		/// <summary> Validates that the StagingSetting contained in this instance.  The stage validation must succeed for
		/// a project to be analyzed.</summary>
		public StagingSettingsValidationResult Validate(){
			return StagingSettingsValidator.Validate(_stages, InstallStage, RemovalStage);
		}

		/// <summary> True when the stage lies in the installed range of the project's stages: from the install
		/// stage up to, but not including, the removal stage.</summary>
		public bool IsStageInRange(IStagedProject project, Stage stage){
			return project.lessThanOrEqual(InstallStage, stage) && project.lessThan(stage, RemovalStage);
		}
		
		#endregion

		#region Methods
		#region IEquatable implementation
		/// <summary>
		/// Determines equality of the instance to the specified <see cref="StagingSettings"/> instance.
		/// </summary>
		/// <param name="other">The other instance</param>
		/// <returns>True if the specified instance is equal to the instance.</returns>
		public bool Equals(StagingSettings other)
		{
			if(other == null) {
				return false;
			}
			
			if(ReferenceEquals(this, other)){
				return true;
			}
			
			// InstallStage must be non-null here, or this throws. RemovalStage goes through the
			// static Equals, which accepts null.
			return InstallStage.Equals(other.InstallStage) && 
				Equals(RemovalStage, other.RemovalStage);
		}

		/// <summary>
		/// Determines the equality of the provided object to this instance.
		/// </summary>
		/// <param name="obj">The object</param>
		/// <returns>True if the provided object is equal to the instance.</returns>
		public override bool Equals(object obj)
		{
			if(obj == null) {
				return false;
			}
			
			return Equals(obj as StagingSettings);
		}

		/// <summary>
		/// Gets a hash code for the instance.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Both stages must be non-null, or this throws.
			var hash = 23 * InstallStage.GetHashCode();
			var remHash = RemovalStage.GetHashCode();
			hash += 23 * remHash;
			return hash;
		}
		#endregion
		
		#region AugmentedEntity members
		/// <summary>
		/// Occurs when a property of the instance is changed.  We're just
		/// passing the PropertyChanged event up the chain.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised when a property of the instance changes.  We're just
		/// passing the PropertyChanged event up the chain.
		/// </summary>
		/// <param name="propertyName">The name of the instance property.</param>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
		#endregion

		#region Helper Methods
		void UpdateStageIdx()
		{
			UpdateInstallStageIdx();
			UpdateRemovalStageIdx();
		}
		
		void UpdateInstallStageIdx()
		{
			_installStageIdx = _stages.IndexOf(InstallStage);
		}
		void UpdateRemovalStageIdx()
		{
			// AFTER_LAST maps to Count, one past the last real index. A missing install stage
			// gives -1.
			_removalStageIdx = RemovalStage == Stage.AFTER_LAST ? _stages.Count : _stages.IndexOf(RemovalStage) ;
		}
		#endregion
		
		public object Clone()
		{
			return new StagingSettings(_stages, InstallStage, RemovalStage);
		}
			
		public static void FigureNewStageSettingsUponStageRemoved(StagingSettings stageSetting, IReadOnlyObservableCollection<Stage> stages, List<int> stageToRemoveIndices, out Stage newInstall, out Stage newRemoval) {
			newInstall = null;
			newRemoval = null;
			foreach (var removeIndex in stageToRemoveIndices) {
				// Only the cached indices are compared, so they must match the list as it was
				// before the removal. Any stage not being replaced keeps its current value.
				if (removeIndex == stageSetting._installStageIdx) {
					// Stage indices after the removal already point past it. The stage now at that
					// index becomes the new install stage, or AFTER_LAST if none follows.
					newInstall = removeIndex < stages.Count ? stages[removeIndex] : Stage.AFTER_LAST;
				} else if (removeIndex == stageSetting._removalStageIdx) {
					// A removal stage at the list end becomes AFTER_LAST.
					newRemoval = removeIndex >= stages.Count ? Stage.AFTER_LAST : stages[removeIndex];
				}
			}
			if (newInstall == null)
				newInstall = stageSetting.InstallStage;
			if (newRemoval == null)
				newRemoval = stageSetting.RemovalStage;
		}

		public BoundaryApplicationDuration Duration { get { return _duration; } }
	}

	/// <summary> Use this to validate a <see cref="StagingSettings"/> instance that has been created.  A valid StagingSetting allows a project to be
	/// run.</summary>
	public struct StagingSettingsValidationResult
	{
		public StagingSettingsValidationResult(bool res, string installStageInvalidReason, string removalStageInvalidReason)
		{
			Res = res;
			InstallStageInvalidReason = installStageInvalidReason;
			RemovalStageInvalidReason = removalStageInvalidReason;
		}

		public bool Res { get; }
		public string InstallStageInvalidReason { get; }
		public string RemovalStageInvalidReason { get; }
		public static StagingSettingsValidationResult ValidResult = new StagingSettingsValidationResult(true, String.Empty, String.Empty);
	}

	/// <summary> A static class that can be used to determine whether <see cref="StagingSettings"/> instances are valid.</summary>
	public static class StagingSettingsValidator{
		public const string InstallStageUndefined = "Install Stage is undefined";
		public const string RemovalStageUndefined = "Removal Stage is undefined";
		public const string RemovalStageOccursFirst = "Removal Stage occurs before Install Stage";
		
		/// <summary> Checks validity of the specified installation and removal stages.  For this to return valid, the install stage must exist
		/// in the enumerable stage settings and the removal stage must occur after the install stage.</summary>
		/// <remarks> The install stage must occur in <paramref name="stages"/>.  The <paramref name="removalStage"/> must be
		/// either <see cref="Stage.AFTER_LAST">AFTER_LAST</see> or must occur after the install stage </remarks>
		/// <param name="stages">An enumerable collection of stages. This list should be sorted in a Forward/Back sorted list with BEFORE_FIRST preceding
		/// each stage and AFTER_LAST following each stage.</param>
		/// <param name="installationStage">The install stage</param>
		/// <param name="removalStage">The removal stage</param>
		public static StagingSettingsValidationResult Validate(IReadOnlyObservableCollection<Stage> stages,
		                            Stage installationStage,
		                            Stage removalStage)
		{
			// An install stage of AFTER_LAST or BEFORE_FIRST counts as undefined unless the list
			// contains it. AFTER_LAST is accepted only for removal.
			var installStageExists = stages.Contains(installationStage);
			var removalStageExists = removalStage == Stage.AFTER_LAST || stages.Contains(removalStage);

			// Each reason string is filled in only for the stage that failed, so callers can
			// report each side on its own.
			if (!installStageExists && !removalStageExists) return new StagingSettingsValidationResult(false, InstallStageUndefined, RemovalStageUndefined);
			if (!installStageExists) return new StagingSettingsValidationResult(false, InstallStageUndefined, String.Empty);
			if (!removalStageExists) return new StagingSettingsValidationResult(false, String.Empty, RemovalStageUndefined);
			// after this check both stages exist
			if (removalStage == Stage.AFTER_LAST) return StagingSettingsValidationResult.ValidResult;
			
			// Both exist and removal stage was not last, but needs to be greater than the install stage
			int installIdx = stages.IndexOf(installationStage);
			int removalIdx = stages.IndexOf(removalStage);
			// Equal indices are rejected, so an item must stay for at least one stage.
			if(installIdx >= removalIdx) return new StagingSettingsValidationResult(false, RemovalStageOccursFirst, RemovalStageOccursFirst);

			return StagingSettingsValidationResult.ValidResult;
		}
	}
}
