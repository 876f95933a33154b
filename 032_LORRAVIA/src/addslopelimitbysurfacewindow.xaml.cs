/*
 * Adds or edits slope limits tied to surfaces picked in an embedded surface-selection control. The
 * add constructor takes candidate and temporary geometry plus a count of existing limits; the edit
 * constructor takes one geometry with its existing SlopeLimitData. The window's DataContext is a
 * SlopeLimitSurfaceViewModel holding the template sld, while the embedded control has its own
 * GenericBySurfaceDialogViewModel. On OK, the name and colour are copied from the control into the
 * template, and in add mode one SlopeLimitData is produced per selected surface.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UnitParsingConverter;
using LORRAVIA.UserInterface;

namespace LORRAVIA {
    /// <summary>
    /// Interaction logic for addslopelimitbysurfacewindow.xaml
    /// </summary>
    public partial class AddSlopeLimitBySurfaceWindow : ModelessWindow {

        /// <summary>
        /// Assigned only in add mode by the custom OK handler; nothing in edit mode sets it.
        /// </summary>
        public List<SlopeLimitData> SlopeLimitsData { get; protected set; }
        private GenericBySurfaceUserControl surfaceUserControl;
        /// <summary>
        /// Guards the type combo's selection handler while the constructors run InitializeComponent
        /// and build the embedded control.
        /// </summary>
        bool isInitializing = false;
        public GenericBySurfaceDialogViewModel userControlViewModel;

        public AddSlopeLimitBySurfaceWindow(Window parent, ICAD3DProject proj,
            IEnumerable<GeometryNode> surface_geometry,
            List<PrimitiveGeomNode> temp_geometry,
            int num_slope_limits,
            SlopeLimitSurfaceViewModel viewModel
            ) : base(parent, true) {

            isInitializing = true;
            DataContext = viewModel;
            InitializeComponent();
            userControlViewModel = new GenericBySurfaceDialogViewModel(proj.GeomGraph, surface_geometry, temp_geometry, enable_colour: true);
            surfaceUserControl = new GenericBySurfaceUserControl(
                             viewModel: userControlViewModel,
                            num_slope_limits);
            UserControlPlaceholder.Children.Add(surfaceUserControl);

            // Initialize the colour
            surfaceUserControl.init_add(SlopeLimitData.getSlopeLimitColor(SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE), "Slope Limit");
            isInitializing = false;
        }

        public AddSlopeLimitBySurfaceWindow(Window parent, ICAD3DProject proj,
            GeometryNode selected_geometry,
            SlopeLimitData property, 
            SlopeLimitSurfaceViewModel viewModel
            ) : base(parent, true) {

            DataContext = viewModel;
            isInitializing = true;
            InitializeComponent();
            userControlViewModel = new GenericBySurfaceDialogViewModel(proj.GeomGraph, selected_geometry, property, enable_colour: true);
            
            // Edit mode passes 0 where add mode passes num_slope_limits.
            surfaceUserControl = new GenericBySurfaceUserControl(
                             viewModel: userControlViewModel, 0);
            UserControlPlaceholder.Children.Add(surfaceUserControl);
            isInitializing = false;
        }

        /// <summary>
        /// Handles the colour update on changing slope limit type
        /// </summary>
        private void SlopeLimitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // While InitializeComponent runs, surfaceUserControl is still null, so a selection
            // event raised by the bindings would fail at SetPropColour without this early return.
            if (isInitializing) {
                return;
            }

            // The combo holds display strings, so EnumViewConverter.ConvertBack maps the selected
            // text back to a SlopeLimitType before its colour is looked up.
            var prop_type = (SlopeLimitData.SlopeLimitType)new EnumViewConverter().ConvertBack(SlopeLimitTypeComboBox.SelectedValue as string, typeof(SlopeLimitData.SlopeLimitType), null, null);
            surfaceUserControl.SetPropColour(SlopeLimitData.getSlopeLimitColor(prop_type));
        }

        private void customOkayButtonHandler(object sender, RoutedEventArgs e) {
            // The order is parameter validation, then the embedded control's OnOkay, then the view
            // model's property check. Any failure returns without reaching okayButtonHandler.
            var valid_params = ValidateParameters();
            if (!valid_params) {
                return;
            }
            userControlViewModel.OnOkay(sender);

            if (!(DataContext as SlopeLimitSurfaceViewModel).CheckSlopeLimitProperties()) {
                return;
            }            

            (DataContext as SlopeLimitSurfaceViewModel).sld.Name = surfaceUserControl.GetPropName();
            (DataContext as SlopeLimitSurfaceViewModel).sld.Colour = surfaceUserControl.GetPropColour();

            // In edit mode only the template updated above changes, and no list is built.
            if (!userControlViewModel.editMode) {
                SlopeLimitsData = new List<SlopeLimitData>();
                // set the name
                int num_new_surfaces = userControlViewModel.SelectedSurfaces.Count + userControlViewModel.SelectedTempSurfaces.Count;
                // A single surface keeps the name typed in the control; several surfaces get
                // numbered names instead.
                if (num_new_surfaces == 1) {
                    // Each entry is a new SlopeLimitData built from the template and given its
                    // properties, so the list holds its own instances rather than the view model's
                    // sld.
                    SlopeLimitData sld = new SlopeLimitData((DataContext as SlopeLimitSurfaceViewModel).sld);
                    sld.copyProperties((DataContext as SlopeLimitSurfaceViewModel).sld);
                    SlopeLimitsData.Add(sld);

                } else {
                    for (var i = 0; i < num_new_surfaces; i++) {
                        // Numbering continues after the existing count, e.g. 4 existing and 2 new
                        // give "Slope Limit 5" and "Slope Limit 6".
                        string new_surface_name = "Slope Limit " + (surfaceUserControl.num_existing_surfaces + i + 1);
                        SlopeLimitData sld = new SlopeLimitData((DataContext as SlopeLimitSurfaceViewModel).sld);
                        sld.copyProperties((DataContext as SlopeLimitSurfaceViewModel).sld);
                        sld.Name = new_surface_name;
                        SlopeLimitsData.Add(sld);
                    }
                }
            }
            // The base OK path runs only after every check has passed and, in add mode, the list
            // has been built.
            okayButtonHandler(sender, e);
        }
    }
}
