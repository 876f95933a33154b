/*
 * Collects temporary objects made during marshaling in _clean_up_list and disposes them when the
 * context is disposed. Entries that do not implement IDisposable stay in the list but are never
 * acted on.
 */
namespace msclr.interop
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.ConstrainedExecution;
    
    /// <summary>RAII Managed Allocator</summary>
    internal class marshal_context : System.IDisposable
    {
        
        #region constructors
        /// <summary>Default constructor</summary>
        public marshal_context() {
        }
        #endregion
        
        #region private fields
        internal readonly System.Collections.Generic.LinkedList<object> _clean_up_list = new System.Collections.Generic.LinkedList<object>();
        #endregion
        
        #region private methods
        /// <summary>Deallocates temporary managed objects created by the marshaling process</summary>
        private void CleanUp() {
            // Walks the list from first to last node without clearing it, so disposing the context
            // twice disposes each entry twice. NativeBuffer and UnicodeStringMarshaller each guard
            // against a repeat release.
            foreach (object obj in _clean_up_list) {
                if ((obj is System.IDisposable)) {
                    ((System.IDisposable)(obj)).Dispose();
                }
            }
        }
        #endregion
        
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            
            // Only explicit disposal runs the cleanup; the false path leaves the list alone.
            if (disposing) {
                CleanUp();
            }
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        public class CleanUpScope {
            /// <summary>Default constructor</summary>
            public CleanUpScope() {
            }
        }
    }
}
