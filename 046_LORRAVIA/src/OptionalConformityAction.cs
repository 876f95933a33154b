/*
 * Shared base for actions that must check the external boundary before they go ahead. Subclasses
 * supply validate and can call check_conformity_of_external_pieces. That method gathers the
 * graph's external volume leaves and runs Geometer.CheckConformity on them; on failure it records
 * an error state and a user message in the worker's result. Do is overridden to succeed at once,
 * so the base class's prop detaching does not run from Do here.
 */
using System;
using System.Collections.Generic;
using CM2Util;

namespace LORRAVIA
{
    public abstract class OptionalConformityAction : OptionalPropRemovalAction
    {
        public const string INVALID_EXTERNAL =
            "The current external geometry appears to be invalid. Please 'Clear External' and perform one of the following actions:" +
            "\n\n1. If External geometry is made up of multiple disconnected pieces, select the geometry and perform:" +
            "\n\nGeometry->Surface Triangulation Tool->Ungroup Disjoint." +
            "\n\n2. If External geometry is made up of multiple pieces that are connected by only edges or vertices, try selecting the geometry and perform:" +
            "\n\nGeometry->Surface Triangulation Tool->Ungroup Non-Manifold." +
            "\n\n3. Use Geometry Repair tool to examine and fix any problem that renders the supposed external geometry as an invalid volume.";
        public const string INVALID_DIVIDE = "The existing divided External is no longer valid for further modification.\n" +
                                             "If you wish to add new pieces of geometry to the External boundary, please Undivide first and run Divide All again\n";

        public OptionalConformityAction(string name, CAD3DGraph graph) : base(name, graph) { }

        public override bool Do() { return true; }

        protected abstract bool validate();

        protected bool check_conformity_of_external_pieces()
        {
            // A missing graph fails, while a graph with no external geometry passes with nothing
            // to check.
            if (_graph == null)
            {
                update_state_and_msg(ExitState.Error, "Could not get a valid model graph");
                return false;
            }
            if (_graph.IsExternalGeometryLess)
            {
                return true;
            }

            IList<GeometryNode> gns = null;
            // The lookup goes through RunOnGUIIfPossible with Worker; a false result, which
            // includes null or empty leaves, ends with an error.
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                gns = _graph.getExternalVolumeLeaves();
                return gns != null && gns.Count > 0;
            }), Worker))
            {
                update_state_and_msg(ExitState.Error, "Could not find any external boundary pieces");
                return false;
            }
            CM2Util.Stats stats;
            if (!Geometer.CheckConformity(gns, out stats))
            {
                // A single external piece gets the invalid-external advice; several pieces are
                // taken as a divided External and get the undivide advice.
                update_state_and_msg(ExitState.Error, gns.Count == 1 ? INVALID_EXTERNAL : INVALID_DIVIDE);
                return false;
            }
            return true;
        }

        private void update_state_and_msg(ExitState state, string msg)
        {
            // Messages are stored only when Worker has an AsyncActionArg result; otherwise they
            // are dropped and callers see only the false return.
            if (!(Worker?.Result is AsyncActionArg result)) { return; }

            result.ExitState = state;
            result.Msg = msg;
        }
    }
}
