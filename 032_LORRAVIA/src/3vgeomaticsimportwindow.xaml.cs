/*
 * Shows imported coordinate points as a green point cloud in an embedded 3D viewport, and lets the
 * user pick a property, an optional begin and end date, and a reference point before confirming.
 * The constructor fills the property list and turns the date pickers off unless dates were given.
 * It then builds the viewport and hands BuildEntity to the long-action handler, which adds the
 * cloud to the viewport. Date selection cascades: the begin year fills the begin month-days and
 * the end years, and the end year fills the end month-days. Each month-day choice is pushed by
 * index to the shared dates controller, which BeginDate and EndDate read back. A left click snaps
 * to the nearest vertex to set the reference point's X and Y, and Result records which button
 * closed the window.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;
using devDept.Eyeshot;
using Forms = System.Windows.Forms;


namespace LORRAVIA {
  /// <summary>
  /// Interaction logic for _3vGeomaticsImportWindow.xaml
  /// </summary>
  public partial class _3vGeomaticsImportWindow : ModelessGeometryWindow {

    #region Public Member Variables

    /// <summary>
    /// Reported through Result, which starts as CANCEL, so only the OK button turns it into
    /// SUCCESS.
    /// </summary>
    public enum ImportResult {
      SUCCESS,
      CANCEL,
      ERROR
    }

    /// <summary>
    /// Only a property equal to this exact string turns on and fills the date pickers.
    /// </summary>
    public const string DisplacementPropertyName = "Displacement";

    #endregion

    #region Public Properties
    public ImportResult Result { get; private set; }
    /// <summary>
    /// Read straight from the dates controller, which exists only when the constructor got a
    /// non-null date list.
    /// </summary>
    public DateTime BeginDate {
      get { return _dates_controller.BeginDate; }
    }
    public DateTime EndDate {
      get { return _dates_controller.EndDate; }
    }
    public string SelectedProperty { get; private set; }
    public ILongActionHandler LongActionHandler { get; }
    /// <summary>
    /// Holds the X and Y of the last vertex picked with a left click; its Z is not set in this
    /// class.
    /// </summary>
    public ReferencePoint ReferencePosition {
      get {
        return _referencePos;
      }
    }
    #endregion

    #region Private Variables
    private devDept.Eyeshot.Model _ViewPortModel;
    private readonly DatesController _dates_controller;
    /// <summary>
    /// The points as passed in; BuildEntity uses only their X, Y and Z.
    /// </summary>
    private readonly List<Point4D> _coordinate_points;
    private ReferencePoint _referencePos;
    #endregion

    #region Constructors

    public _3vGeomaticsImportWindow(
      List<Point4D> all_points,
      List<string> all_properties,
      List<DateTime> all_dates,
      ILongActionHandler long_action_handler) {

      InitializeComponent();

      // A null date list means there is no time series, so the date pickers start disabled.
      bool has_time_displacement = ( all_dates != null );

      if (has_time_displacement) {
        _dates_controller = new DatesController(all_dates);
      }
      // Selects item 0, so SelectedProperty starts as the first property in the list.
      FillPropertiesComboBoxItems(all_properties);
      SetDatesSelectionEnabledState(has_time_displacement);
      InitEyeshotView();

      _coordinate_points = all_points;
      Result = ImportResult.CANCEL;
      LongActionHandler = long_action_handler;

      // Zoom-fit waits for the window's Loaded event rather than running here in the constructor.
      Loaded += EntityZoomFit;

      // The point cloud is built only for a non-empty point list; otherwise the viewport stays
      // empty.
      if ((_coordinate_points != null) && _coordinate_points.Count > 0) {
        DoWorkEventArgs args = new DoWorkEventArgs(null);
        LongActionHandler.SetupLongAction("Importing shapefile coordinates", true, false, null);
        LongActionHandler.DoLongAction(BuildEntity, args);
      }

      _referencePos = new ReferencePoint();

      // Lets the XAML bindings read this window's properties.
      DataContext = this;
      this.Closed += Detach;

    }

    private void InitEyeshotView() {
      _ViewPortModel = new devDept.Eyeshot.Model();
      _ViewPortModel.Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");

      // Rendered display settings that colour edges by entity and draw no shadows.
      _ViewPortModel.Rendered = new DisplayModeSettingsRendered(
                                      true,
                                      edgeColorMethodType.EntityColor,
                                      System.Drawing.Color.Black,
                                      1.0f,
                                      2.0f,
                                      silhouettesDrawingType.LastFrame,
                                      false,
                                      devDept.Graphics.shadowType.None,
                                      null,
                                      false,
                                      false,
                                      0f,
                                      devDept.Graphics.realisticShadowQualityType.Low);

      // The single viewport built by MakeViewPort becomes index 0 and the ActiveViewport used
      // below.
      _ViewPortModel.Viewports.Add(MakeViewPort());
      _ViewPortModel.Viewports[0].InitialView = viewType.Left;

      // The same colour for top and bottom gives a flat background.
      _ViewPortModel.ActiveViewport.Background.BottomColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
      _ViewPortModel.ActiveViewport.Background.TopColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
      _ViewPortModel.ActiveViewport.Grid.Visible = false;

      _ViewPortModel.ActiveViewport.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;
      _ViewPortModel.ActiveViewport.OriginSymbol.Visible = true;
      _ViewPortModel.Zoom.Enabled = true;
      _ViewPortModel.Dock = Forms.DockStyle.Fill;
      // Rotation is off on both the model and the viewport, so the user can only zoom and pan.
      _ViewPortModel.Rotate.Enabled = false;
      _ViewPortModel.MouseClick += ViewPortModel_MouseClick;

      // The WinForms Eyeshot control is hosted inside the WPF host element.
      GeometryImportHost.Child = _ViewPortModel;
    }

    /// <summary>
    /// Runs as the long action and converts each Point4D to a Point3D without its fourth component,
    /// so (x, y, z, w) becomes (x, y, z).
    /// </summary>
    private void BuildEntity(object sender, DoWorkEventArgs e) {

      List<Point3D> points = new List<Point3D>();

      foreach (Point4D p in _coordinate_points) {
        points.Add(new Point3D(p.X, p.Y, p.Z));
      }

      devDept.Eyeshot.Entities.PointCloud point_cloud_ent = new devDept.Eyeshot.Entities.PointCloud(points);

      if (point_cloud_ent == null) {
        throw new Exception("Failed building an entity.");
      }

      point_cloud_ent.Color = System.Drawing.Color.Green;
      point_cloud_ent.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;

      // Under an RFCBackgroundWorker the add is passed to the GUI thread through ExecOnGUI,
      // because the model is a UI control. Otherwise the entity is added directly on the calling
      // thread.
      if (sender is RFCBackgroundWorker background_worker) {


        background_worker.LongActionHandler.ExecOnGUI(new Action(() => {
          _ViewPortModel.Entities.Add(point_cloud_ent);
        }));
      }
      else {
        _ViewPortModel.Entities.Add(point_cloud_ent);
      }

    }


    private void EntityZoomFit(object sender, RoutedEventArgs e) {
      _ViewPortModel.ZoomFit();
    }

    /// <summary>
    /// Builds a viewport with a perspective camera at the origin and the left view as its initial
    /// view.
    /// </summary>
    private static Viewport MakeViewPort() {
      var vp = new Viewport
      {
        DisplayMode = displayType.Rendered,
        Camera = new devDept.Eyeshot.Camera(new Point3D(0, 0, 0),
          147.11380000000003, new devDept.Geometry.Quaternion(0, 0, -0.707106781186547, 0.707106781186548),
          devDept.Graphics.projectionType.Perspective,
          50, 0.3466946771083995, false)
      };
      vp.ViewCubeIcon.Visible = false;
      vp.CoordinateSystemIcon.Visible = true;
      vp.ToolBar.Visible = true;
      vp.OriginSymbol.Visible = false;
      vp.Rotate.Enabled = false;
      // Of the toolbar buttons, only zoom-fit and pan stay visible.
      foreach (devDept.Eyeshot.ToolBarButton btn in vp.ToolBar.Buttons) {
        btn.Visible = (btn is ZoomFitToolBarButton || btn is PanToolBarButton);
      }
      vp.InitialView = viewType.Left;
      return vp;
    }

    /// <summary>
    /// Removes the six XAML element names from the window's name scope once it closes.
    /// </summary>
    private void Detach(object sender, EventArgs args) {
      this.UnregisterName("PropertiesComboBox");
      this.UnregisterName("BeginDateYearComboBox");
      this.UnregisterName("BeginDateMonthDayComboBox");
      this.UnregisterName("EndDateYearComboBox");
      this.UnregisterName("EndDateMonthDayComboBox");
      this.UnregisterName("GeometryImportHost");
    }

    private void FillPropertiesComboBoxItems(List<string> all_properties) {
      foreach (string property_str in all_properties) {
        PropertiesComboBox.Items.Add(property_str);
      }
      PropertiesComboBox.SelectedIndex = 0;
      SelectedProperty = PropertiesComboBox.SelectedItem.ToString();
    }

    private void SetDatesSelectionEnabledState(bool enabled) {
      BeginDateYearComboBox.IsEnabled = enabled;
      BeginDateMonthDayComboBox.IsEnabled = enabled;
      EndDateYearComboBox.IsEnabled = enabled;
      EndDateMonthDayComboBox.IsEnabled = enabled;
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// A null selection clears SelectedProperty. Choosing Displacement turns on the date boxes and
    /// fills the years, and any other property turns them off and empties all four.
    /// </summary>
    private void PropertiesComboBox_SelectionChanged(object sender, EventArgs e) {
      if (PropertiesComboBox.SelectedItem == null) {
        SelectedProperty = null;
        return;
      }

      SelectedProperty = PropertiesComboBox.SelectedItem.ToString();
      bool is_displacement_selected = ( SelectedProperty == DisplacementPropertyName );
      SetDatesSelectionEnabledState(is_displacement_selected);

      if (is_displacement_selected) {
        // The begin-year box is appended to rather than cleared here; choosing Displacement again
        // after another property works because ClearDates emptied it first.
        FillDatesComboBoxItmes(_dates_controller.AllDates);
      }
      else {
        ClearDates();
      }
    }

    /// <summary>
    /// The years come from the controller, and filling the begin-year box starts the rest of the
    /// cascade.
    /// </summary>
    private void FillDatesComboBoxItmes(List<DateTime> all_dates) {
      List<int> all_years = _dates_controller.GetAllYears();
      SetBeginDateYearComboBox(all_years);
    }
    #endregion

    #region Dates selection methods

    private void SetBeginDateYearComboBox(List<int> all_years) {
      foreach (int year in all_years) {
        BeginDateYearComboBox.Items.Add(year);
      }

      // Selecting the first year raises BeginDateYearComboBox_SelectionChanged, which fills the
      // begin month-days and the end years.
      SetComboBoxFirstItemSelected(BeginDateYearComboBox);
    }

    /// <summary>
    /// The end boxes are cleared first. When the begin month-day box then loses its selection, its
    /// handler finds no end year and leaves the end list alone.
    /// </summary>
    private void ClearDates() {
      EndDateMonthDayComboBox.Items.Clear();
      EndDateYearComboBox.Items.Clear();
      BeginDateMonthDayComboBox.Items.Clear();
      BeginDateYearComboBox.Items.Clear();
    }

    private void BeginDateYearComboBox_SelectionChanged(object sender, EventArgs e) {
      if (( BeginDateYearComboBox.SelectedItem != null )) {
        RefreshBeginDateMonthDayComboBoxItems();
        RefreshEndYearComboBoxItems();
      }
    }

    /// <summary>
    /// The selected index is a position in the begin-date candidates for the chosen year. When an
    /// end year is set, the end month-days are rebuilt and keep the current end date if it is still
    /// offered; they depend on the begin date only when both years match.
    /// </summary>
    private void BeginDateMonthDayComboBox_SelectionChanged(object sender, EventArgs e) {
      if (BeginDateMonthDayComboBox.SelectedItem != null) {
        _dates_controller.SetBeginDateByIndex(BeginDateMonthDayComboBox.SelectedIndex);
      }
      if (EndDateYearComboBox.SelectedItem != null) {
        RefreshEndDateMonthDayComboBoxItems(GetBeginYear() == GetEndYear(), true);
      }
    }

    /// <summary>
    /// The end month-days are rebuilt for the new year, and the latest candidate is selected.
    /// </summary>
    private void EndDateYearComboBox_SelectionChanged(object sender, EventArgs e) {
      if (EndDateYearComboBox.SelectedItem == null) {
        return;
      }

      RefreshEndDateMonthDayComboBoxItems(GetBeginYear() == GetEndYear(), false);
    }

    private void EndDateMonthDayComboBox_SelectionChanged(object sender, EventArgs e) {
      if (EndDateMonthDayComboBox.SelectedItem != null) {
        _dates_controller.SetEndDateByIndex(EndDateMonthDayComboBox.SelectedIndex);
      }
    }

    /// <summary>
    /// Selecting the first candidate raises the month-day handler, which stores the begin date in
    /// the controller.
    /// </summary>
    private void RefreshBeginDateMonthDayComboBoxItems() {

      BeginDateMonthDayComboBox.Items.Clear();
      foreach (DateTime date in _dates_controller.GetBeginDatesCandidates(GetBeginYear())) {
        BeginDateMonthDayComboBox.Items.Add(UIDisplayUtility.GetDateString(date));
      }
      SetComboBoxFirstItemSelected(BeginDateMonthDayComboBox);
    }

    /// <summary>
    /// End years are the begin-year entries not before the selected begin year; for example, years
    /// 2019, 2020 and 2021 with begin 2020 give 2020 and 2021.
    /// </summary>
    private void RefreshEndYearComboBoxItems() {
      int start_year = GetBeginYear();
      int end_year = this.EndDate.Year;

      // The current end year is still reachable, so it is reselected as the last item added so
      // far. For example, with end 2020 and begin 2019, adding 2019 and 2020 selects index 1, and
      // adding 2021 leaves that selection in place.
      if (end_year >= start_year) {
        EndDateYearComboBox.Items.Clear();
        foreach (var item in BeginDateYearComboBox.Items) {
          // An unparsable entry stops the refresh and leaves the list only partly filled.
          int idx = ConvertItemStringToYear(item.ToString(), out bool is_valid);
          if (!is_valid) {
            Console.WriteLine("Year is invalid.");
            return;
          }
          if (idx >= start_year) {
            EndDateYearComboBox.Items.Add(idx);
          }
          if (idx == end_year) {
            SetComboBoxLastItemSelected(EndDateYearComboBox);
          }
        }
        if (end_year == start_year) {
          RefreshEndDateMonthDayComboBoxItems(true, true);
        }
        return;
      }

      // The current end year now falls before the begin year, so the latest year is selected
      // instead.
      EndDateYearComboBox.Items.Clear();
      foreach (var item in BeginDateYearComboBox.Items) {
        int idx = ConvertItemStringToYear(item.ToString(), out bool is_valid);
        if (!is_valid) {
          Console.WriteLine("Year is invalid.");
          return;
        }
        if (idx >= start_year) {
          EndDateYearComboBox.Items.Add(idx);
        }
      }
      SetComboBoxLastItemSelected(EndDateYearComboBox);
    }

    /// <summary>
    /// The controller supplies the candidates for the end year. When keeps_current_selected_idx is
    /// true and the stored end date is found (not -1), that index is kept; otherwise the last
    /// candidate is selected.
    /// </summary>
    private void RefreshEndDateMonthDayComboBoxItems(bool depends_on_begin_date, bool keeps_current_selected_idx) {
      EndDateMonthDayComboBox.Items.Clear();

      List<System.DateTime> candidiate_end_dates =
        _dates_controller.GetEndDatesCandidates(GetEndYear(), depends_on_begin_date);

      foreach (DateTime candidate_date in candidiate_end_dates) {
        EndDateMonthDayComboBox.Items.Add(UIDisplayUtility.GetDateString(candidate_date));
      }

      if (keeps_current_selected_idx) {
        int current_idx = _dates_controller.FindEndDateInList(candidiate_end_dates);
        if (current_idx != -1) {
          EndDateMonthDayComboBox.SelectedIndex = current_idx;
          return;
        }
      }
      SetComboBoxLastItemSelected(EndDateMonthDayComboBox);
    }




    /// <summary>
    /// Parses the selected year text and falls back to the controller's begin year when parsing
    /// fails.
    /// </summary>
    private int GetBeginYear() {
      int output_year_int = ConvertItemStringToYear(BeginDateYearComboBox.SelectedItem.ToString(), out bool is_year_valid);
      if (!is_year_valid) {
        return BeginDate.Year;
      }
      return output_year_int;
    }

    /// <summary>
    /// Parses the selected end year, falling back to the controller's end year when the text is not
    /// a valid year.
    /// </summary>
    private int GetEndYear() {
      int output_year_int = ConvertItemStringToYear(EndDateYearComboBox.SelectedItem.ToString(), out bool is_year_valid);
      if (!is_year_valid) {
        return EndDate.Year;
      }
      return output_year_int;
    }

    /// <summary>
    /// Tries to convert year in string format
    /// </summary>
    /// <param name="item">Year in string</param>
    /// <param name="is_year_valid"></param>
    /// <returns>If a year is not valid returns int.MaxValue</returns>
    private static int ConvertItemStringToYear(string item, out bool is_year_valid) {
      // Only 0 to 9999 count as valid: "2021" gives 2021 and true, while "abc" or "10000" give
      // int.MaxValue and false.
      is_year_valid = false;
      if (!int.TryParse(item, out int year) || year < 0 || year > 9999) {
        return int.MaxValue;
      }
      is_year_valid = true;
      return year;

    }

    /// <summary>
    /// Does nothing on an empty box, so no SelectionChanged is raised.
    /// </summary>
    private static void SetComboBoxLastItemSelected(ComboBox combox) {
      if (combox.Items.Count > 0) {
        combox.SelectedIndex = ( combox.Items.Count - 1 );
      }
    }

    private static void SetComboBoxFirstItemSelected(ComboBox combox) {
      if (combox.Items.Count > 0) {
        combox.SelectedIndex = 0;
      }
    }


    /// <summary>
    /// Result is set before Okay() so callers reading it after close see SUCCESS.
    /// </summary>
    public void OkayButtonHandler(object sender, EventArgs e) {
      Result = ImportResult.SUCCESS;
      Okay();
    }

    public void CancelButtonHandler(object sender, EventArgs e) {
      Result = ImportResult.CANCEL;
      Cancel();
    }
    #endregion

    /// <summary>
    /// Copies X and Y into a new Point2D, so later clicks do not change a point already returned.
    /// </summary>
    public Point2D GetReferencePoint() {
      return new Point2D(_referencePos.X, _referencePos.Y);
    }

    #region ReferencePoint Selection
    /// <summary>
    /// Only left clicks count, and when no vertex is found the previous reference point stays.
    /// </summary>
    private void ViewPortModel_MouseClick(object sender, Forms.MouseEventArgs args) {
      if (args.Button != Forms.MouseButtons.Left ) {
        return;
      }
      _ViewPortModel.FindClosestVertex(args.Location, 1d, out Point3D vertex);
      if (vertex == null) {
        return; 
      }
      _referencePos.X = vertex.X;
      _referencePos.Y = vertex.Y;
    }
    #endregion
  }

}
