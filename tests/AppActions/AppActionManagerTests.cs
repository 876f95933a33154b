/*
 * Checks that a redo attempted after every action is undone returns false when its callback fails,
 * restores the database's base state and leaves nothing to undo. Two small fakes stand in for the
 * state database and the action.
 */
using System;
using System.Collections.Generic;
using LORRAVIA.AppActions;
using Xunit;

namespace Tests.AppActions
{
    public class AppActionManagerTests
    {
        private sealed class StateDatabase : IAppStateDatabase
        {
            /// <summary>
            /// Records each name passed to RestoreState in call order, so the test can read the
            /// last state restored.
            /// </summary>
            public readonly List<string> Restored = new List<string>();
            public string BaseState => "base";
            public void SaveState(string name) { }
            public void RestoreState(string name) { Restored.Add(name); }
        }

        private sealed class Action : IAppAction, IAppActionCallback
        {
            public string Name => "create item";
            public Guid UID { get; } = Guid.NewGuid();
            public bool Do() => true;
            public bool OnUndo() => true;
            /// <summary>
            /// Do and OnUndo succeed and only OnRedo returns false, so the failure the test expects
            /// comes from the redo step alone.
            /// </summary>
            public bool OnRedo() => false;
        }

        /// <summary>
        /// Everything undone, then a redo whose callback fails: the base state is restored and
        /// nothing is redone.
        /// </summary>
        [Fact]
        public void Redo_FailingFromTimelineStart_RestoresBaseState()
        {
            var db = new StateDatabase();
            var manager = new AppActionManager();
            manager.SetAppStateDatabase(db);
            manager.Do(new Action());
            manager.Undo();

            Assert.False(manager.Redo());

            Assert.Equal("base", db.Restored[db.Restored.Count - 1]);
            Assert.False(manager.AnyToUndo);
        }
    }
}
