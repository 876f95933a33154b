/*
 * A WPF modeless window that shows a list of four-component points (X, Y, Z plus a scalar W) in an
 * editable data grid and as an Eyeshot entity, and lets the user narrow them to a W range before
 * accepting. The constructor stores the points and runs LoadIntoCurrentSet as a long action. That
 * action fills the grid view models and unfilteredPoints, finds the W minimum and maximum, resets
 * the filter to that range and builds the unfiltered entity. Changing either Temp min/max value
 * calls FilterPoints, which stores AppliedFilter, refills the grid from the points that pass and
 * rebuilds the preview through updatePreview, construct and BuildTriangles. AnyFilterToUndo
 * compares AppliedFilter with the data range and decides entity colours, which entity is current
 * and whether a rebuild happens. On OK, simplify turns _finalPoints into a light-green point cloud
 * before Okay is called.
 */
using DevExpress.Xpf.Bars;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace LORRAVIA
{
    public partial class GeometryImportFromDTM : ModelessGeometryWindow
    {
        List<Point3D> po = new List<Point3D>();
        List<Point3D> po2 = new List<Point3D>();
        /// <summary>
        /// Colour that GetColour returns for the entity built from the filtered points, as opposed
        /// to the green used for the full set.
        /// </summary>
        private Color FILTERED_ENTITY_COLOUR = Color.Red;

        private const int more_details_threshold = 10000;
        private const int less_details_threshold = 5000;

        /// <summary>
        /// The order of steps matters. CurrentItem must exist before its PropertyChanged handler is
        /// attached, InitializeComponent must run before the grid and column headers are touched,
        /// and InitializeEyeshotControl must create the viewport before LoadIntoCurrentSet adds
        /// entities to it.
        /// </summary>
        public GeometryImportFromDTM(
            Window parent, 
            Vector3D offset, 
            Units units, 
            GeometryNode externalVolume,
            ILongActionHandler longActionHandler,
            IV1BCMesher bc_mesher_,
            List<Point4D> points,
            string title,
            string map,
            DateTime? start,
            DateTime? end) : base(parent, offset)
        {

            fileTitle = title;
            mapType = map;
            startDate = start;
            endDate = end;

            // The filter starts as the widest possible range so that every W passes until
            // LoadIntoCurrentSet replaces it with the actual data range.
            _appliedFilter = new Tuple<double, double>(double.MinValue, double.MaxValue);

            // Bindings resolve against the window's own properties, such as AnyFilterToUndo and
            // the Temp min/max values.
            this.DataContext = this;

            _units = units;

            ExternalVolume = externalVolume;

            LongActionHandler = longActionHandler;

            CurrentItem = new GeometryImportDataViewModel(new GeometryImportData());

            dxf_read = false;

            InitializeComponent();
            CollapseTabHeaders();

            InitializeEyeshotControl();

            importPointsDataGrid.CellEditEnding += ImportPointsDataGrid_CellEditEnding;

            CurrentItem.GeometryData.PropertyChanged += CurrentItem_PropertyChanged;

            Loaded += GeometryImportFromTableWindow_Loaded1;

            bc_mesher = bc_mesher_;


            importedPoints = points;
            // Loading only happens when points were given; otherwise unfilteredPoints stays null
            // and the grid stays empty.
            if(points != null && points.Count > 0)
            {
                
                // The arguments are empty because LoadIntoCurrentSet reads importedPoints from the
                // field.
                DoWorkEventArgs args_ = new DoWorkEventArgs(null);
                LongActionHandler.SetupLongAction("Importing point data", true, false, null);
                LongActionHandler.DoLongAction(this.LoadIntoCurrentSet, args_);
            }

            // Each coordinate header gets the short length label from _units appended in
            // parentheses.
            XColumnHeader.Header = "X (" + _units.length(Units.LabelLength.SHORT) + ")";
            YColumnHeader.Header = "Y (" + _units.length(Units.LabelLength.SHORT) + ")";
            ZColumnHeader.Header = "Z (" + _units.length(Units.LabelLength.SHORT) + ")";

            // _finalPoints takes whatever unfilteredPoints holds at this moment;
            // BuildUnfilteredEnt and BuildTriangles reassign it later.
            _finalPoints = unfilteredPoints;
        }

        /// <summary>
        /// Scratch buffer reused by DataGridCut and cleared on each call. It collects the selected
        /// rows first, so that removal does not happen while SelectedItems is being enumerated.
        /// </summary>
        private readonly List<Point3DViewModel> tmp_points = new List<Point3DViewModel>();

        #region Properties and Fields
        private readonly Units _units;
        private readonly IV1BCMesher bc_mesher;
        private readonly List<Point4D> importedPoints;
        private Viewport svp;
        /// <summary>
        /// The full loaded set, which filtering never shrinks. Its order matches the grid as loaded
        /// and the unfiltered entity's points, and updatePoints relies on that alignment.
        /// </summary>
        private List<Point4D> unfilteredPoints;
        private devDept.Eyeshot.Model viewport;
        /// <summary>
        /// Points used for the final cloud on OK: the whole set when no filter is active, otherwise
        /// the subset returned through the out parameter of GetEntityForDataValuesWithFilter.
        /// </summary>
        private IList<Point4D> _finalPoints;
        private const float POINT_SIZE = 3f;
        /// <summary>
        /// Inclusive W range in force, with Item1 as the minimum and Item2 as the maximum.
        /// </summary>
        private Tuple<double, double> _appliedFilter;
        public Tuple<double, double> AppliedFilter
        {
            get => _appliedFilter;
            set
            {
                // Tuple has no == overload, so this compares references. Every newly created Tuple
                // counts as a change, even when its values are equal, and raises both
                // notifications.
                if (_appliedFilter != value)
                {
                    _appliedFilter = value;
                    NotifyPropertyChanged("AppliedFilter");
                    NotifyPropertyChanged("AnyFilterToUndo");
                }
            }
        }



        /// <summary>
        /// Exact double comparison against the data range. With W spanning 0..10, a filter of (0,
        /// 10) gives false and (2, 10) gives true. Before loading, the initial (MinValue, MaxValue)
        /// filter differs from the zero defaults, so this is true.
        /// </summary>
        public bool AnyFilterToUndo => _appliedFilter.Item1 != _unfilteredMin || _appliedFilter.Item2 != _unfilteredMax;
        private Entity _finalEnt = null;
        public Entity unfilteredEnt { get; set; } = null;
        public Entity filteredEnt { get; set; } = null;
        /// <summary>
        /// Returns the full-set entity when no filter is active, otherwise the filtered entity,
        /// which is null if the last build failed.
        /// </summary>
        public Entity currentEnt
        {
            get
            {
                if (!AnyFilterToUndo)
                {
                    return unfilteredEnt;
                }
                else
                {
                    return filteredEnt;
                }
            }
        }
        public ILongActionHandler LongActionHandler { get; }
        public GeometryNode ExternalVolume { get; }
        public bool ExternalSet => ExternalVolume != null;
        public GeometryImportDataViewModel CurrentItem { get; set; }

        /// <summary>
        /// Reads W from the grid rows rather than from unfilteredPoints, so after filtering or
        /// editing it reflects only what the grid holds.
        /// </summary>
        public double[] RadarMapValues 
        {
            get 
            {
                double[] radar_values = new double[CurrentItem.point4DViewModels.Count];
                for (int i = 0; i < CurrentItem.point4DViewModels.Count; i++)
                {
                    radar_values[i] = CurrentItem.point4DViewModels[i].W;
                } 
                return radar_values;
            }
        }

        /// <summary>
        /// Returns a fresh array of copies, or null when nothing has been loaded.
        /// </summary>
        public Point4D[] getUnfilteredLocationsAndValues()
        {
            Point4D[] points = null;
            if(unfilteredPoints != null)
            {
                points = unfilteredPoints.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
            }

            return points;
        }

        /// <summary>
        /// Applies an inclusive W test on the full set using AppliedFilter, so edits made in the
        /// grid do not affect the result.
        /// </summary>
        public Point4D[] getFilteredLocationsAndValues()
        {
            Point4D[] points = null;
            if (unfilteredPoints != null)
            {
                points = unfilteredPoints.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).Where(p => p.W >= this.AppliedFilter.Item1 && p.W <= this.AppliedFilter.Item2).ToArray();
            }
            return points;
        }

        private double _unfilteredMin;
        public double UnfilteredMin
        {
            get => _unfilteredMin;
            set
            {
                // Notifying the step sizes and AnyFilterToUndo is needed because both are derived
                // from this bound.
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
        public string UnfilteredMinString => FormatDoubleValueWithMinimalDecimals(_unfilteredMin);
        private double _unfilteredMax;
        public double UnfilteredMax
        {
            get => _unfilteredMax;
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
        public string UnfilteredMaxString => FormatDoubleValueWithMinimalDecimals(_unfilteredMax);

        public string TempMinRadarValueString => FormatDoubleValueWithMinimalDecimals(_tempMinRadarValue);
        private double _tempMinRadarValue;
        public double TempMinRadarValue
        {
            get => _tempMinRadarValue;
            // There is no equality guard, so every assignment re-filters, including those made in
            // LoadIntoCurrentSet and UndoFilter.
            set
            {
                _tempMinRadarValue = value;
                NotifyPropertyChanged("TempMinRadarValueString");
                NotifyPropertyChanged("TempMinRadarValue");
                NotifyPropertyChanged("TempRangeString");
                FilterPoints();
            }
        }


        public string TempMaxRadarValueString => FormatDoubleValueWithMinimalDecimals(_tempMaxRadarValue);
        private double _tempMaxRadarValue;
        public double TempMaxRadarValue
        {
            get => _tempMaxRadarValue;
            set
            {
                _tempMaxRadarValue = value;
                NotifyPropertyChanged("TempMaxRadarValueString");
                NotifyPropertyChanged("TempMaxRadarValue");
                NotifyPropertyChanged("TempRangeString");
                FilterPoints();
            }
        }
        /// <summary>
        /// For example, min 2 and max 10.5 produce "2 &lt; - &gt; 10.5".
        /// </summary>
        public string TempRangeString => TempMinRadarValueString + " < - > " + TempMaxRadarValueString;
        /// <summary>
        /// Slider steps are 1% and 2% of the data range; W from -5 to 15 gives 0.2 and 0.4. Abs
        /// keeps them non-negative if the bounds are ever inverted.
        /// </summary>
        public double SmallFilterStep => Math.Abs((UnfilteredMax - UnfilteredMin) / 100.0);
        public double LargeFilterStep => Math.Abs((UnfilteredMax - UnfilteredMin) / 50.0);

        public string FilteringStatsString
        {
            get
            {
                // "filtered" counts the points removed from the grid. With 1000 loaded and 750
                // rows in the grid, the text is "Filtering 250 / 1000 points (25.00%)". An empty
                // string comes back when nothing is loaded or the grid has no rows, which also
                // avoids dividing by zero when both counts are 0.
                if(unfilteredPoints != null && CurrentItem != null)
                {
                    int unfiltered = unfilteredPoints.Count;
                    int filtered = unfiltered - CurrentItem.point4DViewModels.Count;

                    if(filtered != unfiltered)
                    {
                        return "Filtering " + filtered.ToString() + " / " + unfiltered.ToString() + " points" +  " (" + (100.0*(filtered / (double)unfiltered)).ToString("F2") + "%)";
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        private bool _is_outdated;
        public bool IsOutdated
        {
            get => _is_outdated;
            // Set by grid edits, row operations and CurrentItem changes; okayButton_Click and
            // simplify read it to decide whether to rebuild.
            set
            {
                _is_outdated = value;
                NotifyPropertyChanged("IsOutdated");
                NotifyPropertyChanged("points_exist");
                NotifyPropertyChanged("can_add_corners");
            }
        }
        #endregion

        #region GeometryImportWindow Implementation
        private void GeometryImportFromTableWindow_Loaded1(object sender, RoutedEventArgs e)
        {
            // Once the window is shown, the entities are regenerated and the view is fitted to
            // them.
            updateViewport();
        }

        private void CollapseTabHeaders()
        {
            var hideHeaderStyle = new Style();
            hideHeaderStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
        }

        // if the data grid changes, so does the corresponding entity
        private void ImportPointsDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsOutdated = true;
        }

        private void CurrentItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsOutdated = true;
        }
        #endregion

        #region Eyeshot control implementation
        /// <summary>
        /// Creates an Eyeshot model with a single rendered orthographic viewport and hosts it in
        /// GeometryImportHost. The same host and model are released in OnClosed.
        /// </summary>
        private void InitializeEyeshotControl()
        {
            viewport = new devDept.Eyeshot.Model();
            viewport.Unlock("EYESHOT-LICENSE-KEY");
            svp = new Viewport();
            viewport.Rendered = new DisplayModeSettingsRendered(true);
            svp.DisplayMode = displayType.Rendered;
            svp.Camera = new devDept.Eyeshot.Camera(new Point3D(1.4210854715202004E-14, -4.933897629236526E-15, 72.22029999999998), 147.11380000000003,new Quaternion(0.0, 0.0, 0.707106781186547, 0.707106781186548), projectionType.Orthographic, 50.0, 0.3466946771083995, false);
            svp.Rotate.Enabled = true;
            svp.ViewCubeIcon.Visible = true;
            svp.CoordinateSystemIcon.Visible = true;
            svp.ToolBar.Visible = true;
            svp.OriginSymbol.Visible = false;

            ThemeControl3D.ThemeViewport(svp);

            viewport.Viewports.Add(svp);

            // Top and bottom background use the same theme colour, which gives a flat background.
            viewport.ActiveViewport.Background.BottomColor = UserInterface.ThemeControl.GetViewportColor("ViewportBackgroundColor");
            viewport.ActiveViewport.Background.TopColor = UserInterface.ThemeControl.GetViewportColor("ViewportBackgroundColor");

            viewport.ActiveViewport.Grid.Visible = false;
            viewport.ActiveViewport.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;
            
            viewport.ActiveViewport.OriginSymbol.Visible = true;
            viewport.Zoom.Enabled = true;
            viewport.Rotate.Enabled = true;
            ((System.Windows.Forms.Control)viewport).Dock = System.Windows.Forms.DockStyle.Fill;

            Material mat = new Material("import_material", UserInterface.ThemeControl.GetViewportColor("ConstructionMaterialColor"));
            viewport.Materials.Add(mat);

            // Only the zoom-fit and pan buttons stay visible on the viewport toolbar.
            foreach (devDept.Eyeshot.ToolBarButton tbb in svp.ToolBar.Buttons)
            {
                if (tbb is ZoomFitToolBarButton || tbb is PanToolBarButton)
                    tbb.Visible = true;
                else
                    tbb.Visible = false;
            }

            svp.InitialView = viewType.FrontTop;
            svp.Camera.ProjectionMode = projectionType.Orthographic;

            GeometryImportHost.Child = viewport;
        }
        #endregion 

        #region Button Handlers
        /// <summary>
        /// If the data changed since the last build, the preview is rebuilt first. When that fails,
        /// updatePreview has already shown a message and the window stays open. With no active
        /// filter, updatePreview returns true without rebuilding, and simplify then builds the
        /// final cloud before Okay closes out.
        /// </summary>
        public void okayButton_Click(object sender, RoutedEventArgs args)
        {
            // Let's finalize the entity on okay clicked if unequal to what's in the viewport
            if (IsOutdated && !updatePreview())
            {
                IsOutdated = true;
                return;
            }

            simplify();
            
            Okay();
        }
        #endregion
        #region viewport related methods
        /// <summary>
        /// Simple check if currently specified parts are sufficient for constructing the surface at least on a point or line level
        /// </summary>
        private bool validateData()
        {
            if(unfilteredPoints == null ||unfilteredPoints.Count < 3)
            {
                unfilteredEnt = null;
            }

            if (CurrentItem.point4DViewModels == null || CurrentItem.point4DViewModels.Count < 3)
            {
                viewport.Entities.Clear();
                filteredEnt = null;
                _finalEnt = null;
                return false;
            }
            

            HashSet<Point4D> set = new HashSet<Point4D>();
            foreach(Point4DViewModel pvm in CurrentItem.point4DViewModels)
            {
                set.Add(new Point4D(pvm.X, pvm.Y, pvm.Z, pvm.W));
            }

            if (set.Count < 3)
            {
                viewport.Entities.Clear();
                filteredEnt = null;
                _finalEnt = null;
                return false;
            }

            

            return true;
        }

        /// <summary>
        /// Constructs surface out of data currently in grid
        /// </summary>
        private void construct()
        {
            // Cleared before validation, so a failed validation also leaves it false until
            // updatePreview sets it again on failure.
            IsOutdated = false;

            if (!validateData()) return;

            viewport.Entities.Clear();

            // The full-set entity is drawn first as the base layer, and BuildTriangles then adds
            // the filtered entity on top of it.
            viewport.Entities.Add(unfilteredEnt);
            BuildTriangles();
        }

        /// <summary>
        /// Builds the final point cloud from the currently filtered points and shows it
        /// </summary>
        private void simplify()
        {
            // The cached final entity is reused only when nothing changed since it was built;
            // otherwise it is rebuilt from _finalPoints, or from all points when no filter is
            // active. In both cases the viewport ends up showing only the final cloud.
            if (!IsOutdated && _finalEnt != null)
            {
                viewport.Entities.Clear();
                viewport.Entities.Add(_finalEnt);
            }
            else
            {
                IsOutdated = false;

                if (!AnyFilterToUndo)
                {
                    _finalPoints = unfilteredPoints;
                }
                _finalEnt = DigitalTerrainModelNode.GetPointCloudForDataValues(_finalPoints, GlobalOffset);
                SetEntityProperties(_finalEnt,Color.LightGreen, POINT_SIZE);
            }
           
            viewport.Entities.Clear();
            viewport.Entities.Add(_finalEnt);
            viewport.Entities.Regen();
            viewport.ZoomFit();
            viewport.Invalidate();
        }

        private bool updatePreview()
        {
            // A rebuild only happens while a filter is active. Success means construct left a
            // non-null filteredEnt, and any exception is turned into a failure that clears the
            // filtered and final entities. On failure a message is shown and IsOutdated is set so
            // that OK retries the build.
            if (AnyFilterToUndo)
            {
                bool successfulBuild = false;
                try
                {
                    this.filteredEnt = null;
                    construct();
                    successfulBuild = filteredEnt != null;
                }
                catch (Exception e)
                {
                    this.filteredEnt = null;
                    this._finalEnt = null;
                }

                NotifyPropertyChanged("stats");
                NotifyPropertyChanged("points_exist__dxf_read");

                if (!successfulBuild)
                {
                    MessageBox.Show("Surface Reconstruction failed.");
                    IsOutdated = true;
                }

                return successfulBuild;
            }

            return true;


        }

        #endregion

        #region Window Override Methods
        protected override void OnClosed(EventArgs e)
        {
            // The viewport and its host are released before the base class finishes closing.
            DialogUtilities.CleanupWinformsViewport(ref GeometryImportHost, viewport);
            base.OnClosed(e);
        }

        #endregion

        public void updateViewport()
        {
            // Regenerating before ZoomFit makes the fit use the current geometry.
            viewport.Entities.Regen();
            viewport.ZoomFit();
            viewport.Invalidate();
        }
        private void dataGridLoadingRows(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based, so the first row shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();

        }

        /// <summary>
        /// Six significant digits: 3.14159265 becomes "3.14159" and 1234567 becomes "1.23457E+06".
        /// </summary>
        private string FormatDoubleValueWithMinimalDecimals(double value) => string.Format("{0:G6}", value);

        /// <summary>
        /// Builds an entity from every loaded point and resets _finalPoints to the full set. It is
        /// coloured half-transparent green while a filter is active. It is added without clearing
        /// the viewport, so callers clear first when needed. A null result leaves unfilteredEnt
        /// null, and FilterPoints then skips refilling the grid.
        /// </summary>
        private void BuildUnfilteredEnt()
        {
            Entity ent = DigitalTerrainModelNode.GetPointCloudForDataValues(unfilteredPoints, GlobalOffset);
            _finalPoints = unfilteredPoints;

           
            if (ent == null)
            {
                this.unfilteredEnt = null;
                return;
            }

            SetEntityProperties(ent, GetColour(false), POINT_SIZE);

            this.unfilteredEnt = ent;

            viewport.Entities.Add(ent);
        }

        private void BuildTriangles()
        {

            // The builder receives the full set, the current full-set entity and the filter
            // bounds, and hands back through _finalPoints the subset that OK will turn into the
            // final cloud.
            Entity ent = DigitalTerrainModelNode.GetEntityForDataValuesWithFilter(unfilteredPoints, GlobalOffset, unfilteredEnt, AppliedFilter.Item1, AppliedFilter.Item2, out _finalPoints);
            if (ent == null)
            {
                this.filteredEnt = null;
            }
            else
            {
                SetEntityProperties(ent, GetColour(true), POINT_SIZE);
                this.filteredEnt = ent;

                viewport.Entities.Add(ent);
            }
        }


        /// <summary>
        /// Sets entity color, color method, line weight and line weight method
        /// </summary>
        /// <param name="ent"></param>
        /// <param name="color"></param>
        private void SetEntityProperties(Entity ent, Color color, float point_size)
        {
                ent.Color = color;
                ent.ColorMethod = colorMethodType.byEntity;
                ent.LineWeight = point_size;
                ent.LineWeightMethod = colorMethodType.byEntity;
        }

        private Color GetColour(bool is_filered_entity)
        {
            if (!is_filered_entity)
            {
                return GetUnfilteredEntityColor();
            }
            else
            {
                return FILTERED_ENTITY_COLOUR;
            }
        }


        private void DataGridCut(object sender, EventArgs args)
        {
            // After a cut, the selection stays at the same index if that row still exists, or
            // moves to the last row otherwise. With 10 rows and rows 8 and 9 cut from index 8, 8
            // rows remain, 8 is not below 8, and index 7 is selected.
            int selected_index = importPointsDataGrid.SelectedIndex;
            // The selection is copied to the clipboard before the rows are removed, which gives
            // cut semantics.
            ApplicationCommands.Copy.Execute(null, importPointsDataGrid);
            tmp_points.Clear();
            foreach (Point3DViewModel item in importPointsDataGrid.SelectedItems)
            {
                tmp_points.Add(item);
            }

            UserInterface.SuppressablePreviewableObservableCollectionViewModel<Point4D, Point4DViewModel> list = CurrentItem.point4DViewModels;
            foreach (Point4DViewModel p in tmp_points)
            {
                list.Remove(p);
            }

            if (selected_index < importPointsDataGrid.Items.Count)
            {
                importPointsDataGrid.SelectedIndex = selected_index;
            }
            else
            {
                importPointsDataGrid.SelectedIndex = importPointsDataGrid.Items.Count - 1;
            }
            importPointsDataGrid.Items.Refresh();
            IsOutdated = true;
            NotifyPropertyChanged("points_exist__dxf_read");
        }
        
        private void DataGridCopy(object sender, EventArgs args)
        {
            importPointsDataGrid.CopyCells();
        }

        private void DataGridInsert(object sender, EventArgs args)
        {
            Point4DViewModel p = new Point4DViewModel();
            // With no selection, one blank row goes to the top. Otherwise each selected row index
            // gets a new blank row inserted after it, or appended when the index equals the item
            // count.
            if (!importPointsDataGrid.GetSelectedRows().Any())
            {
                CurrentItem.point4DViewModels.Insert(0, p);
            }
            // Every selected row gets its own new view model inserted after it.
            foreach (int row in importPointsDataGrid.GetSelectedRows())
            {
                CurrentItem.point4DViewModels.beginSuppressedActions();
                    if (row != importPointsDataGrid.Items.Count)
                {
                    CurrentItem.point4DViewModels.Insert(row + 1, new Point4DViewModel());
                }
                else
                {
                    CurrentItem.point4DViewModels.Add(new Point4DViewModel());
                }
                CurrentItem.point4DViewModels.endSuppressedActions();
            }
            importPointsDataGrid.Items.Refresh();
            IsOutdated = true;
        }

        private void DataGridDelete(object sender, EventArgs args)
        {
            // All removals happen inside one suppressed block, and each selected row index is
            // removed in the order GetSelectedRows returns them.
            CurrentItem.point4DViewModels.beginSuppressedActions();

            foreach (int row in importPointsDataGrid.GetSelectedRows())
            {
                CurrentItem.point4DViewModels.RemoveAt(row);
            }

            CurrentItem.point4DViewModels.endSuppressedActions();

            importPointsDataGrid.Items.Refresh();
            NotifyPropertyChanged("points_exist__dxf_read");
        }

        private void DataGridAppend(object sender, EventArgs args)
        {
            // ShowDialog blocks until the dialog closes. The Closing handler appends the requested
            // number of blank rows only when the dialog reports a positive result. The grid is
            // refreshed and marked outdated either way.
            int toAppend = 0;
            var window = new UserInterface.RowsToAppendWindow(this);
            window.Closing += delegate (object target, System.ComponentModel.CancelEventArgs a) {
                UserInterface.RowsToAppendWindow s = target as UserInterface.RowsToAppendWindow;
                if (s.ModelessResult)
                {
                    toAppend = s.Number;
                    CurrentItem.point4DViewModels.beginSuppressedActions();
                    UserInterface.SuppressablePreviewableObservableCollectionViewModel<Point4D, Point4DViewModel> copy = CurrentItem.point4DViewModels;
                    for (int i = 0; i < toAppend; i++)
                    {
                        copy.Add(new Point4DViewModel());
                    }
                    CurrentItem.point4DViewModels.endSuppressedActions();
                }
            };
            window.ShowDialog();
            importPointsDataGrid.Items.Refresh();
            IsOutdated = true;
        }

        private void SelectAll(object sender, RoutedEventArgs e)
        {
            importPointsDataGrid.SelectAllCells();
        }


        /// <summary>
        /// Runs as long-action work, reporting 25% and then 100% with short pauses. The rebuild
        /// itself runs on the UI thread through Dispatcher.Invoke because it touches the viewport
        /// and WPF-bound state.
        /// </summary>
        private void updatePreviewAndViewport(object sender, DoWorkEventArgs e)
        {
            (sender as RFCBackgroundWorker).ReportProgress(25);
            RFCBackgroundWorker w = sender as RFCBackgroundWorker;

            Thread.Sleep(100);

            Dispatcher.Invoke(new Action(() => { updatePreview(); updateViewport(); }));

            w.ReportProgress(100);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Shows the full-set entity as the base, picks the points for the range, replaces the grid
        /// rows with them and then rebuilds the preview as a long action.
        /// </summary>
        private void FilterPointsForRange(double min, double max)
        {
            viewport.Entities.Clear();
            if (unfilteredEnt != null)
            {
                viewport.Entities.Add(unfilteredEnt);
            }
            List<Point4D> filteredPoints = null;
            // When the full-set entity is a mesh, the kept points are those whose indexes appear
            // as keys of the returned dictionary.
            if (unfilteredEnt is devDept.Eyeshot.Entities.Mesh mesh)
            {
                DigitalTerrainModelNode.getVerticesOnFilteredTriangles(unfilteredPoints, mesh, min, max, out Dictionary<int, List <Tuple<DigitalTerrainModelNode.TriangleVertex,int>>> vertices_and_index, out List<devDept.Geometry.IndexTriangle> filteredFaces);
                filteredPoints = vertices_and_index.Select(vi => unfilteredPoints[vi.Key]).ToList<Point4D>();
            }
            else
            {
                // Otherwise an inclusive W test applies: with W values 1, 4, 7 and 9 and a range
                // of 3..8, the points with 4 and 7 are kept.
                filteredPoints = unfilteredPoints.Where(p => p.W <= max && p.W >= min).ToList<Point4D>();
            }
            CurrentItem.point4DViewModels.beginSuppressedActions();
            CurrentItem.point4DViewModels.Clear();

            foreach (Point4D t in filteredPoints)
            {
                CurrentItem.point4DViewModels.Add(new Point4DViewModel(t));
            }
            CurrentItem.point4DViewModels.endSuppressedActions();

            importPointsDataGrid.Items.Refresh();
            DoWorkEventArgs args_ = new DoWorkEventArgs(null);
            LongActionHandler.SetupLongAction("Filtering Points", true, false, null);
            LongActionHandler.DoLongAction(updatePreviewAndViewport, args_);
            NotifyPropertyChanged("FilteringStatsString");
        }

        /// <summary>
        /// The filter is stored even when no full-set entity exists, in which case the grid is left
        /// as it is. The colour is updated after AppliedFilter changes, so its transparency matches
        /// the new AnyFilterToUndo.
        /// </summary>
        private void FilterPoints()
        {
            AppliedFilter = new Tuple<double, double>(TempMinRadarValue, TempMaxRadarValue);

            if (unfilteredEnt != null)
            {
                unfilteredEnt.Color = GetUnfilteredEntityColor();
                FilterPointsForRange(AppliedFilter.Item1, AppliedFilter.Item2);
            }
        }

        /// <summary>
        /// Restores the data range and refills the grid with every point. Setting TempMinRadarValue
        /// then runs FilterPoints with the new min and the old max, and setting TempMaxRadarValue
        /// runs it again with the full range, which ends with AnyFilterToUndo false.
        /// </summary>
        private void UndoFilter(object sender, EventArgs args)
        {
            AppliedFilter = new Tuple<double, double>(UnfilteredMin, UnfilteredMax);
            if (unfilteredEnt != null) unfilteredEnt.Color = GetUnfilteredEntityColor();
            FilterPointsForRange(UnfilteredMin, UnfilteredMax);

            TempMinRadarValue = UnfilteredMin;
            TempMaxRadarValue = UnfilteredMax;
        }

        /// <summary>
        /// Returns green, made partially transparent with alpha ColourManagement.HALF_TRANSPARENT
        /// while a filter is active, and fully opaque otherwise.
        /// </summary>
        private Color GetUnfilteredEntityColor()
        {
            Color color = Color.Green;
            if (AnyFilterToUndo)
            {
                return Color.FromArgb(ColourManagement.HALF_TRANSPARENT, color.R, color.G, color.B);
            }
            else
            {
                return color;
            }
        }

        private bool dxf_read_;
        public bool not_dxf_read => !dxf_read_;
        public bool dxf_read
        {
            get { return dxf_read_; }
            set
            {
                dxf_read_ = value;
                NotifyPropertyChanged("dxf_read");
                NotifyPropertyChanged("points_exist__dxf_read");
            }
        }

        private const int fileDataLength = 12;

        public string fileTitle;
        public string mapType;
        public DateTime? startDate;
        public DateTime? endDate;

        /// <summary>
        /// Runs as long-action work, and each step that touches the grid, bindings or viewport goes
        /// through Dispatcher.Invoke. The grid and unfilteredPoints are filled in the same order,
        /// so index i in either refers to the same point.
        /// </summary>
        private void LoadIntoCurrentSet(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker w = sender as RFCBackgroundWorker;

            if (importedPoints.Count > 0)
            {
                //we can load the points as normal if there's data to load in
                Dispatcher.Invoke(new Action(() =>
                {
                    unfilteredPoints = new List<Point4D>();

                    CurrentItem.point4DViewModels.beginSuppressedActions();
                    CurrentItem.point4DViewModels.Clear();

                    foreach (Point4D row in importedPoints)
                    {
                        CurrentItem.point4DViewModels.Add(new Point4DViewModel(row));
                        unfilteredPoints.Add(row);
                    }

                    CurrentItem.point4DViewModels.endSuppressedActions();

                    // The scan starts from inverted extremes so the first point sets both bounds:
                    // W values 2, -1 and 5 give min -1 and max 5.
                    UnfilteredMin = double.MaxValue;
                    UnfilteredMax = double.MinValue;
                    foreach (Point4D row in importedPoints)
                    {
                        UnfilteredMax = row.W > UnfilteredMax ? row.W : UnfilteredMax;
                        UnfilteredMin = row.W < UnfilteredMin ? row.W : UnfilteredMin;
                    }

                    if(importedPoints.Count == 0)
                    {
                        UnfilteredMax = 0;
                        UnfilteredMin = 0;
                    }

                    // The filter now equals the data range, so AnyFilterToUndo is false. The Temp
                    // setters call FilterPoints, but unfilteredEnt is not built yet, so only
                    // AppliedFilter is updated and the grid keeps every row.
                    this.AppliedFilter = new Tuple<double, double>(UnfilteredMin, UnfilteredMax);
                    TempMinRadarValue = UnfilteredMin;
                    TempMaxRadarValue = UnfilteredMax;


                    importPointsDataGrid.Items.Refresh();

                    CurrentItem.GeometryData.is_extrapolate_on = true;
                }));
            }
            w.ReportProgress(75);

            // The full-set entity is built on the UI thread only after the bounds and filter are
            // set, so it gets the fully opaque colour.
            Dispatcher.Invoke(new Action(() => BuildUnfilteredEnt()));

            // With the filter equal to the data range, this returns true at once without touching
            // the viewport.
            updatePreview();
            
            w.ReportProgress(100);
        }

        #region Transform methods

        /// <summary>
        /// Copies transformed coordinates back from the point cloud's flat float array, which
        /// stores x, y, z per point; point i reads offsets 3i to 3i+2, so i = 2 reads 6, 7 and 8.
        /// GlobalOffset is added back and each W is kept. The copy is skipped when the entity is
        /// not a FastPointCloud or the array length is not three times the point count. Coordinates
        /// pass through float, so they keep only float precision.
        /// </summary>
        public void updatePoints()
        {
            if(unfilteredEnt == null || !(unfilteredEnt is FastPointCloud))
            {
                return;
            }

            Func<float[], int, Point3D> convert = (point_array, offset) =>
            {
                return new Point3D(
                    (double)point_array[offset],
                    (double)point_array[offset + 1],
                    (double)point_array[offset + 2]
                );
            };

            FastPointCloud point_cloud = unfilteredEnt as FastPointCloud;

            if (point_cloud.PointArray.Length != unfilteredPoints.Count * 3)
                return;

            for (int i = 0; i < unfilteredPoints.Count; i++)
            {
                int offset = i * 3;
                Point3D p = convert(point_cloud.PointArray, offset) + GlobalOffset;

                unfilteredPoints[i] = new Point4D(p.X, p.Y, p.Z, unfilteredPoints[i].W);
            }
        }

        /// <summary>
        /// Created on the first transform click and reused by every later one.
        /// </summary>
        private TransfromEntitiesPreviewable Transform { get; set; }
        /// <summary>
        /// Wraps only the full-set entity, so every transform acts on it alone.
        /// </summary>
        private IList<GeometryImportEntityViewModel> getSelectedEntities()
        { 
            GeometryImportEntityViewModel model = new GeometryImportEntityViewModel(null, null);
            model.ent = unfilteredEnt;
            return new List<GeometryImportEntityViewModel>() { model };
        }
        private void MoveToOrigin_Click(object sender, ItemClickEventArgs args)
        {
            if (Transform == null)
                Transform = new TransfromEntitiesPreviewable(viewport, GlobalOffset, ExternalVolume);

            Transform.MoveToOrigin(this, this, getSelectedEntities());
        }

        private void Orientation_Click(object sender, ItemClickEventArgs args)
        {
            if (Transform == null)
                Transform = new TransfromEntitiesPreviewable(viewport, GlobalOffset, ExternalVolume);

            Transform.Orientation(this, this, getSelectedEntities());
        }

        private void Translate_Click(object sender, ItemClickEventArgs args)
        {
            if (Transform == null)
                Transform = new TransfromEntitiesPreviewable(viewport, GlobalOffset, ExternalVolume);

            Transform.Translate(this, this, getSelectedEntities());
        }

        private void Rotate_Click(object sender, ItemClickEventArgs args)
        {
            if (Transform == null)
                Transform = new TransfromEntitiesPreviewable(viewport, GlobalOffset, ExternalVolume);

            Transform.Rotate(this, this, getSelectedEntities());
        }

        private void Scale_Click(object sender, ItemClickEventArgs args)
        {
            if (Transform == null)
                Transform = new TransfromEntitiesPreviewable(viewport, GlobalOffset, ExternalVolume);

            Transform.Scale(this, this, getSelectedEntities());
        }
        private void SuggestedTransformations_Click(object sender, ItemClickEventArgs args)
        {
            if (Transform == null)
                Transform = new TransfromEntitiesPreviewable(viewport, GlobalOffset, ExternalVolume);

            Transform.SuggestedTransformations(this, this, getSelectedEntities()); ;
        }

        /// <summary>
        /// After transformations applied, entities have to be rebuilt
        /// </summary>
        public void PostProcessTransformation()
        {
            viewport.Entities.Clear();
            BuildUnfilteredEnt();
            FilterPoints();
        }
        #endregion
    }
}
