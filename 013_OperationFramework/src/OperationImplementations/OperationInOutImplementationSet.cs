/*
 * Holds exactly one typed slot as a set: enumeration yields that single slot, and both lookups
 * compare the requested descriptor with the slot's own using ==. On a mismatch the direct lookup
 * throws InvalidOperationException, while the Try form sets null and reports false.
 */
using System;
using System.Collections.Generic;
using OperationFramework.OperationDescriptors;

namespace OperationFramework.OperationImplementations
{
    public sealed class OperationInOutImplementationSet<T1> : OperationInOutImplementationSet
    {
        public readonly OperationInOutImplementation<T1> param1;

        public OperationInOutImplementationSet(OperationInOutImplementation<T1> param1)
        {
            this.param1 = param1;
        }

        public IEnumerable<OperationInOutImplementation> InOutImplementations()
        {
            yield return param1;
        }

        public OperationInOutImplementation GetInOutByDescriptor(OperationInOutDescriptor descriptor)
        {
            if (param1.Descriptor != descriptor)
            {
                throw new InvalidOperationException();
            }
            return param1;
        }

        public bool TryGetInOutByDescriptor(OperationInOutDescriptor descriptor, out OperationInOutImplementation inOutImplementation)
        {
            inOutImplementation = (param1.Descriptor == descriptor) ? param1 : null;
            // On a match the out value's descriptor equals the argument and this returns true;
            // otherwise the out value is null and the null-conditional comparison decides.
            return inOutImplementation?.Descriptor == descriptor;
        }
    }

}
