/*
 * Defines the editable parameter sets for several tunnel profile shapes and marks each value with
 * System.ComponentModel attributes, so a property grid can group it, label it and show its
 * default. ProfileProperties holds a fixed name and a centre point.
 * ProfileWithTopHeadingProperties adds a top-heading switch, a dish and an elevation that is
 * clamped to a range each shape supplies. The leaf classes add their own dimensions, with starting
 * values in field initializers. Each Clone override builds its own type through a copy constructor
 * that chains through base(other), so a copy keeps its runtime type and each level copies only its
 * own properties.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace TunnelProfilerModel
{
    /// <summary>
    /// Root of the hierarchy. Both constructors are protected, so instances come from derived
    /// classes or from Clone on an existing object.
    /// </summary>
    public class ProfileProperties : ICloneable
    {
        private double centerX;
        private double centerY;

        /// <summary>
        /// The name is set only here and in the copy constructor, because its setter is private.
        /// </summary>
        protected ProfileProperties(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Each derived copy constructor chains here through base(other), so the name and the
        /// centre are copied before any derived property.
        /// </summary>
        protected ProfileProperties(ProfileProperties p)
        {
            Name = p.Name;
            CenterX = p.CenterX;
            CenterY = p.CenterY;
        }

        /// <summary>
        /// Hidden from the property grid, so users can see and edit the centre and dimensions but
        /// not the shape name.
        /// </summary>
        [Browsable(false)]
        public string Name { get; private set; }

        /// <summary>
        /// DefaultValue only tells a designer which value counts as the default for display and
        /// reset; it does not set the field. The field starts at the language default of 0, which
        /// matches 0.0 here.
        /// </summary>
        [Category("Profile Center")]
        [DisplayName("X")]
        [DefaultValue(0.0)]
        public double CenterX
        {
            get { return centerX; }
            set { centerX = value; }
        }

        [Category("Profile Center")]
        [DisplayName("Y")]
        [DefaultValue(0.0)]
        public double CenterY
        {
            get { return centerY; }
            set { centerY = value; }
        }
        /// <summary>
        /// Virtual so each derived class can return a copy of its own type. A derived class without
        /// an override would get a plain ProfileProperties back and lose its own fields.
        /// </summary>
        public virtual object Clone()
        {
            return new ProfileProperties(this);
        }
    }

    /// <summary>
    /// Adds the top-heading settings used by the two horseshoe property classes. The derived
    /// constructor supplies the allowed elevation range, which the topHeadElev setter enforces.
    /// </summary>
    public class ProfileWithTopHeadingProperties : ProfileProperties
    {
        /// <summary>
        /// Field initializers run before any constructor body, so _topHeadElev starts at 1 without
        /// going through the clamp in the setter.
        /// </summary>
        private bool _showTop = false;
        private double _topHeadInvertDish = 1;
        private int _topHeadElev = 1;

        /// <summary>
        /// The range is stored here, so every later assignment to topHeadElev is clamped against
        /// it.
        /// </summary>
        protected ProfileWithTopHeadingProperties(string name, int minTopHeadingElevation, int maxTopHeadingElevation) : base(name)
        {
            MinTopHeadingElevation = minTopHeadingElevation;
            MaxTopHeadingElevation = maxTopHeadingElevation;
        }
        public override object Clone()
        {
            return new ProfileWithTopHeadingProperties(this);
        }
    /// <summary>
    /// The range must be copied before topHeadElev is assigned. The setter clamps against Min and
    /// Max, which are still 0 beforehand, so assigning the elevation first would store 0 and lose
    /// the copied value.
    /// </summary>
    protected ProfileWithTopHeadingProperties(ProfileWithTopHeadingProperties other) : base(other)
        {
            MinTopHeadingElevation = other.MinTopHeadingElevation;
            MaxTopHeadingElevation = other.MaxTopHeadingElevation;
            ShowTop = other.ShowTop;
            topHeadDish = other.topHeadDish;
            topHeadElev = other.topHeadElev;
        }

        /// <summary>
        /// Set only by the constructors. It is protected, so derived classes can read the range but
        /// the grid, which lists public properties, does not show it.
        /// </summary>
        protected int MinTopHeadingElevation { get; private set; }

        protected int MaxTopHeadingElevation { get; private set; }

        [Category("Top Heading")]
        [DisplayName("Show Top Heading")]
        [DefaultValue(false)]
        public bool ShowTop
        {
            get { return _showTop; }
            set { _showTop = value; }
        }

        /// <summary>
        /// No range is enforced on the dish. Its default of 1.0 matches the field initializer.
        /// </summary>
        [Category("Top Heading")]
        [DisplayName("Top Heading Invert Dish")]
        [DefaultValue(1.0)]
        public double topHeadDish
        {
            get { return _topHeadInvertDish; }
            set { _topHeadInvertDish = value; }
        }

        /// <summary>
        /// Every assigned value is clamped into the range from MinTopHeadingElevation to
        /// MaxTopHeadingElevation. With the range 1 to 30, assigning 45 stores 30 and assigning 0
        /// stores 1.
        /// </summary>
        [Category("Top Heading")]
        [DisplayName("Top Heading Elevation")]
        [DefaultValue(1)]
        public int topHeadElev
        {
            get { return _topHeadElev; }
            set { _topHeadElev = Math.Min(Math.Max(value, MinTopHeadingElevation), MaxTopHeadingElevation); }
        }
    }

    /// <summary>
    /// Square cavern dimensions. The initializers 14, 18 and 16 match the DefaultValue attributes
    /// below.
    /// </summary>
    public class SquareCavernProp : ProfileProperties
    {
        private double squareRadius = 14;
        private double squareHeight = 18;
        private double squareWidth = 16;

        /// <summary>
        /// Passes the fixed shape name; the centre keeps its default of 0, 0.
        /// </summary>
        public SquareCavernProp() : base("Square Cavern")
        {
        }

        public override object Clone()
        {
            return new SquareCavernProp(this);
        }
    /// <summary>
    /// Copy constructor used by Clone. base(other) copies the name and centre first, then the three
    /// dimensions are copied.
    /// </summary>
    public SquareCavernProp(SquareCavernProp other) : base(other)
        {
            Radius = other.Radius;
            displayHeight = other.displayHeight;
            displayWidth = other.displayWidth;
        }

        [Category("Square Cavern Properties")]
        [DisplayName("Radius")]
        [DefaultValue(14.0)]
        public double Radius
        {
            get { return squareRadius; }
            set { squareRadius = value; }
        }

        [Category("Square Cavern Properties")]
        [DisplayName("Overall Height to Corners")]
        [DefaultValue(18.0)]
        public double displayHeight
        {
            get { return squareHeight; }
            set { squareHeight = value; }
        }

        [Category("Square Cavern Properties")]
        [DisplayName("Width")]
        [DefaultValue(16.0)]
        public double displayWidth
        {
            get { return squareWidth; }
            set { squareWidth = value; }
        }
    }

    /// <summary>
    /// Shoulder cavern dimensions: crown and shoulder radii plus overall height and width, each
    /// starting at the value its DefaultValue states.
    /// </summary>
    public class ShoulderCavernProp : ProfileProperties
    {
        private double shoulderCRadius = 16;
        private double shoulderSRadius = 4;
        private double shoulderHeight = 37.5;
        private double shoulderWidth = 18.7;
        public ShoulderCavernProp() : base("Shoulder Cavern")
        {
        }

        public override object Clone()
        {
            return new ShoulderCavernProp(this);
        }
    /// <summary>
    /// base(other) copies the name and centre; the four shape dimensions follow.
    /// </summary>
    public ShoulderCavernProp(ShoulderCavernProp other) : base(other)
        {
            CRadius = other.CRadius;
            SRadius = other.SRadius;
            displayHeight = other.displayHeight;
            displayWidth = other.displayWidth;
        }

        [Category("Shoulder Cavern Properties")]
        [DisplayName("Crown Radius")]
        [DefaultValue(16.0)]
        public double CRadius
        {
            get { return shoulderCRadius; }
            set { shoulderCRadius = value; }
        }

        [Category("Shoulder Cavern Properties")]
        [DisplayName("Shoulder Radius")]
        [DefaultValue(4.0)]
        public double SRadius
        {
            get { return shoulderSRadius; }
            set { shoulderSRadius = value; }
        }

        [Category("Shoulder Cavern Properties")]
        [DisplayName("Overall Height to Crowns")]
        [DefaultValue(37.5)]
        public double displayHeight
        {
            get { return shoulderHeight; }
            set { shoulderHeight = value; }
        }

        [Category("Shoulder Cavern Properties")]
        [DisplayName("Width")]
        [DefaultValue(18.7)]
        public double displayWidth
        {
            get { return shoulderWidth; }
            set { shoulderWidth = value; }
        }
    }

    /// <summary>
    /// Curved horseshoe dimensions. The base call fixes the top-heading elevation range at 1 to 30.
    /// </summary>
    public class CurvedHorseshoeProp : ProfileWithTopHeadingProperties
    {
        private double curvedShoeCRadius = 2.1;
        private double curvedShoeHeight = 3.8;
        private double curvedShoeSRadius = 4.2;
        private double curvedShoeWidth = 2.9;
        private double curvedShoeDish = 0.4;
        public CurvedHorseshoeProp() : base("Curved Horseshoe", 1, 30)
        {
        }

        public override object Clone()
        {
            return new CurvedHorseshoeProp(this);
        }

        /// <summary>
        /// Chains to the top-heading copy constructor, so the range, switch, dish and elevation are
        /// copied before the five shape dimensions.
        /// </summary>
        public CurvedHorseshoeProp(CurvedHorseshoeProp other) : base(other)
        {
            CRadius = other.CRadius;
            displayHeight = other.displayHeight;
            SRadius = other.SRadius;
            displayWidth = other.displayWidth;
            displayDish = other.displayDish;
        }

        [Category("Curved Horseshoe Properties")]
        [DisplayName("Crown Radius")]
        [DefaultValue(2.1)]
        public double CRadius
        {
            get { return curvedShoeCRadius; }
            set { curvedShoeCRadius = value; }
        }

        [Category("Curved Horseshoe Properties")]
        [DisplayName("Overall Height to Invert Corners")]
        [DefaultValue(3.8)]
        public double displayHeight
        {
            get { return curvedShoeHeight; }
            set { curvedShoeHeight = value; }
        }

        [Category("Curved Horseshoe Properties")]
        [DisplayName("Sidewall Radius")]
        [DefaultValue(4.2)]
        public double SRadius
        {
            get { return curvedShoeSRadius; }
            set { curvedShoeSRadius = value; }
        }

        [Category("Curved Horseshoe Properties")]
        [DisplayName("Invert Width")]
        [DefaultValue(2.9)]
        public double displayWidth
        {
            get { return curvedShoeWidth; }
            set { curvedShoeWidth = value; }
        }

        [Category("Curved Horseshoe Properties")]
        [DisplayName("Invert Dish")]
        [DefaultValue(0.4)]
        public double displayDish
        {
            get { return curvedShoeDish; }
            set { curvedShoeDish = value; }
        }
    }

    /// <summary>
    /// Circular horseshoe dimensions, with a top-heading elevation range of 1 to 19.
    /// </summary>
    public class CircularHorseshoeProp : ProfileWithTopHeadingProperties
    {
        private double circShoeRadius = 7;
        private double circShoeHeight = 8.7;
        private double circShoeDish = 1;

        public CircularHorseshoeProp() : base("Circular Horseshoe", 1, 19)
        {
        }

    /// <summary>
    /// base(other) copies the centre and all top-heading settings; the radius, height and dish
    /// follow.
    /// </summary>
    public CircularHorseshoeProp(CircularHorseshoeProp other) : base(other)
        {
            CRadius = other.CRadius;
            displayHeight = other.displayHeight;
            displayDish = other.displayDish;
        }

        public override object Clone()
        {
            return new CircularHorseshoeProp(this);
        }

        [Category("Circular Horseshoe Properties")]
        [DisplayName("Radius")]
        [DefaultValue(7.0)]
        public double CRadius
        {
            get { return circShoeRadius; }
            set { circShoeRadius = value; }
        }

        [Category("Circular Horseshoe Properties")]
        [DisplayName("Overall Height to Corners")]
        [DefaultValue(8.7)]
        public double displayHeight
        {
            get { return circShoeHeight; }
            set { circShoeHeight = value; }
        }

        [Category("Circular Horseshoe Properties")]
        [DisplayName("Invert Dish")]
        [DefaultValue(1.0)]
        public double displayDish
        {
            get { return circShoeDish; }
            set { circShoeDish = value; }
        }
    }
}
