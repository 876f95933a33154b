using System.Collections.Generic;

namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// A property whose value comes from an exchangeable provider: the fixed value the user
    /// entered (StandardProvider) or one read from a block model. Its metadata says which
    /// applies and how to build the block model provider.
    /// </summary>
    public class DynamicProperty<T>
    {
        public List<MetaData> metaData { get; set; } = new List<MetaData>();

        /// <summary>
        /// The provider the value is taken from.
        /// </summary>
        public DataProvider<T> data { get; private set; }

        /// <summary>
        /// Makes the given provider the source of the value.
        /// </summary>
        public void UpdatedProvider(DataProvider<T> provider)
        {
            data = provider;
        }
    }
}
