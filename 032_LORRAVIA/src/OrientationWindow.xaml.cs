/*
 * Shows an OrientationWindowViewModel in a modeless window. The view model becomes the DataContext
 * before InitializeComponent so XAML bindings find it, and its optional extra control goes into
 * extraParamsUserControlGrid. On close, names are unregistered before the base close runs.
 */
using DevExpress.Xpf.Grid;
using LORRAVIA.UserInterface;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for OrientationWindow.xaml
    /// </summary>
    public partial class OrientationWindow : ModelessWindow
    {
        protected readonly OrientationWindowViewModel viewModel;

        public OrientationWindow(Window parent, OrientationWindowViewModel vm)
            : base(parent, true)
        {
            viewModel = vm;

            DataContext = vm;

            InitializeComponent();

            if (viewModel?.extraParamsUserControl != null)
            {
                extraParamsUserControlGrid.Children.Add(viewModel.extraParamsUserControl);
            }
        }

        override protected void OnClosed(EventArgs e)
        {
            viewModel?.UnregisterName();
            this.UnregisterName("extraParamsUserControlGrid");

            base.OnClosed(e);
        }
    }
}
