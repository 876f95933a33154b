/*
 * Extends the shared conversion settings with the circle method and a radius used by
 * center-and-radius. Defaults are radius 10.0, 40 segments, 0.1 segment length and
 * CENTER_AND_POINT, the first enum value.
 */
namespace LORRAVIA
{
    public class CircleOptions : ArcCircleOptions
    {
        public CircleOptions()
        {
            circleRadius = 10.0;
            numSegments = 40;
            segmentLength = 0.1;
        }
        public double circleRadius { get; set; }
        public circleDefinitionMethod circleMethod { get; set; }
        public bool IsCenterPoint
        {
            get => circleMethod == circleDefinitionMethod.CENTER_AND_POINT;
            set
            {
                // Only true changes circleMethod; false is ignored, which keeps the pair one
                // exclusive choice.
                if (value)
                {
                    circleMethod = circleDefinitionMethod.CENTER_AND_POINT;
                }
            }
        }
        public bool IsCenterRadius
        {
            get => circleMethod == circleDefinitionMethod.CENTER_AND_RADIUS; 
            set
            {
                if (value)
                {
                    circleMethod = circleDefinitionMethod.CENTER_AND_RADIUS;
                }
            }
        }
        public enum circleDefinitionMethod
        {
            CENTER_AND_POINT, CENTER_AND_RADIUS
        }
    }
}
