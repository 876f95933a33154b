/*
 * Runtime interfaces for an operation instance: input and output sets whose entries are found by
 * their descriptors and hold values wrapped in Maybe. The entries raise ParameterChanged through
 * IChangeTracked, and PerformAction runs the operation with a CallContext.
 */
using CSharpFunctionalExtensions;
using OperationFramework.OperationDescriptors;
using System;
using System.Collections.Generic;

namespace OperationFramework.OperationImplementations
{
    public interface OperationInOutImplementation<T> : OperationInOutImplementation, IChangeTracked
    {
        new OperationInOutDescriptor<T> Descriptor { get; }
        /// <summary>
        /// Shadows the untyped Value with a typed Maybe&lt;T&gt;; Maybe can hold no value, so an
        /// entry does not need a value.
        /// </summary>
        new Maybe<T> Value { get; set; }
    }

    public interface OperationInOutImplementationSet
    {
        IEnumerable<OperationInOutImplementation> InOutImplementations();
        OperationInOutImplementation GetInOutByDescriptor(OperationInOutDescriptor descriptor);
        /// <summary>
        /// Non-throwing variant of GetInOutByDescriptor: it returns false when the set has no entry
        /// for the descriptor.
        /// </summary>
        bool TryGetInOutByDescriptor(OperationInOutDescriptor descriptor, out OperationInOutImplementation inOutImplementation);
    }
    public interface OperationInOutImplementation : IChangeTracked
    {
        OperationInOutDescriptor Descriptor { get; }
        /// <summary>
        /// Links an input or output back to the operation instance that owns it.
        /// </summary>
        OperationImplementation OwningImplementation { get; }
        Maybe<object> Value { get; set; }
    }
    public interface OperationImplementation
    {
        OperationDescriptor OperationDescription { get; }
        OperationInOutImplementationSet InputImplementation { get; }
        OperationInOutImplementationSet OutputImplementation { get; }
        void PerformAction(CallContext callContext);
    }
    public interface IChangeTracked
    {
        event Action ParameterChanged;
    }
}
