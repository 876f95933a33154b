/*
 * Re-triangulates external pieces with settings chosen in a modal RemeshWindow. The project is
 * marked busy before the window opens. The Closing handler either restores Idle on cancel or
 * builds RetriangulateExternalAction and runs it asynchronously, passing its cancel handler to
 * DoActionAsync, and the completion callback restores Idle.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;

using LORRAVIA.StageFactors;
using Eyeshot3DView;
using CM2Util;

namespace LORRAVIA
{
    public class RetriangulateExternalUIC : ExternalGeometryUIC, ICommandLineUIC
    {
        public RetriangulateExternalUIC(Workspace context) : base(context, "Re-Triangulate External Pieces")
        {
        }
        public override void Execute(object parameter)
        {
            var proj = SetProjectToBusy(Proj);
            var win = new RemeshWindow(Application.Current.MainWindow, GeomGraph?.GlobalOffset, GeomGraph?.GeomSettings?.RemeshSettings, Workspace.This.ActiveProject.Units);
            win.Closing += delegate (object sender, CancelEventArgs args)
            {
                if (!win.ModelessResult)
                {
                    SetProjectToIdle(proj);
                    return;
                }
                // The selection is captured once, and this same dictionary is used to deselect
                // nodes after success, so every selected node is deselected, external or not.
                Dictionary<string, GeometryNode> uid2gns = UID2GN;
                GeometryNode[] gns = uid2gns?.Values?.Where(gn => (CAD3DGraph.GetIsExternalPiece(gn) && gn?.Sub?.Mesh != null))?.ToArray();
                if( gns == null)
                {
                    MessageBox.Show("Please ensure that there is at least one external volume for re-triangulation\n");
                    SetProjectToIdle(proj);
                    return;
                }
                // When no selected node is an external piece with a mesh, all external geometry
                // leaves are re-triangulated instead.
                if (!gns.Any())
                {
                    gns = this.GeomGraph.getExternalGeometryLeaves()?.ToArray();
                }
                
                
                // Partition quality is fixed at High, and the remesh settings come from the
                // window's RSet.
                var args_ = new GeomProcArgs(VolumeSkin.PartitionSettings.Quality.High, null, win.RSet);
                var action = new RetriangulateExternalAction(GeomGraph, gns) { GeomArgs = args_ };
                // Interrupt is enabled before the action's CancelHandler is passed to
                // DoActionAsync.
                action.GeomArgs.EnableInterrupt();
                EventHandler<RunWorkerCompletedEventArgs> on_complete = delegate (object bw, RunWorkerCompletedEventArgs unused)
                {
                    var result = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                    if (result != null)
                    {
                        if (result.Success)
                        {
                            foreach (var gn in uid2gns.Values)
                            {
                                gn.IsSelected = false;
                            }
                        }
                        else
                        {
                            // The failure message appends the action's log to the error text.
                            MessageBox.Show(result.Interpret("Error re-triangulating geometries\n" + action.Log));
                        }
                    }
                    SetProjectToIdle(proj);
                    return;
                };
                if (!UndoRedo.DoActionAsync(action, Proj?.LongActionHandler, on_complete, action.GeomArgs.CancelHandler(), CommandName, true, true))
                {
                    SetProjectToIdle(proj);
                    // if heavy operation still ongoing it will return to idle normally
                }
            };
            win.ShowDialog();
        }
    }
}
