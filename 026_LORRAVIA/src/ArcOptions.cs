/*
 * Extends the shared conversion settings with what defines an arc: the definition method, an angle
 * used by start-center-angle, and a direction flag passed to start-center-end. Defaults are a 0
 * angle, 40 segments, 0.1 segment length, THREE_POINTS as the first enum value, and arcCCW false.
 */
namespace LORRAVIA
{
    public class ArcOptions : ArcCircleOptions
    {
        public ArcOptions()
        {
            arcAngle = 0;
            numSegments = 40;
            segmentLength = 0.1;
        }
        public double arcAngle { get; set; }
        public bool arcCCW { get; set; }
        public arcDefinitionMethod arcMethod { get; set; }
        public bool IsThreePoints
        {
            get => arcMethod == arcDefinitionMethod.THREE_POINTS;
            set
            {
                // Only true changes arcMethod; false is ignored, so the three flags act as one
                // exclusive choice.
                if (value)
                {
                    arcMethod = arcDefinitionMethod.THREE_POINTS;
                }
            }
        }
        public bool IsStartCenterAngle
        {
            get => arcMethod == arcDefinitionMethod.START_CENTER_ANGLE;
            set
            {
                if (value)
                {
                    arcMethod = arcDefinitionMethod.START_CENTER_ANGLE;
                }
            }
        }
        public bool IsStartCenterEnd
        {
            get => arcMethod == arcDefinitionMethod.START_CENTER_END; 
            set
            {
                if (value)
                {
                    arcMethod = arcDefinitionMethod.START_CENTER_END;
                }
            }
        }
        public enum arcDefinitionMethod
        {
            THREE_POINTS, START_CENTER_END, START_CENTER_ANGLE
        }
    }
}
