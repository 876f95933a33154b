/*
 * Exposes the exported functions of mdf_translation.dll to managed code as typed delegates. The
 * constructor hands the library loaded by the environment to the NativeDll base, passes each
 * export's name to Get<T>, and stores the resulting delegate in a readonly field that a matching
 * getter property returns. Native objects cross the boundary as opaque IntPtr handles and strings
 * as byte arrays, so callers handle encoding and lifetimes themselves. Every delegate is declared
 * with the cdecl calling convention.
 */
using System;
using System.Runtime.InteropServices;

using MarshalAsAttribute = System.Runtime.InteropServices.MarshalAsAttribute;
using UnmanagedType = System.Runtime.InteropServices.UnmanagedType;

namespace Milarex.Mdf.Core.NativeMethods
{
  /// <summary>
  /// The wrapper for the native translation API.
  /// </summary>
  internal class TranslationDll : NativeDll
  {
    //  Create/Destroy translation text.
    internal TranslationDll.TranslationNewEmptyText NewEmptyText
    {
      get { return translationNewEmptyText; }
    }
    internal TranslationDll.TranslationNewText NewText
    {
      get { return translationNewText; }
    }
    internal TranslationDll.TranslationFromSerialisedString FromSerialisedString
    {
      get { return translationFromSerialisedString; }
    }
    internal TranslationDll.TranslationFreeText FreeText
    {
      get { return translationFreeText; }
    }
    internal TranslationDll.TranslationIsEmpty IsEmpty
    {
      get { return translationIsEmpty; }
    }

    //  Text comparison
    internal TranslationDll.TranslationTextEqual TextEqual
    {
      get { return translationTextEqual; }
    }

    //  Translation
    internal TranslationDll.TranslationTranslate Translate
    {
      get { return translationTranslate; }
    }
    internal TranslationDll.TranslationTranslateWithContext TranslateWithContext
    {
      get { return translationTranslateWithContext; }
    }
    internal TranslationDll.TranslationTranslateInEnglish TranslateInEnglish
    {
      get { return translationTranslateInEnglish; }
    }

    //  Create/Destroy translation contexts
    internal TranslationDll.TranslationNewMenuContext NewMenuContext
    {
      get { return translationNewMenuContext; }
    }
    internal TranslationDll.TranslationFreeContext FreeContext
    {
      get { return translationFreeContext; }
    }

    //  Add arguments
    internal TranslationDll.TranslationAddArgumentString AddArgumentString
    {
      get { return translationAddArgumentString; }
    }
    internal TranslationDll.TranslationAddArgumentText AddArgumentText
    {
      get { return translationAddArgumentText; }
    }
    internal TranslationDll.TranslationAddArgumentFloat AddArgumentFloat
    {
      get { return translationAddArgumentFloat; }
    }
    internal TranslationDll.TranslationAddArgumentDouble AddArgumentDouble
    {
      get { return translationAddArgumentDouble; }
    }

    internal TranslationDll.TranslationSetPrimaryLanguageIdentifier SetPrimaryLanguageIdentifier
    {
      get { return translationSetPrimaryLanguageIdentifier; }
    }

    internal TranslationDll.TranslationSetSecondaryLanguageIdentifier SetSecondaryLanguageIdentifier
    {
      get { return translationSetSecondaryLanguageIdentifier; }
    }

    internal TranslationSetCallbacks SetCallbacks
    {
      get { return translationSetCallbacks; }
    }

    /// <summary>
    /// LoadDll runs while the base constructor's arguments are being evaluated, so the library is
    /// loaded before any export lookup below. All eighteen lookups happen here rather than on first
    /// use, so each property hands back the delegate fixed at construction.
    /// </summary>
    internal TranslationDll(MdfEnvironment environment)
        : base(environment.LoadDll("mdf_translation.dll"))
    {
      // The string argument must match the exported symbol name exactly. The type argument
      // supplies the signature used for every call, so a delegate declaration that disagrees with
      // the native prototype still compiles and only goes wrong when it is invoked.
      translationNewEmptyText = Get<TranslationNewEmptyText>("TranslationNewEmptyText");
      translationNewText = Get<TranslationNewText>("TranslationNewText");
      translationFromSerialisedString = Get<TranslationFromSerialisedString>("TranslationFromSerialisedString");
      translationFreeText = Get<TranslationFreeText>("TranslationFreeText");
      translationIsEmpty = Get<TranslationIsEmpty>("TranslationIsEmpty");
      translationTextEqual = Get<TranslationTextEqual>("TranslationTextEqual");
      translationTranslate = Get<TranslationTranslate>("TranslationTranslate");
      translationTranslateWithContext = Get<TranslationTranslateWithContext>("TranslationTranslateWithContext");
      translationTranslateInEnglish = Get<TranslationTranslateInEnglish>("TranslationTranslateInEnglish");
      translationNewMenuContext = Get<TranslationNewMenuContext>("TranslationNewMenuContext");
      translationFreeContext = Get<TranslationFreeContext>("TranslationFreeContext");
      translationAddArgumentString = Get<TranslationAddArgumentString>("TranslationAddArgumentString");
      translationAddArgumentText = Get<TranslationAddArgumentText>("TranslationAddArgumentText");
      translationAddArgumentFloat = Get<TranslationAddArgumentFloat>("TranslationAddArgumentFloat");
      translationAddArgumentDouble = Get<TranslationAddArgumentDouble>("TranslationAddArgumentDouble");
      translationSetPrimaryLanguageIdentifier = Get<TranslationSetPrimaryLanguageIdentifier>("TranslationSetPrimaryLanguageIdentifier");
      translationSetSecondaryLanguageIdentifier = Get<TranslationSetSecondaryLanguageIdentifier>("TranslationSetSecondaryLanguageIdentifier");
      translationSetCallbacks = Get<TranslationSetCallbacks>("TranslationSetCallbacks");
    }

    /// <summary>
    /// Without MarshalAs, a bool return is read as a four-byte Win32 BOOL. I1 reads a single byte
    /// instead, which matches a one-byte C/C++ bool. A mismatch here would make the result depend
    /// on whatever sits in the upper three bytes of the return register.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    internal delegate bool TranslationIsEmpty(IntPtr text);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    internal delegate bool TranslationTextEqual(IntPtr a, IntPtr b);

    /// <summary>
    /// Cdecl means the caller cleans the stack after the call. This must match how the native
    /// function was compiled, or 32-bit processes corrupt the stack on return.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationFreeContext(IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationFreeText(IntPtr text);

    /// <summary>
    /// A byte[] argument reaches native code as a pointer to its first element and is pinned only
    /// for the duration of the call. The marshaller adds no length and no terminator, so the array
    /// must already carry whatever end marker the native side reads up to.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TranslationFromSerialisedString(byte[] serialisedString);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationAddArgumentDouble(IntPtr text, double value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationAddArgumentFloat(IntPtr text, float value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationAddArgumentString(IntPtr text, byte[] @string);

    /// <summary>
    /// Unlike AddArgumentString, this takes an existing native text handle as the argument value
    /// instead of raw bytes. The @ prefix only lets the keyword serve as a parameter name.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationAddArgumentText(IntPtr text, IntPtr @string);

    //  Create a new translation object, it is empty until it is populated.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TranslationNewEmptyText();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TranslationNewMenuContext();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr TranslationNewText(byte[] textTemplate);

    /// <summary>
    /// The buffer and maxLength are marshalled independently and nothing ties them together.
    /// maxLength must not exceed the array's length; for example, a 256-byte array is passed with
    /// maxLength 256.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate uint TranslationTranslate(IntPtr text, byte[] @string, uint maxLength);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate uint TranslationTranslateInEnglish(IntPtr text, byte[] @string, uint maxLength);

    /// <summary>
    /// The context handle comes before the output buffer, and this parameter order must match the
    /// native prototype because handles are not type-checked across the boundary.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate uint TranslationTranslateWithContext(IntPtr text, IntPtr context, byte[] @string, uint maxLength);

    /// <summary>
    /// The argument is a raw function pointer. If it is produced from a managed delegate, that
    /// delegate must stay referenced for as long as native code may call it, or the garbage
    /// collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationSetCallbacks(IntPtr pluginPropertyCallback);

    /// <summary>
    /// Unlike most of the calls above, this one and its secondary counterpart take no text or
    /// context handle, only the identifier bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationSetPrimaryLanguageIdentifier(byte[] languageIdentifier);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void TranslationSetSecondaryLanguageIdentifier(byte[] languageIdentifier);

    /// <summary>
    /// These fields are readonly and assigned only in the constructor, so the delegates cannot be
    /// swapped after the object is built. The handles returned through them are plain IntPtr
    /// values, and nothing in this class releases them.
    /// </summary>
    private readonly TranslationNewEmptyText translationNewEmptyText;
    private readonly TranslationNewText translationNewText;
    private readonly TranslationFromSerialisedString translationFromSerialisedString;
    private readonly TranslationFreeText translationFreeText;
    private readonly TranslationIsEmpty translationIsEmpty;
    private readonly TranslationTextEqual translationTextEqual;
    private readonly TranslationTranslate translationTranslate;
    private readonly TranslationTranslateWithContext translationTranslateWithContext;
    private readonly TranslationTranslateInEnglish translationTranslateInEnglish;
    private readonly TranslationNewMenuContext translationNewMenuContext;
    private readonly TranslationFreeContext translationFreeContext;
    private readonly TranslationAddArgumentString translationAddArgumentString;
    private readonly TranslationAddArgumentText translationAddArgumentText;
    private readonly TranslationAddArgumentFloat translationAddArgumentFloat;
    private readonly TranslationAddArgumentDouble translationAddArgumentDouble;
    private readonly TranslationSetPrimaryLanguageIdentifier translationSetPrimaryLanguageIdentifier;
    private readonly TranslationSetSecondaryLanguageIdentifier translationSetSecondaryLanguageIdentifier;
    private readonly TranslationSetCallbacks translationSetCallbacks;
  }
}
