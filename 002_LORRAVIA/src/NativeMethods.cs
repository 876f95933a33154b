using System;
using System.Runtime.InteropServices;

namespace LORRAVIA
{
    /// <summary>
    /// Native Methods (interop to D.L.L. applications)
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Loads a D.L.L. application and returns its handle
        /// </summary>
        /// <param name="dllToLoad"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Gets the process value for the address of the specified procedure.
        /// </summary>
        /// <param name="hModule"></param>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Frees an application module from memory.
        /// </summary>
        /// <param name="hModule"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Generates a delegate for the function address
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dllHandle"></param>
        /// <param name="functionName"></param>
        /// <returns>delegate for the function if it is found, otherwise null</returns>
        public static T getDelegateForFunction<T>(IntPtr dllHandle, string functionName) where T : class
        {
            // Returns null when the export is missing; the cast also yields null if T is not the
            // delegate type that was marshalled.
            T retVal = default(T);
            IntPtr procedureHandle = GetProcAddress(dllHandle, functionName);
            // GetProcAddress returns zero for a missing export or an invalid handle, and
            // GetDelegateForFunctionPointer is never called with a zero pointer.
            if (procedureHandle != IntPtr.Zero) {
                retVal =
                        Marshal.GetDelegateForFunctionPointer(procedureHandle, typeof(T))
                        as T; ;
            }

            return retVal;
        }
    }
}
