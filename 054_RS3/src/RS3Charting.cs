/*
 * Turns a charting data type into its unit label and picks data types out of a list by unit label.
 * Codes from SECONDARY_DATA_TYPE_BEGIN upward are secondary axes such as distance, stages, time
 * and coordinates, and their labels are built here. Lower codes are passed to
 * Results.DataTypeUnits. FilterByUnits compares each data type's getUnits(false) string with the
 * requested label and adds the matches to a collection the caller supplies.
 */
using System.Collections;
using System.Collections.Generic;
using LORRAVIA;


namespace RS3
{
    //contains RS3Charting calculations
    public class RS3Charting
    {
        /// <summary>
        /// Members count upward from SECONDARY_DATA_TYPE_BEGIN (10000), so PLOT_BY_DISTANCE is
        /// 10001 and PLOT_BY_STAGE_TIME is 10008. chartingDataTypeUnits sends any smaller code to
        /// Results.
        /// </summary>
        public enum SECONDARY_DATA_TYPE
        {
            SECONDARY_DATA_TYPE_BEGIN = 10000,
            [DescriptionWithFileLabel("Distance", "Distance")]
            PLOT_BY_DISTANCE,
            [DescriptionWithFileLabel("Stages", "Stages")]
            PLOT_BY_STAGES,
            [DescriptionWithFileLabel("Time", "Time")]
            PLOT_BY_TIME,
            [DescriptionWithFileLabel("X-Coordinate", "XCoordinate")]
            PLOT_BY_X_COORDINATE,
            [DescriptionWithFileLabel("Y-Coordinate", "YCoordinate")]
            PLOT_BY_Y_COORDINATE,
            [DescriptionWithFileLabel("Z-Coordinate", "ZCoordinate")]
            PLOT_BY_Z_COORDINATE,
            [DescriptionWithFileLabel("Stage Number", "StageNumber")]
            PLOT_BY_STAGE_NUMBER,
            [DescriptionWithFileLabel("Stage Time", "StageTime")]
            PLOT_BY_STAGE_TIME
        };

        //return label that correspond nicely to DataType
        public static string chartingDataTypeUnits(RS3LocalEvaluationContext.DataTypeDimension dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.NAME)
        {
            string unit_label = null;
            // Casting the int to the enum works for any integer, so result data type codes below
            // 10000 pass through here and are told apart only by the comparison below.
            SECONDARY_DATA_TYPE data_type = (SECONDARY_DATA_TYPE)dataType.DataType;
            if (data_type < SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
            {
                // Results gets the include_brackets flag and label_length, so it adds its own
                // brackets. The bracket step further down applies only to secondary types.
                unit_label = Results.DataTypeUnits(dataType.ResultsMaterial, dataType.DataType, units, include_brackets, label_length);
            }
            else
            {

                switch (data_type)
                {
                    case SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                        unit_label = units.length(label_length);
                        break;
                    case SECONDARY_DATA_TYPE.PLOT_BY_STAGES:
                        // Stage counts have no unit, so the label stays empty and the bracket step
                        // below leaves it without brackets.
                        unit_label = "";
                        break;
                    case SECONDARY_DATA_TYPE.PLOT_BY_TIME:
                    case SECONDARY_DATA_TYPE.PLOT_BY_STAGE_TIME:
                        // Both time axes use the description of the project's time unit enum, and
                        // label_length is not used for them.
                        unit_label = EnumViewConverter.GetEnumDescription(units.TimeUnit);
                        break;
                    case SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    case SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    case SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                        unit_label = units.length(label_length);
                        break;
                    case SECONDARY_DATA_TYPE.PLOT_BY_STAGE_NUMBER:
                        unit_label = "";
                        break;
                    // Any other code at or above the marker, including SECONDARY_DATA_TYPE_BEGIN
                    // itself, gets an empty label.
                    default:
                        unit_label = "";
                        break;
                }

                // Only a non-empty label is bracketed, so a length label L becomes "[L]" while the
                // stage axes stay "" rather than "[]".
                if (include_brackets && unit_label != "")
                {
                    unit_label = "[" + unit_label + "]";
                }
            }


            return unit_label;
        }

        public static void FilterByUnits(IEnumerable<RS3LocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, Units units, ICollection<RS3LocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (RS3LocalEvaluationContext.DataTypeDimension data_type in allDataTypes)
            {
                // This is exact string equality, so unit_to_filter_by has to match the text
                // getUnits(false) returns for the same unit.
                if (data_type.getUnits(false) == unit_to_filter_by)
                {
                    // Matches are appended, and the collection is not cleared first, so repeated
                    // calls with the same collection add to its earlier contents.
                    matchingDataTypes.Add(data_type);
                }
            }
        }
    }
}
