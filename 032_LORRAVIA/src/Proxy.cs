using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace LORRAVIA
{
    /// <summary>
    /// Proxy object to split the link between a binding source and the two-way binding on a given element.
    /// Based off of http://blog.scottlogic.com/2011/10/03/decoupling-two-way-bindings.html post.
    /// </summary>
    public class Proxy : FrameworkElement
    {
        /// <summary>
        /// Input binding.
        /// </summary>
        public static readonly DependencyProperty InProperty =
            DependencyProperty.Register("In", typeof(object), typeof(Proxy), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = false,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = (p, args) =>
                {
                    // whenever the source binding changes update the value of the out
                    // bindable property in the proxy if it is still bound
                    if (BindingOperations.GetBinding(p, Proxy.OutProperty) != null)
                        (p as Proxy).Out = args.NewValue;
                }
            }
            );
        /// <summary>
        /// Output binding.
        /// </summary>
        public static readonly DependencyProperty OutProperty =
            DependencyProperty.Register("Out", typeof(object), typeof(Proxy), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = (p, args) => // if the regular two-way binding changes..
                {
                    // ..check if this is an external change (i.e. one that did not come from this class
                    if (DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource != BaseValueSource.Local)
                    {
                        // Reads In now, but the write to Out is deferred, so by the time it runs
                        // it copies whatever In holds then.
                        Proxy proxy = p as Proxy;
                        // This is a reference comparison on object; boxed values that are equal
                        // but separate count as different and still trigger the reset.
                        var oldValue = proxy.In;
                        // if the new value from the binding doesn't match the value of the input binding..
                        if (args.NewValue != oldValue)
                            // ..execute the update after the binding has completely finished
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { proxy.Out = proxy.In; }));
                    }
                }
            });

        /// <summary>
        /// Constructs a Proxy.
        /// </summary>
        public Proxy()
        {
            // Collapsed so the proxy takes no layout space when placed in a visual tree purely to
            // hold bindings.
            Visibility = Visibility.Collapsed;
        }

        #region Public Properties

        /// <summary>
        /// Input binding.
        /// </summary>
        public object In
        {
            get { return GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }

        /// <summary>
        /// Output binding.
        /// </summary>
        [DisplayPropertyAttribute("","Out")]
        public object Out
        {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }

        #endregion
    } // class Proxy   
}
