/*
 * Holds one lazily created wrapper per native library, so no DLL is loaded until its property is
 * first read. Each wrapper is built from MdfEnvironment.ActiveEnvironment as it stands at that
 * first read, so the environment has to be assigned beforehand. Later changes to it don't reach
 * wrappers already created.
 */
using System;
using static Milarex.Mdf.Core.Helpers;
using Milarex.Mdf.Core.NativeMethods;

namespace Milarex.Mdf.Core
{
    internal static class NativeDlls
    {
        private static Lazy<FeedbackDll> feedback = new Lazy<FeedbackDll>(() =>
        {
            return new FeedbackDll(MdfEnvironment.ActiveEnvironment);
        });
        internal static FeedbackDll Feedback => feedback.Value;

        private static Lazy<PreferenceDll> preference = new Lazy<PreferenceDll>(() =>
        {
            var dll = new PreferenceDll(MdfEnvironment.ActiveEnvironment);
            // Need to flag as viewer mode so that dll will work correctly
            MdfEnvironment.ActiveEnvironment.LoadDll("mdf_viewermode.dll");
            return dll;
        });
        internal static PreferenceDll Preference => preference.Value;

        private static Lazy<SystemDll> system = new Lazy<SystemDll>(() =>
        {
            return new SystemDll(MdfEnvironment.ActiveEnvironment);
        });
        internal static SystemDll System => system.Value;

        private static Lazy<TranslationDll> translation = new Lazy<TranslationDll>(() =>
        {
            return new TranslationDll(MdfEnvironment.ActiveEnvironment);
        });
        internal static TranslationDll Translation => translation.Value;
    }
}
