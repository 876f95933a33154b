namespace OperationFramework.OperationDescriptors
{
    /// <summary>
    /// Typed form of OperationValueTypeDescriptor; covariant in T like OperationInOutDescriptor of T.
    /// </summary>
    public interface OperationValueTypeDescriptor<out T> : OperationValueTypeDescriptor
    {
    }
}
