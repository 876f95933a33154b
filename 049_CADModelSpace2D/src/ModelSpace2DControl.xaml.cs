/*
 * A WPF control that creates its view model as DataContext and exposes a command which, once the
 * control is loaded, finds the CAD2DControl inside the first ModelGroup item and hands it to
 * CAD2DVM.Initialize. Any missing piece shows an error box and stops initialization.
 * FlyoutBehavior adds a pink flyout to a Grid and opens or closes it whenever keyboard focus moves
 * onto a CAD2DControl.
 */
using CADModelSpace;
using Tooler.Utils;
using LORRAVIA;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors.Flyout;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Core;

namespace CADModelSpace2D
{
    public partial class ModelSpace2DControl : UserControl
    {
        #region Attributes

        private ModelSpace2DViewModel _ModelSpace2DVM;

        #endregion

        public ModelSpace2DControl()
        {
            _ModelSpace2DVM = new ModelSpace2DViewModel();
            DataContext = _ModelSpace2DVM;
            // The command can run only after the control is loaded, since the visual tree it
            // searches is needed. It is assigned before InitializeComponent, so it already exists
            // when the XAML is loaded.
            OnContentRendered = new RelayCommand(p => Initialize(), p => IsLoaded);
            InitializeComponent();
        }
        public RelayCommand OnContentRendered { get; private set; }
        void Initialize()
        {
            if (ModelGroup.Items == null || ! ModelGroup.Items.Any())
            {
                DXMessageBox.Show("Unexpected error. Can not initialize CAD 2D Control.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The search starts at the first layout item, the panel of CAD2DVM (first in DockViews),
            // whose CAD2DView hosts the CAD2DControl.
            CAD2DControl cad2DControl = AuxVisualElements.FindVisualChild<CAD2DControl>(ModelGroup.Items.First());
            // The view model and CAD2DVM are rechecked here because Initialize dereferences both.
            if (cad2DControl == null || _ModelSpace2DVM == null || _ModelSpace2DVM.CAD2DVM == null)
            {
                DXMessageBox.Show("Unexpected error. Can not find CAD 2D Control or its expected contexts.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            _ModelSpace2DVM.CAD2DVM.Initialize(cad2DControl);
        }

        private void StatusBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering the status bar calls Collapse(false) on the DockLayoutManager element.
            DockLayoutManager.Collapse(false);
        }
    }

    public class FlyoutBehavior : Behavior<Grid>
    {
        /// <summary>
        /// Created in the constructor, so FlyoutContentTemplate can be set before the behavior is
        /// attached.
        /// </summary>
        public FlyoutControl Flyout { get; private set; }
        public DataTemplate FlyoutContentTemplate
        {
            get
            {
                return Flyout.ContentTemplate;
            }
            set
            {
                Flyout.ContentTemplate = value;
            }
        }
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Children.Add(Flyout);
            // This handler is registered for every FrameworkElement, not just the associated grid,
            // and only focus landing on a CAD2DControl acts.
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((sender, e) =>
            {
                CAD2DControl newFocus = e.NewFocus as CAD2DControl;
                if (newFocus == null)
                {
                    return;
                }
                // The flyout toggles: focus arriving while it is closed opens it beside that
                // control with placeholder content, and focus arriving while it is open closes it.
                if (!Flyout.ActualIsOpen)
                {
                    Flyout.PlacementTarget = (UIElement)(object)newFocus;
                    Flyout.IsOpen = true;
                    Flyout.Content = "<empty>";
                }
                else
                {
                    Flyout.PlacementTarget = null;
                    Flyout.IsOpen = false;
                }
            }));
        }
        protected override void OnDetaching()
        {
            AssociatedObject.Children.Remove(Flyout);
            base.OnDetaching();
        }
        public FlyoutBehavior()
        {
            Flyout = new FlyoutControl();
            // StaysOpen keeps the flyout open until the focus handler closes it.
            Flyout.StaysOpen = true;
            Flyout.IsOpen = false;
            Flyout.Background = Brushes.LightPink;
            Flyout.Settings = new FlyoutSettings();
            FlyoutSettings settings = Flyout.Settings as FlyoutSettings;
            settings.Placement = FlyoutPlacement.Left;
            settings.ShowIndicator = true;
        }
    }
}
