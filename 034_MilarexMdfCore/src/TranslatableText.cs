using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Milarex.Mdf.Core
{
	public class TranslatableText : IEquatable<TranslatableText>
	{
		/// <summary>
		/// Function to fetch an ASCII string from a executable.
		/// </summary>
		/// <param name="pluginPropertyPath">Pointer to the the plugin-property path, so can search all plugins.</param>
		/// <param name="stringBuffer">May be null, if it is null then return value is the required length not including the null.</param>
		/// <param name="maxLength">May be 0.</param>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate uint PluginPropertyQueryCallback(IntPtr pluginPropertyPath, IntPtr stringBuffer, uint maxLength);

		/// <summary>
		/// The template goes to native code as null-terminated UTF-8, and a zero handle from the
		/// allocator reaches the throwing constructor below.
		/// </summary>
		public TranslatableText(string textTemplate) : this(NativeDlls.Translation.NewText(Helpers.ToNullTerminatedUtf8(textTemplate)))
		{
		}

		/// <summary>
		/// Takes ownership of the handle, and the finalizer frees it, so the same handle must not
		/// be wrapped twice or freed elsewhere.
		/// </summary>
		public TranslatableText(IntPtr nativeHandle)
		{
			NativeHandle = nativeHandle;

			// A zero handle is treated as a failed native allocation and reported as out of
			// memory.
			if (NativeHandle == IntPtr.Zero)
			{
				throw new OutOfMemoryException();
			}
		}

		/// <summary>
		/// Native memory is released only here, when the object is finalised; there is no Dispose,
		/// so release timing is up to the garbage collector.
		/// </summary>
		~TranslatableText()
		{
			if (NativeHandle != IntPtr.Zero)
			{
				NativeDlls.Translation.FreeText(NativeHandle);
			}
		}

		/// <summary>
		/// Every read allocates a new native text, so two reads give distinct objects that compare
		/// equal through Equals but are not the same reference.
		/// </summary>
		public static TranslatableText Empty
		{
			get { return new TranslatableText(NativeDlls.Translation.NewEmptyText()); }
		}

		public IntPtr NativeHandle { get; private set; }

		public bool IsEmpty
		{
			get
			{
				// A zero handle counts as empty without calling into native code.
				if (NativeHandle == IntPtr.Zero)
				{
					return true;
				}

				return NativeDlls.Translation.IsEmpty(NativeHandle);
			}
		}

		public static bool IsNullOrEmpty(TranslatableText text)
		{
			return text == null || text.IsEmpty;
		}

		public static TranslatableText FromSerialisedString(string serialisedString)
		{
			// Null and "" both give an empty text rather than going to the native parser.
			if (string.IsNullOrEmpty(serialisedString))
			{
				return Empty;
			}

			return new TranslatableText(NativeDlls.Translation.FromSerialisedString(Helpers.ToNullTerminatedUtf8(serialisedString)));
		}

		private static PluginPropertyQueryCallback s_propertyQueryCallback;

		/// <summary>
		/// Set global callbacks. We don't allow removing them, and will throw an exception if set more than once.
		/// </summary>
		/// <param name="propertyQueryCallback">Callback used to look up plugin property values for translatable strings.</param>
		public static void SetCallbacks(PluginPropertyQueryCallback propertyQueryCallback)
		{
			// Only the function pointer is handed to native code, so the delegate is held in a
			// static field to keep it alive for as long as native code may call it.
			s_propertyQueryCallback = propertyQueryCallback;
			NativeDlls.Translation.SetCallbacks(Marshal.GetFunctionPointerForDelegate(s_propertyQueryCallback));
		}

		/// <summary>
		/// Sets the user's first locale. This locale is used for translations
		/// by default unless preference (see preferences.h) is changed.
		/// </summary>
		/// <param name="languageCode">ISO 639-2/T code</param>
		public static void SetPrimaryLanguage(string languageCode)
		{
			NativeDlls.Translation.SetPrimaryLanguageIdentifier(Helpers.ToNullTerminatedUtf8(languageCode));
		}

		/// <summary>
		/// Sets an additional locale. This locale is used for translations
		/// when a translated string does not exist in the primary language.
		/// </summary>
		/// <param name="languageCode">ISO 639-2/T code</param>
		public static void SetSecondaryLanguage(string languageCode)
		{
			NativeDlls.Translation.SetSecondaryLanguageIdentifier(Helpers.ToNullTerminatedUtf8(languageCode));
		}

		/// <summary>
		/// Translates the text from English or another language into the
		/// user's chosen language. If the translation fails, the original
		/// English is returned.
		/// </summary>
		/// <returns>The translated text string.</returns>
		public string Translate()
		{
			// Starts at 256 bytes. If the native call reports a larger length, the buffer is
			// regrown to exactly that size and the call is repeated. For example, a result of 300
			// bytes takes two calls.
			byte[] buffer = new byte[256];

			while (true)
			{
				uint requiredLength = NativeDlls.Translation.Translate(NativeHandle, buffer, (uint) buffer.Length);

				// The returned length excludes the terminating null, so a result exactly as long
				// as the buffer is accepted and decoded without the terminator.
				if (requiredLength <= buffer.Length) // Should never be less than as doesn't return the required length to include the null byte at the end.
				{
					return Encoding.UTF8.GetString(buffer, 0, (int) requiredLength);
				}

				// Expand the buffer and try again.
				buffer = new byte[requiredLength];
			}
		}

		public string Translate(TranslationContext context)
		{
			// Same grow-and-retry scheme as Translate(), with the context's handle passed as well;
			// context must not be null.
			byte[] buffer = new byte[256];

			while (true)
			{
				uint requiredLength = NativeDlls.Translation.TranslateWithContext(NativeHandle, context.NativeHandle, buffer, (uint) buffer.Length);

				if (requiredLength <= buffer.Length) // Should never be less than as doesn't return the required length to include the null byte at the end.
				{
					return Encoding.UTF8.GetString(buffer, 0, (int) requiredLength);
				}

				// Expand the buffer and try again.
				buffer = new byte[requiredLength];
			}
		}

		/// <summary>
		/// Return the A, where A is in English, for doing things like serialising.
		/// </summary>
		public override string ToString()
		{
			// Same grow-and-retry scheme as Translate(), but the English text is always requested,
			// so the result can be used for serialising.
			byte[] buffer = new byte[256];

			while (true)
			{
				uint requiredLength = NativeDlls.Translation.TranslateInEnglish(NativeHandle, buffer, (uint)buffer.Length);

				if (requiredLength <= buffer.Length) // Should never be less than as doesn't return the required length to include the null byte at the end.
				{
					return Encoding.UTF8.GetString(buffer, 0, (int) requiredLength);
				}
				else
				{
					// Expand the buffer and try again.
					buffer = new byte[requiredLength];
				}
			}
		}

		/// <summary>
		/// Add an argument.
		/// </summary>
		/// <param name="value">Any object (cannot be null)</param>
		public void AddArgument(string value)
		{
			NativeDlls.Translation.AddArgumentString(NativeHandle, Helpers.ToNullTerminatedUtf8(value));
		}

		/// <summary>
		/// Add an argument.
		/// </summary>
		/// <param name="value">Any object (cannot be null)</param>
		public void AddArgument(TranslatableText value)
		{
			// Only the native handle is passed, so value must not be null.
			NativeDlls.Translation.AddArgumentText(NativeHandle, value.NativeHandle);
		}

		/// <summary>
		/// Add an argument.
		/// </summary>
		/// <param name="value">A floating point number.</param>
		public void AddArgument(float value)
		{
			NativeDlls.Translation.AddArgumentFloat(NativeHandle, value);
		}

		/// <summary>
		/// Add an argument.
		/// </summary>
		/// <param name="value">A floating point number.</param>
		public void AddArgument(double value)
		{
			NativeDlls.Translation.AddArgumentDouble(NativeHandle, value);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TranslatableText);
		}

		public bool Equals(TranslatableText other)
		{
			// Equality is decided by native code comparing the two handles; a null argument is
			// never equal.
			return other != null && NativeDlls.Translation.TextEqual(NativeHandle, other.NativeHandle);
		}
	}
}
