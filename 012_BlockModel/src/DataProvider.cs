namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// A source of a property value, read without a particular location or context.
    /// </summary>
    public abstract class DataProvider<T>
    {
        public abstract T GetUnderDefaultContext();
    }
}
