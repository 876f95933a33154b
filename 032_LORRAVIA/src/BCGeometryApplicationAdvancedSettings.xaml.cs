/*
 * Small dialog that exposes a single spill flag to its XAML bindings, using itself as the data
 * context; callers seed the flag and read it back.
 */
using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for BCGeometryApplicationAdvancedSettings.xaml
    /// </summary>
    public partial class BCGeometryApplicationAdvancedSettings : ModelessWindow
    {
        public bool spill { get; set; }

        public BCGeometryApplicationAdvancedSettings(Window parent) : base(parent)
        {
            DataContext = this;
            InitializeComponent();
        }
    }
}
