/*
 * Holds the state of one license session shared by several connection handles, which count
 * themselves in through IncrementReferenceCount and out through DecrementReferenceCount; the last
 * one out makes it ask the connector to release the license and wait for that. The RaiseEvent
 * methods are its input: each stores any new state first, then fires the matching event, so
 * handlers read updated values. Exceptions from handlers are logged, not passed back to the
 * caller.
 */
using System;
using System.Collections.Generic;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;
using Milarex.Libraries.Logging;

namespace Milarex.AccountServices
{
    internal class MilarexAccountLicenseSession
    {
        /// <summary>
        /// Guards only _referenceCount and _disconnected; the license properties and events are set
        /// without it.
        /// </summary>
        private readonly object _accessMutex = new object();
        private readonly MilarexAccountServiceConnector _serviceConnector;
        private readonly Milarex.Libraries.Logging.ILogger _log;
        private readonly int _licenseSessionId;
        private readonly int _sessionId;
        private bool _disconnected;
        private int _referenceCount;

        public event Action LicenseUpdated;

        public event Action LicenseRenewFailed;

        public event Action LicenseSuspended;

        public event Action LicenseResumed;

        public event Action LicenseExpired;

        public event Action LicenseRevoked;

        public event Action LicenseInvalid;

        public string LicenseType { get; set; }

        public string LicenseHostName { get; set; }

        public string LicenseHostType { get; set; }

        public string LicenseString { get; set; }

        public DateTimeOffset? ExpirationDate { get; set; }

        /// <summary>
        /// Recomputed on every read from the connector's server time and clamped at zero once past,
        /// e.g. expiring at 10:00 and read at 10:05 gives minus five minutes, returned as
        /// TimeSpan.Zero; null when there is no expiration date.
        /// </summary>
        public TimeSpan? TimeTillExpiry
        {
            get
            {
                var timeLeft = ExpirationDate - _serviceConnector.GetServerTime();
                if (!timeLeft.HasValue)
                {
                    return null;
                }
                return timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Unused
        /// </summary>
        public TimeSpan? UserInactivityTimeout { get; set; }

        public IReadOnlyList<MilarexAccountProductLicenseInfo> ProductLicenses { get; set; }

        /// <summary>
        /// For the constructor.
        /// </summary>
        /// <param name="sessionId"></param>
        public MilarexAccountLicenseSession(MilarexAccountServiceConnector serviceConnector, int licenseSessionId, int sessionId, Milarex.Libraries.Logging.ILogger log)
        {
            _log = log;
            _serviceConnector = serviceConnector;
            _licenseSessionId = licenseSessionId;
            _sessionId = sessionId;
        }

        /// <summary>
        /// Per instance count of global license sessions
        /// </summary>
        public void IncrementReferenceCount()
        {
            lock (_accessMutex)
            {
                _referenceCount++;
            }
        }

        /// <summary>
        /// Per instance count of global license sessions
        /// </summary>
        public void DecrementReferenceCount()
        {
            bool releaseLicense;
            lock (_accessMutex)
            {
                // A decrement with no matching increment is logged as critical and ignored, so the
                // count never goes below zero.
                if (_referenceCount <= 0)
                {
                    _log.Critical($"Called {nameof(MilarexAccountLicenseSession)}.{nameof(DecrementReferenceCount)} when reference count was {_referenceCount}!");
                    return;
                }

                _referenceCount--;

                releaseLicense = _referenceCount == 0;
                // True only once the count has reached zero.
                _disconnected = releaseLicense;
            }

            // The release call runs outside the lock and blocks until it finishes; a failed
            // release surfaces here as an AggregateException.
            if (releaseLicense)
            {
                _serviceConnector.ReleaseLicense(_licenseSessionId).Wait();
            }
        }

        /// <param name="newLicenseInfo"></param>
        public void RaiseEventLicenseUpdated(BrokerLicenseSessionInfo newLicenseInfo)
        {
            LicenseString = newLicenseInfo.LicenseString;
            LicenseType = newLicenseInfo.LicenseType;
            ExpirationDate = newLicenseInfo.ExpirationDate;
            ProductLicenses = newLicenseInfo.ProductLicenses;
            LicenseHostName = newLicenseInfo.LicenseHostName;
            LicenseHostType = newLicenseInfo.LicenseHostType;

            try
            {
                // If a handler throws, handlers later in the invocation list do not run for this
                // raise; the exception is logged below.
                LicenseUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseUpdated)} event handler.");
            }
        }

        public void RaiseEventLicenseRenewFailed()
        {
            try
            {
                LicenseRenewFailed?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseRenewFailed)} event handler.");
            }
        }

        public void RaiseEventLicenseSuspended()
        {
            // Set before the event fires so handlers already see IsSuspended as true;
            // RaiseEventLicenseResumed clears it the same way.
            IsSuspended = true;

            try
            {
                LicenseSuspended?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseSuspended)} event handler.");
            }
        }

        public void RaiseEventLicenseResumed()
        {
            IsSuspended = false;

            try
            {
                LicenseResumed?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseResumed)} event handler.");
            }
        }

        public void RaiseEventLicenseExpired()
        {
            try
            {
                LicenseExpired?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseExpired)} event handler.");
            }
        }

        public void RaiseEventLicenseRevoked()
        {
            try
            {
                LicenseRevoked?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseRevoked)} event handler.");
            }
        }

        public void RaiseEventLicenseInvalid()
        {
            try
            {
                LicenseInvalid?.Invoke();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Unhandled exception in {nameof(LicenseInvalid)} event handler.");
            }
        }

        /// <summary>
        /// Passes both the license session id and the owning session id to the connector and
        /// returns its task without waiting.
        /// </summary>
        public System.Threading.Tasks.Task<MilarexAccountReturnValue<bool>> HotswapLicense()
        {
            return _serviceConnector.HotswapLicense(_licenseSessionId, _sessionId);
        }

        public bool IsSuspended { get; set; }
        /// <summary>
        /// Set apart from the constructor's licenseSessionId argument, which is kept in
        /// _licenseSessionId; this property reads 0 until something assigns it.
        /// </summary>
        public int LicenseSessionId { get; set; }
    }
}
