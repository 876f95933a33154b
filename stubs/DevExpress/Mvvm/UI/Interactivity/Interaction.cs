// Stand-in for DevExpress.Mvvm.UI.Interactivity.Interaction (outside library not served by any
// registry): the attached collection Behaviors of an element.
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The behaviours of the element, made (and attached to it) on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}
