/*
 * Imports kernel32 LoadLibrary with Unicode strings; on failure it returns IntPtr.Zero, and
 * because SetLastError is set, Marshal.GetLastWin32Error gives the failure code.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Milarex.Mdf.Licence
{
	[SuppressUnmanagedCodeSecurity]
	internal static class Win32NativeMethods
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern System.IntPtr LoadLibrary(string libFilename);
	}
}
