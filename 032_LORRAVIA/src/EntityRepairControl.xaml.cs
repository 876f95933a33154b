/*
 * Loads a list of imported entities, scans each mesh for geometry defects in background workers
 * behind a modal progress window, and shows the results two ways: as a tree of entity, cluster and
 * defect view models, and as entities in an Eyeshot viewport hosted in a WindowsFormsHost.
 * LoadViewModel rebuilds everything. It runs once after the host loads, again after a successful
 * repair, and again after a one-second debounce whenever a defect-category show flag changes.
 * Selection flows both ways. Tree IsSelected changes and viewport SelectionChanged both feed
 * SelectedProblems, which a HashSet keeps free of duplicates, and that collection's change
 * handlers refresh the per-category filtered views and Any* flags. Repairs gather BadFeature
 * lists, pass them to a RepairGeometryEventHandler subscriber, write the returned fixed entities
 * back into EntitiesToRepair and reload.
 */
using DevExpress.Xpf.Grid;
using Eyeshot3DView;
using IGLUtil;
using MathNet.Numerics.LinearAlgebra.Double;
using Render;
using LORRAVIA.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Color = System.Drawing.Color;
using DevExpress.Xpf.Bars;
using System.Windows.Media;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public partial class EntityRepairControl : UserControl
    {
        #region Constructors
        /// <summary>
        /// Both constructors share this setup, and the order matters. The selection collections,
        /// filtered views and DataContext are created before InitializeComponent so XAML bindings
        /// find them. InitEyeshot comes after InitializeComponent because it needs the locationWFH
        /// host element that the XAML creates.
        /// </summary>
        private void Init()
        {
            //set up busy drawer
            IsBusy = true;

            //set up repair options pane
            RepairWhat = RepairTarget.ALL;

            //set up problem list tree
            ProblemEntityList = new ObservableCollection<BadGeometryEntityViewModel>();
            // Stays false until LoadViewModel adds a cluster holding at least one shown defect.
            AnyBadFeatures = false;
            // Mirrors the contents of SelectedProblems so add and remove can test membership
            // without scanning the list; addToSelectedProblems, removeFromSelectedProblems and
            // clearFromSelectedProblems keep both in step.
            _selectedProblemsSet = new HashSet<IGeometryProblemViewModel>();
            // The preview handler clears IsSelected on items leaving the collection, and the
            // post-change handler marks added items selected and recomputes the per-category views
            // and Any* flags.
            SelectedProblems = new SuppressablePreviewableObservableCollection<IGeometryProblemViewModel>();
            // On a Reset the preview handler copies the current SelectedProblems contents to
            // deselect them, so it depends on running while those items are still present.
            SelectedProblems.PreviewCollectionChanged += OnPreviewSelectedProblemsCollectionChanged;
            SelectedProblems.CollectionChanged += OnSelectedProblemsCollectionChanged;

            //set up filtered collection views
            _selectedBadFeaturesViewSource = new CollectionViewSource();
            // Every CollectionViewSource below wraps the same SelectedProblems, but each has its
            // own view with its own filter, so one selection list drives all the category panels.
            _selectedBadFeaturesViewSource.Source = this.SelectedProblems;
            SelectedBadFeatures = _selectedBadFeaturesViewSource.View;
            // Keeps only defect view models and drops the entity and cluster view models that can
            // also be selected.
            SelectedBadFeatures.Filter = delegate (object gp) { return gp is BadFeatureViewModel; };
            AnySelectedBadFeatures = false;
            //
            NumDegeneracy = 0;
            // Setting a Show* flag here fires OnShowDefectChanged, but IsLoaded is still false
            // during construction, so no reload is scheduled. Every category therefore starts out
            // shown on the first load.
            ShowDegeneracy = true;
            _selectedDegeneracyViewSource = new CollectionViewSource();
            _selectedDegeneracyViewSource.Source = this.SelectedProblems;
            SelectedDegeneracy = _selectedDegeneracyViewSource.View;
            // Keeps defects whose FeatureData.Category is NEAR_DEGENERACY. The hole, fold-over,
            // self-intersection and non-manifold views below follow the same pattern with their
            // own category.
            this.SelectedDegeneracy.Filter = delegate (object gp) { var ret = false; if (gp is BadFeatureViewModel) { ret = ((BadFeatureViewModel)gp).FeatureData.Category == DirtynessCategory.NEAR_DEGENERACY; } return ret; };
            AnySelectedDegeneracy = false;
            //
            NumHoles = 0;
            ShowHoles = true;
            _selectedHolesViewSource = new CollectionViewSource();
            _selectedHolesViewSource.Source = this.SelectedProblems;
            SelectedHoles = _selectedHolesViewSource.View;
            this.SelectedHoles.Filter = delegate (object gp) { var ret = false; if (gp is BadFeatureViewModel) { ret = ((BadFeatureViewModel)gp).FeatureData.Category == DirtynessCategory.HOLE; } return ret; };
            AnySelectedHoles = false;
            //
            NumFoldovers = 0;
            ShowFoldovers = true;
            _selectedFoldoversViewSource = new CollectionViewSource();
            _selectedFoldoversViewSource.Source = this.SelectedProblems;
            SelectedFoldovers = _selectedFoldoversViewSource.View;
            this.SelectedFoldovers.Filter = delegate (object gp) { var ret = false; if (gp is BadFeatureViewModel) { ret = ((BadFeatureViewModel)gp).FeatureData.Category == DirtynessCategory.NEAR_FOLDING; } return ret; };
            AnySelectedFoldovers = false;
            //
            NumSelfIntersections = 0;
            ShowSelfIntersections = true;
            _selectedSelfIntersectionsViewSource = new CollectionViewSource();
            _selectedSelfIntersectionsViewSource.Source = this.SelectedProblems;
            SelectedSelfIntersections = _selectedSelfIntersectionsViewSource.View;
            this.SelectedSelfIntersections.Filter = delegate (object gp) { var ret = false; if (gp is BadFeatureViewModel) { ret = ((BadFeatureViewModel)gp).FeatureData.Category == DirtynessCategory.SELF_INTERSECTION; } return ret; };
            AnySelectedSelfIntersections = false;
            //
            NumNonManifold = 0;
            ShowNonManifold = true;
            _selectedNonManifoldViewSource = new CollectionViewSource();
            _selectedNonManifoldViewSource.Source = this.SelectedProblems;
            SelectedNonManifold = _selectedNonManifoldViewSource.View;
            this.SelectedNonManifold.Filter = delegate (object gp) { var ret = false; if (gp is BadFeatureViewModel) { ret = ((BadFeatureViewModel)gp).FeatureData.Category == DirtynessCategory.NON_MANIFOLD; } return ret; };
            AnySelectedNonManifold = false;

            //needed for binding
            this.DataContext = this;

            //initialize xaml
            InitializeComponent();

            //configure the viewport in the wpf form host
            this.locationWFH.Loaded += this.LocationWFH_Loaded;
            //now that we have entity access, initialize the viewport layout
            InitEyeshot();

            // IsBusy is true only for the length of this synchronous setup; later loads raise it
            // themselves.
            IsBusy = false;
        }

        /// <summary>
        /// Default construction shows the full control, with showMinimal false.
        /// </summary>
        public EntityRepairControl()
        {
            this.showMinimal = false;
            Init();
        }
        /// <summary>
        /// showMinimal is assigned before Init so the bindings created by InitializeComponent
        /// already see its value.
        /// </summary>
        public EntityRepairControl(bool showMinimal)
        {
            this.showMinimal = showMinimal;
            Init();
        }
        #endregion //constructors

        #region public properties
        /// <summary>
        /// InitEyeshot, which runs from the constructor, creates this only when it is still null.
        /// SetViewportLayout replaces only the reference; it does not host the layout or attach the
        /// mouse-move and selection handlers that InitEyeshot attaches.
        /// </summary>
        private GeneralViewportLayout _viewport_layout;

        public void SetViewportLayout(GeneralViewportLayout vl)
        {
            _viewport_layout = vl;
        }

        /// <summary>
        /// Registered without metadata, so it defaults to false until a constructor sets it.
        /// </summary>
        public static readonly DependencyProperty showMinimalProperty = DependencyProperty.Register(nameof(showMinimal), typeof(bool), typeof(EntityRepairControl));
        public bool showMinimal
        {
            get { return (bool)GetValue(showMinimalProperty); }
            set { this.SetValue(showMinimalProperty, value); }
        }

        /// <summary>
        /// Raised during Init, LoadViewModel and repairGeometry. LoadViewModel restores the
        /// previous value instead of forcing false, so a reload inside a repair leaves the control
        /// busy until the repair's completion callback clears it.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = System.Windows.DependencyProperty.Register("IsBusy", typeof(bool), typeof(EntityRepairControl));
        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        /// <summary>
        /// Passed to InvalidParts.createClusters each time LoadViewModel builds clusters.
        /// </summary>
        public static readonly DependencyProperty ReporterProperty = System.Windows.DependencyProperty.Register("Reporter", typeof(ValidationReporter), typeof(EntityRepairControl));
        public ValidationReporter Reporter
        {
            get
            {
                return (ValidationReporter)GetValue(ReporterProperty);
            }
            set
            {
                SetValue(ReporterProperty, value);
            }
        }

        #endregion //public properties

        #region datastructures act as inputs EntitiesToRepair & Output EntitiesToRepairAndFixed
        /// <summary>
        /// Input list. When it is null, LoadViewModel only clears the previous results. After a
        /// successful repair, matching entries are overwritten in place with the fixed entity, name
        /// and ID before the reload.
        /// </summary>
        public List<GeometryImportEntityViewModel> EntitiesToRepair { get; set; }
        /// <summary>
        /// Tree roots, one per EntitiesToRepair entry and in the same order. LoadViewModel relies
        /// on that when it indexes this list with the loop counter over EntitiesToRepair.
        /// </summary>
        public ObservableCollection<BadGeometryEntityViewModel> ProblemEntityList { get; private set; }
        public static readonly System.Windows.DependencyProperty AnyBadFeaturesProperty = System.Windows.DependencyProperty.Register("AnyBadFeatures", typeof(bool), typeof(EntityRepairControl));
        public bool AnyBadFeatures { get { return (bool)GetValue(AnyBadFeaturesProperty); } set { SetValue(AnyBadFeaturesProperty, value); } }
        public SuppressablePreviewableObservableCollection<IGeometryProblemViewModel> SelectedProblems { get; private set; }
        /// <summary>
        /// Returns true only when the item was not already selected. A duplicate is ignored, so
        /// each view model appears at most once in SelectedProblems even when the tree handler and
        /// the viewport handler both try to add it.
        /// </summary>
        public bool addToSelectedProblems(IGeometryProblemViewModel gpvm)
        {
            var ret = false;
            if (!_selectedProblemsSet.Contains(gpvm))
            {
                _selectedProblemsSet.Add(gpvm);
                this.SelectedProblems.Add(gpvm);
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Returns false and leaves both collections untouched when the item is not selected.
        /// </summary>
        public bool removeFromSelectedProblems(IGeometryProblemViewModel gpvm)
        {
            var ret = false;
            if (_selectedProblemsSet.Contains(gpvm))
            {
                _selectedProblemsSet.Remove(gpvm);
                this.SelectedProblems.Remove(gpvm);
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Clearing SelectedProblems raises a Reset, and the preview handler deselects every item
        /// it held.
        /// </summary>
        public void clearFromSelectedProblems()
        {
            _selectedProblemsSet.Clear();
            this.SelectedProblems.Clear();
        }


        /// <summary>
        /// Recomputed by OnSelectedProblemsCollectionChanged from the filtered SelectedBadFeatures
        /// view.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AnySelectedBadFeaturesProperty = System.Windows.DependencyProperty.Register("AnySelectedBadFeatures", typeof(bool), typeof(EntityRepairControl));
        public bool AnySelectedBadFeatures { get { return (bool)GetValue(AnySelectedBadFeaturesProperty); } set { SetValue(AnySelectedBadFeaturesProperty, value); } }
        public ICollectionView SelectedBadFeatures { get; private set; }

        /// <summary>
        /// Sum over all scanned entities of InvalidParts.numNearDegenerate; it is zeroed by
        /// clearProblems before each load.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NumDegeneracyProperty = System.Windows.DependencyProperty.Register("NumDegeneracy", typeof(int), typeof(EntityRepairControl));
        public int NumDegeneracy { get { return (int)GetValue(NumDegeneracyProperty); } set { SetValue(NumDegeneracyProperty, value); } }
        /// <summary>
        /// The change callback schedules a debounced reload. getShowDefectCategory reads these
        /// flags while clusters are built, so a hidden category is left out of the tree and
        /// viewport entirely rather than hidden in place.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowDegeneracyProperty = System.Windows.DependencyProperty.Register("ShowDegeneracy", typeof(bool), typeof(EntityRepairControl), new PropertyMetadata(OnShowDefectChanged));
        public bool ShowDegeneracy { get { return (bool)GetValue(ShowDegeneracyProperty); } set { SetValue(ShowDegeneracyProperty, value); } }

        public static readonly System.Windows.DependencyProperty AnySelectedDegeneracyProperty = System.Windows.DependencyProperty.Register("AnySelectedDegeneracy", typeof(bool), typeof(EntityRepairControl));
        public bool AnySelectedDegeneracy { get { return (bool)GetValue(AnySelectedDegeneracyProperty); } set { SetValue(AnySelectedDegeneracyProperty, value); } }
        public ICollectionView SelectedDegeneracy { get; private set; }

        /// <summary>
        /// Sum of InvalidParts.numHoles over the scanned entities.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NumHolesProperty = System.Windows.DependencyProperty.Register("NumHoles", typeof(int), typeof(EntityRepairControl));
        public int NumHoles { get { return (int)GetValue(NumHolesProperty); } set { SetValue(NumHolesProperty, value); } }
        public static readonly System.Windows.DependencyProperty ShowHolesProperty = System.Windows.DependencyProperty.Register("ShowHoles", typeof(bool), typeof(EntityRepairControl), new PropertyMetadata(OnShowDefectChanged));
        public bool ShowHoles { get { return (bool)GetValue(ShowHolesProperty); } set { SetValue(ShowHolesProperty, value); } }

        public static readonly System.Windows.DependencyProperty AnySelectedHolesProperty = System.Windows.DependencyProperty.Register("AnySelectedHoles", typeof(bool), typeof(EntityRepairControl));
        public bool AnySelectedHoles { get { return (bool)GetValue(AnySelectedHolesProperty); } set { SetValue(AnySelectedHolesProperty, value); } }
        public ICollectionView SelectedHoles { get; private set; }

        /// <summary>
        /// Sum of InvalidParts.numNearFoldings over the scanned entities.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NumFoldoversProperty = System.Windows.DependencyProperty.Register("NumFoldovers", typeof(int), typeof(EntityRepairControl));
        public int NumFoldovers { get { return (int)GetValue(NumFoldoversProperty); } set { SetValue(NumFoldoversProperty, value); } }
        public static readonly System.Windows.DependencyProperty ShowFoldoversProperty = System.Windows.DependencyProperty.Register("ShowFoldovers", typeof(bool), typeof(EntityRepairControl), new PropertyMetadata(OnShowDefectChanged));
        public bool ShowFoldovers { get { return (bool)GetValue(ShowFoldoversProperty); } set { SetValue(ShowFoldoversProperty, value); } }

        public static readonly System.Windows.DependencyProperty AnySelectedFoldoversProperty = System.Windows.DependencyProperty.Register("AnySelectedFoldovers", typeof(bool), typeof(EntityRepairControl));
        public bool AnySelectedFoldovers { get { return (bool)GetValue(AnySelectedFoldoversProperty); } set { SetValue(AnySelectedFoldoversProperty, value); } }
        public ICollectionView SelectedFoldovers { get; private set; }

        /// <summary>
        /// Sum of InvalidParts.numSelfIntersections over the scanned entities.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NumSelfIntersectionsProperty = System.Windows.DependencyProperty.Register("NumSelfIntersections", typeof(int), typeof(EntityRepairControl));
        public int NumSelfIntersections { get { return (int)GetValue(NumSelfIntersectionsProperty); } set { SetValue(NumSelfIntersectionsProperty, value); } }
        public static readonly System.Windows.DependencyProperty ShowSelfIntersectionsProperty = System.Windows.DependencyProperty.Register("ShowSelfIntersections", typeof(bool), typeof(EntityRepairControl), new PropertyMetadata(OnShowDefectChanged));
        public bool ShowSelfIntersections { get { return (bool)GetValue(ShowSelfIntersectionsProperty); } set { SetValue(ShowSelfIntersectionsProperty, value); } }

        public static readonly System.Windows.DependencyProperty AnySelectedSelfIntersectionsProperty = System.Windows.DependencyProperty.Register("AnySelectedSelfIntersections", typeof(bool), typeof(EntityRepairControl));
        public bool AnySelectedSelfIntersections { get { return (bool)GetValue(AnySelectedSelfIntersectionsProperty); } set { SetValue(AnySelectedSelfIntersectionsProperty, value); } }
        public ICollectionView SelectedSelfIntersections { get; private set; }

        /// <summary>
        /// Sum of InvalidParts.numNonManifold over the scanned entities.
        /// </summary>
        public static readonly System.Windows.DependencyProperty NumNonManifoldProperty = System.Windows.DependencyProperty.Register("NumNonManifold", typeof(int), typeof(EntityRepairControl));
        public int NumNonManifold { get { return (int)GetValue(NumNonManifoldProperty); } set { SetValue(NumNonManifoldProperty, value); } }
        public static readonly System.Windows.DependencyProperty ShowNonManifoldProperty = System.Windows.DependencyProperty.Register("ShowNonManifold", typeof(bool), typeof(EntityRepairControl), new PropertyMetadata(OnShowDefectChanged));
        public bool ShowNonManifold { get { return (bool)GetValue(ShowNonManifoldProperty); } set { SetValue(ShowNonManifoldProperty, value); } }

        public static readonly System.Windows.DependencyProperty AnySelectedNonManifoldProperty = System.Windows.DependencyProperty.Register("AnySelectedNonManifold", typeof(bool), typeof(EntityRepairControl));
        public bool AnySelectedNonManifold { get { return (bool)GetValue(AnySelectedNonManifoldProperty); } set { SetValue(AnySelectedNonManifoldProperty, value); } }
        public ICollectionView SelectedNonManifold { get; private set; }

        // Delays the loading of the view model after the status of the entity/geometry types
        // has been updated.  The timer is mainly used to suppress quick updating of the view models
        // as users toggle whether to show or not show the bad features.
        private System.Timers.Timer _loadViewModelDelayTimer;
        /// <summary>
        /// Each toggle restarts the wait. For example, toggles at 0 ms, 400 ms and 900 ms give a
        /// single reload at about 1900 ms.
        /// </summary>
        public const double LOAD_VIEW_MODEL_DELAY_TIME = 1000; //milliseconds
        /// <summary>
        /// Created on first use. AutoReset is false, so each Start yields at most one Elapsed.
        /// </summary>
        protected System.Timers.Timer LoadViewModelDelayTimer
        {
            get
            {
                if (_loadViewModelDelayTimer == null) {
                    _loadViewModelDelayTimer = new System.Timers.Timer(LOAD_VIEW_MODEL_DELAY_TIME);
                    _loadViewModelDelayTimer.AutoReset = false;
                    _loadViewModelDelayTimer.Elapsed += LoadViewModelDelayTimerElapsed;
                }
                return _loadViewModelDelayTimer;
            }
        }

        // Interrupting handler for when the delay times are triggered.
        private void LoadViewModelDelayTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // BeginInvoke queues LoadViewModel on the application dispatcher without waiting, so
            // the timer thread returns at once and the rebuild runs on the UI thread, where the
            // viewport and bound collections live.
            LoadViewModelDelayTimer.Stop();

            // Need to create a delegate for the main execution thread because the timer elapsed is occurring on
            // a separate thread.
            Application.Current.Dispatcher.BeginInvoke(
                () => { LoadViewModel(); },
                null);
        }
        
        // Protected method used to interrupt the current delay update timer and reset is for
        // another LOAD_VIEW_MODEL_DELAY_TIME.
        protected void delayLoadViewModel()
        {
            // Stop followed by Start restarts the full LOAD_VIEW_MODEL_DELAY_TIME countdown, which
            // gives the debounce.
            LoadViewModelDelayTimer.Stop();
            LoadViewModelDelayTimer.Start();
        }

        // Event responder for toggling the show/hide state for bad features
        public static void OnShowDefectChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Flag changes made before the control is loaded, such as those in Init, are ignored.
            // The first load comes from LocationWFH_Loaded instead.
            var ecr = d as EntityRepairControl;
            if (ecr != null && ecr.IsLoaded) {
                ecr.delayLoadViewModel();
            }
            return;
        }

        // An accessor containing the show/hide information for the checkboxes indicating
        // whether or not to show the specfied bad features.
        public bool getShowDefectCategory(DirtynessCategory cat)
        {
            // A category without a matching Show* flag falls to the default case and returns
            // false, so LoadViewModel never builds defects of that category.
            var ret = false;
            switch (cat) {
                case DirtynessCategory.NEAR_DEGENERACY:
                    ret = ShowDegeneracy;
                    break;
                case DirtynessCategory.HOLE:
                    ret = ShowHoles;
                    break;
                case DirtynessCategory.NEAR_FOLDING:
                    ret = ShowFoldovers;
                    break;
                case DirtynessCategory.NON_MANIFOLD:
                    ret = ShowNonManifold;
                    break;
                case DirtynessCategory.SELF_INTERSECTION:
                    ret = ShowSelfIntersections;
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Passed to each new InvalidParts during scanning and to RepairGeometryEventArgs when a
        /// repair starts.
        /// </summary>
        public static readonly DependencyProperty GeomSettingsProperty = System.Windows.DependencyProperty.Register("GeomSettings", typeof(GeometrySettings), typeof(EntityRepairControl), new PropertyMetadata(OnGeomSettingsChanged));
        public GeometrySettings GeomSettings { get { return (GeometrySettings)GetValue(GeomSettingsProperty); } set { SetValue(GeomSettingsProperty, value); } }
        public static void OnGeomSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            return;
        }

        /// <summary>
        /// repairButton_Click reads this: ALL sends every built defect to the fix-all path, and any
        /// other value repairs only the selected defects.
        /// </summary>
        public static readonly DependencyProperty RepairWhatProperty = System.Windows.DependencyProperty.Register("RepairWhat", typeof(RepairTarget), typeof(EntityRepairControl), new PropertyMetadata(OnRepairWhatChanged));
        public RepairTarget RepairWhat { get { return (RepairTarget)GetValue(RepairWhatProperty); } set { SetValue(RepairWhatProperty, value); } }
        public static void OnRepairWhatChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            return;
        }

        /// <summary>
        /// This and the following colour properties convert BadFeature's System.Drawing colours to
        /// WPF Media colours on each get, so XAML can use them.
        /// </summary>
        public static System.Windows.Media.Color DEGENERACY_COLOUR {
            get {
                return ColourManagement.ConvertColour(BadFeature.DEGENERACY_COLOR);
            }
        }

        public static System.Windows.Media.Color HOLE_COLOUR {
            get {
                return ColourManagement.ConvertColour(BadFeature.HOLE_COLOR);
            }
        }

        public static System.Windows.Media.Color NEAR_FOLDING_COLOUR {
            get {
                return ColourManagement.ConvertColour(BadFeature.NEAR_FOLDING_COLOUR);
            }
        }

        public static System.Windows.Media.Color SELF_INTERSECTION_COLOUR {
            get {
                return ColourManagement.ConvertColour(BadFeature.SELF_INTERSECTION_COLOR);
            }
        }

        public static System.Windows.Media.Color NON_MANIFOLD_COLOUR {
            get {
                return ColourManagement.ConvertColour(BadFeature.NON_MANIFOLD_COLOR);
            }
        }

        // The (no problem) colour
        public static System.Windows.Media.Color OK_COLOUR {
            get {
                return ColourManagement.ConvertColour(BadFeature.OK_COLOR);
            }
        }
        #endregion

        #region viewport layout refresh
        /// <summary>
        /// Maps each entity shown in the viewport to its importer wrapper so show_label can show
        /// the wrapper's Summary on hover. LoadViewModel re-keys entries to the converted copies it
        /// actually adds to the viewport.
        /// </summary>
        private Dictionary<Entity, GeometryImportEntityViewModel> _ent_to_wrapper_map = new Dictionary<Entity, GeometryImportEntityViewModel>();
        /// <summary>
        /// Filled while LoadViewModel builds defect view models and read by getBadFeatureViewModel,
        /// so BadFeature itself needs no reference to its view model.
        /// </summary>
        private Dictionary<BadFeature, BadFeatureViewModel> _badFeatureToViewModel = new Dictionary<BadFeature, BadFeatureViewModel>();

        /// <summary>
        /// Raised only after the initial load queued from LocationWFH_Loaded completes, not after
        /// later reloads.
        /// </summary>
        public EventHandler ViewModelLoaded;

        /// <summary>
        /// Does nothing if a layout already exists. Otherwise it creates the importer layout, puts
        /// it in the forms host, adds the hover label, and attaches the hover and selection
        /// handlers.
        /// </summary>
        private void InitEyeshot()
        {
            if (_viewport_layout != null)
                return;
            _viewport_layout = ImportTool.CreateImporterViewportLayout();
            locationWFH.Child = _viewport_layout;
            set_up_label();
            _viewport_layout.MouseMove += on_vl_mouse_moved;
            _viewport_layout.SelectionChanged += OnViewportLayoutSelectionChanged;
        }

        /// <summary>
        /// Unsubscribing first means a later Loaded, for example after the host is re-parented,
        /// neither repeats the setup nor queues another load.
        /// </summary>
        private void LocationWFH_Loaded(object sender, RoutedEventArgs e)
        {
            locationWFH.Loaded -= LocationWFH_Loaded;
            // The "entMat" material is added only once; LoadViewModel assigns that material name
            // to every entity it shows.
            if (!_viewport_layout.Materials.Contains("entMat"))
            {
                try
                {
                    var entMat = new devDept.Graphics.Material("entMat");
                    var baseColor = Color.FromArgb(255, 167, 147, 195);
                    // Ambient and diffuse use half of each base channel by integer division, for
                    // example 167/2 = 83, 147/2 = 73 and 195/2 = 97.
                    entMat.Ambient = Color.FromArgb(255, baseColor.R / 2, baseColor.G / 2, baseColor.B / 2);
                    entMat.Diffuse = Color.FromArgb(255, baseColor.R / 2, baseColor.G / 2, baseColor.B / 2);
                    entMat.Specular = Color.FromArgb(0, 0, 0, 0);
                    entMat.Shininess = 0f;
                    _viewport_layout.DefaultColor = baseColor;
                    _viewport_layout.Materials.Add(entMat);
                    _viewport_layout.DefaultMaterial = entMat;
                }
                catch (Exception)
                {
                }
            }
            // The display settings below apply even when material setup threw, because that
            // exception is caught and ignored above.
            _viewport_layout.DisplayMode = devDept.Eyeshot.displayType.Shaded;
            _viewport_layout.Shaded.ShowEdges = true;
            _viewport_layout.Shaded.ShowInternalWires = false;
            _viewport_layout.AccurateTransparency = false;
            // Queuing LoadViewModel lets the Loaded handler return first. Completed then raises
            // ViewModelLoaded once the load has run.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                () => { LoadViewModel(); }).Completed += delegate (object completedSender, EventArgs completedArgs) {
                    ViewModelLoaded?.Invoke(this, new EventArgs());
                };
            this.Focus();
        }
        #endregion //viewport layout refresh

        #region load geometry data and respond to it
        /// <summary>
        /// Selection is cleared before the tree list so the preview handler can deselect the old
        /// view models while they are still reachable. The counts are zeroed because LoadViewModel
        /// adds to them with +=.
        /// </summary>
        private void clearProblems()
        {
            clearFromSelectedProblems();
            AnyBadFeatures = false;
            ProblemEntityList.Clear();
            NumDegeneracy = 0;
            NumFoldovers = 0;
            NumHoles = 0;
            NumNonManifold = 0;
            NumSelfIntersections = 0;
        }

        /// <summary>
        /// Object that permits long-running progress reporting
        /// </summary>
        public ILongActionHandler LongActionHandler {get;set;}

        /// <summary>
        /// Initialize and or reinitialize the EntityRepairControl
        /// </summary>
        private void LoadViewModel()
        {
            // Saves the caller's busy state; it is restored at the end instead of being set to
            // false.
            bool wasBusy = IsBusy;
            IsBusy = true;

            clearProblems();

            // With no input list, the control is left cleared and the viewport keeps its current
            // entities.
            if (this.EntitiesToRepair != null)
            {
                // Every scan is queued on this modal window, and the defect counts below are read
                // only after ShowDialog returns, so they rely on the queued scans having finished
                // by then.
                var prog_win = RFCProgressWindow.create_new(Application.Current.MainWindow, LongActionHandler, "Loading Entities", false, true, true);
                // The total counts every entity, including ones that are not queued for scanning.
                prog_win.total_count = this.EntitiesToRepair.Count;
                foreach (var one_ent in EntitiesToRepair)
                {
                    if (_ent_to_wrapper_map != null)
                    {
                        // Only the first wrapper seen for an entity is kept.
                        if (!_ent_to_wrapper_map.ContainsKey(one_ent.ent))
                        {
                            _ent_to_wrapper_map.Add(one_ent.ent, one_ent);
                        }

                        var eyeEnt = one_ent.ent as Mesh;
                        // An entity without an assigned usage is looked up as UNASSIGNED. Only
                        // Eyeshot meshes whose usage yields a profile are scanned; the rest get
                        // just a name summary.
                        var profile = GeometryUsage.Get(one_ent?.Usage ?? UsageEnum.UNASSIGNED)?.Profile;
                        if (eyeEnt != null && profile != null) {
                            // A fresh InvalidParts for each scan means results from an earlier
                            // load do not add to the new counts.
                            one_ent.invalidParts = new InvalidParts(GeomSettings);
                            var one_scanning = new RFCBackgroundWorker();
                            one_scanning.LongActionHandler = this.LongActionHandler;
                            one_scanning.WorkerReportsProgress = true;
                            one_scanning.WorkerSupportsCancellation = true;
                            // Runs on the worker thread. Result is set to the shared argument
                            // object so the completion side can see Success and ExitState.
                            one_scanning.DoWork += delegate (object sender, DoWorkEventArgs e) {
                                var bgw = sender as RFCBackgroundWorker;
                                if (bgw == null)
                                    return;
                                var aaArg = e.Argument as AsyncActionArg;
                                if (aaArg == null)
                                    return;
                                bgw.Result = aaArg;
                                
                                // Success becomes true only if findInvalidParts returns without
                                // throwing; an exception is swallowed and recorded as failure.
                                aaArg.Success = false;
                                try {
                                    one_ent.invalidParts.findInvalidParts(eyeEnt, profile, null);
                                    aaArg.Success = true;
                                } catch (Exception) {
                                    aaArg.Success = false;
                                }
                                // An ExitState already set elsewhere is kept. Otherwise a failure
                                // becomes Cancelled when cancellation was requested and Error if
                                // not.
                                if (aaArg.ExitState == ExitState.NotSet)
                                    if (aaArg.Success == true)
                                        aaArg.ExitState = ExitState.Completed;
                                    else
                                        aaArg.ExitState = bgw.CancellationPending ? ExitState.Cancelled : ExitState.Error;
                                bgw.EventTimer?.Stop();
                                return;
                            };
                            prog_win.action_args = new AsyncActionArg();
                            prog_win.AddToWorkerQueue(one_scanning);
                        } else {
                            // For example, FileName "part.stl" and EntityName "Body" give
                            // "part.stl : Body", while an empty file name gives just "Body".
                            one_ent.Summary = string.IsNullOrEmpty(one_ent.FileName) ? one_ent.EntityName : one_ent.FileName + " : " + one_ent.EntityName;
                        }
                    }
                }
                prog_win.ShowDialog();

                // Totals are summed across entities. Entities with no InvalidParts contribute
                // nothing and keep the plain summary set earlier.
                foreach (var one_ent in this.EntitiesToRepair) {
                    if (one_ent.invalidParts != null) {
                        NumDegeneracy += one_ent.invalidParts.numNearDegenerate;
                        NumFoldovers += one_ent.invalidParts.numNearFoldings;
                        NumHoles += one_ent.invalidParts.numHoles;
                        NumNonManifold += one_ent.invalidParts.numNonManifold;
                        NumSelfIntersections += one_ent.invalidParts.numSelfIntersections;
                        one_ent.Summary = one_ent.ValidationSummary();
                    }
                }

                // The viewport is rebuilt from scratch on every load, which is why ROI and defect
                // entities are added again below.
                _viewport_layout.Entities.Clear();
                var numClusters = 0;
                foreach (var one_ie in this.EntitiesToRepair)
                {
                    // Importer meshes are copied into a new smooth Eyeshot Mesh vertex by vertex
                    // and triangle by triangle. The wrapper map is re-keyed from the importer
                    // entity to that copy because the copy is what the viewport reports under the
                    // mouse.
                    var one_wm = one_ie.ent as ImporterMesh;
                    if (one_wm != null) //if it's a mesh
                    {
                        var eyeAnalogue = new Mesh(Mesh.natureType.Smooth);
                        eyeAnalogue.Vertices = one_wm.Vertices.Select(v => new devDept.Geometry.Point3D(v.X, v.Y, v.Z)).ToArray();
                        eyeAnalogue.Triangles = one_wm.Triangles.Select(t => new devDept.Geometry.IndexTriangle(t.V1, t.V2, t.V3)).ToArray();
                        // Regen builds the copy's render data before it is added to the viewport.
                        eyeAnalogue.Regen(0);
                        _ent_to_wrapper_map.Remove(one_ie.ent);
                        _ent_to_wrapper_map.Add(eyeAnalogue, one_ie);
                        
                        var one_je = new BadGeometryEntityViewModel(one_ie.ParentNodeID, one_ie.role, one_ie.EntityName, eyeAnalogue);
                        one_je.ProblemChildren = new ObservableCollection<IGeometryProblemViewModel>();
                        // EntityData points back to the view model.
                        // OnViewportLayoutSelectionChanged uses it to turn a picked entity into
                        // the tree item to select.
                        one_je.ViewedGeometry.EntityData = one_je;
                        one_je.ViewedGeometry.MaterialName = "entMat";
                        one_je.ViewedGeometry.ColorMethod = colorMethodType.byLayer;
                        one_je.ViewedGeometry.Color = _viewport_layout.DefaultColor;
                        ((Mesh)one_je.ViewedGeometry).EdgeStyle = Mesh.edgeStyleType.Free;
                        this.ProblemEntityList.Add(one_je);
                        _viewport_layout.Entities.Add(one_je.ViewedGeometry);
                        // Both handlers receive every extended property change; each one acts only
                        // on its own property name.
                        one_je.PropertyChangedExtended += OnViewModelItemIsVisibleChanged;
                        one_je.PropertyChangedExtended += OnViewModelItemIsSelectedChanged;
                    }
                    else
                    {
                        var eyeEnt = one_ie.ent;
                        // A ZoomInvariantStippleLinearPath is swapped for a plain LinearPath over
                        // the same vertices, and the wrapper map is re-keyed to it the same way as
                        // for meshes.
                        var stipple_mlp = one_ie.ent as ZoomInvariantStippleLinearPath;
                        if (stipple_mlp != null)
                        {
                            // HACK: Un-object the StippleLinearPath.
                            var lp = new LinearPath(stipple_mlp.Vertices);
                            lp.Regen(0);
                            _ent_to_wrapper_map.Remove(one_ie.ent);
                            _ent_to_wrapper_map.Add(lp, one_ie);
                            eyeEnt = lp;
                        }
                        var one_pct2 = new BadGeometryEntityViewModel(one_ie.ParentNodeID, one_ie.role, one_ie.EntityName, eyeEnt);
                        one_pct2.ProblemChildren = new ObservableCollection<IGeometryProblemViewModel>();
                        one_pct2.ViewedGeometry.EntityData = one_pct2;
                        one_pct2.ViewedGeometry.MaterialName = "entMat";
                        one_pct2.ViewedGeometry.ColorMethod = colorMethodType.byLayer;
                        one_pct2.ViewedGeometry.Color = _viewport_layout.DefaultColor;
                        this.ProblemEntityList.Add(one_pct2);
                        _viewport_layout.Entities.Add(one_pct2.ViewedGeometry);
                        one_pct2.PropertyChangedExtended += OnViewModelItemIsVisibleChanged;
                        one_pct2.PropertyChangedExtended += OnViewModelItemIsSelectedChanged;
                    }
                }
                // ROI is added after the clear above, and only once.
                if (ROI != null && !_viewport_layout.Entities.Contains(ROI)) {
                    _viewport_layout.Entities.Add(ROI);
                }

                // counter indexes both EntitiesToRepair and ProblemEntityList. That holds because
                // the previous loop added exactly one root per entry, in the same order.
                for (int counter = 0; counter < this.EntitiesToRepair.Count; counter++)
                {
                    // Add the all the cluster entities for all the importer entities.
                    // This logic will assign the same cluster hierarch to all geometry items
                    // in the case that multiple geometry items are highlighted.
                    var one_ie = this.EntitiesToRepair[counter];
                    if (one_ie.invalidParts != null)
                    {
                        // invalidParts is set only for Eyeshot meshes, so bm is a mesh whenever
                        // this branch runs on a fresh scan.
                        var bm = one_ie.ent as Mesh;

                        // Create the cluster based upon the max separation rule.
                        one_ie.invalidParts.createClusters(this.Reporter, bm);

                        // Iterate over the clusters in the invalid parts, and add the entities
                        // to the viewport layout.
                        var clustering = one_ie.invalidParts.Clustering;
                        if (clustering != null)
                        {
                            // Create a list of the indices of the featurs contained within the clustering.
                            // Each [i,j] index in ClusterIndices refers to a feature stored in an
                            // unsorted InvalidParts.clusterIDToDirtynessCategory dictionary.
                            // The variable cluster_indices stores the indices of each cluster
                            var cluster_indices = clustering.getClusterIndices();

                            // The variable cluster_ents stores the clustered polyline of its respective clustering (cluster_indices)
                            var cluster_ents = one_ie.invalidParts.getClusterEntities(bm);

                            // cluster_ents[i_cluster] is paired with cluster_indices[i_cluster],
                            // so both lists must come in the same cluster order.
                            for (int i_cluster = 0; i_cluster < cluster_ents.Count; i_cluster++)
                            {
                                var one_cluster_ent = cluster_ents[i_cluster];                     // Polyline created from assortment of mesh edges for one cluster
                                // Item1 is the InvalidParts, Item2 the clustering, and Item3 the
                                // zero-based cluster index. The label adds one, so index 0 is
                                // shown as "Cluster 1".
                                var data = one_cluster_ent.EntityData as Tuple<InvalidParts, OpticsClustering, int>;

                                var one_gcvm = new GeometryProblemClusterViewModel();
                                one_gcvm.ClusterData = new GeometryProblemCluster();
                                one_gcvm.ClusterData.Label = "Cluster " + (data.Item3 + 1);
                                one_gcvm.ClusterData.ClusterIndex = data.Item3;
                                one_gcvm.ClusterData.Invalid = data.Item1;
                                one_gcvm.ClusterData.Geometry = one_cluster_ent;
                                one_gcvm.ClusterData.BadFeatures = new List<BadFeature>();
                                one_gcvm.PropertyChangedExtended += OnViewModelItemIsVisibleChanged;
                                one_gcvm.PropertyChangedExtended += OnViewModelItemIsSelectedChanged;

                                one_gcvm.ProblemChildren = new ObservableCollection<IGeometryProblemViewModel>();
                                int num_dirts = 0;

                                // Iterate over all the clustering indices for which a feature has been included in the cluster.
                                // Just because the clustering entity is non-null and contains verticies and lines doesn't
                                // mean all it contains is a defect.
                                foreach (var feat_index in cluster_indices[i_cluster])
                                {
                                    // numClusters goes up once for each feature index visited,
                                    // across all clusters and entities in this load, and that
                                    // running count is passed to getBadFeature.
                                    numClusters++;
                                    Tuple<DirtynessCategory, int> feat_category_and_index;
                                    // Feature indices missing from clusterIDToDirtynessCategory
                                    // are skipped.
                                    var found_bad_cat = data.Item1.clusterIDToDirtynessCategory.TryGetValue(feat_index, out feat_category_and_index);

                                    // Defects of hidden categories are filtered out here, before
                                    // any view model or viewport entity is made for them.
                                    if (found_bad_cat && getShowDefectCategory(feat_category_and_index.Item1))
                                    {
                                        num_dirts++;
                                        var one_dirty_feature = new BadFeatureViewModel();
                                        one_dirty_feature.ParentGeometry = one_ie;

                                        // Retreive the bad feature and build it into a bad feature.
                                        // This bad feature is what has the geometry in it.
                                        one_dirty_feature.FeatureData = data.Item1.getBadFeature(one_ie.ParentNodeID, bm, numClusters, feat_category_and_index.Item1, feat_category_and_index.Item2);
                                        // The mapping is recorded even when the feature has no
                                        // geometry, so getBadFeatureViewModel can still find it.
                                        _badFeatureToViewModel.Add(one_dirty_feature.FeatureData, one_dirty_feature);

                                        // Only build the cluster if there is a viewable geometry.
                                        if(one_dirty_feature.FeatureData.Geometry != null)
                                        {
                                            // only add the feature that has been found to be included within the cluster
                                            one_gcvm.ClusterData.BadFeatures.Add(one_dirty_feature.FeatureData);
                                            // Only features with geometry become tree children and
                                            // viewport entities of the cluster.
                                            one_gcvm.ProblemChildren.Add(one_dirty_feature);

                                            // add the one_dirty_feature to the viewport layout entities
                                            _viewport_layout.Entities.Add(one_dirty_feature.ViewedGeometry);

                                            one_dirty_feature.PropertyChangedExtended += OnViewModelItemIsVisibleChanged;
                                            one_dirty_feature.PropertyChangedExtended += OnViewModelItemIsSelectedChanged;
                                        }
                                    }
                                }


                                // num_dirts counts shown-category features whether or not they had
                                // geometry. A cluster joins the tree and viewport only when that
                                // count is non-zero, and only then does AnyBadFeatures become
                                // true.
                                if (num_dirts != 0)
                                {
                                    _viewport_layout.Entities.Add(one_gcvm.ViewedGeometry);

                                    this.ProblemEntityList[counter].ProblemChildren.Add(one_gcvm);

                                    AnyBadFeatures = true;
                                }
                            } // foreach cluster ie
                        } // if clustering != null
                    } // one_ie.invalidParts != null
                } // foreach EntitiesToRepair

                // One Regen covers every entity added in this load; Invalidate then requests a
                // repaint.
                _viewport_layout.Entities.Regen();

                _viewport_layout.Invalidate();

                // Fitting the view is attempted only once the layout's window handle exists.
                if (_viewport_layout.IsHandleCreated) {
                    _viewport_layout.ZoomFit(50);
                }
                // Entity roots are expanded and cluster nodes collapsed, so individual defects
                // start hidden under their clusters.
                var tln_it = new TreeListNodeIterator(this.problemTreeList.View.Nodes, false);
                while (tln_it.MoveNext()) {
                    var one_pvm = tln_it.Current.Content as BadGeometryEntityViewModel;
                    if (one_pvm != null) {
                        tln_it.Current.IsExpanded = true;
                    } else {
                        var one_cvm = tln_it.Current.Content as GeometryProblemClusterViewModel;
                        if (one_cvm != null) {
                            tln_it.Current.IsExpanded = false;
                        }
                    }
                }
            } // if (this.EntitiesToRepair != null)

            // Restores the state saved at entry; see IsBusy.
            IsBusy = wasBusy;
        }
        #endregion //load geometry data and respond to it

        #region selection logic between problems and viewport
        private HashSet<IGeometryProblemViewModel> _selectedProblemsSet;
        private CollectionViewSource _selectedBadFeaturesViewSource;
        private CollectionViewSource _selectedDegeneracyViewSource;
        private CollectionViewSource _selectedHolesViewSource;
        private CollectionViewSource _selectedFoldoversViewSource;
        private CollectionViewSource _selectedSelfIntersectionsViewSource;
        private CollectionViewSource _selectedNonManifoldViewSource;

        /// <summary>
        /// Pushes an IsVisible change down to all children via forceIsVisible. The nesting counter
        /// is raised during the cascade, so only the outermost call schedules a viewport refresh.
        /// </summary>
        private void OnViewModelItemIsVisibleChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "IsVisible")
            {
                var one_mit = sender as IGeometryProblemViewModel;
                if (one_mit != null)
                {
                    // If children raise IsVisible events of their own, those events see a non-zero
                    // counter and skip the refresh.
                    if (one_mit.ProblemChildren != null)
                    {
                        _viewportLayoutRespondStack++;
                        foreach (var one_child in one_mit.ProblemChildren)
                        {
                            one_child.forceIsVisible((bool)args.NewValue);
                        }
                        _viewportLayoutRespondStack--;
                    }
                    if (_viewportLayoutRespondStack == 0)
                    {
                        delayedViewportLayoutRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// Nesting depth of cascaded selection and visibility updates. The tree handlers schedule a
        /// viewport refresh only when it is back at zero, and the viewport selection handler raises
        /// it so the IsSelected changes it makes do not schedule refreshes.
        /// </summary>
        private int _viewportLayoutRespondStack = 0;
        /// <summary>
        /// Adds or removes the item in SelectedProblems, then forces the same state onto its
        /// children. For example, selecting an entity with two clusters of three defects each
        /// forces both clusters; if those raise their own events, their defects follow, and a
        /// single refresh is scheduled at the end.
        /// </summary>
        private void OnViewModelItemIsSelectedChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "IsSelected")
            {
                var one_mit = sender as IGeometryProblemViewModel;
                if (one_mit != null)
                {
                    if (one_mit.IsSelected)
                    {
                        addToSelectedProblems(one_mit);
                    }
                    else
                    {
                        removeFromSelectedProblems(one_mit);
                    }
                    if (one_mit.ProblemChildren != null)
                    {
                        _viewportLayoutRespondStack++;
                        foreach (var one_child in one_mit.ProblemChildren)
                        {
                            one_child.forceIsSelected((bool)args.NewValue);
                        }
                        _viewportLayoutRespondStack--;
                    }
                    if (_viewportLayoutRespondStack == 0)
                    {
                        delayedViewportLayoutRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// The worker sleeps 200 ms off the UI thread, and its completion then calls Refresh. Each
        /// call creates its own worker, so calls made close together each refresh once.
        /// </summary>
        private void delayedViewportLayoutRefresh()
        {
            var bgw = new BackgroundWorker();
            bgw.DoWork += delegate (object workerSender, DoWorkEventArgs workerArgs) {
                Thread.Sleep(200);
            };
            bgw.RunWorkerCompleted += delegate (object workerSender, RunWorkerCompletedEventArgs workerArgs) {
                _viewport_layout.Refresh();
            };
            bgw.RunWorkerAsync();
        }

        #region selected items text label (to mark items as selected)
        /// <summary>
        /// One hover label is reused for every entity, repositioned and re-texted on each mouse
        /// move.
        /// </summary>
        private devDept.Eyeshot.Labels.LeaderAndText _lt;
        /// <summary>
        /// The label is created only once, using a Tahoma 10 font scaled for the main window's
        /// display, and it is added to the layout's labels hidden unless it is already there.
        /// </summary>
        private void set_up_label()
        {
            if (_lt == null)
            {
                TooltipLabelFont = new System.Drawing.Font("Tahoma", 10);
                var controlFont = BaseViewportLayout.getFontForWindowsResolutionScaling(Application.Current.MainWindow, TooltipLabelFont);
                _lt = new devDept.Eyeshot.Labels.LeaderAndText(
                            devDept.Geometry.Point3D.Origin,
                            "",
                            controlFont,
                            LORRAVIA.UserInterface.ThemeControl.GetViewportColor("NodeTextColor"),
                            new devDept.Geometry.Vector2D(0, 0));
            }
            if (_lt != null)
            {
                if (_viewport_layout?.Labels != null && !_viewport_layout.Labels.Contains(_lt))
                {
                    _lt.Visible = false;
                    _lt.FillColor = System.Drawing.Color.White;
                    _viewport_layout.Labels.Add(_lt);
                }
            }
        }
        public System.Drawing.Font TooltipLabelFont { get; protected set; }

        private void hide_label()
        {
            if (_lt != null)
            {
                _lt.Visible = false;
            }
        }

        /// <summary>
        /// The text depends on the entity's EntityData, checked in this order: small-feature data,
        /// cluster tuple, the ROI, and finally the wrapper map Summary. Entities matching none of
        /// them get null text and no label.
        /// </summary>
        private void show_label(devDept.Geometry.Point3D pt, devDept.Eyeshot.Entities.Entity ent)
        {
            if (_lt != null)
            {
                String text = null;
                if (ent.EntityData is SmallFeatureFinder)
                {
                    if (ent is PointCloud)
                    {
                        text = "This point is close to another point, edge, or face";
                    }
                    else if (ent is MultiLinearPath)
                    {
                        text = "This edge is close to another point, edge, or face";
                    }
                    else if (ent is Mesh)
                    {
                        text = "This face is close to another point, edge, or face";
                    }
                }
                else if (ent.EntityData is Tuple<InvalidParts, OpticsClustering, int>)
                {
                    var data = (Tuple<InvalidParts, OpticsClustering, int>)(ent.EntityData);
                    // bfs lists the feature indices of the hovered cluster; each one found in
                    // clusterIDToDirtynessCategory is counted by category.
                    var bfs = data.Item2.ClusterIndices[data.Item3];
                    int num_holes = 0;
                    int num_degen = 0;
                    int num_folding = 0;
                    int num_self_intersections = 0;
                    int num_non_manifold = 0;
                    for (int i = 0; i < bfs.Count; ++i)
                    {
                        var featId = bfs[i];
                        Tuple<DirtynessCategory, int> featCatId;
                        var got_it = data.Item1.clusterIDToDirtynessCategory.TryGetValue(featId, out featCatId);
                        if (got_it)
                        {
                            switch (featCatId.Item1) {
                                case DirtynessCategory.NEAR_DEGENERACY:
                                    ++num_degen;
                                    break;
                                case DirtynessCategory.HOLE:
                                    ++num_holes;
                                    break;
                                case DirtynessCategory.NEAR_FOLDING:
                                    ++num_folding;
                                    break;
                                case DirtynessCategory.NON_MANIFOLD:
                                    ++num_non_manifold;
                                    break;
                                case DirtynessCategory.SELF_INTERSECTION:
                                    ++num_self_intersections;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // Only non-zero counts are listed. For example, 2 holes and 1
                    // self-intersection give "Cluster contains", then "2 holes", then "1
                    // self-intersections", each on a new tab-indented line.
                    text = "Cluster contains";
                    if (0 < num_holes)
                        text += "\n\t" + num_holes + " holes";
                    if (0 < num_degen)
                        text += "\n\t" + num_degen + " near-degeneracies";
                    if (0 < num_folding)
                        text += "\n\t" + num_folding + " near-folding triangles";
                    if (0 < num_self_intersections)
                        text += "\n\t" + num_self_intersections + " self-intersections";
                    if (0 < num_non_manifold) {
                        text += "\n\t" + num_non_manifold + " non-manifold features";
                    }
                } // ent.EntityData is Tuple<InvalidParts, OpticsClustering, int>
                else if (ent == _roi)
                {
                    text = "This is External";
                }
                else //ent.EntityData is something else
                {
                    // Returns the wrapper's Summary, which is either a plain name or the
                    // validation summary after a scan.
                    GeometryImportEntityViewModel viewModel = null;
                    if (_ent_to_wrapper_map != null)
                    {
                        _ent_to_wrapper_map.TryGetValue(ent, out viewModel);
                    }
                    if (viewModel != null)
                    {
                        text = viewModel.Summary;
                    }
                }

                // pt is non-null only when a triangle of a face entity was hit, so line entities
                // never show the label even when text was found.
                if (pt != null)
                {
                    _lt.AnchorPoint.X = pt.X;
                    _lt.AnchorPoint.Y = pt.Y;
                    _lt.AnchorPoint.Z = pt.Z;
                    _lt.Text = text == null ? "" : text;
                }
                // The label is visible only when both a point and text exist.
                _lt.Visible = pt != null && text != null;
            }
        }
        #endregion //selected items text label (to mark items as selected)

        #region callbacks from viewport with reactions
        /// <summary>
        /// The label is hidden first so that moving off an entity clears it. The index from
        /// GetEntityUnderMouseCursor is range-checked before Entities is indexed.
        /// </summary>
        private void on_vl_mouse_moved(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            hide_label();
            var vl = sender as Render.BaseViewportLayout;
            if (vl != null)
            {
                int i = vl.GetEntityUnderMouseCursor(e.Location, true);
                if (0 <= i && i < vl.Entities.Count)
                {
                    var ent = vl.Entities[i];
                    if (ent != null)
                    {
                        devDept.Geometry.Point3D pt = null;
                        int tri_index = -1;

                        //potentially expensive
                        if (ent is devDept.Eyeshot.Entities.IFace)
                        {
                            // A tri_index of -1 means no triangle was found, so the point is
                            // discarded.
                            vl.FindClosestTriangle((ent as devDept.Eyeshot.Entities.IFace), e.Location, out pt, out tri_index);
                            pt = (tri_index == -1 ? null : pt);
                        }
                        show_label(pt, ent);
                    }
                }
            }
            // Labels are regenerated and the viewport repainted on every move so the label's
            // visibility and position take effect.
            _viewport_layout?.Labels?.Regen();
            _viewport_layout?.Invalidate();
        }

        /// <summary>
        /// Raising the counter means the IsSelected setters below run the tree handler without
        /// scheduling refreshes. Deselections are applied before selections, so an item that is
        /// both removed and added ends up selected. Entities whose EntityData is not a problem view
        /// model, such as the ROI, are ignored.
        /// </summary>
        private void OnViewportLayoutSelectionChanged(object sender, devDept.Eyeshot.Environment.SelectionChangedEventArgs e)
        {
            _viewportLayoutRespondStack++;

            var model_items_unselected = new List<IGeometryProblemViewModel>();
            foreach (var old_item in e.RemovedItems)
            {
                var m_old_item = old_item.Item;
                if (m_old_item is devDept.Eyeshot.Entities.Entity)
                {
                    var ent_old = (devDept.Eyeshot.Entities.Entity)m_old_item;
                    if (ent_old.EntityData is IGeometryProblemViewModel)
                    {
                        var entDataOld = (IGeometryProblemViewModel)ent_old.EntityData;
                        entDataOld.IsSelected = false;
                        model_items_unselected.Add(entDataOld);
                    }
                }
            }
            foreach (var unsel in model_items_unselected)
            {
                removeFromSelectedProblems(unsel);
            }

            var model_items_selected = new List<IGeometryProblemViewModel>();
            foreach (var new_item in e.AddedItems)
            {
                var m_new_item = new_item.Item;
                if (m_new_item is devDept.Eyeshot.Entities.Entity)
                {
                    var ent_new = (devDept.Eyeshot.Entities.Entity)m_new_item;
                    if (ent_new.EntityData is IGeometryProblemViewModel)
                    {
                        var entDataNew = (IGeometryProblemViewModel)ent_new.EntityData;
                        entDataNew.IsSelected = true;
                        model_items_selected.Add(entDataNew);
                    }
                }
            }
            foreach (var sel in model_items_selected)
            {
                addToSelectedProblems(sel);
            }

            _viewportLayoutRespondStack--;
        }
        #endregion //callbacks from viewport with reactions

        /// <summary>
        /// Last checked state of the day/night toggle; update_roi_color reads it.
        /// </summary>
        private bool _day_night;
        private devDept.Eyeshot.Entities.Mesh _roi;
        /// <summary>
        /// Assigning null is ignored and keeps the current ROI. A new ROI is recoloured at once for
        /// the current day/night state.
        /// </summary>
        public devDept.Eyeshot.Entities.Mesh ROI {
            get { return _roi;}
            set {
                if (value != null)
                {
                    _roi = value;
                    update_roi_color();
                }
            }
        }
        /// <summary>
        /// LoadViewModel clears the viewport, so the ROI is added back here if it is missing before
        /// its visibility is set from the checkbox.
        /// </summary>
        private void show_external_click(object sender, RoutedEventArgs e)
        {
            if (_roi == null)
                return;
            var bc = sender as BarCheckItem;
            if (_viewport_layout != null && !_viewport_layout.Entities.Contains(_roi))
            {
                _viewport_layout.Entities.Add(_roi);
            }
            _roi.Visible = bc.IsChecked == true;
            _viewport_layout.Invalidate();
        }
        #region viewport day/night
        /// <summary>
        /// Top and bottom background colours are set to the same value, so the background has no
        /// gradient. The ROI colour follows the new state.
        /// </summary>
        private void DayNight_Click(object sender, RoutedEventArgs e) {
            BarCheckItem bc = sender as BarCheckItem;
            if (bc == null)
                return;
            var new_check = (bool)bc.IsChecked;

            if (new_check) {
                _viewport_layout.Viewports[0].Background.TopColor = System.Drawing.Color.FromArgb(255, 33, 40, 48);
                _viewport_layout.Viewports[0].Background.BottomColor = System.Drawing.Color.FromArgb(255, 33, 40, 48);
            } else {
                _viewport_layout.Viewports[0].Background.TopColor = System.Drawing.Color.FromArgb(255, 245, 232, 215);
                _viewport_layout.Viewports[0].Background.BottomColor = System.Drawing.Color.FromArgb(255, 245, 232, 215);
            }
            _day_night = new_check;
            update_roi_color();
            _viewport_layout.Invalidate();
        }

        /// <summary>
        /// Chooses the ROI colour from _day_night; it does nothing until an ROI is assigned.
        /// </summary>
        private void update_roi_color()
        {
            if (_roi == null)
                return;
            _roi.Color = _day_night
                ? System.Drawing.Color.FromArgb(0, 255, 255, 255)
                : System.Drawing.Color.FromArgb(0, 0, 0, 0);
            return;
        }
        #endregion //viewport day/night

        /// <summary>
        /// Deselects the items about to leave: the whole current contents on Reset, and only
        /// OldItems on Remove or Replace. Add needs nothing here.
        /// </summary>
        private void OnPreviewSelectedProblemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<IGeometryProblemViewModel> removedProblems = null;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    removedProblems = new List<IGeometryProblemViewModel>(SelectedProblems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        removedProblems = new List<IGeometryProblemViewModel>();
                        foreach (var oldItem in e.OldItems)
                        {
                            removedProblems.Add((IGeometryProblemViewModel)oldItem);
                        }
                    }
                    break;
            }
            if (removedProblems != null)
            {
                foreach (var removed in removedProblems)
                {
                    removed.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Marks added items selected and works out which filtered views the change touched. On
        /// Reset the added list is whatever SelectedProblems holds at that point, which is empty
        /// after a Clear.
        /// </summary>
        private void OnSelectedProblemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //only added items and old items should the selection be updated.
            List<IGeometryProblemViewModel> addedProblems = null;
            List<IGeometryProblemViewModel> removedProblems = null;
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    addedProblems = new List<IGeometryProblemViewModel>();
                    foreach (var newItem in e.NewItems) {
                        addedProblems.Add((IGeometryProblemViewModel)newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    addedProblems = new List<IGeometryProblemViewModel>(SelectedProblems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null) {
                        removedProblems = new List<IGeometryProblemViewModel>();
                        foreach (var oldItem in e.OldItems) {
                            removedProblems.Add((IGeometryProblemViewModel)oldItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null) {
                        removedProblems = new List<IGeometryProblemViewModel>();
                        foreach (var oldItem in e.OldItems) {
                            removedProblems.Add((IGeometryProblemViewModel)oldItem);
                        }
                    }
                    if (e.NewItems != null) {
                        addedProblems = new List<IGeometryProblemViewModel>();
                        foreach (var newItem in e.NewItems) {
                            addedProblems.Add((IGeometryProblemViewModel)newItem);
                        }
                    }
                    break;
            }
            bool isBadFeatureChange = false;
            bool isDegeneracyChange = false;
            bool isHolesChange = false;
            bool isFoldoversChange = false;
            bool isSelfIntersectionsChange = false;
            bool isNonManifoldChnge = false;
            // A Reset can affect any category, so every view is flagged for refresh. For example,
            // after a Clear every Any* flag is recomputed as false.
            if (e.Action == NotifyCollectionChangedAction.Reset) {
                isBadFeatureChange = isDegeneracyChange = isHolesChange = isFoldoversChange = isSelfIntersectionsChange = isNonManifoldChnge = true;
            }

            //updating badfeatures
            if (addedProblems != null) {
                foreach (var added in addedProblems) {
                    added.IsSelected = true;
                    if (e.Action != NotifyCollectionChangedAction.Reset) {
                        if (added is BadFeatureViewModel) {
                            isBadFeatureChange = true;
                            switch (((BadFeatureViewModel)added).FeatureData.Category) {
                                case DirtynessCategory.NEAR_DEGENERACY:
                                    isDegeneracyChange = true;
                                    break;
                                case DirtynessCategory.HOLE:
                                    isHolesChange = true;
                                    break;
                                case DirtynessCategory.NEAR_FOLDING:
                                    isFoldoversChange = true;
                                    break;
                                case DirtynessCategory.SELF_INTERSECTION:
                                    isSelfIntersectionsChange = true;
                                    break;
                                case DirtynessCategory.NON_MANIFOLD:
                                    isNonManifoldChnge = true;
                                    break;
                            }
                        }
                    }
                }
            }
            else if (removedProblems != null) {
                if (e.Action != NotifyCollectionChangedAction.Reset) {
                    foreach (var removed in removedProblems) {
                        if (removed is BadFeatureViewModel) {
                            isBadFeatureChange = true;
                            switch (((BadFeatureViewModel)removed).FeatureData.Category) {
                                case DirtynessCategory.NEAR_DEGENERACY:
                                    isDegeneracyChange = true;
                                    break;
                                case DirtynessCategory.HOLE:
                                    isHolesChange = true;
                                    break;
                                case DirtynessCategory.NEAR_FOLDING:
                                    isFoldoversChange = true;
                                    break;
                                case DirtynessCategory.SELF_INTERSECTION:
                                    isSelfIntersectionsChange = true;
                                    break;
                                case DirtynessCategory.NON_MANIFOLD:
                                    isNonManifoldChnge = true;
                                    break;
                            }
                        }
                    }
                }
            }
            // SelectedBadFeatures is refreshed on any defect change, but a category view only when
            // the change touched that category.
            if (isBadFeatureChange) {                
                this.SelectedBadFeatures.Refresh();
                AnySelectedBadFeatures = SelectedBadFeatures.Cast<BadFeatureViewModel>().Any();
                if (isDegeneracyChange) {
                    SelectedDegeneracy.Refresh();
                    AnySelectedDegeneracy = SelectedDegeneracy.Cast<BadFeatureViewModel>().Any();
                }
                if (isHolesChange) {
                    SelectedHoles.Refresh();
                    AnySelectedHoles = SelectedHoles.Cast<BadFeatureViewModel>().Any();
                }
                if (isFoldoversChange) {
                    SelectedFoldovers.Refresh();
                    AnySelectedFoldovers = SelectedFoldovers.Cast<BadFeatureViewModel>().Any();
                }
                if (isSelfIntersectionsChange) {
                    SelectedSelfIntersections.Refresh();
                    AnySelectedSelfIntersections = SelectedSelfIntersections.Cast<BadFeatureViewModel>().Any();
                }
                if (isNonManifoldChnge) {
                    SelectedNonManifold.Refresh();
                    AnySelectedNonManifold = 0 < SelectedNonManifold.Cast<BadFeatureViewModel>().Count();
                }
            }
            // Forces repairButton's IsEnabled binding to re-read its source after every selection
            // change.
            var repairButtonBindingExpression = BindingOperations.GetBindingExpressionBase(this.repairButton, Button.IsEnabledProperty);
            if (repairButtonBindingExpression != null)
            {
                repairButtonBindingExpression.UpdateTarget();
            }
        }
        #endregion //selection logic shared between problems and viewport

        /// <summary>
        /// Protect an instance map between wrapping view models and BadFeature instances
        /// Proposed so that BadFeature.cs could remain UI agnostic
        /// </summary>
        /// <param name="bf"></param>
        /// <returns></returns>
        public BadFeatureViewModel getBadFeatureViewModel(BadFeature bf)
        {
            BadFeatureViewModel ret = null;
            _badFeatureToViewModel.TryGetValue(bf, out ret);
            return ret;
        }

        #region code to repair geometry
        /// <summary>
        /// Builds an ID-to-(label, role, entity) lookup from the tree roots, and fetch_data returns
        /// null for an unknown ID. The handler runs the repair, and OnComplete either applies the
        /// result or just clears IsBusy. IsBusy stays true until OnComplete runs.
        /// </summary>
        private void repairGeometry(RepairGeometryEventHandler handler, IList<BadFeature> todo)
        {
            this.IsBusy = true;

            var idToNameRoleAndEntity = new Dictionary<string, Tuple<string, string, Entity>>();
            foreach (var one_bad_geom in this.ProblemEntityList) {
                var tup = Tuple.Create(one_bad_geom.Label, one_bad_geom.Role, one_bad_geom.ViewedGeometry);
                idToNameRoleAndEntity.Add(one_bad_geom.ID, tup);
            }
            Func<string, Tuple<string, string, Entity>> fetch_data = delegate (string id) {
                Tuple<string, string, Entity> tup;
                if (!idToNameRoleAndEntity.TryGetValue(id, out tup))
                    tup = null;
                return tup;
            };
            var rge_args = new RepairGeometryEventArgs(this.GeomSettings, fetch_data, todo, null);
            rge_args.OnComplete = delegate (object sender, RunWorkerCompletedEventArgs completeArgs) {
                // Only a worker Result that is the boolean true counts as success; anything else
                // just clears IsBusy.
                var succeeded = ((RFCBackgroundWorker)sender).Result as bool?;
                if (succeeded.HasValue && succeeded.Value) {
                    var fixedInfos = new Dictionary<string, EntityToFix>();
                    foreach (var one_todo in rge_args.TodoList) {
                        if (one_todo.hasValidFixedID())
                            fixedInfos.Add(one_todo.ID, one_todo);
                    }
                    foreach (var eitrm_one in this.EntitiesToRepair) {
                        EntityToFix fixedInfo;
                        if (fixedInfos.TryGetValue(eitrm_one.ParentNodeID, out fixedInfo)) {
                            eitrm_one.ent = fixedInfo.FixedEntity;
                            eitrm_one.EntityName = fixedInfo.FixedName;
                            eitrm_one.ParentNodeID = fixedInfo.FixedID;
                        }
                    }
                    // The reload runs while IsBusy is still true, and LoadViewModel's restore
                    // keeps it so until the line below.
                    this.LoadViewModel();
                    this.performedRepair = true;
                    this.Focus();
                }
                this.IsBusy = false;
            };
            
            handler(this, rge_args);
        }

        /// <summary>
        /// Set only after a successful repair and the reload that follows it.
        /// </summary>
        public bool performedRepair;
        public event RepairGeometryEventHandler RemeshAndRepairAllGeometryEvent;
        /// <summary>
        /// Walks root, then cluster, then defect, as LoadViewModel builds them; the casts depend on
        /// that shape. Defects of hidden categories were never built, so they are not sent.
        /// </summary>
        private void fixAllButton_Click(object sender, RoutedEventArgs e)
        {
            IList<BadFeature> todox = new List<BadFeature>();

            //cheesey, but quickest way to get to the stuff in a tree
            foreach (var one_bge_vm in this.ProblemEntityList)
            {
                foreach (var one_gpcvm_as_igpvm in one_bge_vm.ProblemChildren)
                {
                    foreach (BadFeatureViewModel one_bfvm in ((GeometryProblemClusterViewModel)one_gpcvm_as_igpvm).ProblemChildren)
                    {
                        todox.Add(one_bfvm.FeatureData);
                    }
                }
            }
            this.repairGeometry(RemeshAndRepairAllGeometryEvent, todox);
            // Set after the handler has been invoked, whatever the repair outcome.
            this.KeepViewportEntities = true;
        }
        #endregion //code to repair geometry

        #region select all/none buttons
        /// <summary>
        /// The Reset from clearing is handled with the counter raised, and one refresh is scheduled
        /// afterwards.
        /// </summary>
        private void selectNoneProblemsButton_Click(object sender, RoutedEventArgs e)
        {
            _viewportLayoutRespondStack++;
            this.clearFromSelectedProblems();
            _viewportLayoutRespondStack--;
            if (_viewportLayoutRespondStack == 0)
            {
                delayedViewportLayoutRefresh();
            }
        }

        /// <summary>
        /// Selecting each root cascades to its clusters and defects through the IsSelected handler.
        /// The clear and the selections are wrapped in SelectedProblems' begin/end suppressed
        /// actions, and one viewport refresh is scheduled at the end.
        /// </summary>
        private void selectAllProblemsButton_Click(object sender, RoutedEventArgs e)
        {
            _viewportLayoutRespondStack++;

            this.SelectedProblems.beginSuppressedActions();
            this.clearFromSelectedProblems();
            foreach (var one_bge in this.ProblemEntityList)
            {
                one_bge.IsSelected = true;
            }
            this.SelectedProblems.endSuppressedActions();

            _viewportLayoutRespondStack--;
            if (_viewportLayoutRespondStack == 0)
            {
                delayedViewportLayoutRefresh();
            }
        }
        #endregion //select all/none buttons

        #region remesh selected geometry
        public event RepairGeometryEventHandler RepairSelectedGeometryEvent;

        /// <summary>
        /// Only defect view models are sent; selected entity and cluster items count only through
        /// those of their defects that are themselves in SelectedProblems.
        /// </summary>
        private void fixSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            // In here, convert the selected problems into a list of just bad features and pass that to repairGeometry
            var bad_features = new List<BadFeature>();
            foreach (var one_item in this.SelectedProblems)
            {
                var one_bad = one_item as BadFeatureViewModel;
                if (one_bad != null)
                {
                    bad_features.Add(one_bad.FeatureData);
                }
            } // foreach selected problems

            this.repairGeometry(this.RepairSelectedGeometryEvent, bad_features);
        }


        /// <summary>
        /// RepairTarget.ALL chooses the fix-all path; any other value repairs only the selected
        /// defects.
        /// </summary>
        private void repairButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RepairWhat == RepairTarget.ALL)
            {
                this.fixAllButton_Click(sender, e);
            }
            else
            {
                this.fixSelectedButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Set only by the fix-all path and never reset by the code shown here.
        /// </summary>
        public bool KeepViewportEntities { get; private set; }
        #endregion //remesh selected geometry
    }
}
