namespace RFC_Scripting.StageFactors
{
    /// <summary>
    /// Marks a property that holds stage factors relative to its install stage (keyed by the
    /// stage offset), of type <typeparamref name="T"/>.
    /// </summary>
    public interface IRelativeStageFactorContainer<T>
    {
    }
}
