namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// The name a dynamic property is shown under.
    /// </summary>
    public class DescriptionMeta : MetaData
    {
        public string name;
    }
}
