using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for TextEditWindow.xaml
    /// </summary>
    public partial class TextEditWindow : ModelessWindow
    {
        LORRAVIA2DPropertyGenerator _propertyGenerator;

        /// <summary>
        /// Get or set whether the size of the text box should be adjusted to the size of the text.
        /// </summary>
        public bool autoScale { get; set; }

        public string input_string { get; set; }

        public AnnotationTextBoxDisplaySettings displaySettings { get; set; }

        public TextEditWindow(string input_string_, bool autoScale_, AnnotationTextBoxDisplaySettings displaySettings_ = null)
        {
            DataContext = this;
            input_string = input_string_;
            autoScale = autoScale_;
            displaySettings = displaySettings_;
            InitializeComponent();
            GeneratePropertyGrid();
        }

        /// <summary>
        /// The named elements are unregistered on closing so their names are no longer held in the
        /// window's name scope.
        /// </summary>
        protected override void on_closing(object sender, CancelEventArgs e)
        {
            base.on_closing(sender, e);
            UnregisterName("textBoxControl");
            UnregisterName("generatingPropertyGrid");
        }

        private void ModelessWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Headers are hidden only after loading, because the grid is fully built by then.
            generatingPropertyGrid.HeadersVisibility = false;
            textBoxControl.Focus();
        }

        protected void GeneratePropertyGrid()
        {
            // Without display settings the window edits text only and no property grid is built.
            if (displaySettings == null) //At this point, only presentation propertygrid should be generated, either textutility textbox displaysettings or milestonetext.
            {
                return;
            }
            _propertyGenerator = new LORRAVIA2DPropertyGenerator(displaySettings, null, RegeneratePropertyGrid, null, null, eRFCPropertyTreeFilters.DIALOG);
            RegeneratePropertyGrid();
        }

        private void RegeneratePropertyGrid()
        {
            // The regenerate callback can run before the named grid exists, so a missing grid is
            // skipped.
            if (generatingPropertyGrid != null)
            {
                _propertyGenerator.GenerateDataGrid(generatingPropertyGrid);
            }
        }
    }
}
