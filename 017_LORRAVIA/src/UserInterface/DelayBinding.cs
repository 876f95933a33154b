using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Binds a target property with explicit source updates and pushes its value to the source
    /// only once it has stopped changing for the delay, then calls the post-process handler.
    /// </summary>
    public class DelayBinding
    {
        private readonly BindingExpressionBase _bindingExpression;
        private readonly DispatcherTimer _timer;
        private readonly EventHandler _postProcess;

        private DelayBinding(BindingExpressionBase bindingExpression, DependencyObject target, DependencyProperty targetProperty, TimeSpan delay, EventHandler postProcess)
        {
            _bindingExpression = bindingExpression;
            _postProcess = postProcess;

            _timer = new DispatcherTimer();
            _timer.Interval = delay;
            _timer.Tick += Timer_Tick;

            // Every change of the target (typing, clicking) restarts the delay.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(targetProperty, target.GetType());
            descriptor.AddValueChanged(target, Target_ValueChanged);
        }

        /// <summary>
        /// Returns the target's current value, which the markup extension hands back to XAML.
        /// </summary>
        public static object SetBinding(DependencyObject target, DependencyProperty targetProperty, TimeSpan delay, Binding binding, EventHandler postProcess)
        {
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            BindingExpressionBase expression = BindingOperations.SetBinding(target, targetProperty, binding);
            new DelayBinding(expression, target, targetProperty, delay, postProcess);
            return target.GetValue(targetProperty);
        }

        private void Target_ValueChanged(object sender, EventArgs e)
        {
            _timer.Stop();
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            _bindingExpression.UpdateSource();
            _postProcess?.Invoke(_bindingExpression.Target, EventArgs.Empty);
        }
    }
}
