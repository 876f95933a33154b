/*
 * Binds five exports from mdf_feedback.dll, loaded through the environment, to Cdecl delegates and
 * exposes each one through a read-only property. The IntPtr returned by PrepareReport is the
 * report value that the other four delegates take. A caller therefore prepares a report first,
 * then sends it, zips it, cancels it or appends a screenshot, always passing that same value.
 */
using System;
using System.Runtime.InteropServices;

namespace Milarex.Mdf.Core.NativeMethods
{
	internal class FeedbackDll : NativeDll
	{
		private readonly FeedbackPrepareReport feedbackPrepareReport;
		private readonly FeedbackSendReport feedbackSendReport;
		private readonly FeedbackSaveAsZip feedbackSaveAsZip;
		private readonly FeedbackCancelReport feedbackCancelReport;
		private readonly FeedbackTakeScreenshotAndAppend feedbackTakeScreenshotAndAppend;

		internal FeedbackDll(MdfEnvironment environment)
			: base(environment.LoadDll("mdf_feedback.dll"))
		{
			// Each field is assigned once here from the export of the same name, and because it is
			// readonly it cannot change afterwards.
			feedbackPrepareReport = Get<FeedbackPrepareReport>("FeedbackPrepareReport");
			feedbackSendReport = Get<FeedbackSendReport>("FeedbackSendReport");
			feedbackSaveAsZip = Get<FeedbackSaveAsZip>("FeedbackSaveAsZip");
			feedbackCancelReport = Get<FeedbackCancelReport>("FeedbackCancelReport");
			feedbackTakeScreenshotAndAppend = Get<FeedbackTakeScreenshotAndAppend>("FeedbackTakeScreenshotAndAppend");
		}

		internal FeedbackPrepareReport PrepareReport
		{
			get { return feedbackPrepareReport; }
		}

		internal FeedbackSendReport SendReport
		{
			get { return feedbackSendReport; }
		}

		internal FeedbackSaveAsZip SaveAsZip
		{
			get { return feedbackSaveAsZip; }
		}

		internal FeedbackCancelReport CancelReport
		{
			get { return feedbackCancelReport; }
		}

		internal FeedbackTakeScreenshotAndAppend TakeScreenshotAndAppend
		{
			get { return feedbackTakeScreenshotAndAppend; }
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void FeedbackCancelReport(IntPtr report);

		/// <summary>
		/// Arrays reach native code as a bare pointer with no length, so fileCount must match the
		/// number of entries filled in filePathsToAttach.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate IntPtr FeedbackPrepareReport(
			byte[] description,
			byte[] frequency,
			byte[] priority,
			byte[] category,
			byte[] email,
			byte[] otherData,
			IntPtr[] filePathsToAttach,
			uint fileCount);

		/// <summary>
		/// I1 marshals the return as a one-byte bool; the default for bool is a four-byte Win32
		/// BOOL, which would misread the result.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal delegate bool FeedbackSaveAsZip(IntPtr report, byte[] filePath);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I1)]
		internal delegate bool FeedbackSendReport(IntPtr report);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void FeedbackTakeScreenshotAndAppend(IntPtr report);
	}
}
