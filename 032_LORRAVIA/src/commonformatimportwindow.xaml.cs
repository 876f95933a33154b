/*
 * Runs a modeless WPF dialog that previews point data from a CommonFormatReader in an Eyeshot
 * viewport and lets the user choose the property to import, a begin/end date-time range and,
 * optionally, a PRJ file. Choosing a property runs UpdateOnPropertyChange. It asks the reader for
 * every non-empty timestamp, resets the picker bounds and the selection to that list's first and
 * last entries, and then calls UpdatePoints. UpdatePoints passes the range to the reader, gets the
 * points back, checks them, shows warnings and rebuilds the green point cloud. The date and time
 * setters cascade into each other: a date change narrows the opposite picker and rebuilds both
 * time-slot lists, and a time change reloads the points. Reader work goes through the optional
 * ILongActionHandler, and errors caught on the worker are rethrown to the caller; OK and Cancel
 * set Result, and a left click stores a reference X,Y.
 */
using DevExpress.Mvvm.Native;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using static LORRAVIA.DatapointImporter;
using devDept.Eyeshot;
using devDept.Geometry;
using LORRAVIA.UserInterface;

namespace LORRAVIA {
	/// <summary>
	/// Interaction logic for commonformatimportwindow.xaml
	/// </summary>
	public partial class CommonFormatImportWindow : ModelessGeometryWindow {
		/// <summary>
		/// Result starts as CANCEL in the constructor and becomes SUCCESS only through
		/// OkayButtonHandler.
		/// </summary>
		public enum ImportResult { SUCCESS, CANCEL, ERROR };
		/// <summary>
		/// Each _...Date field holds the calendar day picked and each _...DateTime field the exact
		/// timestamp; UpdateOnPropertyChange writes these fields directly so the setter cascade
		/// does not fire.
		/// </summary>
		private DateTime _beginSelectedDate;
		private DateTime _beginSelectedDateTime;
		private DateTime _endSelectedDate;
		private DateTime _endSelectedDateTime;
		private devDept.Eyeshot.Model _ViewPortModel;
		public ImportResult Result { get; private set; }
		public List<DateTime> AllNonEmptyDates;
		public DateTime BeginMinDate { get; set; }
		public DateTime BeginMaxDate { get; set; }
		public DateTime EndMinDate { get; set; }
		public DateTime EndMaxDate { get; set; }
		/// <summary>
		/// A new begin day becomes the earliest day the end picker allows, both slot lists are
		/// rebuilt, and the first begin slot is selected through BeginSelectedDateTime, which
		/// reloads the points; with no slots it gets default(DateTime).
		/// </summary>
		public DateTime BeginSelectedDate {
			get { return _beginSelectedDate; }
			set {
				// The equality guard stops a binding that writes the same value back from
				// rerunning the whole cascade.
				if (DateTime.Compare(_beginSelectedDate, value) == 0) {
					return;
				}
				_beginSelectedDate = value;
				NotifyPropertyChanged("BeginSelectedDate");
				EndMinDate = value;
				NotifyPropertyChanged("EndMinDate");
				UpdateBeginAvailableTimeSlots();
				UpdateEndAvailableTimeSlots();
				BeginSelectedDateTime = BeginAvailableTimeSlots.FirstOrDefault();
			}
		}
		/// <summary>
		/// Mirror of BeginSelectedDate: the end day caps the begin picker, and the last end slot is
		/// selected, which reloads the points.
		/// </summary>
		public DateTime EndSelectedDate {
			get { return _endSelectedDate; }
			set {
				if (DateTime.Compare(_endSelectedDate, value) == 0) {
					return;
				}
				_endSelectedDate = value;
				NotifyPropertyChanged("EndSelectedDate");
				BeginMaxDate = value;
				NotifyPropertyChanged("BeginMaxDate");
				UpdateBeginAvailableTimeSlots();
				UpdateEndAvailableTimeSlots();
				EndSelectedDateTime = EndAvailableTimeSlots.LastOrDefault();
			}
		}
		/// <summary>
		/// Both slot lists are rebuilt because, when begin and end fall on the same day, each time
		/// limits the slots the other picker offers.
		/// </summary>
		public DateTime BeginSelectedDateTime {
			get { return _beginSelectedDateTime; }
			set {
				if (DateTime.Compare(_beginSelectedDateTime, value) == 0) {
					return;
				}
				_beginSelectedDateTime = value;
				NotifyPropertyChanged("BeginSelectedDateTime");
				UpdateBeginAvailableTimeSlots();
				UpdateEndAvailableTimeSlots();
				UpdatePoints();
			}
		}
		public DateTime EndSelectedDateTime {
			get { return _endSelectedDateTime; }
			set {
				if (DateTime.Compare(_endSelectedDateTime, value) == 0) {
					return;
				}
				_endSelectedDateTime = value;
				NotifyPropertyChanged("EndSelectedDateTime");
				UpdateBeginAvailableTimeSlots();
				UpdateEndAvailableTimeSlots();
				UpdatePoints();
			}
		}
		/// <summary>
		/// The HashSets drop repeated timestamps; each get of the bound collections builds a new
		/// ObservableCollection, so the UI only refreshes after NotifyPropertyChanged on those
		/// names.
		/// </summary>
		readonly HashSet<DateTime> _beginAvailableTimeSlots = new HashSet<DateTime>();
		readonly HashSet<DateTime> _endAvailableTimeSlots = new HashSet<DateTime>();
		public System.Collections.ObjectModel.ObservableCollection<DateTime> BeginAvailableTimeSlots {
			get { return _beginAvailableTimeSlots.ToObservableCollection(); }
		}
		public System.Collections.ObjectModel.ObservableCollection<DateTime> EndAvailableTimeSlots {
			get { return _endAvailableTimeSlots.ToObservableCollection(); }
		}
		/// <summary>
		/// Days between the earliest and latest timestamp that have no data, filled by
		/// UpdateDisabledDates.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<DateTime> DisabledDates { get; } = new System.Collections.ObjectModel.ObservableCollection<DateTime>();
		public ILongActionHandler LongActionHandler { get; }
		public string PRJFileName { get; set; } = "";
		private bool _allowPRJImport;
		public bool AllowPRJImport {
			get { return _allowPRJImport; }
			set {
				_allowPRJImport = value;
				NotifyPropertyChanged("AllowPRJImport");
			}
		}
		public List<Point4D> CoordinatePoints { get { return _coordinate_points; } }
		public ReferencePoint ReferencePosition { get { return _referencePos; } }
		/// <summary>
		/// The setter always reloads dates and points, even when the value is null or unchanged.
		/// </summary>
		public string SelectedProperty { 
			get { return _selectedProperty;  }
			set { 
				_selectedProperty = value;
				UpdateOnPropertyChange();
			} 
		}
		/// <summary>
		/// Shows "Matching points: 0" while no point list exists.
		/// </summary>
		public string MatchingPointsString { get { return $"Matching points: {CoordinatePoints?.Count.ToString() ?? "0"}"; } }

		private List<Point4D> _coordinate_points;
		private ReferencePoint _referencePos;
		private string _selectedProperty;

		private CommonFormatReader Reader;
		private PointCloudDataFileType FileType;

		private bool hasContentRendered = false;
		private string _importWarningMsgTxt;
		private bool _isOkButtonEnabled = true;
		private bool _hasValidDates;

		public string ImportWarningMsgTxt {
			get { return _importWarningMsgTxt; }
			set {
				_importWarningMsgTxt = value;
				base.NotifyPropertyChanged("ImportWarningMsgTxt");
			}
		}

		public bool isOKButtonEnabled {
			get { return _isOkButtonEnabled; }
			set {
				_isOkButtonEnabled = value;
				base.NotifyPropertyChanged("isOKButtonEnabled");
			}
		}

		public bool hasValidDates {
			get { return _hasValidDates; }
			set {
				_hasValidDates = value;
				base.NotifyPropertyChanged("hasValidDates");
				base.NotifyPropertyChanged("importPRJEnabled");
			}
		}

		/// <summary>
		/// Canary files allow a PRJ import only while none is loaded, and other types need only
		/// valid dates; for example, Canary with "a.prj" already set gives false.
		/// </summary>
		public bool importPRJEnabled {
			get {
				return hasValidDates && (FileType != PointCloudDataFileType.Canary || string.IsNullOrEmpty(PRJFileName));
			}
		}

		public string WindowTitle { get { return "Import " + FileType.ToString() + " Data"; } }

		/// <summary>
		/// InitializeComponent must run before InitEyeshotView and FillPropertiesComboBoxItems
		/// because both use controls named in the XAML.
		/// </summary>
		public CommonFormatImportWindow(CommonFormatReader reader, PointCloudDataFileType fileType, ILongActionHandler long_action_handler) {
			Reader = reader;
			FileType = fileType;
			LongActionHandler = long_action_handler;

			this.InitializeComponent();

			InitEyeshotView();

			FillPropertiesComboBoxItems(Reader.Properties);

			// Canary data asks for a PRJ right away; while no points are loaded, the handler only
			// records the file name on the reader.
			if (fileType == PointCloudDataFileType.Canary) {
				ImportPRJFileHandler(null, null);
			}

			Result = ImportResult.CANCEL;

			Loaded += new RoutedEventHandler(EntityZoomFit);

			_referencePos = new ReferencePoint();

			DataContext = this;

			// call this for more efficient cleanup of host
			Closed += new EventHandler(Detach);

			// The "0 valid dates" message waits until the window has rendered; after that,
			// UpdateOnPropertyChange shows it itself, so the message is not shown before the
			// window is visible.
			ContentRendered += delegate (object sender, EventArgs e) {
				hasContentRendered = true;
				if (CollectionUtil.Empty(AllNonEmptyDates)) {
					System.Windows.MessageBox.Show("The selected property has 0 valid dates.");
				}
			};
		}

		/// <summary>
		/// Builds the WinForms Eyeshot model and places it in GeometryImportHost, with a top view,
		/// rotation off and a left-click handler for picking reference points.
		/// </summary>
		private void InitEyeshotView() {
			_ViewPortModel = new devDept.Eyeshot.Model();
			_ViewPortModel.Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");


			_ViewPortModel.Rendered = new DisplayModeSettingsRendered(true, edgeColorMethodType.EntityColor, System.Drawing.Color.Black, 1, 2, silhouettesDrawingType.None, false);
			_ViewPortModel.Viewports.Add(MakeViewPort());
			_ViewPortModel.Viewports[0].InitialView = viewType.Top;
			_ViewPortModel.ActiveViewport.Background.BottomColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
			_ViewPortModel.ActiveViewport.Background.TopColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
			_ViewPortModel.ActiveViewport.Grid.Visible = false;
			_ViewPortModel.ActiveViewport.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;
			_ViewPortModel.ActiveViewport.OriginSymbol.Visible = false;
			_ViewPortModel.Zoom.Enabled = true;
			_ViewPortModel.Dock = DockStyle.Fill;

			// Keep rotation off
			_ViewPortModel.Rotate.Enabled = false;
			// View mouse events
			_ViewPortModel.MouseClick += ViewPortModel_MouseClick;

			GeometryImportHost.Child = _ViewPortModel;
		}

		/// <summary>
		/// Takes DoWorkEventArgs so it can run as a long action. It drops each point's fourth
		/// component to build a PointCloud, and when run by an RFCBackgroundWorker it adds the
		/// entity on the GUI thread through that worker's handler.
		/// </summary>
		private void BuildEntity(object sender, DoWorkEventArgs e) {
			List<Point3D> points = new List<Point3D>();
			foreach (Point4D _x in _coordinate_points) {
				Point3D temp = new Point3D(_x.X, _x.Y, _x.Z);
				points.Add(temp);
			}
			devDept.Eyeshot.Entities.PointCloud point_cloud_ent = new devDept.Eyeshot.Entities.PointCloud(points);
			if (point_cloud_ent == null) {
				throw (new System.Exception("Failed building an entity."));
			}
			point_cloud_ent.Color = System.Drawing.Color.Green;
			point_cloud_ent.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
			point_cloud_ent.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
			point_cloud_ent.LineWeight = 3;

			if (sender is RFCBackgroundWorker backgroundWorker) {
				backgroundWorker.LongActionHandler.ExecOnGUI(new Action(() => {
					_ViewPortModel.Entities.Add(point_cloud_ent);
				}));
				return;
			}

			_ViewPortModel.Entities.Add(point_cloud_ent);
		}

		private void EntityZoomFit(object sender, RoutedEventArgs e) {
			_ViewPortModel.ZoomFit();
		}

		/// <summary>
		/// Creates the single viewport; only the zoom-fit and pan toolbar buttons stay visible, and
		/// rotation is disabled here as well as on the model.
		/// </summary>
		private static Viewport MakeViewPort() {
			Viewport vp = new Viewport {
				DisplayMode = displayType.Rendered,
				Camera = new Camera(new Point3D(0.0d, 0.0d, 0.0d),
									147.1138d, new Quaternion(0.0d, 0.0d, -0.707106781186547d, 0.707106781186548d),
									devDept.Graphics.projectionType.Perspective, 50d)
			};

			vp.ViewCubeIcon.Visible = false;
			vp.CoordinateSystemIcon.Visible = true;
			vp.ToolBar.Visible = true;
			vp.OriginSymbol.Visible = false;
			vp.Rotate.Enabled = false;
			foreach (devDept.Eyeshot.ToolBarButton button in vp.ToolBar.Buttons) {
				button.Visible = (button is ZoomFitToolBarButton || button is PanToolBarButton);
			}
			vp.InitialView = viewType.Top;

			return vp;
		}

		/// <summary>
		/// An empty property map throws and so aborts construction. Otherwise the keys are added in
		/// dictionary order and the first is selected, writing _selectedProperty directly.
		/// </summary>
		private void FillPropertiesComboBoxItems(Dictionary<string, int> all_properties) {
			if (CollectionUtil.Empty(all_properties)) {
				throw (new System.Exception("The CSV file has no other data values. Make sure it's correct and try again."));
			}
			foreach (var prop in all_properties) {
				PropertiesComboBox.Items.Add(prop.Key);
			}
			PropertiesComboBox.SelectedIndex = 0;
			_selectedProperty = PropertiesComboBox.SelectedItem.ToString();
		}

		/// <summary>
		/// Clearing the combo selection sets SelectedProperty to null, which still runs
		/// UpdateOnPropertyChange.
		/// </summary>
		void PropertiesComboBox_SelectionChanged(object sender, EventArgs e) {
			if (PropertiesComboBox.SelectedItem == null) {
				SelectedProperty = null;
				return;
			}
			SelectedProperty = PropertiesComboBox.SelectedItem.ToString();
		}

		/// <summary>
		/// Steps one day at a time from the earliest to the latest timestamp and disables each day
		/// that has no timestamp; with data on the 1st and 3rd, only the 2nd is disabled. Min()
		/// throws on an empty list, so callers check emptiness first.
		/// </summary>
		private void UpdateDisabledDates() {
			DisabledDates.Clear();
			for (DateTime date = AllNonEmptyDates.Min(); date <= AllNonEmptyDates.Max(); date = date.AddDays(1)) {
				if (!AllNonEmptyDates.Select(x => x.Date).Contains(date.Date)) {
					DisabledDates.Add(date);
				}
			}
			NotifyPropertyChanged("DisabledDates");
		}

		/// <summary>
		/// Begin slots are the timestamps on the begin day. When begin and end share a day, only
		/// slots at or before the end time are kept; with data at 08:00, 12:00 and 16:00 and the
		/// end at 12:00, the begin slots are 08:00 and 12:00.
		/// </summary>
		private void UpdateBeginAvailableTimeSlots() {
			_beginAvailableTimeSlots.Clear();
			if (DateTime.Compare(_beginSelectedDate.Date, _endSelectedDate.Date) == 0) {
				foreach (DateTime x in AllNonEmptyDates) {
					if (DateTime.Compare(_beginSelectedDate.Date, x.Date) == 0
							&& !_beginAvailableTimeSlots.Contains(x)
							&& DateTime.Compare(x, _endSelectedDateTime) <= 0) {
						_beginAvailableTimeSlots.Add(x);
					}
				}
			} else {
				foreach (DateTime x in AllNonEmptyDates) {
					if (DateTime.Compare(_beginSelectedDate.Date, x.Date) == 0
							&& !_beginAvailableTimeSlots.Contains(x)) {
						_beginAvailableTimeSlots.Add(x);
					}
				}
			}
			NotifyPropertyChanged("BeginAvailableTimeSlots");
		}

		/// <summary>
		/// Mirror of the begin slots: on a shared day, only end slots at or after the begin time
		/// are kept, so the range cannot invert.
		/// </summary>
		private void UpdateEndAvailableTimeSlots() {
			_endAvailableTimeSlots.Clear();
			if (DateTime.Compare(_beginSelectedDate.Date, _endSelectedDate.Date) == 0) {
				foreach (DateTime x in AllNonEmptyDates) {
					if (DateTime.Compare(_endSelectedDate.Date, x.Date) == 0
							&& !_endAvailableTimeSlots.Contains(x)
							&& DateTime.Compare(x, _beginSelectedDateTime) >= 0) {
						_endAvailableTimeSlots.Add(x);
					}
				}
			} else {
				foreach (DateTime x in AllNonEmptyDates) {
					if (DateTime.Compare(_endSelectedDate.Date, x.Date) == 0
							&& !_endAvailableTimeSlots.Contains(x)) {
						_endAvailableTimeSlots.Add(x);
					}
				}
			}
			NotifyPropertyChanged("EndAvailableTimeSlots");
		}

		/// <summary>
		/// Clears the scene, passes the exact begin/end timestamps to the reader and recomputes the
		/// points. It then checks them, updates the warning and OK state, and rebuilds the preview
		/// entity.
		/// </summary>
		private void UpdatePoints() {
			_ViewPortModel.Entities.Clear();

			Reader.BeginSelectedDate = BeginSelectedDateTime;
			Reader.EndSelectedDate = EndSelectedDateTime;

			// assume if AllNonEmptyDates is empty, nothing was imported
			if (!CollectionUtil.Empty(AllNonEmptyDates)) {
				if (LongActionHandler != null) {
					string failMsg = null;
					DoWorkEventArgs arg = new DoWorkEventArgs(null);
					LongActionHandler.SetupLongAction("Importing CSV coordinates", true, false);
					// An exception inside the worker is stored as its message and rethrown below
					// as a new Exception on the calling side.
					LongActionHandler.DoLongAction(delegate (object sender, DoWorkEventArgs e) {
						try {
							Reader.UpdatePoints();
						} catch (System.Exception ex) {
							failMsg = ex.Message;
						}
					}, arg);
					if (!string.IsNullOrEmpty(failMsg)) {
						throw (new System.Exception(failMsg));
					}
				} else {
					Reader.UpdatePoints();
				}

				_coordinate_points = Reader.GeometryPoints;

			}
			else {
				// With no dates, an existing point list is emptied in place and a null list stays
				// null.
				_coordinate_points?.Clear();
			}

			///
			/// Check for duplicate (X,Y) pairs
			///
			var pointsWithUniqueXYCoord = new HashSet<(double x, double y)>();
			// HashSet.Add returns false for a repeated pair, so Any stops at the first duplicate;
			// for example, (1,2,5) and (1,2,9) clash even though their Z values differ.
			bool hasSameCoords = _coordinate_points != null && _coordinate_points.Any(p => !pointsWithUniqueXYCoord.Add((p.X, p.Y)));

			// The warning text is rebuilt on every call, and either or both messages may be
			// appended; OK is disabled if any check fails.
			ImportWarningMsgTxt = "WARNING:";
			isOKButtonEnabled = true;
			if (_coordinate_points == null || _coordinate_points.Count < 3) {
				ImportWarningMsgTxt += " The criteria must match at least 3 points.";
				isOKButtonEnabled = false;
			}
			if (hasSameCoords) {
				ImportWarningMsgTxt += " There must be no points with the same (X,Y) coordinates.";
				isOKButtonEnabled = false;
			}

			NotifyPropertyChanged("MatchingPointsString");

			// The preview entity is built only through the long-action handler.
			if (_coordinate_points != null && _coordinate_points.Count > 0) {
				if (LongActionHandler != null) {
					DoWorkEventArgs arg = new DoWorkEventArgs(null);
					LongActionHandler.SetupLongAction("Importing CSV coordinates", true, false);
					LongActionHandler.DoLongAction(BuildEntity, arg);
				}
			}

			// ZoomFit runs even on an empty scene, and any exception it throws is ignored.
			try {
				EntityZoomFit(null, null);
			} catch {
			}

			_ViewPortModel.Invalidate();
		}

		/// <summary>
		/// The reader's property is set before its dates are recomputed, since the dates depend on
		/// it.
		/// </summary>
		private void UpdateOnPropertyChange() {
			Reader.SelectedProperty = SelectedProperty;
			if (LongActionHandler != null) {
				string failMsg = null;
				DoWorkEventArgs arg = new DoWorkEventArgs(null);
				LongActionHandler.SetupLongAction("Getting CSV coordinates", true, false);
				LongActionHandler.DoLongAction(delegate (object sender, DoWorkEventArgs e) {
					try {
						Reader.SetAllNonEmptyDates();
					}
					catch (System.Exception ex) {
						failMsg = ex.Message;
					}
				}, arg);
				if (!string.IsNullOrEmpty(failMsg)) {
					throw (new System.Exception(failMsg));
				}
			}
			else {
				Reader.SetAllNonEmptyDates();
			}
			AllNonEmptyDates = Reader.AllNonEmptyDates;

			// With no dates, the flag is cleared and UpdatePoints still runs, so the scene, count
			// and warnings reset.
			if (CollectionUtil.Empty(AllNonEmptyDates)) {
				if (hasContentRendered) {
					System.Windows.MessageBox.Show("The selected property has 0 valid dates.");
				}
				hasValidDates = false;
				UpdatePoints();
				return;
			}

			hasValidDates = true;

			// The picker bounds use Min and Max, while the initial selection below uses the list's
			// First and Last entries.
			EndMinDate = AllNonEmptyDates.Min();
			EndMaxDate = AllNonEmptyDates.Max();
			BeginMinDate = EndMinDate;
			BeginMaxDate = EndMaxDate;
			NotifyPropertyChanged("EndMinDate");
			NotifyPropertyChanged("EndMaxDate");
			NotifyPropertyChanged("BeginMinDate");
			NotifyPropertyChanged("BeginMaxDate");

			UpdateDisabledDates();

			// The fields are set directly and notified afterwards, so UpdatePoints runs once at
			// the end instead of once per setter.
			_endSelectedDate = AllNonEmptyDates.Last();
			_endSelectedDateTime = AllNonEmptyDates.Last();
			_beginSelectedDate = AllNonEmptyDates.First();
			_beginSelectedDateTime = AllNonEmptyDates.First();
			UpdateBeginAvailableTimeSlots();
			UpdateEndAvailableTimeSlots();
			NotifyPropertyChanged("EndSelectedDate");
			NotifyPropertyChanged("BeginSelectedDate");
			NotifyPropertyChanged("EndSelectedDateTime");
			NotifyPropertyChanged("BeginSelectedDateTime");

			UpdatePoints();
		}

		/// <summary>
		/// Also called with null arguments from the constructor. Cancelling the dialog keeps the
		/// current PRJ. If points are loaded, they are recomputed with the new projection, and a
		/// Fail result from the reader clears the name on both sides.
		/// </summary>
		public void ImportPRJFileHandler(object sender, EventArgs args) {
			var openPrjDialog = new System.Windows.Forms.OpenFileDialog() {
				FileName = "",
				DefaultExt = ".prj",
				Filter = "PRJ files (*.prj;)|*.prj;",
				Multiselect = false,
			};
			if (openPrjDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
				return;
			}
			PRJFileName = openPrjDialog.FileName;
			Reader.PRJFileName = PRJFileName;
			if (CoordinatePoints != null && !CollectionUtil.Empty(CoordinatePoints)) {
				UpdatePoints();

				// make sure we don't add bad PRJ files
				if (Reader.postProcessResult == CommonFormatReader.PostProcessPointsResults.Fail) {
					Reader.PRJFileName = "";
					PRJFileName = "";
				}
			}
			NotifyPropertyChanged("importPRJEnabled");
			NotifyPropertyChanged("PRJFileName");
		}

		/// <summary>
		/// Does nothing when no PRJ is set; otherwise it clears the name on the window and the
		/// reader and recomputes the points without it.
		/// </summary>
		public void RemovePRJFile(object sender, EventArgs args) {
			if (PRJFileName == "") {
				return;
			}
			PRJFileName = "";
			NotifyPropertyChanged("PRJFileName");
			NotifyPropertyChanged("importPRJEnabled");

			Reader.PRJFileName = PRJFileName;
			UpdatePoints();
		}

		/// <summary>
		/// Unregisters the XAML names when the window closes.
		/// </summary>
		private void Detach(object sender, EventArgs args) {
			UnregisterName("GeometryImportHost");
			UnregisterName("PropertiesComboBox");
		}

		public void OkayButtonHandler(object sender, EventArgs e) {
			Result = ImportResult.SUCCESS;
			Okay();
		}

		public void CancelButtonHandler(object sender, EventArgs e) {
			Result = ImportResult.CANCEL;
			Cancel();
		}

		/// <summary>
		/// Returns the X,Y stored by the last left click that hit a vertex.
		/// </summary>
		public Point2D GetReferencePoint() {
			return new Point2D(_referencePos.X, _referencePos.Y);
		}

		/// <summary>
		/// Only a left click that finds a vertex updates the reference; the picked Z is discarded.
		/// </summary>
		private void ViewPortModel_MouseClick(object sender, MouseEventArgs e) {
			//if the user is using the app not holding the left button then it returns
			if (e.Button != MouseButtons.Left) {
				return;
			}

			_ViewPortModel.FindClosestVertex(e.Location, 1, out Point3D picked_pos);
			//if the user clicks empty space then it returns
			if (picked_pos == null) {
				return;
			}
			_referencePos.X = picked_pos.X;
			_referencePos.Y = picked_pos.Y;
		}
	}
	/// <summary>
	/// Formats a DateTime as a 24-hour HH:mm:ss time for the time-slot lists. Non-DateTime values
	/// become an empty string, and ConvertBack throws, so the binding works only from source to
	/// target.
	/// </summary>
	public class DateTimeToTimeStringConverter : System.Windows.Data.IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			string result = string.Empty;
			if (value is DateTime time) {
				result = time.ToString("HH:mm:ss"); ;
			}
			return result;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
