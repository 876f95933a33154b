/*
 * Names an operation and holds its typed input and output descriptor sets, while also exposing
 * them through the untyped OperationDescriptor interface for code that does not know their types.
 */
namespace OperationFramework.OperationDescriptors
{
    public sealed class OperationDescriptor<TInputSet,TOutputSet> : OperationDescriptor where TInputSet : OperationInOutDescriptorSet
   where TOutputSet : OperationInOutDescriptorSet
    {
        public OperationDescriptor(string name, TInputSet inputSet, TOutputSet outputSet)
        {
            operationName=name;
            this.InputSet=inputSet;
            this.OutputSet=outputSet;

        }
        public TInputSet InputSet { get; }
        public TOutputSet OutputSet { get; }
        public string operationName { get; }
        /// <summary>
        /// The explicit members return the same typed sets, upcast.
        /// </summary>
        OperationInOutDescriptorSet OperationDescriptor.InputSet=>InputSet;
        OperationInOutDescriptorSet OperationDescriptor.OutputSet=>OutputSet;
    }
}
