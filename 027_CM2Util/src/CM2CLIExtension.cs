/*
 * Runs a mesher so that any failure, including an access violation raised in native code, comes
 * back as false instead of an exception.
 */
using System;
using System.Runtime.ExceptionServices;

using CM2Interop;

namespace CM2Util
{
    public static class CM2CLIExtension
    {
        /// <summary>
        /// 對 ICM2Mesher.Run() 進行包含 native 層 .NET 層的 Exception handling
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static bool RunSafe(this ICM2Mesher m)
        {
            // A null mesher counts as a failed run.
            if (m == null)
                return false;
            try
            {
                m.Run();
                return true;
            }
            catch (AccessViolationException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
