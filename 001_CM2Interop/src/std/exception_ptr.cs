/*
 * Fixed-size opaque value whose copying and destruction are both handed to Module1 helpers through
 * raw pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace std {
	/// <summary>
	/// Size fixes the struct at 16 bytes, although only one 8-byte field is declared.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size=16)]
	[NativeCppClass()]
	internal struct exception_ptr {
		private long _storage;
		[SpecialName()]
		public static unsafe void CopyConstruct(exception_ptr* target, exception_ptr* source) {
			Module1.__ExceptionPtrCopy(target, source);
		}
		[SpecialName()]
		public static unsafe void Destroy(exception_ptr* target) {
			Module1.__ExceptionPtrDestroy(target);
		}
	}
}
