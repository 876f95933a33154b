/*
 * Starts two bolt dialogs, the CSV import wizard and the editor for one imported bolts node, and
 * applies their results to the project. Each launch check requires the project to be idle. While a
 * window is open, the project's ActiveOperation holds a busy label, and the earlier value is put
 * back when the window closes. When the wizard closes with a positive result, PostProcessImport
 * builds bolt entries from the wizard's rows and may snap them. It then shows a summary dialog
 * and, when that dialog is cleaned up, adds the bolts through an undoable action. Edits also go
 * through the undo/redo manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using LORRAVIA.Bolts;
using LORRAVIA.UserInterface;
using LORRAVIA.View.ImportBoltsFromCSVFile;
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public static class ImportedBoltsLauncher
    {
        #region Launch Import Bolts From CSV Window

        /// <summary>
        /// Checks if CSV import wizard can be launched.
        /// </summary>
        /// <param name="proj"> project object </param>
        /// <returns> Boolean on whether CSV import wizard can be launched </returns>
        public static bool CanLaunchImportBoltsFromCSVWizard(CAD3DProject proj)
        {
            // The wizard is offered only when no other operation is running and external geometry
            // exists, either a single external or at least one external volume leaf.
            return proj.ActiveOperation == "Idle" && ExternalExist(proj);
        }

        private static bool ExternalExist(CAD3DProject proj)
        {
            return proj.GeomGraph.External != null || proj.GeomGraph.getExternalVolumeLeaves().Any();
        }

        /// <summary>
        ///     Utility function to launch the Import Bolts From CSV File Wizard.
        /// </summary>
        public static void LaunchCSVImportWizard(Workspace workspace, CAD3DProject proj,
            ICollectionView boltPropsLibrary, bool isMultiStage = false)
        {
            // Duplicate stage or bolt property names stop the launch before ActiveOperation
            // changes, so nothing needs restoring; a message box says which names clash.
            if (ContainsAmbiguousStageOrBoltProp(proj.Stages, boltPropsLibrary))
                return;

            // Kept so the Closing handler can put back whatever value was there.
            var previousActionOperation = proj.ActiveOperation;
            proj.ActiveOperation = "Import Bolts";

            var vm = new ImportBoltsFromCSVWizardVM(proj, boltPropsLibrary, isMultiStage);

            var view = new ImportBoltsFromCSVWizard(vm);
            workspace.AddModelessWindow(proj, view);

            // Closing runs before Closed, so the preview is ended and the operation restored
            // before the import is post-processed.
            view.Closing += (_, _) =>
            {
                vm.AssignPropertyStagingViewModel?.Previewer?.EndPreview();
                proj.ActiveOperation = previousActionOperation;
            };

            view.Closed += (_, _) =>
            {
                // Only a positive modeless result imports anything; cancelling just closes the
                // window.
                if (view.ModelessResult)
                {
                    PostProcessImport(vm, proj, proj.Stages, boltPropsLibrary);
                }
            };

            view.Show();
        }
        #endregion

        #region Edit Imported Bolts Geometry Window

        /// <summary>
        /// Checks if a single <see cref="ImportedBoltGeometryNode"/> is selected,
        /// and if bolt editing window can be launched.
        /// </summary>
        /// <param name="proj"> project object </param>
        /// <returns> Boolean on whether bolt editing window can be launched </returns>
        public static bool CanLaunchEditImportedBoltsWindow(CAD3DProject proj)
        {
            // Exactly one selected node must be an imported bolts node. If SelectedNodes is null,
            // the count is null and the comparison is false.
            return proj.ActiveOperation == "Idle" &&
                   proj.GeomGraph.GeometryDisplayControl.SelectedNodes?.Count(v => v is ImportedBoltGeometryNode) == 1;
        }

        /// <summary>
        ///     Utility function to launch Edit Imported Bolt Geometry Window.
        /// </summary>
        public static void LaunchEditImportedBoltsWindow(
            CAD3DProject proj, ICollectionView boltPropsLibrary,
            ImportedBoltGeometryNode node = null, bool isMultiStage = false)
        {
            string previousActionOperation = proj.ActiveOperation;

            proj.ActiveOperation = "Edit Imported Bolts";

            // A node passed in explicitly takes priority over the current selection.
            node ??= GetSelectedNode(proj);

            if (node is null)
            {
                // this shouldn't happen
                return;
            }

            // Renaming the node is blocked while the dialog is open and allowed again in
            // OnCleanup.
            node.CanEditNodeName = false;

            var vm = new EditImportedBoltsViewModel(node, proj, proj.Stages, boltPropsLibrary, isMultiStage);

            vm.Closing += (_, _) =>
            {
                // Closing without a positive result drops the edit. Otherwise the preview's bolt
                // entries, node name, bolt data and staging are packed into one action, so the
                // whole edit can be undone.
                if (!vm.DialogResult) return;

                var entries = vm.Previewer.GetBoltEntries();

                var action = new EditSingleImportedBoltsAction(node, vm.ImportedBoltGeometryNodeName, entries,
                    vm.SelectedBoltData, new StagingSettings(proj.Stages, vm.InstallStage, vm.RemovalStage),
                    vm.AutoRemoveInExcavated);
                proj.UndoRedoManager.DoAction(action);
            };

            // Cleanup puts back the operation label, ends the preview and allows renaming again.
            vm.OnCleanup += (_, _) =>
            {
                proj.ActiveOperation = previousActionOperation;
                vm.Previewer.EndPreview();
                node.CanEditNodeName = true;
            };

            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm);
        }

        private static ImportedBoltGeometryNode GetSelectedNode(CAD3DProject proj)
        {
            var result = proj.GeomGraph.GeometryDisplayControl.SelectedNodes.FirstOrDefault(v => v is ImportedBoltGeometryNode) as ImportedBoltGeometryNode;
            return result ?? null;
        }
        #endregion

        #region Helper methods -----------------------------------------------------------------

        private static void PostProcessImport(ImportBoltsFromCSVWizardVM wizardVM, CAD3DProject proj,
            IReadOnlyObservableCollection<Stage> stages,
            ICollectionView boltPropsLibrary)
        {
            // Without the staging view model there are no rows to import, so nothing happens.
            AssignPropertyStagingVM assignViewModel = wizardVM.AssignPropertyStagingViewModel;
            if (assignViewModel is null)
                return;

            int totalBoltEntriesCount = assignViewModel.DataRows.Count;
            int numOfValidBolts = assignViewModel.DataRows.Count(d => d.IsRowValid);

            // Coordinates are shifted by the negative of the geometry graph's global offset while
            // the entries are built.
            List<ImportedBoltEntry> boltEntries = BoltEntriesCreator.GetBoltEntriesFromDataRows(assignViewModel.DataRows,
                proj.Stages, boltPropsLibrary, assignViewModel.ImportOptionType, new Translation(-1 * proj.GeomGraph.GlobalOffset));

            int numOfSnappedBolts = 0;
            var snapErrorMsgList = new List<string>();
            // When snapping is off, the snap count stays 0 and the snap message list stays empty.
            if (wizardVM.FileImportAndOptionSelectionViewModel.DoBoltSnapping)
            {
                var snapper = new ImportWizardBoltsSnapper(assignViewModel);
                // The snapped list replaces the entries; depending on the settings, unsnapped
                // bolts may be dropped from it.
                boltEntries = snapper.SnapBolts(boltEntries, wizardVM.FileImportAndOptionSelectionViewModel.SnappingSettingVM, proj);
                numOfSnappedBolts = snapper.SuccessfullyImportedBoltsNum;
                snapErrorMsgList.AddRange(snapper.UnsnappedBoltsErrorMsgList);
            }

            var vm = new ImportSummaryVM(totalBoltEntriesCount, numOfValidBolts, assignViewModel.ErrorMsgList, numOfSnappedBolts, snapErrorMsgList);
            // The bolts are added only when the summary dialog is cleaned up, and only if at least
            // one row was valid. A null property name becomes an empty string.
            vm.OnCleanup += (_, _) =>
            {
                if (numOfValidBolts > 0)
                {
                    Dictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> boltsGroups = ImportedBoltsGroupsCreator.GetBoltsGroups(boltEntries);
                    var action = new ImportBoltsAction(proj.GeomGraph, assignViewModel.PropertyName ?? "", boltsGroups);
                    proj.UndoRedoManager.DoAction(action);
                    // The auto-remove flag is set on the groups the action created, after the
                    // action has run.
                    foreach (var bn in action.ImportedBoltsGroups)
                        bn.BoltAppProps.AutoRemoveInExcavated = wizardVM.FileImportAndOptionSelectionViewModel.AutoRemoveInExcavated;
                }
            };

            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, false);
        }

        private static bool ContainsAmbiguousStageOrBoltProp(IEnumerable<Stage> stages, IEnumerable boltPropsLibrary)
        {
            // HashSet.Add returns false for a name already present, so Any stops at the first
            // duplicate: stages "A", "B", "A" fail on the third. The set is cleared in between, so
            // stage names and bolt property names are checked separately and may share names.
            var uniqueNames = new HashSet<string>();

            var isAmbiguousStage = stages.Any(stage => !uniqueNames.Add(stage.Name));

            uniqueNames.Clear();

            var isAmbiguousBoltProp = boltPropsLibrary.Cast<BoltData>().Any(bolt => !uniqueNames.Add(bolt.Name));

            // One message box is chosen to match which of the two checks failed.
            if (isAmbiguousStage && isAmbiguousBoltProp)
            {
                MessageBox.Show("Cannot Import Bolts from CSV File due to ambiguous Stages and Bolt Property names.\n" +
                    "Ensure that both Stage and Bolt Property naming are unique across all stages/bolt properties.",
                    "Cannot Import", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (isAmbiguousStage)
            {
                MessageBox.Show("Cannot Import Bolts from CSV File due to ambiguous Stages names.\n" +
                    "Ensure that Stage naming is unique across all stages.",
                    "Cannot Import", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (isAmbiguousBoltProp)
            {
                MessageBox.Show("Cannot Import Bolts from CSV File due to ambiguous Bolt Property names.\n" +
                    "Ensure that Bolt Property naming is unique across all bolt properties.",
                    "Cannot Import", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return isAmbiguousStage || isAmbiguousBoltProp;
        }

        #endregion
    }
}
