namespace RFC_Scripting.StageFactors
{
    /// <summary>
    /// Marks a set of stage factors that applies at an offset from the install stage.
    /// </summary>
    public interface IRelativeStageFactor
    {
    }
}
