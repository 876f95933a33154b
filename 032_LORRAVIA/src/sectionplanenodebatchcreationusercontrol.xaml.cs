/*
 * Code-behind for the batch section-plane node creation control. It lets its view model decide
 * whether an Escape key press is consumed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SectionPlaneNodeBatchCreationUserControl.xaml
    /// </summary>
    public partial class SectionPlaneNodeBatchCreationUserControl : UserControl
    {
        public SectionPlaneNodeBatchCreationUserControl()
        {
            InitializeComponent();
        }
        private void sectionCreator_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                var view_model = DataContext as SectionPlaneNodeBatchCreationViewModel;
                if (view_model != null)
                {
                    // The event is marked handled, which stops it routing further, only when the
                    // view model reports true. Other keys and a missing view model leave it
                    // untouched.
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
