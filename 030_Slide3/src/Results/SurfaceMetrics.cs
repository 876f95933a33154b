namespace Slide3
{
    /// <summary>
    /// Measures of one slip surface as the engine reports them: the sliding mass (volume, weight),
    /// the slip direction, the centroid and area of the slip surface, its elevation range and
    /// depth, and the search region it came from. The surface filters test these values.
    /// </summary>
    public class SurfaceMetrics
    {
        public double total_volume;
        public double total_weight;
        public double slip_direction_deg;
        public double slip_centroid_x;
        public double slip_centroid_y;
        public double slip_centroid_z;
        public double slip_area;
        public double surf_min_elev;
        public double surf_max_elev;
        public double surf_max_depth;
        public double srch_region;
    }
}
