/*
 * Holds the shared settings for turning an arc or circle into polyline points: a segment count or
 * a segment length. conversionMethod chooses between them and defaults to NUM_SEGMENTS, the first
 * enum value.
 */
namespace LORRAVIA
{
    public class ArcCircleOptions
    {
        public int numSegments { get; set; }
        public double segmentLength { get; set; }
        public polyConversionMethod conversionMethod { get; set; }
        public bool IsNumberOfSegments
        {
            get => conversionMethod == polyConversionMethod.NUM_SEGMENTS;
            set
            {
                // Setting false does nothing, so the two flags act as one exclusive choice.
                if (value)
                {
                    conversionMethod = polyConversionMethod.NUM_SEGMENTS;
                }
            }
        }
        public bool IsSegmentLength
        {
            get => conversionMethod == polyConversionMethod.SEGMENT_LENGTH; 
            set
            {
                if (value)
                {
                    conversionMethod = polyConversionMethod.SEGMENT_LENGTH;
                }
            }
        }
        public enum polyConversionMethod
        {
            NUM_SEGMENTS, SEGMENT_LENGTH
        }
    }
}
