/*
 * Holds one value for graphing: a number, an optional string, an optional display object, and the
 * source of the number format. ToString prefers the string and falls back to formatting the
 * number.
 */
namespace LORRAVIA
{
    public class GraphableDataValue
    {
        /// <summary>
        /// NaN marks a non-numeric value, and double.MaxValue marks an empty one.
        /// </summary>
        public const double NON_NUMERIC = double.NaN;
        public const double EMPTY_NUMERIC = double.MaxValue;
        public const string NON_STRING = null;
        public const string EMPTY_STRING = "";

        public GraphableDataValue(INumberFormatSource numberFormatSource, double numValue, string strValue, object custom_display_obj = null)
        {
            NumberFormatSource = numberFormatSource;
            NumericValue = numValue;
            StringValue = strValue;
            CustomDisplayObject = custom_display_obj;
        }

        public INumberFormatSource NumberFormatSource { get; private set; }
        public double NumericValue { get; private set; }
        public object CustomDisplayObject { get; private set; }
        public string StringValue { get; private set; }

        public override string ToString()
        {
            string retStr;
            // An empty string is not null and is returned as is. Only a null string formats the
            // number, and that requires a non-null NumberFormatSource.
            if (StringValue != null)
            {
                retStr = StringValue;
            }
            else
            {
                retStr = NumericValue.ToString(NumberFormatSource.getChartNumberFormat());
            }

            return retStr;
        }

    }
}
