/*
 * Defines the geometry commands behind the user interface for making and extending the external
 * volume, dividing it, re-triangulating, merging, closing surfaces into volumes and splitting
 * selected surfaces. Most commands follow one path: mark the project busy, filter the selected
 * geometry nodes into a list, build an undoable action carrying GeomProcArgs, and start it through
 * DoActionAsync with a completion handler. That handler reads the AsyncActionArg result from the
 * background worker, deselects the input on success or shows a message on failure, and returns the
 * project to idle. When DoActionAsync reports that it did not start, the caller sets the project
 * idle itself, so the busy state is released on that path too.
 */
using CM2Util;
using DevExpress.Xpf.Core;
using libxl;
using Dallatix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using UnitParsingConverter;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using System.Linq;
using RemeshSettings = CM2Util.RemeshSettings;
using Point3D = System.Windows.Media.Media3D.Point3D;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    // Geometry-specific
    public abstract partial class GeometryCommands : UICommandList
    {
        // Create External UIC
        public partial class CreateExternalFromSurfaceUIC : CreateVolumeFromSurfaceUIC
        {
            /// <summary>
            /// Optional actions handed to the set-external action built in postAction; when this is
            /// null, nothing is assigned to that action.
            /// </summary>
            public List<UndoableAction> PreActions { get; protected set; }

            /// <summary>
            /// Turns the result of the extrude-and-cut step into the external. Only one shape is
            /// accepted: exactly one operation node whose only child is a GeometryNode. Any other
            /// shape, including a null action, returns false without touching the external. The
            /// set-external action runs synchronously through the undo/redo manager, and its log is
            /// shown when it fails.
            /// </summary>
            protected override bool postAction(ExtrudeSurfaceAndCut action)
            {
                var project = ICADProj as Project;
                // Null-conditional access lets a null action fall through to the null check and
                // return false instead of throwing.
                var extrude_ops = action?.ExtrudeAndCutOperationNodes;
                if (extrude_ops == null || extrude_ops.Count != 1)
                    return false;
                var extrude_op = extrude_ops.First();
                if (extrude_op?.Children == null || extrude_op.Children.Count != 1 || !(extrude_op.Children.First() is GeometryNode))
                    return false;

                var a = GeomGraph.CreateSetExternalAction(project, extrude_op.Children.First() as GeometryNode, true);
                if (PreActions != null)
                {
                    a.PreActions = PreActions;
                }
                var done = project.UndoRedoManager.DoAction(a);

                if (!done)
                {
                    MessageBox.Show("Error setting External.\n\n" + a.Log);
                }

                return done;
            }

            /// <summary>
            /// Borehole surface nodes are rejected as input for this command; every other
            /// GeometryNode passes.
            /// </summary>
            protected override bool isValidType(GeometryNode gn)
            {
                return !(gn is BoreholeSurfaceNode);
            }
        }

        /// <summary>
        /// Adds one selected face geometry to the existing external, optionally trimming the part
        /// inside it, as an undoable background operation.
        /// </summary>
        public class ExtendExternalUIC : WithSelectionUIC
        {
            public ExtendExternalUIC(Workspace context, string name) : base(context, name, 1)
            {
            }

            public override bool CanExecute(object parameter)
            {
                if (!base.CanExecute(parameter))
                    return false;

                // Enabled only when an external exists and the selection holds a GeometryNode
                // other than the external whose CleanEntity is an IFace. Execute relies on this,
                // because First throws when no node matches.
                return GeomGraph.External != null && IVIEWs.Any(iview => iview is GeometryNode && iview != GeomGraph.External &&
                    (iview as GeometryNode).CleanEntity is IFace);
            }

            public override void Execute(object parameter)
            {
                var gn = IVIEWs.First(iview => iview is GeometryNode && iview != GeomGraph.External &&
                    (iview as GeometryNode).CleanEntity is IFace) as GeometryNode;
                // Nodes with derived material are refused before the project is marked busy, so
                // returning here needs no idle call.
                if (CAD3DGraph.UsesDerivedMaterial(gn))
                {
                    MessageBox.Show("Cannot add the selected geometry that uses derived material to external\n" +
                        "Please set material of selected geometry to anything else but derived and try this again\n");
                    return;
                }

                // Yes maps to trimming (true is passed to AddToExternalAction) and No to keeping
                // the whole geometry. Cancel aborts while the project is still idle.
                var trim = MessageBox.Show(string.Join("\n", "Please indicate whether the command should discard the portion of the geometry inside the external.\n",
                    "Yes - Discard the portion of the geometry inside the external",
                    "No - Keep the entire geometry"),
                    "Trim Option",
                    MessageBoxButton.YesNoCancel);

                if (trim == MessageBoxResult.Cancel)
                    return;

                // The project returned by SetProjectToBusy is captured so the completion handler
                // later releases that same project.
                var project = SetProjectToBusy(Proj);

                // RemoveProps follows the graph's setting for detaching property applicator nodes
                // during geometry operations. EnableInterrupt pairs with the cancel handler passed
                // to DoActionAsync below.
                var a = new AddToExternalAction(GeomGraph, gn, trim == MessageBoxResult.Yes) { RemoveProps = GeomGraph.DetachPropertyApplicatorNodeOnGeomOperation };
                a.GeomArgs.EnableInterrupt(true);
                // Runs when the background worker completes; the result is the AsyncActionArg
                // stored on the worker. Success clears the display selection. Failures are mapped
                // from ExitState to a message: the action log is appended for Error, and the
                // result's own Msg is used for any unlisted state. An empty message shows nothing,
                // and idle is restored even when there is no result.
                EventHandler<RunWorkerCompletedEventArgs> action = (bw, e) => {
                    var res = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                    if (res != null)
                    {
                        string msg = null;
                        if (res.Success)
                        {
                            GeomGraph.GeometryDisplayControl.ClearSelection(this);
                        }
                        else
                        {
                            switch (res.ExitState)
                            {
                                case ExitState.Cancelled: msg = "Operation cancelled"; break;
                                case ExitState.InvalidInput: msg = "Surface of solid being added does not intersect with the external"; break;
                                case ExitState.Error: msg = "Error extending the external\n" + a.Log; break;
                                default: msg = res.Msg; break;
                            }
                        }

                        if (!string.IsNullOrEmpty(msg))
                            MessageBox.Show(msg);
                    }

                    SetProjectToIdle(project);
                };

                // A false return means the action did not start, so the busy state is released
                // here instead of in the handler.
                if (!UndoRedo.DoActionAsync(a, Proj?.LongActionHandler, action, a.GeomArgs.CancelHandler(), EXTEND_EXTERNAL, true, true))
                {
                    SetProjectToIdle(project);
                }
            }
        }

        // Partition External UIC
        public class PartitionExternalUIC : GenericUIC
        {
            /// <summary>
            /// Supplies the partition action, and both node sets default to null.
            /// RunPartitionExternal passes the construction-role external leaves as the first
            /// argument.
            /// </summary>
            public delegate PartitionExternalAction GetPartitionExternalAction(IEnumerable<IGraphGeometryNode> inactv_exps = null,
                IEnumerable<IGraphGeometryNode> inactv_spls = null);

            public PartitionExternalUIC(Workspace context, string name) : base(context, name) { }

            public override bool CanExecute(object parameter)
            {
                return base.CanExecute(parameter) && canDivide();
            }

            /// <summary>
            /// Busy is set before the options dialog opens. RunPartitionExternal returns false on
            /// every early exit, including a dismissed dialog, and the project is then set idle
            /// here.
            /// </summary>
            public override void Execute(object parameter)
            {
                var project = SetProjectToBusy(Proj);
                if (!RunPartitionExternal(ICADProj, getActionDelegate(), complete(), CommandName))
                    SetProjectToIdle(project);
            }
            
            /// <summary>
            /// Override point for subclasses; the base requires a graph that reports it can divide.
            /// </summary>
            protected virtual bool canDivide()
            {
                return GeomGraph != null && GeomGraph.CanDivide();
            }

            /// <summary>
            /// Builds the completion handler, which shows a message only for failures. For
            /// InvalidInput the text depends on how many external volume leaves the result's
            /// project holds. Exactly one gives repair steps for an invalid external. Any other
            /// count, for example two leaves left by an earlier divide, says the divided external
            /// must be undivided first. A null leaves list shows nothing.
            /// </summary>
            protected virtual EventHandler<RunWorkerCompletedEventArgs> complete()
            {
                return (bw, e) =>
                {
                    var res = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                    if (res != null)
                    {
                        string msg = null;
                        if (!res.Success)
                        {
                            switch (res.ExitState)
                            {
                                case ExitState.Cancelled: msg = "Operation cancelled"; break;
                                case ExitState.NotRun: msg = "Nothing to divide"; break;
                                case ExitState.Error: msg = "Error dividing geometries" + (string.IsNullOrEmpty(res.Msg) ? "" : ":\n\n" + res.Msg); break;
                                case ExitState.InvalidInput:
                                    var extract_lcs = (res.Container as ICAD3DProject)?.GeomGraph?.getExternalVolumeLeaves();
                                    if (extract_lcs != null)
                                    {
                                        msg = "Warning:\n\n" + ((extract_lcs.Count == 1) ? "The current external geometry appears to be invalid. Please 'Clear External' and perform one of the following actions:" +
                                            "\n\n1. If External geometry is made up of multiple disconnected pieces, select the geometry and perform:\n\nGeometry->Surface Triangulation Tool->Ungroup Disjoint." +
                                            "\n\n2. If External geometry is made up of multiple pieces that are connected by only edges or vertices, try selecting the geometry and perform:\n\nGeometry->Surface Triangulation Tool->Ungroup Non-Manifold." +
                                            "\n\n3. Use Geometry Repair tool to examine and fix any problem that renders the supposed external geometry as an invalid volume."
                                            : "The existing divided External is no longer valid for further modification.\nIf you wish to add new pieces of geometry to the External boundary, please Undivide first and run Divide All again\n");
                                    }
                                    break;
                            }

                            if (!string.IsNullOrEmpty(msg))
                            {
                                MessageBox.Show(msg);
                            }
                        }
                    }

                    // Idle is set on the project carried by the result when there is one,
                    // otherwise on the command's current project.
                    SetProjectToIdle(res != null ? res.Container as Project : ICADProj as Project);
                };
            }

            /// <summary>
            /// Override point; the base hands out the graph's chained partition action.
            /// </summary>
            protected virtual GetPartitionExternalAction getActionDelegate()
            {
                return GeomGraph.CreateChainedPartitionExternalAction;
            }

            /// <summary>
            /// Static so other commands can reuse it with their own delegate and handler. It shows
            /// the Divide All options dialog, builds the action from the chosen quality and
            /// parameter sets, and starts it asynchronously. It returns false without starting
            /// anything when the project, delegate, handler or graph is missing, when the dialog is
            /// not confirmed, or when the delegate yields no action.
            /// </summary>
            public static bool RunPartitionExternal(ICAD3DProject icadproj, GetPartitionExternalAction get_action, EventHandler<RunWorkerCompletedEventArgs> hdl, string operation_name = "PartitionExternal")
            {
                var proj = icadproj as Project;
                if (proj == null || get_action == null || hdl == null)
                    return false;

                var graph = icadproj.GeomGraph;
                if (graph == null)
                    return false;

                // The dialog starts from the graph's stored PartitionExternalOption. ShowDialog
                // blocks until it closes, and ModelessResult then tells whether the user
                // confirmed.
                var vw = new DivideAllOptions(graph.GeomSettings.PartitionExternalOption);
                vw.ShowDialog();

                if (!vw.ModelessResult)
                    return false;

                // Get external container(s)
                var v_lfs = graph.getExternalVolumeLeaves().Where(gn => CAD3DGraph.CONSTRUCTION_ROLE.Equals(gn.Role));
                var action = get_action(v_lfs);

                if (action == null)
                    return false;

                var eset = vw.PSet; 
                // The dialog's quality, its ISet, RSet and TSet, and its VolumeCollapseTolerance
                // replace any GeomArgs the delegate set. RemoveProps and interrupt support are
                // then added on top.
                action.GeomArgs = new GeomProcArgs(vw.DivideAllQuality, eset.ISet, eset.RSet, eset.TSet, false) { VolumeCollapseTolerance = eset.VolumeCollapseTolerance };
                action.RemoveProps = graph.DetachPropertyApplicatorNodeOnGeomOperation;
                action.GeomArgs.EnableInterrupt(true);
                // ActiveOperation takes the caller's name, "PartitionExternal" by default, while
                // the undo entry is labelled "Divide All" regardless.
                proj.ActiveOperation = operation_name;
                return proj.UndoRedoManager.DoActionAsync(action, proj.LongActionHandler, hdl, action.GeomArgs.CancelHandler(), "Divide All", true, true);
            }
        }

        // Remesh UIC
        public class RemeshUIC : ShowOnIdleWithSelectionUIC
        {
            public RemeshUIC(Workspace context, string name) : base(context, name, -1) { }

            /// <summary>
            /// The whole operation runs inside the dialog's Closing handler. Busy is set before the
            /// dialog opens. Every exit from the handler sets idle directly or leaves it to the
            /// completion handler: cancel, an empty selection, a start failure, and a started
            /// action.
            /// </summary>
            public override void Execute(object parameter)
            {
                var project = SetProjectToBusy(Proj);
                var win = new RemeshWindow(Application.Current.MainWindow, GeomGraph?.GlobalOffset, GeomGraph?.GeomSettings?.RemeshSettings, Workspace.This.ActiveProject.Units);
                win.Closing += (sender, args) =>
                {
                    if (!win.ModelessResult)
                    {
                        // Cancel
                        SetProjectToIdle(project);
                        return;
                    }
                    var uid2gns = UID2GN;
                    // Eligible nodes are those from UID2GN that are not external pieces, can be
                    // modified and have a mesh. The map itself is kept, so success deselects all
                    // of its nodes, including ones the filter dropped.
                    var gns = uid2gns?.Values?.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && GeometryNode.CanGeometryNodeBeModified(gn) && gn?.Sub?.Mesh != null)?.ToList();
                    if (gns == null || gns.Count == 0)
                    {
                        MessageBox.Show("Please select at least one valid surface geometry that is not an external volume for re-triangulation\n");
                        SetProjectToIdle(project);
                        return;
                    }

                    // Custom quality with only the dialog's RSet; the other parameter sets stay
                    // null for re-triangulation.
                    GeomProcArgs geom_args = new GeomProcArgs(PartitionSettings.Quality.Custom, null, win.RSet, null, false);
                    var a = new RemeshGeomAction(GeomGraph, gns) { GeomArgs = geom_args };
                    a.GeomArgs.EnableInterrupt(true);
                    EventHandler<RunWorkerCompletedEventArgs> action = (bw, e) => {
                        var res = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                        if (res != null)
                        {
                            if (res.Success)
                            {
                                foreach (var gn in uid2gns.Values) gn.IsSelected = false;
                                GeomGraph.suggestZoomFit();
                            }
                            else
                            {
                                MessageBox.Show(res.Interpret("Error re-triangulating geometries\n" + a.Log));
                            }

                            // Textures are reapplied from parents whenever a result exists,
                            // whether or not the remesh succeeded.
                            OnApplyTextureOnRemshedNodes(a.Operation, project as CAD3DProject);
                        }
                        SetProjectToIdle(project);
                    };

                    var done = UndoRedo.DoActionAsync(a, Proj?.LongActionHandler, action, a.GeomArgs.CancelHandler(), CommandName, true, true);
                    if (!done)
                    {
                        SetProjectToIdle(project);
                    }
                };

                win.ShowDialog();
            }

            /// <summary>
            /// Walks each parent of the remesh operation and each geometry child the operation
            /// produced from that parent's UID. It copies the parent's texture onto the child where
            /// applicable.
            /// </summary>
            private void OnApplyTextureOnRemshedNodes(RemeshOperationNode operation, CAD3DProject project)
            {
                string error_msg = null;
                foreach (CAD3DNode op_parent in operation.Parents)
                {
                    GeometryNode parent_gn = op_parent as GeometryNode;
                    foreach (IGraphGeometryNode child_gn in operation.getGeometryChildrenOf(op_parent.UID))
                    {
                        GeometryNode child = child_gn as GeometryNode;
                        TexturesApplyUtility.ApplyTextureFromParentIfApplicable(project, child, parent_gn, out error_msg, false);
                    }
                }
            }
        }

        // MergeUIC
        public class MergeUIC : ShowOnIdleWithSelectionUIC
        {
            public MergeUIC(Workspace context, string name) : base(context, name, -1) { }

            /// <summary>
            /// Same dialog-driven flow as the remesh command, using the intersect window and a
            /// merge action instead.
            /// </summary>
            public override void Execute(object parameter)
            {
                var project = SetProjectToBusy(Proj);
                var win = new IntersectWindow(Application.Current.MainWindow, GeomGraph?.GlobalOffset, GeomGraph?.GeomSettings?.IntersectSettings, Workspace.This.ActiveProject.Units);
                win.Closing += (sender, args) =>
                {
                    if (!win.ModelessResult)
                    {
                        // Cancel
                        SetProjectToIdle(project);
                        return;
                    }
                    var uid2gns = UID2GN;
                    var gns = uid2gns?.Values?.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && GeometryNode.CanGeometryNodeBeModified(gn) && gn?.Sub?.Mesh != null)?.ToList();
                    if (gns == null || gns.Count == 0)
                    {
                        MessageBox.Show("Please select at least one valid surface geometry that is not an external volume\n");
                        SetProjectToIdle(project);
                        return;
                    }

                    // Low quality with only the dialog's ISet; the remesh and triangulation sets
                    // stay null.
                    GeomProcArgs geom_args = new GeomProcArgs(PartitionSettings.Quality.Low, win.ISet, null, null, false);
                    // The Low preset sets its own tolerance option; the one the user chose is kept.
                    geom_args.ISet.ToleranceOption = win.ISet.ToleranceOption;
                    var a = new MergeGeomAction(GeomGraph, gns) { GeomArgs = geom_args };
                    a.GeomArgs.EnableInterrupt(true);
                    EventHandler<RunWorkerCompletedEventArgs> action = (bw, e) => {
                        var res = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                        if (res != null)
                        {
                            if (res.Success)
                            {
                                foreach (var gn in uid2gns.Values) gn.IsSelected = false;
                            }
                            else
                            {
                                MessageBox.Show("Error merging geometries\n" + a.Log);
                            }
                        }
                        SetProjectToIdle(project);
                    };

                    var done = UndoRedo.DoActionAsync(a, Proj?.LongActionHandler, action, a.GeomArgs.CancelHandler(), CommandName, true, true);
                    if (!done)
                    {
                        SetProjectToIdle(project);
                    }
                };

                win.ShowDialog();
            }
        }

        // CreateVolumeUIC
        public class CreateVolumeUIC : ShowOnIdleWithSelectionUIC
        {
            public CreateVolumeUIC(Workspace context, string name) : base(context, name, -1) { }

            /// <summary>
            /// Runs without a settings dialog. It uses Default-quality arguments, then asks whether
            /// to combine or process individually when more than one node is eligible.
            /// </summary>
            public override void Execute(object parameter)
            {
                var project = SetProjectToBusy(Proj);
                GeomProcArgs args = new GeomProcArgs(PartitionSettings.Quality.Default);
                var uid2gns = UID2GN;
                // Unlike the remesh, merge and split filters, this one does not check
                // modifiability; it drops only external pieces and nodes without a mesh.
                var gns = uid2gns?.Values?.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && gn?.Sub?.Mesh != null)?.ToList();
                if (gns == null || gns.Count == 0)
                {
                    MessageBox.Show("Please select at least one valid surface geometries that is not an external volume\n");
                    SetProjectToIdle(project);
                    return;
                }

                // Combine is the default, so a single node is processed combined without a prompt.
                // With three nodes, for example, Yes keeps Combine, No switches to Individual, and
                // Cancel ends with the project set idle.
                var opt = CreateVolumeOperationNode.Option.Combine;
                if (gns.Count > 1)
                {
                    var res = MessageBox.Show("Yes - Form closed triangulations of all selected geometries at once\n\n" +
                        "No - Have each of the selected geometries processed independently",
                        "Do you want to process all of the selected geometries at once?",
                        MessageBoxButton.YesNoCancel);
                    if (res == MessageBoxResult.Cancel)
                    {
                        SetProjectToIdle(project);
                        return;
                    }
                    opt = (res == MessageBoxResult.Yes) ? CreateVolumeOperationNode.Option.Combine : CreateVolumeOperationNode.Option.Individual;
                }

                var a = new CreateVolumeAction(GeomGraph, gns, opt) { GeomArgs = args };
                a.GeomArgs.EnableInterrupt(true); 
                EventHandler<RunWorkerCompletedEventArgs> action = (bw, e) => {
                    var res = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                    if (res != null)
                    {
                        if (res.Success)
                        {
                            foreach (var gn in uid2gns.Values) gn.IsSelected = false;
                        }
                        else
                        {
                            MessageBox.Show("Error forming closed triangulation(s)\n" + a.Log);
                        }
                    }
                    SetProjectToIdle(project);
                };
             
                var done = UndoRedo.DoActionAsync(a, Proj?.LongActionHandler, action, a.GeomArgs.CancelHandler(), CommandName, true, true);
                if (!done)
                {
                    SetProjectToIdle(project);
                }
            }
        }

        // Split Disjoint Geometry UICs
        public abstract class SplitSurfaceUIC : ShowOnIdleWithSelectionUIC
        {
            /// <summary>
            /// Set in each subclass constructor to Disjoint or NonManifold. It chooses the split
            /// passed to SplitSurfaceAction and appears in the error text.
            /// </summary>
            public SplitSurfaceOperationNode.SplitOption Option { get; protected set; }

            public SplitSurfaceUIC(Workspace context) : base(context, "", -1)
            {
                CommandName = "Split " + Option.ToString() + " Surfaces";
            }

            public override void Execute(object parameter)
            {
                var project = SetProjectToBusy(Proj);
                var uid2gns = UID2GN;
                var gns = uid2gns?.Values?.Where(gn => !CAD3DGraph.GetIsExternalPiece(gn) && GeometryNode.CanGeometryNodeBeModified(gn) && gn?.Sub?.Mesh != null)?.ToList();
                if (gns == null || gns.Count == 0)
                {
                    MessageBox.Show("Please select at least one valid surface geometries that is not an external volume for surface splitting\n");
                    SetProjectToIdle(project);
                    return;
                }

                // This action gets no GeomArgs, no interrupt and a null cancel handler, unlike the
                // other background commands here.
                var a = new SplitSurfaceAction(GeomGraph, gns, Option);
                EventHandler<RunWorkerCompletedEventArgs> action = (bw, e) => {
                    var res = (bw as RFCBackgroundWorker)?.Result as AsyncActionArg;
                    if (res != null)
                    {
                        if (res.Success)
                        {
                            foreach (var gn in uid2gns.Values) gn.IsSelected = false;
                        }
                        else
                        {
                            MessageBox.Show("Error splitting " + Option.ToString() + " surfaces\n" + a.Log);
                        }
                    }
                    SetProjectToIdle(project);
                };

                if (!UndoRedo.DoActionAsync(a, Proj?.LongActionHandler, action, null, CommandName, true, true))
                {
                    SetProjectToIdle(project);
                }
            }
        }

        /// <summary>
        /// Fixes the split option to Disjoint.
        /// </summary>
        public class SplitDisjointSurfaceUIC : SplitSurfaceUIC
        {
            public SplitDisjointSurfaceUIC(Workspace context) : base(context)
            {
                Option = SplitSurfaceOperationNode.SplitOption.Disjoint;
            }
        }

        /// <summary>
        /// Fixes the split option to NonManifold.
        /// </summary>
        public class SplitNonManifoldSurfaceUIC : SplitSurfaceUIC
        {
            public SplitNonManifoldSurfaceUIC(Workspace context) : base(context) 
            {
                Option = SplitSurfaceOperationNode.SplitOption.NonManifold;
            }
        }

        public partial class ReplaceSectionNodesAction : UndoableAction
        {
            /// <summary>
            /// Graph and project the action works on; readonly, so they can be assigned only during
            /// construction.
            /// </summary>
            private readonly CAD3DGraph _graph;
            private readonly ICAD3DProject _project;
            /// <summary>
            /// Both maps are keyed by SectionPlaneNodeData. Readonly fixes the dictionary
            /// references, not their contents.
            /// </summary>
            private readonly Dictionary<SectionPlaneNodeData, SectionPlaneNode> _new_section_data;
            private readonly Dictionary<SectionPlaneNodeData, SectionPlaneNode> _previous_section_data;
        }
    }
}
