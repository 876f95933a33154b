/*
 * Two commands require the graph to hold external pieces, and the collapse command gathers
 * external volumes and runs CollapseMaterialBoundaryAction asynchronously through the undo
 * manager. The project is marked busy before the action starts. It goes back to Idle either in the
 * completion callback or straight away if the action cannot be started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EntityOperators;
namespace LORRAVIA
{
    /// <summary>
    /// Abstract command that can only execute while the graph holds external pieces.
    /// </summary>
    public abstract class ExternalGeometryUIC : UICommandList.GenericUIC
    {
        protected ExternalGeometryUIC(Workspace context, string name = "") : base(context, name)
        {

        }

        /// <summary>
        /// Both checks must pass, and the base check runs first, so GeomGraph is known to be
        /// non-null before HasAnyExternalPiece is read.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && GeomGraph.HasAnyExternalPiece;
        }
    }
    /// <summary>
    /// Uninon all leaf external volumes.
    /// </summary>
    public class CollapseExternalBoundariesUIC : ExternalGeometryUIC
    {
        public CollapseExternalBoundariesUIC(Workspace context) : base(context, "Collapse External Boundaries")
        {
        }

        public override void Execute(object parameter)
        {
            // With nothing selected, every external volume leaf is collapsed; otherwise only the
            // selected nodes that are external pieces are used, e.g. three selected nodes of which
            // two are external give two.
            IList<GeometryNode> externals  = (IVIEWs.Count <= 0) ? GeomGraph.getExternalVolumeLeaves() 
                                                                 : UID2GN.Values?.Where(gn => CAD3DGraph.GetIsExternalPiece(gn))?.ToArray();
            if(externals == null || externals.Count == 0)
            {
                MessageBox.Show("Error: No external pieces available for collapsing.");
                return;
            }
            var proj = SetProjectToBusy(Proj);

            EventHandler<RunWorkerCompletedEventArgs> on_complete = (object bw, RunWorkerCompletedEventArgs unused) =>
            {
                // The worker's Result is read as an AsyncActionArg; a missing result is not
                // reported as an error, but the project is still set to Idle.
                var result = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                if (result != null && !result.Success)
                {
                    MessageBox.Show(result.Interpret("Error collapsing material boundaries"));
                }
                SetProjectToIdle(proj);
                return;

            };

            CollapseMaterialBoundaryAction action = new CollapseMaterialBoundaryAction(GeomGraph, externals){ RemoveProps = GeomGraph.DetachPropertyApplicatorNodeOnGeomOperation };


            // A false return puts the project back to Idle here instead of through on_complete.
            if (!UndoRedo.DoActionAsync(action, (ICADProj as Project)?.LongActionHandler, on_complete, null, CommandName, true, true))
            {
                SetProjectToIdle(proj);
            }
            return;

        }

    }
}
