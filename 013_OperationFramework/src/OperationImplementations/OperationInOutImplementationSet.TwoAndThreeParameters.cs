/*
 * Holds the typed implementations of an operation's inputs or outputs for two or three entries and
 * finds one by its descriptor. Matching compares descriptors by reference, because == on an
 * interface-typed value uses reference equality. The lookup checks param1 first, so if two entries
 * share one descriptor, the earlier one is returned. GetInOutByDescriptor throws when nothing
 * matches, while TryGetInOutByDescriptor reports absence instead, so callers choose based on
 * whether a miss is expected.
 */
using OperationFramework.OperationDescriptors;
using System;
using System.Collections.Generic;

namespace OperationFramework.OperationImplementations
{
    public sealed class OperationInOutImplementationSet<T1,T2> : OperationInOutImplementationSet
    {

        public readonly OperationInOutImplementation<T1> param1;
        public readonly OperationInOutImplementation<T2> param2;


        public OperationInOutImplementationSet(OperationInOutImplementation<T1> param1, OperationInOutImplementation<T2> param2)
        {
            this.param1=param1;
            this.param2=param2;

        }
        


        /// <summary>
        /// Yields the entries lazily in param1, param2 order on each enumeration.
        /// </summary>
        public IEnumerable<OperationInOutImplementation> InOutImplementations()
        {
            yield return param1;
            yield return param2;

        }

        /// <summary>
        /// Throws InvalidOperationException when the descriptor belongs to neither entry, for
        /// example a descriptor from another operation.
        /// </summary>
        public OperationInOutImplementation GetInOutByDescriptor(OperationInOutDescriptor descriptor)
        {
            if (param1.Descriptor == descriptor) return param1;
            if (param2.Descriptor == descriptor) return param2;
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The result comes from comparing the chosen entry's Descriptor with the argument again,
        /// and the out value is null when no entry matched.
        /// </summary>
        public bool TryGetInOutByDescriptor(OperationInOutDescriptor descriptor, out OperationInOutImplementation inOutImplementation)
        {
            if (param1.Descriptor == descriptor) inOutImplementation=param1;
            else if (param2.Descriptor == descriptor) inOutImplementation=param2;
            else inOutImplementation=null;
            return inOutImplementation?.Descriptor == descriptor;
        }
    }

    public sealed class OperationInOutImplementationSet<T1,T2,T3> : OperationInOutImplementationSet
    {

        public readonly OperationInOutImplementation<T1> param1;
        public readonly OperationInOutImplementation<T2> param2;
        public readonly OperationInOutImplementation<T3> param3;


        public OperationInOutImplementationSet(OperationInOutImplementation<T1> param1, OperationInOutImplementation<T2> param2, OperationInOutImplementation<T3> param3)
        {
            this.param1=param1;
            this.param2=param2;
            this.param3=param3;

        }
        


        public IEnumerable<OperationInOutImplementation> InOutImplementations()
        {
            yield return param1;
            yield return param2;
            yield return param3;

        }

        /// <summary>
        /// The three-entry version follows the same order, so param1 wins over param2 and param3
        /// when descriptors repeat.
        /// </summary>
        public OperationInOutImplementation GetInOutByDescriptor(OperationInOutDescriptor descriptor)
        {
            if (param1.Descriptor == descriptor) return param1;
            if (param2.Descriptor == descriptor) return param2;
            if (param3.Descriptor == descriptor) return param3;
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Same rules as the two-entry version, with param3 checked last.
        /// </summary>
        public bool TryGetInOutByDescriptor(OperationInOutDescriptor descriptor, out OperationInOutImplementation inOutImplementation)
        {
            if (param1.Descriptor == descriptor) inOutImplementation=param1;
            else if (param2.Descriptor == descriptor) inOutImplementation=param2;
            else if (param3.Descriptor == descriptor) inOutImplementation=param3;
            else inOutImplementation=null;
            return inOutImplementation?.Descriptor == descriptor;
        }
    }
}
