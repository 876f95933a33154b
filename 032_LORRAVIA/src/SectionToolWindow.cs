/*
 * Provides the base logic for a modeless WPF window where the user defines vertical cutting
 * sections through a 3D model, either as single planes or as multi-sections whose child planes
 * follow a polyline path. The full constructor clones the cutable entities into a 3D viewport and
 * takes their bounding box. It then builds tree items from copies of the section library. A
 * dictionary keyed by each multi-section's point collection holds the point view models that the
 * path grid, the mouse drawing and the preview polyline all edit. Selection and property changes
 * go through UpdateView, which first calls Cleanup and then redraws planes, section curves and the
 * 2D section viewport. Mouse clicks on the 3D viewport drive a small drawing state machine, and
 * derived classes supply the viewport hosting, the tree selection and the UI load and save.
 */
using Render;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Printing;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using drawingSize = System.Drawing.Size;
using Color = System.Drawing.Color;

using Point3D = devDept.Geometry.Point3D;
using Point2D = devDept.Geometry.Point2D;
using Vector3D = devDept.Geometry.Vector3D;
using Plane = devDept.Geometry.Plane;
using PlaneEquation = devDept.Geometry.PlaneEquation;
using Transformation = devDept.Geometry.Transformation;

using Model = devDept.Eyeshot.Model;
using ObjectManipulator = devDept.Eyeshot.ObjectManipulator;
using colorMethodType = devDept.Eyeshot.Entities.colorMethodType;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Entity = devDept.Eyeshot.Entities.Entity;
using LinearPath = devDept.Eyeshot.Entities.LinearPath;
using LinePattern = devDept.Eyeshot.LinePattern;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for a section tool window.
    /// </summary>
    abstract public class SectionToolWindow : ModelessGeometryWindow
    {
        private const double BOLT_SPACING_FACTOR = 0.05;
        /// <summary>
        /// Scales the bounding-box diagonal into a section tolerance, e.g. a diagonal of 500 gives
        /// 500 × 0.0001 = 0.05.
        /// </summary>
        private const double TOLERANCE_FACTOR = 0.0001;
        /// <summary>
        /// Alpha values (0 to 255) passed to Color.FromArgb: cutting planes at 50, copied model
        /// ambient and specular at 80, and path and curve lines at 200, so lower values draw more
        /// see-through.
        /// </summary>
        private const int SECTION_PLANE_TRANSPARENCY = 50;
        private const int MODEL_TRANSPARENCY = 80;
        private const int LINEAR_PATH_TRANSPARENCY = 200;
        /// <summary>
        /// Passed with the model bounding box to Geometer.getPlanePolygon every time a section
        /// plane polygon is built or checked for validity.
        /// </summary>
        private const double PLANE_SCALE_FACTOR = 1.2;

        /// <summary>
        /// Holds top-level items only; children of a multi-section live in that item's Children
        /// collection. CollectionChanged on this collection keeps
        /// _sectionToolTreeItemsPointsViewModels in step.
        /// </summary>
        private ObservableCollection<SectionToolTreeItem> _sectionToolTreeItems = new ObservableCollection<SectionToolTreeItem>();
        private SectionToolTreeItem _selectedItem;
        /// <summary>
        /// Used as the name of a new section only while the tree is empty; later sections are named
        /// by GetNextSectionName.
        /// </summary>
        private string _newSectionName = "Section 1";
        private System.Windows.Media.Color _newSectionColor = Color.Green.ToMediaColor();
        /// <summary>
        /// Stays -1 until the full constructor derives it from the bounding box.
        /// </summary>
        private double _sectionTolerance = -1;
        /// <summary>
        /// Start index for GetNextSectionName's search; it is only increased, never reset.
        /// </summary>
        private int _sectionNextIndex = 1;
        private bool _isDrawingMode;
        private bool _isDrawingPathMode;
        private bool _isPlanView;
        /// <summary>
        /// Filled by the two clicks of the multi-section start-section drawing: midpoint as U, V, Z
        /// and line angle as Strike in degrees.
        /// </summary>
        private SingleSectionData _startingSectionForMulti = new SingleSectionData();
        /// <summary>
        /// Together with OneRefresh this gates UpdateView and Redraw; when both are false,
        /// selection and edits do not repaint the viewports.
        /// </summary>
        private bool _autoRefresh;

        /// <summary>
        /// Plane meshes added for multi-section children, kept so Cleanup can remove exactly these
        /// entities from the 3D viewport.
        /// </summary>
        private IList<devDept.Eyeshot.Entities.Mesh> _cuttingPlanes = new List<devDept.Eyeshot.Entities.Mesh>();
        /// <summary>
        /// Section curves currently shown in the 3D viewport; Cleanup removes them and clears the
        /// list.
        /// </summary>
        private IList<LinearPath> _sectionPathsIn3D = new List<LinearPath>();
        /// <summary>
        /// Source geometry for the section curves and the 2D section redraw; the 3D viewport shows
        /// clones of their cutable entities.
        /// </summary>
        protected IReadOnlyList<GeometryNodeView> _lstCutableNodeViews;
        protected GeneralViewportLayout _viewport_layout;
        protected GeneralViewportLayout _section_viewport_layout;
        protected Stage _currentStage;
        /// <summary>
        /// Records each cloned cutable entity with the visibility it had before
        /// LoadEntitiesTo3DViewport forced it visible.
        /// </summary>
        protected Dictionary<Entity, bool> cutableEntityVisibilityState = new Dictionary<Entity, bool>();
        protected Dictionary<Entity, bool> visibleEntityVisibilityState = new Dictionary<Entity, bool>();
        /// <summary>
        /// Midpoint of the model bounding box; new single sections start here and the horizontal
        /// picking plane passes through it.
        /// </summary>
        protected Point3D _modelCenter;
        protected bool _validGeometry;
        protected ICAD3DProject _cad3DProject;
        /// <summary>
        /// Preview polyline shared by path drawing and tree updates; UpdateLinearPathInViewport
        /// creates it through a ref when null and updates it in place otherwise, and null means it
        /// is not in the viewport.
        /// </summary>
        protected LinearPath _multiSectionPath;
        protected UserInterface.LORRAVIADataGrid _pathDataGrid;
        /// <summary>
        /// Set true by refreshButtonHandler around a single UpdateView call, so one repaint happens
        /// even when AutoRefresh is off.
        /// </summary>
        public bool OneRefresh = false;
        private devDept.Eyeshot.MaterialKeyedCollection _lstMaterials;
        /// <summary>
        /// Keyed by the point collection object itself; ObservableCollection keeps reference
        /// equality, so two multi-sections with equal points still have separate entries. Only
        /// top-level multi-section data is registered.
        /// </summary>
        private Dictionary<ObservableCollection<Point3D>, ObservableCollectionViewModel<Point3D, Point3DViewModel>> _sectionToolTreeItemsPointsViewModels;
        #region misc private variables
        /// <summary>
        /// Horizontal plane through the model centre with a Z normal; every ScreenToPlane call
        /// projects mouse positions onto it.
        /// </summary>
        private PlaneEquation _horizontalPlane;
        private devDept.Eyeshot.ObjectManipulator _objectManipulator;
        /// <summary>
        /// Plane polygon of the selected top-level single section; UpdateActivePlane removes the
        /// previous one before adding a new one.
        /// </summary>
        protected Mesh _activePlane;
        protected String _defaultLayerName;
        /// <summary>
        /// Bounding box corners set by LoadEntitiesTo3DViewport; they stay at the origin when no
        /// entities were loaded.
        /// </summary>
        private Point3D _modelMin;
        private Point3D _modelMax;
        private double _sectionDefaultWidth;
        private double _sectionDefaultHeight;
        #endregion

        #region view settings
        protected abstract void AttachViewportLayoutsToWFH();
        #endregion

        #region drawing states
        /// <summary>
        /// Single sections go SingleSectionDrawFirstPt, then SingleSectionDrawSecondPt, then None.
        /// A multi start section goes StartingSectionFirstPt, then StartingSectionSecondPt, then
        /// None. Path drawing enters MultiSectionDrawPolyline directly and stays there until done
        /// or cancelled.
        /// </summary>
        private enum DrawingState
        {
            None,
            SingleSectionDrawFirstPt,
            SingleSectionDrawSecondPt,
            MultiSectionDrawStartingSectionFirstPt,
            MultiSectionDrawStartingSectionSecondPt,
            MultiSectionDrawFirstSegment,
            MultiSectionDrawPolyline,
        }
        private DrawingState _drawingState;
        #endregion

        #region drawing private helper variables
        /// <summary>
        /// Clicked points on the horizontal plane; EnterDrawingMode resets both to null before a
        /// new drawing starts.
        /// </summary>
        private Point3D _drawSectionFirstPt;
        private Point3D _drawSectionSecondPt;
        /// <summary>
        /// Rubber-band line from the first clicked point to the cursor, removed again by
        /// ClearPathEntites.
        /// </summary>
        private LinearPath _startSectionLine;
        #endregion

        /// <summary>
        /// Base constructor setting up the viewports and the view models of the multi section paths
        /// </summary>
        public SectionToolWindow(Window parent, ICAD3DProject cad3DProject, Units units) : base(parent, cad3DProject?.GeomGraph?.GlobalOffset)
        {
            // Subscribed here, in the chained constructor, so the points dictionary already
            // receives the items that InitializeTreeItems adds in the full constructor.
            SectionToolTreeItems.CollectionChanged += SectionToolTreeItemsCollectionChanged;
            _sectionToolTreeItemsPointsViewModels = new Dictionary<ObservableCollection<Point3D>, ObservableCollectionViewModel<Point3D, Point3DViewModel>>();

            // Multi section path converter - maps a point coordinate list model to an observablecollectionviewmodel of Point3DViewModels
            Func<ObservableCollection<Point3D>, ObservableCollectionViewModel<Point3D, Point3DViewModel>> pointListModelToViewModelFunc = pointListModel =>
            {
                // Find the point list viewmodel corresponding to this point list model (should be keyed by the list)
                ObservableCollectionViewModel<Point3D, Point3DViewModel> pointListViewModel;
                // TryGetValue leaves the view model null when the collection is not registered, so
                // the converter yields null for such lists.
                _sectionToolTreeItemsPointsViewModels.TryGetValue(pointListModel, out pointListViewModel);
                return (pointListViewModel);
            };
            PointListViewModelConverter = new ObservableCollectionViewModelConverter<Point3D, Point3DViewModel>(pointListModelToViewModelFunc);
            // Registered as a window resource so bindings can look the converter up by this key.
            Resources.Add("PointListViewModelConverter", PointListViewModelConverter);

            AutoRefresh = true;
            OneRefresh = false;
            _cad3DProject = cad3DProject;
            UnitsObj = units;
            // The viewports are created here, before the full constructor body loads entities into
            // them; the Loaded handler attaches them to their hosts later.
            Loaded += SectionToolWindow_Loaded;
            InitializeViewports();
            this.Closed += SectionToolWindow_Closed;
            // These handlers are removed again in SectionToolWindow_Closed.
            CommandList.DoneMenuEventHandler += Done_Click;
            CommandList.CancelMenuEventHandler += Cancel_Click;
        }

        /// <summary>
        /// Real constructor to use in derived classes
        /// </summary>
        public SectionToolWindow(Window parent, ICollectionView sectionDataLibrary, SectionData selectedSectionData, IReadOnlyList<GeometryNodeView> lstCutableNodeViews, devDept.Eyeshot.MaterialKeyedCollection lstMaterials,
                                ICAD3DProject cad3DProject, Stage currentStage, Units units) :
            this(parent, cad3DProject, units)
        {
            // The order matters here. LoadEntitiesTo3DViewport sets _modelMin and _modelMax, which
            // the centre, the plane validity check in checkValidPlanes, the picking plane and the
            // tolerance all read.
            _lstMaterials = lstMaterials;
            _currentStage = currentStage;
            _lstCutableNodeViews = lstCutableNodeViews;
            LoadEntitiesTo3DViewport(_lstCutableNodeViews, _lstMaterials, out _modelMax, out _modelMin);
            // E.g. min (0, 0, 0) and max (100, 60, 20) give a centre of (50, 30, 10).
            _modelCenter = (_modelMax + _modelMin) / 2.0;
            InitializeTreeItems(sectionDataLibrary, selectedSectionData);
            // Flags tree items whose planes do not meet the model box, so Okay can reject them
            // before the window closes.
            checkValidPlanes();
            _horizontalPlane = new PlaneEquation(_modelCenter, Vector3D.AxisZ);
            _sectionTolerance = CalculateSectionTolerance(_modelMax, _modelMin);
            _sectionDefaultWidth = Point3D.Distance(_modelMin, _modelMax);
            _sectionDefaultHeight = (_modelMax.Z - _modelMin.Z) * 1.3;
        }

        /// <summary>
        /// Called after the selection changes, once the item is loaded and the view updated.
        /// </summary>
        protected abstract void UpdateUI();

        /// <summary>
        /// Used after adding or deleting an item to select it in the derived class's tree view.
        /// </summary>
        protected abstract void SelectItemFromTreeView(SectionToolTreeItem item);

        /// <summary>
        /// Receives the previously selected item's data when the selection changes, and the current
        /// item's data in Okay, which may be null when nothing is selected.
        /// </summary>
        protected abstract void SaveFromUI(SectionData data);

        protected abstract void LoadToUI(SectionData data);

        /// <summary>
        /// Invoked on a right click in the 3D viewport while path drawing is active.
        /// </summary>
        protected abstract void ShowViewportContextMenu();

        /// <summary>
        /// Called before redrawing when a single section's U, V, Z, Strike or Colour changes.
        /// </summary>
        protected abstract void ClearResults();

        #region properties
        public ObservableCollection<SectionToolTreeItem> SectionToolTreeItems
        {
            get
            {
                return _sectionToolTreeItems;
            }
            set
            {
                if (_sectionToolTreeItems != value)
                {
                    _sectionToolTreeItems = value;
                    NotifyPropertyChanged("SectionDataCollection");
                }
            }
        }

        #region viewmodel converters
        public ObservableCollectionViewModelConverter<Point3D, Point3DViewModel> PointListViewModelConverter { get; private set; }
        #endregion

        public Units UnitsObj { get; set; }

        public string NewSectionName
        {
            get
            {
                return _newSectionName;
            }
            set
            {
                if (_newSectionName != value)
                {
                    _newSectionName = value;
                    NotifyPropertyChanged("NewSectionName");
                }
            }
        }

        public System.Windows.Media.Color NewSectionColor
        {
            get
            {
                return _newSectionColor;
            }
            set
            {
                if (_newSectionColor != value)
                {
                    _newSectionColor = value;
                    NotifyPropertyChanged("NewSectionColor");
                }
            }
        }

        /// <summary>
        /// Also raises SelectedSingleItem and SelectedMultiItem, since both are derived from this
        /// value.
        /// </summary>
        public SectionToolTreeItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                    NotifyPropertyChanged("SelectedSingleItem");
                    NotifyPropertyChanged("SelectedMultiItem");
                }
            }
        }

        /// <summary>
        /// Null when nothing is selected or a multi-section is selected; a multi-section child is a
        /// SectionToolSingleTreeItem, so it is returned here.
        /// </summary>
        public SectionToolSingleTreeItem SelectedSingleItem
        {
            get
            {
                return _selectedItem as SectionToolSingleTreeItem;
            }
        }

        public SectionToolMultiTreeItem SelectedMultiItem
        {
            get
            {
                return _selectedItem as SectionToolMultiTreeItem;
            }
        }

        /// <summary>
        /// Section used as the starting point for creating a multi-section
        /// </summary>
        public SingleSectionData StartingSectionForMulti
        {
            get
            {
                return _startingSectionForMulti;
            }
            set
            {
                if (_startingSectionForMulti != value)
                {
                    _startingSectionForMulti = value;
                    NotifyPropertyChanged("StartingSectionForMulti");
                }
            }
        }

        /// <summary>
        /// DrawSectionButton_Click reads this flag to decide between entering and leaving drawing,
        /// so it must already hold the new state when that handler runs.
        /// </summary>
        public bool IsDrawingMode
        {
            get
            {
                return _isDrawingMode;
            }
            set
            {
                if (_isDrawingMode != value)
                {
                    _isDrawingMode = value;
                    NotifyPropertyChanged("IsDrawingMode");
                }
            }
        }

        public bool IsDrawingPathMode
        {
            get
            {
                return _isDrawingPathMode;
            }
            set
            {
                if (_isDrawingPathMode != value)
                {
                    _isDrawingPathMode = value;
                    NotifyPropertyChanged("IsDrawingPathMode");
                }
            }
        }

        public bool IsPlanView
        {
            get
            {
                return _isPlanView;
            }
            set
            {
                if (_isPlanView != value)
                {
                    _isPlanView = value;
                    NotifyPropertyChanged("IsPlanView");
                }
            }
        }

        /// <summary>
        /// Unlike the other setters this one raises the notification even when the value does not
        /// change.
        /// </summary>
        public bool AutoRefresh
        {
            get
            {
                return _autoRefresh;
            }
            set
            {
                _autoRefresh = value;
                NotifyPropertyChanged("AutoRefresh");
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Flattens the tree into a library list, each top-level item followed by its children in
        /// order, e.g. [single A, multi M with c1, c2] gives [A, M, c1, c2]. Each item's Data is
        /// read before Detach is called on it.
        /// </summary>
        public IList<SectionData> CollectAndDetachSectionDataFromTreeItems()
        {
            IList<SectionData> sectionDataLibrary = new List<SectionData>();
            foreach (var item in SectionToolTreeItems)
            {
                var data = item.Data;
                item.Detach();
                sectionDataLibrary.Add(data);
                if (item is SectionToolMultiTreeItem multiItem)
                {
                    foreach (var childItem in multiItem.Children)
                    {
                        var childData = childItem.Data;
                        childItem.Detach();
                        sectionDataLibrary.Add(childData);
                    }
                }
            }

            return sectionDataLibrary;
        }

        /// <summary>
        /// A null transformation is invalid; otherwise a default plane is transformed and counts as
        /// valid only when Geometer.getPlanePolygon finds a polygon for it inside the model box.
        /// </summary>
        private bool isPlaneValid(Transformation t)
        {
            bool valid = true;
            if (t == null)
                valid = false;
            else
            {
                Plane plane = new Plane();
                plane.TransformBy(t);
                valid = Geometer.getPlanePolygon(_modelMin, _modelMax, plane, PLANE_SCALE_FACTOR) != null;
            }
            return valid;
        }

        /// <summary>
        /// Flags each top-level single section and each multi-section child; the multi-section item
        /// itself is not re-evaluated here.
        /// </summary>
        private void checkValidPlanes()
        {
            foreach (var item in SectionToolTreeItems)
            {
                if (item is SectionToolMultiTreeItem )
                {
                    // The foreach casts every child to SectionToolSingleTreeItem.
                    foreach (SectionToolSingleTreeItem child in (item as SectionToolMultiTreeItem).Children)
                    {
                        SingleSectionData data = child.Data as SingleSectionData;
                        if (data != null)
                        {
                            child.IsInvalid = !isPlaneValid(data.GetTransformation(false));
                        }
                    }
                }
                else
                {
                    SingleSectionData data = item.Data as SingleSectionData;
                    if (data != null)
                    {
                        item.IsInvalid = !isPlaneValid(data.GetTransformation(false));
                    }
                }
            }
        }

        /// <summary>
        /// Closes the window only after three checks pass: the derived result check, the current UI
        /// settings saved into the selected data, and no invalid plane in the tree.
        /// </summary>
        public override void Okay()
        {
            // Invoke overrideable confirmation
            if (!CheckResultsAndWarn())
            {
                return;
            }

            SaveFromUI(SelectedItem?.Data); // save last used settings (if anything has changed)
            bool found_invalid_plane = false;
            // An invalid child stops the inner loop; either an invalid child or an invalid
            // top-level item shows the message and returns, so the window stays open.
            foreach (var item in SectionToolTreeItems)
            {
                if (item is SectionToolMultiTreeItem)
                {
                    // loop over the children
                    foreach (SectionToolSingleTreeItem child in (item as SectionToolMultiTreeItem).Children)
                    {
                        if (child.IsInvalid)
                        {
                            found_invalid_plane = true;
                            break;
                        }
                    }
                }
                if (item.IsInvalid)
                {
                    found_invalid_plane = true;
                }
                if (found_invalid_plane)
                {
                    MessageBox.Show("Invalid sections defined. Please correct or delete invalid sections.");
                    return;
                }
            }
            base.Okay();
        }
        #endregion

        #region section curve parameter helpers
        /// <summary>
        /// Default returns true; when an override returns false, Okay returns before saving or
        /// closing.
        /// </summary>
        protected virtual bool CheckResultsAndWarn()
        {
            // Optional check of the current results.
            // Over ride in the derived class to perform any checks, e.g. 
            // - overstressed
            // - specified depth outside calculated range
            bool is_good_to_save = true;

            return is_good_to_save;
        }


        /// <summary>
        /// Overridable factories let derived windows create their own section data types for new
        /// items.
        /// </summary>
        protected virtual SingleSectionData InstantiateSingleSectionData()
        {
            return new SingleSectionData();
        }

        protected virtual MultiSectionData InstantiateMultiSectionData()
        {
            return new MultiSectionData();
        }

        #endregion

        #region viewport updates
        /// <summary>
        /// Clears and updates the contents of 2D section viewport with the given sectionData.
        /// </summary>
        protected virtual void Redraw(devDept.Eyeshot.Model sectionViewportLayout, SectionData sectionData, Stage currentStage, IReadOnlyList<GeometryNodeView> lstCutableNodeViews)
        {
            // Delegates the clearing and drawing of the 2D section viewport to
            // SectionViewerHelper, but only while a refresh is allowed.
            if (AutoRefresh || OneRefresh)
            {
                SectionViewerHelper.RedrawSectionViewportWithSectionData(sectionViewportLayout, sectionData, currentStage, lstCutableNodeViews);
            }
        }
        #endregion

        #region add section data button clicks
        protected virtual void AddSingleSection()
        {
            // The new section starts at the model centre with the default strike of the data type.
            SingleSectionData data = InstantiateSingleSectionData();
            data.U = _modelCenter.X;
            data.V = _modelCenter.Y;
            data.Z = _modelCenter.Z;

            // The first section gets NewSectionName ("Section 1" by default) and NewSectionColor.
            // Later sections get a unique generated name and a palette colour chosen by the
            // current count.
            if (SectionToolTreeItems.Count == 0)
            {
                data.Name = NewSectionName;
                data.Colour = NewSectionColor;
            }
            else
            {
                data.Name = GetNextSectionName();
                data.Colour = GetNextColor();
            }

            SectionToolTreeItem item = new SectionToolSingleTreeItem(data);
            // Adding to SectionToolTreeItems fires CollectionChanged before the item is selected.
            SectionToolTreeItems.Add(item);
            SelectItemFromTreeView(item);
        }
        #endregion

        #region viewport updates
        /// <summary>
        /// Central repaint. It clears what earlier updates drew, then draws by item type: a
        /// top-level single gets the active plane and the manipulator, a multi-section child gets a
        /// plain plane, and both get 3D section curves and a 2D redraw. A multi-section gets all
        /// child planes, the first child in 2D and its path polyline.
        /// </summary>
        protected void UpdateView(SectionToolTreeItem item, bool redraw_2d_section_view = true)
        {
            if (AutoRefresh || OneRefresh)
            {
                // When redraw_2d_section_view is false, the 2D viewport and its overlay text keep
                // their current contents.
                Cleanup(redraw_2d_section_view);
                if (item != null)
                {
                    if (item is SectionToolSingleTreeItem)
                    {
                        var singleTreeItem = item as SectionToolSingleTreeItem;
                        var singleSectionData = item.Data as SingleSectionData;
                        // A non-null Parent marks a child of a multi-section, which is shown as a
                        // fixed plane without the object manipulator.
                        if (singleTreeItem.Parent != null)
                        {
                            // multi-section child
                            AddPlaneToViewport(singleSectionData, singleSectionData.Colour.ToDrawingColor());

                        }
                        else
                        {
                            // The active plane uses GetTransformation(false), while the
                            // manipulator below is given GetTransformation(true).
                            UpdateActivePlane(singleSectionData.GetTransformation(false), singleSectionData.Colour.ToDrawingColor());
                            _objectManipulator.Enable(null, true);
                            _objectManipulator.Transformation = singleSectionData.GetTransformation(true);
                        }
                        // Curves are rebuilt from the cutable node views for this plane, then
                        // drawn at line transparency and recorded in _sectionPathsIn3D for the
                        // next Cleanup.
                        var lstSectionPath = GetSectionLinearPathEntities(singleSectionData);
                        AddSectionPathsTo3DViewport(lstSectionPath, singleSectionData.Colour.ToDrawingColor());
                        Redraw(_section_viewport_layout, singleSectionData, _currentStage, _lstCutableNodeViews);
                    }
                    else if (item is SectionToolMultiTreeItem)
                    {
                        var multiTreeItem = item as SectionToolMultiTreeItem;
                        foreach (var childItem in multiTreeItem.Children)
                        {
                            var childData = childItem.Data as SingleSectionData;
                            AddPlaneToViewport(childData, childData.Colour.ToDrawingColor());
                        }
                        if (redraw_2d_section_view)
                        {
                            // Only the first child is shown in the 2D view; with no children a
                            // hint text is shown instead.
                            if (multiTreeItem.Children.Count > 0)
                                Redraw(_section_viewport_layout, multiTreeItem.Children[0].Data, _currentStage, _lstCutableNodeViews);
                            else
                                AddTextToViewportLayout(_section_viewport_layout, "Create Sub-Sections to View");
                        }

                        var multiSectionData = item.Data as MultiSectionData;
                        // Add the multi-sect path to the viewport - make sure multisect path is actually in the model otherwise adding it will cause issues

                        if (_sectionToolTreeItemsPointsViewModels.ContainsKey(multiSectionData.MultiSectionPathPts))
                        {
                            // The polyline vertices are read from the view models' Model3D values,
                            // in list order.
                            Point3D[] arraymount = _sectionToolTreeItemsPointsViewModels[multiSectionData.MultiSectionPathPts].Select(pvm => pvm.Model3D).ToArray();
                            UpdateLinearPathInViewport(arraymount, _viewport_layout, multiSectionData.Colour.ToDrawingColor(), ref _multiSectionPath);
                        }

                        _viewport_layout.Invalidate();
                    }
                }
                else
                {
                    AddTextToViewportLayout(_section_viewport_layout, "Create Section to View");
                }
            }
        }

        /// <summary>
        /// Rebuilds the shared preview polyline from the multi-section's registered points; a null
        /// item or an unregistered collection changes nothing.
        /// </summary>
        protected void UpdateLinearPathWithTreeItem(SectionToolMultiTreeItem sectionToolMultiTreeItem, devDept.Eyeshot.Model viewportLayout, ref LinearPath path)
        {
            if (sectionToolMultiTreeItem != null)
            {
                var multiSectionData = sectionToolMultiTreeItem.Data as MultiSectionData;
                if (_sectionToolTreeItemsPointsViewModels.ContainsKey(multiSectionData.MultiSectionPathPts))
                {
                    Point3D[] pointslist = _sectionToolTreeItemsPointsViewModels[multiSectionData.MultiSectionPathPts].Select(pvm => pvm.Model3D).ToArray();
                    UpdateLinearPathInViewport(pointslist, _viewport_layout, multiSectionData.Colour.ToDrawingColor(), ref path);
                }
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Viewports must be attached before the manipulator is configured and the camera set,
        /// because both act on the live 3D viewport.
        /// </summary>
        protected void SectionToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AttachViewportLayoutsToWFH();
            InitializeObjectManipulator(_viewport_layout);

            SelectItemFromTreeView(SelectedItem);
            SetModelAsPerspectiveView();
        }

        /// <summary>
        /// Each drag step clamps the manipulator into the model box and redraws the active plane
        /// from its transformation, so the plane follows the mouse before the data is updated on
        /// MouseUp.
        /// </summary>
        protected void ObjectManipulator_MouseDrag(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            // Ensure that the location of the object manipulator stays within the boundary of the box, the z-value will always 
            // locked to the mean z-value.
            ClipObjectManipulatorLocationToBoxAndLockZ(_modelMax, _modelMin, _objectManipulator);

            // The colour comes from SelectedSingleItem, the item for which UpdateView enabled the
            // manipulator.
            UpdateActivePlane(_objectManipulator.Transformation, (SelectedSingleItem.Data as SingleSectionData).Colour.ToDrawingColor());
        }

        /// <summary>
        /// The manipulator's final transformation is written into the selected section's data, then
        /// the whole view is rebuilt from that data.
        /// </summary>
        protected void ObjectManipulator_MouseUp(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            var objectManipulator = sender as devDept.Eyeshot.ObjectManipulator;
            var item = SelectedSingleItem;
            UpdateTreeItemFromObjectManipulator(objectManipulator, ref item);
            UpdateView(SelectedSingleItem);
        }

        /// <summary>
        /// The old item is unhooked and its UI values saved, then the new item is loaded and
        /// hooked, and only after that are the view and UI refreshed.
        /// </summary>
        protected void SectionTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SectionToolTreeItem oldItem = e.OldValue as SectionToolTreeItem;
            if (oldItem != null)
            {
                // unsubscribe old item PropertyChanged
                oldItem.PropertyChanged -= TreeItem_PropertyChanged;
                SaveFromUI(oldItem.Data);
            }
            if (e.NewValue != null)
            {
                SelectedItem = e.NewValue as SectionToolTreeItem;
                LoadToUI(SelectedItem.Data);
                SelectedItem.PropertyChanged += TreeItem_PropertyChanged;
            }
            UpdateView(SelectedItem);
            UpdateUI();
        }

        /// <summary>
        /// Multi-section items react to layout properties and path changes; single items and
        /// children react to position, strike and colour. Other property names are ignored.
        /// </summary>
        protected void TreeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is SectionToolMultiTreeItem)
            {
                SectionToolMultiTreeItem item = sender as SectionToolMultiTreeItem;

                // Colour or section creation element has changed by the user the tree item must be updated
                if (e.PropertyName == "Colour" || e.PropertyName == "NumSections" || 
                    e.PropertyName == "CreationMode" || e.PropertyName == "NumSectionsPerSegment" || e.PropertyName == "UseLastVertexForLastSection")
                {
                    bool redraw2DViewport = false;
                    // Update the children.
                    item.UpdateChildren();

                    if (e.PropertyName == "CreationMode" || e.PropertyName == "NumSections" || e.PropertyName == "NumSectionsPerSegment")
                    {
                        // child count has changed we want to remove invalid datasets
                        List<SectionToolSingleTreeItem> childrenToRemove = item.Children.ToList();
                        foreach (var child in childrenToRemove)
                        {
                            // Update the 2d viewport - we only need to check this if the number of sections have changed.
                            if (!SectionViewerHelper.RedrawSectionViewportWithSectionData(_section_viewport_layout, child.Data, _currentStage, _lstCutableNodeViews))
                            {
                                // Check for an invalid plane and delete that child if it is invalid
                                item.Children.Remove(child);
                            }
                        }

                        // Create the new plane for this section
                        if (ShouldUpdate2DViewportBasedOnNumSections(item))
                        {
                            redraw2DViewport = true;
                        }
                        redraw2DViewport = true;
                    }

                    // The 2D view is only redrawn for count-related changes; a colour or
                    // UseLastVertexForLastSection change keeps the current 2D contents.
                    UpdateView(item, redraw2DViewport);
                }
                else if (e.PropertyName == "MultiSectionPathPtsCollectionChanged" || e.PropertyName == "MultiSectionPathPts")
                {
                    // Handle multisection path update
                    UpdateLinearPathWithTreeItem(item, _viewport_layout, ref _multiSectionPath);
                }
            }
            else if (e.PropertyName == "U" || e.PropertyName == "V" || e.PropertyName == "Z" || e.PropertyName == "Strike" || e.PropertyName == "Colour")
            {
                // Single section treeitem or multi section child
                SectionToolTreeItem item = sender as SectionToolTreeItem;
                // Results are cleared before the redraw, because the section geometry they were
                // computed for has changed.
                ClearResults();
                UpdateView(item);
            }
        }

        /// <summary>
        /// True when the count crosses between none and one section, e.g. 0 children with
        /// NumSections 1, or 1 child with NumSections 0. Other counts, other creation modes and
        /// non-multi data give false.
        /// </summary>
        private bool ShouldUpdate2DViewportBasedOnNumSections(SectionToolMultiTreeItem multiTreeItem)
        {
            var multiSectionData = multiTreeItem.Data as MultiSectionData;
            if (multiSectionData != null)
            {
                if (multiSectionData.CreationMode == MultiSectionData.SectionCreationMode.TotalNumberOfSections)
                {
                    return (multiTreeItem.Children.Count == 0 && multiSectionData.NumSections == 1 ||
                            multiTreeItem.Children.Count == 1 && multiSectionData.NumSections == 0);
                }
                else if (multiSectionData.CreationMode == MultiSectionData.SectionCreationMode.OnEachSegment)
                {
                    return (multiTreeItem.Children.Count == 0 && multiSectionData.NumSectionsPerSegment == 1 ||
                            multiTreeItem.Children.Count == 1 && multiSectionData.NumSectionsPerSegment == 0);
                }
            }
            return false;
        }

        protected void AddSingleSectionButton_Click(object sender, RoutedEventArgs e)
        {
            // No section is added when ValidateParameters returns false.
            if (!ValidateParameters())
                return;

            // Prepare the single section data. The default value for a section data is in the plot section.
            AddSingleSection();
        }

        protected void AddMultiSectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateParameters())
            {
                return;
            }

            // Prepare the single section data. The default value for a section data is in the plot section.
            SectionData data = InstantiateMultiSectionData();

            if (SectionToolTreeItems.Count == 0)
            {
                data.Name = NewSectionName;
                data.Colour = NewSectionColor;
            }
            else
            {
                // If there already is a section, the name and colour will be assigned.
                data.Colour = GetNextColor();
                data.Name = GetNextSectionName();
            }

            SectionToolTreeItem item = new SectionToolMultiTreeItem(data as MultiSectionData);
            SectionToolTreeItems.Add(item);

            SelectItemFromTreeView(item);
        }

        /// <summary>
        /// Deletes the selected top-level item unless a graph node uses its ID, then selects the
        /// item now at the same index, or the one before it when the last item was removed.
        /// </summary>
        protected void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null)
            {
                int prevSelectedIndex = SectionToolTreeItems.IndexOf(SelectedItem);
                if (!CheckSectionDataUsedInSectionNode(SelectedItem.Data))
                {
                    SectionToolTreeItems.Remove(SelectedItem);
                    // E.g. with three items, deleting index 2 leaves two, so the index becomes 1.
                    // Deleting the only item gives -1, which clears the selection and shows the
                    // hint text.
                    if (prevSelectedIndex == SectionToolTreeItems.Count)
                        prevSelectedIndex--;
                    if (prevSelectedIndex >= 0)
                    {
                        SelectItemFromTreeView(SectionToolTreeItems[prevSelectedIndex]);
                    }
                    else
                    {
                        SelectedItem = null;
                        UpdateView(null);
                    }
                }
                else
                {
                    MessageBox.Show("Section Data can not be deleted because it's being used in a Section Node.");
                }
            }

        }
        #endregion

        #region viewport peripherals
        protected void TopViewButton_Click(object sender, RoutedEventArgs e)
        {
            SetModelAsTopView();
        }

        protected void PerspectiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            SetModelAsPerspectiveView();
        }
        #endregion

        #region viewport mouse clicks

        /// <summary>
        /// A right click in path mode opens the context menu; left clicks in either drawing mode
        /// advance the state machine, and other buttons do nothing.
        /// </summary>
        protected void _3DViewportLayout_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (IsDrawingPathMode && e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ShowViewportContextMenu();
            }
            else if (IsDrawingMode || IsDrawingPathMode)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    switch (_drawingState)
                    {
                        default:    // nothing to do
                            break;

                        #region Single section edit
                        case DrawingState.SingleSectionDrawFirstPt:
                            {
                                // The click is projected onto the horizontal plane through the
                                // model centre.
                                _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out _drawSectionFirstPt);
                                _drawingState = DrawingState.SingleSectionDrawSecondPt;
                                break;
                            }
                        case DrawingState.SingleSectionDrawSecondPt:
                            {
                                var pt1 = _drawSectionFirstPt;
                                // Both points are lifted to the model's top Z. The angle is atan2
                                // of the drawn line, used as the strike in degrees, e.g. (0, 0) to
                                // (10, 10) gives 45°. The midpoint (5, 5) becomes the position,
                                // and clipping then moves it into the box and sets Z to the box
                                // middle.
                                pt1.Z = _modelMax.Z;
                                _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out _drawSectionSecondPt);
                                var pt2 = _drawSectionSecondPt;
                                pt2.Z = _modelMax.Z;
                                var diff = pt2 - pt1;
                                var angle = Math.Atan2(diff.Y, diff.X);
                                var position = (pt2 + pt1) / 2.0;
                                UpdateObjectManipulatorTransformation(position, angle * 180 / Math.PI);
                                ClipObjectManipulatorLocationToBoxAndLockZ(_modelMax, _modelMin, _objectManipulator);
                                var item = SelectedItem as SectionToolSingleTreeItem;
                                // The tree item is updated with TreeItem_PropertyChanged unhooked,
                                // so the redraw happens once, through the UpdateView call that
                                // follows.
                                UpdateTreeItemFromObjectManipulator(_objectManipulator, ref item);
                                UpdateView(SelectedItem);
                                ExitDrawingMode();
                                break;
                            }
                        #endregion
                        #region Multi section edit
                        case DrawingState.MultiSectionDrawStartingSectionFirstPt:
                            {
                                _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out _drawSectionFirstPt);
                                _drawingState = DrawingState.MultiSectionDrawStartingSectionSecondPt;
                                break;
                            }
                        case DrawingState.MultiSectionDrawStartingSectionSecondPt:
                            {
                                // Also re-reads the second point from the mouse and moves the
                                // rubber-band line to it.
                                UpdateStartSectionLineEndPt(e.Location);
                                var pt1 = _drawSectionFirstPt;
                                pt1.Z = _modelMax.Z;
                                _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out _drawSectionSecondPt);
                                var pt2 = _drawSectionSecondPt;
                                pt2.Z = _modelMax.Z;
                                var diff = pt2 - pt1;
                                var angle = Math.Atan2(diff.Y, diff.X);
                                var position = (pt2 + pt1) / 2.0;
                                // The starting section keeps the unclipped midpoint at the model's
                                // top Z, with the strike taken from the drawn line's angle.
                                StartingSectionForMulti.U = position.X;
                                StartingSectionForMulti.V = position.Y;
                                StartingSectionForMulti.Z = position.Z;
                                StartingSectionForMulti.Strike = angle * 180 / Math.PI;

                                if (SelectedMultiItem != null)
                                {
                                    // The midpoint becomes the first vertex of the selected
                                    // multi-section's path.
                                    _sectionToolTreeItemsPointsViewModels[(SelectedMultiItem.Data as MultiSectionData).MultiSectionPathPts].Add(new Point3DViewModel(position));
                                }
                                ExitDrawingMode();
                                break;
                            }
                        case DrawingState.MultiSectionDrawFirstSegment:
                            {
                                Point3D position;
                                _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out position);
                                var projection = GetProjectionPtOnSegmentCenterNormal(_drawSectionFirstPt, _drawSectionSecondPt, position);

                                if (SelectedMultiItem != null)
                                {
                                    _sectionToolTreeItemsPointsViewModels[(SelectedMultiItem.Data as MultiSectionData).MultiSectionPathPts].Add(new Point3DViewModel(projection));
                                }

                                _drawingState = DrawingState.MultiSectionDrawPolyline;
                                break;
                            }
                        // Each left click appends a vertex at the model's top Z; MouseMove draws
                        // the preview to the cursor between clicks.
                        case DrawingState.MultiSectionDrawPolyline:
                            {
                                Point3D position;
                                _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out position);

                                Point3D boxMin = new Point3D();
                                Point3D boxMax = new Point3D();

                                EntityOperators.Custom.BoundingBoxOfEntities(_viewport_layout.Entities, ref boxMax, ref boxMin);

                                position.Z = _modelMax.Z;

                                if (SelectedMultiItem != null)
                                {
                                    _sectionToolTreeItemsPointsViewModels[(SelectedMultiItem.Data as MultiSectionData).MultiSectionPathPts].Add(new Point3DViewModel(position));
                                }
                                break;
                            }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Only the preview is updated here, never the data: the rubber-band line while a section's
        /// second point is pending, and in polyline mode the committed vertices plus the cursor.
        /// </summary>
        protected void _3DViewportLayout_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (IsDrawingMode || IsDrawingPathMode)
            {
                switch (_drawingState)
                {
                    case DrawingState.MultiSectionDrawStartingSectionFirstPt:
                    default:    // nothing to do
                        break;

                    case DrawingState.SingleSectionDrawSecondPt:
                    case DrawingState.MultiSectionDrawStartingSectionSecondPt:
                        {
                            // Skipped until a first point exists; EnterDrawingMode resets it to
                            // null.
                            if (_drawSectionFirstPt != null)
                            {
                                UpdateStartSectionLineEndPt(e.Location);
                            }
                            break;
                        }
                    case DrawingState.MultiSectionDrawFirstSegment:
                        {
                            Point3D position;
                            _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out position);
                            var center = (_drawSectionFirstPt + _drawSectionSecondPt) / 2.0;
                            var projection = GetProjectionPtOnSegmentCenterNormal(_drawSectionFirstPt, _drawSectionSecondPt, position);

                            Point3D[] pts = { center, projection };
                            UpdateLinearPathInViewport(pts, _viewport_layout, SelectedItem.Data.Colour.ToDrawingColor(), ref _multiSectionPath);
                            break;
                        }
                    case DrawingState.MultiSectionDrawPolyline:
                        {
                            Point3D position;
                            _viewport_layout.ScreenToPlane(e.Location, _horizontalPlane, out position);
                            position.Z = _modelMax.Z;

                            if (SelectedMultiItem != null)
                            {
                                MultiSectionData multiSectData = SelectedMultiItem.Data as MultiSectionData;
                                if (_sectionToolTreeItemsPointsViewModels.ContainsKey(multiSectData.MultiSectionPathPts))
                                {
                                    // E.g. two committed vertices plus the cursor give a
                                    // three-vertex preview polyline.
                                    List<Point3D> pts = _sectionToolTreeItemsPointsViewModels[multiSectData.MultiSectionPathPts].Select(pvm => pvm.Model3D).ToList();
                                    pts.Add(position);
                                    Point3D[] pointslist = pts.ToArray();
                                    UpdateLinearPathInViewport(pointslist, _viewport_layout, multiSectData.Colour.ToDrawingColor(), ref _multiSectionPath);
                                }
                            }
                            break;
                        }
                }
            }
        }

        #endregion

        #region drawing path
        /// <summary>
        /// Rebuilds the path from the points, regenerates the children along it and repaints, then
        /// leaves path mode and hooks the item's property handler again.
        /// </summary>
        protected void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateLinearPathWithTreeItem(SelectedMultiItem, _viewport_layout, ref _multiSectionPath);
            SelectedMultiItem?.UpdateChildren();
            UpdateView(SelectedMultiItem);
            DoneDrawingPathMode();
        }

        protected void Done_Click(Object sender, DoneCancelMenuEventArgs e)
        {
            // The menu command reuses the button handler and passes null event args.
            DoneButton_Click(sender, null);
        }

        protected void Cancel_Click(Object sender, DoneCancelMenuEventArgs e)
        {
            CancelDrawingPathMode();
        }

        /// <summary>
        /// Removes the last path vertex when there is one and rebuilds the preview from what
        /// remains.
        /// </summary>
        protected void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedMultiItem != null)
            {
                MultiSectionData multiSectData = SelectedMultiItem.Data as MultiSectionData;
                if (_sectionToolTreeItemsPointsViewModels.ContainsKey(multiSectData.MultiSectionPathPts))
                {
                    ObservableCollectionViewModel<Point3D, Point3DViewModel> pointCollectionViewModel = _sectionToolTreeItemsPointsViewModels[multiSectData.MultiSectionPathPts];
                    int count = pointCollectionViewModel.Count;
                    if (count > 0)
                    {
                        pointCollectionViewModel.RemoveAt(count - 1);
                    }
                    Point3D[] pointslist = _sectionToolTreeItemsPointsViewModels[multiSectData.MultiSectionPathPts].Select(pvm => pvm.Model3D).ToArray();
                    UpdateLinearPathInViewport(pointslist, _viewport_layout, multiSectData.Colour.ToDrawingColor(), ref _multiSectionPath);
                }
            }
        }
        #endregion

        #region draw section button handler
        /// <summary>
        /// Entering drawing switches to the orthographic top view first, when it is not already
        /// active, so clicks are picked looking straight down; leaving resets the drawing state.
        /// </summary>
        protected void DrawSectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsDrawingMode)
            {
                if (!IsPlanView)
                {
                    SetModelAsTopView();
                    IsPlanView = true;
                }
                EnterDrawingMode();
            }
            else
            {
                ExitDrawingMode();
            }
        }
        #endregion

        #region draw path button handler
        /// <summary>
        /// Entering path mode discards the previous path points, then regenerates the children and
        /// repaints; leaving by this button discards the points as Cancel does.
        /// </summary>
        protected void DrawPathButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsDrawingPathMode)
            {
                if (!IsPlanView)
                {
                    SetModelAsTopView();
                    IsPlanView = true;
                }
                EnterDrawingPathMode();
                SelectedMultiItem?.UpdateChildren();
                UpdateView(SelectedMultiItem);
            }
            else
            {
                CancelDrawingPathMode();
            }
        }
        #endregion

        #region path data grid handlers
        #region grid operations on rows

        protected void DataGridLoadingRows(object sender, DataGridRowEventArgs e)
        {
            // row number starts at one
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// Copies the selected rows to the clipboard, then removes them through the delete-row
        /// handler.
        /// </summary>
        protected void CutButton_Click(object sender, EventArgs args)
        {
            if (_pathDataGrid != null)
            {
                ApplicationCommands.Copy.Execute(null, _pathDataGrid);  // Copy
                DeleteRowButton_Click(null, null);                    // Delete rows
            }

        }

        /// <summary>
        /// Opens the row count dialog without blocking; when it closes with ModelessResult true,
        /// Number points at (0, 0, model centre Z) are appended, e.g. 3 adds three rows.
        /// </summary>
        protected void AppendButton_Click(object sender, EventArgs args)
        {

            if (_pathDataGrid != null)
            {
                int toAppend = 0;
                Window parentWindow = new RowsToAppendWindow(this);
                parentWindow.Closing += (object target, CancelEventArgs cargs) =>
                {
                    RowsToAppendWindow w = target as RowsToAppendWindow;
                    if (w.ModelessResult == true)
                    {
                        // user clicked okay
                        MultiSectionData sectionData = SelectedMultiItem.Data as MultiSectionData;
                        if (sectionData != null)
                        {
                            toAppend = w.Number;
                            for (int i = 0; i < toAppend; i++)
                            {
                                _sectionToolTreeItemsPointsViewModels[sectionData.MultiSectionPathPts].Add(new Point3DViewModel(new Point3D(0.0, 0.0, _modelCenter.Z)));
                            }
                        }
                        _pathDataGrid.Items.Refresh();
                    }
                };
                parentWindow.Show();
            }
        }

        /// <summary>
        /// Inserts one point at (0, 0, model centre Z) before the first index returned by
        /// GetSelectedRows, or at the top of the list when no row is selected.
        /// </summary>
        protected void InsertAboveButton_Click(object sender, EventArgs args)
        {
            if (_pathDataGrid != null)
            {
                List<int> selectedIndices = _pathDataGrid.GetSelectedRows();
                if (selectedIndices.Count == 0)
                {
                    selectedIndices.Add(0);
                }
                if (selectedIndices.Count > 0)
                {
                    MultiSectionData sectionData = SelectedMultiItem.Data as MultiSectionData;
                    if (sectionData != null)
                    {
                        int startIndex = selectedIndices[0];
                        _sectionToolTreeItemsPointsViewModels[sectionData.MultiSectionPathPts].Insert(startIndex, new Point3DViewModel(new Point3D(0.0, 0.0, _modelCenter.Z)));
                    }
                    _pathDataGrid.Items.Refresh();

                }
            }
        }

        /// <summary>
        /// Selected rows are collected into a set first, so each point view model is removed once
        /// even if it is reported twice.
        /// </summary>
        protected void DeleteRowButton_Click(object sender, EventArgs args)
        {
            if (_pathDataGrid != null)
            {
                HashSet<Point3DViewModel> indicesSelectedItemsSet = new HashSet<Point3DViewModel>();
                foreach (Point3DViewModel item in _pathDataGrid.GetSelectedItems())
                {
                    indicesSelectedItemsSet.Add(item);
                }

                MultiSectionData sectionData = SelectedMultiItem.Data as MultiSectionData;
                if (sectionData != null)
                {
                    var viewModelToUpdate = _sectionToolTreeItemsPointsViewModels[sectionData.MultiSectionPathPts];
                    foreach (Point3DViewModel selectedPointViewModel in indicesSelectedItemsSet)
                    {
                        viewModelToUpdate.Remove(selectedPointViewModel);
                    }
                }

            }

        }
        #endregion
        #region grid operations on cells

        /// <summary>
        /// The abstract base class for a section does not implement routing clipboard commands, because a dervived class may not even have a datagrid.
        /// Other tools do not involve geometry recalculation for mesh regen. In /this/ tool, we need to recaluc+regen after every change.
        /// </summary>
        protected void pathDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // Handle multisection path update
            UpdateLinearPathWithTreeItem(SelectedMultiItem, _viewport_layout, ref _multiSectionPath);
            // Every cell change in the grid rebuilds the path polyline, the child sections and the
            // view.
            SelectedMultiItem?.UpdateChildren();
            UpdateView(SelectedMultiItem);
        }
        #endregion

        #endregion

        #region editing the collection of items
        /// <summary>
        /// Keeps one points view model per top-level multi-section. Reset rebuilds the whole
        /// dictionary; otherwise entries of removed items are dropped and entries for added items
        /// are created, so a Replace is handled as a remove plus an add.
        /// </summary>
        private void SectionToolTreeItemsCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                _sectionToolTreeItemsPointsViewModels.Clear();
                // Repopulate the view model once we reset the collection - reset does not lead to any data but a clear list.
                foreach (var item in SectionToolTreeItems)
                {
                    MultiSectionData multiSectionData = item.Data as MultiSectionData;
                    if (multiSectionData != null)
                    {
                        ObservableCollectionViewModel<Point3D, Point3DViewModel> pointCollectionViewModel = new ObservableCollectionViewModel<Point3D, Point3DViewModel>(
                            multiSectionData.MultiSectionPathPts, Point3DViewModel.StandardPoint3DViewModelCreator, Point3DViewModel.StandardPoint3DModelExtractor);
                        _sectionToolTreeItemsPointsViewModels.Add(multiSectionData.MultiSectionPathPts, pointCollectionViewModel);
                    }
                }
            }
            else
            {
                if (args.OldItems != null)
                {
                    foreach (var item in args.OldItems)
                    {
                        SectionToolTreeItem treeItem = item as SectionToolTreeItem;
                        MultiSectionData multiSectionData = treeItem.Data as MultiSectionData;
                        if (multiSectionData != null)
                        {
                            // Removes the multisection path collection
                            _sectionToolTreeItemsPointsViewModels.Remove(multiSectionData.MultiSectionPathPts);
                        }
                    }
                }

                if (args.NewItems != null)
                {
                    foreach (var item in args.NewItems)
                    {
                        SectionToolTreeItem treeItem = item as SectionToolTreeItem;
                        MultiSectionData multiSectionData = treeItem.Data as MultiSectionData;
                        if (multiSectionData != null)
                        {
                            // Adds the collection again - 
                            ObservableCollectionViewModel<Point3D, Point3DViewModel> pointCollectionViewModel = new ObservableCollectionViewModel<Point3D, Point3DViewModel>(
                                multiSectionData.MultiSectionPathPts, Point3DViewModel.StandardPoint3DViewModelCreator, Point3DViewModel.StandardPoint3DModelExtractor);
                            // Dictionary.Add throws if the same point collection is already
                            // registered.
                            _sectionToolTreeItemsPointsViewModels.Add(multiSectionData.MultiSectionPathPts, pointCollectionViewModel);
                        }
                    }
                }
            }
        }
        #endregion

        #region initializations
        /// <summary>
        /// The section viewport is a non-rotatable orthographic view facing the XY plane. The 3D
        /// viewport disables the library's mouse-drag handler and routes MouseDown and MouseMove to
        /// the drawing state machine.
        /// </summary>
        private void InitializeViewports()
        {
            _section_viewport_layout = new GeneralViewportLayout();
            var section_viewport = _section_viewport_layout.add_viewport3d();
            section_viewport.as_nonrotatable_orthographic();
            section_viewport.set_toolbar(ButtonType.Pan | ButtonType.Rotate | ButtonType.Zoom | ButtonType.ZoomFit | ButtonType.ZoomWindow);
            section_viewport.face_xy_plane();

            _viewport_layout = new GeneralViewportLayout();
            var viewport = _viewport_layout.add_viewport3d();
            viewport.CoordinateSystemIcon.Visible = false;
            viewport.set_toolbar(ButtonType.Pan | ButtonType.Rotate | ButtonType.Zoom | ButtonType.ZoomFit | ButtonType.ZoomWindow);

            // Disables the default Eyeshot event handlers on a Eyeshot Viewport Layout
            _viewport_layout.DisableEyeshotMouseDragHandler = true;
            _viewport_layout.MouseDown += _3DViewportLayout_MouseDown;
            _viewport_layout.MouseMove += _3DViewportLayout_MouseMove;
        }

        private void AddTextToViewportLayout(GeneralViewportLayout viewportLayout, String text)
        {
            var apperance = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            // Centred at relative position (0.5, 0.5) with a fresh GUID as its key, so each call
            // adds another overlay until ClearTextFromViewport runs.
            var overlayText = new Eyeshot3DView.OverlayText(Guid.NewGuid().ToString(), 0.5f, 0.5f, System.Drawing.ContentAlignment.MiddleCenter, text, 0, ThemeControl.GetViewportColor("ViewCubeRingText"), apperance);
            viewportLayout.TextOverlayDrawer.Texts.Add(overlayText);
        }

        private void ClearTextFromViewport(GeneralViewportLayout viewportLayout)
        {
            viewportLayout.TextOverlayDrawer.Texts.Clear();
        }

         /// <summary>
         /// Fills the tree with copies of the library entries, each a new instance of the same
         /// runtime type filled by copyProperties, so edits in the window act on the copies. The
         /// selected entry is matched by reference.
         /// </summary>
         private void InitializeTreeItems(ICollectionView sectionDataLibrary, SectionData selected)
        {
            if (sectionDataLibrary != null)
            {
                foreach (SectionData sectionData in sectionDataLibrary)
                {
                    if (sectionData is SingleSectionData)
                    {
                        var singleSectionData = sectionData as SingleSectionData;
                        // Single sections that have a parent are skipped here and added under
                        // their multi-section below.
                        if (!singleSectionData.HasParent)
                        {
                            SingleSectionData data = Activator.CreateInstance(sectionData.GetType()) as SingleSectionData;
                            data.copyProperties(singleSectionData);

                            SectionToolTreeItem newItem = new SectionToolSingleTreeItem(data);
                            SectionToolTreeItems.Add(newItem);
                            if (sectionData == selected)
                            {
                                SelectedItem = newItem;
                            }
                        }
                    }
                    else if (sectionData is MultiSectionData)
                    {
                        MultiSectionData multSectionData = Activator.CreateInstance(sectionData.GetType()) as MultiSectionData;
                        multSectionData.copyProperties(sectionData);

                        SectionToolMultiTreeItem multiTreeItem = new SectionToolMultiTreeItem(multSectionData);
                        if (sectionData == selected)
                        {
                            SelectedItem = multiTreeItem;
                        }

                        // go find all the SingleSectionData objects that have this as a parent
                        foreach (SectionData childdata in sectionDataLibrary)
                        {
                            if (childdata is SingleSectionData &&
                                ((childdata as SingleSectionData).ParentID == sectionData.ID))
                            {
                                SingleSectionData child = Activator.CreateInstance(childdata.GetType()) as SingleSectionData;
                                child.copyProperties(childdata);
                                SectionToolSingleTreeItem newItem = new SectionToolSingleTreeItem(multiTreeItem, child);
                                multiTreeItem.Children.Add(newItem);
                                if (childdata == selected)
                                {
                                    SelectedItem = newItem;
                                }
                            }
                        }
                        // The multi-section is added only after its children, so CollectionChanged
                        // sees the complete item.
                        SectionToolTreeItems.Add(multiTreeItem);
                    }
                }
                // select the first item by default
                if (SectionToolTreeItems.Count > 0)
                {
                    // The first item is selected when no library entry matched the selected data.
                    if (SelectedItem == null)
                        SelectedItem = SectionToolTreeItems[0];
                }
                else
                {
                    AddTextToViewportLayout(_section_viewport_layout, "Create Section to View");
                }
            }
            else
            {
                AddTextToViewportLayout(_section_viewport_layout, "Create Section to View");
            }
        }

        /// <summary>
        /// Hooks drag and release, hides the X and Y translation and the X and Z rotation handles,
        /// and then recompiles the UI elements so the hidden handles are no longer drawn.
        /// </summary>
        private void InitializeObjectManipulator(devDept.Eyeshot.Model viewportLayout)
        {
            if (viewportLayout != null)
            {
                _objectManipulator = viewportLayout.ObjectManipulator;
                if (_objectManipulator != null)
                {
                    _objectManipulator.ShowOriginalWhileEditing = false;
                    _objectManipulator.MouseUp += ObjectManipulator_MouseUp;
                    _objectManipulator.MouseDrag += ObjectManipulator_MouseDrag;
                    _objectManipulator.TranslateX.Visible = false;
                    _objectManipulator.TranslateY.Visible = false;
                    _objectManipulator.RotateX.Visible = false;
                    _objectManipulator.RotateZ.Visible = false;
                    _viewport_layout.CompileUserInterfaceElements();
                }
            }
        }

        /// <summary>
        /// Clears the 3D viewport and fills it with clones of each node's cutable entities, adding
        /// missing line types and materials. Clones are forced visible after their original
        /// visibility is recorded. The bounding box is taken only when something was loaded,
        /// otherwise both corners stay at the origin.
        /// </summary>
        protected virtual void LoadEntitiesTo3DViewport(IReadOnlyList<GeometryNodeView> lstGeometryNodeViews, devDept.Eyeshot.MaterialKeyedCollection lstMaterials, out Point3D modelMax, out Point3D modelMin)
        {
            modelMin = new Point3D();
            modelMax = new Point3D();

            if (_viewport_layout != null && lstGeometryNodeViews != null)
            {
                _defaultLayerName = _viewport_layout.Layers.FirstOrDefault().Name;

                // Clear the entities
                _viewport_layout.Entities.Clear();
                foreach (var geonodeview in lstGeometryNodeViews)
                {
                    // Add those linetypes that doesn't exist yet
                    foreach (LinePattern lp in geonodeview.CADContext.ViewportLayout.LineTypes)
                    {
                        if (!_viewport_layout.LineTypes.Contains(lp))
                        {
                            _viewport_layout.LineTypes.Add(lp);
                        }
                    }

                    // Loop through the cutable entities, which are in the treenodeviews
                    foreach (var entity in geonodeview.GetCutableEntities())
                    {
                        CreateOrCopyMaterialToViewportLayout(entity, lstMaterials, _viewport_layout);
                        var entityClone = entity.Clone() as Entity;
                        cutableEntityVisibilityState.Add(entityClone, entityClone.Visible);
                        _viewport_layout.Entities.Add(entityClone, _defaultLayerName);
                        entityClone.Visible = true;
                    }
                }

                if (_viewport_layout.Entities.Count > 0)
                    EntityOperators.Custom.BoundingBoxOfEntities(_viewport_layout.Entities, ref modelMin, ref modelMax);
                _viewport_layout.Invalidate();
            }
        }

        /// <summary>
        /// Gives an entity without a material a GUID-named one. A material already in the library
        /// is copied with its alpha replaced (ambient and specular by MODEL_TRANSPARENCY, diffuse
        /// by the theme's model transparency); otherwise one is built from the entity colour.
        /// AddOrReplace overwrites any material of the same name.
        /// </summary>
        protected void CreateOrCopyMaterialToViewportLayout(Entity entity, devDept.Eyeshot.MaterialKeyedCollection lstMaterials, devDept.Eyeshot.Model ViewportLayout)
        {
            string entityMatName = entity.MaterialName;

            if (lstMaterials != null && ViewportLayout != null)
            {
                // the entity doesn't have a material yet. We will create one here.
                if (entityMatName == null)
                {
                    entityMatName = Guid.NewGuid().ToString();
                    entity.MaterialName = entityMatName;
                }

                devDept.Graphics.Material mat = new devDept.Graphics.Material(entityMatName);
                
                if (lstMaterials.Contains(entityMatName))
                {
                    // If the material already exists, we will copy the material name over
                    Color original_ambient = lstMaterials[entityMatName].Ambient;
                    Color original_diffuse = lstMaterials[entityMatName].Diffuse;
                    Color original_specular = lstMaterials[entityMatName].Specular;

                    mat.Shininess = lstMaterials[entityMatName].Shininess;
                    mat.Ambient = Color.FromArgb(MODEL_TRANSPARENCY, original_ambient.R, original_ambient.G, original_ambient.B);
                    mat.Diffuse = Color.FromArgb(LORRAVIA.UserInterface.ThemeControl.CurrentModelTransparency, original_diffuse.R, original_diffuse.G, original_diffuse.B);
                    mat.Specular = Color.FromArgb(MODEL_TRANSPARENCY, original_specular.R, original_specular.G, original_specular.B);
                }
                else
                {
                    // If the material doesn't exists, we will create a material using the drawing color
                    CADMaterialShadingSettings shadingSettings = new CADMaterialShadingSettings();

                    CADMaterialShadingSettings.ApplyShadingSettingsToMaterial(ref mat, shadingSettings, entity.Color, MODEL_TRANSPARENCY);
                }
                ViewportLayout.Materials.AddOrReplace(mat);
            }
        }

        #endregion

        #region update objectmanipulator positioning
        private void UpdateObjectManipulatorTransformation(Point3D position, double strike)
        {
            _objectManipulator.Transformation = GetTransformation(position, strike);
        }

        /// <summary>
        /// Applied right to left: a 90° turn about X stands the XY plane upright as the XZ plane,
        /// the strike turns it about Z and the translation moves it. E.g. strike 0 gives a vertical
        /// plane containing the X axis, strike 90 one containing the Y axis, so a drawn line lies
        /// within its plane.
        /// </summary>
        private Transformation GetTransformation(Point3D position, double strike)
        {
            Transformation t1 = new Transformation();
            t1.Rotation(Math.PI / 2, Vector3D.AxisX);

            Transformation t2 = new Transformation();
            double strikeRad = strike * Math.PI / 180.0;
            t2.Rotation(strikeRad, Vector3D.AxisZ);

            Transformation t3 = new Transformation();
            t3.Translation(position.X, position.Y, position.Z);

            return t3 * t2 * t1;
        }
        #endregion

        #region create/update the objectmanipulation planar mesh entity
        private Mesh CreatePlanarMesh(Transformation transformation, double width, double height, int transparency, Color color, string matName, devDept.Eyeshot.Model viewportLayout)
        {
            if (width > 0 && height > 0)
            {
                var hw = width / 2.0;
                var hh = height / 2.0;
                Point3D pt1 = new Point3D(hw, hh, 0);
                Point3D pt2 = new Point3D(-hw, hh, 0);
                Point3D pt3 = new Point3D(-hw, -hh, 0);
                Point3D pt4 = new Point3D(hw, -hh, 0);

                List<Point3D> triPts = new List<Point3D>();
                if (transformation != null)
                {
                    pt1.TransformBy(transformation);
                    pt2.TransformBy(transformation);
                    pt3.TransformBy(transformation);
                    pt4.TransformBy(transformation);
                }
                triPts.Add(pt1);
                triPts.Add(pt2);
                triPts.Add(pt3);
                triPts.Add(pt4);
                triPts.Add(pt1);

                Mesh mesh = Mesh.CreatePlanar(triPts, Mesh.natureType.Smooth);

                mesh.ColorMethod = colorMethodType.byEntity;
                mesh.Color = Color.FromArgb(transparency, color);

                return mesh;
            }
            return null;
        }


        #endregion

        #region add section curves to 3D viewports

        private void AddSectionCurvesTo3DViewport(IList<LinearPath> paths, devDept.Eyeshot.Model viewportLayout, Color sectionCurveColor)
        {
            if (paths != null && viewportLayout != null)
            {
                foreach (var path in paths)
                {
                    viewportLayout.Entities.Add(path, _defaultLayerName, sectionCurveColor);
                }
                viewportLayout.Invalidate();
            }
        }

        /// <summary>
        /// Returns false if any removal fails or an argument is null.
        /// </summary>
        private bool ClearSectionCurvesIn3DViewport(IList<LinearPath> paths, devDept.Eyeshot.Model viewportLayout)
        {
            bool successful = true;
            if (paths != null && viewportLayout != null)
            {
                foreach (var path in paths)
                {
                    successful &= viewportLayout.Entities.Remove(path);
                }
            }
            else
            {
                successful = false;
            }
            return successful;
        }
        #endregion

        /// <summary>
        /// Reads the translation column of the manipulator's 4×4 matrix, clamps X and Y into the
        /// box and sets Z to the box middle. E.g. with X in 0..100 and Z in 0..20, a translation
        /// (120, y, 3) becomes (100, y, 10).
        /// </summary>
        private void ClipObjectManipulatorLocationToBoxAndLockZ(Point3D boxMax, Point3D boxMin, ObjectManipulator objectManipulator)
        {
            var matrix = objectManipulator.Transformation.Matrix;
            Point3D translation = new Point3D(matrix[0, 3], matrix[1, 3], matrix[2, 3]);

            if (translation.X < boxMin.X) { translation.X = boxMin.X; }
            else if (translation.X > boxMax.X) { translation.X = boxMax.X; }

            if (translation.Y < boxMin.Y) { translation.Y = boxMin.Y; }
            else if (translation.Y > boxMax.Y) { translation.Y = boxMax.Y; }

            translation.Z = (boxMax.Z + boxMin.Z) / 2.0;

            matrix[0, 3] = translation.X;
            matrix[1, 3] = translation.Y;
            matrix[2, 3] = translation.Z;

            objectManipulator.Transformation.Matrix = matrix;
        }

        private double CalculateSectionTolerance(Point3D boxMax, Point3D boxMin)
        {
            double tolerance = (Point3D.Distance(boxMax, boxMin)) * TOLERANCE_FACTOR;
            return tolerance;
        }

        /// <summary>
        /// The ref parameter is not reassigned; the tree item's data object is modified in place.
        /// </summary>
        private void UpdateTreeItemFromObjectManipulator(ObjectManipulator objectManipulator, ref SectionToolSingleTreeItem treeItem)
        {
            if (objectManipulator != null && treeItem != null)
            {
                // Need to remove the event handler first otherwise it will
                // create a loop that never ends
                treeItem.PropertyChanged -= TreeItem_PropertyChanged;
                SingleSectionData updatedData = treeItem.Data as SingleSectionData;
                UpdateSingleSectionDataWithTransformation(objectManipulator.Transformation, ref updatedData);
                treeItem.PropertyChanged += TreeItem_PropertyChanged;
            }
        }

        private void UpdateSingleSectionDataWithTransformation(Transformation transformation, ref SingleSectionData singleSectionData)
        {
            if (transformation != null && singleSectionData != null)
            {
                singleSectionData.SetTransformation(transformation);
            }
        }

        /// <summary>
        /// Concat creates a new list, so _sectionPathsIn3D ends up holding every curve added since
        /// the last Cleanup.
        /// </summary>
        private void AddSectionPathsTo3DViewport(IList<LinearPath> paths, Color color)
        {
            AddSectionCurvesTo3DViewport(paths, _viewport_layout, Color.FromArgb(LINEAR_PATH_TRANSPARENCY, color));
            if (_sectionPathsIn3D != null)
            {
                _sectionPathsIn3D = _sectionPathsIn3D.Concat(paths).ToList();
            }
        }

        /// <summary>
        /// A utility function to get the section curve given a section data. This will be a lines and arc curve (polyline) given the intersected geometry, and also the meshed section curve given the intersecting mesh surfaces.
        /// </summary>
        /// <returns></returns>
        protected virtual IList<LinearPath> GetSectionLinearPathEntities(SingleSectionData singleSection)
        {
            IList<LinearPath> lstSectionPath = null;
            if (singleSection != null)
            {
                Transformation t = singleSection.GetTransformation(false);
                IDictionary<GeometryNodeView, IList<LinearPath>> lstItemPaths = null;
                singleSection.HasWarning = !SectionViewerHelper.Rebuild3DSectionCurves(_lstCutableNodeViews, t, ref lstItemPaths);
                lstSectionPath = lstItemPaths.SelectMany(pair => pair.Value).ToList();
            }
            return lstSectionPath;
        }

        private Color GetLighterColor(Color color, double percentage)
        {
            int colR = (int)(color.R + (255 - color.R) * percentage);
            int colG = (int)(color.G + (255 - color.G) * percentage);
            int colB = (int)(color.B + (255 - color.B) * percentage);
            return Color.FromArgb(colR, colG, colB);
        }

        /// <summary>
        /// Returns null and adds nothing when the plane does not meet the model box; otherwise the
        /// mesh is recorded in _cuttingPlanes for Cleanup.
        /// </summary>
        private Mesh AddPlaneToViewport(SingleSectionData singleSectionData, Color customColor)
        {
            Transformation transformation = singleSectionData.GetTransformation(false);
            Plane plane = new Plane();
            plane.TransformBy(transformation);
            var mesh = Geometer.getPlanePolygon(_modelMin, _modelMax, plane, PLANE_SCALE_FACTOR);
            if (mesh != null)
            {
                mesh.ColorMethod = colorMethodType.byEntity;
                mesh.Color = Color.FromArgb(SECTION_PLANE_TRANSPARENCY, customColor);
                _cuttingPlanes.Add(mesh);
                _viewport_layout.Entities.Add(mesh);
            }
            return mesh;
        }

        /// <summary>
        /// Replaces the previous active plane and marks the selected item invalid when the new
        /// plane has no polygon inside the model box.
        /// </summary>
        protected virtual void UpdateActivePlane(Transformation transformation, Color planeColor)
        {
            if (_activePlane != null)
                _viewport_layout.Entities.Remove(_activePlane);
            Plane plane = new Plane();
            plane.TransformBy(transformation);
            _activePlane = Geometer.getPlanePolygon(_modelMin, _modelMax, plane, PLANE_SCALE_FACTOR);
            if (_activePlane != null)
            {
                _activePlane.ColorMethod = colorMethodType.byEntity;
                _activePlane.Color = Color.FromArgb(SECTION_PLANE_TRANSPARENCY, planeColor);
                _viewport_layout.Entities.Add(_activePlane);
            }

            if (SelectedItem != null)
            {
                SelectedItem.IsInvalid = _activePlane == null;
            }
            _viewport_layout.Invalidate();


        }

        /// <summary>
        /// Removes everything this class drew in the 3D viewport: preview lines, active plane,
        /// child planes and section curves, while the model clones stay. With cleanup_2d the 2D
        /// viewport's entities, labels and overlay text are cleared too.
        /// </summary>
        private void Cleanup(bool cleanup_2d = true)
        {
            _objectManipulator.Cancel();
            ClearPathEntites();
            if (_activePlane != null)
                _viewport_layout.Entities.Remove(_activePlane);
            RemoveCuttingPlaneEntitiesFromViewport(_cuttingPlanes, _viewport_layout);
            _cuttingPlanes.Clear();
            ClearSectionCurvesIn3DViewport(_sectionPathsIn3D, _viewport_layout);
            _sectionPathsIn3D.Clear();

            if (cleanup_2d)
            {
                ClearTextFromViewport(_section_viewport_layout);
                _section_viewport_layout.Entities.Clear();
                _section_viewport_layout.Labels.Clear();
                _section_viewport_layout.Invalidate();
            }

        }
        #region toggle the top view


        private void RemoveCuttingPlaneEntitiesFromViewport(IList<Mesh> cuttingPlanes, devDept.Eyeshot.Model viewportLayout)
        {
            if (cuttingPlanes != null && viewportLayout != null)
            {
                foreach (var item in cuttingPlanes)
                {
                    viewportLayout.Entities.Remove(item);
                }
            }
        }

        #region view functions
        /// <summary>
        /// Perspective trimetric view with rotation enabled, then a zoom to fit the loaded model.
        /// </summary>
        private void SetModelAsPerspectiveView()
        {
            _viewport_layout.Camera.ProjectionMode = devDept.Graphics.projectionType.Perspective;
            _viewport_layout.SetView(devDept.Eyeshot.viewType.Trimetric);
            _viewport_layout.Rotate.Enabled = true;
            _viewport_layout.Invalidate();
            _viewport_layout.ZoomFit();
        }

        /// <summary>
        /// Rotation is disabled in top view, so the camera keeps looking straight down while points
        /// are picked.
        /// </summary>
        private void SetModelAsTopView()
        {
            _viewport_layout.Camera.ProjectionMode = devDept.Graphics.projectionType.Orthographic;
            _viewport_layout.SetView(devDept.Eyeshot.viewType.Top);
            _viewport_layout.Rotate.Enabled = false;
            _viewport_layout.Invalidate();
            _viewport_layout.ZoomFit();
        }
        #endregion
        #endregion

        #region enter and exit drawing mode
        /// <summary>
        /// A selected single section starts the two-click section drawing; a selected multi-section
        /// first discards its path points and starts the start-section drawing. Both reset the
        /// picked points and remove the preview lines.
        /// </summary>
        private void EnterDrawingMode()
        {
            if (SelectedSingleItem != null)
            {
                _drawingState = DrawingState.SingleSectionDrawFirstPt;
            }
            else if (SelectedMultiItem != null)
            {
                _sectionToolTreeItemsPointsViewModels[(SelectedMultiItem.Data as MultiSectionData).MultiSectionPathPts].Clear();
                _drawingState = DrawingState.MultiSectionDrawStartingSectionFirstPt;
            }
            _drawSectionFirstPt = null;
            _drawSectionSecondPt = null;
            ClearPathEntites();
        }

        private void ClearPathEntites()
        {
            if (_startSectionLine != null)
            {
                _viewport_layout.Entities.Remove(_startSectionLine);
                _startSectionLine = null;
            }
            if (_multiSectionPath != null)
            {
                _viewport_layout.Entities.Remove(_multiSectionPath);
                _multiSectionPath = null;
            }
        }

        private void ExitDrawingMode()
        {
            IsDrawingMode = false;
            _drawingState = DrawingState.None;
        }

        /// <summary>
        /// Discards all points of the selected multi-section's path, removes the preview and hooks
        /// the item's property handler again.
        /// </summary>
        private void CancelDrawingPathMode()
        {
            IsDrawingPathMode = false;
            if(SelectedMultiItem != null)
            {
                MultiSectionData multiSectData = SelectedMultiItem.Data as MultiSectionData;
                if(multiSectData != null)
                {
                    if (_sectionToolTreeItemsPointsViewModels.ContainsKey(multiSectData.MultiSectionPathPts)) 
                    {
                        _sectionToolTreeItemsPointsViewModels[multiSectData.MultiSectionPathPts].Clear();
                    }
                }
            }
            _drawingState = DrawingState.None;
            if (_multiSectionPath != null)
            {
                _viewport_layout.Entities.Remove(_multiSectionPath);
                _viewport_layout.Invalidate();
                _multiSectionPath = null;
            }

            if (SelectedItem != null)
            {
                SelectedItem.PropertyChanged += TreeItem_PropertyChanged;
            }
        }

        /// <summary>
        /// Unlike cancelling, the drawn path points are kept.
        /// </summary>
        private void DoneDrawingPathMode()
        {
            IsDrawingPathMode = false;
            _drawingState = DrawingState.None;
            if (SelectedItem != null)
            {
                SelectedItem.PropertyChanged += TreeItem_PropertyChanged;
            }
        }

        /// <summary>
        /// Unhooks the selected item's property handler, so path edits made while drawing are not
        /// handled by TreeItem_PropertyChanged; DoneButton_Click does the rebuild instead. The
        /// previous path points are discarded.
        /// </summary>
        private void EnterDrawingPathMode()
        {
            if (SelectedItem != null)
            {
                SelectedItem.PropertyChanged -= TreeItem_PropertyChanged;
            }
            _sectionToolTreeItemsPointsViewModels[(SelectedMultiItem.Data as MultiSectionData).MultiSectionPathPts].Clear();
            _drawingState = DrawingState.MultiSectionDrawPolyline;
            if (_multiSectionPath != null)
            {
                _viewport_layout.Entities.Remove(_multiSectionPath);
                _multiSectionPath = null;
            }
        }
        #endregion

        #region tree item helpers
        /// <summary>
        /// Finds the first "Section N" from the counter upward that no top-level item uses. E.g.
        /// with "Section 1" and "Section 2" present and the counter at 1, it tries 1 and 2 and
        /// returns "Section 3", leaving the counter at 3.
        /// </summary>
        private string GetNextSectionName()
        {
            while(true)
            {
                string testname = "Section "+_sectionNextIndex.ToString();
                bool isAlreadyPresent = false;
                foreach (SectionToolTreeItem item in SectionToolTreeItems)
                {
                    if (testname == item.Data.Name)
                    {
                        isAlreadyPresent = true;
                        break;
                    }
                }
                // Found a unique one!
                if (!isAlreadyPresent)
                {
                    return testname;
                } 
                // Didn't, go higher
                _sectionNextIndex++;
            }
        }

        private System.Windows.Media.Color GetNextColor()
        {
            // Cycles through the palette by item count, e.g. with six colours and seven items the
            // index is 7 % 6 = 1.
            int index = SectionToolTreeItems.Count % SectionData.DEFAULT_COLOURS.Count;
            return SectionData.DEFAULT_COLOURS[index];
        }

        private Point3D GetProjectionPtOnSegmentCenterNormal(Point3D segmentPt1, Point3D segmentPt2, Point3D pt)
        {
            var segmentCenter = (segmentPt1 + segmentPt2) / 2.0;
            var pt1 = segmentPt1;
            var pt2 = segmentPt2;
            var normal = new Vector3D(pt1.Y - pt2.Y, pt2.X - pt1.X, 0);

            return GetProjectionPtOnLine(segmentCenter, normal, pt);
        }

        private Point3D GetProjectionPtOnLine(Point3D lineOrigin, Vector3D lineVector, Point3D pt)
        {
            lineVector.Normalize();
            Vector3D lineOriginToTestVector = new Vector3D(lineOrigin, pt);
            var mag = Vector3D.Dot(lineVector, lineOriginToTestVector);
            return lineOrigin + mag * lineVector;
        }

        /// <summary>
        /// Moves the rubber-band line's end to the mouse position on the horizontal plane, in the
        /// selected item's colour.
        /// </summary>
        private void UpdateStartSectionLineEndPt(System.Drawing.Point mouseLocation)
        {
            _viewport_layout.ScreenToPlane(mouseLocation, _horizontalPlane, out _drawSectionSecondPt);

            Point3D[] pts = { _drawSectionFirstPt, _drawSectionSecondPt };
            UpdateLinearPathInViewport(pts, _viewport_layout, SelectedItem.Data.Colour.ToDrawingColor(), ref _startSectionLine);
        }

        /// <summary>
        /// Creates the path through the ref on first use, with a line weight scaled for the
        /// display; later calls replace its vertices and colour, recompile it and refresh its
        /// bounding box. Regen runs when the path is already in the viewport, otherwise it is
        /// added.
        /// </summary>
        private void UpdateLinearPathInViewport(Point3D[] pts, devDept.Eyeshot.Model viewportLayout, Color color, ref LinearPath path)
        {
            if (path == null)
            {
                path = new LinearPath(pts);
                path.LineWeight = Render.BaseViewportLayout.getLineWeightForWindowsResolutionScaling(Application.Current.MainWindow, 3f);
                path.ColorMethod = colorMethodType.byEntity;
                path.LineWeightMethod = colorMethodType.byEntity;
                path.Color = Color.FromArgb(LINEAR_PATH_TRANSPARENCY, color);
            }
            else
            {
                path.Vertices = pts;
                path.Color = Color.FromArgb(LINEAR_PATH_TRANSPARENCY, color);
                path.Compile(new devDept.Eyeshot.CompileParams(viewportLayout));
                Geometer.UpdateBoundingBox(path);
            }

            if (viewportLayout.Entities.Contains(path))
            {
                viewportLayout.Entities.Regen();
            }
            else
            {
                viewportLayout.Entities.Add(path);
            }

            viewportLayout.Invalidate();
        }
        #endregion

        #region refresh stuff.
        /// <summary>
        /// Forces one repaint of the selected item even when AutoRefresh is off, then restores the
        /// flag.
        /// </summary>
        protected virtual void refreshButtonHandler(object sender, EventArgs e)
        {
            OneRefresh = true;
            UpdateView(SelectedItem);
            OneRefresh = false;
        }
        #endregion

        /// <summary>
        /// True when any node of the project's geometry graph has a UID equal to the section data's
        /// ID; the node list is copied before the loop.
        /// </summary>
        private bool CheckSectionDataUsedInSectionNode(SectionData data)
        {
            foreach (CAD3DNode sectionNode in _cad3DProject.GeomGraph.Nodes.ToList())
            {
                if (data.ID == sectionNode.UID)
                {
                    return true;
                }
            }
            return false;
        }

        #region misc overrides / handlers

        private void SectionToolWindow_Closed(Object sender, EventArgs e)
        {
            CommandList.DoneMenuEventHandler -= Done_Click;
            CommandList.CancelMenuEventHandler -= Cancel_Click;
        }

        /// <summary>
        /// Escape leaves section drawing or cancels path drawing first and reaches the base handler
        /// only when neither mode is active; keys other than Escape are not passed on.
        /// </summary>
        protected override void on_key_pressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (IsDrawingMode)
                {
                    e.Handled = true;
                    ExitDrawingMode();
                }
                else if (IsDrawingPathMode)
                {
                    e.Handled = true;
                    CancelDrawingPathMode();
                }
                else
                {
                    base.on_key_pressed(sender, e);
                }
            }
        }
        #endregion
    }
}
