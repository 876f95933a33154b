/*
 * Shows imported 3D points, with optional data values, in a grid and a 3D preview, where the user
 * filters them by value and tunes clustering before accepting. The constructor hands the points to
 * LoadIntoCurrentSet, which fills unfilteredPoints and the grid rows. FilterPointsForRange then
 * narrows them into filteredPoints. Filtered points are grouped by ClusteredPoint.GetClusters
 * using currentEps and currentMinPts, rearranged into allClusters by restructureClusters, and
 * drawn by construct and rebuildDisplay as a point cloud plus spheres. The flags initializing,
 * editing, filtering and ParamsChanged decide whether a change redraws at once, runs as a long
 * action or waits. SetNodeData packs the final state into a SeismicData for okayButton_Click.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking.Base;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Rectangle = System.Windows.Shapes.Rectangle;
using ToolTip = System.Windows.Controls.ToolTip;
using Window = System.Windows.Window;
using Eyeshot = devDept.Eyeshot;
using Graphics = devDept.Graphics;
using System.ComponentModel;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using System.Windows.Controls.Primitives;
using System.Threading;
using Eyeshot3DView;

using LORRAVIA.UserInterface;
using UnitParsingConverter;
using MathNet.Numerics.LinearAlgebra.Solvers;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using System.Xml.Linq;

namespace LORRAVIA
{
    public partial class GeometryImportSeismicData : ModelessGeometryWindow
    {
        /// <summary>
        /// Maps each clustering method to the item offered in the method combo box, together with
        /// the rule that method uses to rank its largest cluster; being static, all windows share
        /// these item instances, which is why the ClusteringMethod setter can compare items with
        /// ReferenceEquals.
        /// </summary>
        public static readonly IReadOnlyDictionary<ClusteringMethods, ClusteringMethodItem> ClusteringMethodItems =
            new Dictionary<ClusteringMethods, ClusteringMethodItem>
            {
                { ClusteringMethods.SIZE, new ClusteringMethodItem(ClusteringMethods.SIZE, "The largest cluster is the one with the most data points") },
                { ClusteringMethods.DISTANCE, new ClusteringMethodItem(ClusteringMethods.DISTANCE, "The largest cluster is the one with the greatest distance from its centroid to its outermost point") },
                { ClusteringMethods.AVERAGE, new ClusteringMethodItem(ClusteringMethods.AVERAGE, "The largest cluster is the one with the greatest average data value") },
                { ClusteringMethods.TOTAL, new ClusteringMethodItem(ClusteringMethods.TOTAL, "The largest cluster is the one with the greatest total data value") },

            };

        /// <summary>
        /// Property names raised through NotifyPropertyChanged after redraws and when IsOutdated or
        /// dxf_read change.
        /// </summary>
        private string STATS = "stats";
        private string pointsExistDXFRead = "points_exist__dxf_read";
        private string pointsExistString = "points_exist";
        private string CanAddCorners = "can_add_corners";

        /// <summary>
        /// Multiplier passed to ClusteredPoint.CreateSpheres; 1 is also the value the default scale
        /// button restores.
        /// </summary>
        private double _scaleFactor = 1;
        /// <summary>
        /// Transparency value passed with every CreateSpheres call.
        /// </summary>
        private double transparency = 0.3;

        /// <summary>
        /// Colour used for the cluster spheres and saved as CurrentColour; setting it does not
        /// redraw by itself, so OnColourChanged calls UpdateDefaults afterwards.
        /// </summary>
        public Color CurrentEntityColor
        {
            get { return entityColor; }
            set
            {
                if (entityColor != value)
                {
                    entityColor = value;
                }
            }
        }
        ClusteringMethodItem _clusteringMethod;

        /// <summary>
        /// Outside initialization a different item marks the parameters changed and redraws through
        /// updatePreview; during initialization the item is only stored, so InitializeDefaults can
        /// pick it before any entities exist.
        /// </summary>
        public ClusteringMethodItem ClusteringMethod
        {
            get { return _clusteringMethod; }
            set
            {
                if (!ReferenceEquals(_clusteringMethod, value))
                {
                    if (!initializing)
                    {
                        if (!ReferenceEquals(_clusteringMethod, value))
                        {
                            _clusteringMethod = value;
                        }
                        ParamsChanged = true;
                        updatePreview();
                    }
                    _clusteringMethod = value;
                }
            }
        }
        /// <summary>
        /// Plain stored value with no notification; a change only resizes the spheres once
        /// UpdateDefaults or construct runs.
        /// </summary>
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                if (_scaleFactor != value)
                {
                    _scaleFactor = value;
                }
            }
        }
        private readonly Units _units;
        public Color entityColor;
        /// <summary>
        /// The caller's list as passed in; LoadIntoCurrentSet reads it to fill the grid and
        /// unfilteredPoints.
        /// </summary>
        private readonly List<Point4D> importedPoints;
        public bool DataValues = true;
        private Color defaultColor = Color.FromRgb(211, 211, 211);
        public Mesh simplified_mesh;
        private Eyeshot.Viewport svp;
        /// <summary>
        /// Entities shown in the viewport, in draw order; when editing this is the list handed in
        /// by the caller, so construct clearing it also empties that list.
        /// </summary>
        private List<Entity> currentEnts;
        /// <summary>
        /// Suggested clustering parameters recomputed from the filtered points; used whenever the
        /// matching chosen value is NaN.
        /// </summary>
        private double defaultEps;
        private double defaultMinPts;
        /// <summary>
        /// All loaded points; filteredPoints is the subset inside AppliedFilter, or the same list
        /// instance when there are no data values.
        /// </summary>
        private List<Point4D> unfilteredPoints;
        private List<Point4D> filteredPoints = new List<Point4D>();
        private Eyeshot.Model viewport;
        public bool IsImportingPoints = false;
        private int adjustRow;
        /// <summary>
        /// Raised by clustering and display changes; together with AnyFilterToUndo it is what makes
        /// updatePreview rebuild instead of returning true straight away.
        /// </summary>
        public bool ParamsChanged = false;
        private bool editing = false;
        /// <summary>
        /// True from construction until InitializeDefaults finishes; while set, the
        /// ClusteringMethod setter only stores, redraws run directly instead of as a long action,
        /// and the no-clusters message stays hidden.
        /// </summary>
        public bool initializing = true;
        private SeismicData _nodeData;
        /// <summary>
        /// Builds a new list on each read: SIZE and DISTANCE always, AVERAGE and TOTAL only when
        /// the points carry data values, since those two rank clusters by value.
        /// </summary>
        public IReadOnlyList<ClusteringMethodItem> ClusteringMethodList
        {
            get
            {

                var list = new List<ClusteringMethodItem>(4);
                list.Add(ClusteringMethodItems[ClusteringMethods.SIZE]);
                list.Add(ClusteringMethodItems[ClusteringMethods.DISTANCE]);
                if (DataValues)
                {
                    list.Add(ClusteringMethodItems[ClusteringMethods.AVERAGE]);
                    list.Add(ClusteringMethodItems[ClusteringMethods.TOTAL]);
                }
                return list;
            }
        }
        /// <summary>
        /// Results of the last construct call; updatePreview clears both first, then shows its
        /// message if either is missing.
        /// </summary>
        private bool clustersExist = false;
        private bool pointsExist = false;
        private bool dxf_read_ = false;
        public string fileTitle;
        public string extension;
        public string mapType;
        public DateTime? startDate;
        public DateTime? endDate;
        /// <summary>
        /// Line weight given to the raw point cloud.
        /// </summary>
        public const float POINT_SIZE = 3.0f;

        /// <summary>
        /// Geometry Seismic Data import from table GUI
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="offset"></param>
        /// <param name="graph"></param>
        /// <param name="units"></param>
        /// <param name="externalVolume"></param>
        /// <param name="longActionHandler"></param>
        /// <param name="points"></param>
        public GeometryImportSeismicData(Window parent, Vector3D offset, CAD3DGraph graph, Units units, GeometryNode externalVolume,
                                      ILongActionHandler longActionHandler, List<Point4D> points, string title, string ext,
                                      string map, DateTime? start, DateTime? end, ClusteringMethods method, bool editing, bool dataValuesToShow)
            : base(parent, offset)
        {
            // Import metadata kept here only to be copied into the SeismicData result by
            // SetNodeData.
            this.DataValues = dataValuesToShow;
            this.fileTitle = title;
            this.extension = ext;
            this.mapType = map;
            this.startDate = start;
            this.endDate = end;
            // Starts with the widest filter; until LoadIntoCurrentSet sets the real range this
            // differs from the zero unfiltered bounds, so AnyFilterToUndo reads true.
            _appliedFilter = new Tuple<double, double>(Double.MinValue, Double.MaxValue);
            // The window binds to itself, so XAML bindings resolve against the properties of this
            // class.
            DataContext = this;
            _units = units;
            ExternalVolume = externalVolume;
            LongActionHandler = longActionHandler;

            // Fresh view model whose point4DViewModels collection backs the points grid.
            CurrentItem = new GeometryImportDataViewModel(new GeometryImportData());

            dxf_read = false;
            this.CurrentEntityColor = defaultColor;

            // set up datagrid context bindings in xaml
            InitializeComponent();

            CollapseTabHeaders();
            InitializeEyeshotControl();

            // Edits in the grid or in the geometry data mark the preview outdated, so
            // okayButton_Click redraws before accepting.
            importPointsDataGrid.CellEditEnding += ImportPointsDataGrid_CellEditEnding;

            CurrentItem.GeometryData.PropertyChanged += CurrentItem_PropertyChanged;

            Loaded += GeometryImportFromTableWindow_Loaded1;

            //Initializing Seimsic vars
            if (!dataValuesToShow)
            {
                // Without data values every W is set to NaN on the caller's own point objects, so
                // the change is visible through the caller's list as well.
                foreach (var p in points)
                {
                    p.W = Double.NaN;
                }

            }
            // Both fields start as the caller's list; LoadIntoCurrentSet later gives
            // unfilteredPoints its own list of the same points.
            importedPoints = points;
            unfilteredPoints = points;

            // Loading runs only when there are points; with a null or empty list filteredPoints
            // stays empty.
            if (points != null && points.Any())
            {
                // IsImportingPoints is raised around the long action so that FilterPointsForRange,
                // while it is set, skips recomputing defaults and statistics; InitializeDefaults
                // does that work afterwards.
                DoWorkEventArgs args = new DoWorkEventArgs(null);
                LongActionHandler.SetupLongAction("Importing point data");
                IsImportingPoints = true;
                LongActionHandler.DoLongAction(LoadIntoCurrentSet, args);
                IsImportingPoints = false;
            }

            // The parameter editing, not the field, decides here; the editing constructor passes
            // true and calls InitializeDefaults itself once the saved settings are restored.
            if (!editing)
            {
                InitializeDefaults(null, method); //creates clusters, display and updates the preview
            }
        }

        public GeometryImportSeismicData(Window parent, CAD3DGraph graph, GeometryNode externalVolume, SeismicData n, ILongActionHandler longActionHandler, List<Entity> allEnts)
          : this(parent, graph.GlobalOffset, graph, n.units, externalVolume, longActionHandler, n.UnfilteredLocationsAndValues, n.FileTitle, null, n.MapType, n.StartDate, n.EndDate, n.clusteringMethodEnum, true, n.DataValuesExist)
        {
            // Reopens a saved SeismicData; the chained constructor has already started loading its
            // unfiltered points and has skipped InitializeDefaults.
            initializing = true;
            editing = true;
            // Restores the saved range; each Temp setter runs FilterPoints when its value differs
            // from the current one, so filteredPoints and the grid follow the saved range before
            // clustering.
            _appliedFilter = new Tuple<double, double>(n.minValue, n.maxValue);
            TempMinRadarValue = n.minValue;
            TempMaxRadarValue = n.maxValue;
            CurrentEntityColor = n.CurrentColour;
            ScaleFactor = n.ScaleFactor;
            PART_Editor.Color = n.CurrentColour;
            // Saved eps and MinPts become the chosen values; since the field editing is now true,
            // InitializeDefaults keeps them instead of overwriting them with defaults.
            chosenEps = n.eps;
            chosenMinPts = n.minPts;
            this.PointsShouldBeDisplayed = n.DisplayPoints;
            DisplayRawData.IsChecked = n.DisplayPoints;
            clustersShown = n.ClustersShouldBeShown;
            PointsContoured = n.ContourPoints;
            ClustersContoured = n.ContourClusters;


            // Passes the caller's entities so the viewport shows them as they were instead of
            // building new ones.
            InitializeDefaults(allEnts, n.clusteringMethodEnum); //creates clusters, display and updates the preview
            editing = false;
        }
        public void getGridHeaders()
        {
            // Each coordinate header is the axis letter followed by the short length label in
            // parentheses.
            XColumnHeader.Header = "X" + " " + $"({_units.length(Units.LabelLength.SHORT)})";
            YColumnHeader.Header = "Y" + " " + $"({_units.length(Units.LabelLength.SHORT)})";
            ZColumnHeader.Header = "Z" + " " + $"({_units.length(Units.LabelLength.SHORT)})";
            DataValueColumnHeader.Header = "Data Value";
        }
        public void CheckForDataValues()
        {// function to remove the corner buttons not needed if just 3D locations
            if (this.DataValues)
            {
                
                DataValueColumnHeader.Visibility = Visibility.Visible;
                FilterGroupBox.Visibility = Visibility.Visible;
                AdjustParamsGroupBoxRow = 1;// moves the adjust params groupbox to lower postion on radar imported info
            }
            else
            {
                DataValueColumnHeader.Visibility = Visibility.Hidden;
                FilterGroupBox.Visibility = Visibility.Hidden;
                AdjustParamsGroupBoxRow = 0;
            }
        }
        /// <summary>
        /// Notifies on every set, even with the same value, so the bound layout row always
        /// refreshes.
        /// </summary>
        public int AdjustParamsGroupBoxRow
        {
            get { return adjustRow; }
            set
            {
                adjustRow = value;
                NotifyPropertyChanged("AdjustParamsGroupBoxRow");
            }
        }

        private Tuple<double, double> _appliedFilter;
        /// <summary>
        /// The range actually applied, as (min, max); Tuple has no equality operator, so !=
        /// compares references and every new Tuple counts as a change.
        /// </summary>
        public Tuple<double, double> AppliedFilter
        {
            get { return _appliedFilter; }
            set
            {
                if (_appliedFilter != value)
                {
                    _appliedFilter = value;
                    NotifyPropertyChanged("AppliedFilter");
                    NotifyPropertyChanged("AnyFilterToUndo");
                }
            }
        }

        public string currentSpatialUnits
        {
            get { return $"Radius between neighbour points ({_units.length(Units.LabelLength.SHORT)}):"; }
        }
        /// <summary>
        /// Check if there is a filter we can undo
        /// </summary>
        public bool AnyFilterToUndo
        {
            // True when either applied bound differs from the full data range, e.g. data 2 to 12
            // with filter 2 to 10 gives true; updatePreview then rebuilds and GetPointCloud shows
            // only filtered points.
            get { return (_appliedFilter.Item1 != _unfilteredMin || _appliedFilter.Item2 != _unfilteredMax); }
        }

        /// <summary>
        /// Long action handler to invoke on a background thread
        /// </summary>
        public ILongActionHandler LongActionHandler
        {
            get;
        }

        /// <summary>
        /// Volume and boundaries
        /// </summary>
        public GeometryNode ExternalVolume
        {
            get;
            private set;
        }

        /// <summary>
        /// Current Item view model
        /// </summary>
        public GeometryImportDataViewModel CurrentItem
        {
            get;
            set;
        }

        /// <summary>
        /// Get all Imported locations and values (copies!!)
        /// </summary>
        /// <returns></returns>
        public Point4D[] getUnfilteredLocationsAndValues()
        {
            // Returns new Point4D copies so callers can change them without touching the stored
            // points; null only when the list itself is null.
            Point4D[] locationsAndValues = null;

            if (unfilteredPoints != null)
            {
                locationsAndValues = unfilteredPoints.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
            }

            return locationsAndValues;
        }

        /// <summary>
        /// Get all Imported locations and values (copies!!)
        /// </summary>
        /// <returns></returns>
        public Point4D[] getFilteredLocationsAndValues()
        {
            // Same copying rule for filteredPoints; UpdateDefaults and UpdateDefaultsOnFiltering
            // cluster these copies.
            Point4D[] locationsAndValues = null;

            if (filteredPoints != null)
            {
                locationsAndValues = filteredPoints.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
            }

            return locationsAndValues;
        }

        /// <summary>
        /// Whether the raw point cloud is wanted; InitializeDefaults and updatePreview read it,
        /// while construct reads the DisplayRawData check box directly.
        /// </summary>
        public bool PointsShouldBeDisplayed 
        {
            get { return _pointsShouldBeDisplayed; }
            set { _pointsShouldBeDisplayed = value; } 
        }

        private bool _pointsShouldBeDisplayed = true;
        

        /// <summary>
        /// These three flags are only carried between SeismicData and this window.
        /// </summary>
        public bool clustersShown { get; set; }
        public bool ClustersContoured { get; set; } = false;
        public bool PointsContoured { get; set; } = false;

        private double _unfilteredMin;
        /// <summary>
        /// Bounds of the loaded data values; a change notifies the step sizes and AnyFilterToUndo,
        /// which are computed from them.
        /// </summary>
        public double UnfilteredMin
        {
            get
            {
                return _unfilteredMin;
            }
            set
            {
                if (_unfilteredMin != value)
                {
                    _unfilteredMin = value;
                    NotifyPropertyChanged("UnfilteredMin");
                    NotifyPropertyChanged("UnfilteredMinString");
                    NotifyPropertyChanged("SmallFilterStep");
                    NotifyPropertyChanged("LargeFilterStep");
                    NotifyPropertyChanged("AnyFilterToUndo");
                }
            }
        }
        public string UnfilteredMinString
        {
            // Shown with six significant digits through FormatDoubleValueWithMinimalDecimals.
            get { return FormatDoubleValueWithMinimalDecimals(_unfilteredMin); }
        }

        private double _unfilteredMax;
        public double UnfilteredMax
        {
            get
            {
                return _unfilteredMax;
            }
            set
            {
                if (_unfilteredMax != value)
                {
                    _unfilteredMax = value;
                    NotifyPropertyChanged("UnfilteredMax");
                    NotifyPropertyChanged("UnfilteredMaxString");
                    NotifyPropertyChanged("SmallFilterStep");
                    NotifyPropertyChanged("LargeFilterStep");
                    NotifyPropertyChanged("AnyFilterToUndo");
                }
            }
        }
        public string UnfilteredMaxString
        {
            get { return FormatDoubleValueWithMinimalDecimals(_unfilteredMax); }
        }

        public string TempMinRadarValueString
        {
            get { return FormatDoubleValueWithMinimalDecimals(_tempMinRadarValue); }
        }
        private double _tempMinRadarValue;
        /// <summary>
        /// Lower filter bound as edited in the UI; a changed value applies the filter at once
        /// through FilterPoints, which uses both temp bounds, while an unchanged value does
        /// nothing.
        /// </summary>
        public double TempMinRadarValue
        {
            get { return _tempMinRadarValue; }
            set
            {
                if (_tempMinRadarValue != value)
                {
                    _tempMinRadarValue = value;
                    NotifyPropertyChanged("TempMinRadarValueString");
                    NotifyPropertyChanged("TempMinRadarValue");
                    NotifyPropertyChanged("TempRangeString");

                    FilterPoints(); //<------------ Filtering occurs here ***
                }
            }
        }

        public string TempMaxRadarValueString
        {
            get { return FormatDoubleValueWithMinimalDecimals(_tempMaxRadarValue); }
        }

        private double _tempMaxRadarValue;
        /// <summary>
        /// Upper bound counterpart; setting min and then max filters twice, once per change.
        /// </summary>
        public double TempMaxRadarValue
        {
            get { return _tempMaxRadarValue; }
            set
            {
                if (_tempMaxRadarValue != value)
                {
                    _tempMaxRadarValue = value;
                    NotifyPropertyChanged("TempMaxRadarValueString");
                    NotifyPropertyChanged("TempMaxRadarValue");
                    NotifyPropertyChanged("TempRangeString");

                    FilterPoints(); //<------------ Filtering occurs here ***
                }
            }
        }

        private bool _is_outdated;
        /// <summary>
        /// Set by grid and data edits and cleared by construct; notifies on every set, repeats
        /// included.
        /// </summary>
        public bool IsOutdated
        {
            get { return _is_outdated; } 
            set
            {
                _is_outdated = value;
                NotifyPropertyChanged("IsOutdated");
                NotifyPropertyChanged(pointsExistString); // Extrapolation
                NotifyPropertyChanged(CanAddCorners);
            }
        }


        public string TempRangeString
        {
            // Bounds 0.5 and 12 give "0.5 < - > 12".
            get { return TempMinRadarValueString + " < - > " + TempMaxRadarValueString; }
        }

        public double SmallFilterStep
        {
            get
            {
                // One hundredth of the data range, e.g. 2 to 12 gives 0.1; LargeFilterStep uses
                // one fiftieth, giving 0.2.
                return Math.Abs(UnfilteredMax - UnfilteredMin) / 100.0;
            }
        }

        public double LargeFilterStep
        {
            get
            {
                return Math.Abs(UnfilteredMax - UnfilteredMin) / 50.0;
            }
        }

        /// <summary>
        /// Counts of points out of total and how many out of total we filtered out
        /// </summary>
        public String FilteringStatsString
        {
            // The filtered-out count comes from the grid rows, e.g. 200 points and 150 rows give
            // "Currently filtering out 50 / 200 total points (25.00%)". When no rows remain the
            // count equals the total and an empty string is returned, which also covers zero
            // points and avoids dividing by zero.
            get
            {
                if (unfilteredPoints != null && CurrentItem != null)
                {
                    int totalCount = unfilteredPoints.Count;
                    int filteredOutCount = totalCount - CurrentItem.point4DViewModels.Count;

                    if (filteredOutCount != totalCount)
                    {
                        return "Currently filtering out " + filteredOutCount + " / " + totalCount + " total points"
                            + " (" + (100.0 * ((double)filteredOutCount / (double)totalCount)).ToString("F2") + "%)";
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// First full setup: picks default parameters, clusters, fills the controls, chooses the
        /// method and fills the viewport; initializing stays true throughout, so the
        /// ClusteringMethod setter only stores and a failed preview shows no message.
        /// </summary>
        private void InitializeDefaults(List<Entity> existingEnts, ClusteringMethods currentMethod)
        {
            initializing = true;
            CheckForDataValues();
            defaultEps = OptimalEps.GetOptimalEps(filteredPoints.ToArray());
            if(filteredPoints.Count != 0)
            {
                // 100 filtered points give floor(ln 100) = floor(4.61) = 4 and a single point
                // gives 0; an empty set uses 1 here, while UpdateDefaultsOnFiltering uses 0.
                defaultMinPts = (Convert.ToInt32(Math.Floor(Math.Log(filteredPoints.Count())))); //takes the log_e of the filtered point count
            }
            else
            {
                defaultMinPts = 1;
            }

            
            // When editing, the restored chosen values stay in force; otherwise the fresh defaults
            // become the chosen values.
            if (!editing)
            {
                chosenEps = defaultEps;
                chosenMinPts = defaultMinPts;
            }

            //using these public variables for default values, can be changed
            clusteredPoints = ClusteredPoint.GetClusters(filteredPoints.ToArray(), currentEps, currentMinPts);
            // clusteredPoints keeps the raw result; restructureClusters groups it into
            // allClusters, which CreateSpheres reads below.
            restructureClusters(clusteredPoints);

            // Eps is shown to four decimals, e.g. 0.123456 shows as 0.1235.
            ChangeEpsBox.Value = Decimal.Round((decimal)currentEps, 4);
            ChangeMinPtsBox.Value = (decimal)currentMinPts;
            ScaleFactorBox.Value = (decimal)ScaleFactor;
            // The item must be assigned before CreateSpheres below, which receives
            // ClusteringMethod; if currentMethod is not offered, e.g. AVERAGE without data values,
            // nothing matches and the property keeps its previous value.
            foreach (var item in ClusteringMethodList)
            {
                if (item.Method == currentMethod)
                {
                    ClusterMethodComboBox.SelectedIndex = (int)item.Method;
                    ClusteringMethod = item;
                    break;
                }
            }

            // Editing reuses the caller's entities; otherwise the point cloud, when wanted, goes
            // first and the spheres follow, and rebuildDisplay keeps this order.
            if (editing)
            {
                currentEnts = existingEnts;
            }

            else
            {
                currentEnts = new List<Entity>();
                List<Entity> es;
                if (PointsShouldBeDisplayed)
                {
                    PointCloud pc = GetPointCloud();
                    if (pc != null) currentEnts.Add(pc);
                }
                es = ClusteredPoint.CreateSpheres(ClusteringMethod, allClusters.ToArray(), GlobalOffset, this.CurrentEntityColor.ToDrawingColor(), transparency, ScaleFactor);
                if (es != null) currentEnts.AddRange(es);
            }

            viewport.Entities.Clear();
            viewport.Entities.AddRange(currentEnts);
            // Regenerates, fits and repaints, then refreshes the statistics and point-state
            // bindings and fills the grid headers.
            rebuildDisplay();

            NotifyPropertyChanged(STATS);
            NotifyPropertyChanged(pointsExistDXFRead);
            this.getGridHeaders();
            initializing = false;
        }

        /// <summary>
        /// Refits the view once the window has loaded.
        /// </summary>
        private void GeometryImportFromTableWindow_Loaded1(object sender, RoutedEventArgs e)
        {
            updateViewport();
        }

        private void CollapseTabHeaders()
        {
            Style defaultStyle = new Style();
            defaultStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
        }

        private void ImportPointsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsOutdated = true;
        }

        private void CurrentItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsOutdated = true;
        }

        /// <summary>
        /// Builds the 3D model with a single viewport, applies the theme and places the WinForms
        /// control inside GeometryImportHost, so it has to run after InitializeComponent creates
        /// that host.
        /// </summary>
        private void InitializeEyeshotControl()
        {
            viewport = new Eyeshot.Model();
            viewport.Unlock("EYESHOT-LICENSE-KEY");
            // Rendered mode with edges in entity colour, no silhouettes and no shadows.
            viewport.Rendered = new Eyeshot.DisplayModeSettingsRendered(true, Eyeshot.edgeColorMethodType.EntityColor, System.Drawing.Color.Black, 1, 2, Eyeshot.silhouettesDrawingType.Never, false, Graphics.shadowType.None, null, false, false, 0, 0);
            svp = new Eyeshot.Viewport() //viewport in winforms is within a viewport that allows control of tool positions
                {
                    DisplayMode = Eyeshot.displayType.Rendered,
                    Camera = new Eyeshot.Camera(new Point3D(1.4210854715202004E-14, -4.933897629236526E-15, 72.22029999999998), 147.11380000000003, new Quaternion(0, 0, 0.707106781186547, 0.707106781186548), Graphics.projectionType.Perspective, 50, 0.3466946771083995, false),
                    Rotate = { Enabled = true },
                    ViewCubeIcon = { Visible = true },
                    CoordinateSystemIcon = { Visible = true },
                    ToolBar = { Visible = true }
                };
            ThemeControl3D.ThemeViewport(svp);
            viewport.Viewports.Add(svp);
            // Top and bottom use the same theme colour, giving a flat background.
            viewport.ActiveViewport.Background.BottomColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
            viewport.ActiveViewport.Background.TopColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
            viewport.ActiveViewport.Grid.Visible = false;
            viewport.ActiveViewport.ToolBar.Position = Eyeshot.ToolBar.positionType.TopRight;
            viewport.ActiveViewport.OriginSymbol.Visible = true;
            viewport.Zoom.Enabled = true;
            viewport.Rotate.Enabled = true;
            viewport.Dock = System.Windows.Forms.DockStyle.Fill;

            foreach (Eyeshot.ToolBarButton button in svp.ToolBar.Buttons)
            {

                if ((button is Eyeshot.ZoomFitToolBarButton) || (button is Eyeshot.PanToolBarButton))
                {
                    button.Visible = true;
                }
                else
                {
                    button.Visible = false;
                }
            } //Eyeshot buttons that we want: ZoomFit and Pan

            svp.InitialView = Eyeshot.viewType.TopRight;
            svp.Camera.ProjectionMode = Graphics.projectionType.Perspective; // defines perspecive mode for UI

            GeometryImportHost.Child = viewport;
        }
        public SeismicData NodeData
        {
            get
            {
                return _nodeData;
            }
            set
            {
                _nodeData = value;
            }

        }
        /// <summary>
        /// Snapshot of the window state for the caller: point lists are fresh copies, eps and
        /// MinPts are the resolved current values, chosen or default, and ClusteringMethod must be
        /// set because its Method is read.
        /// </summary>
        public void SetNodeData()
        {
            _nodeData = new SeismicData()
            {
                FileTitle = this.fileTitle,
                MapType = this.mapType,
                StartDate = this.startDate,
                EndDate = this.endDate,
                UnfilteredLocationsAndValues = this.getUnfilteredLocationsAndValues().ToList(),
                FilteredLocationsAndValues = this.getFilteredLocationsAndValues().ToList(),
                CurrentColour = this.CurrentEntityColor,
                minValue = this.AppliedFilter.Item1,
                maxValue = this.AppliedFilter.Item2,
                eps = this.currentEps,
                minPts = this.currentMinPts,
                clusteringMethod = this.ClusteringMethod,
                clusteringMethodEnum = this.ClusteringMethod.Method,
                units = this._units,
                DataValuesExist = DataValues,
                DisplayPoints = PointsShouldBeDisplayed,
                ScaleFactor = ScaleFactor,
                ClustersShouldBeShown = clustersShown,
                ContourClusters = ClustersContoured,
                ContourPoints = PointsContoured
            };
        }
        /// <summary>
        /// An outdated preview is rebuilt first; if that finds no clusters the window stays open
        /// and outdated, otherwise the state is saved and Okay is called.
        /// </summary>
        public void okayButton_Click(object sender, RoutedEventArgs args)
        {
            if (IsOutdated && !updatePreview())
            {
                IsOutdated = true;
                return;
            }

            
         
            this.SetNodeData();
            Okay();
        }
        
        /// <summary>
        /// Rebuilds currentEnts: the point cloud when the raw-data box is checked, then the spheres
        /// CreateSpheres makes from allClusters, with clustersExist false when it returns null;
        /// nothing happens while currentEnts is null.
        /// </summary>
        private void construct()
        {
            IsOutdated = false;
            if (currentEnts != null)
            {
                currentEnts.Clear();
                List<Entity> es;
                if (DisplayRawData.IsChecked.GetValueOrDefault())
                {
                    PointCloud pc = GetPointCloud();
                    if (pc != null)
                    {
                        currentEnts.Add(pc);
                        pointsExist = true;
                    }
                }

                es = ClusteredPoint.CreateSpheres(ClusteringMethod, allClusters.ToArray(), GlobalOffset, this.CurrentEntityColor.ToDrawingColor(), transparency, ScaleFactor);
                if (es != null)
                {
                    currentEnts.AddRange(es);
                    clustersExist = true;
                }
                else
                {
                    clustersExist = false;
                }
                rebuildDisplay();
            }
        }

        /// <summary>
        /// Copies currentEnts into the viewport after clearing it, then Regen, ZoomFit and
        /// Invalidate refresh the geometry, fit the camera and request a repaint.
        /// </summary>
        private void rebuildDisplay()
        {
            // Reading Handle creates the WinForms control's window if it does not exist yet, so
            // the calls below act on a live control.
            if (viewport.IsHandleCreated == false)
            {
                _ = viewport.Handle;
            }

            viewport.Entities.Clear();
            foreach (var e in currentEnts)
            {
                viewport.Entities.Add(e); //adding each entity for how colours and layer rendering use colour order https://devdept.atlassian.net/wiki/spaces/EYESHOT2020/pages/988610643
            }

            viewport.Entities.Regen();
            viewport.ZoomFit();
            viewport.Invalidate();
        }

        /// <summary>
        /// Rebuilds only when a filter is applied or parameters changed, otherwise reports success
        /// without redrawing. The result is whether clusters were built; a missing point cloud
        /// while points are wanted shows the message but leaves the result true.
        /// </summary>
        private bool updatePreview()
        {
            if (AnyFilterToUndo || ParamsChanged)
            {
                clustersExist = false;
                pointsExist = false;
                construct();
                NotifyPropertyChanged(STATS);
                NotifyPropertyChanged(pointsExistDXFRead);

                if (!clustersExist || (!pointsExist && PointsShouldBeDisplayed)) //if no clusters exist with the given parameters, show error message
                {
                    if (!initializing)
                    {
                        MessageBox.Show("No clusters exist with these parameters.");
                        IsOutdated = true;
                    }
                }
                return clustersExist;
            }
            return true;
        }

        /// <summary>
        /// Update viewport
        /// </summary>
        public void updateViewport()
        {
            viewport.Entities.Regen();
            if (viewport.IsHandleCreated == false)
            {
                _ = viewport.Handle;
            }

            viewport.ZoomFit();
            viewport.Invalidate();
        }

        /// <summary>
        /// Fills numbered headers for importDataGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridLoadingRows(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based, so the row at index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
        /// <summary>
        /// Returns given double value formatted with minimal decimals, up to 6
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FormatDoubleValueWithMinimalDecimals(double value)
        {
            // G6 keeps six significant digits, e.g. 3.14159265 gives "3.14159" and 1234567 gives
            // "1.23457E+06".
            return String.Format("{0:G6}", value);
        }

        #region Load into current set first time

        /// <summary>
        /// Worker body for cluster updates: reports 25 percent, waits 100 ms, runs updatePreview on
        /// the UI thread through the Dispatcher because it touches controls and the viewport, then
        /// reports 100 percent and waits again.
        /// </summary>
        private void updatePreviewAndViewport(object sender, DoWorkEventArgs e) //comes from the viewport updating for the first time
        {
            (sender as RFCBackgroundWorker).ReportProgress(25);
            RFCBackgroundWorker w = sender as RFCBackgroundWorker;

            Thread.Sleep(100);
            this.Dispatcher.Invoke(() =>
            {
                updatePreview();
            });

            w.ReportProgress(100);

            Thread.Sleep(100);

        }
        #endregion

        #region Filtering points


        /// <summary>
        /// Filter points for given range
        /// </summary>
        /// <param name="min">minimum value</param>
        /// <param name="max">maximum value</param>
        private void FilterPointsForRange(double min, double max)
        {
            // Without data values nothing is filtered, and filteredPoints becomes the very same
            // list as unfilteredPoints.
            if (!DataValues)
            {
                filteredPoints = unfilteredPoints;
            }
            else
            {
                // Both bounds are inclusive, e.g. min 2 and max 5 keep W values 2 and 5; a NaN W
                // fails both comparisons and is dropped.
                filteredPoints = unfilteredPoints.Where(p => { return p.W <= max && p.W >= min; }).ToList();
            }

            // Grid rows are rebuilt between beginSuppressedActions and endSuppressedActions to
            // match filteredPoints one to one.
            CurrentItem.point4DViewModels.beginSuppressedActions();

            CurrentItem.point4DViewModels.Clear();
            foreach (var p in filteredPoints)
            {
                CurrentItem.point4DViewModels.Add(new Point4DViewModel(p));
            }

            CurrentItem.point4DViewModels.endSuppressedActions();

            //Redraw data grid
            importPointsDataGrid.Items.Refresh();

            // During the initial import, defaults and statistics are left to InitializeDefaults;
            // after that each filter change recomputes defaults, reclusters and refreshes the
            // statistics text.
            if (!IsImportingPoints)
            {
                UpdateDefaultsOnFiltering();
                NotifyPropertyChanged("FilteringStatsString");
            }
        }

        /// <summary>
        /// Filter points between temporary min/max of radar values
        /// </summary>
        private void FilterPoints()
        {
            // Records both temp bounds as the applied filter before filtering, so AnyFilterToUndo
            // and the saved range match what is shown.
            AppliedFilter = new Tuple<double, double>(TempMinRadarValue, TempMaxRadarValue);

            FilterPointsForRange(AppliedFilter.Item1, AppliedFilter.Item2);
        }

        /// <summary>
        /// Restores the full range; the temp setters that follow filter again only when their value
        /// actually changes.
        /// </summary>
        private void UndoFilter(object sender, EventArgs args)
        {
            AppliedFilter = new Tuple<double, double>(UnfilteredMin, UnfilteredMax);

            FilterPointsForRange(UnfilteredMin, UnfilteredMax);

            TempMinRadarValue = UnfilteredMin;
            TempMaxRadarValue = UnfilteredMax;
        }

        #endregion

        /// <summary>
        /// Notifies both its own name and the combined points/DXF name on every set.
        /// </summary>
        public bool dxf_read
        {
            get => dxf_read_;
            set
            {
                dxf_read_ = value;
                NotifyPropertyChanged("dxf_read");
                NotifyPropertyChanged(pointsExistDXFRead);
            }
        }

        #region Load into current set for first time

        /// <summary>
        /// Runs as the import long action; the list work goes through Dispatcher.Invoke because it
        /// changes the grid collection and bound properties.
        /// </summary>
        private void LoadIntoCurrentSet(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker w = sender as RFCBackgroundWorker;

            if (importedPoints.Count > 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    unfilteredPoints = new List<Point4D>();
                    CurrentItem.point4DViewModels.beginSuppressedActions();
                    CurrentItem.point4DViewModels.Clear();
                    foreach (var p in importedPoints)
                    {
                        CurrentItem.point4DViewModels.Add(new Point4DViewModel(p));
                        unfilteredPoints.Add(p);
                    }
                    CurrentItem.point4DViewModels.endSuppressedActions();


                    //Set initial min/max values on first load
                    UnfilteredMin = Double.MaxValue;
                    // With min started at Double.MaxValue and max at Double.MinValue, the first
                    // point sets both; W values 3, 7, 5 end as 3 and 7. A NaN W fails both tests,
                    // so without data values the bounds stay at those extremes.
                    UnfilteredMax = Double.MinValue;

                    //Set initial temp filter values for display
                    foreach (var p in importedPoints)
                    {
                        UnfilteredMax = p.W > UnfilteredMax ? p.W : UnfilteredMax;
                        UnfilteredMin = p.W < UnfilteredMin ? p.W : UnfilteredMin;
                    }

                    //Set initial min/max values to 0 if no points read
                    if (importedPoints.Count == 0)
                    {
                        UnfilteredMax = 0;
                        UnfilteredMin = 0;
                    }

                    // The full range is applied first so nothing is filtered out; the temp setters
                    // and the explicit FilterPoints then fill filteredPoints and the grid.
                    AppliedFilter = new Tuple<double, double>(UnfilteredMin, UnfilteredMax);
                    TempMinRadarValue = UnfilteredMin;
                    TempMaxRadarValue = UnfilteredMax;

                    FilterPoints(); //<------------ Filtering occurs here

                    importPointsDataGrid.Items.Refresh();

                    CurrentItem.GeometryData.is_extrapolate_on = true;

                });

            }

            // Reports 75 percent, builds the preview, then reports completion.
            w.ReportProgress(75);
            updatePreview();
            w.ReportProgress(100);
        }
        #endregion

        /// <summary>
        /// NaN means no user choice, so currentEps and currentMinPts fall back to the defaults; the
        /// default buttons write NaN back.
        /// </summary>
        public double chosenEps = Double.NaN;
        public double chosenMinPts = Double.NaN;
        /// <summary>
        /// True while UpdateDefaultsOnFiltering runs, so spin edits and default clicks that arrive
        /// meanwhile are ignored.
        /// </summary>
        bool filtering;
        /// <summary>
        /// Set by a default button so that a value change of its box following the click does not
        /// re-enable the button; that change clears the flag.
        /// </summary>
        private bool DefaultEpsClicked;
        private bool DefaultMinPtsClicked;
        /// <summary>
        /// Disables itself and clears chosenEps, so UpdateDefaults shows defaultEps and reclusters
        /// with it.
        /// </summary>
        private void OnDefaultRadiusClicked(object sender, RoutedEventArgs e)
        {
            if (!filtering)
            {
                DefaultRadiusButton.IsEnabled = false;
                DefaultEpsClicked = true;
                chosenEps = Double.NaN; // will reset to defualt value later on
                UpdateDefaults();
            }


        }
        private double _currentEps;
        private double _currentMinPts;

        /// <summary>
        /// One handler for both parameter boxes, told apart by control Name; a value that is not
        /// IConvertible leaves the choice unchanged but still reclusters through UpdateDefaults.
        /// </summary>
        private void SpinEditChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!filtering)
            {
                LORRAVIASpinEdit spin = (LORRAVIASpinEdit)sender;

                if (spin.Name == "ChangeEpsBox")
                {
                    if (e.NewValue is IConvertible newVal)
                    {
                        if (!DefaultEpsClicked) DefaultRadiusButton.IsEnabled = true;
                        DefaultEpsClicked = false;
                        chosenEps = newVal.ToDouble(null);
                    }
                }
                else if (spin.Name == "ChangeMinPtsBox")
                {
                    if (e.NewValue is IConvertible newVal)
                    {
                        if (!DefaultMinPtsClicked) DefaultClusterSizeButton.IsEnabled = true;
                        DefaultMinPtsClicked = false;
                        chosenMinPts = newVal.ToDouble(null);
                    }

                }
                UpdateDefaults();
            }

        }






        /// <summary>
        /// MinPts counterpart of OnDefaultRadiusClicked.
        /// </summary>
        private void OnDefaultClusterSizeClicked(object sender, RoutedEventArgs e)
        {
            if (!filtering)
            {
                DefaultClusterSizeButton.IsEnabled = false;
                DefaultMinPtsClicked = true;
                chosenMinPts = Double.NaN; // will reset to defualt value later on
                UpdateDefaults();
            }


        }

        /// <summary>
        /// Resolves the value on every read: chosenEps unless NaN, else defaultEps, e.g. chosenEps
        /// NaN with defaultEps 2.5 yields 2.5; the result is cached in _currentEps.
        /// </summary>
        public double currentEps
        {
            get
            {
                if (NumericExtensions.IsNaN(chosenEps))
                {
                    _currentEps = defaultEps;
                }
                else
                {
                    _currentEps = chosenEps;
                }
                return _currentEps;
            }
            set
            {
                if (value != _currentEps)
                {
                    _currentEps = value;
                }
            }
        }

        /// <summary>
        /// Same rule for MinPts: chosenMinPts unless NaN, else defaultMinPts.
        /// </summary>
        public double currentMinPts
        {
            get
            {
                if (NumericExtensions.IsNaN(chosenMinPts))
                {
                    _currentMinPts = defaultMinPts;
                }
                else
                {
                    _currentMinPts = chosenMinPts;
                }
                return _currentMinPts;
            }
            set
            {
                if (value != _currentMinPts)
                {
                    _currentMinPts = value;
                }
            }
        }
        /// <summary>
        /// Calls the DBScan algorithm for the new mathematically optimal Eps and MinPts and then updates the data viewport
        /// </summary>
        public void UpdateDefaultsOnFiltering()
        {
            // Recomputes both defaults from the newly filtered points and reclusters; values the
            // user chose stay in force because currentEps and currentMinPts prefer them, and both
            // default buttons are enabled again.
            filtering = true;
            DefaultRadiusButton.IsEnabled = true;
            DefaultClusterSizeButton.IsEnabled = true;

            defaultEps = OptimalEps.GetOptimalEps(filteredPoints.ToArray());

            // Only positive infinity exceeds Double.MaxValue, so an infinite estimate becomes 0.
            if (defaultEps > Double.MaxValue)
                defaultEps = 0;

            if (filteredPoints.Count != 0)
            {
                defaultMinPts = (Convert.ToInt32(Math.Floor(Math.Log(filteredPoints.Count())))); //takes the log_e of the filtered point count
            }
            else
            {
                defaultMinPts = 0;
            }

            // Clustering runs on copies of filteredPoints.
            var tempClusters = ClusteredPoint.GetClusters(getFilteredLocationsAndValues(), currentEps, currentMinPts);
            ParamsChanged = true;
            restructureClusters(tempClusters);
            DoWorkEventArgs args = new DoWorkEventArgs(null);

            // After initialization the redraw runs as a long action with progress; during
            // initialization it runs straight away.
            if (!initializing)
            {
                LongActionHandler.SetupLongAction("Updating Clusters");
                LongActionHandler.DoLongAction(updatePreviewAndViewport, args);
            }
            else
            {
                updatePreview();
            }
            filtering = false;
        }

        /// <summary>
        /// Calls the DBScan algorithm for the new mathematically optimal Eps and MinPts and then updates the data viewport
        /// </summary>
        public void UpdateDefaults()
        {
            // Shows the resolved parameters, eps to four decimals and MinPts as a whole number;
            // Decimal.Round rounds halves to even, so 2.5 shows as 2 and 3.5 as 4. Then it marks
            // parameters changed, reclusters and redraws.
            ChangeEpsBox.Value = Decimal.Round((decimal)currentEps, 4);
            ChangeMinPtsBox.Value = Decimal.Round((decimal)currentMinPts);

            ParamsChanged = true;
            var tempClusters = ClusteredPoint.GetClusters(getFilteredLocationsAndValues(), currentEps, currentMinPts);
            restructureClusters(tempClusters);

            if (!initializing)
            {
                DoWorkEventArgs args = new DoWorkEventArgs(null);
                LongActionHandler.SetupLongAction("Updating Clusters");
                LongActionHandler.DoLongAction(updatePreviewAndViewport, args);
            }

            else
            {
                updatePreview();
            }

        }
        /// <summary>
        /// Shows filtered points only while a filter is applied and all points otherwise, each
        /// shifted by minus GlobalOffset, the same offset handed to CreateSpheres; an empty set
        /// returns null, so callers add no cloud.
        /// </summary>
        public PointCloud GetPointCloud()
        {
            List<Point4D> toDisplay;
            if (AnyFilterToUndo && filteredPoints != null)
            {
                toDisplay = filteredPoints;
            }
            else
            {
                toDisplay = unfilteredPoints;
            }
            if (toDisplay.Count() > 0)
            {
                List<Point3D> ps = toDisplay.Select(pt => new Point3D(pt.X, pt.Y, pt.Z) - GlobalOffset).ToList();
                // A new cloud replaces _rawPointData on every call.
                _rawPointData = new PointCloud(ps);
                _rawPointData.LineWeight = POINT_SIZE; // as big as the spheres behind them
                _rawPointData.LineWeightMethod = colorMethodType.byLayer;


                return this._rawPointData;
            }

            return null;
        }

        private PointCloud _rawPointData = null;

        /// <summary>
        /// Mirrors the check box into PointsShouldBeDisplayed and redraws; construct reads the box
        /// itself, so the two agree here.
        /// </summary>
        public void OnRawDataChecked(object sender, RoutedEventArgs args)
        {
            if (DisplayRawData.IsChecked.GetValueOrDefault())
            {
                PointsShouldBeDisplayed = true;
            }
            else
            {
                PointsShouldBeDisplayed = false;
            }
            ParamsChanged = true;

            updatePreview();


        }
        private List<ClusteredPoint> clusteredPoints;
        public List<List<ClusteredPoint>> allClusters = new List<List<ClusteredPoint>>();

        /// <summary>
        /// Groups points by ClusterID into allClusters, ID n at index n - 1, leaving out ID -1.
        /// Rows line up only if each new ID first appears in ascending order from 1: IDs 1, 1, 2,
        /// -1, 2 give two points in row 0 and two in row 1.
        /// </summary>
        public void restructureClusters(List<ClusteredPoint> clusteredPoints)
        {
            // Cleared in place, so holders of allClusters see the new grouping.
            allClusters.Clear();
            foreach (ClusteredPoint pt in clusteredPoints)
            {
                int clusterNum = pt.ClusterID;
                if (clusterNum == -1)
                {
                    continue;
                }
                else if (clusterNum <= allClusters.Count())
                {
                    allClusters[clusterNum - 1].Add(pt);
                }
                else
                {
                    var row = new List<ClusteredPoint>();
                    row.Add(pt);
                    allClusters.Add(row);
                }


            }
        }
        /// <summary>
        /// Stores the picked colour, then UpdateDefaults reclusters and redraws so the spheres take
        /// it.
        /// </summary>
        private void OnColourChanged(object sender, RoutedEventArgs e)
        {
            PopupColorEdit edit = (PopupColorEdit)sender;
            this.CurrentEntityColor = edit.Color;
            UpdateDefaults();
        }

        /// <summary>
        /// Right after a default reset the flag makes this handler skip one change, and it is
        /// cleared either way; otherwise the new factor is stored, the default button enabled and
        /// the preview rebuilt.
        /// </summary>
        private void ScaleFactorChanged(object sender, RoutedEventArgs e)
        {
            
            if (!scaleFactorDefaultClicked)
            { 
                LORRAVIASpinEdit factor = sender as LORRAVIASpinEdit;
                ScaleFactor = (Double)(double)factor.Value;
                DefaultScaleFactorButton.IsEnabled = true;
                UpdateDefaults();
            }
            scaleFactorDefaultClicked = false;
        }
        /// <summary>
        /// Raises the flag before writing 1 into the box so the resulting change does not re-enable
        /// the button, then applies 1 and redraws.
        /// </summary>
        private void OnDefaultScaleFactorClicked(object sender, RoutedEventArgs e)
        {
            DefaultScaleFactorButton.IsEnabled = false;
            scaleFactorDefaultClicked = true;
            this.ScaleFactorBox.Value = 1;
            this.ScaleFactor = 1;
            UpdateDefaults();
        }

        /// <summary>
        /// Releases the WinForms viewport and its host before the base class finishes closing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            DialogUtilities.CleanupWinformsViewport(ref GeometryImportHost, viewport);
            base.OnClosed(e);
           
        }
        private bool scaleFactorDefaultClicked = false;
    }
}
