/*
 * Lets the user name and colour a new item built from one or more surfaces, using a
 * GenericBySurfaceDialogViewModel as the DataContext. init_add needs that view model in place, as
 * the constructor sets it. It reads which surfaces are flagged selected, fills the view model's
 * selection lists, and picks what the surface combo box shows and the default name.
 * SurfaceComboBox_SelectionChanged then keeps a single selected surface in step with the combo
 * box. The Get and Set methods read and write the name box and colour picker directly rather than
 * the view model.
 */
using Dallatix;
using LORRAVIA.UserInterface;
using System;
using System.Collections;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for GenericBySurface.xaml
    /// </summary>
    public partial class GenericBySurfaceUserControl : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not a GenericBySurfaceDialogViewModel; init_add returns
        /// early in that case.
        /// </summary>
        private GenericBySurfaceDialogViewModel ViewModel
        {
            get { return DataContext as GenericBySurfaceDialogViewModel; }
        }

        /// <summary>
        /// Count of surfaces that already exist, used so default names start numbering one past it.
        /// </summary>
        public int num_existing_surfaces;

        public GenericBySurfaceUserControl(GenericBySurfaceDialogViewModel viewModel, int num_surfaces = 0)
        {
            InitializeComponent();
            DataContext = viewModel;
            num_existing_surfaces = num_surfaces;
        }


        public void init_add(Color default_color, string name_prop)
        {
            if (ViewModel == null)
                return;

            // index ends as the position of the first surface flagged IsSelected, or -1 when none
            // is; each flagged surface is appended to SelectedSurfaces and locks the combo box.
            var index = -1;
            for (var i=0; i<ViewModel.Surfaces.Count; i++)
            {
                if (ViewModel.Surfaces[i].IsSelected)
                {
                    if (index < 0)
                        index = i;
                    ViewModel.SelectedSurfaces.Add(ViewModel.Surfaces[i]);
                    ViewModel.EnableSurfaceSelection = false;
                }
            }

            // Temporary surfaces count toward the total, so one ordinary plus one temporary
            // selection takes the multiple-surface branch.
            var selectedSurfaceCount = ViewModel.SelectedSurfaces.Count + ViewModel.SelectedTempSurfaces.Count;
            if (selectedSurfaceCount <= 1 )
            {
                if (ViewModel.SelectedTempSurfaces.Count == 0)
                {
                    // With nothing flagged the first surface is used, and it is flagged and put in
                    // SelectedSurfaces so the surface shown is also the one selected.
                    index = Math.Max(index, 0);
                    if(ViewModel.Surfaces.Any() && ViewModel.Surfaces.ValidIndex(index))
                    {
                        SurfaceComboBox.SelectedItem = ViewModel.Surfaces[index];
                        ViewModel.Surfaces[index].IsSelected = true;
                        if (!ViewModel.SelectedSurfaces.Any())
                        {
                            ViewModel.SelectedSurfaces.Add(ViewModel.Surfaces[index]);
                        }
                    }
                }
                else
                {
                    // Temporary faces are not entries of Surfaces, so the combo box items are
                    // replaced by a single entry carrying only a Name, and selection is locked.
                    ArrayList show_selection = new ArrayList();
                    show_selection.Insert(0, new { Name = "Selected Faces" });
                    SurfaceComboBox.ItemsSource = show_selection;
                    SurfaceComboBox.SelectedItem = show_selection[0];
                    ViewModel.EnableSurfaceSelection = false;
                }

                // For example name_prop "Surface" with 2 existing surfaces gives "Surface 3".
                var name_used = String.Format("{0} {1}", name_prop, num_existing_surfaces + 1);
                ViewModel.Name = name_used;
            }
            else
            {
                ArrayList show_selection = new ArrayList();
                show_selection.Insert(0, new { Name = "MULTIPLE OUTPUT SURFACES" });
                SurfaceComboBox.ItemsSource = show_selection;
                SurfaceComboBox.SelectedItem = show_selection[0];
                ViewModel.EnableSurfaceSelection = false;
                // For example 2 existing and 3 selected gives "Surfaces 3 to 5", starting one past
                // the existing count as the single name does.
                ViewModel.Name = string.Format("{0}s {1} to {2}", name_prop, this.num_existing_surfaces + 1, this.num_existing_surfaces + selectedSurfaceCount);
                // The generated range name covers several surfaces, so the name box is locked
                // against edits.
                this.SurfaceNameTextBox.IsEnabled = false;
            }

            // Runs on every branch, so the colour picker always starts at the given default.
            ViewModel.Colour = default_color;
        }

        private void SurfaceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenericBySurfaceDialogViewModel model = DataContext as GenericBySurfaceDialogViewModel;
            // Acts only outside edit mode with exactly one selected surface, and only when the new
            // item is a GeometryNode, which skips the single-entry lists that init_add sets up.
            if (model.editMode || model.SelectedSurfaces.Count != 1 || !(SurfaceComboBox.SelectedItem is GeometryNode))
            {
                return;
            }

            // The surface being left loses its IsSelected flag before the new one takes slot 0 of
            // SelectedSurfaces and gains the flag, so only one surface stays flagged.
            foreach (var item in e.RemovedItems)
            {
                (item as GeometryNode).IsSelected = false;
            }

            if(model.SelectedSurfaces.Any())
            {
                model.SelectedSurfaces[0] = SurfaceComboBox.SelectedItem as GeometryNode;
                model.SelectedSurfaces[0].IsSelected = true;
            }
        }

        public string GetPropName()
        {
            return this.SurfaceNameTextBox.Text;
        }

        public Color GetPropColour()
        {
            return this.ColorPicker.Color;
        }

        public void SetPropColour(Color prop_colour)
        {
            this.ColorPicker.Color = prop_colour;
        }

        public void SetPropName(string prop_name)
        {
            this.SurfaceNameTextBox.Text = prop_name;
        }
    }
}
