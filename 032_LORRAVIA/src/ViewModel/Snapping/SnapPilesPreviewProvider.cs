/*
 * Shows a temporary snapping preview for pile line-segment nodes and later removes it. RunPreview
 * hides the given nodes, snaps each node's segments to the context mesh, and draws at most two
 * combined entities: snapped results in dark grey, and the original segments with no snap location
 * in red. It keeps the nodes and project so CleanupPreview can restore visibility and end the
 * temporary-geometry preview. The _previewed flag makes cleanup do nothing unless RunPreview has
 * run since the last cleanup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA.ViewModel.Snapping
{
    /// <summary>
    /// Preview for the Import Piles snapping dialog when opened from the wizard (clears temp geometry, uses pile preview node).
    /// </summary>
    public sealed class SnapPilesPreviewProvider : ISnapLineSegmentsPreviewProvider
    {
        private static readonly Color UnsnappedHighlightColor = Color.Red;
        private static readonly Color SnappedPreviewColor = Color.DarkGray;
        private const float PreviewLineWeight = 4f;
        private const string LabelSnapped = "Preview Snapped Imported Piles";
        private const string LabelUnsnapped = "Preview Unsnapped Imported Piles";

        /// <summary>
        /// Set at the end of every RunPreview, even when nothing was drawn, and cleared only by
        /// CleanupPreview.
        /// </summary>
        private bool _previewed;
        private IReadOnlyList<LineSegmentStructuralElementGeometryNode> _nodesForCleanup;
        private CAD3DProject _projForCleanup;

        /// <summary>
        /// Whether a preview has been generated.
        /// </summary>
        public bool Previewed => _previewed;

        /// <summary>
        /// Runs the snapping preview (temporary geometry, clears temporary geometry on run).
        /// </summary>
        /// <param name="context">CAD project, nodes, mesh, and snap settings to preview.</param>
        public void RunPreview(SnapPreviewContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Stored before hiding so that CleanupPreview restores these same nodes; a later
            // RunPreview replaces them.
            _nodesForCleanup = context.Nodes;
            _projForCleanup = context.Proj;

            // Nodes are also deselected here, but RestoreNodesVisibility resets only the
            // visibility override, so the selection stays cleared after cleanup.
            HideNodes(context.Nodes);

            //Perform snapping to build preview segments
            var allSnapped = new List<LineSegmentStructuralElementGeometry>();
            var unsnappedOriginals = new List<LineSegmentStructuralElementGeometry>();

            foreach (var node in context.Nodes)
            {
                if (node == null)
                {
                    continue;
                }

                // The final argument is fixed at true here, whatever context.RemoveUnsnapped
                // holds.
                var result = LineSegmentSnapping.SnapLineSegments(node.GeometryDataList, context.Mesh,
                    context.Tolerance, context.Method, context.ValidateDirectionVsNormal, true);
                // Null entries in the result are dropped, so allSnapped holds only real segments
                // from every node.
                allSnapped.AddRange(result.Segments.Where(s => s != null));

                var visualizationOfNodeData = node.GeometryDataList.ToList();
                // Both bounds are checked so that the flag list and the node's segment list are
                // read only at indices they share; with 3 flags and 2 segments, only indices 0 and
                // 1 are compared.
                for (int i = 0; i < result.SnappingLocationFound.Count && i < visualizationOfNodeData.Count; i++)
                {
                    if (!result.SnappingLocationFound[i])
                    {
                        // The original, unmoved segment is kept so the red highlight shows where
                        // each unsnapped pile sits before snapping.
                        unsnappedOriginals.Add(visualizationOfNodeData[i]);
                    }
                }
            }

            // Each tuple holds the entity, its label, and null property and label data, as the
            // preview action expects.
            var geometryEntities = new List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>>();
            if (allSnapped.Count > 0)
            {
                var snappedPreview = CreatePreviewEntity(allSnapped, SnappedPreviewColor);
                geometryEntities.Add(Tuple.Create(snappedPreview, LabelSnapped, (PropertyData)null, (LabelModel)null));
            }

            if (unsnappedOriginals.Count > 0)
            {
                var unsnappedEntity = CreatePreviewEntity(unsnappedOriginals, UnsnappedHighlightColor);
                geometryEntities.Add(Tuple.Create(unsnappedEntity, LabelUnsnapped, (PropertyData)null, (LabelModel)null));
            }

            // With no segments at all, no preview is set, but _previewed still becomes true so
            // cleanup can restore visibility.
            if (geometryEntities.Count > 0)
            {
                var tempGeom = _projForCleanup.GeomGraph.TemporaryGeom;
                // A preview action replaces any earlier preview, so running Preview again does not
                // stack results.
                var previewAction = new PreviewTemporaryGeometryAction(tempGeom, geometryEntities, tempGeom.GeometryPool, preview_selectable: false,
                    inputTransparency: 0.15, useCustomLineWeight: true, CustomLineWeight: PreviewLineWeight)
                {
                    PreviewNodeCreator = new PreviewSnappingPilesNodeCreator()
                };
                tempGeom.SetPreview(previewAction, clear_stack: false, update_stack: false, out _);
            }

            _previewed = true;
        }

        /// <summary>
        /// Clean up the preview. Must only be called when the user is finished with the preview.
        /// </summary>
        public void CleanupPreview()
        {
            // A call without a preceding RunPreview, or a repeated call, returns here.
            if (!_previewed)
            {
                return;
            }

            RestoreNodesVisibility(_nodesForCleanup);

            // The null-conditional chain lets cleanup finish even when the stored project or its
            // geometry graph is missing.
            _projForCleanup?.GeomGraph?.TemporaryGeom?.EndPreview();

            _nodesForCleanup = null;
            _projForCleanup = null;
            _previewed = false;
        }

        private static void HideNodes(IReadOnlyList<LineSegmentStructuralElementGeometryNode> nodes)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (var node in nodes)
            {
                if (node != null)
                {
                    node.IsVisibleOverride = false;
                    node.IsSelected = false;
                }
            }
        }

        private static void RestoreNodesVisibility(IReadOnlyList<LineSegmentStructuralElementGeometryNode> nodes)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (var node in nodes)
            {
                if (node != null)
                {
                    node.IsVisibleOverride = true;
                }
            }
        }

        /// <summary>
        /// All segments in the list are merged into one entity with a single colour and the shared
        /// line weight of 4.
        /// </summary>
        private static devDept.Eyeshot.Entities.Entity CreatePreviewEntity(IReadOnlyList<LineSegmentStructuralElementGeometry> segments, Color color)
        {
            return LORRAVIA.ImportStructuralElementsFromCSV.PreviewedLineSegmentsCollectionEntity.CreateFromSegments(segments, color, PreviewLineWeight);
        }
    }
}
