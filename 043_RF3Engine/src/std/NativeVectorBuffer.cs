namespace std
{
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Security;
    
    /// <summary>
    /// Mirrors the native vector's 24-byte layout, opaque to managed code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=24)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    internal struct NativeVectorBuffer {
        private long alignment;
        
        #region operators
        /// <summary>Makes target, fresh memory, an empty vector (all zero) and copies the native vector source into it</summary>
        [System.Runtime.CompilerServices.SpecialName()]
        public unsafe static void CopyConstruct(NativeVectorBuffer* target, NativeVectorBuffer* source) {
            if ((target != null)) {
                *target = default(NativeVectorBuffer);
                Module1.AssignNativeVector(target, source);
            }
        }
        /// <summary>Destroys the native vector</summary>
        [System.Runtime.CompilerServices.SpecialName()]
        public unsafe static void Destruct(NativeVectorBuffer* vector) {
            Module1.DestroyNativeVector(vector);
        }
        #endregion
    }
}
