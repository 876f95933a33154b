/*
 * Reserves 560 bytes of native layout without exposing any fields. CopyFrom assigns one native
 * instance to another through Module1.AssignMaterialStats.
 */
namespace RF3PathSlopeMaterial
{
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Security;
    
    [StructLayout(LayoutKind.Sequential, Size=560)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.CompilerServices.UnsafeValueType()]
    public struct RF3MaterialStats {
        private long alignment;
        
        #region operators
        /// <summary>Native type operator=(RF3MaterialStats)</summary>
        [System.Runtime.CompilerServices.SpecialName()]
        public unsafe static void CopyFrom(RF3MaterialStats* target, RF3MaterialStats* source) {
            // A null target makes the copy a no-op; the source pointer is passed through without a
            // check.
            if ((target != null)) {
                Module1.AssignMaterialStats(target, source);
            }
        }
        #endregion
    }
}
