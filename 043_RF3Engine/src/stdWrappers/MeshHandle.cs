/*
 * Gives managed code the native RF3Mesh held through a holder block. Disposal goes to OnDispose
 * when explicit and to OnFinalize on the finalizer path. RF3MeshWrapper calls op_MemberSelection
 * on every use.
 */
namespace stdWrappers
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.ConstrainedExecution;
    
    /// <summary>Managed handle to a native RF3Mesh.</summary>
    public sealed partial class MeshHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the mesh's address.
        /// </summary>
        private unsafe std.MeshHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3Mesh* op_MemberSelection() {
            RF3Mesh* ret = ((RF3Mesh*)*((long*)pPtr));
            // Keeps the handle reachable until the address is read, so finalization cannot free
            // the holder partway.
            GC.KeepAlive(this);
            return ret;
        }
        #endregion
        
        [HandleProcessCorruptedStateExceptions()]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            
            if (disposing) {
                OnDispose();
            }
            else {
                OnFinalize();
            }
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
