/*
 * View model for the path a tunnel profile follows. The path can come from a straight extrusion,
 * from numeric point data entered in a spreadsheet dialog, from one open curve imported from a
 * .dwg or .dxf file, or from a curve drawn on a plane. It wraps a PathGeometryModel and passes
 * most properties straight through, but keeps its own working copies of the extrusion length and
 * draw plane orientation apart from the model until a command or the plane-change handler uses
 * them. Each path command builds a candidate path, checks that it is open and not
 * self-intersecting, works out an up vector at its start, and hands it to the parent
 * TunnelGeometryViewModel to extrude or sweep the profile. After a cancel or failure, the code
 * assigns the model's path type back to PathType, which only raises a change notification so
 * bindings re-read the model. Tunnel start and end depths are validated through IDataErrorInfo
 * against the full path length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Tooler.Utils;
using LORRAVIA;
using System.Windows;
using System.Windows.Documents;
using DevExpress.Spreadsheet;
using Microsoft.Win32;
using System.Windows.Automation;
using Alphaleonis.Win32.Filesystem;
using Application = System.Windows.Application;
using Path = System.IO.Path;
using File = System.IO.File;
using System.Windows.Shapes;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using System.Windows.Media.Animation;
using Tooler;
using DevExpress.Xpf.Spreadsheet;
using System.Xml.Linq;
using System.IO;
using CADModelSpace;
using TDModelSpace2D;
using TunnelDesigner;
using Geometer = TunnelDesigner.Geometer;
using DevExpress.Xpf.Grid;
using System.Data.SqlClient;
using DevExpress.Xpf.Editors;
using TDModelSpace3D;
using UnitParsingConverter;
using DevExpress.Xpf.Charts;

namespace TunnelDesigner
{
    /// <summary>
    /// Maintains extrude/sweep properties for respective profile
    /// </summary>
    class PathGeometryViewModel : SequenceViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Name of the change raised when the draw plane definition changes
        /// </summary>
        public const string DrawPlanePropertyChanged = "DrawPlaneOrientationPropertyChanged";

        /// <summary>
        /// Each command below is created on first access to its property and reused afterwards, so
        /// a binding gets the same instance every time.
        /// </summary>
        private RelayCommand _ExtrudeCmd;
        private RelayCommandGestureKey _ExtrudeLengthCmd;
        private RelayCommand _DataPathOptionCmd;
        private RelayCommand _DrawPathOptionCmd;
        private RelayCommand _SweepDataPathCmd;
        private RelayCommand _SweepImportPathCmd;
        private RelayCommand _DrawPathCmd;
        private RelayCommand _ReversePathCmd;
        private RelayCommandGestureKey _TunnelStartDepthCmd;
        private RelayCommandGestureKey _TunnelEndDepthCmd;
        /// <summary>
        /// Model holding the path state; most properties below read from it or write straight
        /// through to it.
        /// </summary>
        private PathGeometryModel _PathModel;
        /// <summary>
        /// Working copy of the model's draw plane orientation, cloned in the constructor so it can
        /// change without touching the model until DrawPlaneOrientationPropertyChanged applies it.
        /// </summary>
        private PlaneOrientation _DrawPlaneOrientation;
        /// <summary>
        /// Pending extrusion length entered by the user; it is compared with the model's
        /// ExtrudeParameters.Depth to decide whether ExtrudeLengthCmd can run.
        /// </summary>
        private double _ExtrudeLength;
        /// <summary>
        /// True while a planar path is being drawn; OnDrawPath sets it and the draw completion,
        /// cancel and delete handlers clear it.
        /// </summary>
        private bool _DrawMode;

        #region CTOR        
        /// <summary>
        /// Defines Path Geometry
        /// </summary>
        public PathGeometryViewModel(PathGeometryModel s, object parentVM) : base(s, parentVM)
        {
            _PathModel = s;
            // Cloning gives the view model a separate orientation object, which IsDifferent later
            // compares with the model's own.
            _DrawPlaneOrientation = s.SweepDrawParameters.DrawPlaneOrientation.Clone() as PlaneOrientation;
            // InitializeWithModel runs before Initialize, and Initialize relies on the clone from
            // the previous line because it writes that clone's normal vector and subscribes to it.
            InitializeWithModel();
            Initialize();
        }

        /// <summary>
        /// Initializes UI with model properties
        /// </summary>
        public void InitializeWithModel()
        {
            // Seeding the working length from the model keeps ExtrudeLengthCmd disabled until the
            // user enters a different value.
            _ExtrudeLength = _PathModel.ExtrudeParameters.Depth;
        }
        /// <summary>
        /// Gets string representation of length units. Used when setting tunnel paraemters.
        /// </summary>
        public string LengthUnitText
        {
            get
            {
                // Walks two levels up the view model chain and returns "n/a" unless the parent is
                // a TunnelGeometryViewModel whose own parent is a TunnelViewModel.
                return ParentViewModel is TunnelGeometryViewModel ? (ParentViewModel as TunnelGeometryViewModel)
                    .ParentViewModel is TunnelViewModel ? ((ParentViewModel as TunnelGeometryViewModel).ParentViewModel as TunnelViewModel).LengthUnitText : "n/a" : "n/a";
            }
        }
        /// <summary>
        /// Gets full path 
        /// </summary>
        public ICurve FullPath { get { return _PathModel.FullPath; } }
        /// <summary>
        /// Gets sub-sectioned path to build tunnel
        /// </summary>
        public ICurve Path { get { return _PathModel.Path; } }
        /// <summary>
        /// Gets full data path intersected with path if any or original data path
        /// </summary>
        public IList<Point3D> PathOriginalPts { get { return _PathModel.PathOriginalPts; } }
        /// <summary>
        /// Gets or sets path type
        /// </summary>
        public TunnelPathType PathType
        {
            get { return _PathModel.PathType; }
            set
            {
                // The assigned value is not stored, because the model keeps the path type and this
                // only raises a notification. Assigning _PathModel.PathType back to this property
                // is how the handlers below make bound controls re-read the model's type.
                RaisePropertyChanged(nameof(PathType), -1, -1, AuxChangeRaiserValues(this));
            }
        }
        /// <summary>
        /// Gets or sets path smoothign type
        /// </summary>
        public PathSmoothingType PathSmoothType
        {
            get { return _PathModel.PathSmoothType; }
            set
            {
                // As with PathType, the value is not stored and only a notification is raised.
                RaisePropertyChanged(nameof(PathSmoothType), -1, -1, AuxChangeRaiserValues(this));
            }
        }
        /// <summary>
        /// Gets extrude parameters
        /// </summary>
        public ExtrudePathParameters ExtrudeParameters { get { return _PathModel.ExtrudeParameters; } }

        /// <summary>
        /// Gets file data parameters
        /// </summary>
        public DataPathParameters SweepDataParameters { get { return _PathModel.SweepDataParameters; } }

        /// <summary>
        /// Gets draw parameters
        /// </summary>
        public DrawPathParameters SweepDrawParameters { get { return _PathModel.SweepDrawParameters; } }
        /// <summary>
        /// Sets draw plane orientation 
        /// </summary>
        public PlaneOrientation DrawPlaneOrientation
        {
            get { return _DrawPlaneOrientation; }
            set
            {
                // Reference comparison, so assigning a different object with equal content still
                // raises the notification.
                if (!ReferenceEquals(_DrawPlaneOrientation, value))
                {
                    _DrawPlaneOrientation = value;
                    RaisePropertyChanged(nameof(DrawPlaneOrientation));
                }
            }
        }
        /// <summary>
        /// Gets or sets current extrusion length
        /// </summary>
        public double ExtrudeLength
        {
            get { return _ExtrudeLength; }
            set
            {
                // Exact double comparison; any change notifies, but the length takes effect only
                // when ExtrudeLengthCmd runs.
                if (value != _ExtrudeLength)
                {
                    _ExtrudeLength = value;
                    RaisePropertyChanged(nameof(ExtrudeLength), -1, -1, AuxChangeRaiserValues(this));
                }
            }
        }
        /// <summary>
        /// Sets whether path subsection used to extrude
        /// </summary>
        public bool IsPartialPath
        {
            get { return _PathModel.IsPartialPath; }
            set
            {
                if (value != _PathModel.IsPartialPath)
                {
                    // Writes through to the model, and the notification is raised only when the
                    // value actually changed.
                    _PathModel.IsPartialPath = value;
                    RaisePropertyChanged(nameof(IsPartialPath), -1, -1, AuxChangeRaiserValues(this));
                }
            }
        }
        /// <summary>
        /// Gets or sets tunnel start depth
        /// </summary>
        public double TunnelStartDepth
        {
            get { return _PathModel.TunnelStartDepth; }
            set
            {
                // Stores the value in the model without a range check; the indexer below reports
                // out-of-range depths, so invalid values are still kept.
                if (value != _PathModel.TunnelStartDepth)
                {
                    _PathModel.TunnelStartDepth = value;
                    RaisePropertyChanged(nameof(TunnelStartDepth), -1, -1, AuxChangeRaiserValues(this));
                }
            }
        }
        /// <summary>
        /// Gets or sets tunnel end depth
        /// </summary>
        public double TunnelEndDepth
        {
            get { return _PathModel.TunnelEndDepth; }
            set
            {
                if (value != _PathModel.TunnelEndDepth)
                {
                    _PathModel.TunnelEndDepth = value;
                    RaisePropertyChanged(nameof(TunnelEndDepth), -1, -1, AuxChangeRaiserValues(this));
                }
            }
        }

        /// <summary>
        /// Object-level IDataErrorInfo error; it is always empty, so only per-property messages
        /// from the indexer are shown.
        /// </summary>
        public string Error { get { return ""; } }

        /// <summary>
        /// Validation
        /// </summary>
        public string this[string property]
        {
            get
            {
                string result = null;
                // Without a sub-sectioned path there is nothing to check, so every property
                // reports no error (null).
                if (Path == null)
                {
                    return result;
                }
                // Both limits use the full path length, not the length of the sub-sectioned Path.
                var pathLength = FullPath.Length();
                switch (property)
                {
                    case nameof(TunnelStartDepth):
                        {
                            // Start depth must lie in [0, min(end depth, full length)]. Example:
                            // with length 100, end 80 and start 90, maxEndDepth is 80 and the
                            // message is "Depth must be within [0, 80]". A start equal to the end
                            // depth passes this check.
                            var maxEndDepth = Math.Min(TunnelEndDepth, pathLength);
                            if (TunnelStartDepth < 0 || maxEndDepth < TunnelStartDepth)
                            {
                                result = $"Depth must be within [0, {maxEndDepth}]";
                            }
                            break;
                        }
                    case nameof(TunnelEndDepth):
                        {
                            // End depth must be greater than max(start, 0) and at most the full
                            // length. Example: with length 100, start 10 and end 120, the message
                            // shows [10,100]. An end of 10 also fails, because equality with the
                            // start is rejected here, unlike in the start check.
                            var minStartDepth = Math.Max(TunnelStartDepth, 0);

                            if ((pathLength < TunnelEndDepth) || (TunnelEndDepth <= minStartDepth))
                            {
                                result = $@"Depth must be within [{Math.Max(TunnelStartDepth, 0)},{pathLength}]";
                            }
                            break;
                        }
                }
                return result;
            }
        }


        #endregion


        #region Functions

        /// <summary>
        /// Reapplies the sequence of events.
        /// </summary>
        public override bool ReApply(object args)
        {
            string messages;
            // Messages from the model are discarded; only the success flag is returned.
            return _PathModel.ReApply(args, out messages);
        }

        /// <summary>
        /// Infuses intermediate points into the defined Full Path. The full path may need additional interpreted equally spaced points if it is a best-fit smoothed path calculated using interpolating cubic PointCurve(s). 
        /// </summary>
        public bool InfusePoints()
        {
            return _PathModel.InfusePoints();
        }

        public override void Clear()
        {
            // Clears the model's path, then raises a notification named after this method so
            // listeners can refresh.
            _PathModel.Clear();
            RaisePropertyChanged(nameof(Clear), -1, -1, AuxChangeRaiserValues(this));
        }
        /// <summary>
        /// Triggers when PathGeometry changes in TunnelVM
        /// </summary>
        public void OnPathGeometryChanged(TDModelSpace2D.PathChangedEventArgs args)
        {
            // DONE and EDIT both commit the drawn path, DELETE_ALL clears it, and every other
            // action is handled as a cancel.
            if (args.Action == TDModelSpace2D.MSAction.DONE || args.Action == TDModelSpace2D.MSAction.EDIT)
            {
                OnDrawPathDone(args);
            }
            else if (args.Action == TDModelSpace2D.MSAction.DELETE_ALL)
            {
                OnDrawPathDelete(args);
            }
            else
            {
                OnDrawPathCancel(args);
            }
        }
        /// <summary>
        /// Yields all dimensions of tunnel profile
        /// </summary>
        public Dictionary<string, double> Dimensions
        {
            get
            {
                Dictionary<string, double> dimensions = new Dictionary<string, double>();
                // An empty dictionary means there is no path; otherwise it holds one entry,
                // "Length", measured on the sub-sectioned Path rather than FullPath.
                if (Path == null)
                {
                    return dimensions;
                }

                dimensions.Add("Length", Path.Length());
                return dimensions;
            }
        }

        /// <summary>
        /// Sets up the draw plane orientation and icons
        /// </summary>
        private void Initialize()
        {
            // The model's cartesian vector is copied component by component into a new Vector3D,
            // so the working orientation does not share that vector instance with the model.
            Vector3D cartesian = _PathModel.SweepDrawParameters.DrawPlaneOrientation.CartesianVector;
            _DrawPlaneOrientation.NormalVector = new Vector3D(cartesian.X, cartesian.Y, cartesian.Z);
            // The subscription is on the cloned orientation, so property changes on it reach the
            // handler below.
            _DrawPlaneOrientation.PropertyChanged += DrawPlaneOrientationPropertyChanged;
            DataPointsSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Draw", "draw-data-points.svg");
        }

        /// <summary>
        /// Applies a changed draw plane definition to a drawn path
        /// </summary>
        private void DrawPlaneOrientationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All three conditions must hold: the change is a plane-definition change, the working
            // orientation differs from the model's, and the current path is a planar drawn path.
            // For extruded or data paths, an edited orientation stays local to the view model.
            if (e.PropertyName.Contains("PlaneDefinitionChanged") && _PathModel.SweepDrawParameters.DrawPlaneOrientation.IsDifferent(_DrawPlaneOrientation) && _PathModel.PathType == TunnelPathType.PLANAR_DRAW)
            {
                // The plane is computed from the working orientation and stored with it in the
                // model's draw parameters before any notification goes out, so listeners reading
                // the model see the new plane.
                Plane drawPlane = _PathModel.GetDrawPathPlane(_DrawPlaneOrientation);
                _PathModel.SweepDrawParameters.SetDrawPlane(drawPlane, _DrawPlaneOrientation);
                // The custom DrawPlanePropertyChanged name is raised first, then
                // DrawPlaneOrientation for bindings.
                RaisePropertyChanged(DrawPlanePropertyChanged, -1, -1, AuxChangeRaiserValues(this));
                RaisePropertyChanged(nameof(DrawPlaneOrientation));
            }
        }

        /// <summary>
        /// Extrudes the tunnel
        /// </summary>
        public RelayCommand ExtrudeCmd
        {
            get
            {
                if (_ExtrudeCmd == null)
                {
                    _ExtrudeCmd = new RelayCommand(p => OnExtrudeTunnel(p), p => CanExtrudeTunnel(p));
                }
                return _ExtrudeCmd;
            }
        }

        /// <summary>
        /// Requires a TunnelGeometryViewModel parent, a TunnelDesignerTool parameter that is not in
        /// DRAW mode, and a profile that can construct a tunnel and has both bounding box corners.
        /// </summary>
        private bool CanExtrudeTunnel(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel && geometryVM.Profile.BoxMin != null && geometryVM.Profile.BoxMax != null;
        }

        private void OnExtrudeTunnel(object parameter)
        {
            // Does no geometry work itself; it only raises a notification named after the command
            // for listeners to act on.
            RaisePropertyChanged(nameof(ExtrudeCmd), -1, -1, AuxChangeRaiserValues(this));
        }

        /// <summary>
        /// Applies the current extrusion length
        /// </summary>
        public RelayCommandGestureKey ExtrudeLengthCmd
        {
            get
            {
                if (_ExtrudeLengthCmd == null)
                {
                    _ExtrudeLengthCmd = new RelayCommandGestureKey(p => OnExtrudeLength(p), p => CanExtrudeLength(p));
                }
                // The gesture key is set to Return on every access, not only when the command is
                // created.
                _ExtrudeLengthCmd.GestureKey = Key.Return;
                return _ExtrudeLengthCmd;
            }
        }

        private bool CanExtrudeLength(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            // The final condition keeps the command disabled until the working length differs from
            // the model's depth, so pressing Return on an unchanged value does nothing.
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel && geometryVM.Profile.BoxMin != null && geometryVM.Profile.BoxMax != null && _ExtrudeLength != _PathModel.ExtrudeParameters.Depth;
        }

        private void OnExtrudeLength(object parameter)
        {
            // The parameter is never used, which is why OnReversePath can call this method with
            // null.
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            double start = 0;
            double end = ExtrudeLength;
            Vector3D extrudeDirection, upVector;
            // The direction and up vector come from the profile's custom orientation and outer
            // curve; the sign of the length then decides which way along that direction the
            // profile goes.
            Aux.GetInitialExtrusionDirection(geometryVM.Profile.CustomOrientation, geometryVM.Profile.OuterCurve as Entity, out extrudeDirection, out upVector);
            // Any non-zero length, negative included, extrudes from 0 to that length: 50 extrudes
            // forward, and -50 extrudes the same distance the opposite way. A length of exactly 0
            // clears the path instead, through the same handler as a delete.
            if (Math.Abs(end) > 0)
            {
                geometryVM.ExtrudedProfile(extrudeDirection, start, end, upVector);
                return;
            }
            OnDrawPathDelete(new TDModelSpace2D.PathChangedEventArgs());
        }

        /// <summary>
        /// Selects the data path option
        /// </summary>
        public RelayCommand DataPathOptionCmd
        {
            get
            {
                if (_DataPathOptionCmd == null)
                {
                    _DataPathOptionCmd = new RelayCommand(p => OnDataPathOption(p), p => CanDataPathOption(p));
                }
                return _DataPathOptionCmd;
            }
        }

        private bool CanDataPathOption(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            // Unlike the extrude checks, the data path option does not require the profile's
            // bounding box.
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel;
        }

        private void OnDataPathOption(object parameter)
        {
            // Raises a notification named after the command; the option switch itself is left to
            // listeners.
            RaisePropertyChanged(nameof(DataPathOptionCmd), -1, -1, AuxChangeRaiserValues(this));
        }

        /// <summary>
        /// Selects the draw path option
        /// </summary>
        public RelayCommand DrawPathOptionCmd
        {
            get
            {
                if (_DrawPathOptionCmd == null)
                {
                    _DrawPathOptionCmd = new RelayCommand(p => OnDrawPathOption(p), p => CanDrawPathOption(p));
                }
                return _DrawPathOptionCmd;
            }
        }

        /// <summary>
        /// Does not look at the parameter or the tool mode, so this option stays available even
        /// while drawing.
        /// </summary>
        private bool CanDrawPathOption(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            return geometryVM.Profile.CanConstructTunnel;
        }

        private void OnDrawPathOption(object parameter)
        {
            // Raises a notification named after the command, like the other option commands.
            RaisePropertyChanged(nameof(DrawPathOptionCmd), -1, -1, AuxChangeRaiserValues(this));
        }

        /// <summary>
        /// Sweeps the profile along a path defined by data points
        /// </summary>
        public RelayCommand SweepDataPathCmd
        {
            get
            {
                if (_SweepDataPathCmd == null)
                {
                    _SweepDataPathCmd = new RelayCommand(p => OnSweepDataPath(p), p => CanSweepDataPath(p));
                }
                return _SweepDataPathCmd;
            }
        }

        private bool CanSweepDataPath(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            // Same checks as the data path option, without the bounding box requirement.
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel;
        }

        private void OnSweepDataPath(object parameter)
        {
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            // The default data file sits in the staged project's directory and is named after
            // DesignID plus the data sheet's default extension.
            string projectDirectory = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName((TunnelVM.TunnelM.CADStagedProject as Project)?.Location);
            string defaultFileName = projectDirectory + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar + DesignID + "." + DataSheetWindow.GetDefaultFileExtension();
            // When no data file has been recorded yet, an existing default file is deleted so the
            // sheet opens without data from an earlier session.
            if (string.IsNullOrEmpty(SweepDataParameters.FilePath) && Alphaleonis.Win32.Filesystem.File.Exists(defaultFileName))
            {
                Alphaleonis.Win32.Filesystem.File.Delete(defaultFileName);
            }
            // The recorded file path is used only when it is set and still exists; otherwise the
            // default name is used.
            string pathFileName = string.IsNullOrEmpty(SweepDataParameters.FilePath) || !Alphaleonis.Win32.Filesystem.File.Exists(SweepDataParameters.FilePath) ? defaultFileName : SweepDataParameters.FilePath;
            var dataSheet = new DataSheetWindow(tool, "Tunnel Path", pathFileName);
            // The sheet accepts only numeric cells and rectangular selections.
            dataSheet.ValidCellConditions.Add(new DataSheetWindow.ValidCellCondition(DataSheetWindow.IsCellNumeric));
            dataSheet.ValidDataConditions.Add(new DataSheetWindow.ValidDataCondition(DataSheetWindow.IsDataRectangular));
            // All validation and the sweep happen in the Closing handler, which runs while the
            // dialog is closing and before ShowDialog returns.
            dataSheet.Closing += (sndr, args) =>
            {
                var sheet = sndr as DataSheetWindow;
                // Only an accepted dialog with designated data goes on; a cancel falls through to
                // the path type reset at the end of the handler.
                if (sheet.DialogResult.GetValueOrDefault() && sheet.DesignatedData.Any())
                {
                    var data = sheet.DesignatedDataAsRectangularNumeric();
                    if (!data.Any())
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show("Ill-defined path; no data selected.", "Path Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                        PathType = _PathModel.PathType;
                        return;
                    }
                    var pts = new List<Point3D>(data.Count());
                    // Rows with two values become points with z = 0, rows with three values keep
                    // their z, and rows of any other width are skipped without a message. Example:
                    // rows (0,0), (10,0,5) and (1,2,3,4) give the points (0,0,0) and (10,0,5).
                    foreach (IList<double> row in data)
                    {
                        int count = row.Count();
                        if (count == 2)
                        {
                            pts.Add(new Point3D(row[0], row[1], 0));
                        }
                        else if (count == 3)
                        {
                            pts.Add(new Point3D(row[0], row[1], row[2]));
                        }
                    }
                    // Skipped rows can leave fewer than two points even when data was selected, so
                    // the count is checked after conversion.
                    if (pts.Count < 2)
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show("Ill-defined path; need at least 2 pts.", "Path Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                        PathType = _PathModel.PathType;
                        return;
                    }
                    // The tolerance comes from the points themselves and is used both for
                    // smoothing and for the sweep below.
                    double tolerance = Geometer.getTolerance(pts);
                    PathSmoothingType smoothType = default(PathSmoothingType);
                    // The model chooses the smoothing type and returns it through smoothType,
                    // which is passed on with the path.
                    ICurve path = _PathModel.GetBestFitSmoothedPath(pts, tolerance, out smoothType);
                    if (!IsPathGeometryOK(path))
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show("There are degeneracies in the defined path. Please check for self-intersections, overlapping sections, loops etc ...", "Path Problem", MessageBoxButton.OK, MessageBoxImage.Error);
                        PathType = _PathModel.PathType;
                        return;
                    }
                    Vector3D up = GetPathStartPointUp(path);
                    // The sweep receives the data file name and the COORD data type; OnReversePath
                    // uses the data type to choose the tolerance again.
                    geometryVM.SweepProfileDataPath(path, pts, up, smoothType, tolerance, pathFileName, PathDataType.COORD);
                    return;
                }
                PathType = _PathModel.PathType;
            };
            dataSheet.ShowDialog();
        }

        /// <summary>
        /// Gets the up direction at the start point of the path
        /// </summary>
        private Vector3D GetPathStartPointUp(ICurve path)
        {
            // Returns a unit vector perpendicular to the start tangent, pointing as close to world
            // +Z as the tangent allows.
            Vector3D zAxis = Vector3D.AxisZ;
            Vector3D up = Vector3D.AxisZ;
            // A plane through the start point with the start tangent as its normal, that is, the
            // cross-section plane at the start of the path.
            Plane startPlane = new Plane(path.StartPoint, path.StartTangent);
            // A vertical start tangent leaves Z with no projection onto that plane, so world Y is
            // used instead.
            if (Vector3D.AreParallel(startPlane.AxisZ, zAxis))
            {
                up = Vector3D.AxisY;
            }
            else
            {
                // Projects a point one unit above the start onto the plane; the vector from the
                // start to that projection is Z with its tangent component removed. Example: a
                // tangent along +X gives (0,0,1), and a tangent (1,0,1)/√2 gives (-0.5,0,0.5),
                // normalized to about (-0.707,0,0.707).
                Point3D abovePoint = path.StartPoint + zAxis;
                Point2D projected = startPlane.Project(abovePoint);
                Point3D onPlane = startPlane.PointAt(projected);
                up = new Vector3D(path.StartPoint, onPlane);
                up.Normalize();
            }
            return up;
        }

        /// <summary>
        /// Sweeps the profile along a path imported from a drawing file
        /// </summary>
        public RelayCommand SweepImportPathCmd
        {
            get
            {
                if (_SweepImportPathCmd == null)
                {
                    _SweepImportPathCmd = new RelayCommand(p => OnSweepImportPath(p), p => CanSweepImportPath(p));
                }
                return _SweepImportPathCmd;
            }
        }

        private bool CanSweepImportPath(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel;
        }

        private void OnSweepImportPath(object parameter)
        {
            try
            {
                // Owner window for the dialog, or null when the parameter is not a Window.
                var owner = parameter as Window;
                var geometryVM = ParentViewModel as TunnelGeometryViewModel;
                var dialog = new OpenFileDialog();
                // The first filter entry accepts both .dwg and .dxf files.
                dialog.Filter = "All compatible file types (*.*)|*.dwg;*.dxf|CAD drawings (*.dwg)|*.dwg|Drawing Exchange Format (*.dxf)|*.dxf";
                dialog.Multiselect = false;
                dialog.AddExtension = true;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                if (dialog.ShowDialog(owner).GetValueOrDefault())
                {
                    // Multiselect is off, but the file count and file type are still checked
                    // before reading.
                    if (dialog.FileNames.Count() == 1 && dialog.FileNames.All(Misc.IsAutoDeskFile))
                    {
                        string fileName = dialog.FileNames.First();
                        var reader = new ReadAutodesk(fileName, null, false, default(ReadAutodesk.hatchImportType));
                        reader.DoWork();
                        Entity[] entities = reader.Entities;
                        // Only a single candidate curve is accepted; zero or several candidates
                        // show a message and fall through to the path type reset at the end.
                        IList<ICurve> possiblePaths = TDModelSpace2D.AuxIO.GetPossiblePathCurve(entities);
                        if (!possiblePaths.Any())
                        {
                            DevExpress.Xpf.Core.DXMessageBox.Show("There doesn't appear to be a single open contour to import", "No Path to import.", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else if (possiblePaths.Count() > 1)
                        {
                            DevExpress.Xpf.Core.DXMessageBox.Show("There appears to be more than one possible path in the file. Only one path is expected", "Can not determine path to import.", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            ICurve importedCurve = possiblePaths.First();
                            Aux.RegenCurve(importedCurve as Entity);
                            var pts = new List<Point3D>((importedCurve as Entity).Vertices.Count());
                            // Vertices are cloned so the point list does not share point objects
                            // with the imported entity.
                            foreach (Point3D pt in (importedCurve as Entity).Vertices)
                            {
                                pts.Add(pt.Clone() as Point3D);
                            }
                            // Smoothing uses a tolerance derived from the imported curve, while
                            // the sweep below uses the model's brep tolerance; OnReversePath
                            // chooses the brep tolerance again for ODAFILETYPE paths.
                            double tolerance = Geometer.getTolerance(importedCurve);
                            PathSmoothingType smoothType = default(PathSmoothingType);
                            ICurve path = _PathModel.GetBestFitSmoothedPath(pts, tolerance, out smoothType);
                            if (!IsPathGeometryOK(path))
                            {
                                DevExpress.Xpf.Core.DXMessageBox.Show("There are degeneracies in the defined path. Please check for self-intersections, overlapping sections, loops etc ...", "Path Problem", MessageBoxButton.OK, MessageBoxImage.Error);
                                PathType = _PathModel.PathType;
                                return;
                            }
                            Vector3D up = GetPathStartPointUp(path);
                            double brepTolerance = Aux.GetBrepTolerance(geometryVM?.TunnelVM?.TunnelM);
                            geometryVM.SweepProfileDataPath(path, pts, up, smoothType, brepTolerance, fileName, PathDataType.ODAFILETYPE);
                            // A successful import returns here and skips the reset at the end,
                            // which every other outcome either reaches or performs itself.
                            return;
                        }
                    }
                    else
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show("Currently, only .dwg, .dxf files may be imported.", "File type not supported", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from reading, detection or sweeping ends in this single warning,
                // followed by the path type reset below.
                DevExpress.Xpf.Core.DXMessageBox.Show("Could not determine path to import.", "Path not imported", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            PathType = _PathModel.PathType;
        }

        /// <summary>
        /// Starts drawing a path
        /// </summary>
        public RelayCommand DrawPathCmd
        {
            get
            {
                if (_DrawPathCmd == null)
                {
                    _DrawPathCmd = new RelayCommand(p => OnDrawPath(p), p => CanDrawPath(p));
                }
                return _DrawPathCmd;
            }
        }

        private bool CanDrawPath(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel && geometryVM.Profile.BoxMin != null && geometryVM.Profile.BoxMax != null;
        }

        private void OnDrawPath(object parameter)
        {
            // Enters drawing. The PathType setter only raises a notification and does not change
            // the model's type here, and the drawn result arrives later through
            // OnPathGeometryChanged.
            PathType = TunnelPathType.PLANAR_DRAW;
            DrawMode = true;
        }

        private void OnDrawPathDone(TDModelSpace2D.PathChangedEventArgs args)
        {
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            // Only curves on the PATH layer count; the layer name comes from the enum's
            // description.
            string layerName = EnumExtension.GetDescription(TDModelSpace2D.LayerType.PATH);
            // Draw mode ends with no sweep unless at least one PATH-layer curve has more than one
            // vertex.
            if (args.Items == null || !args.Items.Any(e => e.LayerName == layerName && e is ICurve && e.Vertices.Count() > 1))
            {
                DrawMode = false;
                PathType = _PathModel.PathType;
                return;
            }
            var pathEntities = args.Items.Where(e => e.LayerName == layerName && e is ICurve);
            // Selected curves take precedence; if none is selected, every PATH-layer curve is
            // used.
            List<ICurve> curves = pathEntities.Any(c => c.Selected)
                ? pathEntities.Where(c => c.Selected).Cast<ICurve>().ToList()
                : pathEntities.Cast<ICurve>().ToList();
            if (!curves.Any())
            {
                DrawMode = false;
                PathType = _PathModel.PathType;
                return;
            }
            ICurve path = curves.First();
            if (curves.Count() > 1)
            {
                // Several curves are joined into one composite, sorted and oriented end to end
                // with a tolerance of one thousandth of the estimated shortest edge. For example,
                // an estimate of 2.0 gives 0.002.
                double sortTolerance = AuxICurve.MinEdgeLengthEstimate(curves) / 1000;
                var composite = new CompositeCurve(curves);
                composite.SortAndOrient(sortTolerance);
                path = composite;
            }
            if (!IsPathGeometryOK(path))
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("There are degeneracies in the defined path. Please check for self-intersections, overlapping sections, loops etc ...", "Path Problem", MessageBoxButton.OK, MessageBoxImage.Error);
                DrawMode = false;
                PathType = _PathModel.PathType;
                return;
            }
            if (path != null)
            {
                Aux.RegenCurve(path as Entity);
                var pts = new List<Point3D>((path as Entity).Vertices.Count());
                foreach (Point3D pt in (path as Entity).Vertices)
                {
                    pts.Add(pt.Clone() as Point3D);
                }
                // Uses the working orientation, so a plane edited before drawing applies to this
                // path.
                Plane drawPlane = _PathModel.GetDrawPathPlane(_DrawPlaneOrientation);
                double tolerance = Geometer.getTolerance(path);
                PathSmoothingType smoothType = default(PathSmoothingType);
                // Unlike the data and import paths, the drawn path is smoothed within the draw
                // plane, and the up vector and sweep use the smoothed curve rather than the drawn
                // one.
                ICurve smoothedPath = _PathModel.GetSmoothedPlanarPath(drawPlane, pts, tolerance, out smoothType);
                Vector3D up = GetPathStartPointUp(smoothedPath);
                double brepTolerance = Aux.GetBrepTolerance(TunnelVM?.TunnelM);
                geometryVM.SweepProfileDrawPath(drawPlane, _DrawPlaneOrientation, smoothedPath, pts, up, smoothType, brepTolerance);
                // On success draw mode ends, but no path type reset is raised here.
                DrawMode = false;
                return;
            }
            PathType = _PathModel.PathType;
        }

        private void OnDrawPathCancel(TDModelSpace2D.PathChangedEventArgs args)
        {
            // Leaves draw mode and re-raises the model's path type without changing the model.
            DrawMode = false;
            PathType = _PathModel.PathType;
        }

        private void OnDrawPathDelete(TDModelSpace2D.PathChangedEventArgs args)
        {
            // Clear runs first, so the reset notification reports the path type the model holds
            // after clearing.
            Clear();
            DrawMode = false;
            PathType = _PathModel.PathType;
        }

        /// <summary>
        /// Checks that the path is open and not self-intersecting
        /// </summary>
        private bool IsPathGeometryOK(ICurve path)
        {
            // A path passes only when it is open and not self-intersecting.
            bool selfIntersecting = AuxICurve.IsSelfIntersectingICurve(path);
            bool closed = path.IsClosed;
            return !selfIntersecting && !closed;
        }

        /// <summary>
        /// Reverses the path direction
        /// </summary>
        public RelayCommand ReversePathCmd
        {
            get
            {
                if (_ReversePathCmd == null)
                {
                    _ReversePathCmd = new RelayCommand(p => OnReversePath(p), p => CanReversePath(p));
                }
                return _ReversePathCmd;
            }
        }

        private bool CanReversePath(object parameter)
        {
            if (!(ParentViewModel is TunnelGeometryViewModel))
            {
                return false;
            }
            if (!(parameter is TunnelDesignerTool))
            {
                return false;
            }
            var tool = parameter as TunnelDesignerTool;
            var geometryVM = ParentViewModel as TunnelGeometryViewModel;
            // Besides the extrude checks, a path must already exist, so the path type must not be
            // NONE.
            return tool.Mode != ActionMode.DRAW && geometryVM.Profile.CanConstructTunnel && geometryVM.Profile.BoxMin != null && geometryVM.Profile.BoxMax != null && PathType != TunnelPathType.NONE;
        }

        private void OnReversePath(object parameter)
        {
            if (PathType == TunnelPathType.NONE)
            {
                return;
            }
            if (PathType == TunnelPathType.EXTRUDE)
            {
                // Negating the working length and applying it again extrudes the same distance the
                // other way, for example 50 becomes -50. The field is set directly, so no
                // ExtrudeLength notification is raised.
                _ExtrudeLength = -_ExtrudeLength;
                OnExtrudeLength(null);
                return;
            }
            if (PathType == TunnelPathType.DATA)
            {
                // Reverses the model's full path curve and its original points, then sweeps again
                // with the model's existing up vector, smoothing type, file path and data type.
                ICurve fullPath = _PathModel.FullPath;
                IList<Point3D> originalPts = _PathModel.PathOriginalPts;
                fullPath.Reverse();
                // Enumerable.Reverse followed by ToList builds a new reversed list instead of
                // reordering the model's list.
                originalPts = originalPts.Reverse().ToList();
                Vector3D up = _PathModel.Up;
                PathSmoothingType smoothType = _PathModel.PathSmoothType;
                string filePath = _PathModel.SweepDataParameters.FilePath;
                PathDataType dataType = _PathModel.SweepDataParameters.DataType;
                // Chooses the tolerance the same way as when the path was created: the brep
                // tolerance for imported files and a point-derived tolerance for coordinate data.
                double tolerance = dataType == PathDataType.ODAFILETYPE ? Aux.GetBrepTolerance(TunnelVM?.TunnelM) : Geometer.getTolerance(originalPts);
                var geometryVM = ParentViewModel as TunnelGeometryViewModel;
                geometryVM.SweepProfileDataPath(fullPath, originalPts, up, smoothType, tolerance, filePath, dataType);
                return;
            }
            if (PathType == TunnelPathType.PLANAR_DRAW)
            {
                // Drawn paths reuse the draw plane and orientation stored in the model, not the
                // working copy.
                Plane drawPlane = _PathModel.SweepDrawParameters.DrawPlane;
                PlaneOrientation drawPlaneOrientation = _PathModel.SweepDrawParameters.DrawPlaneOrientation;
                ICurve fullPath = _PathModel.FullPath;
                IList<Point3D> originalPts = _PathModel.PathOriginalPts;
                fullPath.Reverse();
                originalPts = originalPts.Reverse().ToList();
                Vector3D up = _PathModel.Up;
                PathSmoothingType smoothType = _PathModel.PathSmoothType;
                double tolerance = Aux.GetBrepTolerance(TunnelVM?.TunnelM);
                var geometryVM = ParentViewModel as TunnelGeometryViewModel;
                geometryVM.SweepProfileDrawPath(drawPlane, drawPlaneOrientation, fullPath, originalPts, up, smoothType, tolerance);
            }
        }

        /// <summary>
        /// Gets whether a path is being drawn
        /// </summary>
        public bool DrawMode
        {
            get { return _DrawMode; }
            // The setter is private, so only this class's draw handlers switch drawing on or off.
            private set
            {
                if (_DrawMode != value)
                {
                    _DrawMode = value;
                    RaisePropertyChanged(nameof(DrawMode), -1, -1, AuxChangeRaiserValues(this));
                }
            }
        }

        /// <summary>
        /// Applies the tunnel start depth
        /// </summary>
        public RelayCommandGestureKey TunnelStartDepthCmd
        {
            get
            {
                if (_TunnelStartDepthCmd == null)
                {
                    _TunnelStartDepthCmd = new RelayCommandGestureKey(p => OnTunnelStartDepthOptions(p), p => CanTunnelDepthOptions(p));
                }
                // As with ExtrudeLengthCmd, Return is set as the gesture key on every access.
                _TunnelStartDepthCmd.GestureKey = Key.Return;
                return _TunnelStartDepthCmd;
            }
        }

        private bool CanTunnelDepthOptions(object parameter)
        {
            // CanExecute only needs a non-null parameter; the SpinEdit type check happens on
            // execution.
            return parameter != null;
        }

        private void OnTunnelStartDepthOptions(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            // The SpinEdit value is a decimal. It is converted to double and assigned through the
            // property, which stores it in the model and notifies, and the indexer then reports
            // whether it is in range.
            decimal value = (parameter as SpinEdit).Value;
            TunnelStartDepth = Convert.ToDouble(value);
        }

        /// <summary>
        /// Applies the tunnel end depth
        /// </summary>
        public RelayCommandGestureKey TunnelEndDepthCmd
        {
            get
            {
                if (_TunnelEndDepthCmd == null)
                {
                    _TunnelEndDepthCmd = new RelayCommandGestureKey(p => OnTunnelEndDepthOptions(p), p => CanTunnelDepthOptions(p));
                }
                _TunnelEndDepthCmd.GestureKey = Key.Return;
                return _TunnelEndDepthCmd;
            }
        }

        private void OnTunnelEndDepthOptions(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            decimal value = (parameter as SpinEdit).Value;
            // Same conversion as the start depth; an end depth not greater than the start is still
            // stored and only flagged by the indexer.
            TunnelEndDepth = Convert.ToDouble(value);
        }

        /// <summary>
        /// Gets or sets the icon for drawing data points
        /// </summary>
        public string DataPointsSVG { get; set; }

        #endregion
    }
}
