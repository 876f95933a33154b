/*
 * Binds a native licensing library that is already loaded into the process to typed managed
 * delegates. The constructor hands the library handle to the NativeDll base, then fetches each
 * entry point once through the base's Get, using a name string, and keeps it in a readonly field.
 * Internal properties return those same delegate instances, and the rest of the assembly calls
 * native code directly through them, using the nested delegate types for marshalling. Most calls
 * exchange byte arrays with explicit lengths and return a 64-bit integer. Calls that produce
 * output pass a buffer size by reference, so the native side can write a value back.
 */
using System;
using System.Runtime.InteropServices;
using Milarex.Mdf.Core;

namespace Milarex.Mdf.Licence.NativeMethods
{
	internal class LicenceDll : NativeDll
	{
		/// <summary>
		/// Every field is readonly and is assigned only in the constructor, so the set of callable
		/// entry points is fixed once an instance exists.
		/// </summary>
		private readonly LicenceGetFormat licenceGetFormat;
		private readonly LicenceGetFormatOfLicenceString licenceGetFormatOfLicenceString;
		private readonly LicenceGetLicenceHostInformation licenceGetLicenceHostInformation;
		private readonly LicenceSystemHostId licenceSystemHostId;

		private readonly LicenceCheckLicence licenceCheckLicence;
		private readonly LicenceCheckLicenceAllProducts licenceCheckLicenceAllProducts;
		private readonly LicenceGetProductLicenceByFeatures licenceGetProductLicenceByFeatures;
		private readonly LicenceGetFilePath licenceGetFilePath;

		private readonly LicenceGetDongles licenceGetDongles;
		private readonly LicenceDongleHasRecordSpace licenceDongleHasRecordSpace;
		private readonly LicenceGetDongleByName licenceGetDongleByName;
		private readonly LicenceGetUninitialisedVulcanDongles licenceGetUninitialisedVulcanDongles;
		private readonly LicenceInitialiseVulcanDongle licenceInitialiseVulcanDongle;

		private readonly LicenceGetTpmId licenceGetTpmId;
		private readonly LicenceIsTpmHybrid licenceIsTpmHybrid;
		private readonly LicenceTpmHasRecordSpace licenceTpmHasRecordSpace;

		private readonly LicenceBorrowLicenceSet licenceBorrowLicenceSet;
		private readonly LicenceReturnLicenceSet licenceReturnLicenceSet;

		private readonly LicenceGetLastError licenceGetLastError;
		private readonly LicenceGetFeatures licenceGetFeatures;

		private readonly LicenceRemoveExpiredTpmLicences licenceRemoveExpiredTpmLicences;
		private readonly LicenceRemoveExpiredDongleLicences licenceRemoveExpiredDongleLicences;
		private readonly LicenceGetHaspDriverVersion licenceGetHaspDriverVersion;

		/// <summary>
		/// These four fields drop the licence prefix that the others carry, and the constructor
		/// looks them up by property name rather than by delegate type name.
		/// </summary>
		private readonly LicenceResetCache resetCache;
		private readonly LicenceClearCache clearCache;
		private readonly LicenceAddCachedSession addCachedSession;
		private readonly LicenceRequestCachedSessionForProduct requestCachedSessionForProduct;

		/// <summary>
		/// The handle goes to the base before any Get call, because the lookups below run against
		/// it. Any exception thrown by a lookup escapes the constructor, so no partly bound
		/// instance is ever returned.
		/// </summary>
		internal LicenceDll(IntPtr loadedDll)
            : base(loadedDll)
        {
			// The string passed to Get comes from nameof on the delegate type, so it equals the
			// type name exactly, for example "LicenceGetFormat". Renaming a delegate type
			// therefore changes the string that is looked up.
			licenceGetFormat                = Get<LicenceGetFormat>               (nameof(LicenceGetFormat));
			licenceGetFormatOfLicenceString = Get<LicenceGetFormatOfLicenceString>(nameof(LicenceGetFormatOfLicenceString));
			licenceGetLicenceHostInformation = Get<LicenceGetLicenceHostInformation>(nameof(LicenceGetLicenceHostInformation));
			licenceSystemHostId             = Get<LicenceSystemHostId>            (nameof(LicenceSystemHostId));

			licenceCheckLicence             = Get<LicenceCheckLicence>            (nameof(LicenceCheckLicence));
			licenceCheckLicenceAllProducts  = Get<LicenceCheckLicenceAllProducts> (nameof(LicenceCheckLicenceAllProducts));
			licenceGetProductLicenceByFeatures = Get<LicenceGetProductLicenceByFeatures>(nameof(LicenceGetProductLicenceByFeatures));
			licenceGetFilePath              = Get<LicenceGetFilePath>             (nameof(LicenceGetFilePath));

			licenceGetDongles               = Get<LicenceGetDongles>              (nameof(LicenceGetDongles));
			licenceDongleHasRecordSpace     = Get<LicenceDongleHasRecordSpace>    (nameof(LicenceDongleHasRecordSpace));
			licenceGetDongleByName          = Get<LicenceGetDongleByName>         (nameof(LicenceGetDongleByName));
			licenceGetUninitialisedVulcanDongles = Get<LicenceGetUninitialisedVulcanDongles>(nameof(LicenceGetUninitialisedVulcanDongles));
			licenceInitialiseVulcanDongle   = Get<LicenceInitialiseVulcanDongle>  (nameof(LicenceInitialiseVulcanDongle));

			licenceGetTpmId                 = Get<LicenceGetTpmId>                (nameof(LicenceGetTpmId));
			licenceIsTpmHybrid              = Get<LicenceIsTpmHybrid>             (nameof(LicenceIsTpmHybrid));
			licenceTpmHasRecordSpace        = Get<LicenceTpmHasRecordSpace>       (nameof(LicenceTpmHasRecordSpace));

			licenceBorrowLicenceSet         = Get<LicenceBorrowLicenceSet>        (nameof(LicenceBorrowLicenceSet));
			licenceReturnLicenceSet         = Get<LicenceReturnLicenceSet>        (nameof(LicenceReturnLicenceSet));

			licenceGetLastError             = Get<LicenceGetLastError>            (nameof(LicenceGetLastError));
			licenceGetFeatures              = Get<LicenceGetFeatures>             (nameof(LicenceGetFeatures));

			licenceRemoveExpiredTpmLicences = Get<LicenceRemoveExpiredTpmLicences>(nameof(LicenceRemoveExpiredTpmLicences));
			licenceRemoveExpiredDongleLicences = Get<LicenceRemoveExpiredDongleLicences>(nameof(LicenceRemoveExpiredDongleLicences));
			licenceGetHaspDriverVersion      = Get<LicenceGetHaspDriverVersion>    (nameof(LicenceGetHaspDriverVersion));

			// Here nameof targets the properties, so the strings are "ResetCache", "ClearCache",
			// "AddCachedSession" and "RequestCachedSessionForProduct", without the Licence prefix
			// of their delegate types. Renaming these properties changes what is looked up.
			resetCache                      = Get<LicenceResetCache>              (nameof(ResetCache));
			clearCache                      = Get<LicenceClearCache>              (nameof(ClearCache));
			addCachedSession                = Get<LicenceAddCachedSession>        (nameof(AddCachedSession));
			requestCachedSessionForProduct  = Get<LicenceRequestCachedSessionForProduct>(nameof(RequestCachedSessionForProduct));
		}

		/// <summary>
		/// Each accessor returns the stored delegate without looking anything up again, and callers
		/// invoke it directly, as in GetFormat(buffer, ref size).
		/// </summary>
		internal LicenceGetFormat GetFormat => licenceGetFormat;
		internal LicenceGetFormatOfLicenceString GetFormatOfLicenceString => licenceGetFormatOfLicenceString;
		internal LicenceGetLicenceHostInformation GetLicenceHostInformation => licenceGetLicenceHostInformation;
		internal LicenceSystemHostId SystemHostId => licenceSystemHostId;

		internal LicenceCheckLicence CheckLicence => licenceCheckLicence;
		internal LicenceCheckLicenceAllProducts CheckLicenceAllProducts => licenceCheckLicenceAllProducts;
		internal LicenceGetProductLicenceByFeatures GetProductLicenceByFeatures => licenceGetProductLicenceByFeatures;
		internal LicenceGetFilePath GetFilePath => licenceGetFilePath;

		internal LicenceGetDongles GetDongles => licenceGetDongles;
		internal LicenceDongleHasRecordSpace DongleHasRecordSpace => licenceDongleHasRecordSpace;
		internal LicenceGetDongleByName GetDongleByName => licenceGetDongleByName;
		internal LicenceGetUninitialisedVulcanDongles GetUninitialisedVulcanDongles => licenceGetUninitialisedVulcanDongles;
		internal LicenceInitialiseVulcanDongle InitialiseVulcanDongle => licenceInitialiseVulcanDongle;

		internal LicenceGetTpmId GetTpmId => licenceGetTpmId;
		internal LicenceIsTpmHybrid IsTpmHybrid => licenceIsTpmHybrid;
		internal LicenceTpmHasRecordSpace TpmHasRecordSpace => licenceTpmHasRecordSpace;

		internal LicenceBorrowLicenceSet BorrowLicenceSet => licenceBorrowLicenceSet;
		internal LicenceReturnLicenceSet ReturnLicenceSet => licenceReturnLicenceSet;

		internal LicenceGetLastError GetLastError => licenceGetLastError;
		internal LicenceGetFeatures GetFeatures => licenceGetFeatures;

		internal LicenceRemoveExpiredTpmLicences RemoveExpiredTpmLicences => licenceRemoveExpiredTpmLicences;
		internal LicenceRemoveExpiredDongleLicences RemoveExpiredDongleLicences => licenceRemoveExpiredDongleLicences;
		internal LicenceGetHaspDriverVersion GetHaspDriverVersion => licenceGetHaspDriverVersion;

		internal LicenceResetCache ResetCache => resetCache;
		internal LicenceClearCache ClearCache => clearCache;
		internal LicenceAddCachedSession AddCachedSession => addCachedSession;
		internal LicenceRequestCachedSessionForProduct RequestCachedSessionForProduct => requestCachedSessionForProduct;

		#region Delegates
		/// <summary>
		/// Every delegate uses Cdecl, which must match the native exports' convention; on 32-bit
		/// x86 a mismatch leaves caller and callee disagreeing on stack cleanup. Byte arrays are
		/// blittable, so the marshaller pins them for the call and native writes land in the
		/// managed array itself.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetFormat(byte[] formatBuffer, ref uint formatBufferSize);

		/// <summary>
		/// The input is an array plus a separate length, so the length, not the array's Length,
		/// sets how many bytes the native side is told to read; it must not exceed the array's
		/// size.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetFormatOfLicenceString(byte[] licenceString,
			uint licenceStringLength, byte[] formatBuffer, ref uint formatBufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetLicenceHostInformation(byte[] licenceString,
			uint licenceStringLength, byte[] outputBuffer, ref uint outputBufferSize);

		/// <summary>
		/// Unlike most entry points here, this returns int and takes the buffer size by value, so
		/// no length comes back through the parameters.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int LicenceSystemHostId(byte[] hostIdBuffer, uint hostIdBufferSize);

		/// <summary>
		/// The bool is marshalled as one byte (I1) rather than as the default four-byte Win32 BOOL,
		/// so the native parameter has to be one byte wide.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceCheckLicence(byte[] licenceString,
			uint licenceStringLength, byte[] requiredProductsList,
			uint requiredProductsListLength, ulong buildDateInUnixTime,
			[MarshalAs(UnmanagedType.I1)] bool verifyLicenceDigestOnHardware);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceCheckLicenceAllProducts(byte[] licenceString,
			uint licenceStringLength, ulong buildDateInUnixTime,
			[MarshalAs(UnmanagedType.I1)] bool verifyLicenceDigestOnHardware);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetProductLicenceByFeatures(byte[] licenceString,
			uint licenceStringLength, byte[] featureString, uint featureStringLength,
			byte[] productLicenceBuffer, ref uint productLicenceBufferLength);

		/// <summary>
		/// Returns uint and takes maxLength by value, so apart from the buffer contents nothing
		/// comes back through the parameters. locationType is a plain uint, and no enum type is
		/// enforced at this boundary.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate uint LicenceGetFilePath(uint locationType,
			byte[] filePathBuffer, uint maxLength);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetDongles(byte[] dongleNameBuffer, ref uint nameBufferSize);

		/// <summary>
		/// UInt32 here is the same type as uint elsewhere in this class; the spelling makes no
		/// marshalling difference.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceDongleHasRecordSpace(byte[] licencePlate,
			UInt32 licencePlateLength, UInt32 type, UInt32 count);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetDongleByName(byte[] licencePlate,
			UInt32 licencePlateLength, byte[] dongleBuffer, ref UInt32 dongleBufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetUninitialisedVulcanDongles(byte[] dongleIdBuffer,
			ref uint dongleIdBufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceInitialiseVulcanDongle(byte[] dongleLicencePlate,
			uint dongleLicencePlateLength, byte[] systemId, uint systemIdLength,
			ulong currentTimeInUnixTime);

		/// <summary>
		/// isTpmHybrid is a raw IntPtr rather than a ref parameter, so the caller must supply
		/// memory that stays valid for the whole call and read the result from it afterwards.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetTpmId(byte[] tpmIdBuffer, uint tpmIdBufferSize, IntPtr isTpmHybrid);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceIsTpmHybrid();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceTpmHasRecordSpace(uint type, UInt32 count);

		/// <summary>
		/// Only the output size is by reference. encryptPrivateData is a one-byte bool, as in the
		/// licence check calls.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceBorrowLicenceSet(byte[] licenceString, uint licenceStringLength, byte[] licenceBuffer, ref uint licenceBufferSize, ulong currentTimeInUnixTime,
			[MarshalAs(UnmanagedType.I1)] bool encryptPrivateData);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceReturnLicenceSet(byte[] licenceString, uint licenceStringLength);

		/// <summary>
		/// Both values written back are raw pointers, not managed strings, so the caller must
		/// convert them itself, for example with one of the Marshal.PtrToString methods.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetLastError(ref IntPtr errorSubject, ref IntPtr errorMessage);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetFeatures(byte[] licenceString, uint licenceStringLength, byte[] outputBuffer,
			ref uint outputBufferSize, ulong buildDateInUnixTime);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceRemoveExpiredTpmLicences(ulong currentTimeInUnixTime);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceRemoveExpiredDongleLicences(byte[] licencePlate,
			UInt32 licencePlateLength, ulong currentTimeInUnixTime);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceGetHaspDriverVersion(byte[] driverVersion, ref uint driverVersionLength);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceResetCache();

		/// <summary>
		/// This is the only delegate that returns void, so clearing the cache reports no status,
		/// unlike LicenceResetCache.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void LicenceClearCache();

		/// <summary>
		/// Unlike most entry points, none of these arrays comes with a length, so the native side
		/// has to find where each one ends from its contents. timeRemaining is a signed 64-bit
		/// value.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceAddCachedSession(byte[] productName, byte[] sessionIdList, byte[] milarexUserName,
			byte[] licenceString, byte[] featureString, byte[] licenceType, long timeRemaining);

		/// <summary>
		/// A single outputBufferSize covers all five output arrays, so one number has to describe
		/// each of them. Giving them all the same length keeps that number accurate, and any value
		/// written back applies to all five alike.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate long LicenceRequestCachedSessionForProduct(byte[] productName,
			byte[] sessionIdListBuffer, byte[] milarexUserNameBuffer, byte[] licenceStringBuffer,
			byte[] featureStringBuffer, byte[] licenceTypeBuffer, ref UInt32 outputBufferSize);
		#endregion
	}
}
