/*
 * Static wrappers over the native preference store, where each entry is addressed by a category
 * index and an index within that category. Callers enumerate with CategoryCount and
 * GetCategoryEntryCount and read names. Values are read or written either as a bool or as JSON
 * text. Every call goes through NativeDlls.Preference, whose first use also loads the viewer-mode
 * DLL.
 */
using System;
using Milarex.Mdf.Core.NativeMethods;
using static Milarex.Mdf.Core.Helpers;

namespace Milarex.Mdf.Core
{
	public class Preferences
    {
        public static void ResetToDefaults()
        {
            NativeDlls.Preference.ResetToDefaults.Invoke();
        }

        public static uint CategoryCount()
        {
            return NativeDlls.Preference.CategoryCount.Invoke();
        }

        public static uint GetCategoryEntryCount(uint categoryIndex)
        {
            return NativeDlls.Preference.GetCategoryEntryCount.Invoke(categoryIndex);
        }

        public static string GetCategoryName(uint categoryIndex)
        {
            // Names come back in a fixed 128-byte buffer. The native return value is not read, and
            // the text is decoded up to the first zero byte, or across all 128 bytes if there is
            // none.
            byte[] nameBuffer = new byte[128];
            NativeDlls.Preference.GetCategoryName.Invoke(categoryIndex, nameBuffer, (UIntPtr)nameBuffer.LongLength);
            return NullTerminatedUtf8ToString(nameBuffer);
        }

        public static string GetEntryName(uint categoryIndex, uint preferenceIndex)
        {
            byte[] nameBuffer = new byte[128];
            NativeDlls.Preference.GetEntryName.Invoke(categoryIndex, preferenceIndex, nameBuffer, (UIntPtr)nameBuffer.LongLength);
            return NullTerminatedUtf8ToString(nameBuffer);
        }

        public static bool IsBoolean(uint categoryIndex, uint preferenceIndex)
        {
            return NativeDlls.Preference.IsBoolean.Invoke(categoryIndex, preferenceIndex);
        }

        public static bool GetBool(uint categoryIndex, uint preferenceIndex)
        {
            return NativeDlls.Preference.GetPreferenceBool.Invoke(categoryIndex, preferenceIndex);
        }

        public static string GetJson(uint categoryIndex, uint preferenceIndex)
        {
            // JSON text uses a fixed 1024-byte buffer and is decoded the same way as names.
            byte[] jsonTextBuffer = new byte[1024];
            NativeDlls.Preference.GetPreferenceJson.Invoke(categoryIndex, preferenceIndex, jsonTextBuffer, (UIntPtr)jsonTextBuffer.LongLength);
            return NullTerminatedUtf8ToString(jsonTextBuffer);
        }

        public static void SetBool(uint categoryIndex, uint preferenceIndex, bool value)
        {
            NativeDlls.Preference.SetPreferenceBool.Invoke(categoryIndex, preferenceIndex, value);
        }

        public static void SetJson(uint categoryIndex, uint preferenceIndex, string jsonText)
        {
            // Checked here because ToNullTerminatedUtf8 would turn null into a null buffer rather
            // than failing.
            if (jsonText == null)
                throw new ArgumentNullException(nameof(jsonText));

            NativeDlls.Preference.SetPreferenceJson.Invoke(categoryIndex, preferenceIndex, Helpers.ToNullTerminatedUtf8(jsonText));
        }
    }
}
