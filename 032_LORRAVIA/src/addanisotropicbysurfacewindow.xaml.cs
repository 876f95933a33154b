/*
 * Hosts a GenericBySurfaceUserControl in a modeless dialog that either creates new anisotropic
 * surface properties or edits one existing property. The add constructor builds the view model
 * from the candidate surfaces and temporary geometry and primes the control with the default
 * colour and base name, leaving AnisotropicsData empty. The edit constructor seeds
 * AnisotropicsData with one entry made from the given property. On OK the parameters are
 * validated, the view model commits the selection, and AnisotropicsData is filled or updated from
 * the control's name and colour before the dialog closes.
 */
using LORRAVIA.UserInterface;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class AddAnisotropicBySurfaceWindow : ModelessWindow
    {
        /// <summary>
        /// Project kept so that the AnisotropicSurfaceData entries created in the OK handler can be
        /// built with it.
        /// </summary>
        CAD3DProject _proj;

        private GenericBySurfaceUserControl surfaceUserControl;
        public GenericBySurfaceDialogViewModel userControlViewModel;
        public List<AnisotropicSurfaceData> AnisotropicsData { get; protected set; }
        
            public AddAnisotropicBySurfaceWindow(Window parent, CAD3DProject proj, IEnumerable<GeometryNode> surface_geometry,List<PrimitiveGeomNode>temp_geometry
                , int num_anisotropics) : base(parent, true)
        {
            _proj = proj;
            InitializeComponent();

            userControlViewModel = new GenericBySurfaceDialogViewModel(proj.GeomGraph, surface_geometry,temp_geometry,true);
            surfaceUserControl = new GenericBySurfaceUserControl(userControlViewModel, num_anisotropics);

            UserControlPlaceholder.Children.Add(surfaceUserControl);

            AnisotropicsData =new List<AnisotropicSurfaceData>();
            surfaceUserControl.init_add(AnisotropicSurfaceData.getDefaultColor(), "Anisotropic Surface");

        }

        public AddAnisotropicBySurfaceWindow(Window parent, CAD3DProject proj, GeometryNode selected_geometry, AnisotropicSurfaceData property) : base(parent, true)
        {
            _proj = proj;
            InitializeComponent();

            userControlViewModel = new GenericBySurfaceDialogViewModel(proj.GeomGraph, selected_geometry, property, true);
            surfaceUserControl = new GenericBySurfaceUserControl(userControlViewModel, 0); // no way of editing number of anisotropics for an existing one

            UserControlPlaceholder.Children.Add(surfaceUserControl);

            AnisotropicsData =new List<AnisotropicSurfaceData>();
            // The list holds a new AnisotropicSurfaceData built from property and then given its
            // values through copyFrom; this entry is the one the OK handler later renames and
            // recolours.
            AnisotropicSurfaceData data = new AnisotropicSurfaceData(property, proj);
            data.copyFrom(property);
            AnisotropicsData.Add(data);
        }

        // Make sure to set the anisotropic's colour and name back inside the AnisotropicsData list of this object
        private void customOkayButtonHandler(object sender, RoutedEventArgs e)
        {
            // A failed validation returns early, leaving the dialog open and both the view model
            // and AnisotropicsData untouched.
            if (!ValidateParameters())
            {
                return;
            }
            userControlViewModel.OnOkay(sender);

            if (userControlViewModel.editMode)
            {
                // In edit mode the list is expected to hold the entry seeded by the edit
                // constructor; First() throws if it is empty.
                PropertyData prop = AnisotropicsData.First();
                prop.Name = surfaceUserControl.GetPropName();
                prop.Colour = surfaceUserControl.GetPropColour();
            }
            else
            {
                int num_selected = userControlViewModel.SelectedSurfaces.Count + userControlViewModel.SelectedTempSurfaces.Count;
                // Real and temporary surfaces are counted together; exactly one selection gets the
                // name typed in the control rather than a numbered one.
                if (num_selected == 1)
                {
                    AnisotropicsData.Clear();
                    AnisotropicsData.Add(new AnisotropicSurfaceData(surfaceUserControl.GetPropName(), surfaceUserControl.GetPropColour(), _proj));
                }
                else
                {
                    for (int i = 0; i < num_selected; i++)
                    {
                        // Numbering continues after the existing surface count. With 3 existing
                        // surfaces and 2 selected, the names are "Anisotropic Surface 4" and
                        // "Anisotropic Surface 5".
                        string print_name = "Anisotropic Surface " + (surfaceUserControl.num_existing_surfaces + i + 1).ToString();
                        AnisotropicsData.Add(new AnisotropicSurfaceData(print_name, surfaceUserControl.GetPropColour(), _proj));
                    }
                }
            }

            this.Okay();
        }
    }
}
