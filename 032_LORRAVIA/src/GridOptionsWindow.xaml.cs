/*
 * Hosts the grid options dialog as a modeless window around the supplied GridOptionsViewModel,
 * passing every UI event on to it. Cancel runs the base cancellation before the view model's
 * OnCancel.
 */
using LORRAVIA.UserInterface;
using System;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for GridOptionsWindow.xaml
    /// </summary>
    public partial class GridOptionsWindow : ModelessWindow
    {
        public GridOptionsWindow(Window parent, GridOptionsViewModel GOVM) : base(parent, true)
        {
            // DataContext is assigned before InitializeComponent, so XAML bindings resolve against
            // the view model when they are first created.
            DataContext = GOVM;
            InitializeComponent();
            this.Activated += GridOptionsWindow_Activated;
        }

        public void OnChangedOption(object sender, RoutedEventArgs e)
        {
            (DataContext as GridOptionsViewModel).OnChangedOption();
        }

        public override void Cancel()
        {
            base.Cancel();
            (DataContext as GridOptionsViewModel).OnCancel();
        }

        private void SelectedViewPort_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            (DataContext as GridOptionsViewModel).SelectedViewPort_SelectionChanged();
        }
        
        /// <summary>
        /// Runs on every activation, so the view model redraws its image each time the window
        /// regains focus.
        /// </summary>
        private void GridOptionsWindow_Activated(object sender, EventArgs e)
        {
            (DataContext as GridOptionsViewModel).UpdateImage();
        }
    }
}
