// Stand-in for DevExpress.Data.Filtering.BinaryOperator (outside library not served by any
// registry): compares two operands, e.g. a field of the row with a value.
using System;
using System.Globalization;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Compares a row's value with another operand. Its text puts the comparison's enum name
    /// between the operands in parentheses, as ([Name] Equal 'x'), where DevExpress writes criteria
    /// language such as [Name] = 'x'.
    /// </summary>
    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        /// <summary>Compares the row's field propertyName with value for equality.</summary>
        public BinaryOperator(string propertyName, object value)
            : this(new OperandProperty(propertyName), new OperandValue(value), BinaryOperatorType.Equal)
        {
        }

        public CriteriaOperator LeftOperand { get; }

        public CriteriaOperator RightOperand { get; }

        public BinaryOperatorType OperatorType { get; }

        internal override object Evaluate(object row)
        {
            var left = LeftOperand?.Evaluate(row);
            var right = RightOperand?.Evaluate(row);
            if (OperatorType == BinaryOperatorType.Equal)
                return AreEqual(left, right);
            if (OperatorType == BinaryOperatorType.NotEqual)
                return !AreEqual(left, right);
            if (left == null || right == null)
                return false;
            int order = Compare(left, right);
            switch (OperatorType)
            {
                case BinaryOperatorType.Greater: return order > 0;
                case BinaryOperatorType.Less: return order < 0;
                case BinaryOperatorType.GreaterOrEqual: return order >= 0;
                default: return order <= 0;
            }
        }

        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null)
                return left == right;
            return Equals(left, right) || (IsNumber(left) && IsNumber(right) && Compare(left, right) == 0);
        }

        private static int Compare(object left, object right)
        {
            if (IsNumber(left) && IsNumber(right))
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
            if (left is IComparable comparable && left.GetType() == right.GetType())
                return comparable.CompareTo(right);
            return string.Compare(Convert.ToString(left, CultureInfo.CurrentCulture), Convert.ToString(right, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is float || value is double || value is decimal;
        }

        public override string ToString()
        {
            return "(" + LeftOperand + " " + OperatorType + " " + RightOperand + ")";
        }
    }
}
