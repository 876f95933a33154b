// Stand-in for DevExpress.Data.Filtering.GroupOperator (outside library not served by any
// registry): joins criteria with And or Or.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Joins criteria with And or Or, skipping null operands; an empty group passes every row.
    /// </summary>
    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = operands.ToList();
        }

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
            : this(type, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        public GroupOperatorType OperatorType { get; }

        public IList<CriteriaOperator> Operands { get; }

        internal override object Evaluate(object row)
        {
            var present = Operands.Where(o => o != null).ToList();
            return OperatorType == GroupOperatorType.And ? present.All(o => o.Fit(row)) : present.Count == 0 || present.Any(o => o.Fit(row));
        }

        public override string ToString()
        {
            return "(" + string.Join(" " + OperatorType + " ", Operands.Select(o => o?.ToString() ?? "null")) + ")";
        }
    }
}
