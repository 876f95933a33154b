/*
 * Abstract base for undoable actions. Each has a name, a unique string ID used for equality and
 * hashing, lists of actions to run before and after it, and a set of affected parts. Subclasses
 * supply Do and Undo.
 */
using System;
using System.Collections.Generic;
using Serilog;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.Compression;
using Alphaleonis.Win32.Filesystem;


namespace LORRAVIA
{
    public abstract class UndoableAction : DispatcherObject, IEquatable<UndoableAction>
    {
        public string Name { get; protected set; }
        public Dictionary<string, bool> Affects; // a dict of string names for all parts it affects
        public List<UndoableAction> PreActions;
        public List<UndoableAction> PostActions;
        public bool AddedAutomaticPreActions { get; set; }
        public bool AddedAutomaticPostActions { get; set; }
        public string ID { get; protected set; }
        public string Log { get; protected set; }

        public bool ComputeValid;

        /// <summary>
        /// Every action starts out marked as affecting "Project" and with ComputeValid true.
        /// </summary>
        public UndoableAction(string name)
        {
            Name = name;
            ID = Guid.NewGuid().ToString();
            PreActions = new List<UndoableAction>();
            Affects = new Dictionary<string, bool>();
            Affects["Project"] = true;
            PostActions = new List<UndoableAction>();
            ComputeValid = true;
        }

        /// <summary>
        /// Two distinct instances are equal when their IDs match; a null argument or one without an
        /// ID is never equal.
        /// </summary>
        public bool Equals(UndoableAction a)
        {
            if (a == null || a.ID == null)
                return false;
            if (this == a)
                return true;
            return a != null && a.ID != null && this.ID.Equals(a.ID);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public abstract bool Do();
        public abstract bool Undo();
    }
}
