/*
 * Gives managed code the native RigidBody reached through a BwObject holder. Explicit disposal
 * goes to OnDispose and the finalizer path to OnFinalize. RigidBodyWrapper reads and writes mass
 * through op_MemberSelection on each access.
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
    
    /// <summary>Managed handle to a native RF3PathTracing::RB::RigidBody.</summary>
    public sealed partial class RigidBodyHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the rigid body's address.
        /// </summary>
        private unsafe std.BwObject* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3PathTracing.RB.RigidBody* op_MemberSelection() {
            RF3PathTracing.RB.RigidBody* ret = ((RF3PathTracing.RB.RigidBody*)*((long*)pPtr));
            // Prevents the handle from being collected, and its holder released, before the
            // address is read.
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
