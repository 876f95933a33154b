/*
 * Lets the user place a section plane through a model's bounding box and shows the resulting cut
 * curves in a separate 2D orthographic viewport. The plane can be set with the 3D object
 * manipulator, the preset plane buttons, typed origin and dip values, a slider along the plane
 * normal, or two picked points. Each route sets the manipulator's transformation and applies it to
 * a clone of _originalPlane to update GuidePlane. RefreshCurves then rebuilds the 3D section
 * curves, the 2D contours and the section cuts. The PlanarDir change handler is detached while
 * dragging or sliding, so writing the new normal back into PlanarDir does not rebuild the
 * transformation from dip values; mouse-up or key-up reattaches it.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;
using Eyeshot3DView;
using Render;
using LORRAVIA;
using System.ComponentModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows.Forms;
using System.Diagnostics.Eventing.Reader;

namespace LORRAVIA
{
	/// <summary>
	/// Interaction logic for SectionViewerWindow.xaml
	/// </summary>
	public partial class SectionViewerWindow : ModelessGeometryWindow
    {
        #region Members
        const double BOLT_SPACING_FACTOR = 0.05; // Factor of total dimension of bolt spacing
        const double TOLERANCE_FACTOR = 0.0001; // Factor of total dimension of tolerance value
        
        private Stage _currentStage;
        private GeneralViewportLayout _section_viewport_layout;
		private Render.Viewport3D _section_viewport;
        private List<GeometryNodeView> _lstGeomNodeViews;

        LORRAVIAViewportLayout _vl;
        ObjectManipulator _objectManipulator;
        /// <summary>
        /// Model bounds: the centre is the default plane origin, and min/max clamp the
        /// manipulator's translation and set the slider range.
        /// </summary>
        private Point3D _modelCenter;
        private Point3D _modelMin;
        private Point3D _modelMax;
        /// <summary>
        /// Box corners with the smallest and largest projection onto the plane normal, found in
        /// UpdateSliderRangeAndLoc; slider moves start from _sliderStartPt.
        /// </summary>
        private Point3D _sliderStartPt;
        private Point3D _sliderEndPt;
        /// <summary>
        /// Plane at the world origin with a +Z normal. Every displayed plane is a clone of it
        /// transformed by the manipulator's transformation, so it must itself stay untransformed.
        /// </summary>
        private Plane _originalPlane;
        /// <summary>
        /// 3D section polylines per geometry view. This stays null until the first
        /// UpdateSectionCurves and is passed by ref so the helper can refill it.
        /// </summary>
        private IDictionary<GeometryNodeView, IList<LinearPath>> _geometryNodeToPathsDic;
        /// <summary>
        /// Cut entities per geometry view, filled through an out parameter by DoSectionCuts.
        /// </summary>
        private IDictionary<GeometryNodeView, List<Entity>> _geometryNodeToCuts;

        private bool _isExportEnabled;

        SectionViewerHelper _sectionViewerHelper;

        private CADProjectViewContext _viewContext;
        /// <summary>
        /// Set by the drag handler and checked on mouse-up, so a click without movement does not
        /// trigger a refresh.
        /// </summary>
        private bool _manipDragged = false;
        public bool OneRefresh = false; //for refresh button to update only once, overruns autorefresh off
        /// <summary>
        /// Written by Create2DContoursFrom3DPaths on every 2D update; it starts true.
        /// </summary>
        private bool _validGeometry = true;
        /// <summary>
        /// The same 2D polygons keyed two ways: by view as the helper returns them, and by
        /// underlying GeometryNode for callers.
        /// </summary>
        private IDictionary<GeometryNodeView, List<PolygonWithHoles>> _geometryNodeViewTo2DPaths;
        private Dictionary<GeometryNode, List<PolygonWithHoles>> _geometryNodeTo2DPaths;

        private bool _added3DSectionCut;
        private string _cutName;

        /// <summary>
        /// Plane origin shown in the text boxes. Internal updates write these fields directly and
        /// then notify, which bypasses the setters that would rebuild the plane.
        /// </summary>
        private double _originX;
        private double _originY;
        private double _originZ;

		private bool _openExportedFile;
        /// <summary>
        /// Two-click point picking: _firstPoint is null until the first click and is cleared again
        /// once the plane is built.
        /// </summary>
        private bool _pickingPointsMode;
        private Point3D _firstPoint;
        private Point3D _secondPoint;
        private double _curVal;
        private double _maxVal;
        private double _tickFreq;

        private string _sectionCutButtonText = "Add Section Cut to Viewport";

        private bool _autoRefresh = true;

        /// <summary>
        /// True when the window was opened with an existing cut to edit; it selects the button
        /// text.
        /// </summary>
        private bool _isCutModeEdit = false;

        #endregion Members

        /// <summary>
        /// Last preset chosen. The XZ value reverses the slider direction, and it is the default
        /// because the constructor's new-cut rotation matches the ZX preset.
        /// </summary>
        private PolylineTypeEnum last_selected_plane = PolylineTypeEnum.XZ_PLANE;
        #region Constructors
        /// <summary>
        /// Sets PlanarDir to a vertical plane (dip 90, dip direction 180) and builds the 2D
        /// viewport: non-rotatable, orthographic, facing the XY plane, and hosted in
        /// PlanerSectionWFH.
        /// </summary>
        protected SectionViewerWindow(Window parent, Vector3D offset)
            : base(parent, offset)
        {
            PlanarDir = new PlanarDirection();
            PlanarDir.DirectionType = PlanarDirectionType.DIP_DIRECTION_AND_DIP;
            PlanarDir.Dip = 90;
            PlanarDir.DipDirection = 180;

            PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;

            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // properties.
            DataContext = this;

            InitializeComponent();

            _section_viewport_layout = new GeneralViewportLayout();
			_section_viewport = _section_viewport_layout.add_viewport3d().as_nonrotatable_orthographic();
			_section_viewport.set_toolbar(ButtonType.ZoomFit);
			_section_viewport.face_xy_plane();
			PlanerSectionWFH.Child = _section_viewport_layout;

        }

		/// <summary>
		/// The order of steps matters: bounds are stored before the spin-edit limits and the slider
		/// range are computed, and GuidePlane must exist before UpdateSliderRangeAndLoc reads
		/// GuidePlane.Plane.
		/// </summary>
		public SectionViewerWindow(Window parent, Vector3D offset, Point3D modelMin, Point3D modelMax, List<GeometryNodeView> lstGeomNodeViews, CADProjectViewContext viewContext, LORRAVIAViewportLayout viewportLayout, 
            Stage currentStage, bool isExportEnabled, SectionCutNode editNode = null) : 
            this(parent, offset)
        {
            _lstGeomNodeViews = lstGeomNodeViews;

            _vl = viewportLayout;
            // _objectManipulator is null when no layout is given; the manipulator setup block
            // below is skipped in that case.
            _objectManipulator = _vl?.ObjectManipulator;

            _modelMin = modelMin;
            _modelMax = modelMax;

            // The midpoint of the box, e.g. min (0,0,0) and max (10,20,30) give a centre and
            // initial origin of (5,10,15).
            _modelCenter = (modelMin + modelMax) / 2;
            _originX = _modelCenter.X;
            _originY = _modelCenter.Y;
            _originZ = _modelCenter.Z;

            UpdateTextBoxValues();

            _sectionViewerHelper = new SectionViewerHelper(_lstGeomNodeViews, currentStage);

            _viewContext = viewContext;
            if (_viewContext != null)
            {
                _viewContext.PropertyChanged += OnViewContextPropertyChanged;
            }

            // Spin-edit limits are the model bounds shifted by GlobalOffset, so the boxes display
            // offset coordinates.
            XSpinEdit.MinValue = (decimal)(_modelMin.X + GlobalOffset.X);
            XSpinEdit.MaxValue = (decimal)(_modelMax.X + GlobalOffset.X);

            YSpinEdit.MinValue = (decimal)(_modelMin.Y + GlobalOffset.Y);
            YSpinEdit.MaxValue = (decimal)(_modelMax.Y + GlobalOffset.Y);

            ZSpinEdit.MinValue = (decimal)(_modelMin.Z + GlobalOffset.Z);
            ZSpinEdit.MaxValue = (decimal)(_modelMax.Z + GlobalOffset.Z);

            _isExportEnabled = isExportEnabled;
            // Export mode shows the export controls and hides the add-cut controls; otherwise it
            // is the reverse.
            if (_isExportEnabled)
            {
                ExportRelatedStackPanel.Visibility = Visibility.Visible;
                AddSectionCutStackPanel.Visibility = Visibility.Collapsed;
             }
            else
            {
                ExportRelatedStackPanel.Visibility = Visibility.Collapsed;
                AddSectionCutStackPanel.Visibility = Visibility.Visible;
            }

            if (_objectManipulator != null)
            {
                // Saves the manipulator's part properties before loading custom ones, so that
                // Detach can restore them.
                PlaneHelperCommands.SavePartProperties(_objectManipulator);

                PlaneHelperCommands.LoadCustomPartProperties(_vl, _objectManipulator);
                _objectManipulator.Enable(null, false);
                _objectManipulator.Visible = true;
                _objectManipulator.Position = Point3D.Origin;

                // Both handlers are removed in Detach.
                _objectManipulator.MouseDrag += OnObjectManipulatorDragged;
                _objectManipulator.MouseUp += OnFinishedObjectManipulatorDrag;
            }

            _originalPlane = new Plane(Point3D.Origin, Vector3D.AxisZ);

            GuidePlane = new GuidePlane(_originalPlane);
            GuidePlane.PlaneLocked = false;


            // A new cut rotates +Z onto -Y and then moves to the model centre, giving the same
            // vertical plane with normal -Y as the ZX preset.
            if(editNode == null)
            {
                var rot = new Transformation();
                rot.Rotation(new Vector3D(0, 0, 1), new Vector3D(0, -1, 0), Point3D.Origin);
                var trans = new Transformation();
                trans.Translation(_modelCenter.X, _modelCenter.Y, _modelCenter.Z);
                _objectManipulator.Transformation = trans * rot;
                CutName = "Section Cut";
                _isCutModeEdit = false;
            }
            else
            {
                // An edited cut rotates the world axes onto the stored plane axes and translates
                // to the stored origin, which reproduces the saved plane.
                var nodePlane = editNode.CutPlane.Plane;
                var rot = new Transformation();
                rot.Rotation(Vector3D.AxisX, Vector3D.AxisY, Vector3D.AxisZ, nodePlane.AxisX, nodePlane.AxisY, nodePlane.AxisZ);
                var trans = new Transformation();
                trans.Translation(nodePlane.Origin.X, nodePlane.Origin.Y, nodePlane.Origin.Z);
                _objectManipulator.Transformation = trans * rot;
                CutName = editNode.Name;
                _isCutModeEdit = true;
            }

            // Works on a clone so that _originalPlane stays at the origin with a +Z normal.
            var updatedPlane = _originalPlane.Clone() as Plane;
            updatedPlane.TransformBy(_objectManipulator.Transformation);

            GuidePlane.Update(updatedPlane);
            UpdatePlaneBottomLeftCorner(updatedPlane);

            UpdateSliderRangeAndLoc();
            UpdateSectionCutButtonText();
            _currentStage = currentStage;
            OpenExportedFile = true;

            // In add-cut mode the model geometry is hidden; it stays visible only when export is
            // enabled.
            SetGeometryNodesVisibility(_isExportEnabled);

            Closed += Detach;
        }


        /// <summary>
        /// Presets that place the plane through the model centre. XY keeps the +Z normal. YZ turns
        /// +Z to -Y and then rotates X onto Y, which takes -Y to +X, giving a +X normal. ZX turns
        /// +Z to -Y.
        /// </summary>
        private void PlaneButton_Click(object sender, RoutedEventArgs e)
        {
            Transformation trans = new Transformation();
            trans.Translation(_modelCenter.X, _modelCenter.Y, _modelCenter.Z);
            if (sender == XYPlaneButton)
            {
                _objectManipulator.Transformation = trans;
                last_selected_plane = PolylineTypeEnum.XY_PLANE;
            }
            else if (sender == YZPlaneButton)
            {
                var firstRot = new Transformation();
                firstRot.Rotation(new Vector3D(0, 0, 1), new Vector3D(0, -1, 0), Point3D.Origin);
                var secondRot = new Transformation();
                secondRot.Rotation(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), Point3D.Origin);
                _objectManipulator.Transformation = trans * secondRot * firstRot;
                last_selected_plane = PolylineTypeEnum.YZ_PLANE;
            }
            else if (sender == ZXPlaneButton)
            {
                var firstRot = new Transformation();
                firstRot.Rotation(new Vector3D(0, 0, 1), new Vector3D(0, -1, 0), Point3D.Origin);
                _objectManipulator.Transformation = trans * firstRot;
                last_selected_plane = PolylineTypeEnum.XZ_PLANE;
            }

            // The handler is detached while the new normal is written into PlanarDir, so the dip
            // values are not turned back into a different transformation, and then reattached.
            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
            UpdateGuidingPlaneAndPlaneDefValues(_objectManipulator.Transformation);
            PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;

            RefreshCurves();
            NotifyPropertyChanged("PlaneButton");
            UpdateSliderRangeAndLoc();
            _section_viewport_layout.ZoomFit();
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Becomes false when the last contour build reported invalid geometry.
        /// </summary>
        public bool ValidGeometry { get { return _validGeometry; } }

        /// <summary>
        /// Null until the first 2D update that runs with refresh enabled.
        /// </summary>
        public IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> GeometryNodeTo2DPaths
        {
            get { return _geometryNodeTo2DPaths; }
        }

        /// <summary>
        /// Flattens all per-view paths into a new list on each call; the list is empty before any
        /// section curves exist.
        /// </summary>
        public List<LinearPath> Curves
        {
            get {
                var curves = new List<LinearPath>();
                if (_geometryNodeToPathsDic != null)
                {
                    foreach (var geomViewToPaths in _geometryNodeToPathsDic)
                    {
                        curves.AddRange(geomViewToPaths.Value);
                    }
                }
                return curves;
            }
        }

        /// <summary>
        /// List of linear paths, where each linear path is point in plane with its associated arrow direction
        /// (i.e. cut point and cut direction)
        /// </summary>
        public List<Entity> Cuts
        {
            // Builds a new flat list each time; it is empty before UpdateSectionCuts has run.
            get
            {
                var cuts = new List<Entity>();
                if (_geometryNodeToCuts != null)
                {
                    foreach (var curve in _geometryNodeToCuts)
                    {
                        foreach (var cut in curve.Value)
                        {
                            cuts.Add(cut);
                        }
                    }
                }
                return cuts;
            }
        }

        public IDictionary<GeometryNodeView, List<Entity>> GeometryNodeToCuts
        {
            get { return _geometryNodeToCuts; }
        }

        public GuidePlane GuidePlane { get; set; }

        /// <summary>
        /// Copy of the guide plane moved back along its normal by 0.001 of the bounding-box
        /// diagonal, e.g. a diagonal of 100 moves it 0.1 behind the cut plane.
        /// </summary>
        public Plane DisplayPlane
        {
            get
            {
                var plane = (GuidePlane.Plane.Clone() as Plane);
                plane.Origin -= 0.001 * (_modelMin.DistanceTo(_modelMax)) * plane.AxisZ;
                return plane;
            }
        }

        public bool Added3DSectionCut
        {
            get
            { return _added3DSectionCut; }
            set
            { _added3DSectionCut = value; }
        }

        public string CutName
        {
            get {
                return _cutName;
            }
            set {
                if(_cutName != value)
                {
                    _cutName = value;
                    NotifyPropertyChanged("CutName");
                }
            }
        }

        public bool UpdateInRealtime { get; set; }

        /// <summary>
        /// Setting a new value rebuilds the plane from the origin and dip values through
        /// OnPlaneValuesChanged before the notification fires; the same applies to OriginY and
        /// OriginZ.
        /// </summary>
        public double OriginX
        {
            get
            {
                return _originX;
            }
            set
            {
                if (_originX != value)
                {
                    _originX = value;
                    OnPlaneValuesChanged();
                    NotifyPropertyChanged("OriginX");
                }
            }
        }

        public double OriginY
        {
            get
            {
                return _originY;
            }
            set
            {
                if (_originY != value)
                {
                    _originY = value;
                    OnPlaneValuesChanged();
                    NotifyPropertyChanged("OriginY");
                }
            }
        }

        public double OriginZ
        {
            get
            {
                return _originZ;
            }
            set
            {
                if (_originZ != value)
                {
                    _originZ = value;
                    OnPlaneValuesChanged();
                    NotifyPropertyChanged("OriginZ");
                }
            }
        }

        public Point2D PlaneBottomLeftCorner { get; set; }
        public PlanarDirection PlanarDir { get; set; }

		public bool OpenExportedFile {
            get { return _openExportedFile; }
            set {
                if(_openExportedFile != value)
                {
                    _openExportedFile = value;
                    NotifyPropertyChanged("OpenExportedFile");
                } 
            } 
        }

        public bool PickingPointsMode
        {
            get { return _pickingPointsMode; }
            set
            {
                if(_pickingPointsMode != value)
                {
                    _pickingPointsMode = value;
                    NotifyPropertyChanged("PickingPointsMode");
                }
            }
        }

        public Point3D FirstPoint
        {
            get { return _firstPoint; }
        }

        public Point3D SecondPoint
        {
            get { return _secondPoint; }
        }

        /// <summary>
        /// The setter moves the plane through OnSliderValueChanged; UpdateSliderRangeAndLoc writes
        /// the field directly to avoid this.
        /// </summary>
        public double CurVal
        {
            get
            {
                return _curVal;
            }
            set
            {
                if(_curVal != value)
                {
                    _curVal = value;
                    OnSliderValueChanged(value);
                    NotifyPropertyChanged("CurVal");
                  } 
            } 
        }

        public double MaxVal
        {
            get
            {
                return _maxVal;
            }
            set
            {
                if (_maxVal != value)
                {
                    _maxVal = value;
                    NotifyPropertyChanged("MaxVal");
                }
            }
        }

        public double TickFreq
        {
            get
            {
                return _tickFreq;
            }
            set
            {
                if (_tickFreq != value)
                {
                    _tickFreq = value;
                    NotifyPropertyChanged("TickFreq");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this notifies even when the text is unchanged.
        /// </summary>
        public string SectionCutButtonText { 
            get
            {
                return _sectionCutButtonText;
            }
            set
            { 
                _sectionCutButtonText = value;
                NotifyPropertyChanged("SectionCutButtonText"); 
            } 
        }

        /// <summary>
        /// When false, Update2DCurvesInViewport does nothing unless OneRefresh is set.
        /// </summary>
        public bool AutoRefresh 
        { 
            get => _autoRefresh;
            set { _autoRefresh = value; NotifyPropertyChanged("AutoRefresh"); }
        }

        public bool IsCutModeEdit => _isCutModeEdit;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Raises a named notification rather than a property change; listeners on PropertyChanged
        /// treat names such as this as signals.
        /// </summary>
        public void UpdatePreviews()
        {
            NotifyPropertyChanged("UpdatePreview");
        }

        /// <summary>
        /// Updates 3D geometries of section curves
        /// </summary>
        public void UpdateSectionCurves()
        {
            if (_geometryNodeToPathsDic == null)
            {
                _geometryNodeToPathsDic = new Dictionary<GeometryNodeView, IList<LinearPath>>();
            }
            SetGeometryNodesVisibility(true);
            SectionViewerHelper.Rebuild3DSectionCurves(_lstGeomNodeViews, _objectManipulator.Transformation, ref _geometryNodeToPathsDic, true, false);
            SetGeometryNodesVisibility(_isExportEnabled);
        }

        /// <summary>
        /// Updates 2D curves in new viewport
        /// </summary>
        public void Update2DCurvesInViewport()
        {
            if (AutoRefresh || OneRefresh) //either auto refresh switch is on or manual one refresh
            {
                // Builds the 3D paths on demand when this runs before any UpdateSectionCurves.
                if (_geometryNodeToPathsDic == null)
                {
                    UpdateSectionCurves();
                }

                var paths2D = SectionViewerHelper.CreateNewLstPathsFrom3DToXYPlane(_geometryNodeToPathsDic, _objectManipulator.Transformation, _currentStage, false);

                SectionViewerHelper.Create2DContoursFrom3DPaths(_geometryNodeToPathsDic, _objectManipulator.Transformation, out _geometryNodeViewTo2DPaths, out _validGeometry, false);

                _geometryNodeTo2DPaths = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
                foreach (var geomViewToPaths in _geometryNodeViewTo2DPaths)
                {
                    _geometryNodeTo2DPaths.Add(geomViewToPaths.Key.GeometryNode, geomViewToPaths.Value);
                }


                SectionViewerHelper.UpdateSectionCurvesIn2DViewport(
                    SectionViewerHelper.CreateMeshFromContours(_geometryNodeViewTo2DPaths, _currentStage), paths2D, _section_viewport_layout, true);
            }
        }

        /// <summary>
        /// Uses widget to cut 3D geometries
        /// </summary>
        public void UpdateSectionCuts()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Restart();
            SectionViewerHelper.DoSectionCuts(_lstGeomNodeViews, GuidePlane, _currentStage, out _geometryNodeToCuts);
            Console.WriteLine("split time: " + stopWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// 3D curves come first because the 2D step reads them; the cuts read GuidePlane, which
        /// callers update beforehand.
        /// </summary>
        public void RefreshCurves()
        {
            UpdateSectionCurves();
            Update2DCurvesInViewport();
            UpdateSectionCuts();

            _section_viewport_layout.ZoomFit();
        }

        public void SetGeometryNodesVisibility(bool visible)
        {
            foreach (var geomView in _lstGeomNodeViews)
            {
                geomView.IsExplicitlyVisible = visible;
            }
        }

        /// <summary>
        /// Handles the two clicks of point picking. A null hit is ignored. The first click stores a
        /// copy; the second builds the plane through both points, turns picking mode off and clears
        /// both points.
        /// </summary>
        public void UpdateHitPoint(Point3D hitpoint)
        {
            if (_pickingPointsMode && hitpoint != null)
            {
                if (_firstPoint == null)
                {
                    _firstPoint = new Point3D(hitpoint.X, hitpoint.Y, hitpoint.Z); //Create copy, in case hitpoint changes
                    NotifyPropertyChanged("UpdateHitPoint");
                }
                else
                {
                    _secondPoint = new Point3D(hitpoint.X, hitpoint.Y, hitpoint.Z); //create copy, as in above
                    // _firstPoint is cleared before the plane update, so a later click starts a
                    // new pair.
                    var temppoint = _firstPoint.Clone() as Point3D; _firstPoint = null; //Clean up first point before it is used to update plane
                    UpdatePlaneWithTwoPointsOnXY(temppoint, _secondPoint);
                    PickingPointsMode = false;
                    _secondPoint = null; //Clean up second point after done
                }
            }
        }
        
        /// <summary>
        /// Only signals between the first and second click, when a line preview has a start point.
        /// </summary>
        public void UpdateLinePreview()
        {
            if(_pickingPointsMode && _firstPoint != null)
            {
                NotifyPropertyChanged("UpdateLinePreview");
            }
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Runs on Closed: restores the saved part properties, unhooks the manipulator and
        /// PlanarDir handlers, then hides and cancels the manipulator.
        /// </summary>
        private void Detach(object sender, EventArgs args)
        {
            if (_objectManipulator != null)
            {
                PlaneHelperCommands.RestorePartProperties(_vl, _objectManipulator);

                _objectManipulator.MouseDrag -= OnObjectManipulatorDragged;
                _objectManipulator.MouseUp -= OnFinishedObjectManipulatorDrag;
                _objectManipulator.Visible = false;
                _objectManipulator.Cancel();
            }

            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
        }

        private void UpdateTextBoxValues()
        {
            NotifyPropertyChanged("OriginX");
            NotifyPropertyChanged("OriginY");
            NotifyPropertyChanged("OriginZ");
        }

        /// <summary>
        /// The slider range is the spread of the eight box corners' projections onto the plane
        /// normal, measured from the plane origin.
        /// </summary>
        private void UpdateSliderRangeAndLoc()
        {
            var minX = _modelMin.X;
            var minY = _modelMin.Y;
            var minZ = _modelMin.Z;
            var maxX = _modelMax.X;
            var maxY = _modelMax.Y;
            var maxZ = _modelMax.Z;

            Point3D[] boxArray = new Point3D[]
            {
                _modelMin,
                new Point3D(maxX, minY, minZ),
                new Point3D(maxX, maxY, minZ),
                new Point3D(minX, maxY, minZ),
                new Point3D(minX, minY, maxZ),
                new Point3D(maxX, minY, maxZ),
                _modelMax,
                new Point3D(minX, maxY, maxZ)
            };

            //Iterate through all the points and find which is furthest along the axis. Set slider start pt and end pt at those locations
            Vector3D vec = null;

            var axis = GuidePlane.Plane.AxisZ;
            var plane_origin = GuidePlane.Plane.Origin;

            double minDot = double.MaxValue;
            double maxDot = double.MinValue;

            // Strict comparisons keep the first corner found when several corners tie.
            for (int i = 0; i < boxArray.Length; i++)
            {
                vec = new Vector3D(plane_origin, boxArray[i]);
                var dot = Vector3D.Dot(axis, vec);
                if (dot < minDot)
                {
                    minDot = dot;
                    _sliderStartPt = boxArray[i];
                }
                if (dot > maxDot)
                {
                    maxDot = dot;
                    _sliderEndPt = boxArray[i];
                }
            }
            _maxVal = maxDot - minDot;
            // The backing fields are set directly so the CurVal setter does not call
            // OnSliderValueChanged and move the plane. CurVal is the distance from the rearmost
            // box corner to the plane origin along the normal, taken from the far end for the ZX
            // preset. For example, corner projections
            // from -30 to 70 give MaxVal 100 and CurVal 30.
            _curVal = (last_selected_plane == PolylineTypeEnum.XZ_PLANE) ? (_maxVal + minDot) : -minDot;
            NotifyPropertyChanged("CurVal");
            NotifyPropertyChanged("MaxVal");

            // Gives 20 tick intervals over the full range, e.g. MaxVal 100 gives ticks every 5.
            TickFreq = MaxVal / 20d;
        }

        /// <summary>
        /// Writes the origin fields directly so their setters do not rebuild the plane. Callers
        /// detach the PlanarDir handler around this call, because the method assigns
        /// PlanarDir.NormalDirection.
        /// </summary>
        private void UpdateGuidingPlaneAndPlaneDefValues(Transformation transformation)
        {
            if (GuidePlane != null)
            {
                var plane = _originalPlane.Clone() as Plane;
                plane.TransformBy(transformation);
                GuidePlane.Update(plane);
                _originX = plane.Origin.X;
                _originY = plane.Origin.Y;
                _originZ = plane.Origin.Z;
                PlanarDir.NormalDirection = plane.AxisZ;

                UpdateTextBoxValues();
                UpdatePlaneBottomLeftCorner(plane);
            }
        }

        /// <summary>
        /// Axis-aligned normals use the model minimum in the two in-plane axes: +X uses
        /// (minY,minZ), -Y uses (minX,minZ) and -Z uses (minX,minY). Equals is an exact comparison,
        /// so a slightly tilted normal falls through to the general computation.
        /// </summary>
        private void UpdatePlaneBottomLeftCorner(Plane plane)
        {
            var planeNormalVector = plane.AxisZ.Clone() as Vector3D;
            Vector3D yzVector = new Vector3D(0, -1, 0);
            Vector3D xzVector = new Vector3D(0, 0, -1);

            planeNormalVector.Normalize();
            if (planeNormalVector.Equals(Vector3D.AxisX))
            {
                PlaneBottomLeftCorner = new Point2D(_modelMin.Y, _modelMin.Z);
            }
            else if (planeNormalVector.Equals(yzVector))
            {
                PlaneBottomLeftCorner = new Point2D(_modelMin.X, _modelMin.Z);
            }
            else if(planeNormalVector.Equals(xzVector))
            {
                PlaneBottomLeftCorner = new Point2D(_modelMin.X, _modelMin.Y);
            }
            else
            {
                PlaneBottomLeftCorner = GetPlaneCenterFromOriginIn2D(plane.AxisX, plane.AxisY, plane.AxisZ, plane.Origin);
            }
        }

        /// <summary>
        /// Builds a vertical plane containing the picked line. The angle is atan(dy/dx) in degrees
        /// minus 90, and dx of 0 gives 0. For a line from (0,0) to (10,10), the angle is 45-90 =
        /// -45. The +Z normal is turned to +X and then by -45 about Z to (0.707,-0.707), which is
        /// perpendicular to the line's (1,1) direction. Because atan ignores the quadrant, swapping
        /// the two points gives the same orientation.
        /// </summary>
        private void UpdatePlaneWithTwoPointsOnXY(Point3D firstPoint, Point3D secondPoint)
        {
            Transformation planeTransf = new Transformation();
            Point3D vec = secondPoint-firstPoint;
            double angle = 0.0;
            if (vec.X == 0)
            {
                angle = 0;
            }
            else
            {
                angle = Math.Atan(vec.Y / vec.X) * 180 / Math.PI-90;
            }
            Point3D newOrigin = firstPoint;
            // The third point directly below the first makes this plane vertical through both
            // picked points.
            Plane planeOfAngle = new Plane(firstPoint, secondPoint, new Point3D(firstPoint.X, firstPoint.Y, firstPoint.Z - 1));
            var planePoly = Geometer.getPlanePolygon(_modelMin, _modelMax, planeOfAngle, 1);
            if (planePoly != null)
            {
                // The plane is centred on the average vertex of its clipped polygon inside the
                // model box; if there is no polygon, the first picked point is used.
                newOrigin = planePoly.Vertices.Aggregate((total, next) => total + next) / planePoly.Vertices.Count();
            }
            planeTransf.Translation(newOrigin.X, newOrigin.Y, newOrigin.Z);
            Transformation angleTransf = new Transformation();
            angleTransf.Rotation(angle * Math.PI / 180, Vector3D.AxisZ); //Rotates around Z, moves points from XY to line angle
            Transformation normalTransf = new Transformation();
            normalTransf.Rotation(Math.PI / 2, Vector3D.AxisY); //Rotates normal to point in Z
            Transformation rectTransf = new Transformation();
            rectTransf.Rotation(Math.PI / 2, Vector3D.AxisZ); //Rotates rectangle 90deg so it is perpendicular to line
            _objectManipulator.Transformation = planeTransf*angleTransf*normalTransf*rectTransf;
            UpdateGuidingPlaneAndPlaneDefValues(_objectManipulator.Transformation);
            RefreshCurves();
            NotifyPropertyChanged("UpdatePlaneWithTwoPoints");
            UpdateSliderRangeAndLoc();
        }

        private void UpdateSectionCutButtonText()
        {
            if (_isCutModeEdit)
            {
                SectionCutButtonText = "Update Section Cut";
            }
            else
            {
                SectionCutButtonText = "Add Section Cut";
            }
        }
        #endregion Private Methods

        #region Event Handlers
        public event EventHandler ExportButtonClickedEvent;

        /// <summary>
        /// Notifies subscribers first and then calls Okay.
        /// </summary>
        private void ExportButtonClicked(object sender, RoutedEventArgs e)
        {
            if (ExportButtonClickedEvent != null)
            {
                ExportButtonClickedEvent(sender, new EventArgs());
            }

            Okay();
		}


        public event EventHandler AddCutToViewportButtonClickedEvent;

        /// <summary>
        /// Carries the view context and the manipulator's current transformation to the add-cut
        /// handler.
        /// </summary>
        public class AddCutToViewportButtonEventArgs : EventArgs
        {
            public CADProjectViewContext viewContext;
            public Transformation transform;

            public AddCutToViewportButtonEventArgs(CADProjectViewContext v, Transformation t)
            {
                viewContext = v;
                transform = t;
            }
        }

        private void AddCutToViewportButtonClicked(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when ValidateParameters rejects the current inputs.
            if (!ValidateParameters())
            {
                return;
            }

            if (AddCutToViewportButtonClickedEvent != null)
            {
                var eventArg = new AddCutToViewportButtonEventArgs(_viewContext, _objectManipulator.Transformation);
                AddCutToViewportButtonClickedEvent(this, eventArg);
            }
        }


        /// <summary>
        /// The sender must be a CADProjectViewContext. Only left clicks in viewport index 0 feed a
        /// hit point into picking.
        /// </summary>
        public void OnMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var context = sender as CADProjectViewContext;
            ICAD3DProject project = context.CADProject;
            LORRAVIAViewportLayout View = context.ViewportLayout;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (View.ActiveViewportIndex == 0)
                {
                    Point3D hitpoint = project.GeomGraph.GeometryDisplayControl.HitPoint;
                    UpdateHitPoint(hitpoint);
                }
            }
        }

        public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var context = sender as CADProjectViewContext;
            LORRAVIAViewportLayout View = context.ViewportLayout;

            if (View.ActiveViewportIndex == 0){
                UpdateLinePreview();
            }
        }

        /// <summary>
        /// Clamps the translation column of the dragged transformation to the model box per axis,
        /// e.g. X dragged to 12 with bounds 0..10 becomes 10. The curves are not rebuilt until the
        /// drag ends.
        /// </summary>
        private void OnObjectManipulatorDragged(Object sender, ObjectManipulator.ObjectManipulatorEventArgs args)
        {
            var trans = _objectManipulator.Transformation;
            _manipDragged = true;

            trans[0, 3] = Geometry2DHelper.Clamp(trans[0, 3], _modelMin.X, _modelMax.X);
            trans[1, 3] = Geometry2DHelper.Clamp(trans[1, 3], _modelMin.Y, _modelMax.Y);
            trans[2, 3] = Geometry2DHelper.Clamp(trans[2, 3], _modelMin.Z, _modelMax.Z);

            //To avoid circular updates
            PlanarDir.CleanUpEventHandlers(this);

            UpdateGuidingPlaneAndPlaneDefValues(trans);
            NotifyPropertyChanged("ObjectManipulatorDrag");
        }

        private void OnFinishedObjectManipulatorDrag(Object sender, ObjectManipulator.ObjectManipulatorEventArgs args)
        {
            if (!_manipDragged) { return; }
            // Only translation and plane moves rebuild the curves and the slider range on release.
            if(args.ActionMode == ObjectManipulator.actionType.TranslationPlane ||
               args.ActionMode == ObjectManipulator.actionType.RotationPlane ||
               args.ActionMode == ObjectManipulator.actionType.Translation)
            {
                PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
                RefreshCurves();
                NotifyPropertyChanged("FinishObjectManipulatorDrag");
                UpdateSliderRangeAndLoc();
            }
            _manipDragged = false;
        }

        /// <summary>
        /// Composes the plane from the origin fields and dip values, applied right to left. For dip
        /// 90 and dip direction 180: the Z turn keeps +Z, the 90° Y turn gives +X, the 90° Z turn
        /// gives +Y, and the -180° Z turn gives -Y, which matches the default cut. Dip 0 leaves the
        /// normal at +Z whatever the dip direction.
        /// </summary>
        private void OnPlaneValuesChanged()
        {
            var firsttrans = new Transformation();
            firsttrans.Translation(_originX, _originY, _originZ);

            var firstrot = new Transformation();
            firstrot.Rotation(Math.PI / 2, Vector3D.AxisZ);

            var secondrot = new Transformation();
            secondrot.Rotation(-PlanarDir.DipDirection * Math.PI / 180, Vector3D.AxisZ);

            var thirdrot = new Transformation();
            thirdrot.Rotation(PlanarDir.Dip * Math.PI / 180, Vector3D.AxisY);

            var fourthrot = new Transformation();
            fourthrot.Rotation(Math.PI / 2, Vector3D.AxisZ);

            _objectManipulator.Transformation = firsttrans * secondrot * firstrot * thirdrot * fourthrot;

            if (GuidePlane != null)
            {
                var plane = _originalPlane.Clone() as Plane;
                plane.TransformBy(_objectManipulator.Transformation);
                GuidePlane.Update(plane);
            }

            RefreshCurves();
            NotifyPropertyChanged("PlaneDefinition");
            UpdateSliderRangeAndLoc();
            _section_viewport_layout.ZoomFit();
        }

        private void OnPlanarDirectionChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            OnPlaneValuesChanged();
        }

        /// <summary>
        /// Puts the origin at the rearmost corner and moves it along the local normal by the slider
        /// value, then clamps it to the box. For the ZX preset the value is mirrored, e.g. MaxVal
        /// 100 and slider 30 move 70. The PlanarDir handler stays detached until the slider's
        /// mouse-up or key-up.
        /// </summary>
        private void OnSliderValueChanged(double value)
        {
            var trans = _objectManipulator.Transformation;
            trans[0, 3] = _sliderStartPt.X; trans[1, 3] = _sliderStartPt.Y; trans[2, 3] = _sliderStartPt.Z;
            var slidertrans = new Transformation();
            if (last_selected_plane == PolylineTypeEnum.XZ_PLANE)
            {
                value = (MaxVal - value);
            }
            slidertrans.Translation(0, 0, value);
            trans *= slidertrans;

            trans[0, 3] = Geometry2DHelper.Clamp(trans[0, 3], _modelMin.X, _modelMax.X);
            trans[1, 3] = Geometry2DHelper.Clamp(trans[1, 3], _modelMin.Y, _modelMax.Y);
            trans[2, 3] = Geometry2DHelper.Clamp(trans[2, 3], _modelMin.Z, _modelMax.Z);

            _objectManipulator.Transformation = trans;

            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
            UpdateGuidingPlaneAndPlaneDefValues(trans);

            NotifyPropertyChanged("SliderValueChanged");
        }

        /// <summary>
        /// Curves are rebuilt once, on release, rather than on each value change.
        /// </summary>
        private void OnSliderMouseUp(object sender, MouseButtonEventArgs args)
        {
            //Re-enable planar direction property changed
            PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;

            RefreshCurves();
            NotifyPropertyChanged("SliderMouseUp");
        }

        private void OnSliderKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            // Only the arrow keys that move the slider trigger the deferred refresh.
            if (args.Key == Key.Left || args.Key == Key.Right)
            {
                //Re-enable planar direction property changed
                PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
                RefreshCurves();
                NotifyPropertyChanged("SliderKeyUp");
            }
        }

        /// <summary>
        /// Gets the distance from origin to the center of the plane in local space
        /// </summary>
        private Point2D GetPlaneCenterFromOriginIn2D(Vector3D xAxis, Vector3D yAxis, Vector3D zAxis, Point3D origin)
        {
            // Plane-to-world matrix with the axes as columns; its inverse maps the world origin
            // into plane coordinates, and the negated X and Y of that point are returned.
            var transformationMatrix = new double[,]
            {
                {xAxis.X, yAxis.X, zAxis.X, origin.X},
                {xAxis.Y, yAxis.Y, zAxis.Y, origin.Y},
                {xAxis.Z, yAxis.Z, zAxis.Z, origin.Z},
                {0, 0, 0, 1}
            };

            var relativePos = new double[4] { 0, 0, 0, 1 }; // Origin
            try
            {
                var newPos = Matrix.Multiply4x(Matrix.Inverse4(transformationMatrix), relativePos);
                return new Point2D(-newPos[0], -newPos[1]);
            }
            catch (Exception)
            {
                // When the matrix cannot be inverted, (0,0) is returned.
                return new Point2D(0, 0);
            }
        }

        /// <summary>
        /// Forces a single 2D update even when AutoRefresh is off, then clears the flag.
        /// </summary>
        private void refreshButtonHandler(object sender, EventArgs e)
        {
            OneRefresh = true;
            Update2DCurvesInViewport();
            OneRefresh = false;
        }

        public void OnViewContextPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change in the selected slide section cut updates the button text.
            if(args.PropertyName == "CurrentSelectedSlideSectionCutUID")
            {
                UpdateSectionCutButtonText();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The WinForms viewport host is cleaned up before the base close logic runs.
            DialogUtilities.CleanupWinformsViewport(ref PlanerSectionWFH, _section_viewport_layout);

            base.OnClosed(e);
        }

        #endregion
    }
}
