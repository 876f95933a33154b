/*
 * Lets the user choose one property to import and, for the deformation entry, a begin/end date
 * range, while previewing the points as a point cloud. The user also picks a reference point by
 * typing it or by clicking a vertex. The constructor fills the property list, builds an Eyeshot
 * model inside `GeometryImportHost`, creates the preview entity through the long-action handler
 * and seeds the reference point from the first point. Date lists cascade through selection
 * handlers: the begin year drives the begin month-day list and the end-year list, and the end year
 * drives the end month-day list. Each month-day choice is pushed into `DatesController` by index,
 * and that controller backs `BeginDate` and `EndDate`. `Result` starts as `CANCEL` and becomes
 * `SUCCESS` only through the okay handler.
 */
using LORRAVIA.UserInterface;
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Controls;
using System;
using devDept.Geometry;
using System.Linq;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for TreAltamiraImportWindow.xaml
    /// </summary>
    public partial class TreAltamiraImportWindow : ModelessGeometryWindow
    {
        #region Enums
        /// <summary>
        /// Outcome read by the caller after the window closes; the constructor sets `CANCEL` and
        /// the button handlers set `SUCCESS` or `CANCEL`.
        /// </summary>
        public enum ImportReuslt
        {
            SUCCESS,
            CANCEL,
            ERROR
        }
        #endregion

        /// <summary>
        /// Inserted as the first property item when dates exist. The selection handler compares it
        /// with the value mapped back through `GetDbfColumnNameByFullName`, so that mapping must
        /// return this text unchanged for the date controls to enable.
        /// </summary>
        public const String DeformationPropertyName = "Deformation";

        public ImportReuslt Result { get; private set; }
        /// <summary>
        /// Read from `_dates_controller`, which exists only when the constructor received a
        /// non-null date list.
        /// </summary>
        public DateTime BeginDate { get { return _dates_controller.BeginDate; } }
        public DateTime EndDate { get { return _dates_controller.EndDate;} }
        public String SelectedProperty { get; private set; }
        /// <summary>
        /// Gives the displayed full name, whereas `SelectedProperty` holds the column name mapped
        /// back from it.
        /// </summary>
        public String SelectedPropertyFullname { get { return this.PropertiesComboBox.SelectedItem.ToString(); } }

        public ILongActionHandler LongActionHandler { get; }

        private devDept.Eyeshot.Model _ViewPortModel;
        private readonly DatesController _dates_controller;
        private readonly List<Point4D> _coordinate_points;

        #region Initialization
        public TreAltamiraImportWindow(List<Point4D> all_points, List<String> all_properties, List<DateTime> all_dates, ILongActionHandler long_action_handler)
        {
            InitializeComponent();

            // A null date list means no controller, no deformation entry in the property list and
            // disabled date combo boxes.
            bool has_dates = all_dates != null;
            if (has_dates)
            {
                _dates_controller = new DatesController(all_dates);
            }

            FillPropertiesComboBoxItems(all_properties, has_dates);
            // Applied after the property list is filled, so the date combos end up enabled exactly
            // when dates were supplied.
            SetDatesSelectionEnabledState(has_dates);
            InitEyeshotView();

            _coordinate_points = all_points;

            // Defaults to cancel, so closing the window any way other than the okay button reports
            // `CANCEL`.
            Result = ImportReuslt.CANCEL;
            LongActionHandler = long_action_handler;

            // Zooming waits for `Loaded` so the fit uses the hosted control's real size and
            // includes the preview entity.
            Loaded += EntityZoomFit;

            // Build preview entity
            if (_coordinate_points != null && _coordinate_points.Count > 0)
            {
                // The work delegate reads `_coordinate_points` itself, so the event args carry no
                // argument.
                DoWorkEventArgs e = new DoWorkEventArgs(null);
                LongActionHandler.SetupLongAction("Importing shapefile coordinates", true);
                LongActionHandler.DoLongAction(BuildEntity, e);
            }

            // The first point seeds the reference-point boxes; only its X and Y are used.
            Point4D first_point = all_points.First();
            SetRenferencePointTextBoxesText(first_point.X, first_point.Y);
        }

        private void InitEyeshotView()
        {
            // Create model and assign to EyeshotViewer control
            _ViewPortModel = new devDept.Eyeshot.Model();
            _ViewPortModel.Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");

            _ViewPortModel.Rendered = new DisplayModeSettingsRendered(true, edgeColorMethodType.EntityColor, Color.Black, 1f, 2f, silhouettesDrawingType.Never, false, devDept.Graphics.shadowType.None);

            // The settings below go through `ActiveViewport`, which here is the only viewport, the
            // one just added.
            _ViewPortModel.Viewports.Add(MakeViewPort());
            _ViewPortModel.Viewports[0].InitialView = devDept.Eyeshot.viewType.Front;
            _ViewPortModel.ActiveViewport.Background.BottomColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
            _ViewPortModel.ActiveViewport.Background.TopColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
            _ViewPortModel.ActiveViewport.Grid.Visible = false;
            _ViewPortModel.ActiveViewport.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.TopCenter;
            _ViewPortModel.ActiveViewport.OriginSymbol.Visible = true;
            _ViewPortModel.Zoom.Enabled = true;
            _ViewPortModel.Dock = System.Windows.Forms.DockStyle.Fill;
            // Rotation is disabled on both the model and the viewport, so the preview stays a
            // front view that can only be zoomed and panned.
            _ViewPortModel.Rotate.Enabled = false;
            // Left clicks on the preview pick the reference point, handled in
            // `ViewPortModel_MouseClick`.
            _ViewPortModel.MouseClick += ViewPortModel_MouseClick;
            // The Eyeshot model is a Windows Forms control, so it is placed in the WPF host's
            // `Child`.
            GeometryImportHost.Child = _ViewPortModel;
        }

        private void BuildEntity(object sender, DoWorkEventArgs e)
        {
            // Only X, Y and Z of each `Point4D` go into the preview; the fourth component is not
            // used.
            List<Point3D> points = new List<Point3D>();
            foreach (Point4D p in _coordinate_points)
            {
                points.Add(new Point3D(p.X, p.Y, p.Z));
            }
            PointCloud point_cloud_ent = new PointCloud(points);

            if (point_cloud_ent == null)
            {
                throw new Exception("Failed building an entity.");
            }

            point_cloud_ent.Color = Color.Green;
            point_cloud_ent.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;

            // The following part should run in GUI thread
            if (sender is RFCBackgroundWorker bw)
                bw.LongActionHandler.ExecOnGUI(new Action(() =>
                {
                    // Adding entities to model
                    _ViewPortModel.Entities.Add(point_cloud_ent);
                }));
            else
                _ViewPortModel.Entities.Add(point_cloud_ent);
        }

        //this method will force zoom on screen
        private void EntityZoomFit(object sender, RoutedEventArgs e)
        {
            _ViewPortModel.ZoomFit();
        }

        private static Viewport MakeViewPort()
        {
            Camera my_cam = new Camera(new devDept.Geometry.Point3D(0, 0, 0),
                                        147.11380000000003,
                                         new devDept.Geometry.Quaternion(0,
                                                                        0,
                                                                        -0.707106781186547,
                                                                        0.707106781186548),
                                          devDept.Graphics.projectionType.Perspective,
                                          50,
                                          0.3466946771083995
                                      );

            Viewport my_viewport = new Viewport()
            {
                DisplayMode = devDept.Eyeshot.displayType.Rendered,
                Camera = my_cam
            };

            my_viewport.ViewCubeIcon.Visible = false;
            my_viewport.CoordinateSystemIcon.Visible = true;
            my_viewport.ToolBar.Visible = true;
            my_viewport.OriginSymbol.Visible = false;
            my_viewport.Rotate.Enabled = false;

            // Hides every toolbar button except zoom-fit and pan, which matches the disabled
            // rotation.
            foreach (devDept.Eyeshot.ToolBarButton but in my_viewport.ToolBar.Buttons)
            {
                if (((but is ZoomFitToolBarButton) || (but is PanToolBarButton)))
                    but.Visible = true;
                else
                    but.Visible = false;
            }

            my_viewport.InitialView = devDept.Eyeshot.viewType.Front;

            return my_viewport;
        }

        #region Table header text entry fields
        private void FillPropertiesComboBoxItems(List<String> all_properties, bool has_dates)
        {
            if (has_dates)
            {
                // Added first, so it takes index 0 and is the default selection whenever dates
                // exist.
                PropertiesComboBox.Items.Add(DeformationPropertyName);
            }

            foreach (String prop in all_properties)
            {
                // Items show full names; `GetDbfColumnNameByFullName` maps them back when a
                // selection is read.
                String featured_prop_name = UIDisplayUtility.GetFullNameByDbfColumnName(prop);
                PropertiesComboBox.Items.Add(featured_prop_name);
            }

            // `all_properties` must be non-null, and the list must end up non-empty, because the
            // selected item is dereferenced here.
            PropertiesComboBox.SelectedIndex = 0;
            // This holds the column name, the same form the selection handler sets.
            SelectedProperty = UIDisplayUtility.GetDbfColumnNameByFullName(PropertiesComboBox.SelectedItem.ToString());
        }

        private void SetDatesSelectionEnabledState(bool enabled)
        {
            BeginDateYearComboBox.IsEnabled = enabled;
            BeginDateMonthDayComboBox.IsEnabled = enabled;
            EndDateYearComboBox.IsEnabled = enabled;
            EndDateMonthDayComboBox.IsEnabled = enabled;
        }

        private void PropertiesComboBox_SelectionChanged(object sender, EventArgs e)
        {
            // A cleared selection nulls `SelectedProperty` and leaves the date lists as they are.
            if (PropertiesComboBox.SelectedItem == null)
            {
                SelectedProperty = null;
                return;
            }

            SelectedProperty = UIDisplayUtility.GetDbfColumnNameByFullName(PropertiesComboBox.SelectedItem.ToString());
            bool has_dates = SelectedProperty == DeformationPropertyName;

            SetDatesSelectionEnabledState(has_dates);

            if (has_dates)
            {
                // Only the begin years are filled here; the other lists follow from the selection
                // handlers. Switching to any other property clears all four lists, so choosing
                // deformation again refills them from empty.
                FillDatesComboBoxItmes(_dates_controller.AllDates);
            }
            else
            {
                ClearDates();
            }
        }

        private void FillDatesComboBoxItmes(List<DateTime> all_dates)
        {
            List<int> all_years = _dates_controller.GetAllYears();
            // Fill begin date combo box
            SetBeginDateYearComboBox(all_years);
        }

        private void SetBeginDateYearComboBox(List<int> all_years)
        {
            foreach (int year in all_years)
            {
                BeginDateYearComboBox.Items.Add(year);
            }

            // Selecting the first year is what starts the cascade, through the begin-year
            // selection handler, into the begin month-day and end-year lists.
            SetComboBoxFirstItemSelected(BeginDateYearComboBox);
        }

        private void ClearDates()
        {
            EndDateMonthDayComboBox.Items.Clear();
            EndDateYearComboBox.Items.Clear();
            BeginDateMonthDayComboBox.Items.Clear();
            BeginDateYearComboBox.Items.Clear();
        }

        private void BeginDateYearComboBox_SelectionChanged(object sender, EventArgs e)
        {
            // `SelectedItem` is null while the list is being cleared, and no refresh runs then.
            if (BeginDateYearComboBox.SelectedItem != null)
            {
                RefreshBeginDateMonthDayComboBoxItems();
                RefreshEndYearComboBoxItems();
            }
        }

        private void BeginDateMonthDayComboBox_SelectionChanged(object sender, EventArgs e)
        {
            if (BeginDateMonthDayComboBox.SelectedItem != null)
            {
                // Items were added in the order returned by `GetBeginDatesCandidates`, so the
                // combo index is also the index into that candidate list.
                _dates_controller.SetBeginDateByIndex(BeginDateMonthDayComboBox.SelectedIndex);
            }

            if (EndDateYearComboBox.SelectedItem != null)
            {
                // A begin-date change keeps the current end date selected when it is still among
                // the new candidates.
                RefreshEndDateMonthDayComboBoxItems(GetBeginYear() == GetEndYear(), true);
            }
        }

        private void EndDateYearComboBox_SelectionChanged(object sender, EventArgs e)
        {
            if (EndDateYearComboBox.SelectedItem == null)
            {
                return;
            }

            // A new end year does not try to keep the old end date; the last candidate ends up
            // selected.
            RefreshEndDateMonthDayComboBoxItems(GetBeginYear() == GetEndYear(), false);
        }

        private void EndDateMonthDayComboBox_SelectionChanged(object sender, EventArgs e)
        {
            if (EndDateMonthDayComboBox.SelectedItem != null)
            {
                _dates_controller.SetEndDateByIndex(EndDateMonthDayComboBox.SelectedIndex);
            }
        }

        private void RefreshBeginDateMonthDayComboBoxItems()
        {
            BeginDateMonthDayComboBox.Items.Clear();

            // Candidates for the selected begin year only, shown as text produced by
            // `GetDateString`.
            foreach (DateTime date in _dates_controller.GetBeginDatesCandidates(GetBeginYear()))
            {
                BeginDateMonthDayComboBox.Items.Add(UIDisplayUtility.GetDateString(date));
            }

            SetComboBoxFirstItemSelected(BeginDateMonthDayComboBox);
        }

        private void RefreshEndYearComboBoxItems()
        {
            int begin_year = GetBeginYear();
            // Taken from the controller, so before any end-date choice this is the controller's
            // initial end date.
            int current_end_year = EndDate.Year;

            // Example: years 2016 to 2019, begin 2018, current end 2019. The list becomes 2018,
            // 2019, and when 2019 is added it is the last item, so selecting the last item selects
            // the current end year.
            if (current_end_year >= begin_year)
            {   
                // Refill end year items from the begin year on - ...2017, 2018, 2019
                // and keep the current end year selected,
                // because begin date must be less or equal to end date
                EndDateYearComboBox.Items.Clear();

                foreach (var date_year in BeginDateYearComboBox.Items)
                {
                    // The year items are ints, so their text parses back unless an item holds
                    // something else; the first such item stops the refill and leaves the list
                    // partly filled.
                    var year = ConvertItemStringToYear(date_year.ToString(), out var is_year_valid);
                    if (!is_year_valid)
                    {
                        Console.WriteLine("Year is invalid.");
                        return;
                    }

                    if (year >= begin_year)
                    {
                        EndDateYearComboBox.Items.Add(year);
                    }

                    if (year == current_end_year)
                    {
                        SetComboBoxLastItemSelected(EndDateYearComboBox);
                    }
                }

                // When both years are equal, the end-date list is rebuilt with the dependency on
                // the begin date and the current end date kept if present.
                if (current_end_year == begin_year)
                {
                    RefreshEndDateMonthDayComboBoxItems(true, true);
                }
            }
            else
            {
                // End year is before the begin year, just select the last year available
                EndDateYearComboBox.Items.Clear();

                foreach (var date_year in BeginDateYearComboBox.Items)
                {
                    var year = ConvertItemStringToYear(date_year.ToString(), out var is_year_valid);
                    if (!is_year_valid)
                    {
                        Console.WriteLine("Year is invalid.");
                        return;
                    }
                    if (year >= begin_year)
                    {
                        EndDateYearComboBox.Items.Add(year);
                    }
                }

                SetComboBoxLastItemSelected(EndDateYearComboBox);
            }

        }

        private void RefreshEndDateMonthDayComboBoxItems(bool depends_on_begin_date, bool keeps_current_selected_idx)
        {
            EndDateMonthDayComboBox.Items.Clear();

            // Whether the end candidates depend on the begin date is passed through to the
            // controller unchanged.
            List<DateTime> all_date_days = _dates_controller.GetEndDatesCandidates(GetEndYear(), depends_on_begin_date);
            foreach (DateTime date in all_date_days)
            {
                EndDateMonthDayComboBox.Items.Add(UIDisplayUtility.GetDateString(date));
            }

            if (keeps_current_selected_idx)
            {
                // `FindEndDateInList` gives -1 when the current end date is missing from the new
                // list; selection then falls back to the last candidate.
                int idx = _dates_controller.FindEndDateInList(all_date_days);
                if (idx != -1)
                {
                    EndDateMonthDayComboBox.SelectedIndex = idx;
                    return;
                }
            }

            SetComboBoxLastItemSelected(EndDateMonthDayComboBox);
        }

        private int GetBeginYear()
        {
            // Needs a selected item; if its text is not a valid year, the controller's begin year
            // is used instead.
            var year = ConvertItemStringToYear(BeginDateYearComboBox.SelectedItem.ToString(), out var is_year_valid);
            return is_year_valid ? year : _dates_controller.BeginDate.Year;
        }

        private int GetEndYear()
        {
            var year = ConvertItemStringToYear(EndDateYearComboBox.SelectedItem.ToString(), out var is_year_valid);
            return is_year_valid ? year : _dates_controller.EndDate.Year;
        }

        private static int ConvertItemStringToYear(String item, out bool is_year_valid)
        {
            is_year_valid = false;
            // Accepts 0 to 9999. For example, "2018" gives (2018, true), while "abc" or "12000"
            // give (`Int32.MaxValue`, false); callers must check the flag, not the returned value.
            if (!int.TryParse(item, out int year) || year < 0 || year > 9999)
            {
                return Int32.MaxValue;
            }

            is_year_valid = true;
            return year;
        }

        private static void SetComboBoxLastItemSelected(System.Windows.Controls.ComboBox combox)
        {
            // An empty list leaves the selection unchanged.
            if (combox.Items.Count > 0)
            {
                combox.SelectedIndex = combox.Items.Count - 1;
            }
        }

        private static void SetComboBoxFirstItemSelected(System.Windows.Controls.ComboBox combox)
        {
            if (combox.Items.Count > 0)
            {
                combox.SelectedIndex = 0;
            }
        }
        #endregion // Table header text entry fields

        public void OkayButtonHandler(object sender, EventArgs e)
        {
            Result = ImportReuslt.SUCCESS;
            Okay();
        }

        public void CancelButtonHandler(object sender, EventArgs e)
        {
            Result = ImportReuslt.CANCEL;
            Cancel();
        }

        public void SetRenferencePointTextBoxesText(double x, double y)
        {
            try
            {
                // Formatting failures from either box end in the message box instead of
                // propagating.
                ReferencePointXTextBox.Text = UIDisplayUtility.ConvertReferencePointValueToText(x);
                ReferencePointYTextBox.Text = UIDisplayUtility.ConvertReferencePointValueToText(y);
            }
            catch (Exception)
            {
                ShowInvalidReferencePointInputMessageBox();
            }
        }
        
        public Point2D GetReferencePoint()
        {
            try
            {
                return new Point2D(Convert.ToDouble(ReferencePointXTextBox.Text),
                                    Convert.ToDouble(ReferencePointYTextBox.Text));
            }
            catch (Exception)
            {
                Console.WriteLine("Reference point must be a valid number.");
                return new Point2D();
            }
        }

        private void ViewPortModel_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;

            // `p` stays null when no vertex is found near the click, and nothing changes then.
            _ViewPortModel.FindClosestVertex(e.Location, 1.0f, out Point3D p);

            if (p == null) return;

            // Only X and Y of the picked vertex are written; Z is dropped.
            SetRenferencePointTextBoxesText(p.X, p.Y);
        }

        private void ReferencePointTextBox_TextChanged(object sender, EventArgs e)
        {
            if (sender is RangedValidatedTextBox textBox)
            {
                if (!VerifyReferencePointTextBoxesText(textBox.Text))
                {
                    ShowInvalidReferencePointInputMessageBox();
                    // The replacement text "0.0" passes the check, so the change it raises again
                    // does not show a second message.
                    textBox.Text = "0.0";
                }
            }
        }

        private static bool VerifyReferencePointTextBoxesText(string text)
        {
            return double.TryParse(text, out var double_value);
        }

        private static void ShowInvalidReferencePointInputMessageBox()
        {
            System.Windows.MessageBox.Show("Reference point must be valid numbers.");
        }
        #endregion // Initialization
    }
}
