/*
 * Describes a range of comparable values, each bound optional and either inclusive or exclusive.
 * It tests whether a value lies inside and renders the range as interval notation or as an
 * inequality. The static class supplies single-bound starting points. The instance methods of the
 * same names return a new range with one bound replaced, so bounds chain:
 * NumericRange.GreaterThanEqualTo(0).LessThan(10) is [0,10). Ranges never change after
 * construction.
 */
using System;

namespace OperationFramework.MetaData
{
    public static class NumericRange
    {
        /// <summary>
        /// With no upper bound, the stored default(T) upper value is ignored because hasUpperBound
        /// is false.
        /// </summary>
        public static NumericRange<T> GreaterThan<T>(T val) where T : IComparable<T>
        {
            return new NumericRange<T>(hasLowerBound:true,lowerBound:val,isLowerInclusive:false,hasUpperBound:false,upperBound:default(T),isUpperInclusive:false);
        }

        public static NumericRange<T> GreaterThanEqualTo<T>(T val) where T : IComparable<T>
        {
            return new NumericRange<T>(hasLowerBound:true,lowerBound:val,isLowerInclusive:true,hasUpperBound:false,upperBound:default(T),isUpperInclusive:false);
        }

        public static NumericRange<T> LessThan<T>(T val) where T : IComparable<T>
        {
            return new NumericRange<T>(hasLowerBound:false,lowerBound:default(T),isLowerInclusive:false,hasUpperBound:true,upperBound:val,isUpperInclusive:false);
        }
        public static NumericRange<T> LessThanEqualTo<T>(T val) where T : IComparable<T>
        {
            return new NumericRange<T>(hasLowerBound:false,lowerBound:default(T),isLowerInclusive:false,hasUpperBound:true,upperBound: val,isUpperInclusive:true);
        }
    }

    /// <summary>
    /// Any T with IComparable&lt;T&gt; works, not only numbers, since membership uses CompareTo
    /// alone.
    /// </summary>
    public class NumericRange<T> where T: IComparable<T>
    {
        private readonly bool _hasLowerBound;
        private readonly bool _hasUpperBound;
        private readonly T _lowerBound;
        private readonly T _upperBound;
        private readonly bool _isLowerInclusive;
        private readonly bool _isUpperInclusive;

        /// <summary>
        /// Bounds are stored as given; a range whose lower bound is above its upper bound admits no
        /// value at all.
        /// </summary>
        public NumericRange(bool hasLowerBound, T lowerBound, bool isLowerInclusive, bool hasUpperBound, T upperBound, bool isUpperInclusive)
        {
            this._hasLowerBound=hasLowerBound;
            this._hasUpperBound=hasUpperBound;
            this._lowerBound=lowerBound;
            this._upperBound=upperBound;
            this._isLowerInclusive=isLowerInclusive;
            this._isUpperInclusive=isUpperInclusive;
            
        }

        /// <summary>
        /// Checks each present bound in turn and rejects on the first failure. For [0,10), 10
        /// passes the lower check, but CompareTo gives 0 against the exclusive upper bound, so it
        /// returns false.
        /// </summary>
        public bool IsValueInRange(T val)
        {
            if (_hasLowerBound)
            {
                // The comparison runs bound-to-value, so a positive result means the bound lies
                // above the value and the value is too small.
                var lowerBoundComp = _lowerBound.CompareTo(val);
                if (lowerBoundComp > 0||(!_isLowerInclusive && lowerBoundComp == 0)) return false;
            }
            if (_hasUpperBound)
            {
                // Here the comparison runs value-to-bound, so a positive result again means the
                // value is out of range.
                var upperBoundComp = val.CompareTo(_upperBound);
                if (upperBoundComp > 0||(!_isUpperInclusive && upperBoundComp == 0)) return false;
            }
            return true;
        }


        /// <summary>
        /// Renders an open side as infinity: LessThan(10) alone gives "(-inf,10)", and [0,10) gives
        /// "[0,10)".
        /// </summary>
        public string GetRangeStringAsIntervalNotation()
        {
            return $"{LowerBoundIntervalString()},{UpperBoundIntervalString()}";
        }

        private string LowerBoundIntervalString() {
            if (!_hasLowerBound) return "(-inf";
            return $"{LowerBoundBracketForIntervalNotation(_isLowerInclusive)}{_lowerBound}";
            
        }

        private string UpperBoundIntervalString() {
            if (!_hasUpperBound) return "inf)";
            return $"{_upperBound}{UpperBoundBracketForIntervalNotation(_isUpperInclusive)}";
           
        }

        private string LowerBoundBracketForIntervalNotation(bool isLowerInclusive)
        {
            if (!isLowerInclusive) return "(";
            return "[";
        }

        private string UpperBoundBracketForIntervalNotation(bool isUpperInclusive)
        {
            if (!isUpperInclusive) return ")";
            return "]";
        }

        /// <summary>
        /// Puts the placeholder between the bounds: [0,10) with "x" gives "0 &lt;= x &lt; 10", and
        /// GreaterThan(0) alone gives "0 &lt; x" because a missing side adds nothing.
        /// </summary>
        public string GetRangeStringAsInequality(string valuePlaceHolder)
        {
            return $"{LowerInequalityString()}{valuePlaceHolder}{UpperInequalityString()}";
        }

        private string LowerInequalityString()
        {
            if(!_hasLowerBound)return string.Empty;
            return $"{_lowerBound} {InequalitySymbolByIsInclusive(_isLowerInclusive)} ";
        }

        private string UpperInequalityString()
        {
            if(!_hasUpperBound)return string.Empty;
            return $" {InequalitySymbolByIsInclusive(_isUpperInclusive)} {_upperBound}";
        }

        /// <summary>
        /// Serves both bounds despite the parameter name, since both read left to right with the
        /// smaller side first.
        /// </summary>
        private string InequalitySymbolByIsInclusive(bool isLowerInclusive)
        {
            if (!isLowerInclusive) return "<";
            return "<=";
        }



        /// <summary>
        /// Replaces only the lower bound and copies the upper side, so
        /// GreaterThan(0).LessThanEqualTo(5) gives (0,5]; the range it is called on is left
        /// unchanged.
        /// </summary>
        public NumericRange<T> GreaterThan(T val)
        {
            return new NumericRange<T>(hasLowerBound:true,lowerBound:val,isLowerInclusive:false,hasUpperBound:this._hasUpperBound, upperBound:this._upperBound, isUpperInclusive:this._isUpperInclusive);
        }

        public NumericRange<T> GreaterThanEqualTo(T val)
        {
            return new NumericRange<T>(hasLowerBound:true,lowerBound:val,isLowerInclusive:true,hasUpperBound:this._hasUpperBound, upperBound:this._upperBound, isUpperInclusive:this._isUpperInclusive);
        }

        /// <summary>
        /// Keeps the lower side and replaces the upper one, so it also overrides any upper bound
        /// set earlier in a chain.
        /// </summary>
        public NumericRange<T> LessThan(T val)
        {
            return new NumericRange<T>(hasLowerBound:this._hasLowerBound, lowerBound:this._lowerBound,isLowerInclusive:this._isLowerInclusive, hasUpperBound:true,upperBound:val,isUpperInclusive:false);
        }
        public NumericRange<T> LessThanEqualTo(T val)
        {
            return new NumericRange<T>(hasLowerBound:this._hasLowerBound, lowerBound:this._lowerBound,isLowerInclusive:this._isLowerInclusive, hasUpperBound:true,upperBound:val,isUpperInclusive:true);
        }
    }
}
