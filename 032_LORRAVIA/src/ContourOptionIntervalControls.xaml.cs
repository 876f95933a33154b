/*
 * Lets the user pick how contour interval boundaries are produced (from a size, from a count, or
 * from custom values) and writes that choice straight into the shared ContourRange. Setting
 * CurrentContourRange checks the radio button that matches the range's current source, and the
 * click handler writes the user's choice back. The custom button edits copies of the range and
 * colour table in a modal CustomIntervalWindow. If that window closes with an accepted result, the
 * edits are copied back into CurrentContourRange; otherwise the revert handler is invoked.
 * LegendView should be set before use, since without it the custom option is hidden and the custom
 * button does nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace LORRAVIA
{
	/// <summary>
	/// Interaction logic for ContourOptionsIntervalControls.xaml
	/// </summary>
	public partial class ContourOptionIntervalControls : UserControl
	{
		/// <summary>
		/// Invoked when the custom window closes without an accepted result, so the owner can undo
		/// any preview it applied.
		/// </summary>
		public CancelEventHandler CustomRevertPreviewAction;
		public bool CancelCustom = false;
		/// <summary>
		/// Forwarded from the custom window's CustomPreview event so the owner can show
		/// intermediate edits before they are accepted.
		/// </summary>
		public EventHandler CustomPreviewAction;
		private LegendViewModel _legendView;
		public ObservableCollection<ColourTable> _autoFormatList;
		private ContourRange _contourRange;

		public ContourOptionIntervalControls()
		{
			InitializeComponent();
			_legendView = null;
		}

		/// <summary>
		/// Shared click handler for the three interval-source radio buttons; a sender that matches
		/// none of them leaves the range unchanged.
		/// </summary>
		public void OnIntervalSourceClick(object sender, RoutedEventArgs e)
		{
			if (sender == intervalSourceSize)
			{
				CurrentContourRange.IntervalBoundarySource = ContourRange.IntervalSource.AUTO_FROM_SIZE;
			}
			else if (sender == intervalSourceCount)
			{
				CurrentContourRange.IntervalBoundarySource = ContourRange.IntervalSource.AUTO_FROM_COUNT;
			}
			else if (sender == intervalSourceCustom)
			{
				CurrentContourRange.IntervalBoundarySource = ContourRange.IntervalSource.CUSTOM;
			}
		}

		public void customButtonHandler(Object sender, RoutedEventArgs args)
		{
			// Copies are edited so that cancelling the window leaves CurrentContourRange
			// untouched.
			ColourTable selectedColourtable = new ColourTable(CurrentContourRange.ColourTable);
			ContourRange _rangewindow = new ContourRange(_contourRange, selectedColourtable, "");

			if (LegendView == null)
				return;

			CustomIntervalWindow winCustom = new CustomIntervalWindow(ParentWindow, _rangewindow, LegendView);
			winCustom.Closing += (target, a) =>
			{
				CustomIntervalWindow window = target as CustomIntervalWindow;
				// An accepted result copies the edited colour table into the local copy and the
				// whole edited range into the live range; any other close triggers the revert
				// callback.
				if (window.ModelessResult)
				{
					selectedColourtable.copyFrom(window._ContourRange.ColourTable);
					CurrentContourRange.CopyFrom(window._ContourRange);
				}
				else
				{
					if (CustomRevertPreviewAction != null)
						CustomRevertPreviewAction(target, a);
				}
			};
			winCustom.CustomPreview += (_sender, _args) =>
			{
				if (CustomPreviewAction != null)
					CustomPreviewAction(_sender, _args);
			};
			// ShowDialog blocks, so the Closing handler above has already run by the time this
			// returns.
			winCustom.ShowDialog();

			
		}

		public LegendViewModel LegendView
		{
			get { return _legendView; }
			// A null value hides the custom source option and its button; a later non-null value
			// does not show them again.
			set
			{
				_legendView = value;
				if (_legendView == null)
				{
					intervalSourceCustom.Visibility = Visibility.Collapsed;
					defineCustomSource.Visibility = Visibility.Collapsed;
				}
			}
		}

		public ObservableCollection<ColourTable> AutoFormatList
		{
			get { return _autoFormatList; }
			set { _autoFormatList = value; }
		}

		public ContourRange CurrentContourRange
		{
			get { return _contourRange; }
			set
			{
				_contourRange = value;
				// Sources outside the three listed cases leave the radio buttons as they were.
				switch (_contourRange.IntervalBoundarySource)
				{
					case ContourRange.IntervalSource.AUTO_FROM_SIZE:
						intervalSourceSize.IsChecked = true;
						break;
					case ContourRange.IntervalSource.AUTO_FROM_COUNT:
						intervalSourceCount.IsChecked = true;
						break;
					case ContourRange.IntervalSource.CUSTOM:
						intervalSourceCustom.IsChecked = true;
						break;
				}
			}
		}

		public Window ParentWindow
		{
			get
			{
				// Grab the top-most ancestor
				DependencyObject parent = Parent;
				// Walks up the logical tree from Parent until it reaches a Window, which is used
				// as the owner of the custom dialog.
				while (!(parent is Window))
					parent = LogicalTreeHelper.GetParent(parent);

				return parent as Window;
			}
		}
	}
}
