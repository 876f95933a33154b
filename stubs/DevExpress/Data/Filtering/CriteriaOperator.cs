// Stand-in for DevExpress.Data.Filtering.CriteriaOperator (outside library not served by any
// registry): a condition on the fields of a row, built from operators; two criteria are equal
// when they are built the same way.
namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        /// <summary>Whether the row meets the condition.</summary>
        public bool Fit(object row)
        {
            return Evaluate(row) is bool result && result;
        }

        /// <summary>The value of the criteria for the row.</summary>
        internal abstract object Evaluate(object row);

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && obj.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
