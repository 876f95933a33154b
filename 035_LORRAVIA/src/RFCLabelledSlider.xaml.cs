/*
 * Code-behind for a labelled slider user control. Minimum, Maximum, Value and MinSliderWidth are
 * dependency properties so the control's XAML and its users can bind to them. TickFrequency is
 * derived from the current range.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for RFCLabelledSlider.xaml
    /// </summary>
    public partial class RFCLabelledSlider : UserControl
    {
        public double TickFrequency {
            get
            {
                // One hundredth of the range: Minimum 0 and Maximum 50 give 0.5. It is a plain
                // getter with no change notification of its own.
                return (this.Maximum - this.Minimum) / 100.0;
            }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        /// <summary>
        /// Registered with null metadata, so each of these properties defaults to 0.0 until set;
        /// with Minimum and Maximum both 0 the tick frequency is 0.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RFCLabelledSlider), null);

        public double  Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RFCLabelledSlider), null);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RFCLabelledSlider), null);

        public double MinSliderWidth
        {
            get { return (double)GetValue(MinSliderWidthProperty); }
            set { SetValue(MinSliderWidthProperty, value); }
        }
        public static readonly DependencyProperty MinSliderWidthProperty =
            DependencyProperty.Register("MinSliderWidth", typeof(double), typeof(RFCLabelledSlider), null);

        public RFCLabelledSlider()
        {
            InitializeComponent();
        }
    }
}
