/*
 * Shows a colour legend for a ContourRange as two lists: one brush per sample and the boundary
 * value strings, each fed to its own items control in the XAML. The legend is rebuilt whenever the
 * bound range is replaced or raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for LegendLiteView.xaml
    /// </summary>
    public partial class LegendLiteView : UserControl
    {
        public LegendLiteView()
        {
            InitializeComponent();
        }

        public ContourRange LegendContourRange
        {
            get { return (ContourRange)GetValue(LegendContourRangeProperty); }
            set { SetValue(LegendContourRangeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LegendContourRange.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LegendContourRangeProperty =
            DependencyProperty.Register("LegendContourRange", typeof(ContourRange), typeof(LegendLiteView), new PropertyMetadata(
            new PropertyChangedCallback(LegendContourRangeChanged)));

        /// <summary>
        /// Moves the PropertyChanged subscription from the old range to the new one, so edits to
        /// the current range rebuild the legend and a replaced range no longer does. Setting the
        /// property to null simply clears the legend.
        /// </summary>
        private static void LegendContourRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var legendView = d as LegendLiteView;
            if (e.OldValue != null)
            {
                (e.OldValue as ContourRange).PropertyChanged -= legendView.LengendContourRangePropertyChanged;
            }

            legendView.BuildLegend();

            if (e.NewValue != null)
            {
                (e.NewValue as ContourRange).PropertyChanged += legendView.LengendContourRangePropertyChanged;
            }
        }

        private void LengendContourRangePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BuildLegend();
        }

        private void BuildLegend()
        {
            var samples = new List<SolidColorBrush>();
            var values = new List<string>();

            if (LegendContourRange != null)
            {
                for (int i = 0; i < LegendContourRange.SamplesGeneric.Count; i++)
                {
                    string contourMaxString = "";
                    int numberOfLegendItems = 10;
                    // Labels every sample when there are at most 11; otherwise it labels every
                    // (Count / 10)th one. For 25 samples the step is 2, so i = 0, 2 … 24 are
                    // labelled. The short-circuit keeps the modulo from running when Count is 0,
                    // and above 11 the step is always at least 1.
                    if (LegendContourRange.SamplesGeneric.Count <= numberOfLegendItems + 1 || i % (LegendContourRange.SamplesGeneric.Count / numberOfLegendItems) == 0)
                    {
                        contourMaxString = LegendContourRange.SamplesGeneric[i].GetMin().ToString();
                    }

                    samples.Add(new SolidColorBrush(LegendContourRange.SamplesGeneric[i].SampleColour));
                    // Unlabelled samples still add an empty string, which keeps each value aligned
                    // with its colour band.
                    values.Add(contourMaxString);

                }
                // One extra value for the top of the last band, so there is always one more value
                // than colour. An empty sample list adds no values.
                if (LegendContourRange.SamplesGeneric.Count > 0)
                {
                    values.Add(LegendContourRange.SamplesGeneric.Last().GetMax().ToString());
                }
            }


            LegendItemsNumericScaleControl.ItemsSource = values;
            LegendItemsColorScaleControl.ItemsSource = samples;
        }
    }
}
