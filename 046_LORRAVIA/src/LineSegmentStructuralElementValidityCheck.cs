using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract base class for all validity checks between a mesh and a segment
    /// geometry. Concrete subclasses implement <see cref="TryValidateLineSegments"/> and expose a
    /// public <c>.Log</c> property the caller can consume after a failed check.
    ///
    /// <para>
    /// Shared helpers operate strictly on the <see cref="LineSegmentStructuralElementGeometry"/>
    /// floating-point entities carried by the checks.
    /// </para>
    /// </summary>
    public abstract class LineSegmentStructuralElementValidityCheck
    {
        /// <summary>
        /// Half-extent of the per-endpoint query rectangle used
        /// by the validity-query helpers.
        /// </summary>
        protected const double RectangleRange = 1e-05;

        /// <summary>
        /// Exposes per-check findings — empty on success, populated on failure —
        /// so callers can surface user-actionable diagnostics without coupling
        /// to any one implementation's messaging choices.
        /// </summary>
        public string Log { get; protected set; } = string.Empty;

        /// <summary>
        /// Primary entry point for segment validity checks. Concrete subclasses
        /// dispatch over their supported input types.
        /// </summary>
        /// <param name="segments">Line segments to validate.</param>
        /// <param name="validities">
        /// Per-segment boolean result populated on success (and on partial failure when the
        /// implementation tolerates per-segment errors). On a full failure path the
        /// implementation clears the list and returns <see langword="false"/>.
        /// </param>
        /// <returns>
        /// <see langword="true"/> when <paramref name="segments"/> was processed and
        /// <paramref name="validities"/> reflects the per-segment outcome; <see langword="false"/>
        /// on a hard failure.
        /// </returns>
        public abstract bool TryValidateLineSegments(IEnumerable<LineSegmentStructuralElementGeometry> segments, out List<bool> validities);

        /// <summary>
        /// Returns one <c>Point3D</c> per probe endpoint, in
        /// <c>[seg0.Start, seg0.End, seg1.Start, seg1.End, ...]</c>
        /// order.
        /// </summary>
        protected static IEnumerable<devDept.Geometry.Point3D> GetQueryPoints(List<LineSegmentStructuralElementGeometry> segments)
        {
            // Iteration is deferred, so changes to the list before enumeration finishes are seen
            // by the caller.
            foreach (var seg in segments)
            {
                yield return seg.Start;
                yield return seg.End;
            }
        }

        /// <summary>
        /// Computes a light-weight ±<see cref="RectangleRange"/> rectangle around
        /// the supplied point, used as the per-endpoint query box.
        /// </summary>
        protected static Dallatix.RTree.Rectangle GetRectangleAroundTarget(devDept.Geometry.Point3D pt)
        {
            // The Rectangle arguments run min X, min Y, max X, max Y, then min Z, max Z, so the
            // box is 2e-5 wide on each axis.
            return new Dallatix.RTree.Rectangle(pt.X - RectangleRange, pt.Y - RectangleRange, pt.X + RectangleRange, pt.Y + RectangleRange, pt.Z - RectangleRange, pt.Z + RectangleRange);
        }
    }
}
