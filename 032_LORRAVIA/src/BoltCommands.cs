/*
 * Exposes WPF commands for bolt work in a CAD project: launching the CSV import wizard, editing
 * imported bolts, exporting selected bolts to CSV, snapping imported bolts to external geometry,
 * and removing invalid bolts. Each command is a lazily built RelayCommand that pairs a Can method
 * with an On method. Both methods resolve a CADDocumentViewModel from the command parameter
 * through GetCommandParameterActiveObject and then read its Proj. The snap and removal commands
 * open modeless windows and do their work in the Closed handler: they apply the result if the
 * window was accepted, clean up any preview, and clear the project's ActiveOperation.
 */
using LORRAVIA.Bolts;
using LORRAVIA.UserInterface;
using LORRAVIA.View.ImportBoltsFromCSVFile;
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;
using devDept.Geometry;
using LORRAVIA.ViewModel.BoltUtilities;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Input;
using System.Linq;

namespace LORRAVIA {

    /// <summary>
    /// A Command list for bolt entities
    /// </summary>
    public class BoltCommands : CommandList {

        /// <summary>
        /// Hands the workspace to the CommandList base; the import command later reads it back as
        /// WorkspaceContext.
        /// </summary>
        public BoltCommands(Workspace ws) : base(ws) {
        }


        #region Import Bolts From CSV File

        /// <summary>
        /// Cached command instance, so every read of the property returns the same object to
        /// bindings.
        /// </summary>
        private RelayCommand _importBoltsFromCSVCommand;
        public ICommand ImportBoltsFromCSVCommand {
            get {
                // Built on first access only; later reads return the cached RelayCommand.
                return _importBoltsFromCSVCommand ?? (_importBoltsFromCSVCommand = new RelayCommand(
                           OnImportBoltsFromCSVWizard,
                           CanLaunchImportBoltsFromCSVWizard));
            }
        }


        /// <summary>
        /// Can Launch Import Imported Bolts Wizard
        /// </summary>
        /// <param name="parameter">The command parameter. Usually, it should be the context ICAD3DProject</param>
        /// <returns>true: can launch</returns>
        private static bool CanLaunchImportBoltsFromCSVWizard(object parameter) {
            // When the parameter does not resolve to a document view model, the command reports
            // itself as disabled.
            if (!GetCommandParameterActiveObject(true, parameter, out CADDocumentViewModel cadDocumentVM)) {
                return false;
            }

            // The enablement decision belongs to ImportedBoltsLauncher; Proj is converted with
            // "as", so a project of another type arrives there as null.
            return ImportedBoltsLauncher.CanLaunchImportBoltsFromCSVWizard(cadDocumentVM.Proj as CAD3DProject);
        }

        /// <summary>
        /// On launch BoltsImportWizard
        /// </summary>
        /// <param name="parameter">Command parameter. Usually it is the corresponding ICAD3DProject instance</param>
        private void OnImportBoltsFromCSVWizard(object parameter) {
            // The return value is not checked, so this path expects the parameter to resolve as it
            // did in CanLaunchImportBoltsFromCSVWizard; cadDocumentVM is dereferenced on the next
            // line.
            GetCommandParameterActiveObject(false, parameter, out CADDocumentViewModel cadDocumentVM);

            var proj = cadDocumentVM.Proj as CAD3DProject;

            // The same project supplies both the target and, through its IBoltsPropLibrary view,
            // the bolt property library the wizard uses.
            ImportedBoltsLauncher.LaunchCSVImportWizard(WorkspaceContext,
                                                        proj,
                                                        (proj as IBoltsPropLibrary).BoltPropsLibrary,
                                                        false);
        }


        #endregion Import Bolts From CSV File


        #region Edit Imported Bolts

        /// <summary>
        /// Cached command for the edit window, built on first access like the import command.
        /// </summary>
        private RelayCommand _editImportedBoltsCommand;
        public ICommand EditImportedBoltsCommand {
            get {
                return _editImportedBoltsCommand ?? (_editImportedBoltsCommand = new RelayCommand(
                           OnEditImportedBolts,
                           CanEditImportedBolts));
            }
        }


        /// <summary>
        /// Can Edit the property of imported bolts through EditImportBoltsWindow
        /// </summary>
        /// <param name="parameter">The command parameter. Usually, it should be a CAD3DProject</param>
        /// <returns>true: can do edit</returns>
        private static bool CanEditImportedBolts(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out CADDocumentViewModel cadDocumentVM)) {
                return false;
            }

            // The launcher decides whether the edit window can open for this project.
            return ImportedBoltsLauncher.CanLaunchEditImportedBoltsWindow(cadDocumentVM.Proj as CAD3DProject);
        }

        /// <summary>
        /// On edit imported bolt through EditImportBoltsWindow
        /// </summary>
        /// <param name="parameter">Command parameter. Usually it is the corresponding ICAD3DProject instance</param>
        private static void OnEditImportedBolts(object parameter) {
            // As in the import handler, the resolve result is ignored, so the parameter must
            // already be valid when the command runs.
            GetCommandParameterActiveObject(false, parameter, out CADDocumentViewModel cadDocumentVM);

            var proj = cadDocumentVM.Proj as CAD3DProject;

            // The project's own bolt property library is passed, with null as the third argument.
            ImportedBoltsLauncher.LaunchEditImportedBoltsWindow(proj,
                                                                (proj as IBoltsPropLibrary).BoltPropsLibrary,
                                                                null,
                                                                false);
        }

        #endregion Edit Imported Bolts

        #region Export Bolts To CSV
        /// <summary>
        /// Cached export command, created on the first read of ExportBoltsToCSVCommand.
        /// </summary>
        private RelayCommand _exportBoltsToCSVCommand;

        public ICommand ExportBoltsToCSVCommand {
            get {
                // Same lazy creation as the other commands, written here with lambdas around the
                // two instance methods.
                if (_exportBoltsToCSVCommand == null)
                    _exportBoltsToCSVCommand = new RelayCommand((p) => OnExportBoltsToCSV(p), (p) => CanExportBoltsToCSV(p));
                return _exportBoltsToCSVCommand;
            }
        }

        /// <summary>
        /// Export bolts to csv is only available when all selected entities are bolts or bolt patterns
        /// </summary>
        /// <param name="parameter">Command parameter. Mostly it is Geometry node/item</param>
        private bool CanExportBoltsToCSV(object parameter) {
            // Starts disabled, so a parameter that does not resolve leaves the command off and the
            // button message unchanged.
            bool enabled = false;

            if (GetCommandParameterActiveObject(true, parameter, out CADDocumentViewModel cadDocumentVM)) {

                // Only GeometryNode items count; other kinds of selected wrappers are filtered out
                // before the bolt check.
                var selectedGeometryNodes = (cadDocumentVM.Proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>();

                // Only if all selected item are bolts
                enabled = selectedGeometryNodes.Count() > 0 && !selectedGeometryNodes.Any(gn => !(gn is IBoltNode));

                // Direct cast, so any parameter that is not a UICommandParameter throws
                // InvalidCastException here.
                UICommandParameter uiCommandParameter = (UICommandParameter)parameter;
                if (enabled) {
                    // Clears the hint shown on the button once the selection is valid.
                    uiCommandParameter.Sender.ButtonUICommand.TransientMessage = "";
                }
                else {
                    // Tells the user why the button is disabled whenever the selection is empty or
                    // contains a non-bolt node.
                    uiCommandParameter.Sender.ButtonUICommand.TransientMessage = "To enable, select single bolt or bolt pattern entities";
                }
            }

            return enabled;
        }

        private void OnExportBoltsToCSV(object parameter) {
            GetCommandParameterActiveObject(false, parameter, out CADDocumentViewModel cadDocumentVM);

            // The filter limits the dialog to .csv, and AddExtension appends that extension when
            // the user types a bare name.
            var dlg = new Microsoft.Win32.SaveFileDialog {
                Filter = FileFilterUtil.GetFilter("CSV File", "csv"),
                AddExtension = true,
                FileName = "Exported Bolts"
            };
            // ShowDialog returns bool?, so both cancel (false) and null skip the export.
            if (dlg.ShowDialog() == true) {

                // File.Create creates or truncates the target. The using block disposes the
                // writer, which flushes and closes the file even if a row throws.
                using (StreamWriter sw = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(dlg.FileName))) {

                    //The fist row is for fields
                    string txt = "Start X,Start Y,Start Z,Trend,Plunge,Length,Bolt Property";
                    // Header of seven columns, matching the order of the values written for each
                    // bolt below.
                    sw.WriteLine(txt);

                    // The selection is read again at export time rather than reused from
                    // CanExportBoltsToCSV.
                    var selectedGeometryNodes = (cadDocumentVM.Proj as ICAD3DProject).GeomGraph.GeometryDisplayControl.SelectedGeometry.OfType<GeometryNode>();

                    // Translation by the graph's GlobalOffset. It is applied only to the written
                    // start point; trend, plunge and length come from untranslated points, because
                    // a pure translation changes neither direction nor length. Example: a start
                    // point (1,2,3) with offset (100,200,0) is written as 101,202,3.
                    Transformation localOffsetTransformation = new Translation(1 * (cadDocumentVM.Proj as ICAD3DProject).GeomGraph.GlobalOffset);
                    // One Point3D is reused for every row; its coordinates are overwritten before
                    // each transform.
                    Point3D newStartPoint = new Point3D();

                    // temp values
                    double trend = 0;
                    double plunge = 0;
                    double length = 0;

                    foreach (var selectedNode in selectedGeometryNodes) {
                        if (selectedNode is BoltGeometryNode boltGeomNode) {
                            // Skips a bolt node whose start and end lists differ in size or are
                            // empty, since rows are built from matched pairs.
                            if (boltGeomNode.StartLocations.Count != boltGeomNode.EndLocations.Count || boltGeomNode.StartLocations.Count <= 0 || boltGeomNode.EndLocations.Count <= 0)
                                continue;

                            // Writes one CSV row for each start/end pair at index i.
                            for (int i = 0; i < boltGeomNode.StartLocations.Count; i++) {
                                var startPoint = boltGeomNode.StartLocation(i);
                                var endPoint = boltGeomNode.GetEndLocation(i);

                                // we have to move point back to the right place
                                newStartPoint.X = startPoint.X;
                                newStartPoint.Y = startPoint.Y;
                                newStartPoint.Z = startPoint.Z;
                                // Moves the copy, not startPoint itself, so the angle calculation
                                // below still uses the node's own coordinates.
                                newStartPoint.TransformBy(localOffsetTransformation);

                                (trend, plunge, length) = GeometryDataConverter.ConvertFromStartEndPointsToStartTrendPlungeLength(startPoint.X, startPoint.Y, startPoint.Z, endPoint.X, endPoint.Y, endPoint.Z);
                                // Invariant formatting keeps '.' as the decimal separator, so a
                                // comma locale cannot split one number across CSV columns.
                                txt = FormattableString.Invariant($"{newStartPoint.X},{newStartPoint.Y},{newStartPoint.Z},{trend},{plunge},{length},{boltGeomNode.BoltProperty.Name}");
                                sw.WriteLine(txt);
                            }

                        }
                        else if (selectedNode is ImportedBoltGeometryNode impBoltGeomNode) {
                            // Writes one row for each stored geometry record; a node with no
                            // records writes nothing.
                            if (impBoltGeomNode.BoltGeometryDataList.Count > 0) {
                                foreach (var data in impBoltGeomNode.BoltGeometryDataList) {
                                    txt = "";
                                    newStartPoint.X = data.StartX;
                                    newStartPoint.Y = data.StartY;
                                    newStartPoint.Z = data.StartZ;
                                    newStartPoint.TransformBy(localOffsetTransformation);

                                    (trend, plunge, length) = GeometryDataConverter.ConvertFromStartEndPointsToStartTrendPlungeLength(data.StartX, data.StartY, data.StartZ, data.EndX, data.EndY, data.EndZ);

                                    // Same column layout as the BoltGeometryNode rows, with the
                                    // property name taken from the imported node.
                                    txt += FormattableString.Invariant($"{newStartPoint.X},{newStartPoint.Y},{newStartPoint.Z},{trend},{plunge},{length},{impBoltGeomNode.BoltProperty.Name}");
                                    sw.WriteLine(txt);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Export Bolts to CSV

        #region Snap Bolts
        /// <summary>
        /// Cached snap command, created on first access.
        /// </summary>
        private RelayCommand _snapBoltsCommand;
        public ICommand SnapBoltsCommand {
            get {
                return _snapBoltsCommand ?? (_snapBoltsCommand = new RelayCommand(
                           OnSnapBolts,
                           CanSnapBolts));
            }
        }


        /// <summary>
        /// Can Snap bolts or not
        /// </summary>
        /// <param name="parameter">The command parameter. Usually, it should be a CAD3DProject</param>
        /// <returns>true: can do snap</returns>
        private static bool CanSnapBolts(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out CADDocumentViewModel cadDocumentVM)) {
                return false;
            }

            var proj = cadDocumentVM.Proj as CAD3DProject;
            // Enabled only while the project's ActiveOperation is exactly "Idle"; OnSnapBolts
            // changes that value while its window is open, so no second snap can start.
            if (proj.ActiveOperation == "Idle") {
                var selectedNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes;
                if (selectedNodes == null)
                    return false;

                // Needs at least one ImportedBoltGeometryNode in the selection; other selected
                // nodes do not block it.
                return selectedNodes.Count(
                    (v) => v is ImportedBoltGeometryNode) > 0;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// On snap bolts
        /// </summary>
        /// <param name="parameter">Command parameter. Usually it is the corresponding ICAD3DProject instance</param>
        private void OnSnapBolts(object parameter) {
            GetCommandParameterActiveObject(false, parameter, out CADDocumentViewModel cadDocumentVM);

            var proj = cadDocumentVM.Proj as CAD3DProject;

            // Only imported bolt nodes are handed to the snapping view model; other selected nodes
            // are ignored.
            var boltNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes.OfType<ImportedBoltGeometryNode>();

            // Builds one concatenated mesh from the project's external volumes as the snap target.
            var meshObject = ExternalVolumesForSnappingBuilder.GetConcatenatedExternalVolumesForSnapping(proj);
            if (meshObject == null) {
                System.Windows.MessageBox.Show("No valid external geometry was found to snap imported bolts");
                // Returns before ActiveOperation changes, so the project's state stays as it was.
                return;
            }

            SnapBoltsVM vm = new SnapBoltsVM(proj, boltNodes, meshObject, true);

            SnapBoltsWindow snaBoltDialog = new SnapBoltsWindow() { DataContext = vm };
            // Set before Show so the operation is marked for as long as the modeless window is
            // open.
            proj.ActiveOperation = "Snap Imported Bolts";
            // Runs once when the window closes: snapping is applied only on an accepted result,
            // any preview is removed either way, and ActiveOperation is cleared.
            snaBoltDialog.Closed += (sender_, args_) => {
                if (snaBoltDialog.ModelessResult) {
                    vm.OnDoSnappingBolts();
                }
                if (vm.Previewed)
                    vm.CleanupPreview();
                proj.ActiveOperation = "";
            };
            // Show is modeless and returns at once; all remaining work happens in the Closed
            // handler.
            snaBoltDialog.Show();
        }
        #endregion Snap Bolts

        #region Invalid Bolt Removal
        /// <summary>
        /// Cached removal command, created on first access.
        /// </summary>
        private RelayCommand _removeInvalidBoltsCommand;
        public ICommand RemoveInvalidBoltsCommand {
            get {
                return _removeInvalidBoltsCommand ?? (_removeInvalidBoltsCommand = new RelayCommand(
                           OnRemoveInvalidBolts,
                           CanRemoveInvalidBolts));
            }
        }

        /// <summary>
        /// Can remove invalid bolts based on given criteria or not
        /// </summary>
        /// <param name="parameter">The command parameter. Usually, it should be a CAD3DProject</param>
        /// <returns>true: can do removal</returns>
        private static bool CanRemoveInvalidBolts(object parameter) {
            if (!GetCommandParameterActiveObject(true, parameter, out CADDocumentViewModel cadDocumentVM)) {
                return false;
            }

            var proj = cadDocumentVM.Proj as CAD3DProject;
            // Same gate as snapping: the project must be "Idle" and the selection must hold at
            // least one imported bolt node.
            if (proj.ActiveOperation == "Idle") {
                var selectedNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes;
                if (selectedNodes == null)
                    return false;

                return selectedNodes.Count(
                    (v) => v is ImportedBoltGeometryNode) > 0;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// On removing invalid bolts
        /// </summary>
        /// <param name="parameter">Command parameter. Usually it is the corresponding ICAD3DProject instance</param>
        private void OnRemoveInvalidBolts(object parameter) {
            GetCommandParameterActiveObject(false, parameter, out CADDocumentViewModel cadDocumentVM);

            var proj = cadDocumentVM.Proj as CAD3DProject;

            var boltNodes = proj.GeomGraph.GeometryDisplayControl.SelectedNodes.OfType<ImportedBoltGeometryNode>();

            // Detect invalid bolts based on criteria
            if (!RemoveInvalidBoltsVM.TryDetectInvalidBoltsInNodes(proj, boltNodes, out List<InvalidBoltsResult> results, out string reason)) {
                System.Windows.MessageBox.Show($"Detecting invalid bolts failed. \nReason: {reason}");
                return;
            }

            // The view model receives both the detection results and the nodes they were computed
            // from.
            RemoveInvalidBoltsVM vm = new RemoveInvalidBoltsVM(proj, results, boltNodes);

            RemoveInvalidBoltsWindow invalidBoltsRemovalDialog = new RemoveInvalidBoltsWindow() { DataContext = vm };
            // On close, removal runs only on an accepted result; the preview is cleaned up and
            // ActiveOperation is cleared either way.
            invalidBoltsRemovalDialog.Closed += (sender_, args_) => {
                if (invalidBoltsRemovalDialog.ModelessResult) {
                    vm.DoRemoval();
                }
                if (vm.Previewed)
                    vm.CleanUpPreview();
                proj.ActiveOperation = "";
            };
            // Modeless, so the method returns while the window stays open.
            invalidBoltsRemovalDialog.Show();
        }
        #endregion Invalid Bolt Removal

    }
}
