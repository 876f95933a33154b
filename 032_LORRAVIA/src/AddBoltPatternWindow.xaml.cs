/*
 * Hosts an AddBoltPatternUCVM in a window and connects the two. The constructor gives the view
 * model this window, binds to it, sets the title from its edit flag, and subscribes to its three
 * warning events. Each warning opens an error popup at the top-left corner of a tab. When the view
 * model raises Closing the window closes. When the window has closed, it unregisters the tab names
 * and cleans up the view model. Once loaded, the window refreshes the preview and fits all
 * viewports.
 */
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA {
    public partial class AddBoltPatternWindow : ModelessGeometryWindow {

        #region Fields

        #endregion Fields

        #region Constructors

        public AddBoltPatternUCVM viewModel;
        public AddBoltPatternWindow(AddBoltPatternUCVM viewModel_, Window parent, CAD3DGraph graph) : base(parent, graph.GlobalOffset)
        {
            viewModel = viewModel_;
            viewModel.SetParentWindow(this);
            DataContext = viewModel;
            InitializeComponent();

            Title = viewModel.IsEdit ? "Edit Bolt Pattern" : "Add Bolt Pattern";
            this.Loaded += AddBoltPatternWindow_Loaded;
            viewModel.datasize_warning += showDataSizeWarning;
            viewModel.polyline_coords_warning += showPolyCoordsWarning;
            viewModel.start_pt_warning += showStartPtWarning;
            viewModel.Closing += (o, e) => this.Close();
            Closed += AddBoltPatternWindow_Closing;
        }

        private void AddBoltPatternWindow_Closing(object sender, EventArgs args)
        {
            // Both tab names are unregistered before the view model is cleaned up.
            UnregisterName("TabItemProperties"); //for tab controller UI bug
            UnregisterName("TabItemShape");
            viewModel.Cleanup();
        }

        private void showDataSizeWarning()
        {
            // Any exception thrown while placing or showing the popup is caught and dropped, so
            // the warning event handler itself never throws.
            try
            {
                // The message inserts the view model's bolt-count threshold.
                NotificationWindow notif = new NotificationWindow(TabItemProperties.PointToScreen(new Point(0,0)), String.Format("Number of bolt location exceeds {0}. Please check Spacing and Shape", AddBoltPatternUCVM.BOLT_NUM_THRESHOLD), this, "Error", false, false, true);
                notif.Show();
            }
            catch (Exception e)
            {
            }
        }
        private void showPolyCoordsWarning()
        {
            try
            {
                NotificationWindow notif = new NotificationWindow(TabItemShape.PointToScreen(new Point(0, 0)), "Support area must have at least three points.", this, "Error", false, false, true);
                notif.Show();
            }
            catch (Exception e)
            {
            }
        }

        private void showStartPtWarning()
        {
            try
            {
                NotificationWindow notif = new NotificationWindow(TabItemProperties.PointToScreen(new Point(0, 0)), "Starting bolt sampling point is outside Region. Please check Pattern Offset, Base Point and Shape.", this, "Error", false, false, true);
                notif.Show();
            }
            catch (Exception e)
            {
            }
        }
        private void AddBoltPatternWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Both calls are null-conditional, and the preview is refreshed before the viewports
            // are zoomed to fit.
            viewModel?.updatePreview();
            viewModel?.mainwindow_viewportLayout?.ZoomFitOnAllViewports(5);
        }
        #endregion Constructors
    }
}
