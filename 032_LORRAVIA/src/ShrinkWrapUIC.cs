/*
 * Builds shrink-wrap meshes around the currently selected entities as one undoable step. Execute
 * marks the project busy and, when more than one entity is selected, asks whether to wrap them all
 * together or each separately. ExecuteShrinkWrap prepares a ShrinkWrapProcessor, seeds a dialog
 * with its default alpha and offset, and shows a preview that the view model's PreviewAction
 * recomputes. When the dialog closes with a positive result, the meshes are computed again from
 * the final values and added through the undo system. The preview is ended and the project
 * returned to idle on cancel, cleanup, completion or error.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.GenericViewModel;
using LORRAVIA.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Creates shrink wrap meshes around the selected geometries.
    /// </summary>
    public class ShrinkWrapUIC : UICommandList.WithSelectionUIC
    {
        public ShrinkWrapUIC(Workspace context, string name) : base(context, name)
        {
        }
        public override void Execute(object parameter)
        {
            Project proj = SetProjectToBusy(Proj);
            MessageBoxResult result = MessageBoxResult.Yes;
            // The question is asked only when more than one entity is selected in total; a single
            // entity always takes the Yes path, one combined wrap.
            if (UID2PCs.Values.SelectMany(pc => pc).Count() > 1)
            {
                result = MessageBox.Show("Would you like to create one shrink wrap out of all selected geometries?\n\nYes - Create a shrink wrap of all selected geometries\n\nNo - Create a shrink wrap for each of selected geometries independently", "Option", MessageBoxButton.YesNo);
            }
            var actions = new List<UndoableAction>();
            switch (result)
            {
                case MessageBoxResult.Yes:
                    ExecuteShrinkWrap(proj, actions, true);
                    break;
                case MessageBoxResult.No:
                    ExecuteShrinkWrap(proj, actions, false);
                    break;
                default:
                    break;
            }
        }
        private void ExecuteShrinkWrap(Project proj, List<UndoableAction> actions, bool singleWrap)
        {
            var processor = new ShrinkWrapProcessor();
            // Flattens the selection map into its entities; the processor either merges them into
            // one wrap or keeps them apart according to singleWrap.
            var selectedEntities = UID2PCs.Values.SelectMany(pc => pc).Select(ep => ep.Entity);
            
            if (!processor.PrepareGeometry(selectedEntities, singleWrap))
            {
                MessageBox.Show("No valid geometry found for shrink wrap.");
                SetProjectToIdle(proj);
                return;
            }

            var (initialAlpha, initialOffset) = processor.GetDefaultAlphaAndOffset();

            // The processor signals that it could not work out a starting alpha or offset by
            // returning -1.
            if (initialAlpha == -1 || initialOffset == -1)
            {
                MessageBox.Show("Unable to calculate initial alpha and offset values");
                SetProjectToIdle(proj);
                return;
            }

            var viewModel = new ShrinkWrapWindowViewModel(initialAlpha, initialOffset, null);

            viewModel.PreviewAction = () => UpdatePreviewAndShow(viewModel);
            
            viewModel.OnCleanup += (_, __) =>
            {
                GeomGraph.TemporaryGeom.EndPreview();
                SetProjectToIdle(proj);
            };

            viewModel.Closing += (_, __) =>
            {
                GeomGraph.TemporaryGeom.EndPreview();

                // A dialog closed without a positive result only returns the project to idle; no
                // geometry is added.
                if (!viewModel.DialogResult)
                {
                    SetProjectToIdle(proj);
                    return;
                }

                try
                {
                    // The meshes are recomputed from the dialog's final alpha and offset instead
                    // of reusing the last preview.
                    var meshes = ExecuteShrinkWrapWithLongAction(viewModel.Alpha, viewModel.Offset);
                    
                    for (int i = 0; i < meshes.Count; i++)
                    {
                        var finalMesh = meshes[i];
                        actions.Add(new AddPrimitiveGeomAction(GeomGraph, "Shrink Wrap", null, finalMesh, CAD3DGraph.CONSTRUCTION_ROLE, null, null, true));
                    }

                    // All meshes go into one compound action, so a single undo removes the whole
                    // shrink wrap.
                    var action = new MultipleUndoableActions("Shrink Wrap", actions);
                    if (!UndoRedo.DoAction(action))
                    {
                        MessageBox.Show("Failed to shrink wrap");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error executing shrink wrap: {ex.Message}");
                }

                SetProjectToIdle(proj);
            };

            // The first preview is built from the default values before the dialog is shown.
            UpdatePreviewAndShow(viewModel);

            void UpdatePreviewAndShow(ShrinkWrapWindowViewModel vm)
            {
                try
                {
                    var meshes = ExecuteShrinkWrapWithLongAction(vm.Alpha, vm.Offset);
                    var items = meshes.Select(mesh => new Tuple<Entity, string, PropertyData, LabelModel>(mesh, "Shrink Wrap Preview", null, null)).ToList();

                    GeomGraph.TemporaryGeom.SetPreview(items);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error generating preview: {ex.Message}");
                }
            }

            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(viewModel, false);

            // Runs the processor on a thread-pool task and polls every checkIntervalMs. With the
            // defaults, a wrap that takes 300 ms returns directly after a few polls. One still
            // running after 1000 ms hands the wait to the project's long-action handler, which
            // shows "Creating Shrink Wrap".
            List<Mesh> ExecuteShrinkWrapWithLongAction(
                double currentAlpha, 
                double currentOffset,
                int checkIntervalMs = 100,
                int showProgressAfterMs = 1000)
            {
                var task = Task.Run(() => processor.ExecuteShrinkWrap(currentAlpha, currentOffset));
                
                var stopwatch = Stopwatch.StartNew();
                
                while (!task.IsCompleted)
                {
                    if (stopwatch.ElapsedMilliseconds >= showProgressAfterMs)
                    {
                        this.Proj.LongActionHandler.SetupLongAction("Creating Shrink Wrap", false, false);

                        var result = new List<Mesh>();
                        // result is filled only by this delegate; if it has not run when
                        // DoLongAction returns, the empty list is returned.
                        this.Proj.LongActionHandler.DoLongAction((sender, e) =>
                        {
                            result = task.Result;
                        }, null);
                        return result;
                    }
                    
                    Thread.Sleep(checkIntervalMs);
                }
                
                return task.Result;
            }
        }
    }
}
