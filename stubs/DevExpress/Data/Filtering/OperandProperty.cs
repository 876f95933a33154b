// Stand-in for DevExpress.Data.Filtering.OperandProperty (outside library not served by any
// registry): the value of a field of the row.
using DevExpress.StandIn;

namespace DevExpress.Data.Filtering
{
    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }

        internal override object Evaluate(object row)
        {
            return RowValues.Get(row, PropertyName);
        }

        public override string ToString()
        {
            return "[" + PropertyName + "]";
        }
    }
}
