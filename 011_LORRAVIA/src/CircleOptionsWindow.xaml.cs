/*
 * Shows a CircleOptions object in a modeless window, setting it as the data context before
 * InitializeComponent so the XAML bindings see it from the start.
 */
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public partial class CircleOptionsWindow : ModelessWindow
    {
        public CircleOptionsWindow(Window parent, CircleOptions options_)
            : base(parent, true)
        {
            options = options_;
            DataContext = options;

            InitializeComponent();
        }

        public CircleOptions options { get; set; }
    }
}
