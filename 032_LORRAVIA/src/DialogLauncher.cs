using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA
{
    /// <summary>
    /// Shows dialog view models in the views registered for their types. A view that is not a
    /// window is hosted in a ModelessWindow whose data context is the view model.
    /// </summary>
    public class DialogLauncher
    {
        /// <summary>
        /// View type by view model type.
        /// </summary>
        private readonly Dictionary<Type, Type> _viewTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// The open window of each view model instance being shown.
        /// </summary>
        private readonly Dictionary<object, Window> _showing = new Dictionary<object, Window>();

        /// <summary>
        /// Registers TView as the view of TViewModel and of view models derived from it. A later
        /// registration of the same view model type replaces the earlier one.
        /// </summary>
        public void RegisterView<TViewModel, TView>() where TView : FrameworkElement, new()
        {
            _viewTypes[typeof(TViewModel)] = typeof(TView);
        }

        /// <summary>
        /// Shows the view model's dialog. With disableOnRun the rest of the program is disabled and
        /// the call returns once the dialog is closed. Without it the program stays usable; the call
        /// then still waits for the dialog when mustRespond is set, and returns at once otherwise.
        /// Returns the view model's dialog result (false while a dialog is still open).
        /// </summary>
        public bool ShowDialog(object viewModel, bool disableOnRun = true, bool mustRespond = false, Window owner = null)
        {
            Window window = CreateWindow(viewModel, owner);
            if (disableOnRun)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
                if (mustRespond)
                {
                    var frame = new DispatcherFrame();
                    window.Closed += (sender, args) => frame.Continue = false;
                    Dispatcher.PushFrame(frame);
                }
            }
            return (viewModel as DialogViewModelBase)?.DialogResult ?? false;
        }

        /// <summary>
        /// Shows the view model's view as a panel beside the program, which stays usable.
        /// </summary>
        public void ShowPanel(object viewModel, Window owner = null)
        {
            Window window = CreateWindow(viewModel, owner);
            window.ResizeMode = ResizeMode.CanResizeWithGrip;
            window.Show();
        }

        /// <summary>
        /// True while a window shows this view model instance.
        /// </summary>
        public bool IsViewModelInstanceShowing(object viewModel)
        {
            return viewModel != null && _showing.ContainsKey(viewModel);
        }

        /// <summary>
        /// Builds the registered view for the view model and ties the window to it: the view
        /// model's Close closes the window, and closing the window cleans the view model up.
        /// </summary>
        private Window CreateWindow(object viewModel, Window owner)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            if (_showing.TryGetValue(viewModel, out Window open))
            {
                throw new InvalidOperationException("This view model is already showing.");
            }

            Type viewType = FindViewType(viewModel.GetType());
            if (viewType == null)
            {
                throw new InvalidOperationException("No view is registered for " + viewModel.GetType().FullName + ".");
            }

            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            Window window = view as Window;
            if (window == null)
            {
                window = new UserInterface.ModelessWindow(owner ?? Application.Current?.MainWindow)
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                };
                window.SetBinding(Window.TitleProperty, new Binding("Title"));
            }
            else if (window.Owner == null && window != (owner ?? Application.Current?.MainWindow))
            {
                window.Owner = owner ?? Application.Current?.MainWindow;
            }
            window.DataContext = viewModel;

            if (viewModel is IResizableDialogViewModel resizable)
            {
                window.ResizeMode = resizable.isResizable ? ResizeMode.CanResize : ResizeMode.NoResize;
                if (resizable.isResizable)
                {
                    window.SizeToContent = SizeToContent.Manual;
                    window.Width = resizable.DialogWidth;
                    window.Height = resizable.DialogHeight;
                }
            }

            var dialogViewModel = viewModel as DialogViewModelBase;
            EventHandler closeRequested = (sender, args) => window.Close();
            if (dialogViewModel != null)
            {
                dialogViewModel.Closing += closeRequested;
                window.ContentRendered += (sender, args) => dialogViewModel.OnDialogContentRendered();
            }
            window.Closed += (sender, args) =>
            {
                _showing.Remove(viewModel);
                if (dialogViewModel != null)
                {
                    dialogViewModel.Closing -= closeRequested;
                    dialogViewModel.Cleanup();
                }
            };

            _showing.Add(viewModel, window);
            return window;
        }

        /// <summary>
        /// The view registered for the type or, failing that, for the nearest base type.
        /// </summary>
        private Type FindViewType(Type viewModelType)
        {
            for (Type type = viewModelType; type != null; type = type.BaseType)
            {
                if (_viewTypes.TryGetValue(type, out Type viewType))
                {
                    return viewType;
                }
            }
            return null;
        }
    }
}
