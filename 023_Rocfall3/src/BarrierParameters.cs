/*
 * Holds the height and angle settings of a barrier line, identified to the base class by the
 * "BarrierParameters" name. Without explicit values a barrier gets a constant height of 3.5 and a
 * constant angle of 0 from vertical; other constructors copy another instance or read a serialized
 * element. copy_settings lets the base class copy first and raises a change notification only when
 * the source is another BarrierParameters.
 */
using RF3_Managed;
using LORRAVIA;

namespace Rocfall3
{
    public class BarrierParameters : LineDefinitionParameters, ICopyableSettings
    {
        public const string PARAM_FOR_BARRIER = "BarrierParameters";
        public const double DEFAULT_BARRIER_HEIGHT_METRIC = 3.5;
        public const double DEFAULT_BARRIER_HEIGHT_IMPERIAL = 12;

        public BarrierParameters() : base(PARAM_FOR_BARRIER)
        {
            heightDefineMethod = eLineHeightMethod.CONSTANT_HEIGHT;
            angleDefineMethod = eLineAngleMethod.CONSTANT_ANGLE;
            // The metric default is used whatever the project units.
            constantHeight = DEFAULT_BARRIER_HEIGHT_METRIC;
            angleFromVertical = 0;
        }

        public BarrierParameters(eLineHeightMethod heightMethod, eLineAngleMethod angleMethod, double constHeight,
                                    double angleFromVert) : base(PARAM_FOR_BARRIER)
        {
            heightDefineMethod = heightMethod;
            angleDefineMethod = angleMethod;
            constantHeight = constHeight;
            angleFromVertical = angleFromVert;
        }

        public BarrierParameters(BarrierParameters other) : base(PARAM_FOR_BARRIER)
        {
            copy_settings(other);
        }

        public BarrierParameters(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) :
            base(PARAM_FOR_BARRIER)
        {
            fromSerialObject(shObject, shDoc);
        }

        public override void copy_settings(object other)
        {
            base.copy_settings(other);

            if (other is BarrierParameters)
            {
                RaisePropertyChanged(nameof(copy_settings));
            }
        }
    }
}
