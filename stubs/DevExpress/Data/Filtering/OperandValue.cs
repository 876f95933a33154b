// Stand-in for DevExpress.Data.Filtering.OperandValue (outside library not served by any
// registry): a constant.
using System.Globalization;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// A string is quoted without doubling apostrophes, unlike DevExpress criteria text.
    /// </summary>
    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        internal override object Evaluate(object row)
        {
            return Value;
        }

        public override string ToString()
        {
            return Value is string text ? "'" + text + "'" : System.Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "null";
        }
    }
}
