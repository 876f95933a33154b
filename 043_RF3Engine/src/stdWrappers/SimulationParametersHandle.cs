/*
 * Gives managed code the native SimulationParameters held through a holder block. Explicit
 * disposal goes to OnDispose and the finalizer path to OnFinalize. SimulationParameterWrapper
 * reaches max_dt through op_MemberSelection on every get and set, so no pointer is kept between
 * calls.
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
    
    /// <summary>Managed handle to a native RF3PathTracing::RB::SimulationParameters.</summary>
    public sealed partial class SimulationParametersHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the parameters object's address.
        /// </summary>
        private unsafe std.SimulationParametersHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3PathTracing.RB.SimulationParameters* op_MemberSelection() {
            RF3PathTracing.RB.SimulationParameters* ret = ((RF3PathTracing.RB.SimulationParameters*)*((long*)pPtr));
            // Keeps the handle reachable until the read finishes, so a finalizer cannot free the
            // holder first.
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
