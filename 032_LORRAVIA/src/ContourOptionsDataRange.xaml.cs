/*
 * Lets the user choose where the contour data range's min and max come from (all stages, this
 * stage, five standard deviations on this stage, or custom values) and stores the choice in the
 * shared ContourRange. Setting CurrentContourRange syncs the radio buttons and stage checkboxes
 * from the range and raises PropertyChanged so bindings refresh. After each source change, custom
 * intervals are kept consistent with the colour table. _currentMin and _currentMax are refreshed
 * from the range's legend range, and checkBounds clamps to them. Each keystroke in the custom min
 * or max boxes commits the grid's binding group, so DistinctValueRule can reject a minimum that is
 * not below the maximum.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA
{
	/// <summary>
	/// Interaction logic for ContourOptionsDataRange.xaml
	/// </summary>
	public partial class ContourOptionsDataRange : UserControl, INotifyPropertyChanged
	{
		private double _currentMin;
		private double _currentMax;
		private ContourRange _contourRange;

		public ContourOptionsDataRange()
		{
			InitializeComponent();
		}

		public void OnMinMaxSourceClick(object sender, RoutedEventArgs e)
		{
			if (sender == minMaxAutoAllStages)
			{
				CurrentContourRange.RangeSource = ContourRange.MinMaxSource.AUTO_ALL_STAGES;
			}
			else if (sender == minMaxAutoThisStage)
			{
				CurrentContourRange.RangeSource = ContourRange.MinMaxSource.AUTO_THIS_STAGE;
			}
			else if (sender == minMaxAutoStdDevThisStage)
			{
				CurrentContourRange.RangeSource = ContourRange.MinMaxSource.AUTO_5_STD_DEV_THIS_STAGE;
			}
			else if (sender == minMaxCustom)
			{
				CurrentContourRange.RangeSource = ContourRange.MinMaxSource.CUSTOM;
			}

			updateCustomInterval();
		}

		/// <summary>
		/// Runs only when intervals are custom. With no custom intervals yet and a custom colour
		/// table, the interval count is set to the table size. Otherwise, sample locations are
		/// regenerated and the legend range is read back into _currentMin and _currentMax.
		/// </summary>
		private void updateCustomInterval()
		{
			if( _contourRange.IntervalBoundarySource != ContourRange.IntervalSource.CUSTOM )
				return;

			// CustomIntervalCount must be ColourTable size.  ColourTable.size is used for maintaining
			// a color table and the float array for a set of intervals.
			if (_contourRange.CustomIntervals.Count <= 0 && _contourRange.ColourTable.ColourSource == ColourTable.ColourTableSource.Custom)
            {
				_contourRange.CustomIntervalCount = _contourRange.ColourTable.Table.Count;
            }
			else
            {
				_contourRange.generateSampleLocations();
				_contourRange.getLegendRange(out _currentMin, out _currentMax); // regenerate Data Range
			}
		}

		/// <summary>
		/// Clamps a point into the range held in _currentMin and _currentMax. For example, with min
		/// 0 and max 10, 12 becomes 10, -3 becomes 0 and 4 stays 4.
		/// </summary>
		private double checkBounds(double point)
		{
			double retPoint = point;
			if (retPoint <= _currentMin)
				retPoint = _currentMin;
			else if (retPoint >= _currentMax)
				retPoint = _currentMax;

			return retPoint;
		}

		public ContourRange CurrentContourRange
		{
			get { return _contourRange; }
			set
			{
				_contourRange = value;
				switch (_contourRange.RangeSource)
				{
					case ContourRange.MinMaxSource.AUTO_ALL_STAGES:
						minMaxAutoAllStages.IsChecked = true;
						break;
					case ContourRange.MinMaxSource.AUTO_THIS_STAGE:
						minMaxAutoThisStage.IsChecked = true;
						break;
					case ContourRange.MinMaxSource.AUTO_5_STD_DEV_THIS_STAGE:
						minMaxAutoStdDevThisStage.IsChecked = true;
						break;
					case ContourRange.MinMaxSource.CUSTOM:
						minMaxCustom.IsChecked = true;
						break;
				}
				// An AllStagesMin equal to double.MaxValue is treated as having no all-stages
				// data, so that option is disabled.
				minMaxAutoAllStages.IsEnabled = CurrentContourRange.AllStagesMin != double.MaxValue;
				
				min_this_stage.IsChecked = CurrentContourRange.ShowThisStageMin;
				max_this_stage.IsChecked = CurrentContourRange.ShowThisStageMax;
				
				NotifyPropertyChanged("CurrentContourRange");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void CustomMin_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Committing on every keystroke pushes the text to the bound source and runs the
			// group's validation rules at once, rather than waiting for focus loss.
			minMaxCustomGrid.BindingGroup.CommitEdit();
		}

		private void CustomMax_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			minMaxCustomGrid.BindingGroup.CommitEdit();
		}
	}


	public class ResultsAllStagesEnabledConverter : IValueConverter
	{
		#region IValueConverter Members

		public ResultsAllStagesEnabledConverter()
		{

		}
		/// <summary>
		/// Returns Collapsed for double.MaxValue and Visible for any other double. A null or
		/// non-double value returns Binding.DoNothing, so the target keeps its current value.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			object returnValue = Binding.DoNothing;
			if (value == null)
				return returnValue;

			double? doubleVal = value as double?;
			if (!doubleVal.HasValue)
				return returnValue;

			if (doubleVal.Value == double.MaxValue)
				returnValue = Visibility.Collapsed;
			else
				returnValue = Visibility.Visible;

			return returnValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
	
	public class DistinctValueRule : ValidationRule
	{
		/// <summary>
		/// Checks the first item of the binding group as a ContourRange; for example, CustomMin 5
		/// and CustomMax 5 fail because the minimum must be strictly smaller.
		/// </summary>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			BindingGroup bg = value as BindingGroup;

			if (bg == null)
				return new ValidationResult(false, "Missing BindingGroup");

			ContourRange range = bg.Items[0] as ContourRange;
			if (range == null)
				return new ValidationResult(false, "Not a Contour Range");

			if (range.CustomMin >= range.CustomMax)
				return new ValidationResult(false, "Custom Min must be smaller than Custom Max");

			return ValidationResult.ValidResult;
		}
	}
}
