namespace LORRAVIA
{
    /// <summary>
    /// A polyline component which can be discretized. Used for displaying the resulting points before committing them in the polyline session.
    /// </summary>
    public class DiscretizedComponent : PolylineComponent
    {
        /// <summary>
        /// With UseSegments the shape is split into _segments pieces; otherwise _segment_length
        /// drives the split and the segment count is ignored.
        /// </summary>
        protected int _segments = 32;
        protected double _segment_length = 0.1;
        public bool UseSegments = true;

        /// <summary>
        /// Constructor for Discretized Component
        /// </summary>
        /// <param name="polyline">The polyline to which the component belongs.</param>
        /// <param name="method">What method to use for discretizing.</param>
        /// <param name="segments">The number of segments, in case such a parameter requires discretization.</param>
        /// <param name="segment_length">the target length of each segment.</param>
        /// <param name="use_segments">Whether to use the number of segments or the target length.</param>
        public DiscretizedComponent(
            Polyline2 polyline,
            int method = 0,
            int segments = 32,
            double segment_length = 0.1,
            bool use_segments = true
            ) : base(polyline)
        {
            // A discretized component needs three control points before it can commit; subclasses
            // overwrite this value.
            n_pts = 3;
            _segments = segments;
            _method = method;

            _segment_length = segment_length;
            UseSegments = use_segments;
        }

        /// <summary>
        /// The number of segments.
        /// </summary>
        public int Segments
        {
            get
            {
                return _segments;
            }
            set
            {
                // At least two segments are required; smaller values are ignored and the previous
                // count is kept.
                if (value > 1)
                {
                    _segments = value;
                }
            }
        }

        /// <summary>
        /// The length of each segment.
        /// </summary>
        public double SegmentLength
        {
            get
            {
                return _segment_length;
            }
            set
            {
                // Zero or negative lengths are ignored, which keeps later divisions by the segment
                // length finite.
                if (value > 0.0)
                {
                    _segment_length = value;
                }
            }
        }
    }
}
