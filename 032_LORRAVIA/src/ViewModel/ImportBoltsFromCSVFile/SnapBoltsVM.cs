/*
 * Two dialog view models for snapping imported bolts onto a queryable mesh: one holds the settings
 * (method, tolerance, whether to drop nodes with nothing snapped) and one runs the snap.
 * Committing runs SnapBolts over the nodes with the shared settings, shows a summary, and hands an
 * undoable SnapBoltsAction to the undo manager. Node deletions are attached to that action.
 * Preview runs a subclass that only gathers results, hides the original nodes, and shows snapped
 * bolts in each node's colour and unsnapped bolts in red as temporary geometry. CleanupPreview has
 * to be called afterwards to make the nodes visible again and end the preview.
 */
using LORRAVIA;
using LORRAVIA.ViewModel.BoltUtilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.UserInterface;
using LORRAVIA.Bolts;
using System.Runtime.CompilerServices;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    /// <summary>
    /// Defaults to snapping along the bolt direction with the given tolerance; RemoveUnsnappedBolts
    /// starts false. SnapMethod notifies only on a real change, while the other two setters notify
    /// on every assignment.
    /// </summary>
    public class SnapBoltsSettingVM : DialogViewModelBase {

        #region private Fields

        private SnapBoltsType _snapMethod;
        private int _snapTolerance;
        private bool _removeUnsnappedBolts;
        #endregion

        #region Constants
        /// <summary>
        /// Used both as the constructor's default argument and by SnapBoltsVM's field initializer,
        /// so the dialog opens with this tolerance.
        /// </summary>
        public const int DEFAULT_SNAP_TOLERANCE = 10;
        #endregion

        public SnapBoltsSettingVM(int snapTolerance = DEFAULT_SNAP_TOLERANCE) {
            _snapMethod = SnapBoltsType.BoltDirection;
            _snapTolerance = snapTolerance;
        }
        public override string DefaultTitle => "Snap Bolts";

        public SnapBoltsType SnapMethod {
            get {
                return _snapMethod;
            }
            set {
                if (_snapMethod != value) {
                    _snapMethod = value;
                    NotifyPropertyChanged("SnapMethod");
                }
            }
        }

        public int SnapTolerance {
            get {
                return _snapTolerance;
            }
            set {
                _snapTolerance = value;
                NotifyPropertyChanged("SnapTolerance");
            }
        }

        public bool RemoveUnsnappedBolts {
            get {
                return _removeUnsnappedBolts;
            }
            set {
                _removeUnsnappedBolts = value; 
                NotifyPropertyChanged("RemoveUnsnappedBolts");
            }
        }
    }


    public class SnapBoltsVM : GenericViewModel.DialogViewModelBase {

        private readonly CAD3DProject _proj;
        private readonly IEnumerable<ImportedBoltGeometryNode> _nodesForSnapping;
        private readonly RTreeQueryableMesh _mesh;
        /// <summary>
        /// Passed unchanged to the snapper for both committed and preview runs.
        /// </summary>
        private readonly bool _validateBoltDirectionTriangleNormalsOpposite;
        private RelayCommand _previewCommand;
        /// <summary>
        /// One settings instance feeds both preview and commit, so a preview always reflects the
        /// settings the next commit will use.
        /// </summary>
        private SnapBoltsSettingVM _snapSettingVM = new SnapBoltsSettingVM(SnapBoltsSettingVM.DEFAULT_SNAP_TOLERANCE);

        public SnapBoltsVM(CAD3DProject proj, IEnumerable<ImportedBoltGeometryNode> nodesForSnapping, RTreeQueryableMesh rTreeMesh, bool validateBoltDirectionTriangleNormalOpposite) {
            _proj = proj;
            _nodesForSnapping = nodesForSnapping;
            _mesh = rTreeMesh;
            _validateBoltDirectionTriangleNormalsOpposite = validateBoltDirectionTriangleNormalOpposite;
        }
        public override string DefaultTitle => "Snap Bolts";
        public SnapBoltsSettingVM SnappingSettingVM {
            get {
                return _snapSettingVM;
            }
        }
        /// <summary>
        /// If SnapBoltsInNodes reports failure, only its error message is shown and nothing is
        /// queued. Otherwise the summary appears before the action is dispatched, so the user sees
        /// results ahead of the model change.
        /// </summary>
        public void OnDoSnappingBolts() {
            SnapBolts snapBolts = new SnapBolts();
            if (!snapBolts.SnapBoltsInNodes(_proj, _nodesForSnapping, _mesh, _snapSettingVM, _validateBoltDirectionTriangleNormalsOpposite, out String errorMessage)) {
                MessageBox.Show(errorMessage);
                return;
            }
            MessageBox.Show(GenerateSnappingSummary(snapBolts), "Bolts Snap Summary", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            SnapBoltsAction snapBoltsActions = new SnapBoltsAction(snapBolts.TargetsForSnapping, "Snap Bolts");
            // Deletion is attached to the snap action's PostActions rather than queued separately,
            // and only when at least one node is marked for removal.
            if (snapBolts.ImportedBoltsNodesToDelete.Any()) {
                UndoableAction removeNodesAction = _proj.GeomGraph.DeleteMultipleNodesAction(snapBolts.ImportedBoltsNodesToDelete);
                snapBoltsActions.PostActions.Add(removeNodesAction);
            }
            // The call is not awaited here; the work runs through the project's long-action
            // handler under the label "Snapping bolts".
            _proj.UndoRedoManager.DoActionAsync(snapBoltsActions, _proj.LongActionHandler, null, null, "Snapping bolts", false, false);
        }

        private const string ALL_BOLTS_SNAPPED_SUCCESSFULLY_MSG = "All bolts are snapped successfully";

        /// <summary>
        /// Any node with unsnapped bolts switches to the detailed summary; otherwise the fixed
        /// success text is returned.
        /// </summary>
        private string GenerateSnappingSummary(SnapBolts snapper) {
            if (!snapper.UnsnappedBoltsByNodes.Any()) {
                return ALL_BOLTS_SNAPPED_SUCCESSFULLY_MSG;
            }
            return GenerateUnsnappedSummary(snapper);
        }

        /// <summary>
        /// Writes one line per node, e.g. a node with 2 of 5 bolts unsnapped gives "- NodeA: 2 out
        /// of 5 bolts could not be snapped". Nodes to be removed are listed only when removal is
        /// enabled and the snapper marked some.
        /// </summary>
        private string GenerateUnsnappedSummary(SnapBolts snapper) {
            StringBuilder summaryBuilder = new StringBuilder("Summary of bolts that could not be snapped:\n");
            foreach (UnsnappedBoltsByNode unsnappedResult in snapper.UnsnappedBoltsByNodes) {
                summaryBuilder.AppendLine($"- {unsnappedResult.NodeName}: {unsnappedResult.UnsnappedBoltsNum} out of {unsnappedResult.TotalBoltsNum} bolts could not be snapped");
            }

            if (_snapSettingVM.RemoveUnsnappedBolts) {
                if (snapper.ImportedBoltsNodesToDelete.Any()) {
                    StringBuilder removingNodesBuilder = new StringBuilder("\nFollowing entities will be removed:\n");
                    foreach (ImportedBoltGeometryNode nodeToDelete in snapper.ImportedBoltsNodesToDelete) {
                        removingNodesBuilder.AppendLine("- " + nodeToDelete.Name);
                    }
                    summaryBuilder.Append(removingNodesBuilder.ToString());
                }
            }
            return summaryBuilder.ToString();
        }

        #region Preview
        /// <summary>
        /// Overrides the per-node step so results are only gathered. A node whose snap yields no
        /// bolts is marked for deletion when removal is enabled; otherwise it becomes a target with
        /// its snapped bolts. The unsnapped bolts are then collected for the red preview.
        /// </summary>
        private class SnapBoltsForPreview : SnapBolts {
            protected override void SnapBoltsInNode(ImportedBoltGeometryNode boltNode, RTreeQueryableMesh rTreeMesh, SnapBoltsSettingVM snapSettings, bool validateBoltDirectionTriangleNormalOpposite) {

                BoltsSnapResult snapResult = SnapImportedBoltsData(boltNode.BoltGeometryDataList, rTreeMesh, snapSettings.SnapTolerance, snapSettings.SnapMethod, validateBoltDirectionTriangleNormalOpposite, true);
                if (snapSettings.RemoveUnsnappedBolts && snapResult.SnappedBoltsData.Empty()) {
                    ImportedBoltsNodesToDelete.Add(boltNode);
                } else {
                    TargetsForSnapping.Add(new UndoableSnappedBoltResults(boltNode, snapResult.SnappedBoltsData));
                }

                List<ImportedBoltGeometryData> unsnappedBolts = new List<ImportedBoltGeometryData>();
                // Relies on SnappingLocationFound[i] matching BoltGeometryDataList[i] by index;
                // flags [true, false, true] collect only the second bolt.
                for (int i = 0; i < snapResult.SnappingLocationFound.Count; i++) {
                    if (!snapResult.SnappingLocationFound[i]) {
                        unsnappedBolts.Add(boltNode.BoltGeometryDataList[i]);
                    }
                }
                if (unsnappedBolts.Any()) {
                    UnsnappedBoltsByNodes.Add(new UnsnappedBoltsByNode(boltNode, unsnappedBolts));
                }
            }
        }

        private static readonly Color UNSNAPPED_BOLTS_HIGHTLIGHT_COLOR = Color.Red;
        private const string PREVIEW_SNAPPED_BOLTS_LABEL = "Preview Snapped Imported Bolts";
        private const string PREVIEW_UNSNAPPED_BOLTS_LABEL = "Preview Unsnapped Imported Bolts";
        private const float PREVIEW_BOLTS_ENTITY_LINE_WEIGHT = 4f;

        /// <summary>
        /// The command can always execute and runs OnPreviewSnapping.
        /// </summary>
        public ICommand PreviewCommand {
            get {
                return _previewCommand ?? new RelayCommand(OnPreviewSnapping,
                           _ => true);
            }
        }

        /// <summary>
        /// Set on the first preview and not cleared by CleanupPreview, so the originals are hidden
        /// and deselected only once per dialog.
        /// </summary>
        public bool Previewed { get; private set; } = false;

        /// <summary>
        /// Previewed is set before snapping runs, so it stays true even when snapping fails. On
        /// failure only the error is shown and the existing preview geometry is left as it was.
        /// </summary>
        private void OnPreviewSnapping(object obj) {
            if (!Previewed) {
                foreach (ImportedBoltGeometryNode target in _nodesForSnapping) {
                    target.IsVisibleOverride = false;
                    target.IsSelected = false;
                }
            }
            Previewed = true;
            SnapBoltsForPreview snapBolts = new SnapBoltsForPreview();
            if (!snapBolts.SnapBoltsInNodes(_proj, _nodesForSnapping, _mesh, _snapSettingVM, _validateBoltDirectionTriangleNormalsOpposite, out String errorMessage)) {
                MessageBox.Show(errorMessage);
                return;
            }

            // Each entry pairs a preview entity with its label; the property data and label model
            // are left null.
            var snapperResults = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>();
            //Snapped bolts
            foreach (UndoableSnappedBoltResults snapResult in snapBolts.TargetsForSnapping) {
                // Each snapped node gets its own entity, drawn in the colour stored on that node's
                // imported bolt data.
                var snappedBoltsPreview = CreatePreviewBoltsEntity(snapResult.SnappedBolts, snapResult.BoltNode.Property.ImportedBoltData.Colour.ToDrawingColor());
                snapperResults.Add(new Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>(snappedBoltsPreview, PREVIEW_SNAPPED_BOLTS_LABEL, null, null));
            }
            //Unsnapped bolts
            var unsnappedGeometry = new List<ImportedBoltGeometryData>();
            foreach (UnsnappedBoltsByNode unsnappedResult in snapBolts.UnsnappedBoltsByNodes) {
                if (unsnappedResult.UnsnappedBolts != null) {
                    unsnappedGeometry.AddRange(unsnappedResult.UnsnappedBolts);
                }
            }
            var unsnappedPreview = CreatePreviewBoltsEntity(unsnappedGeometry, UNSNAPPED_BOLTS_HIGHTLIGHT_COLOR);
            // The unsnapped entity is added even when no bolt failed, in which case it holds an
            // empty list.
            snapperResults.Add(new Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>(unsnappedPreview, PREVIEW_UNSNAPPED_BOLTS_LABEL, null, null));


            if (snapperResults.Any()) {
                // Replaces the temporary preview with these entities at the preview line weight;
                // PreviewSnappingBoltsNodeCreator decides how the preview nodes are built.
                var previewTemporaryGeometry = new PreviewTemporaryGeometryAction(_proj.GeomGraph.TemporaryGeom, snapperResults, _proj.GeomGraph.TemporaryGeom.GeometryPool, null, false, null, false, false, 0.15, true, PREVIEW_BOLTS_ENTITY_LINE_WEIGHT) {
                    PreviewNodeCreator = new PreviewSnappingBoltsNodeCreator()
                };
                _proj.GeomGraph.TemporaryGeom.SetPreview(previewTemporaryGeometry, false, false, out _);
            }

            // Unlike the commit path, the preview shows the summary only when some bolts stayed
            // unsnapped.
            if (snapBolts.UnsnappedBoltsByNodes.Any()) {
                MessageBox.Show(GenerateSnappingSummary(snapBolts), "Bolts Snap Summary", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Restores visibility on every node and ends the temporary preview. The selection cleared
        /// during preview is not restored, and Previewed is not reset.
        /// </summary>
        public void CleanupPreview() {
            foreach (ImportedBoltGeometryNode target in _nodesForSnapping) {
                target.IsVisibleOverride = true;
            }
            _proj.GeomGraph.TemporaryGeom.EndPreview();
        }

        /// <summary>
        /// Line weight is set to 4 by layer, which matches the weight passed to the preview action.
        /// </summary>
        private static PreviewedBoltsCollectionEntity CreatePreviewBoltsEntity(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color entityColor) {

            PreviewedBoltsCollectionEntity previewedBolts = PreviewBoltsCollectionEntityCreator.CreatePreviewedBoltsCollectionEntityFromBoltsGeometryData(boltEntriesData, entityColor);
            previewedBolts.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
            previewedBolts.LineWeight = PREVIEW_BOLTS_ENTITY_LINE_WEIGHT;
            return previewedBolts;
        }
        #endregion
    }
}
