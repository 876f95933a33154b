/*
 * Lets callers read a default value either untyped or as T.
 */
namespace OperationFramework.MetaData
{
    public interface DefaultValueMetaData : IMetaData
    {
        object DefaultValue { get; }
    }

    public interface DefaultValueMetaData<T>:DefaultValueMetaData
    {
        new T DefaultValue { get; }
    }
}
