/*
 * Hosts the repair-options view and exposes a GeometryRepairSettings dependency property that the
 * XAML can bind to.
 */
using System.Windows;
using System.Windows.Controls;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for RepairOptions.xaml
    /// </summary>
    public partial class RepairOptions : UserControl
    {
        public RepairOptions()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Registered under the name "Settings" with a null default. The getter's as-cast returns
        /// null for a value of any other type.
        /// </summary>
        public static readonly DependencyProperty SettingsDataProperty =
            DependencyProperty.Register("Settings", typeof(GeometryRepairSettings), typeof(RepairOptions), new UIPropertyMetadata(null));


        public GeometryRepairSettings Settings
        {
            get { return GetValue(SettingsDataProperty) as GeometryRepairSettings; }
            set { SetValue(SettingsDataProperty, value); }
        }


    }
}
