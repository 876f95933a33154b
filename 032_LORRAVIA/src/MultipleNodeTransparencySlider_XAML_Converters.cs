/*
 * Value converters for XAML bindings that turn a node selection, and for the transparency panel
 * also the active stage and a flag, into Visibility. Both are one-way; ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
	public class ListVisibilityCollapsedConverter : IValueConverter
	{
		/// <summary>
		/// Visible only for an IList with exactly one item; any other count or type gives
		/// Collapsed.
		/// </summary>
		public Visibility getVisibilityForValue(Object? value)
		{
			if (value is System.Collections.IList list)
			{
				if (list.Count == 1)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Collapsed;
				}
			}
			else return Visibility.Collapsed;
		}
		/// <summary>
		/// For a non-empty IList&lt;CAD3DNode&gt;, the first node's GeomGraph decides for the whole
		/// list through GetShouldShowCustomProperties; if that graph is null, or the value is not
		/// such a list, the single-item rule applies.
		/// </summary>
		public object Convert(object value,
							  Type targetType,
							  object parameter,
							  CultureInfo culture)
		{
			object binding = Binding.DoNothing;
			if (value is IList<CAD3DNode> nodes && nodes.Any())
			{
				var graph = nodes.First()?.GeomGraph;

				if (graph !=null)
				{
					if(graph.GetShouldShowCustomProperties(nodes))
					{
						binding = Visibility.Visible;
					}
					else
					{
						binding = Visibility.Collapsed;
					}

				}
				else
				{
					binding = getVisibilityForValue(value);
				}
					
			}
			else
			{
				binding = getVisibilityForValue(value);
			}

			return binding;
		}

		public object ConvertBack(object value,
								  Type targetType,
								  object parameter,
								  CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Converts for multiple nodes the boolean value of the GroupsTransparency into visibility values
	/// </summary>
	public class TransparencyPropertiesVisibilityCollapsedConverter : IMultiValueConverter
	{
		/// <summary>
		/// Expects values[0] nodes, values[1] the stage and values[2] a bool, so the array needs at
		/// least three entries. A false flag collapses first; otherwise the slider shows if any
		/// node can show transparency properties, has the stage in its grouping and has no group or
		/// a group not setting transparency, e.g. one node without a group is enough. A missing
		/// list or stage, or an empty list, gives Visible.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var show_custom_properties_obj = values[2];
			if (show_custom_properties_obj is bool)
			{
				var show_custom_properties = (bool)show_custom_properties_obj;

				if (!show_custom_properties)
				{
					return Visibility.Collapsed;
				}
			}

			var nodes = values[0] as IReadOnlyList<IViewIndependentEntityWrapper>;
			if (nodes != null)
			{
				var active_stage = values[1] as Stage;

				if (active_stage != null && nodes.Any())
				{
					bool showSlider = false;
					foreach (var node in nodes.Select(view => view.ViewIndependentNode))
					{
						if (node.CanShowTransparencyProperties 
							&& node.NodeGrouping.ProjectContainsStage(active_stage))
						{
							var group = node.NodeGrouping[active_stage];
							if (group == null || group.GroupSetsTransparency == false)
							{
								showSlider = true;
								break;
							}
						}
					}

					if (showSlider)
					{
						return Visibility.Visible;
					}
					else
					{
						return Visibility.Collapsed;
					}
				}
			}

			return Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
