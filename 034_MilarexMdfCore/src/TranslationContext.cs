/*
 * Owns a native translation context handle and releases it through FreeContext in the finalizer;
 * TranslatableText.Translate passes its NativeHandle to native code.
 */
using System;

namespace Milarex.Mdf.Core
{
	public class TranslationContext
	{
		public TranslationContext(IntPtr nativeHandle)
		{
			NativeHandle = nativeHandle;
		}
		~TranslationContext()
		{
			if (NativeHandle != IntPtr.Zero)
			{
				NativeDlls.Translation.FreeContext(NativeHandle);
			}
		}
		internal IntPtr NativeHandle { get; private set; }
		public static TranslationContext NewMenuContext()
		{
			return new TranslationContext(NativeDlls.Translation.NewMenuContext());
		}
	}
}
