using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.ViewModel.Snapping
{
    /// <summary>
    /// Context required to run a snapping preview.
    /// Used by SnapLineSegmentsVM to pass data to the preview provider.
    /// </summary>
    public sealed class SnapPreviewContext
    {
        /// <summary>
        /// The CAD project.
        /// </summary>
        public CAD3DProject Proj { get; }

        /// <summary>
        /// The line segment nodes to be previewed.
        /// </summary>
        public IReadOnlyList<LineSegmentStructuralElementGeometryNode> Nodes { get; }

        /// <summary>
        /// The mesh of concatenated external/non-stageable geometry.
        /// </summary>
        public RTreeQueryableMesh Mesh { get; }

        /// <summary>
        /// Snapping tolerance in CAD units.
        /// </summary>
        public double Tolerance { get; }

        /// <summary>
        /// The snapping method.
        /// </summary>
        public LineSegmentSnapMethod Method { get; }

        /// <summary>
        /// Whether unsnapped segments should be removed from the preview.
        /// </summary>
        public bool RemoveUnsnapped { get; }

        /// <summary>
        /// Whether to validate that segment direction is opposite to mesh normal.
        /// </summary>
        public bool ValidateDirectionVsNormal { get; }

        /// <summary>
        /// Creates a new preview context.
        /// </summary>
        public SnapPreviewContext(
            CAD3DProject proj,
            IEnumerable<LineSegmentStructuralElementGeometryNode> nodes,
            RTreeQueryableMesh mesh,
            double tolerance,
            LineSegmentSnapMethod method,
            bool removeUnsnapped,
            bool validateDirectionVsNormal)
        {
            if (proj == null)
            {
                throw new ArgumentNullException(nameof(proj));
            }

            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }

            // The range is inclusive: 0 and 100 are accepted, 100.1 throws.
            if (tolerance < 0 || tolerance > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(tolerance), "Tolerance must be between 0 and 100.");
            }

            Proj = proj;
            // The nodes are copied into a list so the preview and cleanup see a fixed set even if
            // the source is lazy or changes.
            Nodes = nodes.ToList();
            Mesh = mesh;
            Tolerance = tolerance;
            Method = method;
            RemoveUnsnapped = removeUnsnapped;
            ValidateDirectionVsNormal = validateDirectionVsNormal;
        }
    }
}
