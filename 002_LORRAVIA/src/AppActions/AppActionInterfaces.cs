/*
 * Synchronous and Task-based action contracts that share a base carrying a Guid and a name, plus
 * matching undo and redo callback contracts. Each operation reports its outcome as a bool.
 */
using System.Threading.Tasks;
using System;

namespace LORRAVIA.AppActions
{
    public interface _IAppAction
    {
        Guid UID { get; }
        string Name { get; }
    }
    public interface IAppAction : _IAppAction
    {
        bool Do();    
    }
    public interface IAppActionCallback
    {
        bool OnUndo();
        bool OnRedo();
    }

    public interface IAsyncAppAction : _IAppAction
    {
        Task<bool> DoAsync();
    }

    public interface IAsyncAppActionCallback
    {
        Task<bool> OnUndoAsync();
        Task<bool> OnRedoAsync();
    }
}
