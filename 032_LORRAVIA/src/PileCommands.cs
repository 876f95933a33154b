/*
 * Provides two commands on the imported pile nodes selected in a 3D project: snapping them onto
 * the project's external volume mesh, and finding and removing invalid ones. Each command is a
 * lazily created RelayCommand whose can-execute check requires the active document to hold a
 * CAD3DProject whose ActiveOperation is "Idle" and which has at least one ImportedPileGeometryNode
 * selected. Running a command builds a view model, opens a modeless window and sets
 * ActiveOperation to the operation text, which blocks both commands while the window is open. A
 * Closed handler then applies or discards the work and clears ActiveOperation.
 */
using LORRAVIA.ImportStructuralElementsFromCSV;
using LORRAVIA.Piles;
using LORRAVIA.UserInterface;
using LORRAVIA.View.ImportStructuralElementsFromCSV;
using LORRAVIA.View.Snapping;
using LORRAVIA.ViewModel;
using LORRAVIA.ViewModel.ImportStructuralElementsFromCSV;
using LORRAVIA.ViewModel.Snapping;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public class PileCommands : CommandList
    {
        #region Constructors
        public PileCommands(Workspace ws) : base(ws)
        {
        }
        #endregion

        #region Commands
        #region SnapPiles
        /// <summary>
        /// Created on first access and cached, so every binding shares the same RelayCommand
        /// instance.
        /// </summary>
        public ICommand SnapPilesCommand
        {
            get
            {
                if (_snapPilesCommand == null)
                    _snapPilesCommand = new RelayCommand(OnSnapPiles, CanSnapPiles);

                return _snapPilesCommand;
            }
        }
        private RelayCommand _snapPilesCommand;

        /// <summary>
        /// Returns false when there is no active CADDocumentViewModel, when the project is not a
        /// CAD3DProject, when another operation is running, or when no imported pile is selected.
        /// </summary>
        private static bool CanSnapPiles(object parameter)
        {
            if (!GetCommandParameterActiveObject<CADDocumentViewModel>(true, parameter, out var proj))
                return false;

            if (proj.Proj is CAD3DProject c3Dproj)
            {
                if (c3Dproj.ActiveOperation != "Idle")
                    return false;

                IReadOnlyList<IViewIndependentEntityWrapper> selectedNodes = c3Dproj.GeomGraph.GeometryDisplayControl.SelectedNodes;

                if (selectedNodes == null)
                    return false;

                // Other selected node types are ignored; one ImportedPileGeometryNode anywhere in
                // the selection is enough to enable snapping.
                return selectedNodes.Count(n => n is ImportedPileGeometryNode) > 0;
            }
            return false;
        }

        /// <summary>
        /// Assumes the can-execute check has already passed, because the result of the document
        /// lookup is not checked here.
        /// </summary>
        private void OnSnapPiles(object parameter)
        {
            GetCommandParameterActiveObject<CADDocumentViewModel>(false, parameter, out var doc);

            CAD3DProject proj = doc.Proj as CAD3DProject;

            // OfType and the later Cast are deferred LINQ queries, so the selection is not copied
            // at this point.
            IEnumerable<ImportedPileGeometryNode> pileNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes.OfType<ImportedPileGeometryNode>();
            // Null comes back when the project has no geometry graph or no clean concatenated mesh
            // can be built from its non-construction external volume leaves.
            var concatExternalMesh = LineSegmentSnapping.GetConcatenatedExternalVolumesForSnapping(proj);
            if (concatExternalMesh == null)
            {
                MessageBox.Show(NoValidExternalMeshErrorMessage);
                return;
            }

            const string snapOperationText = "Snap Imported Piles";
            SnapPilesPreviewProvider previewProvider = new SnapPilesPreviewProvider();
            SnapLineSegmentsVM snapVM = new SnapLineSegmentsVM(proj, pileNodes.Cast<LineSegmentStructuralElementGeometryNode>(), concatExternalMesh,
                /*snapWindowTitleText*/ snapOperationText, validateDirectionVsNormal: true, previewProvider, snapFeatureContext: LineSegmentSnapFeatureContext.Pile);
            SnapLineSegmentStructuralElementsWindow dialog = new SnapLineSegmentStructuralElementsWindow() { DataContext = snapVM };
            // A value other than "Idle" makes CanSnapPiles and CanRemoveInvalidPiles return false
            // until the handler below clears it.
            proj.ActiveOperation = snapOperationText;
            // Any preview is removed before the snap is applied, so the preview geometry is gone
            // before the real snapping runs.
            dialog.Closed += (sender, args) =>
            {
                if (snapVM.Previewed)
                    snapVM.CleanupPreview();

                if (dialog.ModelessResult)
                    snapVM.OnDoSnappingLineSegments(snapOperationText, $"Snapping imported piles...");

                proj.ActiveOperation = ""; // Reset Operation to Idle
            };

            // Show is modeless and returns at once; the result is only acted on in the Closed
            // handler.
            dialog.Show();
        }

        private const string NoValidExternalMeshErrorMessage = "No valid external geometry was found to snap imported piles";
        #endregion

        #region RemoveInvalidPiles
        public ICommand RemoveInvalidPilesCommand
        {
            get
            {
                if (_removeInvalidPilesCommand == null)
                    _removeInvalidPilesCommand = new RelayCommand(OnRemoveInvalidPiles, CanRemoveInvalidPiles);

                return _removeInvalidPilesCommand;
            }
        }
        private RelayCommand _removeInvalidPilesCommand;

        /// <summary>
        /// Uses the same enabling rules as CanSnapPiles: an idle CAD3DProject with at least one
        /// imported pile selected.
        /// </summary>
        private static bool CanRemoveInvalidPiles(object parameter)
        {
            if (!GetCommandParameterActiveObject<CADDocumentViewModel>(true, parameter, out var proj))
                return false;

            if (proj.Proj is CAD3DProject c3Dproj)
            {
                if (c3Dproj.ActiveOperation != "Idle")
                    return false;

                var selectedNodes = c3Dproj.GeomGraph.GeometryDisplayControl.SelectedNodes;

                if (selectedNodes == null)
                    return false;

                return selectedNodes.Count(n => n is ImportedPileGeometryNode) > 0;
            }
            return false;
        }


        /// <summary>
        /// {0} is filled with either the exception message from PilesValidityCheck or the message
        /// returned by the detection step.
        /// </summary>
        private const string DetectingInvalidPilesFailedFormat = "Detecting invalid piles failed.\nReason: {0}";
        private void OnRemoveInvalidPiles(object parameter)
        {
            GetCommandParameterActiveObject<CADDocumentViewModel>(false, parameter, out var doc);

            var proj = doc.Proj as CAD3DProject;

            // Materialised once so that detection and the view model work on the same list of
            // piles.
            var selectedPiles = proj.GeomGraph.GeometryDisplayControl.SelectedNodes.OfType<ImportedPileGeometryNode>().ToList();

            PilesValidityCheck validityCheck;
            try
            {
                // Building the check can throw InvalidOperationException; in that case the reason
                // is shown and no window opens.
                validityCheck = new PilesValidityCheck(proj);
            }
            catch (InvalidOperationException e)
            {
                MessageBox.Show(String.Format(DetectingInvalidPilesFailedFormat, e.Message));
                return;
            }

            // If detection fails, the message it returns is shown and the command stops before any
            // operation text is set.
            if (!RemoveInvalidLineSegmentsVM.TryDetectInvalidLineSegmentsInNodes(validityCheck, selectedPiles, out var invalidPileResults, out var messageBoxMessage))
            {
                MessageBox.Show(String.Format(DetectingInvalidPilesFailedFormat, messageBoxMessage));
                return;
            }

            const string removeInvalidPilesOperationText = "Remove Invalid Piles";
            RemoveInvalidLineSegmentsVM removeVM = new RemoveInvalidLineSegmentsVM(proj, invalidPileResults, selectedPiles.Cast<LineSegmentStructuralElementGeometryNode>(),
                removeInvalidPilesOperationText, removeInvalidPilesOperationText, 
                "Removing invalid piles", "{0} invalid pile(s) found.",
                new PreviewSnappingPilesNodeCreator());

            RemoveInvalidLineSegmentsWindow dialog = new RemoveInvalidLineSegmentsWindow() { DataContext = removeVM };
            proj.ActiveOperation = removeInvalidPilesOperationText;
            // Unlike snapping, the removal is applied first and the preview is cleaned up
            // afterwards.
            dialog.Closed += (sender, args) =>
            {
                if (dialog.ModelessResult)
                    removeVM.DoRemoval();

                if (removeVM.Previewed)
                    removeVM.CleanUpPreview();

                proj.ActiveOperation = ""; // Reset Operation to Idle
            };

            dialog.Show();
        }
        #endregion
        #endregion
    }
}
