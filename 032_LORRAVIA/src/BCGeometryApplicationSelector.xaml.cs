/*
 * Dialog for choosing how new geometry is created: a shape mode (box, cylinder, polyline, surface
 * or wizard), a view direction and a spill flag. The mode click handlers update mode and raise a
 * change notification for isViewEnabled, which is false only in Surface mode. On OK the radio
 * buttons are read back into view and mode before the base handler runs. The spill flag is edited
 * in a separate advanced settings dialog and copied back only if that dialog is accepted.
 */
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class BCGeometryApplicationSelector : ModelessWindow
    {
        /// <summary>
        /// update_view re-raises this whenever a click handler changes mode, so bindings re-read
        /// it.
        /// </summary>
        public bool isViewEnabled
        {
            get        
            {
                
                    if (mode == BCGeometryApplicationMode.Surface)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                
            }
            
        }
        private bool isSurfaceEnabled_;
        /// <summary>
        /// Fixed at construction from whether surfaces were selected; nothing in this class changes
        /// it.
        /// </summary>
        public bool isSurfaceEnabled
        {
            get
            {
                return isSurfaceEnabled_;
            }
        }

        public bool spill { get; set; } 

        /// <summary>
        /// Access for the user selected mode that will be generated.
        /// </summary>
        public BCGeometryApplicationMode mode { get; set; }
        private Workspace workspace;
        /// <summary>
        /// Access for the user selected view that the new geometry will be
        /// created on. Must be private set for binding.
        /// </summary>
        public BCGeometryApplicationDirection view { get; private set; }


        /// <summary>
        /// Defaults are Box mode, Top view and no spill; all are set before InitializeComponent so
        /// bindings read them when the XAML loads.
        /// </summary>
        public BCGeometryApplicationSelector(Window parent,Workspace workspace_, bool has_selected_surfaces) : base(parent)
        {
            DataContext = this;
            mode = BCGeometryApplicationMode.Box;
            view = BCGeometryApplicationDirection.Top;           
            spill = false;
            workspace = workspace_;
            isSurfaceEnabled_ = has_selected_surfaces;
            InitializeComponent();
        }

        /// <summary>
        /// Dertermines which elements are selected and sets the appropriate values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Three independent pairs are checked in order, so a later checked pair overrides an
            // earlier one: front/back beats left/right, which beats top/bottom. With none checked,
            // view keeps its previous value.
            if (top.IsChecked == true)
            {
                view = BCGeometryApplicationDirection.Top;
            }
            else if (bottom.IsChecked == true)
            {
                view = BCGeometryApplicationDirection.Bottom;
            }
      
            if (left.IsChecked == true)
            {
                view = BCGeometryApplicationDirection.Left;
            }
            else if (right.IsChecked == true)
            {
                view = BCGeometryApplicationDirection.Right;
            }

            if (front.IsChecked == true)
            {
                view = BCGeometryApplicationDirection.Front;
            }
            else if (back.IsChecked == true)
            {
                view = BCGeometryApplicationDirection.Back;
            }

            // The first checked button wins; with none checked, mode keeps the value set by the
            // last click handler or the Box default.
            if (rectangle.IsChecked == true)
            {
                mode = BCGeometryApplicationMode.Box;
            }
            else if (circle.IsChecked == true)
            {
                mode = BCGeometryApplicationMode.Cylinder;
            }
            else if (polygon.IsChecked == true)
            {
                mode = BCGeometryApplicationMode.Polyline;
            }
            else if (surface.IsChecked == true)
            {
                mode = BCGeometryApplicationMode.Surface;
            }
            else if (wizard.IsChecked == true)
            {
                mode = BCGeometryApplicationMode.Wizard;
            }
            base.okayButtonHandler(sender, args);
        }

        /// <summary>
        /// Sets the mode to surface, and calls an update to the user interface.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Surface_Click(object sender, RoutedEventArgs e)
        {
            mode = BCGeometryApplicationMode.Surface;
            update_view();
        }

        /// <summary>
        /// Sets the mode to polygon, and calls an update to the user interface.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Custom_Click(object sender, RoutedEventArgs e)
        {
            mode = BCGeometryApplicationMode.Polyline;
            update_view();
        }

        private void Cylinder_Click(object sender, RoutedEventArgs e)
        {
            mode = BCGeometryApplicationMode.Cylinder;
            update_view();
        }

        private void Box_Click(object sender, RoutedEventArgs e)
        {
            mode = BCGeometryApplicationMode.Box;
            update_view();
        }

        private void Wizard_Click(object sender, RoutedEventArgs e)
        {
            mode = BCGeometryApplicationMode.Wizard;
            update_view();
        }

        private void update_view()
        {

            NotifyPropertyChanged("isViewEnabled");
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            // The advanced dialog is seeded with the current flag; ShowDialog blocks, and the
            // edited value is copied back only when ModelessResult is true.
            BCGeometryApplicationAdvancedSettings dialogue = new BCGeometryApplicationAdvancedSettings(this);
            dialogue.spill = spill; 
            dialogue.ShowDialog();
            if (dialogue.ModelessResult)
            {
                   spill = dialogue.spill;
            }
        }

    }
}
