/*
 * Packs contour display settings into values the shader can take: the range, 0/1 integer flags for
 * contour lines and out-of-range values, and a fixed-size float array of interval boundaries. The
 * constructor fills everything once and the properties are read-only from outside.
 * CustomShader.SetParameters then uploads each value to its matching uniform.
 */
using devDept.Geometry;
using devDept.Graphics;
using System.Linq;

namespace LORRAVIA.Contour
{
    internal class ContourRangeShaderParameters : ShaderParameters
    {
        public const string RangeParameterName = "Range"; // must match uniform in shader code
        public Vector2D Range { get; }
        const int SHOW_CONTOUR_LINES = 1;
        const int HIDE_CONTOUR_LINES = 0;
        public const string ContourLinesDrawOption = "ContourLinesDrawOption"; // must match uniform in shader code
        public float[] IntervalValues { get; private set; }
        public int DrawContourLinesOption { get; private set; }
        public const string IntervalLineValuesParameterName = "LineValues"; // must match uniform in shader code
        /// <summary>
        /// CustomShader.SetParameters uploads a literal count of 210 floats, so this size must stay
        /// equal to that number.
        /// </summary>
        public const int INTERVAL_VALUES_ARRAY_SIZE = 210;

        public const int VALUES_OUTSIDE_RANGE_ALLOW = 1;
        public const int VALUES_OUTSIDE_RANGE_DISALLOW = 0;
        public const string AllowValuesGreaterThanMaxParameterName = "AllowValuesGreaterThanMax"; // must match uniform in shader code
        public const string AllowValuesLessThanMinParameterName = "AllowValuesLessThanMin"; // must match uniform in shader code
        public int AllowValuesGreaterThanMax { get; private set; }
        public int AllowValuesLessThanMin { get; private set; }
        
        
        public ContourRangeShaderParameters(RenderContextBase context, Vector2D range, int intervals_count, bool draw_contour_lines, 
            bool allow_values_greater_than_max, bool allow_values_less_than_min) : base(context)
        {
            Range = range;
            DrawContourLinesOption = draw_contour_lines ? SHOW_CONTOUR_LINES : HIDE_CONTOUR_LINES;
            AllowValuesGreaterThanMax = allow_values_greater_than_max ? VALUES_OUTSIDE_RANGE_ALLOW : VALUES_OUTSIDE_RANGE_DISALLOW;
            AllowValuesLessThanMin = allow_values_less_than_min ? VALUES_OUTSIDE_RANGE_ALLOW : VALUES_OUTSIDE_RANGE_DISALLOW;
            // Range.X is the offset, so the boundaries are shifted by the lower texture
            // coordinate.
            SetIntervalLineValues(intervals_count, (float)Range.X);
        }

        private void SetIntervalLineValues(int intervals_count, float offset)
        {
            // The last slot is reserved for the count, so at most 209 intervals fit; 209 itself
            // passes this check.
            if (intervals_count > (INTERVAL_VALUES_ARRAY_SIZE - 1))
                throw new System.ArgumentOutOfRangeException("Intervals Count must be smaller than {0}.", (INTERVAL_VALUES_ARRAY_SIZE - 1).ToString());

            IntervalValues = Enumerable.Repeat(0.0f, INTERVAL_VALUES_ARRAY_SIZE).ToArray();
            // Example: 4 intervals with offset 0.2 give slots 1 to 3 the values 0.45, 0.7 and
            // 0.95. Slot 0 and slots 4 to 208 stay 0. A count of 0 or 1 writes no boundaries.
            for (int i = 1; i < intervals_count; ++i)
                IntervalValues[i] = (float)i / (float)intervals_count + offset;

                // The count itself is stored as a float in slot 209.
                IntervalValues[INTERVAL_VALUES_ARRAY_SIZE - 1] = intervals_count;
        }
    }
}
