namespace JointBlock_Model
{
    /// <summary>
    /// Gives the project's analysis settings to the views and commands that need them.
    /// </summary>
    public interface IAnalysisSettingsProvider
    {
        AnalysisSettings analysisSettings { get; }
    }
}
