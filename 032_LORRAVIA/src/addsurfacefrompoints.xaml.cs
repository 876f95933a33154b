/*
 * Lets the user edit a point list and build a preview surface from it by interpolation or
 * triangulation, with optional point-cloud simplification. Grid rows live in DataPoints, while
 * Points holds the Point3D view models used for validation. UpdatePoints copies the rows into
 * Points; the validity check then replaces Points with the unique set, or rejects it when the
 * unique-point check with a minimum of 3 fails. Every setting change and point edit clears
 * IsSurfaceUpToDate. The preview button validates, sets the flag and hands the settings to the
 * PreviewUpdate delegate, whose reported count feeds PointsAfterSimple, and OK repeats the refresh
 * and validation before the base handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using UnitParsingConverter;
using Geometry = devDept.Geometry;
using LORRAVIA.UserInterface;
using System.Diagnostics;

namespace LORRAVIA {
    public class SurfaceFromPointsArguments {
        public bool interpolateOn;
        public bool extrapolateOn;
        public SurfaceInterpolationMethod interpMethod;
        public SurfaceResolutionType resolutionType;
        public PointCloudSimplificationParameters pcSimplificationParameters;
    }

    /// <summary>
    /// Interaction logic for addsurfacefrompoints.xaml
    /// </summary>
    public partial class AddSurfaceFromPointsWindow : ModelessWindow {

        public AddSurfaceFromPointsDataGridViewModel dataGridUserControlViewModel { get; set; }
        DelayedObservableCollection<AddSurfaceFromPointsData> _dataPoints;
        Project proj;
        /// <summary>
        /// Caller-supplied delegate that builds the preview and reports, through an out parameter,
        /// the point count shown after simplification.
        /// </summary>
        public SurfaceFromPointsEventHandler PreviewUpdate;

        public DelayedObservableCollection<AddSurfaceFromPointsData> DataPoints {
            get => _dataPoints;
            set {
                if (_dataPoints != value) {
                    IsSurfaceUpToDate = false;
                    _dataPoints = value;
                    NotifyPropertyChanged("DataPoints");
                }
            }
        }

        // Properties for delayed refresh of Window
        bool _isSurfaceUpToDate;

        // Bind to points grid
        DelayedObservableCollectionViewModel<Geometry.Point3D, Point3DViewModel> _points;
        /// <summary>
        /// Kept separate from DataPoints: UpdatePoints refills it from the grid rows, and the
        /// validity check narrows it to unique points.
        /// </summary>
        public DelayedObservableCollectionViewModel<Geometry.Point3D, Point3DViewModel> Points {
            get => _points;
            set {
                if (value != _points) {
                    IsSurfaceUpToDate = false;
                    _points = value;
                    NotifyPropertyChanged("Points");
                }
            }
        }

        SurfaceInterpolationMethod _interpolationMethod;
        public SurfaceInterpolationMethod InterpolationMethod {
            get { return _interpolationMethod; }
            set {
                if (value != _interpolationMethod) {
                    IsSurfaceUpToDate = false;
                    _interpolationMethod = value;
                    NotifyPropertyChanged("InterpolationMethod");
                }
            }
        }

        SurfaceResolutionType _interpolationResolution;
        public SurfaceResolutionType InterpolationResolution {
            get { return _interpolationResolution; }
            set {
                if (value != _interpolationResolution) {
                    IsSurfaceUpToDate = false;
                    _interpolationResolution = value;
                    NotifyPropertyChanged("InterpolationResolution");
                }
            }
        }

        /// <summary>
        /// Offers only three methods in the method choice, as display values produced by
        /// EnumViewConverter.
        /// </summary>
        public Array validInterpolationTypes { get; } = EnumViewConverter.GetDisplayValues(typeof(SurfaceInterpolationMethod), new List<SurfaceInterpolationMethod> { SurfaceInterpolationMethod.ThinPlateSpline, SurfaceInterpolationMethod.TINTriangulation, SurfaceInterpolationMethod.InverseDistance });
        bool _extrapolate = true;
        /// <summary>
        /// Backed by a field initialized to true with no setter in this class, so previews send
        /// extrapolateOn as true.
        /// </summary>
        public bool Extrapolate { get => _extrapolate; }

        bool _showOriginalPoints;
        public bool ShowOriginalPoints {
            get => _showOriginalPoints;
            set {
                if (value != _showOriginalPoints) {
                    IsSurfaceUpToDate = false;
                    _showOriginalPoints = value;
                    NotifyPropertyChanged("ShowOriginalPoints");
                }
            }
        }

        bool _interpolateOn;
        public bool InterpolateOn {
            get { return _interpolateOn; }
            set {
                if (value != _interpolateOn) {
                    IsSurfaceUpToDate = false;
                    _interpolateOn = value;
                    NotifyPropertyChanged("InterpolateOn");
                }
            }
        }

        /// <summary>
        /// The setter writes the inverse into InterpolateOn, so two controls can bind opposite
        /// senses of one stored flag.
        /// </summary>
        public bool NotInterpolateOn { get => !InterpolateOn; set { InterpolateOn = !value; NotifyPropertyChanged("NotInterpolateOn"); } }

        public bool IsSurfaceUpToDate {
            get { return _isSurfaceUpToDate; }
            set {
                if (value != _isSurfaceUpToDate) {
                    _isSurfaceUpToDate = value;
                    NotifyPropertyChanged("IsSurfaceUpToDate");
                    NotifyPropertyChanged("NotIsSurfaceUpToDate");
                }
            }
        }
        public bool NotIsSurfaceUpToDate { get { return !IsSurfaceUpToDate; } }

        /// <summary>
        /// This and the next three properties pass straight through to SimplificationParameters so
        /// the view can bind flat names; each change marks the surface stale.
        /// </summary>
        public bool UseSimplification {
            get { return SimplificationParameters.UseSimplification; }
            set {
                if (value != SimplificationParameters.UseSimplification) {
                    IsSurfaceUpToDate = false;
                    SimplificationParameters.UseSimplification = value;
                    NotifyPropertyChanged("UseSimplification");
                }
            }
        }

        public ePCSimplificationMethod Method {
            get { return SimplificationParameters.Method; }
            set {
                if (value != SimplificationParameters.Method) {
                    IsSurfaceUpToDate = false;
                    SimplificationParameters.Method = value;
                    NotifyPropertyChanged("Method");
                }
            }
        }

        public int RandSamplingNumPointsToKeep {
            get { return SimplificationParameters.RandSamplingNumPointsToKeep; }
            set {
                if (value != SimplificationParameters.RandSamplingNumPointsToKeep) {
                    IsSurfaceUpToDate = false;
                    SimplificationParameters.RandSamplingNumPointsToKeep = value;
                    NotifyPropertyChanged("RandSamplingNumPointsToKeep");
                }
            }
        }

        public double GridSize {
            get { return SimplificationParameters.GridSize; }
            set {
                if (value != SimplificationParameters.GridSize) {
                    IsSurfaceUpToDate = false;
                    SimplificationParameters.GridSize = value;
                    NotifyPropertyChanged("GridSize");
                }
            }
        }

        PointCloudSimplificationParameters _simplificationParameters = new PointCloudSimplificationParameters();
        public PointCloudSimplificationParameters SimplificationParameters {
            get { return _simplificationParameters; }
            set {
                if (value != _simplificationParameters) {
                    IsSurfaceUpToDate = false;
                    _simplificationParameters = value;
                    NotifyPropertyChanged("SimplificationParameters");
                }
            }
        }


        int _pointsAfterSimple;
        public int PointsAfterSimple {
            get => _pointsAfterSimple;
            set {
                if (value != _pointsAfterSimple) {
                    _pointsAfterSimple = value;
                    NotifyPropertyChanged("PointsAfterSimple");
                    // The text form depends on this value, so it is raised as well.
                    NotifyPropertyChanged("PointsAfterSimpleString");
                }
            }
        }

        /// <summary>
        /// While the surface is stale the count reads "NA", so a number is shown only for a preview
        /// that matches the current settings.
        /// </summary>
        public string PointsAfterSimpleString {
            get {
                if (IsSurfaceUpToDate) {
                    return _pointsAfterSimple.ToString();
                } else {
                    return "NA";
                }
            }
        }

        public Units units { get; protected set; }

        public AddSurfaceFromPointsWindow(Window parent, Project proj_, Units projectUnits, List<Geometry.Point3D> points) : base(parent, true) {

            proj = proj_;
            DataContext = this;

            // The field is filled directly, bypassing the DataPoints setter and its notifications.
            _dataPoints = new DelayedObservableCollection<AddSurfaceFromPointsData>();

            foreach (var pt in points) {
                _dataPoints.Add(new AddSurfaceFromPointsData(pt.X, pt.Y, pt.Z));
            }

            // Populate Points in RFApp
            ResetPointsCollection(points);

            units = projectUnits;
            // Each column key maps to its header text with the short length-unit label, an initial
            // width of 0 and a read-only flag of false, so all three coordinates stay editable.
            var columns = new Dictionary<string, Tuple<string, int, bool>> { // display text, initial width, readOnly flag
                { "X", new Tuple<string, int, bool>($"X ({units.length(Units.LabelLength.SHORT)})", 0, false)},
                { "Y", new Tuple<string, int, bool>($"Y ({units.length(Units.LabelLength.SHORT)})", 0, false)},
                { "Z", new Tuple<string, int, bool>($"Z ({units.length(Units.LabelLength.SHORT)})", 0, false)},
        };

            // Replacing the field's initial instance goes through the setter, which sees a
            // different reference and raises its notification.
            SimplificationParameters = new PointCloudSimplificationParameters();
            SimplificationParameters.GridSize = 1.0;
            // Points must already exist from ResetPointsCollection above. The integer division
            // keeps half the points, so 7 points give 3.
            SimplificationParameters.RandSamplingNumPointsToKeep = Points.Count / 2;

            dataGridUserControlViewModel = new AddSurfaceFromPointsDataGridViewModel(columns, _dataPoints, enable: true, units, this);
            // Grid edits raise RefreshPlot, which marks the surface stale through pointsChanged.
            dataGridUserControlViewModel.RefreshPlot += pointsChanged;

            // InitializeComponent comes last, so the bindings find the grid view model and the
            // simplification parameters already built.
            InitializeComponent();
        }

        protected void pointsChanged() {
            IsSurfaceUpToDate = false;
        }

        private void UpdatePreview_Click(object sender, RoutedEventArgs e) {
            // The wait cursor covers only the refresh and validation; the preview delegate runs
            // after it is disposed.
            using (new WaitCursor()) {
                UpdatePoints();
                var valid = CheckSurfaceValidity();
                if (!valid) {
                    Debug.WriteLine("[UpdatePreivew_Click] A point validity check failed, exiting.");
                    return;
                }
            }
            // The flag is set only after UpdatePoints and the validity check. Both rewrite Points
            // and may trigger the CollectionChanged handler that clears this flag.
            IsSurfaceUpToDate = true;

            SurfaceFromPointsArguments args = new SurfaceFromPointsArguments();
            args.extrapolateOn = Extrapolate;
            args.interpolateOn = InterpolateOn;
            args.resolutionType = InterpolationResolution;
            args.interpMethod = InterpolationMethod;
            args.pcSimplificationParameters = SimplificationParameters;

            int size = 0;
            bool result = false;
            try {
                // An exception, or invoking an unassigned delegate, counts as failure. On failure
                // PointsAfterSimple keeps its previous value.
                result = PreviewUpdate(this, args, out size);
            } catch (Exception) {
                result = false;
            }

            if (!result) {
                MessageBox.Show("Failed to construct a surface.");
                return;
            }

            // The setter raises PointsAfterSimpleString only when the count actually changes.
            PointsAfterSimple = size;
        }

        void ResetPointsCollection(List<Geometry.Point3D> pointsList) {
            Points = new DelayedObservableCollectionViewModel<Geometry.Point3D, Point3DViewModel>(
                pointsList,
                viewModelCreator: Point3DViewModel.StandardPoint3DViewModelCreator,
                modelExtractor: Point3DViewModel.StandardPoint3DModelExtractor);

            // Any change to the Points collection marks the surface stale.
            Points.CollectionChanged += (s, e) => { IsSurfaceUpToDate = false; };
        }

        public void UpdatePoints() {
            // Clear runs before DisableHandleCollectionChanged, so only the Adds below happen with
            // change handling turned off. Each grid row becomes a fresh Point3D view model built
            // from its X, Y and Z.
            _points.Clear();
            _points.DisableHandleCollectionChanged();

            foreach (var p in _dataPoints) {
                _points.Add(Point3DViewModel.StandardPoint3DViewModelCreator(new Geometry.Point3D(p.X, p.Y, p.Z)));
            }

            _points.EnableHandleCollectionChanged();
        }

        /// <summary>
        /// Performs the same refresh and validation as the preview; a failure returns without
        /// calling the base handler.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs args) {
            using (new WaitCursor()) {
                UpdatePoints();
                var valid = CheckSurfaceValidity();
                if (!valid) {
                    Debug.WriteLine("[okayButtonHandler] A point validity check failed, exiting.");
                    return;
                }
            }
            base.okayButtonHandler(sender, args);
        }

        private bool CheckSurfaceValidity() {
            // The instance form validates this window's Points and labels any error with
            // "Surface".
            return CheckSurfaceValidity("Surface", Points, Point3DViewModel.StandardPoint3DViewModelCreator);
        }


        public static bool CheckSurfaceValidity(string surface_name, DelayedObservableCollectionViewModel<Geometry.Point3D, Point3DViewModel> pointsViewModel, Func<Geometry.Point3D, Point3DViewModel> pointsViewModelCreator) {
            string err;
            // The error text comes from CheckOnPoints; for this window it reads "Surface must have
            // at least 3 unique points".
            if (!CheckOnPoints(surface_name, pointsViewModel.Select(pvm => pvm.Model3D).ToList(), out IList<Geometry.Point3D> unique_collection, out err)) {
                MessageBox.Show(err);
                return false;
            }
            var uniquePointsCreated = unique_collection.Select(pm => pointsViewModelCreator(pm));
            // On success the view model is emptied and refilled with one fresh view model per
            // unique point, so later steps see the reduced set.
            pointsViewModel.ClearAndAddRange(uniquePointsCreated);

            return true;
        }

        public static bool CheckOnPoints(string surface_name, IList<Geometry.Point3D> pts, out IList<Geometry.Point3D> unique_collection, out string err_msg) {
            // Both outputs are assigned first because out parameters must be set on every path; on
            // failure unique_collection stays null.
            unique_collection = null;
            err_msg = string.Empty;

            List<Geometry.Point3D> unique_list;
            // The minimum of 3 and the error text are the only rule applied in this method; on
            // success, whatever list the helper produces becomes unique_collection.
            if (!Geometer.GetUniquePointsAndCheckMinimum(pts, out unique_list, minimum: 3)) {
                err_msg = surface_name + " must have at least 3 unique points";
                return false;
            }
            unique_collection = unique_list;

            return true;
        }
    }
}
