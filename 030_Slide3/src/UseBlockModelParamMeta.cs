namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// Whether the user chose to take the property from the block model.
    /// </summary>
    public class UseBlockModelParamMeta : MetaData
    {
        public bool useBlockModelParam;
    }
}
