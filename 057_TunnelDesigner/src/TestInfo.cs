/*
 * Supplies WPF binding converters and template selectors for the tunnel designer views. One
 * converter picks which tab to show for a selection, and another resolves a tunnel name from a
 * tunnel or sequence view model. The two selectors map view model types to data templates, one for
 * tab content and one for grid rows, taking the first matching type check in order, with some
 * templates fetched from a TestDevUIResources dictionary on each call.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TunnelDesigner
{
	class TunnelSelection2TabSelectionConverter : System.Windows.Data.IMultiValueConverter
	{
		/// <summary>
		/// Expects the tab control first and the wanted item second; with tabs [A, B] and selection
		/// B it returns B, and with selection C it falls back to A.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values.Count() < 2)
				return null;

			if (!(values[0] is DXTabControl))
				return null;

			var tav_control = values[0] as DXTabControl;
			var selection_item = values[1];

			// With no tabs there is nothing to fall back to, so the selection is passed through
			// unchanged.
			if (tav_control?.Items?.Count <= 0)
				return selection_item;

			object default_active_item = tav_control.Items[0];
			if (tav_control.Items.Contains(selection_item))
				default_active_item = selection_item;

			return default_active_item;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// Conversion is one way; no values are sent back to the sources.
			return new object[0];
		}
	}

	class TunnelDesignNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			if(!(value is TunnelViewModel) && !(value is SequenceViewModel))
				return null;

			TunnelViewModel tv_ = null;
			// A sequence is resolved through its owning tunnel view model, so both kinds of item
			// show the tunnel's name.
			if( value is SequenceViewModel)
			{
				var sv_ = value as SequenceViewModel;
				tv_ = sv_.TunnelVM;
			}
			else if(value is TunnelViewModel)
			{
				tv_ = value as TunnelViewModel;
			}
			return tv_.Name;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return new object[0];
		}
	}

	class SequenceTabTemplateSelector : DataTemplateSelector
	{
		private TestDevUIResources testdev_resources = new TestDevUIResources();

		public DataTemplate DefaultTemplate { get; set; }
		public DataTemplate SummaryTemplate { get; set; }
		public DataTemplate GeometryTemplate { get; set; }
		public DataTemplate ProfileTemplate { get; set; }
		public DataTemplate PathTemplate { get; set; }

		//Material
		public DataTemplate MaterialCollectionTemplate { get; set; }
		public DataTemplate MaterialSequenceTemplate { get; set; }
		public DataTemplate MaterialTemplate { get; set; }

		//BCs, Inits
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Resource templates are looked up on every call; the first matching type check below
			// wins, so branch order decides the template when an item fits more than one type.
			var default_test_template = testdev_resources["TestDefaultTemplate"] as DataTemplate;
			var collection_template = testdev_resources["TestDevCollectionTemplate"] as DataTemplate;
			var sequence_template = testdev_resources["TestDevTemplate"] as DataTemplate;

			//Geometry Preview
			if (item is TunnelGeometryViewModel)
			{
				// A tunnel with no outer profile defined yet shows the summary instead of the
				// geometry preview.
				if (!(item as TunnelGeometryViewModel).Profile.IsOuterDefined)
					return SummaryTemplate;

				return GeometryTemplate;
			}
			//Profile Preview
			else if (item is ProfileGeometryViewModel)
			{
				return ProfileTemplate;
			}
			//Path Preview
			else if (item is PathGeometryViewModel)
			{
				return PathTemplate;
			}

			//Material
			else if (item is MaterialCollectionViewModel)
			{
				var collection = (item as MaterialCollectionViewModel).Sequences;
				// An empty material collection also falls back to the summary template.
				if (!collection.Any())
					return SummaryTemplate;

				return MaterialCollectionTemplate;
			}
			else if(item is MaterialSequenceViewModel)
			{
				return MaterialSequenceTemplate;
			}
			else if (item is MaterialViewModel)
			{
				return MaterialTemplate;
			}
			//Collection Preview
			else if (item is BCSCollectionViewModel)
			{
				return collection_template;
			}
			else if (item is BCSSequenceViewModel)
			{
				return sequence_template;
			}

			// Any other item, including null, gets DefaultTemplate.
			return DefaultTemplate;
		}
	}

	//Griddesign
	class TunnelDesignRowTemplateSelector : DataTemplateSelector
	{
		private TestDevUIResources testdev_resources = new TestDevUIResources();

		public DataTemplate EmptyTemplate { get; set; }
		public DataTemplate TunnelDesignTemplate { get; set; }
		public DataTemplate ProfileTemplate { get; set; }
		public DataTemplate PathTemplate { get; set; }

		//Material
		public DataTemplate MaterialCollectionTemplate { get; set; }
		public DataTemplate MaterialSequenceTemplate { get; set; }
		public DataTemplate MaterialTemplate { get; set; }

		//BCs, Inits
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Only DevExpress grid cell data carries a row; anything else, including null, gets
			// EmptyTemplate.
			if (!(item is EditGridCellData))
				return EmptyTemplate;

			EditGridCellData grid = item as EditGridCellData;
			// Templates are chosen from the row's own object, not from the cell.
			var raw_model = grid.RowData.Row;

			if (raw_model is TunnelViewModel)
			{
				return TunnelDesignTemplate;
			}
			else if (raw_model is ProfileGeometryViewModel)
			{
				return ProfileTemplate;
			}
			else if (raw_model is PathGeometryViewModel)
			{
				return PathTemplate;
			}
			
			//Material
			else if (raw_model is MaterialCollectionViewModel)
			{
				return MaterialCollectionTemplate;
			}
			else if (raw_model is MaterialSequenceViewModel)
			{
				return MaterialSequenceTemplate;
			}
			else if (raw_model is MaterialViewModel)
			{
				return MaterialTemplate;
			}
			//Collection
			else if (raw_model is BCSCollectionViewModel)
			{
				DataTemplate ret = null;
				var type = (raw_model as BCSCollectionViewModel).Type;
				// Collections pick a row layout by sequence type: SUPPORTS and LOADS each have
				// their own, and every other type uses TestRowTemplate.
				if (type == SequenceType.SUPPORTS)
					ret = testdev_resources["SupportRowTemplate"] as DataTemplate;
				else if (type == SequenceType.LOADS)
					ret = testdev_resources["LoadRowTemplate"] as DataTemplate;
				else
					ret = testdev_resources["TestRowTemplate"] as DataTemplate;

				return ret;
			}
			//Sequence
			else if (raw_model is BCSSequenceViewModel)
			{
				DataTemplate ret = null;
				var type = (raw_model as BCSSequenceViewModel).Type;
				// Every BCS sequence row gets DefaultBCRowTemplate whatever its type.
				if (type == SequenceType.SUPPORTS || type == SequenceType.LOADS)
					ret = testdev_resources["DefaultBCRowTemplate"] as DataTemplate;
				else
					ret = testdev_resources["DefaultBCRowTemplate"] as DataTemplate;

				return ret;
				
			}

			return EmptyTemplate;
		}
	}

}
