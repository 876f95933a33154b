/*
 * Code-behind for the section-plane node creation control. It passes Escape presses to its view
 * model the same way as the batch control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SectionPlaneNodeCreationUserControl.xaml
    /// </summary>
    public partial class SectionPlaneNodeCreationUserControl : UserControl
    {
        public SectionPlaneNodeCreationUserControl()
        {
            InitializeComponent();
        }
        private void sectionCreator_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reaches the view model only when DataContext is a
                // SectionPlaneNodeBatchCreationViewModel; otherwise the key stays unhandled.
                var view_model = DataContext as SectionPlaneNodeBatchCreationViewModel;
                if (view_model != null)
                {
                    bool handle_escape = view_model.HandledEscapeKeyPressed();
                    if (handle_escape)
                    {
                        e.Handled = true;
                    }
                }
            }
        }//endsectionCreator_KeyDown
    }
}
