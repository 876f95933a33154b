/*
 * Interfaces that describe operations without running them: a name, input and output sets of named
 * values with a type description and metadata, and metadata items such as default values.
 * DescriptionWithFuncPairHelper pairs such a description with a function that takes the input
 * values and a CallContext and returns an object.
 */
using OperationFramework.MetaData;
using OperationFramework.OperationDescriptors;
using System;
using System.Collections.Generic;

namespace OperationFramework.MetaData
{
    public interface IMetaData
    {
        string DescriptionOfWhatTheMetaDataIs { get;  }
    }
    public interface DefaultValueMetaData : IMetaData
    {
        object DefaultValue { get;  }
    }
    public interface DefaultValueMetaData<T> : DefaultValueMetaData
    {
        /// <summary>
        /// Shadows the untyped DefaultValue with a typed one; code that holds only the base
        /// interface sees the object version.
        /// </summary>
        new T DefaultValue { get; }
    }
}
namespace OperationFramework.OperationDescriptors
{
    public interface DescriptionWithFuncPairHelper
    {
        OperationDescriptor operationDescrition { get; }
        /// <summary>
        /// Takes the operation's input values in sequence with the call context and returns the
        /// result as object.
        /// </summary>
        Func<IEnumerable<object>, CallContext, object> operationFunction { get;  }
    }
    public interface OperationDescriptor
    {
        string operationName { get; }
        OperationInOutDescriptorSet InputSet { get; }
        OperationInOutDescriptorSet OutputSet { get; }
    }
    public interface OperationInOutDescriptorSet
    {
        IEnumerable<OperationInOutDescriptor> InOutDescriptors();
        OperationInOutDescriptor this[int index] { get; }
    }
    public interface OperationInOutDescriptor
    {
        string Name { get; }
        OperationValueTypeDescriptor TypeDescription { get; }
        MetaDataSet MetaData { get; }
    }
    /// <summary>
    /// The out modifier makes this covariant, so a descriptor of a derived type can be used where
    /// one of a base type is expected.
    /// </summary>
    public interface OperationInOutDescriptor<out T> : OperationInOutDescriptor
    {
        new OperationValueTypeDescriptor<T> TypeDescription { get; }
    }
    public interface OperationValueTypeDescriptor
    {
        string ValueTypeName { get; }
        Type DefaultValueType { get; }
    }
}
