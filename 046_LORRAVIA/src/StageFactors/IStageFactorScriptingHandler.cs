namespace RFC_Scripting.StageFactors
{
    /// <summary>
    /// Marks a property whose stage factors the scripting interface reads and writes.
    /// </summary>
    public interface IStageFactorScriptingHandler
    {
    }
}
