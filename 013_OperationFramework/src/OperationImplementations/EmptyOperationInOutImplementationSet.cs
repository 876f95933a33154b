/*
 * Represents an operation side with no inputs or outputs: enumeration yields nothing, the Try
 * lookup returns false with null, and the direct lookup always throws InvalidOperationException
 * because no descriptor can match.
 */
using System;
using System.Collections.Generic;
using OperationFramework.OperationDescriptors;

namespace OperationFramework.OperationImplementations
{
    public sealed class EmptyOperationInOutImplementationSet : OperationInOutImplementationSet
    {
        public OperationInOutImplementation GetInOutByDescriptor(OperationInOutDescriptor descriptor)
        {
            throw new InvalidOperationException();
        }

        public IEnumerable<OperationInOutImplementation> InOutImplementations()
        {
            yield break;
        }

        public bool TryGetInOutByDescriptor(OperationInOutDescriptor descriptor, out OperationInOutImplementation inOutImplementation)
        {
            inOutImplementation = null;
            return false;
        }
    }
}
