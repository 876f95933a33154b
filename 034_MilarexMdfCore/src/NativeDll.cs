/*
 * Wraps a loaded native module handle and frees it on Dispose. Subclasses use Get to bind exported
 * functions, by name, to delegate types.
 */
using System;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using static Milarex.Mdf.Core.Helpers;

namespace Milarex.Mdf.Core
{
    public class NativeDll : IDisposable
    {
        private readonly IntPtr dll;
        public NativeDll(IntPtr loadedDll)
        {
            dll = loadedDll;
            // A zero handle means the load failed, and the error code reported is whatever
            // GetLastError holds at this point.
            if(dll == IntPtr.Zero)
            {
                var error = Win32NativeMethods.GetLastError();
                throw new DllNotFoundException($"Failed to load DLL error code {error}");
            }
        }

        public string Path => Win32NativeMethods.GetPathOfLoadedModule(dll);

        public void Dispose()
        {
            if (dll != IntPtr.Zero)
            {
                Win32NativeMethods.FreeLibrary(dll);
            }

        }

        protected TDelegate Get<TDelegate>(string procedureName)
        {
            var procedure = Win32NativeMethods.GetProcAddress(dll, procedureName);
            // A missing export does not throw. The active environment's handler, if set, receives
            // the module path and the procedure name, and the caller gets default, which is null
            // for a delegate type.
            if (procedure == IntPtr.Zero)
            {
                MdfEnvironment.ActiveEnvironment?.DllProcedureNotFoundHandler?.Invoke(Path, procedureName);
                return default;
            }
            else
            {
                return (TDelegate)(object)Marshal.GetDelegateForFunctionPointer(procedure, typeof(TDelegate));
            }
        }
    }
}
