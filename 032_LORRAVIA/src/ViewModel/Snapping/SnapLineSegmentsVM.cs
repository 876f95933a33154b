using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.ViewModel.Snapping
{
    /// <summary>
    /// Underlying show dialog command view model utility class for snapping line segments.
    /// </summary>
    public class SnapLineSegmentsVM : DialogViewModelBase
    {
        private readonly CAD3DProject _proj;
        private readonly IEnumerable<LineSegmentStructuralElementGeometryNode> _nodesForSnapping;
        private readonly RTreeQueryableMesh _mesh;
        private readonly bool _validateDirectionVsNormal;
        private readonly string _windowTitle;
        private readonly ISnapLineSegmentsPreviewProvider _previewProvider;
        private readonly LORRAVIA.ImportStructuralElementsFromCSV.SnapSettingsVM _snapSettingVM;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapLineSegmentsVM"/> class.
        /// </summary>
        /// <param name="proj">The CAD3D project containing the geometry.</param>
        /// <param name="nodesForSnapping">The line segment nodes to be snapped to geometry.</param>
        /// <param name="mesh">The mesh of concatenated external/non-stageable geometry.</param>
        /// <param name="windowTitle">The title for the window.</param>
        /// <param name="validateDirectionVsNormal">If true, slope direction of the line must be opposite that of the normal to be considered
        /// within snapping tolerance. In the wall case we normals on the mesh are different depending on whether the
        /// normal is external, or external excavated.</param>
        /// <param name="previewProvider">Optional variant-specific preview action. Pass null to hide Preview.</param>
        /// <param name="snapFeatureContext">Labels for snapping UI (wall vs pile).</param>
        public SnapLineSegmentsVM(CAD3DProject proj, IEnumerable<LineSegmentStructuralElementGeometryNode> nodesForSnapping, RTreeQueryableMesh mesh, string windowTitle,
            bool validateDirectionVsNormal = true, ISnapLineSegmentsPreviewProvider previewProvider = null,
            LORRAVIA.ImportStructuralElementsFromCSV.LineSegmentSnapFeatureContext snapFeatureContext = LORRAVIA.ImportStructuralElementsFromCSV.LineSegmentSnapFeatureContext.Pile)
        {
            _proj = proj ?? throw new ArgumentNullException(nameof(proj));
            _nodesForSnapping = nodesForSnapping ?? throw new ArgumentNullException(nameof(nodesForSnapping));
            _mesh = mesh ?? throw new ArgumentNullException(nameof(mesh));
            _validateDirectionVsNormal = validateDirectionVsNormal;

            // The title is required because DefaultTitle returns it directly.
            if (string.IsNullOrEmpty(windowTitle))
            {
                throw new ArgumentException("Window title must not be null or empty.", nameof(windowTitle));
            }

            _windowTitle = windowTitle;
            _previewProvider = previewProvider;

            // The snap settings start at 10, and the feature context chooses the wall or pile
            // labels.
            _snapSettingVM = new LORRAVIA.ImportStructuralElementsFromCSV.SnapSettingsVM(10, snapFeatureContext);

            PreviewCommand = new RelayCommand(OnPreview, CanRunPreview);
        }

        /// <inheritdoc />
        public override string DefaultTitle => _windowTitle;

        /// <summary>
        /// The view model item for snapping settings.
        /// </summary>
        public LORRAVIA.ImportStructuralElementsFromCSV.SnapSettingsVM SnappingSettingVM => _snapSettingVM;

        /// <summary>
        /// Whether a preview has been generated (used by host windows to gate cleanup on Window.Closing).
        /// </summary>
        public bool Previewed => _previewProvider?.Previewed ?? false;

        /// <summary>
        /// Cleans up the preview (if any). Safe to call multiple times.
        /// </summary>
        public void CleanupPreview() => _previewProvider?.CleanupPreview();

        /// <summary>
        /// Command used to generate the snapping preview (variant-specific action).
        /// </summary>
        public RelayCommand PreviewCommand { get; }

        /// <summary>
        /// With no provider the Preview command is disabled, which hides preview for variants that
        /// do not pass one.
        /// </summary>
        private bool CanRunPreview(object _) => _previewProvider != null;

        private void OnPreview(object _)
        {
            if (_previewProvider == null)
            {
                return;
            }

            // Clamping to 0..100 matches the range SnapPreviewContext checks, so out-of-range
            // settings never throw there.
            double tolerance = System.Math.Max(0, System.Math.Min(100, _snapSettingVM.SnapTolerance));
            LineSegmentSnapMethod method = _snapSettingVM.SnapMethod == LORRAVIA.ImportStructuralElementsFromCSV.LineSegmentSnapMethodType.Direction
                ? LineSegmentSnapMethod.LineSegmentDirection
                : LineSegmentSnapMethod.ClosestPoint;
            bool removeUnsnapped = _snapSettingVM.RemoveUnsnappedSegments;

            var context = new SnapPreviewContext(
                _proj,
                _nodesForSnapping,
                _mesh,
                tolerance,
                method,
                removeUnsnapped,
                _validateDirectionVsNormal);
            _previewProvider.RunPreview(context);
        }

        /// <summary>
        /// Method to invoke when user elects to perform snapping.
        /// </summary>
        public void OnDoSnappingLineSegments(string actionName, string longActionDescription)
        {
            // If there are no settings, nothing happens; this is checked before the argument
            // checks.
            if (_snapSettingVM == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(actionName))
            {
                throw new ArgumentException("Action name must not be null or empty.", nameof(actionName));
            }

            if (string.IsNullOrEmpty(longActionDescription))
            {
                throw new ArgumentException("Long action description must not be null or empty.", nameof(longActionDescription));
            }

            double snapTol = System.Math.Max(0, System.Math.Min(100, _snapSettingVM.SnapTolerance));
            LineSegmentSnapMethod snapMethod = _snapSettingVM.SnapMethod == LORRAVIA.ImportStructuralElementsFromCSV.LineSegmentSnapMethodType.Direction ? LineSegmentSnapMethod.LineSegmentDirection : LineSegmentSnapMethod.ClosestPoint;
            bool removeUnsnappedSegments = _snapSettingVM.RemoveUnsnappedSegments;

            var snapResults = new List<UndoableSnappedLineSegmentResults>();
            var deleteNodes = new List<CAD3DNode>();

            // Null nodes in the sequence are skipped.
            foreach (var node in _nodesForSnapping)
            {
                //get location for start and end based on snapping option
                if (node is not null)
                {
                    //do snapping
                    var snappedSegments = LineSegmentSnapping.SnapLineSegments(node.GeometryDataList, _mesh, snapTol,
                        snapMethod, _validateDirectionVsNormal, removeUnsnappedSegments).Segments
                        .Where(s => s != null).ToList();
                    // A node is deleted only when removal is on and none of its segments snapped;
                    // otherwise it keeps its snapped segments.
                    if (removeUnsnappedSegments && snappedSegments.Count == 0)
                    {
                        deleteNodes.Add(node);
                    }
                    else
                    {
                        snapResults.Add(new UndoableSnappedLineSegmentResults(node, snappedSegments));
                    }
                }
            }

            SnapLineSegmentsAction action = new SnapLineSegmentsAction(snapResults, actionName);
            if (deleteNodes.Count > 0)
            {
                // Deletion is a post-action of the snap action, so one undo restores both the
                // geometry and the deleted nodes.
                action.PostActions.Add(_proj.GeomGraph.DeleteMultipleNodesAction(deleteNodes));
            }

            // The action runs asynchronously through the project's long-action handler with the
            // given description.
            _proj.UndoRedoManager.DoActionAsync(action, _proj.LongActionHandler, null, null, longActionDescription, false, false);
        }
    }
}
