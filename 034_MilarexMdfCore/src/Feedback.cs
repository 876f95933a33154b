/*
 * Forwards feedback-report operations to the native feedback library. PrepareReport returns a
 * native report handle, and callers pass that IntPtr to TakeScreenshotAndAppend, SaveAsZip,
 * SendReport or Cancel. Every string goes across as a null-terminated UTF-8 byte array. The first
 * call of any method loads the feedback DLL through NativeDlls.
 */
using System;
using Milarex.Mdf.Core.NativeMethods;
using static Milarex.Mdf.Core.Helpers;

namespace Milarex.Mdf.Core
{
    public class Feedback
    {
        public static bool SaveAsZip(IntPtr report, string filePath)
        {
            return NativeDlls.Feedback.SaveAsZip.Invoke(report, Helpers.ToNullTerminatedUtf8(filePath));
        }

        public static IntPtr PrepareReport(
            string description,
            string frequency,
            string priority,
            string category,
            string email,
            string otherData,
            string[] filePathsToAttach)
        {
            // Each attachment path is pinned only for the length of the native call and released
            // when the using block ends, so the pointers in the array are invalid once
            // PrepareReport returns. A null filePathsToAttach throws before anything is sent.
            using (var marshaledAttachmentFilePaths = new MarshaledArrayOfStrings(filePathsToAttach))
            {
                return NativeDlls.Feedback.PrepareReport.Invoke(
                    Helpers.ToNullTerminatedUtf8(description),
                    Helpers.ToNullTerminatedUtf8(frequency),
                    Helpers.ToNullTerminatedUtf8(priority),
                    Helpers.ToNullTerminatedUtf8(category),
                    Helpers.ToNullTerminatedUtf8(email),
                    Helpers.ToNullTerminatedUtf8(otherData),
                    marshaledAttachmentFilePaths.Array,
                    (uint)filePathsToAttach.Length);
            }
        }

        public static void TakeScreenshotAndAppend(IntPtr report)
        {
            NativeDlls.Feedback.TakeScreenshotAndAppend.Invoke(report);
        }

        public static bool SendReport(IntPtr report)
        {
            return NativeDlls.Feedback.SendReport.Invoke(report);
        }

        // Prepared for the future when we can have multiple reports being collected at one
        // time it is useful to be able to cancel a specific report
        public static void Cancel(IntPtr report)
        {
            NativeDlls.Feedback.CancelReport.Invoke(report);
        }
    }
}
