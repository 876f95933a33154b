/*
 * A dialog for editing borehole display settings. The constructor copies the given settings into a
 * new BoreholeSettings, maps its values onto the window's bindable properties, and builds the icon
 * list. Only then does it load the XAML, with the window as its own DataContext. Pressing OK maps
 * the properties back into bhs and closes with a true DialogResult, so the caller reads the result
 * from bhs. The icon list and SelectedIcon are matched by position against bhs.IconsList in both
 * directions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for BoreholeSettingsWindow.xaml
    /// </summary>
    public partial class BoreholeSettingsWindow : LORRAVIA.UserInterface.ModelessWindow
    {
        /// <summary>
        /// Working settings object: a new instance filled by copyFrom, so the saved values land
        /// here and not in the object passed to the constructor.
        /// </summary>
        public BoreholeSettings bhs;

        public BoreholeSettingsWindow(Window parent, BoreholeSettings old_borehole_settings) : base(parent, true)
        {

            // Load_BoreholeSettings runs before InitializeComponent, so the properties already
            // hold their values when the XAML bindings first read them.
            bhs = new BoreholeSettings();
            bhs.copyFrom(old_borehole_settings);
            this.DataContext = this;
            Load_BoreholeSettings();
            InitializeComponent();

        }

        //Basic Vars
        public System.Windows.Media.SolidColorBrush Exterior { get; set; } = new SolidColorBrush();
        /// <summary>
        /// These brush instances are created once, and Load only changes their Color. Every icon
        /// built in initialize_iconsList is given this same Exterior instance.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Interior { get; set; } = new SolidColorBrush();

        //ICON Tab Variables
        public System.Collections.ObjectModel.ObservableCollection<BoreholeIcon> IconsList { get; set; }
        public BoreholeIcon SelectedIcon { get; set; }
        public IconDropDownDataTemplateSelector IDDDataTemplateSelector { get; private set; }

        //MODE GROUP
        private SurfaceResolutionType _resolutionMode;
        public SurfaceResolutionType resolutionMode
        {
            get { return _resolutionMode; }
            set
            {
                if (_resolutionMode != value)
                {
                    _resolutionMode = value;
                }
            }
        }

        /// <summary>
        /// True stands for the Elevation layer position type; false is saved back as Thickness.
        /// </summary>
        public bool elevationMode
        {
            get; private set;
        }

        private SurfaceInterpolationMethod _interpolationMode;
        public SurfaceInterpolationMethod interpolationMode
        {
            get { return _interpolationMode; }
            set
            {
                if (_interpolationMode != value)
                {
                    _interpolationMode = value;
                }
            }
        }

        /// <summary>
        /// True stands for trend/plunge orientation; false is saved back as a vector direction.
        /// </summary>
        public bool tpMode
        {
            get; private set;
        }

        /// <summary>
        /// Assigns the current Exterior brush to every icon, and does nothing while IconsList is
        /// null.
        /// </summary>
        private void update_exterior()
        {
            if (IconsList != null)
            {
                foreach (BoreholeIcon b in IconsList)
                {
                    b.Exterior = Exterior;
                }
            }
        }

        private void IconComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox ic = sender as ComboBox;
            // Treats the combo box's SelectedIndex as an index into IconsList, so the item order
            // in the combo box must match the list.
            SelectedIcon = IconsList[ic.SelectedIndex];
            e.Handled = true;
        }



        private void Save_BoreholeSettings()
        {
          

            //BOREHOLE SETTINGS
            bhs.LayerPositionMode = elevationMode? BoreholeSettings.SoilLayerPositionType.Elevation: BoreholeSettings.SoilLayerPositionType.Thickness;
            bhs.OrientationMode = tpMode ? LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE : LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            bhs.InterpolationMode = this.interpolationMode;
            bhs.SurfaceResolution = this.resolutionMode;
            // New brushes are built from the colours, so bhs does not share brush instances with
            // this window.
            bhs.Exterior = new SolidColorBrush(Exterior.Color);
            bhs.Interior = new SolidColorBrush(Interior.Color);
            bhs.SelectedIcon = this.SelectedIcon;
            // The selected icon's position in this window's list picks the icon at the same
            // position in bhs.IconsList. For example, Dot at position 2 selects bhs.IconsList[2].
            // If the icon is not found, IndexOf gives -1 and position 0 is used.
            int idx = IconsList.IndexOf(SelectedIcon);
            if (idx < 0 || idx > IconsList.Count)
            {
                idx = 0;
            }
            bhs.SelectedIcon = bhs.IconsList[idx];

        }

        /// <summary>
        /// Builds the nine icons in a fixed order, with Exterior as both brush arguments. The
        /// default choice of Target at position 8 is replaced by Load right after this call.
        /// </summary>
        private void initialize_iconsList()
        {
            IconsList = new ObservableCollection<BoreholeIcon>();
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.VCross, "VCross", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.DCross, "Dcross", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Dot, "Dot", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Square, "Square", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.TUp, "TUp", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.TDown, "TDown", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Rhomb, "Rhomb", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Circle, "Circle", Exterior, Exterior));
            IconsList.Add(new BoreholeIcon(BoreholeIcon.IconType.Target, "Target", Exterior, Exterior));
            SelectedIcon = IconsList[8];
        }



        private void Load_BoreholeSettings()
        {
            elevationMode = bhs.LayerPositionMode == BoreholeSettings.SoilLayerPositionType.Elevation;
            tpMode = bhs.OrientationMode == LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            interpolationMode = bhs.InterpolationMode;
            resolutionMode = bhs.SurfaceResolution;

            Exterior.Color = bhs.Exterior.Color;
            Interior.Color = bhs.Interior.Color;
            IDDDataTemplateSelector = new IconDropDownDataTemplateSelector();
            
            initialize_iconsList();
            // The saved icon's position in bhs.IconsList selects the same position here. When it
            // is not found, the result is -1 and the first icon, VCross, is chosen.
            int idx = bhs.IconsList.IndexOf(bhs.SelectedIcon);
            if(idx <0 || idx > IconsList.Count)
            {
                idx = 0;
            }
            SelectedIcon = IconsList[idx]; 

        }

        /// <summary>
        /// Saves first, so bhs is up to date before the caller sees the true DialogResult.
        /// </summary>
        public void customOkayButtonHandler(object sender, RoutedEventArgs args)
        {
            Save_BoreholeSettings();
            DialogResult = true;
            Close();
        }
    }
}
