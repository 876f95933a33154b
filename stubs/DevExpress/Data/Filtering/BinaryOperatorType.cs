// Stand-in for DevExpress.Data.Filtering.BinaryOperatorType (outside library not served by any
// registry): the comparisons of a BinaryOperator.
namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType
    {
        Equal,
        NotEqual,
        Greater,
        Less,
        LessOrEqual,
        GreaterOrEqual
    }
}
