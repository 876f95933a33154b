/*
 * Declares kernel32 imports for the DLL search directory, module handles, library loading and
 * symbol lookup. It also provides a helper that turns a loaded module into its full file path by
 * growing a buffer until the name fits.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Milarex.Mdf.Core
{
    [SuppressUnmanagedCodeSecurity]
	internal static class Win32NativeMethods
	{
		[DllImport("kernel32.dll", EntryPoint = "SetDllDirectoryW", CharSet = CharSet.Unicode)]
		public static extern bool SetDllDirectory(string directory);

		[DllImport("kernel32.dll", EntryPoint="GetModuleHandle", CharSet=CharSet.Unicode, SetLastError=true)]
		public static extern IntPtr GetModuleHandle( string lpModuleName );

		[DllImport("kernel32.dll", EntryPoint="GetModuleFileName", CharSet=CharSet.Unicode, SetLastError=true)]
		public static extern uint GetModuleFileName( IntPtr hModule, IntPtr lpFilename, uint nSize );

		[DllImport("kernel32.dll", EntryPoint="LoadLibrary", CharSet=CharSet.Unicode, SetLastError=true)]
		public static extern IntPtr LoadLibrary(string libFilename);

		/// <summary>
		/// Without a CharSet, procedureName is marshaled as ANSI, which matches GetProcAddress
		/// because export names have only an ANSI form.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint="GetProcAddress")]
		public static extern IntPtr GetProcAddress( IntPtr hModule, string procedureName );

		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
		public static extern bool FreeLibrary(IntPtr hModule);

		[DllImport("kernel32.dll", EntryPoint = "GetLastError")]
		public static extern uint GetLastError();

		public static string GetPathOfLoadedModule(string moduleName)
		{
			return GetPathOfLoadedModule(GetModuleHandle(moduleName));
		}

		[SecurityCritical]
		public static unsafe string GetPathOfLoadedModule( IntPtr moduleHandle )
		{
			// A zero handle, such as one for a module name that is not loaded, returns null
			// without calling GetModuleFileName.
			if (moduleHandle != IntPtr.Zero)
			{
				// Initially assume a max buffer size: http://blogs.msdn.com/b/oldnewthing/archive/2003/11/24/55798.aspx
				uint characters = 511;
				char [] result;
				// The first buffer holds 512 chars. A return value equal to the buffer length
				// means the name was truncated, so the next buffer is made one longer than that
				// count.
				do
				{
					result = new char[characters+1];
					// fixed pins the array so GetModuleFileName can write into it; a return of
					// zero means the call failed, and null is returned.
					fixed (char* pathPtrOriginal = &result[0])
					{
						characters = GetModuleFileName(moduleHandle, (IntPtr) pathPtrOriginal, (uint)result.Length);
						if (characters == 0)
						{
							return null;
						}
					}
				} while (characters >= result.Length ); // If characters == result.Length then its been truncated, trying for increasingly larger buffers here.

				return new string( result, 0, (int) characters );
			}
			return null;
		}
	}
}
