/*
 * Defines an attached WPF property that stores a CADViewInteractionEvents object on any
 * DependencyObject, where the static Raise methods of CADViewInteractionEvents look it up.
 */
using System.Windows;

namespace LORRAVIA
{
    public class CADViewInteractionAttachmentSource {

        public static CADViewInteractionEvents GetInteractionEvents(DependencyObject obj) { 

            // Returns null for a null object or for a stored value of another type.
            return obj?.GetValue(InteractionEventsProperty) as CADViewInteractionEvents; 
        }
        public static void SetInteractionEvents(DependencyObject obj, CADViewInteractionEvents interactionEvents) { obj.SetValue(InteractionEventsProperty, interactionEvents); }

        public static readonly DependencyProperty InteractionEventsProperty =
            DependencyProperty.RegisterAttached(
                                    "InteractionEvents",
                                    typeof(CADViewInteractionEvents),
                                    typeof(CADViewInteractionAttachmentSource),
                                    new PropertyMetadata(OnInteractionEventsChanged));

        /// <summary>
        /// The change callback is empty, so setting the property only stores the value.
        /// </summary>
        static void OnInteractionEventsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) {
        }
    }
}
