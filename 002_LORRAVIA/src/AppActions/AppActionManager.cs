/*
 * Records app actions on an undo/redo timeline and ties each entry to an app state snapshot saved
 * under the action's UID in an optional state database. Do and DoAsync run an action, call the
 * listeners, save the snapshot and push the action, and on failure they restore the previous
 * snapshot. Undo restores the snapshot before the pointer and calls the action's undo callback.
 * Redo restores the next action's snapshot and calls its redo callback. Each successful move
 * raises TimelineChanged with a read-only view, and errors surface as AppActionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LORRAVIA.AppActions
{
    /// <summary>
    /// Shared identity for every kind of action; the manager stores actions as this type and picks
    /// callbacks by testing the concrete interfaces.
    /// </summary>
    public interface _IAppAction
    {
        string Name { get; }
        Guid UID { get; }
    }

    public interface IAppAction : _IAppAction
    {
        /// <returns>True on success</returns>
        bool Do();
    }

    /// <summary>
    /// An action that implements neither callback interface counts as undoing and redoing
    /// successfully, and no callback is called for it.
    /// </summary>
    public interface IAppActionCallback : _IAppAction
    {
        /// <returns>True on success</returns>
        bool OnUndo();
        /// <returns>True on success</returns>
        bool OnRedo();
    }

    public interface IAsyncAppAction : _IAppAction
    {
        /// <returns>True on success</returns>
        Task<bool> DoAsync();
    }

    public interface IAsyncAppActionCallback : _IAppAction
    {
        /// <returns>True on success</returns>
        Task<bool> OnUndoAsync();
        /// <returns>True on success</returns>
        Task<bool> OnRedoAsync();
    }

    /// <summary>
    /// Value snapshot of an action as seen through the read-only timeline, with the Guid UID
    /// already turned into a string.
    /// </summary>
    public struct AppActionInfo
    {
        public readonly string UID;
        public readonly string Name;

        public AppActionInfo(string name, string uid)
        {
            Name = name;
            UID = uid;
        }
    }

    public sealed class AppActionManager
    {
        /// <summary>
        /// Pointer is -1 when nothing has been done, and Last and Next are null where no such entry
        /// exists.
        /// </summary>
        public interface IReadOnlyTimeline<T> where T : struct
        {
            int Pointer { get; }
            T? Last { get; }
            T? Next { get; }
            int Count { get; }
            IReadOnlyList<T> Items { get; }
            IReadOnlyList<T> GetItems(int index, int count, bool reverse = false);
        }

        public delegate void TimelineChangedHandler(IReadOnlyTimeline<AppActionInfo> sender);

        public event TimelineChangedHandler TimelineChanged;

        /// <summary>
        /// PostDo runs after a first Do and after each Redo, PostUndo runs after an undo, and
        /// PreAdd can veto adding a newly done action by returning false; any of the three may be
        /// null.
        /// </summary>
        public sealed class Listeners
        {
            public delegate void Listener(_IAppAction action);
            public delegate bool PreviewListener(_IAppAction action);

            public readonly Listener PostDo;
            public readonly Listener PostUndo;
            public readonly PreviewListener PreAdd;

            public Listeners(Listener postDo, Listener postUndo, PreviewListener preAdd)
            {
                PostDo = postDo;
                PostUndo = postUndo;
                PreAdd = preAdd;
            }
        }

        /// <summary>
        /// List of entries with a pointer to the most recent done entry; the entries after the
        /// pointer form the redo branch.
        /// </summary>
        private class _Timeline<T>
        {
            protected int _pointer = -1;
            protected readonly List<T> _stack = new List<T>();

            public int Pointer => _pointer;
            /// <summary>
            /// AtEnd also holds on an empty list, since -1 equals 0 - 1, so an empty timeline has
            /// nothing to undo or redo.
            /// </summary>
            public bool AtStart => _pointer == -1;
            public bool AtEnd => _pointer == _stack.Count - 1;
            /// <summary>
            /// Last and Next index the list directly, so callers check AtStart or AtEnd first or
            /// they get an out-of-range exception.
            /// </summary>
            public T Last => _stack[_pointer];
            public T Next => _stack[_pointer + 1];

            private void _assert(int index)
            {
            }

            /// <summary>
            /// Removes every entry after head when head is not the last index, which discards the
            /// redo branch.
            /// </summary>
            private void _setHead(int head)
            {
                if (AtEnd == false)
                    _stack.RemoveRange(head + 1, _stack.Count - head - 1);
            }

            /// <summary>
            /// Appends when the pointer moves past the end, and otherwise overwrites and truncates.
            /// Example: with entries [A,B,C] and pointer 0, Add(D) moves the pointer to 1, replaces
            /// B with D and removes C, leaving [A,D].
            /// </summary>
            public void Add(T frame)
            {
                _pointer++;

                if (_pointer == _stack.Count)
                    _stack.Add(frame);
                else
                {
                    _stack[_pointer] = frame;
                    _setHead(_pointer);
                }
            }

            public T At(int index)
            {
                _assert(index);
                return _stack[index];
            }

            /// <summary>
            /// Moves the pointer without touching the entries, so redo entries stay available; -1
            /// means the start.
            /// </summary>
            public void GoTo(int index)
            {
                _assert(index);
                _pointer = index;
            }

            public void Advance(int offset)
            {
                _pointer += offset;
                _assert(_pointer);
            }
        }

        enum ExceptionType
        {
            NoUndo,
            NoRedo,
            UndoFailed,
            NotUndoableUntilTarget,
            NotRedoableUntilTarget,
            TargetNotFound
        }

        /// <summary>
        /// Builds the message for an error type; the first parameter is read as a UID string for
        /// TargetNotFound and as the action for the action-specific types.
        /// </summary>
        private static AppActionException _exception(ExceptionType type, params object[] p)
        {
            string p_uid(object[] parms) => (string)parms[0];
            _IAppAction p_action(object[] parms) => (_IAppAction)parms[0];

            var msg =
                type == ExceptionType.NoUndo ? "No action to undo" :
                type == ExceptionType.NoRedo ? "No action to redo" :
                type == ExceptionType.UndoFailed ? $"Could not undo action {p_action(p).UID} \"{p_action(p).Name}\"" :
                type == ExceptionType.NotUndoableUntilTarget ? $"One or more actions until {p_action(p).UID} \"{p_action(p).Name}\" are not undoable." :
                type == ExceptionType.NotRedoableUntilTarget ? $"One or more actions until {p_action(p).UID} \"{p_action(p).Name}\" are not redoable." :
                type == ExceptionType.TargetNotFound ? $"Action {p_uid(p)} not found." :
                null;

            return new AppActionException(msg);
        }

        public bool AnyToUndo => !_timeline.AtStart;
        public bool AnyToRedo => !_timeline.AtEnd;
        public IReadOnlyTimeline<AppActionInfo> Timeline => _timeline;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void _timelineChanged() => TimelineChanged?.Invoke(Timeline);

        private void _dispatchTimelineChanged() => _timelineChanged();

        /// <summary>
        /// Stores the actions themselves and exposes them as AppActionInfo values through explicit
        /// interface members, creating new values on each read.
        /// </summary>
        private sealed class ActionTimeline : _Timeline<_IAppAction>, IReadOnlyTimeline<AppActionInfo>
        {
            int IReadOnlyTimeline<AppActionInfo>.Pointer => _pointer;

            AppActionInfo? IReadOnlyTimeline<AppActionInfo>.Last =>
                AtStart ? null : new AppActionInfo(Last.Name, Last.UID.ToString());

            AppActionInfo? IReadOnlyTimeline<AppActionInfo>.Next =>
                AtEnd ? null : new AppActionInfo(Next.Name, Next.UID.ToString());

            int IReadOnlyTimeline<AppActionInfo>.Count => _stack.Count;

            IReadOnlyList<AppActionInfo> IReadOnlyTimeline<AppActionInfo>.Items => _roStack_get(0, _stack.Count);

            IReadOnlyList<AppActionInfo> IReadOnlyTimeline<AppActionInfo>.GetItems(int index, int count, bool reverse) =>
                _roStack_get(index, count, reverse);

            /// <summary>
            /// Checks the range against the whole list, then copies count entries starting at
            /// index, back to front when reverse is set. Example: index 1, count 3 with reverse
            /// gives the entries at 3, 2 and 1. A zero count returns a shared empty array.
            /// </summary>
            private IReadOnlyList<AppActionInfo> _roStack_get(int index, int count, bool reverse = false)
            {
                if (index < 0 || count < 0 || index + count > _stack.Count)
                    throw new ArgumentException("Invalid range.");

                if (count == 0)
                    return Array.Empty<AppActionInfo>();

                var result = new AppActionInfo[count];
                for (var i = 0; i < count; ++i) {
                    var action = reverse ? _stack[index + count - i - 1] : _stack[index + i];
                    result[i] = new AppActionInfo(action.Name, action.UID.ToString());
                }
                return result;
            }

            /// <summary>
            /// Returns the first index whose UID equals the parsed Guid, or -1; a string that
            /// Guid.Parse rejects throws before any search.
            /// </summary>
            public int FindAction(string uid)
            {
                var id = Guid.Parse(uid);

                for(var i = 0; i < _stack.Count; ++i)
                    if (_stack[i].UID.Equals(id))
                        return i;
                return -1;
            }
        }

        private readonly ActionTimeline _timeline = new ActionTimeline();

        private readonly Listeners _listeners;
        /// <summary>
        /// Optional; while it is null every save and restore does nothing and BaseState reads as
        /// null.
        /// </summary>
        private _IAppStateDatabase _appStateDatabase;

        public AppActionManager()
        {
        }

        public AppActionManager(Listeners listeners)
        {
            _listeners = listeners;
        }

        /// <summary>
        /// Sets the snapshot store used by later Do, Undo and Redo calls, and it can be replaced at
        /// any time.
        /// </summary>
        public void SetAppStateDatabase(_IAppStateDatabase stateDatabase)
        {
            _appStateDatabase = stateDatabase;
        }

        /// <summary>
        /// The async interface is tested first, so a database that implements both is used
        /// asynchronously; here its task is waited on so the call stays blocking.
        /// </summary>
        private void _restoreAppState(string name)
        {
            switch (_appStateDatabase)
            {
                case IAsyncAppStateDatabase asyncDb:
                    asyncDb.RestoreStateAsync(name).Wait();
                    break;
                case IAppStateDatabase db:
                    db.RestoreState(name);
                    break;
            }
        }

        /// <summary>
        /// A synchronous database is run on the thread pool through Task.Run, and with no database
        /// a completed task is returned.
        /// </summary>
        private Task _restoreAppStateAsync(string name)
        {
            switch (_appStateDatabase)
            {
                case IAsyncAppStateDatabase asyncDb:
                    return asyncDb.RestoreStateAsync(name);
                case IAppStateDatabase db:
                    return Task.Run(LambdaUtil.Enclose(db.RestoreState, name));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the same dispatch as restoring: the async store is waited on, the sync store is
        /// called directly, and with no store nothing is saved.
        /// </summary>
        private void _saveAppState(string name)
        {
            switch (_appStateDatabase)
            {
                case IAsyncAppStateDatabase asyncDb:
                    asyncDb.SaveStateAsync(name).Wait();
                    break;
                case IAppStateDatabase db:
                    db.SaveState(name);
                    break;
            }
        }

        private Task _saveAppStateAsync(string name)
        {
            switch (_appStateDatabase)
            {
                case IAsyncAppStateDatabase asyncDb:
                    return asyncDb.SaveStateAsync(name);
                case IAppStateDatabase db:
                    return Task.Run(LambdaUtil.Enclose(db.SaveState, name));
            }
            return Task.CompletedTask;
        }   

        private void _restoreAppState(Guid guid) =>  _restoreAppState(guid.ToString());
        private Task _restoreAppStateAsync(Guid guid) => _restoreAppStateAsync(guid.ToString());
        private void _saveAppState(Guid guid) => _saveAppState(guid.ToString());
        private Task _saveAppStateAsync(Guid guid) => _saveAppStateAsync(guid.ToString());

        /// <summary>
        /// The state name of the timeline's current position: the last action's UID, or the
        /// database BaseState when no action has been done.
        /// </summary>
        private string _currentStateName => _timeline.AtStart ? _appStateDatabase?.BaseState : _timeline.Last.UID.ToString();

        /// <summary>
        /// Blocks on the result of an async callback; a false result throws UndoFailed naming the
        /// action.
        /// </summary>
        private void _onUndo(_IAppAction action)
        {
            var ok = true;
            switch (action)
            {
                case IAppActionCallback a: ok = a.OnUndo(); break;
                case IAsyncAppActionCallback a: ok = a.OnUndoAsync().Result; break;
            }
            if (ok == false)
                throw _exception(ExceptionType.UndoFailed, action);
        }

        /// <summary>
        /// A synchronous OnUndo is moved onto the thread pool so the caller is not blocked.
        /// </summary>
        private async Task _onUndoAsync(_IAppAction action)
        {
            var ok = true;
            switch (action)
            {
                case IAppActionCallback a: ok = await Task.Run(a.OnUndo).Continue(); break;
                case IAsyncAppActionCallback a: ok = await a.OnUndoAsync().Continue(); break;
            }
            if (ok == false)
                throw _exception(ExceptionType.UndoFailed, action);
        }

        /// <summary>
        /// Unlike undo, a failed redo is reported by returning false rather than by throwing, so
        /// callers can roll the state back.
        /// </summary>
        private bool _onRedo(_IAppAction action)
        {
            switch (action)
            {
                case IAppActionCallback a: return a.OnRedo();
                case IAsyncAppActionCallback a: return a.OnRedoAsync().Result;
            }
            return true;
        }

        private Task<bool> _onRedoAsync(_IAppAction action)
        {
            switch (action)
            {
                case IAppActionCallback a: return Task.Run(a.OnRedo);
                case IAsyncAppActionCallback a: return a.OnRedoAsync();
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// PostDo fires before PreAdd, so PostDo has already run even when PreAdd then vetoes the
        /// action. With no listeners, or with no PreAdd, the result is true.
        /// </summary>
        private bool _onFirstDo(_IAppAction action)
        {
            var result = true;
            if (_listeners != null)
            {
                _listeners.PostDo?.Invoke(action);
                result = _listeners.PreAdd?.Invoke(action) ?? true;
            }
            return result;
        }

        /// <summary>
        /// The previous state name is captured before the action runs, so a failed action or a
        /// vetoed add can be rolled back to it. On success the snapshot is saved under the action's
        /// UID before the action is pushed, and Add discards any redo entries.
        /// </summary>
        public bool Do(IAppAction action)
        {
            var lastAppState = !_timeline.AtStart ? _timeline.Last.UID.ToString() : _appStateDatabase?.BaseState;

            var success = action.Do();
            if (success)
                success = _onFirstDo(action);

            if (success)
            {
                _saveAppState(action.UID);
                _timeline.Add(action);
                _timelineChanged();
            }
            else
                _restoreAppState(lastAppState);
            
            return success;
        }

        /// <summary>
        /// Async form of Do; the listeners still run synchronously, between awaiting the action and
        /// saving the snapshot.
        /// </summary>
        public async Task<bool> DoAsync(IAsyncAppAction action)
        {
            var lastAppState = !_timeline.AtStart ? _timeline.Last.UID.ToString() : _appStateDatabase?.BaseState;

            var success = await action.DoAsync().Continue();
            if (success)
                success = _onFirstDo(action);

            if (success)
            {
                await _saveAppStateAsync(action.UID).Continue();
                _timeline.Add(action);
                _dispatchTimelineChanged();
            }
            else
                await _restoreAppStateAsync(lastAppState).Continue();

            return success;
        }

        // NOTE: for an undone action at index=n, the app state saved at index=(n-1) is loaded.
        // NOTE: when undoing all the way to the start, the app state is reset to the original state.
        public void Undo()
        {
            // Example: with [A,B,C] and pointer 2, the snapshot saved under B is restored, C's
            // undo callback runs, PostUndo gets C and the pointer moves to 1. If the callback
            // fails, UndoFailed is thrown after the restore, and the pointer stays where it was.
            if (_timeline.AtStart)
                throw _exception(ExceptionType.NoUndo);

            var saveLocation = _timeline.Pointer == 0 ? _appStateDatabase?.BaseState : _timeline.At(_timeline.Pointer - 1).UID.ToString();
            _restoreAppState(saveLocation);
            _onUndo(_timeline.Last);
            _listeners?.PostUndo?.Invoke(_timeline.Last);
            _timeline.Advance(-1);
            _timelineChanged();
        }

        /// <summary>
        /// Undoes every action from the pointer down to the target, inclusive, and leaves the
        /// pointer just before the target. Example: with [A,B,C,D], pointer 3 and target B, A's
        /// snapshot is restored, undo callbacks run for D, C and B in that order, PostUndo fires
        /// once for B and the pointer becomes 0. A target after the pointer throws
        /// NotUndoableUntilTarget.
        /// </summary>
        public void UndoUntil(string uid)
        {
            var action = _timeline.FindAction(uid);

            if (action == -1)
                throw _exception(ExceptionType.TargetNotFound, uid);

            if (action > _timeline.Pointer)
                throw _exception(ExceptionType.NotUndoableUntilTarget, _timeline.At(action));

            var saveLocation = action == 0 ? _appStateDatabase?.BaseState : _timeline.At(action - 1).UID.ToString();
            _restoreAppState(saveLocation);

            for (var i = _timeline.Pointer; i >= action; --i)
                _onUndo(_timeline.At(i));

            _listeners?.PostUndo?.Invoke(_timeline.At(action));
            _timeline.GoTo(action - 1);

            _timelineChanged();
        }

        /// <summary>
        /// Async form of Undo with the same order: restore, callback, PostUndo, pointer move, then
        /// the event.
        /// </summary>
        public async Task UndoAsync()
        {
            if (_timeline.AtStart)
                throw _exception(ExceptionType.NoUndo);

            var saveLocation = _timeline.Pointer == 0 ? _appStateDatabase?.BaseState : _timeline.At(_timeline.Pointer - 1).UID.ToString();
            await _restoreAppStateAsync(saveLocation).Continue();
            await _onUndoAsync(_timeline.Last).Continue();
            _listeners?.PostUndo?.Invoke(_timeline.Last);
            _timeline.Advance(-1);
            _dispatchTimelineChanged();
        }

        /// <summary>
        /// The snapshot saved under the next action's UID is the state right after that action was
        /// done, so it is restored before the redo callback runs. On failure the state goes back to
        /// the current position's snapshot and the pointer stays put.
        /// </summary>
        public bool Redo()
        {
            if (_timeline.AtEnd)
                throw _exception(ExceptionType.NoRedo);

            // Example: with [A,B] and pointer 0, B's snapshot is restored, B's OnRedo is called,
            // then PostDo fires for B and the pointer moves to 1.
            var baseSaveLocation = _timeline.Next.UID;
            _restoreAppState(baseSaveLocation);
            var success = _onRedo(_timeline.Next);
            if (success)
            {
                _listeners?.PostDo?.Invoke(_timeline.Next);
                _timeline.Advance(+1);
                _timelineChanged();
            }
            else
            {
                // NOTE: handles cases when the action succeeds partially, and cannot be pseudo-re-done (e.g. creating an item).
                _restoreAppState(_currentStateName);
            }
            return success;
        }

        /// <summary>
        /// Redoes every action after the pointer up to the target, inclusive; the target must lie
        /// after the pointer or NotRedoableUntilTarget is thrown.
        /// </summary>
        public void RedoUntil(string uid)
        {
            var action = _timeline.FindAction(uid);

            if (action == -1)
                throw _exception(ExceptionType.TargetNotFound, uid);

            if (action <= _timeline.Pointer)
                throw _exception(ExceptionType.NotRedoableUntilTarget, _timeline.At(action));

            // Only the target's snapshot is restored, once, before the redo callbacks run in
            // forward order. Example: with [A,B,C], pointer 0 and target C, C's snapshot is
            // restored, B and then C are redone, and the pointer moves to 2.
            var saveLocation = _timeline.At(action).UID;
            _restoreAppState(saveLocation);

            for (var i = _timeline.Pointer + 1; i <= action; ++i)
            {
                var success = _onRedo(_timeline.At(i));
                // The first failing redo rolls the state back to the current position and returns
                // without moving the pointer, calling PostDo or raising TimelineChanged, and
                // without any exception.
                if (success == false)
                {
                    _restoreAppState(_currentStateName);
                    return;
                }
            }
            // PostDo fires once, and only for the target.
            _listeners?.PostDo?.Invoke(_timeline.At(action));

            _timeline.GoTo(action);

            _timelineChanged();
        }

        /// <summary>
        /// Async form of Redo with the same order of restore, callback and rollback.
        /// </summary>
        public async Task<bool> RedoAsync()
        {
            if (_timeline.AtEnd)
                throw _exception(ExceptionType.NoRedo);

            var baseSaveLocation = _timeline.Next.UID;
            await _restoreAppStateAsync(baseSaveLocation).Continue();
            var success = await _onRedoAsync(_timeline.Next).Continue();
            if (success)
            {
                _listeners?.PostDo?.Invoke(_timeline.Next);
                _timeline.Advance(+1);
                _dispatchTimelineChanged();
            }
            else
                await _restoreAppStateAsync(_currentStateName).Continue();
            return success;
        }
    }
}
