/*
 * Lists message keys, and a contract that turns a key into app text and supplies the default unit
 * system.
 */
using static LORRAVIA.Units;

namespace LORRAVIA
{
    /// <summary>
    /// Members take values from 0 in declaration order, so adding one in the middle of the list
    /// renumbers every member after it.
    /// </summary>
    public enum eRFCIOStrings
    {
        MeshSolved = 0,
        AbortedFitting,
        AbortingFitting,
        FittingModel,
        ReportingResults,
        ReportedResults,
        FittingBatchRun,
        AbortedBatchRun,
        AbortedLocation,
        CancelingBatchRun,
        CompletedBatchRunLocation,
        SettingModelOutput,
        InstanceStringCopy,
        SuggestResultsNotCurrentLocation,
        SuggestRemoveComputedFitting,
        SaveFittingWarning,

        SaveStageWarning,
        ReleaseStageWarning,

        LoadMeshQ,
        CompletedLoadingMesh,

        SettingSpatialLayoutMessage,
        ErrorSettingSpatialLayout,
        CouldNotPerformOperation,

        ConfirmReload,
    }

    public interface IGenerateAppData
    {
        /// <summary>
        /// Implementer should delegate this responsibility to the active canvas
        /// </summary>
        string GetAppString(eRFCIOStrings stringToGenerate);
        UnitSystem GetDefaultUnitSystem();
    }
}
