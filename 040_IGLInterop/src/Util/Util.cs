/*
 * Declares an empty Util class with only a parameterless constructor.
 */
#pragma warning disable 1591

namespace Util
{
    using System.Runtime;
    using System.Runtime.CompilerServices;
    
    public class Util
    {
        public Util()
        {
        }
    }
}

#pragma warning restore 1591
