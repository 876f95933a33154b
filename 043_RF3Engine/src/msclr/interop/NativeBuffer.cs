/*
 * Owns a native buffer pointer and releases it through Module1.ReleaseHandle when disposed,
 * whether explicitly or on the other dispose path.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    
    /// <summary>Releases a native buffer created by the marshaling process</summary>
    internal class NativeBuffer : context_node_base, System.IDisposable
    {
        #region private fields
        private unsafe sbyte* _ptr;
        #endregion
        
        #region private methods
        private unsafe void ReleaseBuffer() {
            Module1.ReleaseHandle((void*)_ptr);
            GC.KeepAlive(this);
        }
        #endregion
        
        [HandleProcessCorruptedStateExceptions()]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            
            if (disposing) {
                if (_ptr != null) {
                    Module1.ReleaseHandle((void*)_ptr);
                    // Clearing the pointer makes a second explicit Dispose skip the release
                    // instead of releasing the same buffer again.
                    _ptr = null;
                }
                GC.KeepAlive(this);
            }
            else {
                // This path calls ReleaseBuffer, which passes _ptr on without the null check and
                // leaves the field unchanged.
                ReleaseBuffer();
            }
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
