using DevExpress.Mvvm;
using LORRAVIA.GenericViewModel;
using LORRAVIA.ImportStructuralElementsFromCSV;
using LORRAVIA.Piles;
using LORRAVIA.View.ImportStructuralElementsFromCSV;
using LORRAVIA.ViewModel.Piles;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA.ImportPilesFromCSV
{
    /// <summary>
    /// Contains the public API used to start and launch import piles from csv
    /// </summary>
    public static class ImportedPilesLauncher
    {
        /// <summary>
        /// Check validity before launching 'Import Piles' wizard
        /// </summary>
        /// <param name="proj">The CAD3DProject instance to operate on.</param>
        /// <returns>true if the 'Import Piles' can be launched, false otherwise.</returns>
        public static bool CanLaunchImportPilesFromCSVWizard(CAD3DProject proj) => (proj as Project)?.ActiveOperation == "Idle" && ExternalExist(proj);

        /// <summary>
        /// Either a single external node or at least one external volume leaf is enough; snapping
        /// later needs one of them to build its target mesh.
        /// </summary>
        private static bool ExternalExist(CAD3DProject proj) => proj.GeomGraph.External != null || proj.GeomGraph.getExternalVolumeLeaves().Any();

        /// <summary>
        /// Launches the import piles from CSV wizard view.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <param name="proj">The cad3Dproject to operate on.</param>
        public static void LaunchCSVImportWizard(Workspace workspace, CAD3DProject proj, ICollectionView propsLibrary, bool isMultiStage = false)
        {
            // Any missing dependency silently aborts the launch, leaving ActiveOperation
            // unchanged.
            if (workspace == null || proj == null || propsLibrary == null)
            {
                return;
            }

            // Only PFP entries from the library are offered as pile properties; any other property
            // types in the collection are dropped.
            var pfpData = new List<PropertyData>(propsLibrary.SourceCollection.OfType<PFPData>());
            var step1Vm = new CSVFileImportAndOptionSelectionVMPiles(isMultiStage);
            var wizardVm = new ImportStructuralElementsFromCSVWizardVM(proj, step1Vm, "Pile Property", "Imported Piles", pfpData, isMultiStage, null, LineSegmentStructuralElementForImport.Piles);
            var view = new ImportStructuralElementsFromCSVWizard(wizardVm);
            // The previous operation is captured before overwriting so Closing can restore it,
            // whatever the wizard result.
            string previousActionOperation = proj.ActiveOperation;
            proj.ActiveOperation = "Import Piles";
            workspace.AddModelessWindow(proj, view);
            // Closing runs before Closed, so the preview is ended and the operation restored even
            // when the import is cancelled.
            view.Closing += (_, _) =>
            {
                //End the preview.
                wizardVm.AssignPropertyStagingViewModel?.Previewer?.EndPreview();
                proj.ActiveOperation = previousActionOperation;
            };
            view.Closed += (_, _) =>
            {
                // A cancelled or dismissed wizard imports nothing and shows no summary.
                if (!view.ModelessResult)
                {
                    return;
                }

                // Post-import runs after the window has closed, so the wizard preview is already
                // gone when snapping and the summary start.
                RunPostImport(wizardVm, step1Vm, proj);
            };

            view.Show();
        }

        private static void RunPostImport(ImportStructuralElementsFromCSVWizardVM wizardVm, CSVFileImportAndOptionSelectionVMPiles step1Vm, CAD3DProject proj)
        {
            var assignVm = wizardVm.AssignPropertyStagingViewModel;
            if (assignVm == null)
            {
                return;
            }

            var dataRows = assignVm.DataRows;
            // Counts default to 0 when there are no rows, so the summary still shows and no action
            // is created.
            int totalNum = dataRows?.Count ?? 0;
            int validNum = dataRows?.Count(d => d.IsRowValid) ?? 0;

            //Get all valid geometry and landside line segments.
            var rowsWithGeometryAndProps = assignVm.GetRowsWithGeometryAndPropertyStaging();

            //Get the offset that will be applied to the initial location of all imported pile geometry.
            var offset = -1 * proj.GeomGraph.GlobalOffset;

            //The following code creates a read only copy of the imported line segments, but still enables access to the links
            //between geometry and staging information. The offset is applied when creating the copy.
            var entries = PileEntriesCreator.GetPileEntriesFromRows(rowsWithGeometryAndProps, proj.Stages, offset);

            //Do snapping if option were selected - we snap to all external geometry, not just excavations.
            var snapErrors = new List<string>();
            int snappedCount = 0;
            // With no entries there is nothing to snap, so the external mesh is never built.
            if (step1Vm.DoSnapping && entries.Count > 0)
            {
                //This isn't a read only copy of the external geometry, but this should be fine since the snapping doesn't modify the mesh.
                var concatenatedExternalVolumeMesh = LineSegmentSnapping.GetConcatenatedExternalVolumesForSnapping(proj);
                if (concatenatedExternalVolumeMesh == null)
                {
                    snapErrors.Add("No valid external geometry was found to snap imported piles.");
                }
                else
                {
                    // The entry list is replaced by the snapped one, which can be shorter when
                    // unsnapped piles are removed.
                    var (snappedNum, snappedEntryList) = SnapPileEntriesToMesh(entries, concatenatedExternalVolumeMesh, step1Vm, snapErrors);
                    snappedCount = snappedNum;
                    entries = snappedEntryList;
                }
            }

            // Revalidation refreshes ErrorMsgList so the summary reports the current errors.
            assignVm.ValidateEditableData();
            var summaryVm = new LineSegmentImportSummaryVM(totalNum, validNum, assignVm.ErrorMsgList, snappedCount, snapErrors);
            summaryVm.OnCleanup += (_, _) =>
            {
                // The import only happens when the summary closes, and only when there are both
                // valid rows and entries left after snapping; a zero on either side adds nothing.
                if (validNum > 0 && entries.Count > 0)
                {
                    //Group pile entries by property, and create multiple pile geometry nodes in the project geometry graph with PFP property data.
                    var pileGroups = ImportedPilesGroupsCreator.GetPilesGroups(entries);
                    // The wizard's checkbox value is copied into AppProps because the action
                    // receives AppProps, not the view model.
                    step1Vm.AppProps.AutoRemoveInExcavated = step1Vm.AutoRemoveInExcavated;
                    var action = new ImportPilesAction(proj.GeomGraph, assignVm.PropertyName, pileGroups, step1Vm.AppProps);
                    // All groups are added as one action, so a single undo removes the whole
                    // import.
                    proj.UndoRedoManager.DoAction(action);
                }
            };
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(summaryVm);
        }

        private static (int snappedNum, List<ImportedPileEntry> entries) SnapPileEntriesToMesh(List<ImportedPileEntry> entries, RTreeQueryableMesh rTreeMesh, CSVFileImportAndOptionSelectionVMPiles step1Vm, List<string> snapErrors)
        {
            var snapping = step1Vm.SnappingSettingVM;
            // Tolerance is clamped to 0..100; for example 150 becomes 100 and -5 becomes 0.
            var tolerance = System.Math.Max(0, System.Math.Min(100, snapping.SnapTolerance));
            // Vertical snapping maps to direction-and-distance; every other option falls back to
            // shortest distance.
            var method = snapping.SnapMethod == LineSegmentSnapMethodType.Direction ? LineSegmentSnapMethod.LineSegmentDirection : LineSegmentSnapMethod.ClosestPoint;

            var segments = entries.Select(e => e.Geometry).ToList();
            var result = LineSegmentSnapping.SnapLineSegments(segments, rTreeMesh, tolerance, method,
                true, snapping.RemoveUnsnappedSegments);
            // Errors and counts use the result flags by index, so the flags are taken to line up
            // one to one with the input entries.
            int snappedCount = result.SnappingLocationFound.Count(x => x);
            for (int i = 0; i < result.SnappingLocationFound.Count; i++)
            {
                //If we failed to snap a valid segment, log an error.
                if (!result.SnappingLocationFound[i])
                {
                    // Numbering is 1-based, so the first segment shows as "Segment 1".
                    snapErrors.Add($"Segment {i + 1}: could not be snapped");
                }
            }

            var snapped = new List<ImportedPileEntry>(entries.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                if (snapping.RemoveUnsnappedSegments && !result.SnappingLocationFound[i])
                {
                    continue; // dropped by user option
                }

                // An unsnapped segment that is kept is still added, and its Segments slot may hold
                // null; a snapped slot is added only when it is non-null.
                if (!result.SnappingLocationFound[i] || result.Segments[i] != null)
                {
                    // The property of each entry is carried over by index onto the snapped
                    // geometry.
                    snapped.Add(new ImportedPileEntry(result.Segments[i], entries[i].Property));
                }
            }

            return (snappedCount, snapped);
        }

        #region Edit Imported Piles from CSV

        /// <summary>
        /// Check validity before Editing Imported Piles window
        /// </summary>
        /// <param name="proj">The CAD3DProject instance to operate on.</param>
        /// <returns>true if the 'Edit Imported Piles' can be launched with only one pile selected, otherwise false.</returns>
        public static bool CanLaunchEditImportedPilesWindow(CAD3DProject proj)
        {
            // Exactly one pile node may be selected; zero or several, or a null selection list,
            // disables editing.
            return proj is { ActiveOperation: "Idle" } && proj.GeomGraph.GeometryDisplayControl.SelectedNodes?.Count(v => v is ImportedPileGeometryNode) == 1;
        }

        public static void LaunchEditImportedPilesWindow(CAD3DProject proj, ICollectionView pfpPropsLibrary, ImportedPileGeometryNode node = null, bool isMultiStage = false)
        {
            // When no node is passed, the first selected pile node is used.
            if (node == null)
            {
                //Non null Node not given, trying to get selected pile node
                node = GetSelectedPileNode(proj);
            }

            if (node == null)
            {
                return;
            }

            string previousActionOperation = proj.ActiveOperation;
            // The node name is locked while the dialog is open and unlocked again in OnCleanup.
            proj.ActiveOperation = "Edit Imported Piles";
            node.CanEditNodeName = false;
            var stateProvider = new ImportedPileNodeEditStateProvider();

            //property library
            var filteredPropsLibrary = stateProvider.Filter(pfpPropsLibrary.SourceCollection);
            var propertyState = stateProvider.GetInitialState(node);

            var offset = proj.GeomGraph.GlobalOffset;
            var tempGeom = proj.GeomGraph.TemporaryGeom;

            // The preview gets a clone of the property so selection changes do not touch the real
            // node until committed.
            var previewProperty = (ImportedPileProperty)node.Property.Clone();
            var previewer = new EditImportedPilesPreviewer(tempGeom, node.GeometryDataList, previewProperty, node);

            var propertyEditVM = new PilePropertyEditVM(proj, isMultiStage, filteredPropsLibrary,
                stateProvider.PropertyLabel, propertyState, node.PFPAppProps);

            var vm = new EditImportedLineSegmentStructuralElementViewModel(node, offset, "Edit Imported Piles", isMultiStage,
                propertyEditVM.AppProps.AutoRemoveInExcavated, propertyEditVM, previewer);
            vm.Closing += (_, _) =>
            {
                // Closing without confirmation skips the action, but cleanup still runs through
                // OnCleanup.
                if (!vm.DialogResult)
                {
                    return;
                }

                // Only a PFP property can be committed; anything else ends the edit with no
                // change.
                if (vm.PropertyEditVM.SelectedPropertyData is not PFPData pfpData)
                {
                    return;
                }

                // The flag is written into the edit VM's AppProps copy, which the action then
                // receives.
                propertyEditVM.AppProps.AutoRemoveInExcavated = vm.AutoRemoveInExcavated;

                var action = new EditSingleImportedPilesAction(
                    node,
                    vm.NodeName,
                    vm.GetEditedGeometryList(),
                    pfpData,
                    new StagingSettings(proj.Stages, vm.PropertyEditVM.InstallStage, vm.PropertyEditVM.RemovalStage),
                    propertyEditVM.AppProps);

                proj.UndoRedoManager.DoAction(action);
            };

            vm.OnCleanup += (_, _) =>
            {
                // Cleanup runs on every close path, so the preview ends and the operation and name
                // lock are always restored.
                vm?.Previewer?.EndPreview();
                proj.ActiveOperation = previousActionOperation;
                node.CanEditNodeName = true;
            };

            // The dialog must be answered before returning, while the rest of the UI stays
            // enabled.
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, disableOnRun: false, mustRespond: true);
        }

        private static ImportedPileGeometryNode GetSelectedPileNode(CAD3DProject proj)
        {
            // Each step is null-conditional, so a missing project, graph or selection gives null
            // and the launch does nothing.
            return proj?.GeomGraph?.GeometryDisplayControl?.SelectedNodes?.FirstOrDefault(v => v is ImportedPileGeometryNode) as ImportedPileGeometryNode;
        }
        #endregion

    }
}
