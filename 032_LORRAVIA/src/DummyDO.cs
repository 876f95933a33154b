/*
 * Holds one untyped dependency property, Value, defaulting to null, giving any object a
 * DependencyObject home for binding or change tracking.
 */
using System.Windows;
namespace LORRAVIA
{
    internal class DummyDO : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(DummyDO), new UIPropertyMetadata(null));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
