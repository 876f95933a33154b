// Stand-in for DevExpress.Data.Filtering.FunctionOperator (outside library not served by any
// registry): a named function of operands. The vendor's function library is not here: a
// function the stand-in does not know leaves every row in.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(string functionName, IEnumerable<CriteriaOperator> operands)
        {
            FunctionName = functionName;
            Operands = operands.ToList();
        }

        public string FunctionName { get; }

        public IList<CriteriaOperator> Operands { get; }

        internal override object Evaluate(object row)
        {
            return true;
        }

        public override string ToString()
        {
            return FunctionName + "(" + string.Join(", ", Operands.Select(o => o?.ToString() ?? "null")) + ")";
        }
    }
}
