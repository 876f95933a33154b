namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// One piece of information attached to a dynamic property (its description, whether the
    /// block model may supply it, ...); users find the kind they need by type.
    /// </summary>
    public abstract class MetaData
    {
    }
}
