/*
 * Base for undoable actions that may strip boundary-condition properties from operation nodes as a
 * side effect. When RemoveProps is set, TryDetachProps queues a load-imprint reset and a detach
 * action into PostActions rather than running them itself. Every instance marks External as
 * affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class OptionalPropRemovalAction : UndoableAction, IAsyncAction
    {
        public bool RemoveProps;
        protected IList<OperationNode> _ops;

        public OptionalPropRemovalAction(string name, CAD3DGraph graph) : base(name)
        {
            _graph = graph;
            Affects.Add("External", true);
        }

        public override bool Do()
        {
            return TryDetachProps();
        }

        public bool TryDetachProps()
        {
            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                if (!RemoveProps)
                {
                    return true;
                }
                var resetImprints = _graph?.ResetLoadImprintProperties(_graph.StagedProject);
                if(resetImprints != null)
                {
                    PostActions.Add(resetImprints);
                }

                UndoableAction detachProperties = _graph?.DetachBoundaryConditionsAction(_ops);
                // A missing detach action fails the call, but a reset action that was already
                // queued stays in PostActions.
                if (detachProperties == null) { return false; }
                PostActions.Add(detachProperties);

                return true;
            }), Worker);
        }

        protected OperationNode _op
        {
            // _op is defined only when there is exactly one operation: two ops read back as null,
            // and setting null leaves _ops as it was.
            get { return _ops != null && _ops.Count == 1 ? _ops.First() : null; }
            set
            {
                if (value == null) { return; }
                _ops = new[] { value };
            }
        }

        protected CAD3DGraph _graph { get; private set; }
        public RFCBackgroundWorker Worker { get; set; }
    }
}
