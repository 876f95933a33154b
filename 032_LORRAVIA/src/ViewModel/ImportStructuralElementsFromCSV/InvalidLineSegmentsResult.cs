using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.ViewModel.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// A class representing a result from removing invalid segments from a node.
    /// </summary>
    public class InvalidLineSegmentsResult
    {
        /// <summary>
        /// The set is kept by reference, not copied, so later changes to it show through every
        /// member. Indices are expected in [0, Node.GeometryDataList.Count).
        /// </summary>
        public InvalidLineSegmentsResult(LineSegmentStructuralElementGeometryNode node, HashSet<int> invalidIndices)
        {
            Node = node ?? throw new System.ArgumentNullException(nameof(node));
            _invalidIndices = invalidIndices ?? throw new System.ArgumentNullException(nameof(invalidIndices));
        }

        /// <summary>
        /// Gets the source node.
        /// </summary>
        public LineSegmentStructuralElementGeometryNode Node { get; }

        /// <summary>
        /// Gets a list of valid segments in the node.
        /// </summary>
        public IEnumerable<LineSegmentStructuralElementGeometry> ValidSegments
        {
            get
            {
                // Lazy iterator: the list is read when enumerated, so segments added or removed
                // after construction change the output. Order follows the list, e.g. 4 segments
                // with {1,3} invalid yield 0 then 2.
                var list = Node.GeometryDataList;
                for (int i = 0; i < list.Count; i++)
                {
                    if (!_invalidIndices.Contains(i))
                    {
                        yield return list[i];
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of invalid segments in the node.
        /// </summary>
        public IEnumerable<LineSegmentStructuralElementGeometry> InvalidSegments
        {
            get
            {
                var list = Node.GeometryDataList;
                // HashSet order is not guaranteed, so invalid segments may come out in any order.
                foreach (var idx in _invalidIndices)
                {
                    // The range check runs during enumeration, not at construction, so a bad index
                    // throws only when a caller iterates.
                    if (idx < 0 || idx >= list.Count)
                    {
                        throw new System.ArgumentOutOfRangeException(nameof(idx), idx, "Invalid segment index is out of range.");
                    }
                    yield return list[idx];
                }
            }
        }

        /// <summary>
        /// Whether or not the node has no valid segments to remove.
        /// </summary>
        public bool NoValidSegments => _invalidIndices.Count == Node.GeometryDataList.Count;

        /// <summary>
        /// The number of invalid segments in the node.
        /// </summary>
        public int InvalidCount => _invalidIndices.Count;

        /// <summary>
        /// Gets the invalid indices in the node. [0, list.Count)
        /// </summary>
        public IReadOnlyCollection<int> InvalidIndices => _invalidIndices;

        private readonly HashSet<int> _invalidIndices;
    }
}
