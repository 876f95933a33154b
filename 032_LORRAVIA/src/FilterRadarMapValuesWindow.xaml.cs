/*
 * Copies a collection of 4D points, finds the range of their W values and lets the user narrow
 * that range, keeping only points whose W lies inside it. The constructor records the global W
 * extremes and seeds the editable bounds with them before setting the window as its own data
 * context. On OK, filterPoints replaces _points with the filtered list, and the base handler runs
 * only if that succeeds.
 */
using System.Linq;
using System.Collections.Generic;
using devDept.Geometry;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for FilterRadarMapValuesWindow.xaml
    /// </summary>
    public partial class FilterRadarMapValuesWindow : ModelessWindow
    {
        /// <summary>
        /// Holds the copied points, and after a successful OK only the filtered ones.
        /// </summary>
        public List<Point4D>  _points;

        public double GlobalMaxValue { get; set; }
        public double GlobalMinValue { get; set; }
        /// <summary>
        /// Used as the upper bound only while GreaterThanCheckBox is checked.
        /// </summary>
        public double MaxRadarMapValue { get; set; }
        public double MinRadarMapValue { get; set; }

        public FilterRadarMapValuesWindow(SuppressablePreviewableObservableCollection<Point4D> points)
        {
            _points = points.ToList();
            getMaxAndMinValues();
            InitializeComponent();
            DataContext = this;
        }

        private void getMaxAndMinValues()
        {
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;
            foreach(Point4D p in _points)
            {
                maxValue = p.W > maxValue ? p.W : maxValue;
                minValue = p.W < minValue ? p.W : minValue;
            }
            // With no points the loop leaves the sentinel extremes, so both are reset to 0.
            if(_points.Count == 0)
            {
                maxValue = 0;
                minValue = 0;
            }
            GlobalMaxValue = maxValue;
            GlobalMinValue = minValue;
            MaxRadarMapValue = maxValue;
            MinRadarMapValue = minValue;
        }

        private bool filterPoints()
        {
            double maxVal = 0; 
            double minVal = 0;

            try
            {
                // An unchecked box falls back to the global extreme, so that side excludes
                // nothing. A null IsChecked makes Value throw, which returns false.
                maxVal = GreaterThanCheckBox.IsChecked.Value ? MaxRadarMapValue : GlobalMaxValue;
                minVal = LessThanCheckBox.IsChecked.Value ? MinRadarMapValue : GlobalMinValue;
            }
            catch
            {
                return false;
            }

            // Bounds are inclusive: with 2 to 5, W values 2 and 5 are kept. A minimum above the
            // maximum keeps nothing.
            var pointsIEnumerable = _points.Where(p => (p.W <= maxVal && p.W >= minVal));
            _points = pointsIEnumerable.ToList();
            return true;
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            if (filterPoints())
            {
                base.okayButtonHandler(sender, e);
            }
            else
            {
                MessageBox.Show("Invalid Values Entered");
            }

        }

        public override void cancelButtonHandler(object sender, RoutedEventArgs e)
        {
            base.cancelButtonHandler(sender, e);
        }
    }
}
