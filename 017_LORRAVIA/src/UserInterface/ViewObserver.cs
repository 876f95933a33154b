/*
 * Attached properties that copy a FrameworkElement's IsMouseOver and a TreeView's SelectedItem,
 * which WPF offers only as read-only properties, into properties that can be bound. Setting
 * Observe to true hooks MouseEnter and MouseLeave, plus SelectedItemChanged for a TreeView, then
 * copies the current states at once. Setting Observe to false unhooks these handlers. Writes go
 * through SetCurrentValue, which keeps any binding on the target property in place, so a
 * OneWayToSource binding can carry each change out to a view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA.UserInterface
{
    public static class ViewObserver
    {
        /// <summary>
        /// Defaults to false. WPF calls OnObserveChanged only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty ObserveProperty =
            DependencyProperty.RegisterAttached("Observe", typeof(bool), typeof(ViewObserver),
                new FrameworkPropertyMetadata(OnObserveChanged));

        public static bool GetObserve(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(ObserveProperty);
        }

        public static void SetObserve(FrameworkElement frameworkElement, bool observe)
        {
            frameworkElement.SetValue(ObserveProperty, observe);
        }

        /// <summary>
        /// Written only by this class's handlers; XAML binds it out rather than setting it.
        /// </summary>
        public static readonly DependencyProperty ObservedIsMouseOverProperty =
            DependencyProperty.RegisterAttached("ObservedIsMouseOver", typeof(bool), typeof(ViewObserver));

        public static bool GetObservedIsMouseOver(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(ObservedIsMouseOverProperty);
        }

        public static void SetObservedIsMouseOver(FrameworkElement frameworkElement, bool observedIsMouseOver)
        {
            frameworkElement.SetValue(ObservedIsMouseOverProperty, observedIsMouseOver);
        }

             

        /// <summary>
        /// Only TreeView elements get this value written; its accessors take a TreeView.
        /// </summary>
        public static readonly DependencyProperty ObservedSelectedItemProperty =
            DependencyProperty.RegisterAttached("ObservedSelectedItem", typeof(object), typeof(ViewObserver));


        

        /// <summary>
        /// One handler serves both enter and leave, because it reads the element's current
        /// IsMouseOver instead of inferring the state from which event fired.
        /// </summary>
        private static void OnFrameworkElementMouseEnterLeave(object sender, MouseEventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            frameworkElement.SetCurrentValue(ObservedIsMouseOverProperty, frameworkElement.IsMouseOver);
           
        }

        public static object GetObservedSelectedItem(TreeView treeView)
        {
            return treeView.GetValue(ObservedSelectedItemProperty);
        }

        public static void SetObservedSelectedItem(TreeView treeView, object observedSelectedItem)
        {
            treeView.SetValue(ObservedSelectedItemProperty, observedSelectedItem);
        }

        private static void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            TreeView treeView = sender as TreeView;
            treeView.SetCurrentValue(ObservedSelectedItemProperty, treeView.SelectedItem);
        }

        /// <summary>
        /// For a bool property, a change means either false to true, which attaches the handlers,
        /// or true to false, which detaches them.
        /// </summary>
        private static void OnObserveChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = dependencyObject as FrameworkElement;
            TreeView treeView = frameworkElement as TreeView;

            if ((bool)e.NewValue && !(bool)e.OldValue)
            {
                frameworkElement.MouseLeave += OnFrameworkElementMouseEnterLeave;
                frameworkElement.MouseEnter += OnFrameworkElementMouseEnterLeave;
                
                if (treeView != null)
                    treeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
                
                // Copies the states right away, so bound values are correct before the first mouse
                // or selection event.
                UpdateObservedStatesForFrameworkElement(frameworkElement);
            }
            else
            {
                // Removing a handler that was never added has no effect, so the detach path does
                // not depend on a prior attach.
                frameworkElement.MouseLeave -= OnFrameworkElementMouseEnterLeave;
                frameworkElement.MouseEnter -= OnFrameworkElementMouseEnterLeave;

                if (treeView != null)
                    treeView.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        private static void UpdateObservedStatesForFrameworkElement(FrameworkElement frameworkElement)
        {
            frameworkElement.SetCurrentValue(ObservedIsMouseOverProperty, frameworkElement.IsMouseOver);

            TreeView treeView = frameworkElement as TreeView;
            if (treeView != null)
            {
                // SetCurrentValue rather than SetValue, so a binding placed on
                // ObservedSelectedItem is not replaced.
                treeView.SetCurrentValue(ObservedSelectedItemProperty, treeView.SelectedItem);
            }

        }
    }
}
