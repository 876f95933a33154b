/*
 * Names a value type for display and reports the CLR type T as its default value type.
 */
using System;

namespace OperationFramework.OperationDescriptors
{
    public class OperationValueTypeDescriptorImpl<T> : OperationValueTypeDescriptor<T>
    {

        public OperationValueTypeDescriptorImpl(string valueTypeName)
        {
            ValueTypeName=valueTypeName;
        }

        public string ValueTypeName { get; }

        /// <summary>
        /// Always typeof(T), independent of the display name.
        /// </summary>
        public Type DefaultValueType => typeof(T);



    }
}
