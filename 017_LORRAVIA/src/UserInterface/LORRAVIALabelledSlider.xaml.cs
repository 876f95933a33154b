/*
 * A user control whose XAML binds to four double dependency properties: Minimum, Maximum, Value
 * and MinSliderWidth. They are registered without metadata, so each defaults to 0. TickFrequency
 * is worked out as one hundredth of the range rather than stored. The subclass replaces that step
 * with an explicit Tick value.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public partial class LORRAVIALabelledSlider : UserControl
    {
        /// <summary>
        /// Computed on every read and not a dependency property, so nothing is notified when
        /// Minimum or Maximum changes. Example: Minimum 0 and Maximum 50 give 0.5; with both left
        /// at their default 0 it is 0.
        /// </summary>
        public double TickFrequency
        {
            get { return (Maximum - Minimum) / 100.0; }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(LORRAVIALabelledSlider));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(LORRAVIALabelledSlider));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(LORRAVIALabelledSlider));

        public double MinSliderWidth
        {
            get { return (double)GetValue(MinSliderWidthProperty); }
            set { SetValue(MinSliderWidthProperty, value); }
        }

        public static readonly DependencyProperty MinSliderWidthProperty = DependencyProperty.Register("MinSliderWidth", typeof(double), typeof(LORRAVIALabelledSlider));

        public LORRAVIALabelledSlider()
        {
            InitializeComponent();
        }
    }

    public class LORRAVIATickLabelledSlider : LORRAVIALabelledSlider
    {
        /// <summary>
        /// Hides the base TickFrequency instead of overriding it, so code holding a base-class
        /// reference still gets the computed one-hundredth step.
        /// </summary>
        public double TickFrequency
        {
            get { return (double)GetValue(TickProperty); }
        }

        public double Tick
        {
            get { return (double)GetValue(TickProperty); }
            set { SetValue(TickProperty, value); }
        }

        public static readonly DependencyProperty TickProperty = DependencyProperty.Register("Tick", typeof(double), typeof(LORRAVIALabelledSlider));

        public LORRAVIATickLabelledSlider() { ; }
    }
}
