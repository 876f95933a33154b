using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows.Controls;
using LORRAVIA.StageFactors;
using System.Windows.Forms;
using LORRAVIA.ViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for AssignMaterialsCuttingPlaneWindow.xaml
    /// </summary>
    public partial class AssignMaterialsCuttingPlaneWindow : ModelessWindow
    {
        /// <summary>
        /// Apply property event args.
        /// </summary>
        public class ApplyPropertyEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the stages.
            /// </summary>
            /// <value>The stages.</value>
            public IList<Stage> Stages;

            /// <summary>
            /// Gets or sets the node prop.
            /// </summary>
            /// <value>The node prop.</value>
            public Tuple<GeometryNode, PropertyData> NodeProp;

            /// <summary>
            /// Initializes a new instance of the <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow.ApplyPropertyEventArgs"/> class.
            /// </summary>
            /// <param name="stages">Stages.</param>
            /// <param name="nodeProp">Node prop.</param>
            public ApplyPropertyEventArgs(IList<Stage> stages, Tuple<GeometryNode, PropertyData> nodeProp)
            {
                Stages = stages;
                NodeProp = nodeProp;
            }
        }

        private System.Windows.Controls.ToolTip _tooltip;
        private const double TOLERANCE_FACTOR = 0.0001;

        /// <summary>
        /// The _stages.
        /// </summary>
        protected IList<Stage> _stages;

        /// <summary>
        /// The _valid geometry.
        /// </summary>
        protected bool _validGeometry;

        /// <summary>
        /// The _section_viewport_layout.
        /// </summary>
        private Render.GeneralViewportLayout _section_viewport_layout;

        /// <summary>
        /// The _section_viewport.
        /// </summary>
        private Render.Viewport3D _section_viewport;

        /// <summary>
        /// The geometry nodes currently sectioned.
        /// </summary>
        protected List<GeometryNodeView> _lstGeometryNodes;

        /// <summary>
        /// The original geometry nodes.
        /// </summary>
        protected List<GeometryNodeView> _lstOriginalGeometryNodes;

        /// <summary>
        /// The anisotropic and weak layer geometry nodes.
        /// </summary>
        protected List<GeometryNodeView> _lstAnisoWeakGeometryNodes;

        /// <summary>s
        /// Gets the curves.
        /// </summary>
        /// <value>The curves.</value>
        public List<LinearPath> Curves
        {
            get
            {
                // Collects the section curves of every node into one flat list. Before any section
                // has been computed the dictionary is null, and an empty list is returned.
                List<LinearPath> selectedCurves = new List<LinearPath>(_geometryNodeToPathsDic?.Count ?? 0);
                // gather the section curves of all nodes
                if (_geometryNodeToPathsDic != null)
                {
                    foreach (KeyValuePair<GeometryNodeView, IList<LinearPath>> pair in _geometryNodeToPathsDic)
                    {
                        selectedCurves.AddRange(pair.Value);
                    }
                }
                return selectedCurves;
            }
        }

        /// <summary>
        /// Gets or sets the guide plane.
        /// </summary>
        /// <value>The guide plane.</value>
        public GuidePlane GuidePlane { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow"/> update real time.
        /// </summary>
        /// <value><c>true</c> if update in real time; otherwise, <c>false</c>.</value>
        public bool UpdateInRealtime { get; set; }

        /// <summary>
        /// Gets or sets the origin x.
        /// </summary>
        /// <value>The origin x.</value>
        public double OriginX
        {
            get
            {
                return _originX;
            }
            set
            {
                // The equality check stops a binding write-back with an unchanged value from
                // rebuilding the plane and its sections again.
                if (_originX != value)
                {
                    _originX = value;
                    OnPlaneValuesChanged();
                    NotifyPropertyChanged("OriginX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the origin y.
        /// </summary>
        /// <value>The origin y.</value>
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

        /// <summary>
        /// Gets or sets the origin z.
        /// </summary>
        /// <value>The origin z.</value>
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

        /// <summary>
        /// The _origin x.
        /// </summary>
        private double _originX;

        /// <summary>
        /// The _origin y.
        /// </summary>
        private double _originY;

        /// <summary>
        /// The _origin z.
        /// </summary>
        private double _originZ;

        /// <summary>
        /// Gets or sets the planar dir.
        /// </summary>
        /// <value>The planar dir.</value>
        public PlanarDirection PlanarDir { get; set; }

        /// <summary>
        /// Raised when the material properties button is clicked.
        /// </summary>
        public event EventHandler MaterialPropertiesButtonClickedEvent;

        /// <summary>
        /// Applied a property
        /// </summary>
        public event EventHandler<ApplyPropertyEventArgs> PropertyApplied;

        /// <summary>
        /// The _material properties list.
        /// </summary>
        private ObservableCollection<PropertyData> _materialPropertiesList;

        /// <summary>
        /// The _used mat list.
        /// </summary>
        private ObservableCollection<PropertyData> _usedMatList;

        /// <summary>
        /// Gets the material properties list.
        /// </summary>
        /// <value>The material properties list.</value>
        public ObservableCollection<PropertyData> MaterialPropertiesList
        {
            get { return _materialPropertiesList; }
        }

        /// <summary>
        /// Gets the used mat list.
        /// </summary>
        /// <value>The used mat list.</value>
        public ObservableCollection<PropertyData> UsedMatList
        {
            get { return _usedMatList; }
        }

        /// <summary>
        /// The _show used mats in model.
        /// </summary>
        private bool _showUsedMatsInModel;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow"/> show used mats in model.
        /// </summary>
        /// <value><c>true</c> if show used mats in model; otherwise, <c>false</c>.</value>
        public bool ShowUsedMatsInModel
        {
            get
            {
                return _showUsedMatsInModel;
            }
            set
            {
                if (_showUsedMatsInModel != value)
                {
                    _showUsedMatsInModel = value;
                    // Swapping the ItemsSource keeps the selection list in step with the checkbox.
                    // Both collections stay alive for the life of the window.
                    if (_showUsedMatsInModel)
                    {
                        MaterialListBox.ItemsSource = UsedMatList;
                    }
                    else
                    {
                        MaterialListBox.ItemsSource = MaterialPropertiesList;
                    }
                    NotifyPropertyChanged("ShowUsedMatsInModel");
                }
            }
        }

        private bool _showAnisoAndWeakLayers;

        /// <summary>
        /// Gets or sets a value indicating whether the anisotropic and weak layers are sectioned too.
        /// </summary>
        public bool ShowAnisoAndWeakLayers
        {
            get { return _showAnisoAndWeakLayers; }
            set
            {
                if(_showAnisoAndWeakLayers != value)
                {
                    _showAnisoAndWeakLayers = value;

                    // Concat builds a new list, so _lstOriginalGeometryNodes is never changed and
                    // can be restored as the sole source when the box is cleared.
                    if(_showAnisoAndWeakLayers)
                    {
                        _lstGeometryNodes = _lstOriginalGeometryNodes.Concat(_lstAnisoWeakGeometryNodes).ToList();
                    }
                    else
                    {
                        _lstGeometryNodes = _lstOriginalGeometryNodes;
                    }
                    
                    NotifyPropertyChanged("ShowAnisoAndWeakLayers");

                    // The set of sectioned nodes has changed, so both the 3D section curves and
                    // the 2D contours are rebuilt.
                    RefreshCurves();
                };
            }
        }

        /// <summary>
        /// Gets or sets the sub undo redo manager.
        /// </summary>
        /// <value>The sub undo redo manager.</value>
        public SubUndoRedoManager SubUndoRedoManager { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow"/> can undo.
        /// </summary>
        /// <value><c>true</c> if can undo; otherwise, <c>false</c>.</value>
        public bool CanUndo
        {
            // The manager is only created by the full constructor. Until then, undo and redo
            // report false instead of throwing.
            get { return this.SubUndoRedoManager != null && this.SubUndoRedoManager.CanUndo(); }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow"/> can redo.
        /// </summary>
        /// <value><c>true</c> if can redo; otherwise, <c>false</c>.</value>
        public bool CanRedo
        {
            get { return this.SubUndoRedoManager != null && this.SubUndoRedoManager.CanRedo(); }
        }

        /// <summary>
        /// The _cur value.
        /// </summary>
        private double _curVal;

        /// <summary>
        /// The _max value.
        /// </summary>
        private double _maxVal;

        /// <summary>
        /// The _tickfreq.
        /// </summary>
        private double _tickFreq;

        private PolylineTypeEnum last_selected_plane = PolylineTypeEnum.XZ_PLANE;

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>The current value.</value>
        public double CurVal
        {
            get
            {
                return _curVal;
            }
            set
            {
                // The slider writes through this setter, so each change of value moves the plane
                // right away. UpdateSliderRangeAndLoc writes _curVal directly so that moving the
                // range does not move the plane.
                if (_curVal != value)
                {
                    _curVal = value;
                    OnSliderValueChanged(value);
                    NotifyPropertyChanged("CurVal");
                }
            }
        }

        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>The max value.</value>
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

        /// <summary>
        /// Gets or sets the tick freq.
        /// </summary>
        /// <value>The tick freq.</value>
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
        /// Initializes a new instance of the <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow"/> class.
        /// </summary>
        /// <param name="parent">Parent.</param>
        protected AssignMaterialsCuttingPlaneWindow(Window parent) : base(parent, true)
        {
            UpdateInRealtime = false;
            _materialPropertiesList = new ObservableCollection<PropertyData>();
            _usedMatList = new ObservableCollection<PropertyData>();
            _showUsedMatsInModel = false;
            _showAnisoAndWeakLayers = false;

            // Dip 90 with dip direction 180 gives a vertical plane. This matches the default XZ
            // orientation set up in the full constructor.
            PlanarDir = new PlanarDirection();
            PlanarDir.DirectionType = PlanarDirectionType.DIP_DIRECTION_AND_DIP;
            PlanarDir.Dip = 90.0;
            PlanarDir.DipDirection = 180.0;
            // This subscription is taken off and put back around programmatic updates of
            // PlanarDir. Writing NormalDirection from the manipulator would otherwise re-enter
            // OnPlaneValuesChanged and rebuild the plane from dip values while a drag is still in
            // progress.
            PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;

            // the data context ensures that bindings within the xaml uses the current
            // instance of this class
            DataContext = this;

            // initialize the xaml file for this dialog box
            InitializeComponent();

            _section_viewport_layout = new Render.GeneralViewportLayout();
            // The section is always drawn in the XY plane of this viewport. Clicks are mapped back
            // with ScreenToPlane on Plane.XY, so it must stay orthographic and non-rotatable.
            _section_viewport = _section_viewport_layout.add_viewport3d().as_nonrotatable_orthographic();
            _section_viewport.face_xy_plane();
            _section_viewport.set_toolbar(Render.ButtonType.Pan | Render.ButtonType.Zoom | Render.ButtonType.ZoomFit | Render.ButtonType.ZoomWindow);
            _section_viewport_layout.MouseDown += OnMouseButtonClickedInViewport;
            _section_viewport_layout.MouseMove += OnMouseMovedInViewport;

            planar_section_winforms_host.Child = _section_viewport_layout;

            // Load the assign material cursor
            Uri resourceLocater = new Uri("pack://application:,,,/ScientificComputing;component/Icons/rfc_assign_material.cur");
            // GetResourceStream returns null when the resource is missing, which would fail here
            // at construction time.
            _assignMatCursor = new System.Windows.Forms.Cursor(System.Windows.Application.GetResourceStream(resourceLocater).Stream);

            _tooltip = new System.Windows.Controls.ToolTip();
            _tooltip.Content = "";
            _tooltip.IsOpen = false;
            ToolTip = _tooltip;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:RFC.AssignMaterialsCuttingPlaneWindow"/> class.
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="project">Project.</param>
        /// <param name="workspaceContext">Workspace context.</param>
        /// <param name="modelMin">Model minimum.</param>
        /// <param name="modelMax">Model maximum.</param>
        /// <param name="lstMaterialData">Lst material data.</param>
        /// <param name="lstGeometryNodes">Lst geometry nodes.</param>
        /// <param name="lstAnisoWeakNodes">Lst anisotropic and weak layer nodes.</param>
        /// <param name="viewportLayout">Viewport layout.</param>
        /// <param name="stages">Stages.</param>
        public AssignMaterialsCuttingPlaneWindow(Window parent, Project project, Workspace workspaceContext, Point3D modelMin, Point3D modelMax, List<PropertyData> lstMaterialData, List<GeometryNodeView> lstGeometryNodes, List<GeometryNodeView> lstAnisoWeakNodes, Render.BaseViewportLayout viewportLayout, IList<Stage> stages) : this(parent)
        {
            _project = project;
            SubUndoRedoManager = new SubUndoRedoManager(_project.UndoRedoManager);
            SubUndoRedoManager.PropertyChanged += OnUndoRedoStackChanged;

            // copy into the window itself
            _workspaceContext = workspaceContext;
            this._lstGeometryNodes = lstGeometryNodes;
            _lstOriginalGeometryNodes = lstGeometryNodes;
            _lstAnisoWeakGeometryNodes = lstAnisoWeakNodes;
            this._vl = viewportLayout;
            this._objectManipulator = _vl?.ObjectManipulator;

            this._modelMin = modelMin;
            this._modelMax = modelMax;
            // The centre is rounded to 2 decimals so the spin edits start on a readable value, for
            // example a centre X of 10.456 becomes 10.46.
            this._modelCenter = (modelMin + modelMax) / 2.0;
            _modelCenter.X = Math.Round(_modelCenter.X, 2);
            _modelCenter.Y = Math.Round(_modelCenter.Y, 2);
            _modelCenter.Z = Math.Round(_modelCenter.Z, 2);;

            // The backing fields are written instead of the properties. The setters would call
            // OnPlaneValuesChanged before the manipulator and GuidePlane exist.
            _originX = _modelCenter.X;
            _originY = _modelCenter.Y;
            _originZ = _modelCenter.Z;

            UpdateTextBoxValues();

            // The spin edits are limited to the model bounding box, the same box that dragging the
            // manipulator is clamped to.
            XSpinEdit.MinValue = (decimal)_modelMin.X;
            XSpinEdit.MaxValue = (decimal)_modelMax.X;
            YSpinEdit.MinValue = (decimal)_modelMin.Y;
            YSpinEdit.MaxValue = (decimal)_modelMax.Y;
            ZSpinEdit.MinValue = (decimal)_modelMin.Z;
            ZSpinEdit.MaxValue = (decimal)_modelMax.Z;
            
            // Set up fancy pants object operators thing
            if(_objectManipulator != null)
            {
                // The manipulator's current part properties are saved here and restored in Detach,
                // so the shared 3D viewport gets back its own settings when the window closes.
                PlaneHelperCommands.SavePartProperties(_objectManipulator);
                PlaneHelperCommands.LoadCustomPartProperties(_vl, _objectManipulator);
                _objectManipulator.Enable(null, false);
                _objectManipulator.Visible = true;
                _objectManipulator.Position = Point3D.Origin;
                _objectManipulator.MouseDrag += OnObjectManipulatorDragged;
                _objectManipulator.MouseUp += OnFinishedObjectManipulatorDrag;
            }

            // Original plane has origin set at 0,0,0 and normal set as 0,0,1
            _originalPlane = new Plane(new Point3D(0.0, 0.0, 0.0), new Vector3D(0.0, 0.0, 1.0));
            GuidePlane = new GuidePlane(_originalPlane);
            GuidePlane.PlaneLocked = false;
            
            // Rotate the plane by default
            Transformation orientation = new Transformation();
            // This rotation maps local Z onto -Y, so the cutting plane starts as the XZ plane
            // through the model centre. That matches the initial value of last_selected_plane.
            orientation.Rotation(new Vector3D(0.0, 0.0, 1.0), new Vector3D(0.0, -1.0, 0.0), Point3D.Origin);
            Transformation m = new Transformation();
            m.Translation(_modelCenter.X, _modelCenter.Y, _modelCenter.Z);

            // This line uses _objectManipulator without a null check, even though the block above
            // allows for it being null.
            _objectManipulator.Transformation = m * orientation;

            // The plane is always derived from the untouched _originalPlane times the full
            // transformation. The transformed plane is never reused, so rounding error does not
            // build up.
            Plane p = _originalPlane.Clone() as Plane;
            p.TransformBy(_objectManipulator.Transformation);
            GuidePlane.Update(p);

            UpdateSliderRangeAndLoc();

            _stages = stages;

            lstMaterialData.ForEach(md =>
            {
                _materialPropertiesList.Add(md);
            });
            UpdateUsedMaterialList();

            // Material colours and applied properties are read for the first stage only.
            _sectionViewerHelper = new SectionViewerHelper(lstGeometryNodes, _stages.First());

            // When the project has no special layers, the checkbox is hidden and the anisotropic
            // and weak nodes are never sectioned.
            if(_project.GetApplicableCuttingPlaneSpecialLayers().Count == 0)
            {
                ShowAnisotropicWeak.Visibility = Visibility.Hidden;
            }
            else
            {
                // The label lists the layer names, adding an "s" unless a name already ends in
                // one. For example, ["Joint", "Weak Layers"] gives "Show Joints and Weak Layers",
                // and ["A", "B", "C"] gives "Show As, Bs and Cs".
                StringBuilder message = new StringBuilder();
                message.Append("Show ");
                message.Append(_project.GetApplicableCuttingPlaneSpecialLayers()[0]);
                message.Append(message[message.Length - 1] == 's' ? "" : "s");

                // The loop stops before the last name, which the "and" branch below adds. With a
                // single name, neither the loop nor the branch runs.
                for (int i = 1; i < _project.GetApplicableCuttingPlaneSpecialLayers().Count - 1; ++i)
                {
                    message.Append(", ");
                    message.Append(_project.GetApplicableCuttingPlaneSpecialLayers()[i]);
                    message.Append(message[message.Length - 1] == 's' ? "" : "s");
                }

                if (_project.GetApplicableCuttingPlaneSpecialLayers().Count > 1)
                {
                    message.Append(" and ");
                    message.Append(_project.GetApplicableCuttingPlaneSpecialLayers()[_project.GetApplicableCuttingPlaneSpecialLayers().Count - 1]);
                    message.Append(message[message.Length - 1] == 's' ? "" : "s");
                }

                ShowAnisotropicWeak.Content = message;
            }

            // Detach runs on Closed, after OnClosed has cleaned up the WinForms host.
            Closed += Detach;
        }

        private Render.BaseViewportLayout _vl;
        private ObjectManipulator _objectManipulator;

        private Point3D _modelCenter;
        private Point3D _modelMin;
        private Point3D _modelMax;
        private Point3D _sliderStartPt;
        private Point3D _sliderEndPt;
        private Plane _originalPlane;

        // These contain key-value pairs with key as the rockmass and value as 
        // a list of curves from the sections.
        private IDictionary<GeometryNodeView, IList<LinearPath>> _geometryNodeToPathsDic;
        private IDictionary<GeometryNodeView, List<PolygonWithHoles>> _geometryNodeViewTo2DPaths;
        private Dictionary<GeometryNode, List<PolygonWithHoles>> _geometryNodeTo2DPaths;

        /// <summary>
        /// The project.
        /// </summary>
        protected Project _project;

        /// <summary>
        /// The workspace context.
        /// </summary>
        protected Workspace _workspaceContext;

        private SectionViewerHelper _sectionViewerHelper;

        /// <summary>
        /// Update the stage, if the sections change.
        /// </summary>
        /// <param name="lstStages">Lst stages.</param>
        public void UpdateStages(List<Stage> lstStages)
        {
            _stages = lstStages;
        }

        /// <summary>
        /// Updates the section curves.
        /// </summary>
        public void UpdateSectionCurves()
        {
            if (_geometryNodeToPathsDic == null)
            {
                // The helper fills the dictionary by ref, so it has to exist before the first
                // rebuild.
                _geometryNodeToPathsDic = new Dictionary<GeometryNodeView, IList<LinearPath>>();
            }
            SectionViewerHelper.Rebuild3DSectionCurves(
                _lstGeometryNodes,
                _objectManipulator.Transformation,
                ref _geometryNodeToPathsDic,
                true, true);
        }

        /// <summary>
        /// Updates the 2 d curves in viewport.
        /// </summary>
        public void Update2DCurvesInViewport()
        {
            if (_geometryNodeToPathsDic == null)
            {
                // Lazily builds the 3D curves when the contours are asked for before any section
                // exists, for example on the first undo.
                UpdateSectionCurves();
            }
            SectionViewerHelper.Create2DContoursFrom3DPaths(_geometryNodeToPathsDic, _objectManipulator.Transformation, out _geometryNodeViewTo2DPaths, out _validGeometry, true);
            // The map is rekeyed by GeometryNode for hit testing and property lookup.
            // Dictionary.Add throws if two views share one GeometryNode.
            _geometryNodeTo2DPaths = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
            foreach (KeyValuePair<GeometryNodeView, List<PolygonWithHoles>> pair in _geometryNodeViewTo2DPaths)
            {
                GeometryNode geometryNode = pair.Key.GeometryNode;
                _geometryNodeTo2DPaths.Add(geometryNode, pair.Value);
            }

            // Meshes are coloured from the properties applied in the first stage, so after an
            // assignment this method has to run again to show the new material.
            IList<Mesh> meshes =
                SectionViewerHelper.CreateMeshFromContours(_geometryNodeViewTo2DPaths, _stages.First());

            IList<LinearPath> curves =
                SectionViewerHelper.CreateOutlinesFromContours(_geometryNodeViewTo2DPaths, System.Drawing.Color.Black, _stages.First());
            SectionViewerHelper.UpdateSectionCurvesIn2DViewport(meshes, curves, _section_viewport_layout, false);
        }
        /// <summary>
        /// Refreshs the curves.
        /// </summary>
        public void RefreshCurves()
        {
            UpdateSectionCurves();
            Update2DCurvesInViewport();
        }
        
        /// <summary>
        /// Detach.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void Detach(object sender, System.EventArgs args)
        {
            if (_objectManipulator != null)
            {
                // Part properties are restored and handlers removed before the manipulator is
                // hidden and cancelled. This leaves the shared viewport as it was before the
                // window opened.
                PlaneHelperCommands.RestorePartProperties(_vl, _objectManipulator);

                _objectManipulator.MouseDrag -= OnObjectManipulatorDragged;
                _objectManipulator.MouseUp -= OnFinishedObjectManipulatorDrag;

                _objectManipulator.Visible = false;
                _objectManipulator.Cancel();
            }
            _section_viewport_layout.MouseDown -= OnMouseButtonClickedInViewport;
            _section_viewport_layout.MouseMove -= OnMouseMovedInViewport;

            SubUndoRedoManager.PropertyChanged -= OnUndoRedoStackChanged;

            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
            // Removes the XAML name scope entry for the checkbox, so a later window that registers
            // the same name does not collide.
            if(ShowAnisotropicWeak != null)
                UnregisterName("ShowAnisotropicWeak");
        }

        /// <summary>
        /// Update text box values.
        /// </summary>
        private void UpdateTextBoxValues()
        {
            // Raises change notices only. It is used after the backing fields were written
            // directly, which skips the setters and so does not rebuild the plane.
            NotifyPropertyChanged("OriginX");
            NotifyPropertyChanged("OriginY");
            NotifyPropertyChanged("OriginZ");
        }

        /// <summary>
        /// Determines whether this instance is inside regions the specified point contours.
        /// </summary>
        /// <returns><c>true</c> if this instance is inside regions the specified point contours; otherwise, <c>false</c>.</returns>
        /// <param name="point">Point.</param>
        /// <param name="contours">Contours.</param>
        private bool IsInsideRegions(System.Windows.Point point, List<PolygonWithHoles> contours)
        {
            // A point is inside a node when it lies within some boundary (the helper returns 1)
            // and not within any of that boundary's holes. The first polygon that qualifies ends
            // the search.
            bool ret = false;
            foreach (PolygonWithHoles polyWithHoles in contours)
            {
                List<System.Windows.Point> contourPoints = polyWithHoles.Boundary;
                List<List<System.Windows.Point>> holes = polyWithHoles.Holes;
                if (Geometry2DHelper.IsPointInRegion(point, contourPoints.ToArray()) == 1)
                {
                    bool isPointInsideHoles = false;
                    foreach (List<System.Windows.Point> holePoints in holes)
                    {
                        if (Geometry2DHelper.IsPointInRegion(point, holePoints.ToArray()) == 1)
                        {
                            isPointInsideHoles = true;
                            break;
                        }
                    }
                    if (!isPointInsideHoles)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Updates the used material list.
        /// </summary>
        private void UpdateUsedMaterialList()
        {
            // Only materials applied in the first stage, and also present in the full list, are
            // shown. The HashSet keeps each material once however many nodes use it.
            UsedMatList.Clear();
            HashSet<PropertyData> uniqueSet = new HashSet<PropertyData>();
            foreach (GeometryNodeView nodeView in _lstGeometryNodes)
            {
                PropertyData material = nodeView.GeometryNode.AppliedProperties[_stages.First()];
                if (_materialPropertiesList.Contains(material))
                {
                    uniqueSet.Add(material);
                }
            }

            foreach (PropertyData prop in uniqueSet)
            {
                UsedMatList.Add(prop);
            }
        }

        /// <summary>
        /// Updates the slider range and location.
        /// </summary>
        private void UpdateSliderRangeAndLoc()
        {
            double minX = _modelMin.X;
            double minY = _modelMin.Y;
            double minZ = _modelMin.Z;
            double maxX = _modelMax.X;
            double maxY = _modelMax.Y;
            double maxZ = _modelMax.Z;

            // The eight corners of the model bounding box. The slider range is the spread of their
            // signed distances from the plane along its normal.
            Point3D[] corners = new Point3D[8];
            corners[0] = _modelMin;
            corners[1] = new Point3D(maxX, minY, minZ);
            corners[2] = new Point3D(maxX, maxY, minZ);
            corners[3] = new Point3D(minX, maxY, minZ);
            corners[4] = new Point3D(minX, minY, maxZ);
            corners[5] = new Point3D(maxX, minY, maxZ);
            corners[6] = _modelMax;
            corners[7] = new Point3D(minX, maxY, maxZ);

            Vector3D toCorner = null;
            Vector3D normal = GuidePlane.Plane.AxisZ;
            Point3D origin = GuidePlane.Plane.Origin;
            double minDist = double.MaxValue;
            double maxDist = double.MinValue;
            for (int i = 0; i < corners.Length; i++)
            {
                toCorner = new Vector3D(origin, corners[i]);
                // Signed distance from the plane to the corner. For a box spanning Z 0..10, a
                // normal of (0,0,1) and an origin at z=4, the distances run from -4 to 6.
                double dist = Vector3D.Dot(normal, toCorner);
                if (dist < minDist)
                {
                    minDist = dist;
                    _sliderStartPt = corners[i];
                }
                if (dist > maxDist)
                {
                    maxDist = dist;
                    _sliderEndPt = corners[i];
                }
            }

            // In that example MaxVal = 10 and CurVal = 4, so the slider position is the plane's
            // distance above the lowest corner. The fields are written directly so the CurVal
            // setter does not move the plane.
            _maxVal = maxDist - minDist;
            _curVal = -minDist;
            NotifyPropertyChanged("CurVal");
            NotifyPropertyChanged("MaxVal");

            // Gives 20 tick intervals across whatever range the current orientation produces.
            TickFreq = MaxVal / 20.0;
        }

        /// <summary>
        /// Updates the guiding plane and plane def values.
        /// </summary>
        /// <param name="transformation">Transformation.</param>
        private void UpdateGuidingPlaneAndPlaneDefValues(Transformation transformation)
        {
            if (GuidePlane != null)
            {
                Plane derivedPlane = _originalPlane.Clone() as Plane;
                derivedPlane.TransformBy(transformation);
                GuidePlane.Update(derivedPlane);
                // The backing fields are written so the origin setters do not call
                // OnPlaneValuesChanged and rebuild the transformation that was just applied.
                _originX = derivedPlane.Origin.X;
                _originY = derivedPlane.Origin.Y;
                _originZ = derivedPlane.Origin.Z;
                // Setting the normal updates dip and dip direction. Callers detach
                // OnPlanarDirectionChanged first so this write does not feed back into the plane.
                PlanarDir.NormalDirection = derivedPlane.AxisZ;
                UpdateTextBoxValues();
            }
        }

        System.Windows.Forms.Cursor _assignMatCursor;

        /// <summary>
        /// Raises the object manipulator dragged event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnObjectManipulatorDragged(object sender, ObjectManipulator.ObjectManipulatorEventArgs args)
        {
            // The translation column of the transformation is clamped to the model box, so the
            // plane origin can never be dragged outside the model.
            Transformation t = _objectManipulator.Transformation;
            t[0, 3] = Geometry2DHelper.Clamp(t[0, 3], _modelMin.X, _modelMax.X);
            t[1, 3] = Geometry2DHelper.Clamp(t[1, 3], _modelMin.Y, _modelMax.Y);
            t[2, 3] = Geometry2DHelper.Clamp(t[2, 3], _modelMin.Z, _modelMax.Z);

            PlanarDir.CleanUpEventHandlers(this);
            // Only the guide plane and the values are updated while dragging. The sections are
            // rebuilt once, in OnFinishedObjectManipulatorDrag.
            UpdateGuidingPlaneAndPlaneDefValues(t);

            NotifyPropertyChanged("ObjectManipulatorDrag");
        }

        private void OnFinishedObjectManipulatorDrag(object sender, ObjectManipulator.ObjectManipulatorEventArgs args)
        {
            // Only translations and rotations change the plane. Other modes leave the sections,
            // the slider range and the planar direction subscription as they were.
            if (args.ActionMode == ObjectManipulator.actionType.Translation ||
               args.ActionMode == ObjectManipulator.actionType.RotationTrackball ||
               args.ActionMode == ObjectManipulator.actionType.RotationUcsZ)
            {
                // Re-attaches the planar direction handler, which is taken off while the plane is
                // being moved.
                PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
                RefreshCurves();

                NotifyPropertyChanged("FinishObjectManipulatorDrag");

                // After a rotation the normal has changed, so the corner distances, and with them
                // the slider range and position, have to be worked out again.
                UpdateSliderRangeAndLoc();
            }
        }

        /// <summary>
        /// Raises the plane values changed event.
        /// </summary>
        private void OnPlaneValuesChanged()
        {
            // The plane is rebuilt as translate, then dip direction about Z, a quarter turn about
            // Z, dip about Y and a quarter turn back about Z. Changing this order changes which
            // way a given dip and dip direction face.
            Transformation t = new Transformation();
            t.Translation(_originX, _originY, _originZ);

            Transformation orient = new Transformation();
            orient.Rotation(Math.PI / 2.0, Vector3D.AxisZ);

            Transformation orient_dip_dd = new Transformation();
            // The dip direction is negated, and both angles are converted from degrees to radians.
            orient_dip_dd.Rotation((-PlanarDir.DipDirection * Math.PI) / 180.0, Vector3D.AxisZ);

            Transformation dip = new Transformation();
            dip.Rotation((PlanarDir.Dip * Math.PI) / 180.0, Vector3D.AxisY);

            Transformation orient_back = new Transformation();
            orient_back.Rotation(Math.PI / 2.0, Vector3D.AxisZ);

            _objectManipulator.Transformation = t * orient_dip_dd * orient * dip * orient_back;
            if(GuidePlane != null)
            {
                Plane plane = _originalPlane.Clone() as Plane;
                plane.TransformBy(_objectManipulator.Transformation);
                GuidePlane.Update(plane);
            }
            RefreshCurves();

            NotifyPropertyChanged("PlaneDefinition");

            // The slider is updated last, after the new plane exists, because its range depends on
            // the plane's normal and origin.
            UpdateSliderRangeAndLoc();
        }

        /// <summary>
        /// Raises the planar direction changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnPlanarDirectionChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            OnPlaneValuesChanged();
            // Zooming to fit keeps the reoriented section in view.
            _section_viewport_layout.ZoomFit();
        }

        /// <summary>
        /// Raises the mouse button clicked in viewport event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseButtonClickedInViewport(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            PropertyData prop = MaterialListBox.SelectedItem as PropertyData;
            // Assignment happens only on a left click with a material selected, while the viewport
            // has no navigation mode active, so panning and zooming never assign a material.
            if (args.Button == System.Windows.Forms.MouseButtons.Left && prop != null && _section_viewport_layout.ActionMode == devDept.Eyeshot.actionType.None)
            {
                Point3D worldPt = null;
                // Screen coordinates are mapped onto the XY plane in which the 2D contours were
                // drawn.
                _section_viewport_layout.ScreenToPlane(args.Location, Plane.XY, out worldPt);
                System.Windows.Point screenPt = new System.Windows.Point(worldPt.X, worldPt.Y);

                bool changed = false;
                foreach (KeyValuePair<GeometryNode, List<PolygonWithHoles>> pair in _geometryNodeTo2DPaths)
                {
                    // Nodes whose role is one of the special layer types show in the section but
                    // cannot take a material. Only the first matching node changes.
                    if ((!_project.GetApplicableCuttingPlaneSpecialLayers().Contains(pair.Key.Role))
                        && IsInsideRegions(screenPt, pair.Value))
                    {
                        Tuple<GeometryNode, PropertyData> nodeProp = Tuple.Create(pair.Key, prop);
                        IList<Stage> stages = _stages;
                        if (stages == null)
                        {
                            break;
                        }
                        changed = true;
                        // The change itself is made by subscribers to PropertyApplied. Only the
                        // display is refreshed here.
                        ApplyProperty(_stages, nodeProp);
                        break;
                    }
                }
                if (changed)
                {
                    // The 3D curves are unchanged, so only the contours and the used material list
                    // are rebuilt.
                    Update2DCurvesInViewport();
                    UpdateUsedMaterialList();
                }
            }
        }

        /// <summary>
        /// Apple property.
        /// </summary>
        /// <param name="stages">Stages.</param>
        /// <param name="nodeProp">Node prop.</param>
        private void ApplyProperty(IList<Stage> stages, Tuple<GeometryNode, PropertyData> nodeProp)
        {

            if (PropertyApplied != null)
            {
                PropertyApplied(this, new ApplyPropertyEventArgs(stages, nodeProp));
            }
        }

        /// <summary>
        /// Raises the mouse moved in viewport event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseMovedInViewport(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            PropertyData prop = MaterialListBox.SelectedItem as PropertyData;
            // Hover must be set to none - since the default action mode is trackball
            if (args.Button == System.Windows.Forms.MouseButtons.None && _section_viewport_layout.ActionMode == devDept.Eyeshot.actionType.None && prop != null)
            {
                _section_viewport_layout.Cursor = _assignMatCursor;
            }

            Point3D worldPt = null;
            _section_viewport_layout.ScreenToPlane(args.Location, Plane.XY, out worldPt);
            System.Windows.Point screenPt = new System.Windows.Point(worldPt.X, worldPt.Y);

            bool changed = false;
            foreach (KeyValuePair<GeometryNode, List<PolygonWithHoles>> pair in _geometryNodeTo2DPaths)
            {
                if ((!_project.GetApplicableCuttingPlaneSpecialLayers().Contains(pair.Key.Role))
                    && IsInsideRegions(screenPt, pair.Value))
                {
                    changed = true;
                    // Populate the usual object as you hover
                    _tooltip.Content = pair.Key.AppliedProperties[_stages[0]].Name;
                    // The tooltip is closed and reopened so it shows again with the new content.
                    _tooltip.IsOpen = false;
                    _tooltip.IsOpen = true;

                    break;
                }
            }
            if (!changed)
            {
                _tooltip.IsOpen = false;
            }
        }

        /// <summary>
        /// Handles a click on one of the plane buttons.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void PlaneButton_Click(object sender, RoutedEventArgs args)
        {
            // Translate it to the model's center
            Transformation preTrans = new Transformation();
            // Every preset plane passes through the model centre, not the current origin.
            preTrans.Translation(_modelCenter.X, _modelCenter.Y, _modelCenter.Z);

            // Rotate it based on the plane selected
            if (sender == XYPlaneButton)
            {
                _objectManipulator.Transformation = preTrans;
                last_selected_plane = PolylineTypeEnum.XY_PLANE;
            }
            else if (sender == YZPlaneButton)
            {
                Transformation orient = new Transformation();
                // Maps local Z to -Y, the same default orientation used by the constructor.
                orient.Rotation(new Vector3D(0.0, 0.0, 1.0), new Vector3D(0.0, -1.0, 0.0), Point3D.Origin);
                Transformation rotateYZ = new Transformation();
                // An extra rotation of X onto Y, applied before orient, turns the XZ plane into
                // the YZ plane.
                rotateYZ.Rotation(new Vector3D(1.0, 0.0, 0.0), new Vector3D(0.0, 1.0, 0.0), Point3D.Origin);
                _objectManipulator.Transformation = preTrans * rotateYZ * orient;
                last_selected_plane = PolylineTypeEnum.YZ_PLANE;
            }
            else if (sender == XZPlaneButton)
            {
                Transformation orient = new Transformation();
                orient.Rotation(new Vector3D(0.0, 0.0, 1.0), new Vector3D(0.0, -1.0, 0.0), Point3D.Origin);
                _objectManipulator.Transformation = preTrans * orient;
                last_selected_plane = PolylineTypeEnum.XZ_PLANE;
            }
            // Detached so that writing the new normal into PlanarDir does not rebuild the plane
            // from dip values. It is re-attached straight away.
            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
            UpdateGuidingPlaneAndPlaneDefValues(_objectManipulator.Transformation);
            PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
            RefreshCurves();

            NotifyPropertyChanged("PlaneButton");

            UpdateSliderRangeAndLoc();
            _section_viewport_layout.ZoomFit();

        }

        /// <summary>
        /// Raises the undo assign material event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void UndoAssignMaterial(object sender, RoutedEventArgs args)
        {
            if (CanUndo)
            {
                // The sub manager undoes on the project's undo manager, then the section colours
                // and used material list are refreshed to match.
                SubUndoRedoManager.UndoAction();
                Update2DCurvesInViewport();
                UpdateUsedMaterialList();
            }
        }

        /// <summary>
        /// Raises the redo assign material event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void RedoAssignMaterial(object sender, RoutedEventArgs args)
        {
            if (CanRedo)
            {
                SubUndoRedoManager.RedoAction();
                Update2DCurvesInViewport();
                UpdateUsedMaterialList();
            }
        }

        /// <summary>
        /// Raises the undo redo stack changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnUndoRedoStackChanged(object sender, PropertyChangedEventArgs args)
        {
            // The undo and redo button states follow the sub manager's stack.
            NotifyPropertyChanged("CanUndo");
            NotifyPropertyChanged("CanRedo");
        }

        /// <summary>
        /// Raises the slider value changed event.
        /// </summary>
        /// <param name="value">Value.</param>
        private void OnSliderValueChanged(double value)
        {
            Transformation transformation = _objectManipulator.Transformation;
            Transformation moveAlongPlaneNormal = new Transformation();
            // Local Z, the third column of the transformation, is the plane normal.
            Vector3D normal = new Vector3D(transformation[0, 2], transformation[1, 2], transformation[2, 2]);
            normal.Normalize();
            // A degenerate plane or a model with no thickness along the normal leaves the plane
            // where it is.
            if (normal.IsZero || MaxVal == 0)
            {
                return;
            }
            // The slider axis runs along the normal from the corner nearest below the plane.
            Point3D end = _sliderStartPt + normal * MaxVal;
            Segment3D axisLine = new Segment3D(_sliderStartPt, end);
            Point3D originProj = new Point3D(transformation[0, 3], transformation[1, 3], transformation[2, 3]);
            originProj = originProj.ProjectTo(axisLine);
            // dist is the current slider position of the origin. Moving by value - dist along
            // local Z puts the plane at value. For example, with dist 4 and value 7 the plane
            // moves 3 along its normal.
            double dist = _sliderStartPt.DistanceTo(originProj);
            moveAlongPlaneNormal.Translation(0, 0, value - dist);
            transformation = transformation * moveAlongPlaneNormal;
            _objectManipulator.Transformation = transformation;
            // Left detached while the slider is moving. OnSliderMouseUp or OnSliderKeyUp
            // re-attaches it and rebuilds the sections once.
            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
            UpdateGuidingPlaneAndPlaneDefValues(transformation);

            NotifyPropertyChanged("SliderMoving");
        }

        /// <summary>
        /// Raises the slider mouse up event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnSliderMouseUp(object sender, MouseButtonEventArgs args)
        {
            // Removed first, since a release that did not move the slider finds it still attached.
            PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
            PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
            RefreshCurves();
            NotifyPropertyChanged("SliderMouseUp");
        }

        /// <summary>
        /// Raises the Keyboard up event for the slider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnSliderKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            // Only arrow, page and home/end keys move this slider, so other key releases
            // neither re-attach the handler nor rebuild.
            if(args.Key == Key.Left || args.Key == Key.Right || args.Key == Key.Up || args.Key == Key.Down ||
               args.Key == Key.PageUp || args.Key == Key.PageDown || args.Key == Key.Home || args.Key == Key.End)
            {
                PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
                PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;
                RefreshCurves();
                NotifyPropertyChanged("SliderKeyUp");
            }
        }

        /// <summary>
        /// Raises the material properties button clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void MaterialPropertiesButtonClicked(object sender, RoutedEventArgs e)
        {
            if (MaterialPropertiesButtonClickedEvent != null)
            {
                MaterialPropertiesButtonClickedEvent(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Handles when the window is closed (via the x in the upper corner).
        /// </summary>
        /// <param name="e">Represents additional information passed to any handler that
        /// subscribes from this event.</param>
        protected override void OnClosed(System.EventArgs e)
        {
            // The WinForms viewport is cleaned up before the base close, and before Detach runs on
            // Closed.
            DialogUtilities.CleanupWinformsViewport(ref planar_section_winforms_host, _section_viewport_layout);
            base.OnClosed(e);
        }

        /// <summary>
        /// Modelesses the window loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void ModelessWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The sections are first built here, once the host has a size, so ZoomFit fits the
            // real contours.
            RefreshCurves();
            _section_viewport_layout.ZoomFit();
        }
    };
}
