/*
 * A DevExpress TrackBarEdit whose value from 0 to 1 is opacity, that is 1 minus transparency.
 * Three dependency properties, CADProjectViewContext, StagedProjectViewContext and ActiveNodeList,
 * each rewire subscriptions when they change and then refresh the slider value and the enabled
 * state. Through GeometryToViewedGeometry the slider listens for Transparency on the views of the
 * active geometry nodes, for ActiveOperation on the project and for CurrentStage on the staged
 * context. Moving the slider reaches updatePropertiesWithControl through ValuePropertyChanged, and
 * the _lock flag stops values pushed from the model from being written back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.ObjectModel;

using System.Windows;

using devDept.Eyeshot.Translators;
using devDept.Eyeshot;

using DevExpress.Xpf.Editors;

namespace LORRAVIA
{
	public class MultipleNodeTransparencySlider : TrackBarEdit
	{
		public MultipleNodeTransparencySlider() : base()
		{
			// Range 0 to 1 in opacity units; TickFrequency 0.05 gives 21 tick positions, 0, 0.05
			// and so on up to 1.
			base.Minimum                   = 0;
			base.Maximum                   = 1;
			base.TickFrequency             = 0.05;
			base.SmallStep                 = 0.1;
			base.LargeStep                 = 0.25;
			                               
			IsEnabled                      = true;
		}

		public void OnProjectActiveOperationChanged(object? sender,
													PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "ActiveOperation")
			{
				updateControlIsEnabledWithProperties();
			}
		}

		public CADProjectViewContext? CADProjectViewContext
		{
			get => GetValue(CADProjectViewContextProperty) as CADProjectViewContext;
			set => SetValue(CADProjectViewContextProperty, value);
		}

		public static readonly DependencyProperty CADProjectViewContextProperty = DependencyProperty.Register(
			nameof(CADProjectViewContext),
			typeof(CADProjectViewContext),
			typeof(MultipleNodeTransparencySlider),
			new FrameworkPropertyMetadata(OnCADViewContextChanged));

		/// <summary>
		/// View listeners depend on both the context and the node list, so the current
		/// ActiveNodeList is detached from the old context's views and attached to the new one's.
		/// </summary>
		static void OnCADViewContextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var transparency_slider = dependencyObject as MultipleNodeTransparencySlider;

			var oldCADViewContext = args.OldValue as CADProjectViewContext;
			Project? oldProject = null;

			transparency_slider.removeNodeViewPropertyChangedListener(oldCADViewContext, transparency_slider.ActiveNodeList);
			if (oldCADViewContext != null)
			{
				oldProject = oldCADViewContext.CADProject as Project;
			}


			var newCADViewContext = args.NewValue as CADProjectViewContext;
			Project? newProject = null;

			transparency_slider.addNodeViewPropertyChangedListener(newCADViewContext, transparency_slider.ActiveNodeList);
			if (newCADViewContext != null)
			{
				newProject = newCADViewContext.CADProject as Project;
			}

			// The project listener moves only when the project itself differs, so two contexts
			// sharing one project keep a single subscription.
			if (oldProject != newProject)
			{
				if (oldProject != null)
				{
					oldProject.PropertyChangedExtended
						-= transparency_slider.OnProjectActiveOperationChanged;
				}

				if (newProject != null)
				{
					newProject.PropertyChangedExtended
						+= transparency_slider.OnProjectActiveOperationChanged;
				}
			}
			transparency_slider.updateControlWithProperties();

			transparency_slider.updateControlIsEnabledWithProperties();
		}

		public StagedProjectViewContext? StagedProjectViewContext
		{
			get => GetValue(StagedProjectViewContextProperty) as StagedProjectViewContext;
			set => SetValue(StagedProjectViewContextProperty, value);
		}

		public static readonly DependencyProperty StagedProjectViewContextProperty = DependencyProperty.Register(
			nameof(StagedProjectViewContext),
			typeof(StagedProjectViewContext),
			typeof(MultipleNodeTransparencySlider),
			new FrameworkPropertyMetadata(OnStagedProjectViewContextChanged));

		/// <summary>
		/// Moves the CurrentStage listener between staged contexts and refreshes; the staged
		/// context is read nowhere else.
		/// </summary>
		static void OnStagedProjectViewContextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var transparency_slider = dependencyObject as MultipleNodeTransparencySlider;

			var old_staged_project_view_context = args.OldValue as StagedProjectViewContext;
			if (old_staged_project_view_context != null)
			{
				old_staged_project_view_context.PropertyChangedExtended
					-= transparency_slider.OnStageChanged;
			}

			var new_staged_project_view_context = args.NewValue as StagedProjectViewContext;
			if (new_staged_project_view_context != null)
			{
				new_staged_project_view_context.PropertyChangedExtended
					+= transparency_slider.OnStageChanged;
			}

			transparency_slider.updateControlWithProperties();
			transparency_slider.updateControlIsEnabledWithProperties();
		}

		public void OnStageChanged(object? sender,
									PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "CurrentStage")
			{
				updateControlWithProperties();
				updateControlIsEnabledWithProperties();
			}
		}

		public ReadOnlyObservableCollection<CAD3DNode>? ActiveNodeList
		{
			get => GetValue(ActiveNodeListProperty) as ReadOnlyObservableCollection<CAD3DNode>;
			set => SetValue(ActiveNodeListProperty, value);
		}

		public static readonly DependencyProperty ActiveNodeListProperty = DependencyProperty.Register(
			nameof(ActiveNodeList),
			typeof(ReadOnlyObservableCollection<CAD3DNode>),
			typeof(MultipleNodeTransparencySlider),
			new FrameworkPropertyMetadata(OnActiveNodeListChanged));

		/// <summary>
		/// Mirror of the context callback: the current CADProjectViewContext is used to detach the
		/// old nodes' views and attach the new nodes' views.
		/// </summary>
		static void OnActiveNodeListChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var transparency_slider = dependencyObject as MultipleNodeTransparencySlider;

			if (args.OldValue != null)
			{
				(args.OldValue as INotifyCollectionChanged).CollectionChanged
					-= transparency_slider.HandleNodeListPropertyChanged;
			}

			var oldNodeList = args.OldValue as ReadOnlyObservableCollection<CAD3DNode>;
			transparency_slider.removeNodeViewPropertyChangedListener(transparency_slider.CADProjectViewContext, oldNodeList);

			if (args.NewValue != null)
			{
				(args.NewValue as INotifyCollectionChanged).CollectionChanged
					+= transparency_slider.HandleNodeListPropertyChanged;
			}

			var newNodeList = args.NewValue as ReadOnlyObservableCollection<CAD3DNode>;
			transparency_slider.addNodeViewPropertyChangedListener(transparency_slider.CADProjectViewContext, newNodeList);

			transparency_slider.updateControlWithProperties();

			transparency_slider.updateControlIsEnabledWithProperties();
		}
		/// <summary>
		/// Keeps the view listeners in step with added and removed nodes before refreshing the
		/// value and enabled state.
		/// </summary>
		public void HandleNodeListPropertyChanged(object? sender,
									 NotifyCollectionChangedEventArgs args)
		{
			if (args.OldItems != null)
			{
				removeNodeViewPropertyChangedListener(CADProjectViewContext,
					args.OldItems.OfType<CAD3DNode>());
			}

			if (args.NewItems != null)
			{
				addNodeViewPropertyChangedListener(CADProjectViewContext,
					args.NewItems.OfType<CAD3DNode>());
			}

			// A reset carries no item lists, so the listener is taken off every view and put back
			// on the views of the nodes now in the list.
			if (args.Action == NotifyCollectionChangedAction.Reset
				&& CADProjectViewContext != null)
			{
				foreach (var view in CADProjectViewContext.GeometryToViewedGeometry.Values)
				{
					view.PropertyChangedExtended -= OnCurrentViewNodeListViewPropertyChanged;
				}

				addNodeViewPropertyChangedListener(CADProjectViewContext, ActiveNodeList);
			}

			updateControlWithProperties();

			updateControlIsEnabledWithProperties();
		}

		/// <summary>
		/// Only Transparency changes on a watched view move the slider; enabled state does not
		/// depend on them.
		/// </summary>
		public void OnCurrentViewNodeListViewPropertyChanged(object? sender,
															 PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "Transparency")
			{
				updateControlWithProperties();
			}
		}

		/// <summary>
		/// Only GeometryNode entries that have a view in GeometryToViewedGeometry are used, so
		/// nodes without a view are skipped instead of failing the dictionary lookup; a null
		/// context or list does nothing.
		/// </summary>
		private void removeNodeViewPropertyChangedListener(CADProjectViewContext viewContext,
															IEnumerable<CAD3DNode>? oldNodeList)
		{
			if (viewContext != null
				&& oldNodeList != null)
			{
				var oldGeometryNodeListArray = oldNodeList
												.Where(node => node is GeometryNode
																&& viewContext.GeometryToViewedGeometry.ContainsKey(node as GeometryNode))
												.ToArray();

				foreach (var geoNode in oldGeometryNodeListArray)
				{
					viewContext.GeometryToViewedGeometry[geoNode as GeometryNode].PropertyChangedExtended
						-= OnCurrentViewNodeListViewPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Same filtering as the remove method, so listeners are added and removed on the same set
		/// of views.
		/// </summary>
		private void addNodeViewPropertyChangedListener(CADProjectViewContext CADContext,
														IEnumerable<CAD3DNode>? newNodeList)
		{
			if (CADContext != null
				&& newNodeList != null)
			{
				var newGeometryNodeListArray = newNodeList
												.Where(node => node is GeometryNode
																&& CADContext.GeometryToViewedGeometry.ContainsKey(node as GeometryNode))
												.ToArray();

				foreach (var geoNode in newGeometryNodeListArray)
				{
					CADContext.GeometryToViewedGeometry[geoNode as GeometryNode].PropertyChangedExtended
						+= OnCurrentViewNodeListViewPropertyChanged;
				}
			}
		}

		#region Slider Private Methods

		/// <summary>
		/// Recomputed on each read: _active_gns holds the selected GeometryNode items, null without
		/// a list; _gns holds every geometry node of the project graph, null if any link in the
		/// chain is null.
		/// </summary>
		IList<GeometryNode>? _active_gns { get => ActiveNodeList?.Where(n => n is GeometryNode).Select(n => n as GeometryNode)?.ToArray() ?? null; }
		IList<GeometryNode>? _gns { get => CADProjectViewContext?.CADProject?.GeomGraph?.GeometryNodeEnumerator?.ToArray() ?? null; }

		/// <summary>
		/// Enabled whenever the project graph yields geometry nodes, whatever the selection.
		/// </summary>
		private void updateControlIsEnabledWithProperties()
		{
			IsEnabled = _gns != null;
		}

		/// <summary>
		/// Set only while update_slider_value_with_lock assigns Value, so the resulting change is
		/// not written back to the model.
		/// </summary>
		bool _lock = false;
		private void update_slider_value_with_lock(double value)
		{
			_lock = true;
			base.Value = value;
			_lock = false;
		}

		/// <summary>
		/// With GlobalDefaultTransparency 0.3 the slider shows 0.7; with exactly one selected
		/// geometry node whose view has Transparency 0.8 it shows 0.2; two or more selected nodes
		/// fall back to the global value. Only the per-node value is clamped to Minimum and
		/// Maximum.
		/// </summary>
		private void updateControlWithProperties()
		{
			var project_view_context = CADProjectViewContext;

			if (project_view_context == null)
			{
				return;
			}

			// by default the slider should reflect the global transparency value
			var opacity = 1 - project_view_context.CADViewContext.GlobalDefaultTransparency;

			var active_gn = _active_gns != null && _active_gns.Count == 1
				? _active_gns.First()
				: null;

			// but if there is a single selection that has a local transparency value, use that
			GeometryNodeView? gn_node_view = null;
			if (active_gn != null
				&& CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(active_gn, out gn_node_view)
				&& gn_node_view != null)
			{
				opacity = Math.Max(Math.Min(1 - gn_node_view.Transparency, Maximum), Minimum);
			}

			update_slider_value_with_lock(opacity);
		}

		/// <summary>
		/// Updates the values of the model with the new value from the slider control.
		/// If a node or multiple nodes are selected in the 3d view context, then the values
		/// will be determined by their local transparency. If no nodes are selected, then the global 
		/// transparency will be determined by the slider.
		/// </summary>
		private void updatePropertiesWithControl()
		{
			if (_lock)
			{
				return;
			}

			var active_gns = _active_gns;
			// The nodes to write are the selected geometry nodes, or every node in the graph when
			// none are selected.
			var gns = (active_gns != null && active_gns.Count > 0)
				? active_gns
				: _gns;

			// The global default changes only when a list is bound but holds no geometry nodes;
			// with no list bound, active_gns is null and only the per-node writes below happen.
			if (active_gns != null
				&& active_gns.Count == 0)
			{
				var pvc = CADProjectViewContext;
				if (pvc != null)
				{
					pvc.CADViewContext.GlobalDefaultTransparency = 1 - Value;
				}
			}

			if (gns != null)
			{
				foreach (var gn in gns)
				{
					if (CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(gn, out GeometryNodeView gn_view)
						&& gn_view != null)
					{
						// Without a selection only nodes whose role is not a support role are
						// written; with a selection every selected node is written regardless of
						// role. Value 0.6 sets Transparency 0.4.
						bool is_non_support_selection   = (active_gns == null || !active_gns.Any()) && !CAD3DGraph.IsSupportRole(gn.Role);
						bool is_active_support_selection = active_gns?.Any() == true;

						if (is_non_support_selection || is_active_support_selection)
						{
							gn_view.Transparency = 1 - Value;
						}
					}
				}
				// The viewport is invalidated once after all writes so the new transparency is
				// redrawn.
				if (CADProjectViewContext.ViewportLayout != null)
				{
					CADProjectViewContext.ViewportLayout.Invalidate();
				}
			}
		}
		#endregion //Slider Private Methods

		#region Protected Functions
		/// <summary>
		/// Every value change, whether from the user or from code, passes through here; inside
		/// update_slider_value_with_lock the _lock check makes the write-back return early.
		/// </summary>
		protected override void ValuePropertyChanged(double oldValue,
													 double value)
		{
			base.ValuePropertyChanged(oldValue, value);

			updatePropertiesWithControl();
		}
		#endregion //Protected Functions
	}
}
