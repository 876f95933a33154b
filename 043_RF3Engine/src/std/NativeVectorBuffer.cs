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
        /// <summary>Copies the native vector A_1 into A_0</summary>
        [System.Runtime.CompilerServices.SpecialName()]
        public unsafe static void CopyConstruct(NativeVectorBuffer* A_0, NativeVectorBuffer* A_1) {
            if ((A_0 != null)) {
                Module1.AssignNativeVector(A_0, A_1);
            }
        }
        /// <summary>Destroys the native vector</summary>
        [System.Runtime.CompilerServices.SpecialName()]
        public unsafe static void Destruct(NativeVectorBuffer* A_0) {
            Module1.DestroyNativeVector(A_0);
        }
        #endregion
    }
}
