/*
 * Drives a modeless window that lets the user place a contour plane through a stress grid box or a
 * region of interest, and previews stress contours on that plane. In fixed mode a slider moves an
 * axis-aligned plane in the selected box's own frame. Each slider move redraws a rectangle preview
 * and builds a coarse contour mesh, in the background when asked. A high-resolution mesh follows
 * after 0.2 s without further change. In general mode an Eyeshot object manipulator and the origin
 * and normal editors position a free plane, and its clipped outline is previewed. The add button
 * either creates a contour plane node in the geometry graph or raises AddPlane.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ContourPlaneWindow.xaml
    /// </summary>
    public partial class ContourPlaneWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// When false, slider and plane changes only move the rectangle preview. Contour meshes are
        /// then rebuilt only through calls that pass forceUpdate, such as the update button or a
        /// tab change.
        /// </summary>
        private bool _updatePreviewAutomatically = true;

        public bool UpdatePreviewAutomatically
        {
            get { return this._updatePreviewAutomatically; }
            set
            {
                if (this._updatePreviewAutomatically != value)
                {
                    this._updatePreviewAutomatically = value;
                    NotifyPropertyChanged("UpdatePreviewAutomatically");
                }
            }
        }

        /// <summary>
        /// Axis-aligned plane choice for fixed mode. It decides which box axis the slider runs
        /// along and which global offset component applies.
        /// </summary>
        private ContourPlaneNodeData.eFixedPlaneDefinition _fixedPlaneDefinition;

        public ContourPlaneNodeData.eFixedPlaneDefinition FixedPlaneDefinition
        {
            get { return this._fixedPlaneDefinition; }
            set
            {
                if (this._fixedPlaneDefinition != value)
                {
                    this._fixedPlaneDefinition = value;
                    NotifyPropertyChanged("FixedPlaneDefinition");
                    // Order matters here. The slider range is rebuilt for the new axis before the
                    // rectangle preview and the contour mesh read the slider value. The mesh is
                    // then built on the calling thread, after any running sparse task finishes.
                    this.SetupUIValues();
                    this.CreatePlaneToPreview();
                    ProcessPlanarChange(false, false);
                }
            }
        }

        /// <summary>
        /// Global offset component along the fixed plane's normal axis, for example Z for XY_PLANE.
        /// It converts slider values into the displayed Original* values. Any other definition
        /// gives 0.
        /// </summary>
        public double OffsetToUse
        {
            get
            {
                switch (this._fixedPlaneDefinition)
                {
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                        return this._modelGraph.GlobalOffset.Z;
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                        return this._modelGraph.GlobalOffset.Y;
                    case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                        return this._modelGraph.GlobalOffset.X;
                    default:
                        return 0;
                }
            }
        }

        public string SelectionString
        {
            get
            {
                // The label depends on whether a region-of-interest bounding box was passed in
                // instead of a stress grid.
                if (this._hasBoundingBox)
                {
                    return "Selected Region of Interest:";
                }

                return "Selected Stress Grid:";
            }
        }

        public string TooltipString
        {
            get
            {
                // Tooltip text is given only when there is no attachable region, which happens
                // only when the constructor received an empty box list.
                if (this._hasAttachableRegion)
                {
                    return "";
                }

                return "This option is only available when region of interest is defined.";
            }
        }

        /// <summary>
        /// Axis labels are primed when the selected box is transformed, showing that the slider
        /// works in the box's own frame. With no boxes the label is empty.
        /// </summary>
        public string XZString
        {
            get
            {
                if (this._stressGridBoxList.Count == 0)
                {
                    return "";
                }
                else
                {
                    if (!this._stressGridBoxList[this._selectedStressGridBoxIndex].IsTransformed())
                    {
                        return "XZ";
                    }
                    else
                    {
                        return "X'Z'";
                    }
                }
            }
        }

        public string XYString
        {
            get
            {
                if (this._stressGridBoxList.Count == 0)
                {
                    return "";
                }
                else
                {
                    if (!this._stressGridBoxList[this._selectedStressGridBoxIndex].IsTransformed())
                    {
                        return "XY";
                    }
                    else
                    {
                        return "X'Y'";

                    }
                }
            }
        }

        public string YZString
        {
            get
            {
                if (this._stressGridBoxList.Count == 0)
                {
                    return "";
                }
                else
                {
                    if (!this._stressGridBoxList[this._selectedStressGridBoxIndex].IsTransformed())
                    {
                        return "YZ";
                    }
                    else
                    {
                        return "Y'Z'";
                    }
                }
            }
        }

        /// <summary>
        /// Stays NaN until SetupUIValues first runs. The NaN check there decides whether the
        /// previous slider fraction can be kept.
        /// </summary>
        private double _minSliderValue = double.NaN;

        public double MinSliderValue
        {
            get { return this._minSliderValue; }
            set
            {
                if (this._minSliderValue != value)
                {
                    this._minSliderValue = value;
                    NotifyPropertyChanged("MinSliderValue");
                    // The Original* values are derived from this one, so their bindings are told
                    // to refresh too.
                    NotifyPropertyChanged("OriginalMinSliderValue");
                }
            }
        }

        /// <summary>
        /// Slider value shifted by the global offset along the plane normal for display; setting it
        /// subtracts the same offset. Example: on the XY plane with a Z offset of 100, a
        /// MinSliderValue of 2 shows as 102.
        /// </summary>
        public double OriginalMinSliderValue
        {
            get { return this.MinSliderValue + this.OffsetToUse; }
            set { this.MinSliderValue = value - this.OffsetToUse; }
        }

        private double _maxSliderValue = double.NaN;

        public double MaxSliderValue
        {
            get { return this._maxSliderValue; }
            set
            {
                if (this._maxSliderValue != value)
                {
                    this._maxSliderValue = value;
                    NotifyPropertyChanged("MaxSliderValue");
                    NotifyPropertyChanged("OriginalMaxSliderValue");
                }
            }
        }

        public double OriginalMaxSliderValue
        {
            get { return this.MaxSliderValue + this.OffsetToUse; }
            set { this.MaxSliderValue = value - this.OffsetToUse; }
        }

        private double _currentSliderValue = double.NaN;

        public double CurrentSliderValue
        {
            get { return this._currentSliderValue; }
            set
            {
                if (this._currentSliderValue != value)
                {
                    this._currentSliderValue = value;
                    NotifyPropertyChanged("CurrentSliderValue");
                    NotifyPropertyChanged("OriginalCurrentSliderValue");
                    // Each real change redraws the rectangle preview and requests a background
                    // sparse contour rebuild. That rebuild does nothing when automatic preview is
                    // off.
                    this.CreatePlaneToPreview();
                    ProcessPlanarChange(true, false);
                }
            }
        }

        public double OriginalCurrentSliderValue
        {
            get { return this.CurrentSliderValue + this.OffsetToUse; }
            set { this.CurrentSliderValue = value - this.OffsetToUse; }
        }

        /// <summary>
        /// Snapshot of the slider value, plane definition and stage that the last sparse mesh was
        /// built from. IsPreviewUpToDate compares against it.
        /// </summary>
        private double _currentSparsePreviewValue = double.NaN;
        private ContourPlaneNodeData.eFixedPlaneDefinition _currentSparsePreviewDefinition = ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE;
        private Stage _currentSparsePreviewStage;

        /// <summary>
        /// Holds the running sparse-preview task. Background requests use it to avoid starting a
        /// second task, and foreground requests await it.
        /// </summary>
        private Task _createSparsePreviewTask = null;

        /// <summary>
        /// True when the last sparse mesh matches the current slider value within 0.0001, the
        /// current plane definition and the view's current stage. The selected stress grid box is
        /// not part of this check.
        /// </summary>
        public bool IsPreviewUpToDate()
        {
            return this._currentSparsePreviewValue.IsEqualTo(this._currentSliderValue, 0.0001) &&
                this._currentSparsePreviewDefinition == this._fixedPlaneDefinition &&
                this._currentSparsePreviewStage == this._viewContext.CurrentStage;
        }

        private List<StressGridBoxFieldPointNode> _stressGridBoxList { get; set; }
        public IEnumerable<string> StressGridBoxNameList => this._stressGridBoxList.Select(sgb => sgb.Name);

        /// <summary>
        /// Index into _stressGridBoxList. Most members read the box at this index directly.
        /// </summary>
        private int _selectedStressGridBoxIndex = 0;

        public int SelectedStressGridBoxIndex
        {
            get { return this._selectedStressGridBoxIndex; }
            set
            {
                if (this._selectedStressGridBoxIndex != value)
                {
                    this._selectedStressGridBoxIndex = value;
                    NotifyPropertyChanged("SelectedStressGridBoxIndex");
                    this.SetupUIValues();
                    this.CreatePlaneToPreview();
                    // forceUpdate follows the automatic-preview flag because IsPreviewUpToDate
                    // ignores which box is selected. Without it, a newly selected box could look
                    // as if it were already previewed.
                    ProcessPlanarChange(false, this._updatePreviewAutomatically);
                    // The axis labels depend on whether the newly selected box is transformed.
                    NotifyPropertyChanged("XZString");
                    NotifyPropertyChanged("XYString");
                    NotifyPropertyChanged("YZString");
                }
            }
        }

        public event PropertyChangedEventHandler ProjectViewContextPropertyChanged;

        public event PropertyChangedEventHandler StagedResultsPropertyChanged;

        /// <summary>
        /// Switches between fixed axis-aligned planes and a free plane positioned with the object
        /// manipulator. Many handlers below branch on this flag.
        /// </summary>
        private bool _isGeneralPlane = false;

        public bool IsGeneralPlane
        {
            get { return this._isGeneralPlane; }
            set
            {
                if (this._isGeneralPlane != value)
                {
                    this._isGeneralPlane = value;
                    this.NotifyPropertyChanged("IsGeneralPlane");
                    OnTabChanged();
                }
            }

        }

        /// <summary>
        /// Stops pending high-resolution work and clears the preview before rebuilding for the new
        /// mode. General mode seeds the normal and center, then builds the manipulator preview.
        /// Fixed mode forces a background contour rebuild even when automatic preview is off.
        /// </summary>
        public void OnTabChanged()
        {
            this._highResPreviewTimer.Stop();
            this.RemovePreview();
            if (this._isGeneralPlane)
            {
                this.InitializeGeneralPlane();
                this.OnDataChanged(null, null);
            }
            else
            {
                this.ProcessPlanarChange(true, true);
            }

        }
        /// <summary>
        /// Runs after _isGeneralPlane already holds the new mode, so leaving general mode shuts the
        /// manipulator that general mode opened. The temporary preview is ended in both modes.
        /// </summary>
        public void RemovePreview()
        {
            if (!this._isGeneralPlane)
            {
                if (this._cadViewModel.EyeshotContainer.EyeshotHost.IsObjectManipulatorOn)
                {
                    this._cadViewModel.EyeshotContainer.EyeshotHost.FinishObjectManipulator();
                }
            }
            this._tempGeom.EndPreview();
        }

        public event EventHandler AddPlane;
        private IContourPlaneGraph _contourPlaneGraph = null;
        /// <summary>
        /// Fields and the timer are set first. SetupUIValues and ProcessPlanarChange then build the
        /// initial slider range and sparse mesh. Only after InitializeComponent can Center write to
        /// the plane controls. The two preview callbacks receive finished meshes on the UI thread.
        /// </summary>
        public ContourPlaneWindow(
            Window parent,
            ContourPlaneNodeData.eFixedPlaneDefinition startingPlanarDefintion,
            List<StressGridBoxFieldPointNode> stressGridBoxList,
            Dictionary<string, StressGridBoxInterpolator> stressGridInterpolators,
            ulong dataType,
            Action<LORRAVIAContourMesh, bool> setContourMeshPreview,
            Action<LORRAVIAContourMesh> setHighResContourMeshPreview,
            Vector3D offset,
            bool hasBoundingBox,
            string previewPlaneUID,
            string contourMeshUID,
            string highResContourMeshUID,
            CADDocumentViewModel cadViewModel,
            IContourPlaneGraph contourPlaneGraph
        ) : base(parent, offset)

        {
            // XAML bindings resolve against this window's own properties.
            this.DataContext = this;
            this._fixedPlaneDefinition = startingPlanarDefintion;
            this._stressGridBoxList = stressGridBoxList;
            this._stressGridInterpolators = stressGridInterpolators;
            this._dataType = dataType;
            this._setContourMeshPreview = setContourMeshPreview;
            this._setHighResContourMeshPreview = setHighResContourMeshPreview;
            this._cadViewModel = cadViewModel;
            this._viewContext = cadViewModel.CADProjectViewContext;
            this._modelGraph = cadViewModel.CADProjectViewContext.CAD3DProject.GeomGraph;
            this._rangeForResults = cadViewModel.CADProjectViewContext.CurrentContourRange;
            this._tempGeom = cadViewModel.CADProjectViewContext.CAD3DProject.GeomGraph.TemporaryGeom;
            this._contourPlaneGraph = contourPlaneGraph;
            this._previewPlaneUID = previewPlaneUID;
            this._contourMeshUID = contourMeshUID;
            this._highResContourMeshUID = highResContourMeshUID;
            this._isManipulating = false;

            // Used as a one-shot delay. ProcessPlanarChange starts it once a sparse mesh is
            // current, and CreateHighResPreview stops it on its first tick. The costly mesh is
            // therefore built only after the plane stays put for 0.2 s.
            this._highResPreviewTimer = new DispatcherTimer();
            this._highResPreviewTimer.Interval = TimeSpan.FromSeconds(0.2);
            this._highResPreviewTimer.Tick += new EventHandler(CreateHighResPreview);

            this._hasBoundingBox = hasBoundingBox;
            // An empty box list leaves nothing to attach a contour to, which turns off slider
            // setup and sparse mesh creation.
            if (stressGridBoxList.Count == 0)
            {
                this._hasAttachableRegion = false;
            }

            PlanarDir = new PlanarDirection();
            // Setup slider values
            if (this._isGeneralPlane)
            {
                switch (startingPlanarDefintion)
                {
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                        PlanarDir.NormalDirection = Vector3D.AxisZ;
                        break;
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                        PlanarDir.NormalDirection = Vector3D.AxisY;
                        break;
                    case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                        PlanarDir.NormalDirection = Vector3D.AxisX;
                        break;
                    default:
                        break;

                }
            }
            else
            {
                this.SetupUIValues();

                // forceUpdate makes the first sparse mesh appear even when automatic preview is
                // off.
                this.ProcessPlanarChange(false, true);
            }

            // Get view corners
            if (!this._viewContext.CAD3DProject.GeomGraph.BoundingBoxOfExternalShell(out _corner0, out _corner1))
            {
                // When no external shell bounding box is found, the cube from (0,0,0) to
                // (10,10,10) is used instead. It serves as the manipulator clamp limits and as the
                // region box.
                _corner0.X = 0.0;
                _corner0.Y = 0.0;
                _corner0.Z = 0.0;
                _corner1.X = 10.0;
                _corner1.Y = 10.0;
                _corner1.Z = 10.0;
            }
            Point3D Corner0;
            Point3D Corner1;
            // The initial plane origin is the middle of the region of interest, or the middle of
            // the selected stress grid box when no region box was given.
            if (this._hasBoundingBox)
            {
                Corner0 = _corner0;
                Corner1 = _corner1;
            }
            else
            {
                StressGridBoxFieldPointNode stressGridBox = this._stressGridBoxList[this._selectedStressGridBoxIndex];
                Corner0 = stressGridBox.BoxParameters.Corner0;
                Corner1 = stressGridBox.BoxParameters.Corner1;
            }
            // Midpoint of the two corners; for example (0,0,0) and (10,4,2) give (5,2,1).
            Point3D boxAvg = 0.5 * (Corner0 + Corner1);
            _tempName = "Plane Preview";
            _tempMat = null;

            // Initialize visual componenets
            this._viewContext.PropertyChanged += this.ProjectViewContextPropertyChanged;
            // planeControls are created by this call, so Center can only be set and the spin edit
            // handlers attached afterwards.
            this.InitializeComponent();

            // Set initial values
            this.Center = boxAvg;


            // Add on data changed functionality
            this.planeControls.OriginXSpinEdit.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(OnDataChanged);
            this.planeControls.OriginYSpinEdit.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(OnDataChanged);
            this.planeControls.OriginZSpinEdit.EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(OnDataChanged);
            // Any edit of the origin or normal reruns OnDataChanged, which acts only in general
            // mode.
            this.PlanarDir.PropertyChangedExtended += OnPlanarDirectionChanged;

            // The handlers attached above are removed when the window closes.
            this.Closed += Detach;

        }

        private void Detach(object sender, EventArgs e)
        {
            this.planeControls.OriginXSpinEdit.EditValueChanged -= OnDataChanged;
            this.planeControls.OriginYSpinEdit.EditValueChanged -= OnDataChanged;
            this.planeControls.OriginZSpinEdit.EditValueChanged -= OnDataChanged;

            this.PlanarDir.PropertyChangedExtended -= OnPlanarDirectionChanged;
        }


        private void OnPlanarDirectionChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            this.OnDataChanged(sender, null);
        }

        /// <summary>
        /// Plane origin in model coordinates. The controls show values with GlobalOffset added, so
        /// the getter subtracts it and the setter adds it back. If reading the controls throws, the
        /// origin is returned.
        /// </summary>
        public Point3D Center
        {
            get
            {
                Point3D center;
                try
                {
                    center = new Point3D(this.planeControls.OriginXValue - this.GlobalOffset.X,
                        this.planeControls.OriginYValue - this.GlobalOffset.Y,
                        this.planeControls.OriginZValue - this.GlobalOffset.Z);
                }
                catch (Exception)
                {
                    center = Point3D.Origin;
                }
                return center;
            }
            set
            {
                this.planeControls.OriginXValue = value.X + this.GlobalOffset.X;
                this.planeControls.OriginYValue = value.Y + this.GlobalOffset.Y;
                this.planeControls.OriginZValue = value.Z + this.GlobalOffset.Z;
            }
        }

        /// <summary>
        /// Falls back to the Z axis while PlanarDir does not exist yet. The setter copies the
        /// components into PlanarDir one at a time.
        /// </summary>
        public Vector3D Normal
        {
            get
            {
                if (this.PlanarDir != null)
                {
                    return this.PlanarDir.NormalDirection;
                }

                return Vector3D.AxisZ;
            }
            set
            {
                if (this.PlanarDir != null)
                {
                    this.PlanarDir.X = value.X;
                    this.PlanarDir.Y = value.Y;
                    this.PlanarDir.Z = value.Z;
                }
            }
        }

        public PlanarDirection PlanarDir
        {
            get; set;
        }

        /// <summary>
        /// Returns the axis normal for each fixed plane definition, with X as the default. It seeds
        /// general mode and replaces a typed normal that cannot be normalized.
        /// </summary>
        private Vector3D getInitNormal()
        {
            switch (this._fixedPlaneDefinition)
            {
                case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                    return Vector3D.AxisY;
                case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                    return Vector3D.AxisZ;
                case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                    return Vector3D.AxisX;
                default:
                    break;
            }

            return Vector3D.AxisX;
        }

        /// <summary>
        /// Acts in general mode only. When the user edits values, the preview outline and the
        /// manipulator pose are rebuilt from Center and Normal. When the manipulator moves the
        /// plane, transformCallback writes the new pose back into the editors.
        /// </summary>
        public void OnDataChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs args)
        {
            if (!this._isGeneralPlane)
            {
                return;
            }
            // Called by the object manipulator while it moves the plane. It reads the
            // manipulator's current transformation rather than the editors.
            System.Action<object, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs> transformCallback = (s, a) =>
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> entitiesToMove = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                Transformation trans = this._viewContext.ViewportLayout.ObjectManipulator.Transformation;
                // The translation column is clamped to the external shell bounds. For example,
                // with X bounds 0 to 10, a dragged X of 12 becomes 10, so the origin stays inside
                // those bounds.
                trans.Matrix[0, 3] = Geometry2DHelper.Clamp(trans.Matrix[0, 3], this._corner0.X, this._corner1.X);
                trans.Matrix[1, 3] = Geometry2DHelper.Clamp(trans.Matrix[1, 3], this._corner0.Y, this._corner1.Y);
                trans.Matrix[2, 3] = Geometry2DHelper.Clamp(trans.Matrix[2, 3], this._corner0.Z, this._corner1.Z);
                Point3D center = new Point3D(trans.Matrix[0, 3], trans.Matrix[1, 3], trans.Matrix[2, 3]);
                // The third matrix column, the manipulator's local Z axis, is taken as the plane
                // normal.
                Vector3D normal = new Vector3D(trans.Matrix[0, 2], trans.Matrix[1, 2], trans.Matrix[2, 2]);

                List<Transformation> transformation_matrix;
                // Without a region box, the outline is clipped against every stress grid box using
                // that box's transformation. With a region box, it is clipped against that single
                // box with no transformation.
                if (!this._hasBoundingBox)
                {
                    transformation_matrix = this._stressGridBoxList.Select(x => x.getTransformationMatrix()).ToList();
                }
                else
                {
                    transformation_matrix = new List<Transformation>();
                    transformation_matrix.Add(null);
                }
                List<Point3D> Corner0;
                List<Point3D> Corner1;
                if (!this._hasBoundingBox)
                {
                    Corner0 = this._stressGridBoxList.Select(x => x.BoxParameters.Corner0).ToList();
                    Corner1 = this._stressGridBoxList.Select(x => x.BoxParameters.Corner1).ToList();
                }
                else
                {
                    Corner0 = new List<Point3D>();
                    Corner0.Add(this._corner0);
                    Corner1 = new List<Point3D>();
                    Corner1.Add(this._corner1);
                }
                // getPreviewPlane returns the outline entities for the given boxes. Each is then
                // tagged with the preview name and material.
                List<Entity> tempPlane = PlaneQueryNode.getPreviewPlane(center, normal, Corner0, Corner1, transformation_matrix);
                List<Tuple<Entity, string, PropertyData, LabelModel>> tempObjs = tempPlane.Select(x => new Tuple<Entity, string, PropertyData, LabelModel>(x, this._tempName, this._tempMat, null)).ToList();
                if (tempPlane != null)
                {
                    entitiesToMove.AddRange(tempObjs);
                }

                // _isManipulating stays true while Center and Normal are written back. Any
                // OnDataChanged raised by these writes therefore skips the rebuild and does not
                // reset the manipulator mid-drag.
                this._isManipulating = true;
                this.Center = center;
                this.Normal = normal;
                this._isManipulating = false;
                this._tempGeom.SetPreview(entitiesToMove: entitiesToMove, prevCanHide: false, flagOtherPreviews: true);
            };

            // This branch runs for editor changes and is skipped while transformCallback writes
            // values back.
            if (!this._isManipulating)
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> entitiesToMove = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                Point3D center = this.Center;
                // Normalizes a clone of the normal. If the vector cannot be normalized, such as
                // (0,0,0), the fixed-plane axis from getInitNormal is used.
                Vector3D normal = this.Normal.Clone() as Vector3D;
                if (!normal.Normalize())
                {
                    normal = this.getInitNormal();
                }
                List<Transformation> transformation_matrix;
                if (!this._hasBoundingBox)
                {
                    transformation_matrix = this._stressGridBoxList.Select(x => x.getTransformationMatrix()).ToList();
                }
                else
                {
                    transformation_matrix = new List<Transformation>();
                    transformation_matrix.Add(null);
                }
                List<Point3D> Corner0;
                List<Point3D> Corner1;
                if (!this._hasBoundingBox)
                {
                    Corner0 = this._stressGridBoxList.Select(x => x.BoxParameters.Corner0).ToList();
                    Corner1 = this._stressGridBoxList.Select(x => x.BoxParameters.Corner1).ToList();
                }
                else
                {
                    Corner0 = new List<Point3D>();
                    Corner0.Add(this._corner0);
                    Corner1 = new List<Point3D>();
                    Corner1.Add(this._corner1);
                }
                List<Entity> tempPlane = PlaneQueryNode.getPreviewPlane(center, normal, Corner0, Corner1, transformation_matrix);
                List<Tuple<Entity, string, PropertyData, LabelModel>> tempObjs = tempPlane.Select(x => new Tuple<Entity, string, PropertyData, LabelModel>(x, this._tempName, this._tempMat, null)).ToList();
                if (tempPlane != null)
                {
                    entitiesToMove.AddRange(tempObjs);
                }

                // The manipulator's start pose is a frame at the plane center, with the plane's
                // in-plane axes as X and Y and the normal as Z. transformCallback later reads the
                // normal and center back from the third and fourth matrix columns.
                Plane localCS = new Plane(center, normal);
                Transformation t = new Transformation(center, localCS.AxisX, localCS.AxisY, normal);
                // The manipulator is enabled once with transformCallback. Later edits only replace
                // its start pose.
                if (!this._cadViewModel.EyeshotContainer.EyeshotHost.IsObjectManipulatorOn)
                {
                    this._cadViewModel.EyeshotContainer.EyeshotHost.EnableObjectManipulator(t,
                    false, true, true,
                    true, true, true,
                    true, true, transformCallback);
                }
                else
                {
                    this._viewContext.ViewportLayout.ObjectManipulator.InitialTransformation = t;
                }

                // This needs to be the same as the preview.
                this._tempGeom.SetPreview(entitiesToMove: entitiesToMove, prevCanHide: false, flagOtherPreviews: true);

            }
        }

        /// <summary>
        /// Seeds the general plane from the current fixed definition. For a stress grid, the axis
        /// normal is turned by the selected box's transformation and the center moves to the
        /// midpoint of the box corners. With a region box only the normal is set. Nothing happens
        /// while the manipulator is writing values.
        /// </summary>
        public void InitializeGeneralPlane()
        {
            if (!this._isManipulating)
            {
                if (!this._hasBoundingBox)
                {
                    Point3D stressGridCorner0 = this._stressGridBoxList[this._selectedStressGridBoxIndex].BoxParameters.Corner0;
                    Point3D stressGridCorner1 = this._stressGridBoxList[this._selectedStressGridBoxIndex].BoxParameters.Corner1;
                    Transformation transformation_matrix = this._stressGridBoxList[this._selectedStressGridBoxIndex].getTransformationMatrix();
                    Vector3D initNormal = this.getInitNormal();
                    initNormal.TransformBy(transformation_matrix);
                    this.Normal = initNormal;
                    this.Center = 0.5 * (stressGridCorner0 + stressGridCorner1);
                }
                else
                {
                    this.Normal = this.getInitNormal();
                }
            }
        }

        /// <summary>
        /// Removes the handler that the constructor attached to the view context.
        /// </summary>
        protected void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            // Unsubscribe from any events
            this._viewContext.PropertyChanged -= this.ProjectViewContextPropertyChanged;
        }

        /// <summary>
        /// Forces a foreground rebuild, even when automatic preview is off or the preview already
        /// looks current.
        /// </summary>
        protected void UpdatePreviewClicked(object sender, EventArgs args)
        {
            ProcessPlanarChange(false, true);
        }

        protected void XZPlaneDefinitionClicked(object sender, EventArgs args)
        {
            this.FixedPlaneDefinition = ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE;
        }

        protected void XYPlaneDefinitionClicked(object sender, EventArgs args)
        {
            this.FixedPlaneDefinition = ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE;
        }

        protected void YZPlaneDefinitionClicked(object sender, EventArgs args)
        {
            this.FixedPlaneDefinition = ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE;
        }

        /// <summary>
        /// Rebuilds the slider range for the fixed plane's axis from the selected box's corners and
        /// keeps the slider at the same relative position. Example: range 0 to 10 with value 2.5 is
        /// fraction 0.25, and a new range of 4 to 8 then puts the slider at 5. While any slider
        /// value is NaN, the slider starts in the middle.
        /// </summary>
        protected void SetupUIValues()
        {
            if (!this._hasAttachableRegion)
            {
                return;
            }
            double fraction = 0.5;
            if (!this.MinSliderValue.IsNaN() && !this.MaxSliderValue.IsNaN() && !this.CurrentSliderValue.IsNaN())
            {
                fraction = (this.CurrentSliderValue - this.MinSliderValue) / (this.MaxSliderValue - this.MinSliderValue);
            }
            // Only box primitives have corners to take a range from. Any other primitive leaves
            // the slider untouched.
            if (this._stressGridBoxList[this._selectedStressGridBoxIndex]?.GeometryPrimitiveParameters is PrimitiveBoxParameters parameters)
            {
                double min;
                double max;

                // The slider runs along the plane normal in the box's own coordinates: Y for XZ, Z
                // for XY and X for YZ.
                switch (this._fixedPlaneDefinition)
                {
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                        {
                            min = parameters.Corner0.Y;
                            max = parameters.Corner1.Y;
                            break;
                        }
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                        {
                            min = parameters.Corner0.Z;
                            max = parameters.Corner1.Z;
                            break;
                        }
                    case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                        {
                            min = parameters.Corner0.X;
                            max = parameters.Corner1.X;
                            break;
                        }
                    default:
                        {
                            return;
                        }

                }

                // Min and Max are sorted, so corners given in either order still produce a valid
                // range.
                this.MinSliderValue = Math.Min(min, max);
                this.MaxSliderValue = Math.Max(min, max);
                this.CurrentSliderValue = fraction * (this.MaxSliderValue - this.MinSliderValue) + this.MinSliderValue;
                // Raised again even when the setter saw no change, so bindings re-read the value
                // after the range moved.
                NotifyPropertyChanged("CurrentSliderValue");
            }
        }

        /// <summary>
        /// Draws the slider position as a rectangle across the selected box. It uses four corners
        /// on the plane at the slider value, then the first corner again to close the outline. The
        /// points are then mapped into the model by the box transformation.
        /// </summary>
        protected void CreatePlaneToPreview()
        {
            if (this._stressGridBoxList[this._selectedStressGridBoxIndex]?.GeometryPrimitiveParameters is PrimitiveBoxParameters parameters)
            {
                Point3D Corner0 = parameters.Corner0;
                Point3D Corner1 = parameters.Corner1;
                List<Point3D> addressCoordList;
                switch (this._fixedPlaneDefinition)
                {
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                        {
                            addressCoordList = new List<Point3D>()
                        {
                            new Point3D(Corner0.X,Corner0.Y,this._currentSliderValue),
                            new Point3D(Corner0.X,Corner1.Y,this._currentSliderValue),
                            new Point3D(Corner1.X,Corner1.Y,this._currentSliderValue),
                            new Point3D(Corner1.X,Corner0.Y,this._currentSliderValue),
                            new Point3D(Corner0.X,Corner0.Y,this._currentSliderValue),
                        };
                            break;
                        }
                    case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                        {
                            addressCoordList = new List<Point3D>()
                        {
                            new Point3D(Corner0.X,this._currentSliderValue,Corner0.Z),
                            new Point3D(Corner0.X,this._currentSliderValue,Corner1.Z),
                            new Point3D(Corner1.X,this._currentSliderValue,Corner1.Z),
                            new Point3D(Corner1.X,this._currentSliderValue,Corner0.Z),
                            new Point3D(Corner0.X,this._currentSliderValue,Corner0.Z),
                        };
                            break;
                        }
                    case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                        {
                            addressCoordList = new List<Point3D>()
                        {
                            new Point3D(this._currentSliderValue,Corner0.Y,Corner0.Z),
                            new Point3D(this._currentSliderValue,Corner0.Y,Corner1.Z),
                            new Point3D(this._currentSliderValue,Corner1.Y,Corner1.Z),
                            new Point3D(this._currentSliderValue,Corner1.Y,Corner0.Z),
                            new Point3D(this._currentSliderValue,Corner0.Y,Corner0.Z),
                        };
                            break;
                        }
                    default:
                        {
                            return;
                        }

                }

                // The points are built in the box's own frame, so the box transformation moves
                // each one into model space in place.
                Transformation transf_matrix = this._stressGridBoxList[this._selectedStressGridBoxIndex].getTransformationMatrix();
                addressCoordList.ForEach(point =>
                {
                    point.TransformBy(transf_matrix);
                });

                Mesh plane = Mesh.CreatePlanar(addressCoordList, Mesh.natureType.Smooth);
                // Alpha 0 combined with the preview colour's RGB; the colour is taken by layer.
                plane.Color = System.Drawing.Color.FromArgb(0, ColourManagement.PREVIEW_COLOUR.R, ColourManagement.PREVIEW_COLOUR.G, ColourManagement.PREVIEW_COLOUR.B);
                plane.ColorMethod = colorMethodType.byLayer;
                // An existing preview node gets its geometry swapped and the viewport redrawn.
                // Otherwise a new preview entry is added under _previewPlaneUID, so later calls
                // take the first branch.
                if (this._tempGeom.ContainsNode(this._previewPlaneUID))
                {
                    this._viewContext.GetViewForGeometryFromUID(this._previewPlaneUID).ForceNewViewedGeometry(plane);
                    this._viewContext.ViewportLayout.Invalidate();
                }
                else
                {
                    List<Tuple<Entity, string, PropertyData, LabelModel>> entitiesToAdd = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                    entitiesToAdd.Add(new Tuple<Entity, string, PropertyData, LabelModel>(plane, "Plane Preview", new ColourPropertyData("Preview", ColorExtensions.ToMediaColor(ColourManagement.PREVIEW_COLOUR)), null));
                    this._tempGeom.AddToPreview(entitiesToAdd, false, null, false, new List<string> { this._previewPlaneUID }, flagOtherPreviews: true);
                }
            }
        }

        public bool HasAttachableRegion
        {
            get { return this._hasAttachableRegion; }
        }
        public bool HasBoundingBox
        {
            get { return this._hasBoundingBox; }
        }

        private bool _hasAttachableRegion = true;
        private bool _hasBoundingBox;

        private CAD3DGraph _modelGraph;
        private CADProjectViewContext _viewContext;
        private Dictionary<string, StressGridBoxInterpolator> _stressGridInterpolators;
        private ulong _dataType;
        private ContourRange _rangeForResults;
        private readonly DispatcherTimer _highResPreviewTimer;

        private Task _highResPreviewTask;
        /// <summary>
        /// Timer tick handler. It stops the timer so it fires once, then builds the high-resolution
        /// mesh off the UI thread. The mesh uses the slider value, plane and box current when the
        /// inner task runs.
        /// </summary>
        protected void CreateHighResPreview(object sender, EventArgs args)
        {
            this._highResPreviewTimer.Stop();
            // A fresh token is created for each run and stored, so ProcessPlanarChange and the
            // cancel button can stop this run. Earlier runs keep their own tokens.
            RFCCancellationToken cancellationToken = new RFCCancellationToken();
            this._highResCancellationToken = cancellationToken;
            Task.Run(() =>
            {
                // If the previous high-resolution task still needs awaiting, this waits for it, so
                // builds started here do not overlap.
                if (this._highResPreviewTask.ShouldAwait())
                {
                    this._highResPreviewTask.Wait();
                }
                this._highResPreviewTask = Task.Run(() =>
                {
                    string uid = this._stressGridBoxList[this._selectedStressGridBoxIndex].UID;
                    LORRAVIAContourMesh highResCM = ContourPlaneNodeView.ConstructContourPlane(
                        new ContourPlaneNodeData(this._fixedPlaneDefinition, this._currentSliderValue, uid),
                        this._viewContext, this._contourPlaneGraph, this._stressGridInterpolators[this._stressGridBoxList[this._selectedStressGridBoxIndex].UID],
                        null, this._dataType, this._stressGridBoxList[this._selectedStressGridBoxIndex].getTransformationMatrix(),
                        cancellationToken);
                    // A cancelled run, or one that finishes after the switch to general mode,
                    // discards its mesh.
                    if (cancellationToken.NullSafeCancellationRequested() || this._isGeneralPlane)
                    {
                        return;
                    }
                    // The preview callback runs on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this._setHighResContourMeshPreview?.Invoke(highResCM);
                    });
                });
            });
        }

        private RFCCancellationToken _highResCancellationToken;
        /// <summary>
        /// Entry point for every contour refresh. It stops the high-resolution timer and cancels
        /// any high-resolution build. It then rebuilds the sparse mesh if automatic preview is on
        /// or forceUpdate is set. With automatic preview on and no force, an up-to-date preview is
        /// left as it is.
        /// </summary>
        public async void ProcessPlanarChange(bool runInBackGround, bool forceUpdate)
        {
            // Cancel any high res contour mesh creation
            this._highResPreviewTimer.Stop();
            if (this._highResCancellationToken != null)
            {
                this._highResCancellationToken.RequestCancellation();
            }
            if (this._updatePreviewAutomatically || forceUpdate)
            {
                if (this._updatePreviewAutomatically && this.IsPreviewUpToDate() && !forceUpdate)
                {
                    return;
                }


                // After a sparse mesh is built, the high-resolution timer starts if the inputs did
                // not change during the build. Otherwise another background pass is queued on the
                // UI thread to catch up with the latest slider value.
                Action createSparsePreviewAction = () =>
                {
                    this.CreateSparseContourMesh();
                    if (this.IsPreviewUpToDate())
                    {
                        this._highResPreviewTimer.Start();
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => this.ProcessPlanarChange(true, false)));
                    }
                };
                // Background requests never queue. If a sparse task is already running, this
                // request is dropped, and that task's staleness check queues a new pass when it
                // finishes.
                if (runInBackGround)
                {
                    if (!this._createSparsePreviewTask.ShouldAwait())
                    {
                        this._createSparsePreviewTask = Task.Run(createSparsePreviewAction);
                    }
                }
                else
                {
                    // Foreground requests wait for a running sparse task, then build on the
                    // calling thread.
                    if (this._createSparsePreviewTask.ShouldAwait())
                    {
                        await this._createSparsePreviewTask;
                    }
                    this._createSparsePreviewTask = null;
                    createSparsePreviewAction.Invoke();
                }
            }
        }

        /// <summary>
        /// Builds the coarse contour mesh. It samples a square grid over the box face at the slider
        /// value, interpolates stress results on that grid and hands the mesh to the preview
        /// callback.
        /// </summary>
        protected void CreateSparseContourMesh()
        {
            if (!this._hasAttachableRegion)
            {
                return;
            }
            // The inputs are recorded before building, so IsPreviewUpToDate can later tell whether
            // the slider moved during the build.
            this._currentSparsePreviewValue = this._currentSliderValue;
            this._currentSparsePreviewDefinition = this._fixedPlaneDefinition;
            this._currentSparsePreviewStage = this._viewContext.CurrentStage;
            StressGridBoxFieldPointNode stressGridBox = this._stressGridBoxList[this._selectedStressGridBoxIndex];
            if (stressGridBox?.GeometryPrimitiveParameters is PrimitiveBoxParameters box &&
                this._stressGridInterpolators.TryGetValue(stressGridBox.UID, out StressGridBoxInterpolator stressGridInterpolator))
            {
                CAD3DProject proj = this._viewContext.CAD3DProject;
                if (stressGridInterpolator is null) { return; }
                // The interpolator is refreshed for this box and prepared for the stage. If it is
                // not initialized for that stage, no preview is produced.
                stressGridInterpolator.UpdateStressGridBoxInterpolator(stressGridBox);
                stressGridInterpolator.InitializeInterpolationForStage(stressGridBox.UID, proj, this._currentSparsePreviewStage);
                if (!stressGridInterpolator.InterpolationIsInitializedForStage(this._currentSparsePreviewStage)) { return; }

                // The number of samples per side is the largest of the box's three grid spacing
                // values. The same count is used in both in-plane directions.
                int points = Math.Max(stressGridBox.GridSpacingX,
                    Math.Max(stressGridBox.GridSpacingY,
                        stressGridBox.GridSpacingZ));

                Point3D corner0 = box.Corner0;
                Point3D corner1 = box.Corner1;

                // Each step splits a span into points - 1 intervals; for example, X from 0 to 10
                // with 11 points gives a step of 1.
                double xStep = (corner1.X - corner0.X) / (points - 1);
                double yStep = (corner1.Y - corner0.Y) / (points - 1);
                double zStep = (corner1.Z - corner0.Z) / (points - 1);
                double xBase = corner0.X;
                double yBase = corner0.Y;
                double zBase = corner0.Z;

                List<Point3D> coords = new List<Point3D>(points * points);
                List<IndexTriangle> triangles = new List<IndexTriangle>(points * points);

                // The outer loop walks the first in-plane axis and the inner loop the second: X
                // then Y for XY, X then Z for XZ, Y then Z for YZ.
                for (int x = 0; x < points; x++)
                {
                    for (int y = 0; y < points; y++)
                    {
                        switch (this._currentSparsePreviewDefinition)
                        {
                            case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                                {
                                    coords.Add(new Point3D(xBase + x * xStep, yBase + y * yStep, this._currentSparsePreviewValue));
                                    break;
                                }
                            case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                                {
                                    coords.Add(new Point3D(xBase + x * xStep, this._currentSparsePreviewValue, zBase + y * zStep));
                                    break;
                                }
                            case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                                {
                                    coords.Add(new Point3D(this._currentSparsePreviewValue, yBase + x * yStep, zBase + y * zStep));
                                    break;
                                }
                            default:
                                {
                                    break;
                                }

                        }
                        // Each cell not on the last row or column gets two triangles that share
                        // the diagonal between index1 and index2. For example, 3 points per side
                        // give 9 points and 8 triangles.
                        if (y != points - 1 && x != points - 1)
                        {
                            int index0 = x + y * points;
                            int index1 = x + 1 + y * points;
                            int index2 = x + (y + 1) * points;
                            int index3 = x + 1 + (y + 1) * points;
                            triangles.Add(new IndexTriangle(index0, index1, index2));
                            triangles.Add(new IndexTriangle(index3, index2, index1));
                        }
                    }
                }

                // Make sure the stress grid interpolator is set to the correct interpolator
                stressGridInterpolator.StageToInterpolate = this._currentSparsePreviewStage;
                // The interpolator is set to the data type passed to the constructor before
                // results are processed.
                stressGridInterpolator.DataTypeToInterpolate = this._dataType;

                // The sample points are in the box's own frame and are moved into model space in
                // place before the centroid is taken.
                Transformation transf_matrix = stressGridBox.getTransformationMatrix();
                coords.ForEach(point =>
                {
                    point.TransformBy(transf_matrix);
                });
                // The mean of all transformed sample points, passed on as the mesh centroid.
                var meanCenter = coords.Aggregate((total, next) => total = total + next) / coords.Count;
                LORRAVIAContourMesh contourToPreview = this.ProcessContourMeshByRange(this._rangeForResults, stressGridInterpolator, stressGridBox, proj, triangles, coords, meanCenter);
                // The callback runs on the UI thread and is told whether the slider moved while
                // the mesh was built.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this._setContourMeshPreview?.Invoke(contourToPreview, this.IsPreviewUpToDate());
                });
            }
        }

        /// <summary>
        /// General mode passes adding on to the AddPlane subscribers. Fixed mode adds a contour
        /// plane node for the current definition, slider value and box, named from the node count;
        /// two existing planes give Contour Plane 3. It then blanks all three preview geometries.
        /// </summary>
        protected void addButtonHandler(object sender, EventArgs args)
        {
            if (this._isGeneralPlane)
            {
                this.AddPlane?.Invoke(sender, args);
                return;
            }
            int numContourPlanes = this._viewContext.CAD3DProject.GeomGraph.Nodes.Count(n => n is ContourPlaneNode);
            ContourPlaneNodeData curNodeData = new ContourPlaneNodeData(this.FixedPlaneDefinition, this.CurrentSliderValue, this._stressGridBoxList[this._selectedStressGridBoxIndex].UID);
            ContourPlaneNode contourPlaneNode = new ContourPlaneNode("Contour Plane " + (numContourPlanes + 1), this._viewContext.CAD3DProject.GeomGraph, curNodeData);
            contourPlaneNode.EntityType = "Volume";
            this._viewContext.CAD3DProject.GeomGraph.addNode(contourPlaneNode);
            if (this._tempGeom.ContainsNode(this._previewPlaneUID))
            {
                this._viewContext.GetViewForGeometryFromUID(this._previewPlaneUID).ForceNewViewedGeometry(null);
            }
            if (this._tempGeom.ContainsNode(this._contourMeshUID))
            {
                this._viewContext.GetViewForGeometryFromUID(this._contourMeshUID).ForceNewViewedGeometry(null);
            }
            if (this._tempGeom.ContainsNode(this._highResContourMeshUID))
            {
                this._viewContext.GetViewForGeometryFromUID(this._highResContourMeshUID).ForceNewViewedGeometry(null);
            }
        }

        /// <summary>
        /// Cancels any running high-resolution build before the base window handling runs.
        /// </summary>
        public override void cancelButtonHandler(object sender, RoutedEventArgs args)
        {
            if (this._highResCancellationToken != null)
            {
                this._highResCancellationToken.RequestCancellation();
            }
            base.cancelButtonHandler(sender, args);
        }

        /// <summary>
        /// UIDs of the temporary preview nodes for the rectangle, the sparse mesh and the
        /// high-resolution mesh. All three are blanked after a plane is added.
        /// </summary>
        private readonly string _previewPlaneUID;
        private readonly string _contourMeshUID;
        private readonly string _highResContourMeshUID;
        private TemporaryGeometry _tempGeom;
        private CADDocumentViewModel _cadViewModel;
        /// <summary>
        /// Guard flag, set only inside transformCallback while it writes the manipulator pose back.
        /// </summary>
        private bool _isManipulating = false;
        /// <summary>
        /// External shell bounds, or the 0 to 10 cube. They clamp the manipulator and serve as the
        /// region box when one is used.
        /// </summary>
        private Point3D _corner0;
        private Point3D _corner1;
        private string _tempName;
        private PropertyData _tempMat;

        private Action<LORRAVIAContourMesh, bool> _setContourMeshPreview;
        private Action<LORRAVIAContourMesh> _setHighResContourMeshPreview;

        /// <summary>
        /// Passes the sample triangles and points to a results processor built for this box and
        /// project with the view's reference and current stages. It returns the contour mesh for
        /// the given range.
        /// </summary>
        private LORRAVIAContourMesh ProcessContourMeshByRange(ContourRange range, StressGridBoxInterpolator interpolator, StressGridBoxFieldPointNode stress_grid_box, CAD3DProject proj, List<IndexTriangle> triangles, List<Point3D> points, Point3D mesh_centroid)
        {
            LORRAVIA.Contour.GDEContourMeshInterpolatorResultsProcessor ip = new LORRAVIA.Contour.GDEContourMeshInterpolatorResultsProcessor(interpolator, this._viewContext.ReferenceStage, this._viewContext.CurrentStage, stress_grid_box, proj);
            return ip.ProcessContour(this._viewContext, range, triangles, points, mesh_centroid);
        }
    }

}
