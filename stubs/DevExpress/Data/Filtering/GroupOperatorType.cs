// Stand-in for DevExpress.Data.Filtering.GroupOperatorType (outside library not served by any
// registry): how a GroupOperator joins its operands.
namespace DevExpress.Data.Filtering
{
    public enum GroupOperatorType
    {
        And,
        Or
    }
}
