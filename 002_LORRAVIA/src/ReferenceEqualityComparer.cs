/*
 * Treats two objects as equal only when they are the same instance, since == on object operands
 * compares references; hashes come from each object's own GetHashCode, with 0 for null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class ReferenceEqualityComparer : EqualityComparer<Object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }
        public override int GetHashCode(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return obj.GetHashCode();
        }
    }
}
