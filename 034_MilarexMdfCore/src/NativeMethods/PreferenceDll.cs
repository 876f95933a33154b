/*
 * Binds ten exports from mdf_preference.dll, loaded through the environment, to Cdecl delegates
 * exposed as read-only properties. A preference is addressed by a category index and an entry
 * index within that category. CategoryCount gives the category total, and GetCategoryEntryCount
 * gives the entry total for one category. The name, type and value calls all take the index pair.
 * IsBoolean returns a bool for each entry, and values move either through a Bool get/set pair or
 * through a Json pair that carries byte arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace Milarex.Mdf.Core.NativeMethods
{
	internal class PreferenceDll : NativeDll
	{
		private readonly PreferenceResetToDefaults preferenceResetToDefaults;
		private readonly PreferenceCategoryCount preferenceCategoryCount;
		private readonly PreferenceGetCategoryName preferenceGetCategoryName;
		private readonly PreferenceGetCategoryEntryCount preferenceGetCategoryEntryCount;
		private readonly PreferenceGetEntryName preferenceGetEntryName;
		private readonly PreferenceIsBoolean preferenceIsBoolean;
		private readonly PreferenceGetPreferenceBool preferenceGetPreferenceBool;
		private readonly PreferenceGetPreferenceJson preferenceGetPreferenceJson;
		private readonly PreferenceSetPreferenceBool preferenceSetPreferenceBool;
		private readonly PreferenceSetPreferenceJson preferenceSetPreferenceJson;

		internal PreferenceDll(MdfEnvironment environment)
			: base(environment.LoadDll("mdf_preference.dll"))
		{
			// Every export is looked up in the constructor, so each property returns the same
			// delegate for the lifetime of the object.
			preferenceResetToDefaults = Get<PreferenceResetToDefaults>("PreferenceResetToDefaults");
			preferenceCategoryCount = Get<PreferenceCategoryCount>("PreferenceCategoryCount");
			preferenceGetCategoryName = Get<PreferenceGetCategoryName>("PreferenceGetCategoryName");
			preferenceGetCategoryEntryCount = Get<PreferenceGetCategoryEntryCount>("PreferenceGetCategoryEntryCount");
			preferenceGetEntryName = Get<PreferenceGetEntryName>("PreferenceGetEntryName");
			preferenceIsBoolean = Get<PreferenceIsBoolean>("PreferenceIsBoolean");
			preferenceGetPreferenceBool = Get<PreferenceGetPreferenceBool>("PreferenceGetPreferenceBool");
			preferenceGetPreferenceJson = Get<PreferenceGetPreferenceJson>("PreferenceGetPreferenceJson");
			preferenceSetPreferenceBool = Get<PreferenceSetPreferenceBool>("PreferenceSetPreferenceBool");
			preferenceSetPreferenceJson = Get<PreferenceSetPreferenceJson>("PreferenceSetPreferenceJson");
		}

		internal PreferenceResetToDefaults ResetToDefaults
		{
			get { return preferenceResetToDefaults; }
		}

		internal PreferenceCategoryCount CategoryCount
		{
			get { return preferenceCategoryCount; }
		}

		internal PreferenceGetCategoryName GetCategoryName
		{
			get { return preferenceGetCategoryName; }
		}

		internal PreferenceGetCategoryEntryCount GetCategoryEntryCount
		{
			get { return preferenceGetCategoryEntryCount; }
		}

		internal PreferenceGetEntryName GetEntryName
		{
			get { return preferenceGetEntryName; }
		}

		internal PreferenceIsBoolean IsBoolean
		{
			get { return preferenceIsBoolean; }
		}

		internal PreferenceGetPreferenceBool GetPreferenceBool
		{
			get { return preferenceGetPreferenceBool; }
		}

		internal PreferenceGetPreferenceJson GetPreferenceJson
		{
			get { return preferenceGetPreferenceJson; }
		}

		internal PreferenceSetPreferenceBool SetPreferenceBool
		{
			get { return preferenceSetPreferenceBool; }
		}

		internal PreferenceSetPreferenceJson SetPreferenceJson
		{
			get { return preferenceSetPreferenceJson; }
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate uint PreferenceCategoryCount();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate uint PreferenceGetCategoryEntryCount(uint categoryIndex);

		/// <summary>
		/// The three buffer-filling delegates return nothing, so they report no required length:
		/// the caller picks the buffer and passes its size as a pointer-sized UIntPtr. A byte array
		/// is pinned for the duration of the call, so any bytes native code writes into it are
		/// visible afterwards.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void PreferenceGetCategoryName(
			uint categoryIndex,
			byte[] buffer,
			UIntPtr bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void PreferenceGetEntryName(
			uint categoryIndex,
			uint preferenceIndex,
			byte[] buffer,
			UIntPtr bufferSize);

		/// <summary>
		/// I1 marshals the result as a one-byte bool rather than the default four-byte Win32 BOOL.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal delegate bool PreferenceGetPreferenceBool(uint categoryIndex, uint preferenceIndex);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void PreferenceGetPreferenceJson(
			uint categoryIndex,
			uint preferenceIndex,
			byte[] buffer,
			UIntPtr bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal delegate bool PreferenceIsBoolean(uint categoryIndex, uint preferenceIndex);

		/// <summary>
		/// ResetToDefaults takes no arguments and returns nothing, so its effect can only be
		/// observed through later get calls.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void PreferenceResetToDefaults();

		/// <summary>
		/// newValue is also sent as a single byte, so native code receives 1 or 0.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void PreferenceSetPreferenceBool(
			uint categoryIndex,
			uint preferenceIndex,
			[MarshalAs(UnmanagedType.I1)] bool newValue);

		/// <summary>
		/// Unlike the getters, this delegate takes no size, so native code receives only a pointer
		/// to newValue and no length for it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void PreferenceSetPreferenceJson(
			uint categoryIndex,
			uint preferenceIndex,
			byte[] newValue);
	}
}
