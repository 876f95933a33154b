/*
 * Holds the results of one analysed slip surface for display and search. SurfaceResultRanges keeps
 * a selected analysis data type and a read-only view of contour ranges per data type.
 * SurfaceResultsData wraps a SurfaceResults value together with the analysis method. Its display
 * properties read fields straight from that value, and trend converts an angle into a bearing
 * string. buildTree lists which properties appear in the property tree: it leaves out lambdax and
 * lambday unless the method is GLE or Spencer, and it leaves out any force or moment pair equal to
 * the origin.
 */
namespace Slide3
{
    using LORRAVIA;

    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Non-RFC data element containing surface result contour ranges
    /// </summary>
    public class SurfaceResultRanges
    {
        public AnalysisDataType SelectedDataType;
        private Dictionary<AnalysisDataType, ContourRange> _surfaceResultContourRange;
        /// <summary>
        /// Exposes the dictionary as IReadOnlyDictionary, so callers holding only this property
        /// cannot add or replace ranges; the private field is the only way to write them.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<AnalysisDataType, ContourRange> SurfaceResultContourRange {
            get { return _surfaceResultContourRange; }
        }

        public SurfaceResultRanges()
        {
            // A new instance selects COLUMN_VOLUME and has no ranges, so a lookup for any data
            // type must allow for a missing key.
            SelectedDataType = AnalysisDataType.COLUMN_VOLUME;
            _surfaceResultContourRange = new Dictionary<AnalysisDataType, ContourRange>();
        }
    }

    /// <summary>
    /// Data element containing Surface Result Data Stuct 
    /// </summary>
    public class SurfaceResultsData : PropertyData, IRFCProperty
    {
        /// <summary>
        /// Serves as the property type passed to PropertyData and, through GetName, as the file
        /// label and the default name.
        /// </summary>
        public const string SLIDE_RESULT_DATA_STRING = "Result";
        private SurfaceResults _surface_results;
        private AnalysisMethod _method;

        public override string GetContextIndependentIconPath()
        {
            return "/Slide3/Icons/results/results.ico";
        }

        /// <summary>
        /// Passes an empty name, opaque black (alpha 255, RGB 0,0,0) and the Result type to the
        /// base, then sets the name to Result. The results start as a new SurfaceResults and the
        /// method defaults to BISHOP, so buildTree hides lambdax and lambday for such an object.
        /// </summary>
        public SurfaceResultsData() : base("", System.Windows.Media.Color.FromArgb(255, 0, 0, 0), SLIDE_RESULT_DATA_STRING)
        {
            FileLabel = GetName();
            _surface_results = new SurfaceResults();
            Name = GetName();
            _method = AnalysisMethod.BISHOP;
        }

        /// <summary>
        /// Keeps the caller's name and colour. Unlike the parameterless constructor, it does not
        /// overwrite Name, and it stores surf_results as given.
        /// </summary>
        public SurfaceResultsData(string name, System.Windows.Media.Color color, SurfaceResults surf_results, AnalysisMethod method) : base(name, color, SLIDE_RESULT_DATA_STRING)
        {
            FileLabel = GetName();
            _surface_results = surf_results;
            _method = method;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SurfaceResultsData(SurfaceResultsData w) : base(w.Name, w.Colour, w.PropertyType)
        {
            // Name, colour and property type come from the source through the base call; the
            // results and method fields are assigned from the source's fields.
            FileLabel = GetName();
            _surface_results = w._surface_results;
            _method = w._method;
        }

        public override void copyProperties(PropertyData other) { }

        public override object Clone()
        {
            // Goes through the copy constructor, so a clone carries the source's name, colour,
            // results and method.
            return new SurfaceResultsData(this);
        }

        public static string GetName()
        {
            return SLIDE_RESULT_DATA_STRING;
        }

        public SurfaceResults SurfaceResult
        {
            get => _surface_results;
            // Replacing the results raises a change notification named SurfaceResult. The display
            // properties below read through the stored field, so they reflect the new value from
            // then on.
            set
            {
                _surface_results = value;
                RaisePropertyChanged("SurfaceResult");
            }
        }

        /// <summary>
        /// Has no setter: the method is fixed by whichever constructor built the object, and
        /// buildTree decides on it.
        /// </summary>
        public AnalysisMethod Method
        {
            get => _method;
        }

        #region RFC Tree Display properties

        /// <summary>
        /// Each display property below is a read-only pass-through to a field of the stored
        /// SurfaceResults. The last attribute argument repeats the property name, and buildTree
        /// passes that same string, so renaming a property means changing all three places
        /// together.
        /// </summary>
        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Factor of Safety", "fos")]
        public double fos
        {
            get => _surface_results.fos;
        }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Center of Rotation", "RotationCenter")]
        public devDept.Geometry.Point3D RotationCenter
        {
            get => _surface_results.RotationCenter;
        }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Volume", "[0,inf)", Unit.UnitType.VOLUME, "TotalVolume")]
        public double TotalVolume
        {
            // Volume and weight come from the nested surf_metrics value rather than from
            // SurfaceResults directly; both are declared with the range [0,inf).
            get => _surface_results.surf_metrics.total_volume;
        }


        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Weight", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "TotalWeight")]
        public double TotalWeight
        {
            get => _surface_results.surf_metrics.total_weight;
        }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("LambdaX", "lambdax")]
        public double lambdax
        {
            get => _surface_results.lambdax;
        }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("LambdaY", "lambday")]
        public double lambday
        {
            get => _surface_results.lambday;
        }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Sliding Direction Trend (deg)", "trend")]
        public string trend
        {
            get {
                // aprime is treated as radians: it is converted to degrees, turned by 180, and
                // folded back below 360 by one subtraction. For example, aprime = π/2 gives 90 +
                // 180 = 270.
                var aPrime_trend = (_surface_results.aprime) * (180d / Math.PI) + 180d;
                aPrime_trend = aPrime_trend > 360d ? aPrime_trend - 360d : aPrime_trend;
                // convert to azmith 
                var displayedTrend = 90d - aPrime_trend;
                if (displayedTrend < 0) { displayedTrend += 360d; }
                // Returned as text with one decimal place, using the current culture's decimal
                // separator.
                return string.Format("{0:F1}", displayedTrend);
            }
        }

        /// <summary>
        /// Forces and moments are split into the X and Y components of a 2D vector, with ranges
        /// unbounded in both directions.
        /// </summary>
        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Resisting Force in X", "(-inf,inf)", Unit.UnitType.FORCE, "TotalResistForceX")]
        public double TotalResistForceX
        { get => _surface_results.total_resist_force.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Resisting Force in Y", "(-inf,inf)", Unit.UnitType.FORCE, "TotalResistForceY")]
        public double TotalResistForceY
        { get => _surface_results.total_resist_force.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Resisting Moment About X Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "TotalResistMomentX")]
        public double TotalResistMomentX
        { get => _surface_results.total_resist_moment.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Resisting Moment About Y Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "TotalResistMomentY")]
        public double TotalResistMomentY
        { get => _surface_results.total_resist_moment.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Driving Force in X", "(-inf,inf)", Unit.UnitType.FORCE, "TotalDrivingForceX")]
        public double TotalDrivingForceX
        { get => _surface_results.total_driving_force.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Driving Force in Y", "(-inf,inf)", Unit.UnitType.FORCE, "TotalDrivingForceY")]
        public double TotalDrivingForceY
        { get => _surface_results.total_driving_force.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Driving Moment About X Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "TotalDrivingMomentX")]
        public double TotalDrivingMomentX
        { get => _surface_results.total_driving_moment.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Total Driving Moment About Y Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "TotalDrivingMomentY")]
        public double TotalDrivingMomentY
        { get => _surface_results.total_driving_moment.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Active Support Force in X", "(-inf,inf)", Unit.UnitType.FORCE, "ActiveSupportForceX")]
        public double ActiveSupportForceX
        { get => _surface_results.active_support_force.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Active Support Force in Y", "(-inf,inf)", Unit.UnitType.FORCE, "ActiveSupportForceY")]
        public double ActiveSupportForceY
        { get => _surface_results.active_support_force.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Active Support Moment About X Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "ActiveSupportMomentX")]
        public double ActiveSupportMomentX
        { get => _surface_results.active_support_moment.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Active Support Moment About Y Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "ActiveSupportMomentY")]
        public double ActiveSupportMomentY
        { get => _surface_results.active_support_moment.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Passive Support Force in X", "(-inf,inf)", Unit.UnitType.FORCE, "PassiveSupportForceX")]
        public double PassiveSupportForceX
        { get => _surface_results.passive_support_force.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Passive Support Force in Y", "(-inf,inf)", Unit.UnitType.FORCE, "PassiveSupportForceY")]
        public double PassiveSupportForceY
        { get => _surface_results.passive_support_force.Y; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Passive Support Moment About X Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "PassiveSupportMomentX")]
        public double PassiveSupportMomentX
        { get => _surface_results.passive_support_moment.X; }

        [SearchablePropertyAttribute(true, true)]
        [DisplayPropertyAttribute("Passive Support Moment About Y Axis", "(-inf,inf)", Unit.UnitType.ENERGY, "PassiveSupportMomentY")]
        public double PassiveSupportMomentY
        { get => _surface_results.passive_support_moment.Y; }

        /// <summary>
        /// Fixed entries come first. Name shows under both the info-viewer and All filters, and
        /// Colour shows only in the info viewer. Factor of safety, rotation centre, volume, weight
        /// and trend appear under All whatever the results hold.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name", new RFCPropertyFilter(eRFCPropertyTreeFilters.INFOVIEWER, eRFCPropertyTreeFilters.All));
            tree.AddNodeToRoot("Colour", eRFCPropertyTreeFilters.INFOVIEWER);
            tree.AddNodeToRoot("fos", eRFCPropertyTreeFilters.All);
            tree.AddNodeToRoot("RotationCenter", eRFCPropertyTreeFilters.All);
            tree.AddNodeToRoot("TotalVolume", eRFCPropertyTreeFilters.All);
            tree.AddNodeToRoot("TotalWeight", eRFCPropertyTreeFilters.All);
            tree.AddNodeToRoot("trend", eRFCPropertyTreeFilters.All);
            // lambdax and lambday are listed only for GLE and Spencer; for Bishop, the default
            // constructor's method, they stay out of the tree.
            if (Method == AnalysisMethod.GLE || Method == AnalysisMethod.SPENCER) { 
                tree.AddNodeToRoot("lambdax", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("lambday", eRFCPropertyTreeFilters.All);
            }

            // Each force or moment pair is listed only when its vector differs from
            // Point2D.Origin, and both components go in together. A resisting force of (0, 0)
            // hides both rows, while (0, 5) shows X as 0 and Y as 5.
            if (_surface_results.total_resist_force != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("TotalResistForceX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("TotalResistForceY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.total_resist_moment != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("TotalResistMomentX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("TotalResistMomentY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.total_driving_force != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("TotalDrivingForceX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("TotalDrivingForceY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.total_driving_moment != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("TotalDrivingMomentX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("TotalDrivingMomentY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.active_support_force != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("ActiveSupportForceX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("ActiveSupportForceY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.active_support_moment != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("ActiveSupportMomentX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("ActiveSupportMomentY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.passive_support_force != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("PassiveSupportForceX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("PassiveSupportForceY", eRFCPropertyTreeFilters.All);
            }

            if (_surface_results.passive_support_moment != devDept.Geometry.Point2D.Origin)
            {
                tree.AddNodeToRoot("PassiveSupportMomentX", eRFCPropertyTreeFilters.All);
                tree.AddNodeToRoot("PassiveSupportMomentY", eRFCPropertyTreeFilters.All);
            }

            return tree;
        }
        #endregion
    }
}
