namespace Milarex.Mdf.Licence
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml.Linq;
    using Milarex.Mdf.Core;
    using static Milarex.Mdf.Licence.NativeMethods.LicenceDll;

    /// <summary>
    /// Licence checking API
    /// </summary>
    public static class Licence
    {
        /// <summary>
        /// The value of the EMAIL key within cached session key value pairs.
        /// </summary>
        public const string EmailKey = "email";

        /// <summary>
        /// The value of the SESSION_ID key within cached session key value pairs.
        /// </summary>
        public const string SessionIdKey = "sessionId";

        /// <summary>
        /// The value of the LIVE key within cached session key value pairs.
        /// </summary>
        public const string Live = "Live";

        /// <summary>
        /// The value of the FAILSAFE key within cached session key value pairs.
        /// </summary>
        public const string Failsafe = "Fail-safe";

        /// <summary>
        /// The value of the BORROWED key within cached session key value pairs.
        /// </summary>
        public const string Borrowed = "Borrowed";

        private const uint GenericBufferSize = 200;
        private const uint SessionIdSize = 30;
        private const uint DongleLicencePlatesBufferSize = 170;
        private const uint DongleInfoBufferSize = 500;
        private const uint ErrorMessageSize = 500;
        private const uint FeatureBufferSize = 2000;
        private const uint LicenceFormatBufferSize = 8;

        private const int ErrorBufferTooSmall = 106;
        private const int NotFoundError = -4;
        private const int BufferSizeError = -3;
        private const int LicenceError = -2;
        private const int OtherError = -1;
        private const int Failure = 0;
        private const int Success = 1;

        /// <summary>
        /// The type of Asmod record to check if there is space for.
        /// </summary>
        public enum RecordType : int
        {
            /// <summary>
            /// A Cloud licence.
            /// </summary>
            CloudLicence = 1,

            /// <summary>
            /// A borrow licence.
            /// </summary>
            LegacyBorrowLicence = 2
        }

        /// <summary>
        /// Get the host name
        /// </summary>
        /// <returns>Host name</returns>
        public static string GetHostName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Get the licence format
        /// </summary>
        /// <returns>The licence format</returns>
        public static string GetLicenceFormat()
        {
            long returnVal = Success;
            uint stringLength = LicenceFormatBufferSize;

            // The native call reports the length it needs through stringLength, so a second pass
            // reallocates at that size; only BufferSizeError earns the retry, and two passes bound
            // the loop if the size keeps growing.
            for (int i = 0; i < 2; i++)
            {
                byte[] licenceFormatBuffer = new byte[stringLength];

                returnVal = NativeDlls.Licence.GetFormat(licenceFormatBuffer, ref stringLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(licenceFormatBuffer);
                    return value.Trim('\0');
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            // Reached when the native call fails for any reason other than a short buffer, or
            // still reports a short buffer after the resized attempt.
            throw new Exception();
        }

        /// <summary>
        /// Get the format of the given licence string
        /// </summary>
        /// <param name="licenceString">the serialised string representation of a licence</param>
        /// <returns>The format of the given licence string</returns>
        public static string GetFormatOfLicenceString(string licenceString)
        {
            long returnVal = Success;
            uint stringLength = LicenceFormatBufferSize;

            byte[] licenceBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            for (int i = 0; i < 2; i++)
            {
                byte[] licenceFormatBuffer = new byte[stringLength];

                returnVal = NativeDlls.Licence.GetFormatOfLicenceString(
                    licenceBuffer,
                    (uint)licenceBuffer.Length,
                    licenceFormatBuffer,
                    ref stringLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(licenceFormatBuffer);
                    return value.Trim('\0');
                }

                if (returnVal == LicenceError)
                {
                    string errorSubject;
                    string errorMessage;
                    string errorSubjectTranslated;
                    string errorMessageTranslated;
                    long licenceError = GetLastError(
                        out errorSubject,
                        out errorMessage,
                        out errorSubjectTranslated,
                        out errorMessageTranslated);
                    throw new LicenceException(
                        licenceError,
                        errorSubject,
                        errorMessage,
                        errorSubjectTranslated,
                        errorMessageTranslated);
                }

                if (returnVal == NotFoundError)
                {
                    throw new Exception();
                }

                if (returnVal == OtherError)
                {
                    throw new Exception();
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            throw new Exception();
        }

        /// <summary>
        /// Get the host ID.
        /// </summary>
        /// <returns>The host ID.</returns>
        public static string GetHostId()
        {
            byte[] hostIdBuffer = new byte[32];
            long returnVal = NativeDlls.Licence.SystemHostId(hostIdBuffer, (uint)hostIdBuffer.Length);
            if (returnVal < 0)
            {
                throw new Exception("Error retrieving host ID");
            }

            string hostId = Encoding.UTF8.GetString(hostIdBuffer, 0, hostIdBuffer.Length);
            return hostId;
        }

        /// <summary>
        /// Checks the licence using the given host.
        /// </summary>
        /// <param name="licenceString">The licence string.</param>
        /// <param name="requiredProducts">The required products.</param>
        /// <param name="buildDate">The build date. Defaults to DateTimeOffset.UtcNow</param>
        /// <param name="verifyLicenceDigestOnHardware">If true, the licence digest will also be verified by asking the
        /// licencing hardware (security dongle or TPM) to verify the licence digest. If false, the licence digest won't
        /// be verified on the hardware. Licences created through the Asmod portal will always have a digest which can
        /// be verified on the hardware.</param>
        /// <returns>Whether there are enough licences. and the number of seconds until the licence check needs to be reran.
        /// If it is the max value of uint then it doesn't need to check again.</returns>
        /// <exception cref="LicenceException" />
        public static TimeSpan CheckLicence(
            string licenceString,
            string[] requiredProducts,
            DateTimeOffset? buildDate = null,
            bool verifyLicenceDigestOnHardware = false)
        {
            // A null build date is sent as 0 rather than the current time, so the fallback inside
            // ToUnixTime never runs here; the native side receives 0 whenever no date is given.
            ulong buildTime = buildDate is null ? 0UL : ToUnixTime(buildDate ?? DateTimeOffset.UtcNow);
            byte[] licenceBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            long returnVal = NativeDlls.Licence.CheckLicenceAllProducts(
                licenceBuffer,
                (uint)licenceBuffer.Length,
                buildTime,
                verifyLicenceDigestOnHardware);

            // The feature check runs after the native check but before its result is inspected, so
            // a licence missing required features throws error 112 even when the native check also
            // failed, and GetFeatures may itself throw its own LicenceException first.
            if (requiredProducts.Except(GetFeatures(licenceString)).Any())
            {
                string errorSubject = "Licence Unusable";
                string errorMessage = "The features required by this product were not provided by the licence. Please " +
                    "contact Milarex for assistance";
                // The untranslated subject and message are also passed as the translated ones, so
                // the exception text stays in English whatever error language is set.
                throw new LicenceException(112, errorSubject, errorMessage, errorSubject, errorMessage);
            }

            TimeSpan recheckTime = TimeSpan.Zero;
            // A positive return is the number of seconds until the next check; for example 3600
            // gives a one-hour TimeSpan. Zero and negative codes other than LicenceError fall to
            // the generic exception.
            if (returnVal > 0)
            {
                recheckTime = TimeSpan.FromSeconds(returnVal);
            }
            else if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long licenceError = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }
            else
            {
                throw new Exception("An unknown error occurred");
            }

            return recheckTime;
        }

        /// <summary>
        /// Checks the licence using the given host.
        /// </summary>
        /// <param name="licenceString">The licence string.</param>
        /// <param name="buildDate">The build date. Defaults to DateTimeOffset.UtcNow</param>
        /// <param name="verifyLicenceDigestOnHardware">If true, the licence digest will also be verified by asking the
        /// licencing hardware (security dongle or TPM) to verify the licence digest. If false, the licence digest won't
        /// be verified on the hardware. Licences created through the Asmod portal will always have a digest which can
        /// be verified on the hardware.</param>
        /// <returns>Whether there are enough licences. and the number of seconds until the licence check needs to be reran.
        /// If it is the max value of uint then it doesn't need to check again.</returns>
        /// <exception cref="LicenceException" />
        public static TimeSpan CheckLicence(
            string licenceString,
            DateTimeOffset? buildDate = null,
            bool verifyLicenceDigestOnHardware = false)
        {
            // As in the overload above, a null build date becomes 0 and is never replaced with the
            // current time.
            ulong buildTime = buildDate is null ? 0UL : ToUnixTime(buildDate ?? DateTimeOffset.UtcNow);
            byte[] licenceBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            long returnVal = NativeDlls.Licence.CheckLicenceAllProducts(
                licenceBuffer,
                (uint)licenceBuffer.Length,
                buildTime,
                verifyLicenceDigestOnHardware);
            TimeSpan recheckTime = TimeSpan.Zero;
            if (returnVal > 0)
            {
                recheckTime = TimeSpan.FromSeconds(returnVal);
            }
            else if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long licenceError = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }
            else
            {
                throw new Exception("An unknown error occurred");
            }

            return recheckTime;
        }

        /// <summary>
        /// Checks the validity of the feature contained in the licence string and returns a format string containing all
        /// the licence information for the matching feature.
        /// </summary>
        /// <param name="licenceString">The licence string.</param>
        /// <param name="features">The features to check for in the licence.</param>
        /// <returns>Return An NULL terminated ASCII format string containing licence information.</returns>
        /// <exception cref="LicenceException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static string GetProductLicenceByFeatures(string licenceString, List<string> features)
        {
            long returnVal = Success;

            // Features are sent as one slash-separated string, for example ["A","B"] becomes
            // "A/B", so a feature name containing "/" would be split by the native side.
            string featureString = string.Join("/", features);

            byte[] licenceBuffer = Helpers.ToNullTerminatedUtf8(licenceString);
            byte[] featuresBuffer = Helpers.ToNullTerminatedUtf8(featureString);
            uint licenceBufferLength = (uint)licenceBuffer.Length;

            // The result buffer starts at the input licence length, on the assumption that the
            // matched licence is no longer; if it is, the native call reports the needed size and
            // the second pass uses it.
            for (int i = 0; i < 2; i++)
            {
                byte[] resultLicenceBuffer = new byte[licenceBufferLength];

                returnVal = NativeDlls.Licence.GetProductLicenceByFeatures(
                    licenceBuffer,
                    (uint)licenceBuffer.Length,
                    featuresBuffer,
                    (uint)featuresBuffer.Length,
                    resultLicenceBuffer,
                    ref licenceBufferLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(resultLicenceBuffer);
                    return value.Trim('\0');
                }

                if (returnVal == LicenceError)
                {
                    string errorSubject;
                    string errorMessage;
                    string errorSubjectTranslated;
                    string errorMessageTranslated;
                    long licenceError = GetLastError(
                        out errorSubject,
                        out errorMessage,
                        out errorSubjectTranslated,
                        out errorMessageTranslated);
                    throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            throw new Exception("Could not get a product licence matching the requested features");
        }

        /// <summary>
        /// Gets the ID for the host this licence is fastened to.
        /// </summary>
        /// <param name="licenceString">The licence string.</param>
        /// <returns>Returns an ID for the host that this licence is fastened to.</returns>
        /// <exception cref="LicenceException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static string GetLicenceHostAuthID(string licenceString)
        {
            long returnVal = Success;

            byte[] licenceBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            // The host information buffer reuses the dongle info size of 500 bytes as its first
            // guess.
            uint stringLength = DongleInfoBufferSize;
            for (int i = 0; i < 2; i++)
            {
                byte[] hostAuthIdBuffer = new byte[stringLength];

                returnVal = NativeDlls.Licence.GetLicenceHostInformation(
                    licenceBuffer,
                    (uint)licenceBuffer.Length,
                    hostAuthIdBuffer,
                    ref stringLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(hostAuthIdBuffer);
                    return value.Trim('\0');
                }

                if (returnVal == LicenceError)
                {
                    string errorSubject;
                    string errorMessage;
                    string errorSubjectTranslated;
                    string errorMessageTranslated;
                    long licenceError = GetLastError(
                        out errorSubject,
                        out errorMessage,
                        out errorSubjectTranslated,
                        out errorMessageTranslated);
                    throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            throw new Exception("Could not get the licence host auth ID");
        }

        /// <summary>
        /// Gets a collection of uninitialised dongle licences' licence plates.
        /// </summary>
        /// <returns>Returns a collection of Vulcan dongles.</returns>
        /// <exception cref="LicenceException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static List<string> GetUninitialisedVulcanDongles()
        {
            long returnVal = Success;
            uint stringLength = DongleLicencePlatesBufferSize;
            for (int i = 0; i < 2; i++)
            {
                byte[] dongleBuffer = new byte[stringLength];

                returnVal = NativeDlls.Licence.GetUninitialisedVulcanDongles(dongleBuffer, ref stringLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(dongleBuffer);
                    // The native result is comma-separated; an empty result still yields one empty
                    // string in the list, not an empty list.
                    return value.Trim('\0').Split(',').ToList();
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            // NotFoundError means no uninitialised dongles are present, which is reported as an
            // empty list rather than an error.
            if (returnVal == NotFoundError)
            {
                return new List<string>();
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Initialises or re-initializes a dongle to a given system ID.
        /// Note, this function may take up to 30 seconds to complete.
        /// </summary>
        /// <param name="systemId">The system ID that will be burned into the dongle.</param>
        /// <param name="dongleLicencePlate">The licence plate of the dongle to initialise.</param>
        /// <param name="currentServerTime">The current time.</param>
        /// <exception cref="LicenceException" />
        /// <exception cref="NoDongleException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static void InitialiseVulcanDongle(string systemId, string dongleLicencePlate, DateTimeOffset currentServerTime)
        {
            byte[] systemIdBuffer = Helpers.ToNullTerminatedUtf8(systemId);
            byte[] dongleLicencePlateBuffer = Helpers.ToNullTerminatedUtf8(dongleLicencePlate);
            ulong unixTime = ToUnixTime(currentServerTime);

            long returnVal = NativeDlls.Licence.InitialiseVulcanDongle(
                dongleLicencePlateBuffer,
                (uint)dongleLicencePlateBuffer.Length,
                systemIdBuffer,
                (uint)systemIdBuffer.Length,
                unixTime);
            if (returnVal == Success)
            {
                return;
            }

            if (returnVal == NotFoundError)
            {
                throw new NoDongleException();
            }

            if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long licenceError = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Gets a collection of dongle licences' licence plates.
        /// </summary>
        /// <returns>Returns a collection of dongle licences' licence plates.</returns>
        /// <exception cref="LicenceException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static List<string> GetDongleLicencePlates()
        {
            // With no HASP driver version the dongle query is skipped and an empty list is
            // returned, so a missing driver is not treated as an error.
            string driverVersion = HaspDriverVersion();
            if (string.IsNullOrEmpty(driverVersion))
            {
                return new List<string>();
            }

            long returnVal = Success;
            uint stringLength = DongleLicencePlatesBufferSize;
            for (int i = 0; i < 2; i++)
            {
                byte[] dongleBuffer = new byte[stringLength];

                returnVal = NativeDlls.Licence.GetDongles(dongleBuffer, ref stringLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(dongleBuffer);
                    // As with uninitialised dongles, an empty but successful result becomes a
                    // one-element list holding an empty string.
                    return value.Trim('\0').Split(',').ToList();
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            if (returnVal == NotFoundError)
            {
                return new List<string>();
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Gets the dongle info about a dongle licence by it's licence plate.
        /// </summary>
        /// <param name="dongleLicencePlate">The dongle's licence plate.</param>
        /// <returns>Returns a dongle info object for the dongle with the provided licence plate.</returns>
        /// <exception cref="LicenceException" />
        /// <exception cref="NoDongleException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static DongleInfo GetDongleInfo(string dongleLicencePlate)
        {
            long returnVal = Success;
            uint stringLength = DongleInfoBufferSize;

            byte[] dongleLicencePlateBuffer = Helpers.ToNullTerminatedUtf8(dongleLicencePlate);

            for (int i = 0; i < 2; i++)
            {
                byte[] dongleInfoBuffer = new byte[stringLength];
                returnVal = NativeDlls.Licence.GetDongleByName(
                    dongleLicencePlateBuffer,
                    (uint)dongleLicencePlateBuffer.Length,
                    dongleInfoBuffer,
                    ref stringLength);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(dongleInfoBuffer);
                    value = value.Trim('\0');

                    // The native result is XML whose root is a Dongle element carrying DongleId,
                    // DongleVendorName and Type attributes; a missing attribute throws
                    // NullReferenceException and a missing element throws
                    // InvalidOperationException from First.
                    XDocument doc = XDocument.Parse(value);
                    // The licence plate is taken from the caller's argument, not from the XML.
                    return new DongleInfo
                    {
                        LicencePlate = dongleLicencePlate,
                        Id = doc.Elements("Dongle").Select(element => element.Attribute("DongleId").Value).First(),
                        VendorName = doc.Elements("Dongle").Select(element => element.Attribute("DongleVendorName").Value).First(),
                        Type = doc.Elements("Dongle").Select(element => element.Attribute("Type").Value).First(),
                    };
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            if (returnVal == NotFoundError)
            {
                throw new NoDongleException();
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Get a filepath associated with a licencing location
        /// </summary>
        /// <param name="location">The location to get a filepath for</param>
        /// <returns>Returns a path for the provided licence location.</returns>
        public static string GetFilePath(LicenceLocation location)
        {
            byte[] licenceFilePathBuffer = new byte[256];
            uint returnVal = NativeDlls.Licence.GetFilePath((uint)location,
                licenceFilePathBuffer,
                (uint)licenceFilePathBuffer.Length);
            // For this call the return value is the required length rather than a status code; if
            // it exceeds 256 the path is fetched again into a buffer of exactly that size, and the
            // second result is not checked.
            if (returnVal > licenceFilePathBuffer.Length)
            {
                licenceFilePathBuffer = new byte[(int)returnVal];
                NativeDlls.Licence.GetFilePath((uint)location,
                      licenceFilePathBuffer,
                      (uint)licenceFilePathBuffer.Length);
            }

            return Helpers.NullTerminatedUtf8ToString(licenceFilePathBuffer);
        }

        /// <summary>
        /// Check whether there is room to add a new asmod record to the licence management space of the dongle.
        /// </summary>
        /// <param name="licencePlate">The licence plate of the dongle to check.</param>
        /// <param name="type">The type of record to check space for.</param>
        /// <param name="count">The number of records to check for.</param>
        /// <returns>True if count records can be added to the specified device.</returns>
        public static bool DongleHasSpaceAvailable(string licencePlate, RecordType type, uint count = 1)
        {
            byte[] dongleLicencePlateBuffer = Helpers.ToNullTerminatedUtf8(licencePlate);

            long returnVal = NativeDlls.Licence.DongleHasRecordSpace(dongleLicencePlateBuffer, (uint)dongleLicencePlateBuffer.Length, (uint)type, count);

            if (returnVal == Success)
            {
                return true;
            }

            if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long errorCode = GetLastError(out errorSubject, out errorMessage, out errorSubjectTranslated, out errorMessageTranslated);
                throw new LicenceException(errorCode, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }

            // Any return other than Success or LicenceError, including NotFoundError for a missing
            // dongle, is reported as no space rather than as an exception.
            return false;
        }

        /// <summary>
        /// Retrieves the TPM ID from the TPM device.
        /// </summary>
        /// <returns>Returns a tuple, the first value being the ID of the TPM device, the second being bool stating if the
        /// TPM device is a hybrid TPM.</returns>
        /// <exception cref="Exception">Thrown if an unknown error occurred.</exception>
        public static unsafe Tuple<string, bool> GetTpmInfo()
        {
            byte[] tpmIdBuffer = new byte[400];
            // The native call writes the hybrid flag through a raw pointer to this local byte,
            // which is why the method is unsafe; the stack local stays in place for the call's
            // duration.
            byte isHybrid = 0;

            // The literal 400 must match the length of tpmIdBuffer above.
            long returnVal = NativeDlls.Licence.GetTpmId(tpmIdBuffer, 400, new IntPtr(&isHybrid));
            if (returnVal == Success)
            {
                bool hybrid = isHybrid != 0;
                return new Tuple<string, bool>(
                    Encoding.UTF8.GetString(tpmIdBuffer).Trim('\0'),
                    hybrid);
            }

            if (returnVal == NotFoundError)
            {
                // A missing TPM returns an empty ID and false instead of throwing, unlike
                // IsTpmHybrid, which throws NoTpmException.
                return new Tuple<string, bool>(string.Empty, false);
            }

            throw new Exception("Unknown error");
        }

        /// <summary>
        /// Determine if the active TPM is a hybrid TPM or a Milarex branded TPM.
        /// </summary>
        /// <returns>Returns true if the active TPM is a hybrid, otherwise returns false.</returns>
        /// <exception cref="NoTpmException">Thrown if no TPM is installed.</exception>
        /// <exception cref="Exception">Thrown if an unknown error occurred.</exception>
        public static bool IsTpmHybrid()
        {
            long returnVal = NativeDlls.Licence.IsTpmHybrid();

            if (returnVal == Success)
            {
                return true;
            }
            else if (returnVal == Failure)
            {
                return false;
            }
            else if (returnVal == NotFoundError)
            {
                throw new NoTpmException();
            }

            throw new Exception("Unknown error");
        }

        /// <summary>
        /// Check whether there is room to add a new asmod record to the licence management space of the TPM.
        /// </summary>
        /// <param name="type">The type of record to check space for.</param>
        /// <param name="count">The number of records to check for.</param>
        /// <returns>True if count records can be added to the TPM.</returns>
        public static bool TpmHasSpaceAvailable(RecordType type, uint count = 1)
        {
            long returnVal = NativeDlls.Licence.TpmHasRecordSpace((uint)type, count);

            if (returnVal == Success)
            {
                return true;
            }

            if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long errorCode = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(errorCode, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }

            // As with dongles, any other code, including a missing TPM, is reported as no space.
            return false;
        }

        /// <summary>
        /// Borrows a licence set from the active hardware.
        /// </summary>
        /// <param name="licenceString">The requested set of licences to borrow from the active hardware.</param>
        /// <param name="currentServerTime">The current time.</param>
        /// <param name="encryptPrivateData">An optional parameter that indicates whether the private data embedded into the downloaded legacy licence should be
        /// encrypted or not. Defaults to true.</param>
        /// <returns>Returns a set of client authority licences that make up the borrowed licence set.</returns>
        public static string BorrowLicenceSet(string licenceString, DateTimeOffset currentServerTime, bool encryptPrivateData = true)
        {
            byte[] licenceStringBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            // The borrowed set starts with a buffer the size of the request; a larger result is
            // handled by the size-driven second pass.
            uint resultLicenceBufferSize = (uint)licenceStringBuffer.Length;

            ulong unixTime = ToUnixTime(currentServerTime);

            for (int i = 0; i < 2; i++)
            {
                byte[] resultLicenceBuffer = new byte[resultLicenceBufferSize];

                long returnVal = NativeDlls.Licence.BorrowLicenceSet(
                    licenceStringBuffer,
                    (uint)licenceStringBuffer.Length,
                    resultLicenceBuffer,
                    ref resultLicenceBufferSize,
                    unixTime,
                    encryptPrivateData);

                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(resultLicenceBuffer);
                    return value.Trim('\0');
                }

                if (returnVal == LicenceError)
                {
                    string errorSubject;
                    string errorMessage;
                    string errorSubjectTranslated;
                    string errorMessageTranslated;
                    long licenceError = GetLastError(
                        out errorSubject,
                        out errorMessage,
                        out errorSubjectTranslated,
                        out errorMessageTranslated);
                    throw new LicenceException(
                        licenceError,
                        errorSubject,
                        errorMessage,
                        errorSubjectTranslated,
                        errorMessageTranslated);
                }

                // Unlike most methods here, an unexpected code throws straight away inside the
                // loop instead of breaking out first.
                if (returnVal != BufferSizeError)
                {
                    throw new Exception("An unknown error occurred");
                }
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Returns a previously borrowed licence set back to the active hardware.
        /// </summary>
        /// <param name="licenceString">The licence string to return.</param>
        public static void ReturnLicenceSet(string licenceString)
        {
            byte[] licenceStringBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            long returnVal = NativeDlls.Licence.ReturnLicenceSet(
                licenceStringBuffer,
                (uint)licenceStringBuffer.Length);

            if (returnVal == Success)
            {
                return;
            }

            if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long licenceError = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(
                    licenceError,
                    errorSubject,
                    errorMessage,
                    errorSubjectTranslated,
                    errorMessageTranslated);
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Gets the last error from the Licence module.
        /// </summary>
        /// <param name="errorSubject">A 1 line string describing the error.</param>
        /// <param name="errorMessage">A more detailed description of the error.</param>
        /// <param name="errorSubjectTranslated">A 1 line string describing the error translated.</param>
        /// <param name="errorMessageTranslated">A more detailed description of the error translated.</param>
        /// <returns>Returns the error code. For a description of the error code look in C_Api.h.
        /// If a negative number is returned then it indicates that the error message was too big for the buffer
        /// and the returned value is the string length of the error message buffer that is needed to store it.</returns>
        public static long GetLastError(
            out string errorSubject,
            out string errorMessage,
            out string errorSubjectTranslated,
            out string errorMessageTranslated)
        {
            // The translation API used below needs an active MDF environment, so one is built on
            // first use when none has been set.
            if (MdfEnvironment.ActiveEnvironment is null)
            {
                InitialiseActiveEnvironment();
            }

            // The native call fills these with pointers to translatable text objects, which
            // TranslatableText wraps; the untranslated and translated forms are both read from the
            // same wrapper.
            IntPtr errorSubjectTranslatable = new IntPtr(0);
            IntPtr errorMessageTranslatable = new IntPtr(0);
            long returnVal = NativeDlls.Licence.GetLastError(
                ref errorSubjectTranslatable,
                ref errorMessageTranslatable);

            TranslatableText errorSubjectTranslatableText = new TranslatableText(errorSubjectTranslatable);
            TranslatableText errorMessageTranslatableText = new TranslatableText(errorMessageTranslatable);
            errorSubject = errorSubjectTranslatableText.ToString();
            errorMessage = errorMessageTranslatableText.ToString();
            errorSubjectTranslated = errorSubjectTranslatableText.Translate();
            errorMessageTranslated = errorMessageTranslatableText.Translate();

            return returnVal;
        }

        /// <summary>
        /// Sets the language that errors received from the Licence module via GetLastError are translated to.
        /// </summary>
        /// <param name="languageCode">The languageCode to translate into.</param>
        public static void SetErrorLanguage(string languageCode)
        {
            // The environment must exist before the primary language is set, for the same reason
            // as in GetLastError.
            if (MdfEnvironment.ActiveEnvironment is null)
            {
                InitialiseActiveEnvironment();
            }

            TranslatableText.SetPrimaryLanguage(languageCode);
        }

        /// <summary>
        /// Returns a hashset of the features in the given licence string.
        /// </summary>
        /// <param name="licenceString">The licence string.</param>
        /// <param name="buildDate">The build date. Defaults to DateTimeOffset.UtcNow</param>
        /// <returns>Returns a collection of the features inside a licence.</returns>
        /// <exception cref="LicenceException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static HashSet<string> GetFeatures(string licenceString, DateTimeOffset? buildDate = null)
        {
            // A null build date is sent as 0, as in CheckLicence.
            ulong buildTime = buildDate is null ? 0UL : ToUnixTime(buildDate ?? DateTimeOffset.UtcNow);
            byte[] licenceStringBuffer = Helpers.ToNullTerminatedUtf8(licenceString);

            long returnVal = Success;
            uint stringLength = FeatureBufferSize;
            for (int i = 0; i < 2; i++)
            {
                byte[] featureBuffer = new byte[stringLength];

                returnVal = NativeDlls.Licence.GetFeatures(
                    licenceStringBuffer,
                    (uint)licenceStringBuffer.Length,
                    featureBuffer,
                    ref stringLength,
                    buildTime);
                if (returnVal == Success)
                {
                    string value = Encoding.UTF8.GetString(featureBuffer);
                    // Duplicate features collapse in the set, and an empty but successful result
                    // gives a set holding one empty string.
                    return new HashSet<string>(value.Trim('\0').Split(','));
                }

                if (returnVal != BufferSizeError)
                {
                    break;
                }
            }

            string errorSubject;
            string errorMessage;
            string errorSubjectTranslated;
            string errorMessageTranslated;

            // Still short after the resized pass, which is reported as its own exception rather
            // than through GetLastError.
            if (returnVal == BufferSizeError)
            {
                throw new BadBufferSizeException();
            }

            // Every other failure code is assumed to have left a licence error to read, including
            // codes other than LicenceError.
            long licenceError = GetLastError(
                out errorSubject,
                out errorMessage,
                out errorSubjectTranslated,
                out errorMessageTranslated);
            throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
        }

        /// <summary>
        /// Removes expired licences from the current TPM.
        /// </summary>
        /// <param name="currentServerTime">The current time.</param>
        /// <exception cref="NoTpmException" />
        /// <exception cref="LicenceException" />
        /// <exception cref="Exception">Will be thrown if an unknown error occurs</exception>
        public static void RemoveExpiredTpmLicences(DateTimeOffset currentServerTime)
        {
            ulong unixTime = ToUnixTime(currentServerTime);

            long returnVal = NativeDlls.Licence.RemoveExpiredTpmLicences(unixTime);
            if (returnVal == Success)
            {
                return;
            }

            if (returnVal == NotFoundError)
            {
                throw new NoTpmException();
            }

            if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long licenceError = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Removes expired licences from the dongle with the provided licence plate.
        /// </summary>
        /// <param name="dongleLicencePlate">The licence plate of the dongle to remove licences from.</param>
        /// <param name="currentServerTime">The current time.</param>
        /// <exception cref="LicenceException" />
        /// <exception cref="NoDongleException" />
        /// <exception cref="Exception">Returned if an unknown error occurs</exception>
        public static void RemoveExpiredDongleLicences(string dongleLicencePlate, DateTimeOffset currentServerTime)
        {
            byte[] dongleLicencePlateBuffer = Helpers.ToNullTerminatedUtf8(dongleLicencePlate);

            ulong unixTime = ToUnixTime(currentServerTime);

            long returnVal = NativeDlls.Licence.RemoveExpiredDongleLicences(
                dongleLicencePlateBuffer,
                (uint)dongleLicencePlateBuffer.Length,
                unixTime);
            if (returnVal == Success)
            {
                return;
            }

            if (returnVal == NotFoundError)
            {
                throw new NoDongleException();
            }

            if (returnVal == LicenceError)
            {
                string errorSubject;
                string errorMessage;
                string errorSubjectTranslated;
                string errorMessageTranslated;
                long licenceError = GetLastError(
                    out errorSubject,
                    out errorMessage,
                    out errorSubjectTranslated,
                    out errorMessageTranslated);
                throw new LicenceException(licenceError, errorSubject, errorMessage, errorSubjectTranslated, errorMessageTranslated);
            }

            throw new Exception("An unknown error occurred");
        }

        /// <summary>
        /// Gets the Sentinel HASP driver version of an installed driver.
        /// </summary>
        /// <returns>A string containing the HASP driver version.</returns>
        public static string HaspDriverVersion()
        {
            uint stringLength = GenericBufferSize;
            // Any failure, not only a short buffer, earns a second attempt, and a driver that
            // cannot be queried yields an empty string, which GetDongleLicencePlates reads as no
            // driver.
            for (int i = 0; i < 2; i++)
            {
                byte[] hostIdBuffer = new byte[stringLength];

                long returnVal = NativeDlls.Licence.GetHaspDriverVersion(hostIdBuffer, ref stringLength);
                if (returnVal == Success)
                {
                    return Encoding.UTF8.GetString(hostIdBuffer).Trim('\0');
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Will re-fetch the session id and licence info for the cached sessions.
        /// </summary>
        /// <returns>Whether the reset was successful or not.</returns>
        public static bool ResetCache()
        {
            long returnVal = NativeDlls.Licence.ResetCache();
            return returnVal == Success;
        }

        /// <summary>
        /// Clear all session id list and serialised licences for product session caches.
        /// </summary>
        public static void ClearCache()
        {
            NativeDlls.Licence.ClearCache();
        }

        /// <summary>
        /// Adds a session of the provided product to the cache.
        /// </summary>
        /// <param name="productName">The product name of the session to cache.</param>
        /// <param name="sessionIdList">The session ids of the session to cache.</param>
        /// <param name="milarexUserName">The name of the milarex user.</param>
        /// <param name="licenceString">The licence string of the session to cache.</param>
        /// <param name="featureString">The features of the session to cache.</param>
        /// <param name="licenceType">Was the host information able to be retrieved when creating the password associated with this licence.</param>
        /// <param name="expiryTime">The time the licence expires.</param>
        /// <returns>True if session was added successfully.</returns>
        public static bool AddCachedSession(
            string productName,
            List<int> sessionIdList,
            string milarexUserName,
            string licenceString,
            string featureString,
            string licenceType,
            long expiryTime)
        {
            return NativeDlls.Licence.AddCachedSession(
                Helpers.ToNullTerminatedUtf8(productName),
                Helpers.ToNullTerminatedUtf8(string.Join(",", sessionIdList)),
                Helpers.ToNullTerminatedUtf8(milarexUserName),
                Helpers.ToNullTerminatedUtf8(licenceString),
                Helpers.ToNullTerminatedUtf8(featureString),
                Helpers.ToNullTerminatedUtf8(licenceType),
                expiryTime) == Success;
        }

        /// <summary>
        /// Will request the cached session of the provided type.
        /// </summary>
        /// <param name="productName">The product name of the session to request.</param>
        /// <param name="requiredSessionId">The session id that the session must have.</param>
        /// <param name="requiredFeatures">The features that the session must have.</param>
        /// <returns>The session id, email, serialised licence, feature string and authentication type.</returns>
        public static Tuple<int?, string, string, string, string> RequestCachedSessionForProduct(
            string productName,
            int? requiredSessionId = null,
            HashSet<string> requiredFeatures = null)
        {
            // One shared length serves all five output buffers; on BufferSizeError the native call
            // updates it and every buffer is reallocated at that size on the next pass.
            uint bufferLength = FeatureBufferSize;
            for (int i = 0; i < 2; i++)
            {
                byte[] productNameBuffer = Helpers.ToNullTerminatedUtf8(productName);
                byte[] sessionIdBuffer = new byte[bufferLength];
                byte[] emailBuffer = new byte[bufferLength];
                byte[] serialisedLicenceBuffer = new byte[bufferLength];
                byte[] featureStringBuffer = new byte[bufferLength];
                byte[] authorisationTypeBuffer = new byte[bufferLength];

                long returnVal = NativeDlls.Licence.RequestCachedSessionForProduct(
                    productNameBuffer,
                    sessionIdBuffer,
                    emailBuffer,
                    serialisedLicenceBuffer,
                    featureStringBuffer,
                    authorisationTypeBuffer,
                    ref bufferLength);
                if (returnVal == BufferSizeError)
                {
                    continue;
                }

                if (returnVal != Success)
                {
                    return null;
                }

                int? sessionId = null;

                // Session IDs come back comma-separated; a required ID is matched by its exact
                // decimal text against each entry.
                List<string> sessions = Encoding.UTF8.GetString(sessionIdBuffer).Trim('\0').Split(',').ToList();
                if (requiredSessionId != null)
                {
                    if (!sessions.Contains(requiredSessionId.ToString()))
                    {
                        return null;
                    }

                    sessionId = requiredSessionId;
                }
                else if (int.TryParse(sessions.First(), out int parsedSessionId))
                {
                    sessionId = parsedSessionId;
                }

                string featureString = Encoding.UTF8.GetString(featureStringBuffer).Trim('\0');
                if (requiredFeatures != null)
                {
                    foreach (string featureString2 in requiredFeatures)
                    {
                        // This is a substring test on the whole feature string, so a required
                        // feature "A" also matches a cached feature such as "AB".
                        if (!featureString.Contains(featureString2))
                        {
                            return null;
                        }
                    }
                }

                Tuple<int?, string, string, string, string> cachedSession = new Tuple<int?, string, string, string, string>(
                    sessionId,
                    Encoding.UTF8.GetString(emailBuffer).Trim('\0'),
                    Encoding.UTF8.GetString(serialisedLicenceBuffer).Trim('\0'),
                    featureString,
                    Encoding.UTF8.GetString(authorisationTypeBuffer).Trim('\0'));

                // Non-short-circuit & evaluates all four tests, which is harmless here since none
                // has side effects. If any of email, licence, features or authorisation type is
                // empty, the loop goes round again and asks once more, then returns null.
                if (!string.IsNullOrEmpty(cachedSession.Item2) &
                    !string.IsNullOrEmpty(cachedSession.Item3) &
                    !string.IsNullOrEmpty(cachedSession.Item4) &
                    !string.IsNullOrEmpty(cachedSession.Item5))
                {
                    return cachedSession;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the given DateTimeOffset to a time in seconds since the unix epoch.
        /// </summary>
        /// <param name="time">The given DateTimeOffset.</param>
        /// <returns>A time in seconds since the unix epoch.</returns>
        private static ulong ToUnixTime(DateTimeOffset time)
        {
            // Seconds since 1970-01-01 UTC with the fraction dropped; for example
            // 1970-01-01T00:01:30Z gives 90. A time before the epoch gives a negative double,
            // which has no defined result when cast to ulong.
            return (ulong)(time.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds;
        }

        /// <summary>
        /// Attempts to initialise an MDF environment, to be used with the Translation API.
        /// </summary>
        private static void InitialiseActiveEnvironment()
        {
            // All MDF paths default to this assembly's folder; only the etc path changes, and only
            // when the standalone library is found.
            string thisPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string mdfBinaryPath = thisPath;
            string mdfShlibPath = thisPath;
            string mdfEtcPath = thisPath;
            string capiDllPath = null; // If set, we will redirect the loading of Capi dlls to this path
            bool capiFound = false;

            // Local Capi beside this assembly or in its bin folder?
            string localCapi = Path.Combine(thisPath, "mdf_c_licence.dll");
            if (File.Exists(localCapi))
            {
                capiDllPath = localCapi;
                capiFound = true;
            }

            string localCapi2 = Path.Combine(thisPath, "bin", "mdf_c_licence.dll");
            if (!capiFound && File.Exists(localCapi2))
            {
                capiDllPath = localCapi2;
                capiFound = true;
            }

            // The project folder is found by going up four directories from this assembly, and the
            // standalone build sits beside it with "_standalone" appended to its name; fewer than
            // four parent levels would end with a null path.
            if (!capiFound)
            {
                // If not local, look in the standalone sibling of the project folder
                string projectFolder = thisPath;
                const int NumberOfPathsToReachProjectParent = 4;
                for (int i = 0; i < NumberOfPathsToReachProjectParent; ++i)
                {
                    projectFolder = Path.GetDirectoryName(projectFolder);
                }

                string capiStandalone = projectFolder + "_standalone";
                capiStandalone = Path.Combine(capiStandalone, "mdf", "capi", "license", "mdf_c_licence.dll");
                if (File.Exists(capiStandalone))
                {
                    capiDllPath = capiStandalone;

                    // Update the etc path, so that it can find certificates etc.
                    string candidateMdfEtcPath = Path.Combine(projectFolder, "mdf", "etc");
                    // Certificates and similar files are looked for under the project folder, not
                    // under the standalone one where the library was found.
                    mdfEtcPath = candidateMdfEtcPath;
                }
            }

            MdfEnvironment.ActiveEnvironment = new MdfEnvironment
            {
                CompanyName = "Milarex",
                ProductName = "Account",
                ProductFamily = string.Empty,
                ResourceName = string.Empty,
                FeatureName = string.Empty,
                ApplicationBinaryPath = string.Empty,
                MdfBinaryPath = mdfBinaryPath,
                MdfShlibPath = mdfShlibPath,
                MdfEtcPath = mdfEtcPath,
                DllGetPathRedirect = (string dllName) =>
                {
                    // If we don't have access to the Capi dll, then we need to load it from a different location
                    if ((dllName == "mdf_translation.dll" || dllName == "mdf_system.dll") &&
                        capiDllPath != null)
                    {
                        return capiDllPath;
                    }

                    return null;
                }
            };

            // The environment is assigned before initialisation, so if this call throws, a partly
            // set-up environment stays active and later calls will not build it again.
            MdfEnvironment.ActiveEnvironment.InitialiseApplicationInformation();
        }
    }

    /// <summary>
    /// Native methods.
    /// </summary>
    internal static class NativeDlls
    {
        /// <summary>
        /// Lazy loads the native library once on first use and shares it thread-safely. On failure
        /// the stored value is null, so every later call fails with NullReferenceException rather
        /// than trying to load again.
        /// </summary>
        private static Lazy<NativeMethods.LicenceDll> licence =
            new Lazy<NativeMethods.LicenceDll>(() =>
            {
                string thisPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // The shared memory core is loaded first, from the same three places as the
                // licence library, so it is already in the process when the licence library needs
                // it; if it is found nowhere, loading carries on without it.
                try
                {
                    // Load shared memory core directly if it's available
                    string sharedMemoryCorePath = Path.Combine(thisPath, "mdf_sharedmemorycore.dll");
                    if (File.Exists(sharedMemoryCorePath))
                    {
                        Win32NativeMethods.LoadLibrary(sharedMemoryCorePath);
                    }
                    else
                    {
                        sharedMemoryCorePath = Path.Combine(thisPath, "bin", "mdf_sharedmemorycore.dll");
                        if (File.Exists(sharedMemoryCorePath))
                        {
                            Win32NativeMethods.LoadLibrary(sharedMemoryCorePath);
                        }
                        else
                        {
                            sharedMemoryCorePath = thisPath;
                            for (int i = 0; i < 4; i++)
                            {
                                sharedMemoryCorePath = Path.GetDirectoryName(sharedMemoryCorePath);
                            }

                            sharedMemoryCorePath = Path.Combine(sharedMemoryCorePath, "mdf", "shlib", "mdf_sharedmemorycore.dll");

                            if (File.Exists(sharedMemoryCorePath))
                            {
                                Win32NativeMethods.LoadLibrary(sharedMemoryCorePath);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The formatted message is built and then discarded, so the failure leaves no
                    // record.
                    string.Format(
                        "Failed to load {0}.\nError: {1}\nMessage: {2}\nWin32 Error: {3}",
                        "mdf_sharedmemorycore.dll",
                        e,
                        e.Message,
                        Marshal.GetLastWin32Error());
                    return null;
                }

                try
                {
                    // Load licence directly if it's available
                    string mdfLicensePath = Path.Combine(thisPath, "mdf_c_licence.dll");
                    if (File.Exists(mdfLicensePath))
                    {
                        return new NativeMethods.LicenceDll(Win32NativeMethods.LoadLibrary(mdfLicensePath));
                    }
                    else
                    {
                        mdfLicensePath = Path.Combine(thisPath, "bin", "mdf_c_licence.dll");
                        if (File.Exists(mdfLicensePath))
                        {
                            return new NativeMethods.LicenceDll(Win32NativeMethods.LoadLibrary(mdfLicensePath));
                        }
                        else
                        {
                            mdfLicensePath = thisPath;
                            for (int i = 0; i < 4; i++)
                            {
                                mdfLicensePath = Path.GetDirectoryName(mdfLicensePath);
                            }

                            // The same four-levels-up project folder with "_standalone" appended
                            // is used as in InitialiseActiveEnvironment; the two searches must
                            // stay in step.
                            mdfLicensePath = mdfLicensePath + "_standalone";
                            mdfLicensePath = Path.Combine(mdfLicensePath, "mdf", "capi", "license", "mdf_c_licence.dll");

                            if (File.Exists(mdfLicensePath))
                            {
                                return new NativeMethods.LicenceDll(Win32NativeMethods.LoadLibrary(mdfLicensePath));
                            }
                        }

                        // Otherwise try to load using the base mdf mechanisms
                        return new NativeMethods.LicenceDll(MdfEnvironment.ActiveEnvironment.LoadDll("mdf_license.dll"));
                    }
                }
                catch (Exception e)
                {
                    string.Format(
                        "Failed to load {0}.\nError: {1}\nMessage: {2}",
                        "mdf_c_licence.dll",
                        e,
                        e.Message);
                    return null;
                }
            });

        internal static NativeMethods.LicenceDll Licence => licence.Value;
    }

    /// <summary>
    /// A custom exception that is thrown when an error is returned from the Licence module.
    /// </summary>
    public class LicenceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenceException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorSubject">A 1 line message describing the error.</param>
        /// <param name="errorMessage">A detailed description of the error.</param>
        /// <param name="errorSubjectTranslated">A 1 line message describing the error translated.</param>
        /// <param name="errorMessageTranslated">A detailed description of the error translated.</param>
        public LicenceException(
            long errorCode,
            string errorSubject,
            string errorMessage,
            string errorSubjectTranslated,
            string errorMessageTranslated)
            : base($"L-{errorCode} {errorSubjectTranslated}\n{errorMessageTranslated}")
        {
            this.ErrorCode = errorCode;
            this.ErrorSubject = errorSubject;
            this.ErrorMessage = errorMessage;
            this.ErrorSubjectTranslated = errorSubjectTranslated;
            this.ErrorMessageTranslated = errorMessageTranslated;
        }

        /// <summary>
        /// Gets the error code from the licensing module.
        /// </summary>
        public long ErrorCode { get; }

        /// <summary>
        /// Gets a 1 line description of the error.
        /// </summary>
        public string ErrorSubject { get; }

        /// <summary>
        /// Gets a detailed error message from the licensing module.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Gets a 1 line description of the error translated.
        /// </summary>
        public string ErrorSubjectTranslated { get; }

        /// <summary>
        /// Gets a detailed error message from the licensing module translated.
        /// </summary>
        public string ErrorMessageTranslated { get; }
    }

    /// <summary>
    /// A custom exception that is thrown when the licence encounters a NotFound error that refers to a missing
    /// dongle.
    /// </summary>
    public class NoDongleException : Exception
    {
        /// <inheritdoc />
        public NoDongleException()
        {
        }

        /// <inheritdoc />
        public NoDongleException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public NoDongleException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A custom exception that is thrown when the licence encounters a NotFound error that refers to a missing TPM.
    /// </summary>
    public class NoTpmException : Exception
    {
        /// <inheritdoc />
        public NoTpmException()
        {
        }

        /// <inheritdoc />
        public NoTpmException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public NoTpmException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A custom exception that is thrown when the buffer passed into GetFeatures was too small.
    /// </summary>
    public class BadBufferSizeException : Exception
    {
        /// <inheritdoc />
        public BadBufferSizeException()
        {
        }

        /// <inheritdoc />
        public BadBufferSizeException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public BadBufferSizeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
