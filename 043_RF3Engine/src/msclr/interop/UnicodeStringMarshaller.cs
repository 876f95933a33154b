/*
 * Copies a managed string into unmanaged UTF-16 memory and hands the native pointer back through
 * the caller's slot. Dispose frees that memory.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    
    /// <summary>Copies a managed string to a native wide string and frees it again</summary>
    internal class UnicodeStringMarshaller : context_node_base, System.IDisposable
    {
        #region private fields
        private IntPtr _ip;
        #endregion
        
        #region constructors
        public unsafe UnicodeStringMarshaller(char** _to_object, string _from_object) {
            // A null string gives IntPtr.Zero, so the caller receives a null pointer and
            // FreeString later has nothing to free.
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }
        #endregion
        
        #region private methods
        private void FreeString() {
            if (_ip != IntPtr.Zero) {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }
        #endregion
        
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            // Frees on both dispose paths, since the flag is not consulted.
            FreeString();
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
