namespace RFC_Scripting.StageFactors
{
    /// <summary>
    /// Marks a property whose relative stage factors (see IRelativeStageFactorContainer) the
    /// scripting interface reads and writes.
    /// </summary>
    public interface IRelativeStageFactorScriptingHandler
    {
    }
}
