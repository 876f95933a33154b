/*
 * Defines the samples that make up a contour range: each holds a colour and reports its minimum,
 * its maximum and whether a value belongs to it. The generic base exposes typed bounds and boxes
 * them for untyped callers. One subclass covers a numeric interval and the other a single category
 * value.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class ContourRangeSampleBase
    {
        public Color SampleColour { get; set; }

        public abstract object GetMinObject();

        public abstract object GetMaxObject();

        public ContourRangeSampleBase(Color color)
        {
            SampleColour = color;
        }
    }

    public abstract class ContourRangeSampleBase<T> : ContourRangeSampleBase
    {
        public abstract T GetMin();

        public abstract T GetMax();

        public abstract bool IsValueInRange(T valueToCheck);

        public ContourRangeSampleBase(Color color) : base(color)
        {
        }

        public override object GetMinObject()
        {
            return GetMin();
        }

        public override object GetMaxObject()
        {
            return GetMax();
        }
    }

    public class NumericRangeContourRangeSample : ContourRangeSampleBase<double>
    {
        public readonly double upperRangeLimit;
        public readonly double lowerRangeLimit;

        public NumericRangeContourRangeSample(double lower, double upper, Color color) : base(color)
        {
            upperRangeLimit = upper;
            lowerRangeLimit = lower;
        }

        public override bool IsValueInRange(double valueToCheck)
        {
            // Both limits are inclusive, so a value equal to a boundary shared by two neighbouring
            // samples lies in both of them.
            return (valueToCheck <= upperRangeLimit && valueToCheck >= lowerRangeLimit);
        }

        public override double GetMin()
        {
            return lowerRangeLimit;
        }

        public override double GetMax()
        {
            return upperRangeLimit;
        }
    }

    public class CatagoryRangeSample<T> : ContourRangeSampleBase<T>
    {
        public T EnumValue { get; }

        public CatagoryRangeSample(T enumValue, Color color) : base(color)
        {
            EnumValue = enumValue;
        }

        /// <summary>
        /// A category has no extent, so its minimum and maximum are the same stored value.
        /// </summary>
        public override T GetMin()
        {
            return EnumValue;
        }

        public override T GetMax()
        {
            return EnumValue;
        }

        public override bool IsValueInRange(T valueToCheck)
        {
            // Matches by Equals on the stored value, so only an equal category counts as in range.
            return EnumValue.Equals(valueToCheck);
        }
    }
}
