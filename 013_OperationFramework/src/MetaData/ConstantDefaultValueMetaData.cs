/*
 * Supplies a fixed default value, exposed both typed and as object through the untyped
 * DefaultValueMetaData interface.
 */
namespace OperationFramework.MetaData
{
    public class ConstantDefaultValueMetaData<T> : DefaultValueMetaData<T>
    {
        private readonly T valueToUseAsDefault;

        public ConstantDefaultValueMetaData(T valueToUseAsDefault)
        {
            this.valueToUseAsDefault=valueToUseAsDefault;
        }

        public string DescriptionOfWhatTheMetaDataIs => "Default Value";

        public T DefaultValue => valueToUseAsDefault;


        /// <summary>
        /// The untyped view boxes value types on each read.
        /// </summary>
        object DefaultValueMetaData.DefaultValue=>DefaultValue;
    }
}
