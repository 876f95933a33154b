/*
 * Implements the dispose pattern: Dispose() runs both hooks and suppresses finalization, while the
 * finalizer runs only DisposeUnmanagedResources.
 */
using System;

namespace Milarex.AccountServices
{
    internal class BrokerDisposableBase : IDisposable
    {
        private bool _disposed;

        ~BrokerDisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            // The _disposed flag turns repeat calls into no-ops, so each hook runs at most once.
            if (!_disposed)
            {
                if (disposeManagedResources)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();
                _disposed = true;
            }
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeUnmanagedResources()
        {
        }
    }
}
