/*
 * Synchronous and Task-based contracts for saving and restoring application state under a given
 * name. Both share a read-only BaseState string from their common base interface.
 */
using System.Threading.Tasks;
using System;

namespace LORRAVIA.AppActions
{
    public interface _IAppStateDatabase
    {
        String BaseState
        {
            get;
        }
    }
    public interface IAppStateDatabase : _IAppStateDatabase
    {
        void SaveState(string name);
        void RestoreState(string name);
    }
    public interface IAsyncAppStateDatabase : _IAppStateDatabase
    {
        Task SaveStateAsync(string name);
        Task RestoreStateAsync(string name);
    }
}
