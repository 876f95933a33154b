/*
 * Gives each consumer its own handle on a shared license session: creating one raises the
 * session's reference count, and Disconnect, also reached through Dispose, lowers it once. Each
 * event accessor forwards the handler to the matching session event and records it in a per-event
 * set, so Disconnect can detach the handlers added through this handle while those added through
 * other handles stay attached. Every property reads straight through to the session, so all
 * handles on one session see the same values.
 */
using System;
using System.Collections.Generic;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;

namespace Milarex.AccountServices
{
    [Serializable]
    internal class MilarexAccountLicenseSessionConnectionInstance : BrokerDisposableBase, IMilarexAccountLicenseSession
    {
        /// <summary>
        /// Shared with other handles; assigned only in the constructor.
        /// </summary>
        private MilarexAccountLicenseSession _session;
        private bool _disconnected;

        public MilarexAccountLicenseSessionConnectionInstance(MilarexAccountLicenseSession session)
        {
            _session = session;
            // Counted at construction, so every instance needs a matching Disconnect or Dispose
            // before the session can release its license.
            _session.IncrementReferenceCount();
        }

        /// <summary>
        /// Only the Dispose() path reaches here; the finalizer passes false and skips it, so a
        /// handle left to the garbage collector never lowers the session's count.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            Disconnect();
        }

        /// <summary>
        /// Serializes subscription changes and the first check in Disconnect on this handle; it is
        /// separate from the session's own lock.
        /// </summary>
        private readonly object _accessMutex = new object();
        
        /// <summary>
        /// Holds the handlers of the LicenseUpdated event; each set below holds the handlers of the
        /// event it is named after.
        /// </summary>
        private HashSet<Action> _eventSubscriptionsLicenseRenewed = new HashSet<Action>();
        private HashSet<Action> _eventSubscriptionsLicenseRenewFailed = new HashSet<Action>();
        private HashSet<Action> _eventSubscriptionsLicenseSuspended = new HashSet<Action>();
        private HashSet<Action> _eventSubscriptionsLicenseResumed = new HashSet<Action>();
        private HashSet<Action> _eventSubscriptionsLicenseInvalid = new HashSet<Action>();
        private HashSet<Action> _eventSubscriptionsLicenseExpired = new HashSet<Action>();
        private HashSet<Action> _eventSubscriptionsLicenseRevoked = new HashSet<Action>();

        /// <summary>
        /// Records the handler and subscribes it on the session under the same lock; removal undoes
        /// both steps.
        /// </summary>
        public event Action LicenseUpdated
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseRenewed.Add(value);
                    _session.LicenseUpdated += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseRenewed.Remove(value);
                    _session.LicenseUpdated -= value;
                }
            }
        }

        public event Action LicenseRenewFailed
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseRenewFailed.Add(value);
                    _session.LicenseRenewFailed += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseRenewFailed.Remove(value);
                    _session.LicenseRenewFailed -= value;
                }
            }
        }

        public event Action LicenseSuspended
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseSuspended.Add(value);
                    _session.LicenseSuspended += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseSuspended.Remove(value);
                    _session.LicenseSuspended -= value;
                }
            }
        }

        public event Action LicenseResumed
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseResumed.Add(value);
                    _session.LicenseResumed += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseResumed.Remove(value);
                    _session.LicenseResumed -= value;
                }
            }
        }

        public event Action LicenseInvalid
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseInvalid.Add(value);
                    _session.LicenseInvalid += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseInvalid.Remove(value);
                    _session.LicenseInvalid -= value;
                }
            }
        }

        public event Action LicenseExpired
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseExpired.Add(value);
                    _session.LicenseExpired += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseExpired.Remove(value);
                    _session.LicenseExpired -= value;
                }
            }
        }

        public event Action LicenseRevoked
        {
            add
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseRevoked.Add(value);
                    _session.LicenseRevoked += value;
                }
            }
            remove
            {
                lock (_accessMutex)
                {
                    _eventSubscriptionsLicenseRevoked.Remove(value);
                    _session.LicenseRevoked -= value;
                }
            }
        }

        public string LicenseType => _session.LicenseType;

        /// <summary>
        /// Host name of the primary Dongle for hosted licenses. The host name of the computer if using a locally locked license.
        /// </summary>
        public string LicenseHostName => _session.LicenseHostName;

        /// <summary>
        /// Host type of the primary Dongle for hosted licenses. The host type of the computer if using a locally locked license.
        /// </summary>
        public string LicenseHostType => _session.LicenseHostType;

        public string LicenseString => _session.LicenseString;

        public DateTimeOffset? ExpirationDate => _session.ExpirationDate;

        /// <summary>
        /// Computed by the session on each read, so two reads can differ.
        /// </summary>
        public TimeSpan? TimeTillExpiry => _session.TimeTillExpiry;

        /// <summary>
        /// Unused. Will be null. 
        /// </summary>
        public TimeSpan? UserInactivityTimeout => _session.UserInactivityTimeout;

        public IReadOnlyList<MilarexAccountProductLicenseInfo> ProductLicenses => _session.ProductLicenses;

        /// <summary>
        /// Reflects the most recent suspended or resumed raise on the shared session.
        /// </summary>
        public bool IsSuspended => _session.IsSuspended;
        public int LicenseSessionId => _session.LicenseSessionId;

        /// <summary>
        /// The flag is checked and set under the lock, so repeated or concurrent calls run the
        /// teardown once; a later call returns at once without touching the count.
        /// </summary>
        public void Disconnect()
        {
            lock (_accessMutex)
            {
                if (_disconnected)
                {
                    return;
                }

                _disconnected = true;
            }

            // Detaches every handler recorded through this handle, event by event, before the
            // count is lowered.
            foreach (var subscription in _eventSubscriptionsLicenseRenewed)
            {
                _session.LicenseUpdated -= subscription;
            }

            foreach (var subscription in _eventSubscriptionsLicenseRenewFailed)
            {
                _session.LicenseRenewFailed -= subscription;
            }

            foreach (var subscription in _eventSubscriptionsLicenseSuspended)
            {
                _session.LicenseSuspended -= subscription;
            }

            foreach (var subscription in _eventSubscriptionsLicenseResumed)
            {
                _session.LicenseResumed -= subscription;
            }

            foreach (var subscription in _eventSubscriptionsLicenseInvalid)
            {
                _session.LicenseInvalid -= subscription;
            }

            foreach (var subscription in _eventSubscriptionsLicenseExpired)
            {
                _session.LicenseExpired -= subscription;
            }

            foreach (var subscription in _eventSubscriptionsLicenseRevoked)
            {
                _session.LicenseRevoked -= subscription;
            }

            // Lowering the count last means the license is released only after this handle's
            // handlers are gone; if this was the last handle, the call blocks until the release
            // completes.
            _session.DecrementReferenceCount();
        }

        /// <summary>
        /// Delegates to the shared session and returns its task without waiting.
        /// </summary>
        public System.Threading.Tasks.Task<MilarexAccountReturnValue<bool>> HotswapLicense()
        {
            return _session.HotswapLicense();
        }
    }
}
