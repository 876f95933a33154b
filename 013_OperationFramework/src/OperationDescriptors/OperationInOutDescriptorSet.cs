/*
 * Holds the descriptors for an operation's inputs or outputs, typed per position, for one, two or
 * three entries. Each set offers the same entries by zero-based index and as a sequence in param1,
 * param2, param3 order. DescriptionWithFuncPairHelper casts sequence values positionally to its
 * I1, I2 and I3 types, so the order here must match the type parameter order there. Entries are
 * stored without checks.
 */
using System;
using System.Collections.Generic;

namespace OperationFramework.OperationDescriptors
{
    public sealed class OperationInOutDescriptorSet<T>: OperationInOutDescriptorSet
    {
        public readonly OperationInOutDescriptor<T> param1;
      


        public OperationInOutDescriptorSet(OperationInOutDescriptor<T> param1)
        {
            this.param1=param1;
            
        }

        
        /// <summary>
        /// Only index 0 exists; any other index throws IndexOutOfRangeException.
        /// </summary>
        public OperationInOutDescriptor this[int index]
        {
            get
            {
                if (index==0) return param1;
                else throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// An iterator, so it yields param1 lazily each time it is enumerated.
        /// </summary>
        public IEnumerable<OperationInOutDescriptor> InOutDescriptors()
        {
            yield return param1;

        }


    }

    public sealed class OperationInOutDescriptorSet<T1,T2> : OperationInOutDescriptorSet
    {

        public readonly OperationInOutDescriptor<T1> param1;
        public readonly OperationInOutDescriptor<T2> param2;


        public OperationInOutDescriptorSet(OperationInOutDescriptor<T1> param1, OperationInOutDescriptor<T2> param2)
        {
            this.param1=param1;
            this.param2=param2;

        }

        
        /// <summary>
        /// Zero-based: 0 gives param1, 1 gives param2, and 2 or a negative index throws.
        /// </summary>
        public OperationInOutDescriptor this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:return param1;
                    case 1:return param2;
                    
                    default:throw new IndexOutOfRangeException();
                }
            }
        }
  

        public IEnumerable<OperationInOutDescriptor> InOutDescriptors()
        {
            yield return param1;
            yield return param2;

        }


    }

    public sealed class OperationInOutDescriptorSet<T1,T2,T3> : OperationInOutDescriptorSet
    {

        public readonly OperationInOutDescriptor<T1> param1;
        public readonly OperationInOutDescriptor<T2> param2;
        public readonly OperationInOutDescriptor<T3> param3;


        public OperationInOutDescriptorSet(OperationInOutDescriptor<T1> param1, OperationInOutDescriptor<T2> param2, OperationInOutDescriptor<T3> param3)
        {
            this.param1=param1;
            this.param2=param2;
            this.param3=param3;

        }

        
        /// <summary>
        /// Indices 0 to 2 map to param1 through param3; anything else throws
        /// IndexOutOfRangeException.
        /// </summary>
        public OperationInOutDescriptor this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:return param1;
                    case 1:return param2;
                    case 2:return param3;
                    default:throw new IndexOutOfRangeException();
                }
            }
        }
  

        /// <summary>
        /// Yields the three entries in declaration order, the same order the indexer uses.
        /// </summary>
        public IEnumerable<OperationInOutDescriptor> InOutDescriptors()
        {
            yield return param1;
            yield return param2;
            yield return param3;

        }


    }
}
