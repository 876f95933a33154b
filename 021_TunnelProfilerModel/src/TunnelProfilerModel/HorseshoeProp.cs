/*
 * Holds a horseshoe profile's radius, height to corners, invert width and invert dish as doubles
 * for editing, each grouped, labelled and given a default through System.ComponentModel
 * attributes. The field initializers, not the DefaultValue attributes, set the starting values, so
 * the two must be kept equal. The copy constructor copies all four after the base copy, and Clone
 * relies on it, so a new dimension must be copied there as well.
 */
using System.ComponentModel;

namespace TunnelProfilerModel
{
    public class HorseshoeProp : ProfileWithTopHeadingProperties
    {
        double horseShoeDish = 0;
        double horseShoeRadius = 3.125;
        double horseShoeHeight = 6.25;
        double horseShoeWidth = 5;

        public HorseshoeProp(): base("Horseshoe", 1, 30) { }

        public HorseshoeProp(HorseshoeProp other) : base(other)
        {
            Radius = other.Radius;
            displayHeight = other.displayHeight;
            displayWidth = other.displayWidth;
            displayDish = other.displayDish;
        }

        override public object Clone()
        {
            return new HorseshoeProp(this);
        }

        [Category("Horseshoe Properties")]
        [DisplayName("Radius")]
        [DefaultValue(3.125)]
        public double Radius { get => horseShoeRadius; set => horseShoeRadius = value; }

        [Category("Horseshoe Properties")]
        [DisplayName("Overall Height to Corners")]
        [DefaultValue(6.25)]
        public double displayHeight { get => horseShoeHeight; set => horseShoeHeight = value; }

        [Category("Horseshoe Properties")]
        [DisplayName("Invert Width")]
        [DefaultValue(5d)]
        public double displayWidth { get => horseShoeWidth; set => horseShoeWidth = value; }

        [Category("Horseshoe Properties")]
        [DisplayName("Invert Dish")]
        [DefaultValue(0d)]
        public double displayDish { get => horseShoeDish; set => horseShoeDish = value; }

    }
}
