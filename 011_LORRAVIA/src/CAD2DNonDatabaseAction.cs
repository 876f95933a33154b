using System;
using LORRAVIA.AppActions;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the 2D actions that change things outside the node database (stages, groups,
    /// layers, annotation settings). Each action reverses itself: the action manager calls Undo
    /// when it is undone and Do again when it is redone.
    /// </summary>
    public abstract class CAD2DNonDatabaseAction : IAppAction, IAppActionCallback
    {
        public Guid UID { get; } = Guid.NewGuid();

        public abstract string Name { get; }

        public abstract bool Do();

        public abstract bool Undo();

        public bool OnUndo()
        {
            return Undo();
        }

        public bool OnRedo()
        {
            return Do();
        }
    }
}
