/*
 * Exposes an element's mouse-over state and, for a TreeView, its selected item as attached
 * properties that bindings can read or push to a view model. Setting Observe to true hooks
 * MouseEnter, MouseLeave and SelectedItemChanged and fills in both observed values at once.
 * Setting Observe back to false unhooks those handlers. The handlers write with SetCurrentValue,
 * so a binding on an observed property stays in place; for example, a OneWayToSource binding keeps
 * forwarding each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace LORRAVIA
{
    //Found on stackoverflow at: http://stackoverflow.com/questions/1000897/wpf-databinding-determining-whether-a-control-has-mouse-over-it
    public static class ViewObserver
    {
        /// <summary>
        /// Observe defaults to false, and its callback runs only on an actual change of value.
        /// </summary>
        public static readonly DependencyProperty ObserveProperty = DependencyProperty.RegisterAttached("Observe", typeof(bool), typeof(ViewObserver), new FrameworkPropertyMetadata(OnObserveChanged));
        /// <summary>
        /// The two observed properties have no change callbacks; they are outputs written only by
        /// the handlers in this class.
        /// </summary>
        public static readonly DependencyProperty ObservedIsMouseOverProperty = DependencyProperty.RegisterAttached("ObservedIsMouseOver", typeof(bool), typeof(ViewObserver));
        public static readonly DependencyProperty ObservedSelectedItemProperty = DependencyProperty.RegisterAttached("ObservedSelectedItem", typeof(object), typeof(ViewObserver));

        #region Observe
        public static bool GetObserve(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(ObserveProperty);
        }

        public static void SetObserve(FrameworkElement frameworkElement, bool observe)
        {
            frameworkElement.SetValue(ObserveProperty, observe);
        }
        #endregion

        #region ObservedIsMouseOver
        public static bool GetObservedIsMouseOver(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(ObservedIsMouseOverProperty);
        }

        public static void SetObservedIsMouseOver(FrameworkElement frameworkElement, bool observedIsMouseOver)
        {
            frameworkElement.SetValue(ObservedIsMouseOverProperty, observedIsMouseOver);
        }

        /// <summary>
        /// Shared by both events: it reads IsMouseOver at the time of the event instead of assuming
        /// true on enter and false on leave.
        /// </summary>
        static void OnFrameworkElementMouseEnterLeave(object sender, System.Windows.Input.MouseEventArgs args)
        {
            var frameworkElement = sender as FrameworkElement;
            frameworkElement.SetCurrentValue(ObservedIsMouseOverProperty, frameworkElement.IsMouseOver);
        }
        #endregion

        #region ObservedSelectedItem
        /// <summary>
        /// The accessors take a TreeView, so XAML can attach this property only to tree views; the
        /// value stays current only while Observe is true.
        /// </summary>
        public static Object GetObservedSelectedItem(TreeView treeView)
        {
            return treeView.GetValue(ObservedSelectedItemProperty);
        }

        public static void SetObservedSelectedItem(TreeView treeView, Object observedSelectedItem)
        {
            treeView.SetValue(ObservedSelectedItemProperty, observedSelectedItem);
        }

        static void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            var treeView = sender as TreeView;
            treeView.SetCurrentValue(ObservedSelectedItemProperty, treeView.SelectedItem);
        }
        #endregion

        static void OnObserveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = dependencyObject as FrameworkElement;
            var treeView = frameworkElement as TreeView;
            // Only a change from false to true subscribes, and each such change follows an
            // unsubscribe, so an element holds at most one subscription per event.
            if ((((bool)e.NewValue) == true) && ((bool)e.OldValue == false))
            {
                frameworkElement.MouseLeave += OnFrameworkElementMouseEnterLeave;
                frameworkElement.MouseEnter += OnFrameworkElementMouseEnterLeave;
                if (treeView != null)
                {
                    treeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
                }
                UpdateObservedStatesForFrameworkElement(frameworkElement);

            }
            else
            {
                // The only other change is true to false, which unsubscribes; removing a handler
                // that was never added does nothing.
                frameworkElement.MouseLeave -= OnFrameworkElementMouseEnterLeave;
                frameworkElement.MouseEnter -= OnFrameworkElementMouseEnterLeave;
                if (treeView != null)
                {
                    treeView.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
                }
            }
        }

        static void UpdateObservedStatesForFrameworkElement(FrameworkElement frameworkElement)
        {
            // The values are filled in here because MouseEnter does not fire when the pointer is
            // already over the element when observation starts.
            frameworkElement.SetCurrentValue(ObservedIsMouseOverProperty, frameworkElement.IsMouseOver);

            var treeView = frameworkElement as TreeView;
            if (treeView != null)
            {
                treeView.SetCurrentValue(ObservedSelectedItemProperty, treeView.SelectedItem);
            }
        }
    }

}
