/*
 * Provides one row of a data grid for a single geometry node. It relays the node's name, role,
 * highlight, selection, visibility and stage activity to the view through change notifications. It
 * subscribes to events on the node, on the node's view entry and on the staged project context,
 * and it registers itself as a selection context with the CAD project view context. The owner must
 * call detach to undo all of these links. The Property column shows the node's applied property
 * for the current stage, or a substitute name supplied by the group view model.
 */
using LORRAVIA;
using System;
using System.Linq;

namespace LORRAVIA
{
	// The view model which will be represeted in the datagrid view
	public class GroupGridNodeViewModel : PropertyChangedRaiser
	{
		/// <summary>
		/// Assigned only through the CADProjectViewContext property, so the selection-context
		/// registration stays in step with it.
		/// </summary>
		private CADProjectViewContext _cadProjectViewContext;
		/// <summary>
		/// Cached so IsNodeActiveInStage raises a change only when the recomputed value differs.
		/// </summary>
		private bool _isNodeActiveInStage;

		public GroupGridNodeViewModel(GeometryNode node, 
									  StagedProjectViewContext stageViewContext, 
									  CADProjectViewContext projectViewContext,
									  IPropertyGroupViewModel groupVM)
		{
			Node = node;
            // Three handlers share PropertyChangedExtended, and each one filters by property name;
            // detach removes each of them.
            Node.PropertyChangedExtended += OnGeometryNodeAppliedPropertiesChanged;
			Node.IsHighlightedChangedEvent += OnGeometryNodeIsHighlightedChanged;
			Node.IsSelectedChangedEvent += OnGeometryNodeIsSelectedChanged;
			Node.PropertyChangedExtended += OnNodeNameChanged;
            Node.PropertyChangedExtended += OnNodeRoleChanged;
            GeometryNodeView geomView;
            // Visibility is watched only if the node already has a view entry at construction; an
            // entry added later is not subscribed.
            if (projectViewContext.GeometryToViewedGeometry.TryGetValue(Node, out geomView))
            {
                geomView = projectViewContext.GeometryToViewedGeometry[Node];
                geomView.PropertyChangedExtended += OnGeometryNodeViewIsVisibleChanged;
            }
			StageViewContext = stageViewContext;
			CADProjectViewContext = projectViewContext;
			_GroupViewModel = groupVM;
			// Keep the stage update last: it needs both Node and StageViewContext to be set.
			StageViewContext.PropertyChangedExtended0 += OnCurrentStageOrSRFChanged0;

			updateIsNodeActiveInStage();
        }

        /// <summary>
        /// Undoes every subscription made in the constructor, plus the selection-context
        /// registration. Without this, the node and the contexts keep holding references to this
        /// row.
        /// </summary>
        public void detach()
		{
			Node.PropertyChangedExtended -= OnGeometryNodeAppliedPropertiesChanged;
            Node.IsHighlightedChangedEvent -= OnGeometryNodeIsHighlightedChanged;
            Node.IsSelectedChangedEvent -= OnGeometryNodeIsSelectedChanged;
            Node.PropertyChangedExtended -= OnNodeNameChanged;
            Node.PropertyChangedExtended -= OnNodeRoleChanged;
            GeometryNodeView geomView;
            if (CADProjectViewContext.GeometryToViewedGeometry.TryGetValue(Node, out geomView))
            {
                geomView = CADProjectViewContext.GeometryToViewedGeometry[Node];
                geomView.PropertyChangedExtended -= OnGeometryNodeViewIsVisibleChanged;
            }
            StageViewContext.PropertyChangedExtended0 -= OnCurrentStageOrSRFChanged0;
            // Unregisters directly rather than through the setter, so the CADProjectViewContext
            // property still returns the context afterwards.
            CADProjectViewContext.unregisterSelectionChangedContext(this);
        }

        public GeometryNode Node { get; private set; }
		public StagedProjectViewContext StageViewContext { get; private set; }
		public CADProjectViewContext CADProjectViewContext
		{
			get
			{
				return _cadProjectViewContext;
			}
			private set
			{
				// Unregisters from the old context before registering with the new one, so this
				// setter leaves the row registered with one context at most.
				if (_cadProjectViewContext != value)
				{
					if (_cadProjectViewContext != null)
						_cadProjectViewContext.unregisterSelectionChangedContext(this);

					_cadProjectViewContext = value;

					if (_cadProjectViewContext != null)
						_cadProjectViewContext.registerSelectionChangedContext(this, "SELECTION_CHANGED_CONTEXT_LISTVIEW");
				}
            }
		}
	
		public string Name => Node.Name;
		public void OnNodeNameChanged(Object sender, PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "Name")
			{
				RaisePropertyChanged("Name");
			}
		}

	
		public string GroupRole => Node.GroupRole;

        public string Property
        {
            get
            {
                // Uses the current stage's applied property name when one applies, otherwise the
                // substitute name.
                if (HasApplicableProperty(Node))
                {
                    return Node.AppliedProperties[StageViewContext.CurrentStage].Name;
                }
                else
                {
                    return GetSubstitutePropertyName(Node);
                }
            }
        }
        public string Role => Node.Role;

		private IPropertyGroupViewModel _GroupViewModel { get; set; }

		/// <summary>
		/// Returns true when no group view model is set, without checking AppliedProperties.
		/// Otherwise it returns false if the node's group is listed as having no applicable
		/// property, if the node has no applied properties, or if its role maps to a substitute
		/// property.
		/// </summary>
		private bool HasApplicableProperty(GeometryNode n)
		{
			if (_GroupViewModel != null)
			{
				string dispGroupName = _GroupViewModel.GetPropertyGroup(n);
				if (_GroupViewModel.GroupsWithNoApplicableProperty.Contains(dispGroupName)
					|| n.AppliedProperties.Count <= 0
					|| _GroupViewModel.GeometryNodeRoleToSubstituteProperty.ContainsKey(n.Role))
				{
					// node `n` has no applicable property
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Falls back to the node's EntityType when its role has no substitute entry.
		/// </summary>
		private string GetSubstitutePropertyName(GeometryNode n)
		{
			string propertyName = n.EntityType;
			if (_GroupViewModel.GeometryNodeRoleToSubstituteProperty.ContainsKey(n.Role))
			{
                // n.Role maps to the name of the substitute property that will be displayed in datagrid
				propertyName = _GroupViewModel.GeometryNodeRoleToSubstituteProperty[n.Role];
			}
			return propertyName;
		}

		public void OnNodeRoleChanged(Object sender, PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "Role")
			{
				RaisePropertyChanged("Role");
			}
		}

		public bool IsHighlighted
		{
			get
			{
				bool val = false;
				if (Node != null)
				{
					val = Node.IsHighlighted;
				}
				return val;
			}

			set
			{
				if (Node != null)
				{
					GeometryNode node = Node;
					// removed holds the previous value; the change notification and viewport
					// refresh happen only when the new value differs from it.
					bool removed = node.IsHighlighted;
					node.IsHighlighted = value;

					if (removed != value)
					{
						RaisePropertyChanged("IsHighlighted", removed, value);
						if (CADProjectViewContext != null)
							CADProjectViewContext.ViewportLayout.Refresh();
					}
				}
			}
		}

		public void OnGeometryNodeIsHighlightedChanged(Object sender, ValueChangedEventArgs<bool> args)
		{
			RaisePropertyChanged("IsHighlighted");
		}

		public bool IsNodeSelected
		{
			get
			{
				bool val = false;
				if (Node != null)
				{
					val = Node.IsSelected;
				}
				return val;
			}
			set
			{
				if (Node != null)
				{
					bool removed = Node.IsSelected;
					// Selection goes through the display control, with this row as the source,
					// instead of writing Node.IsSelected; the previous value is still compared
					// afterwards to decide whether to notify.
					if (value == true)
					{
						CADProjectViewContext.CADProject.GeomGraph.GeometryDisplayControl.addNodeToSelection(Node, this);
					}
					else
					{
						CADProjectViewContext.CADProject.GeomGraph.GeometryDisplayControl.removeNodeFromSelection(Node, this);
					}

					if (removed != value)
					{
						RaisePropertyChanged("IsNodeSelected", removed, value);
					}
				}
			}
		}

		public void OnGeometryNodeIsSelectedChanged(Object sender, ValueChangedEventArgs<bool> args)
		{
			RaisePropertyChanged("IsNodeSelected");
		}

		public bool IsNodeVisible
		{
			get
			{
				bool val = false;
				if (Node != null)
				{
					GeometryNode node = Node;
					// Visibility is stored on the node's view entry; with no context or no entry,
					// the getter reports false and the setter does nothing.
					if (CADProjectViewContext != null && CADProjectViewContext.GeometryToViewedGeometry.ContainsKey(node))
					{
						val = CADProjectViewContext.GeometryToViewedGeometry[node].IsExplicitlyVisible;
					}
				}
				return val;
			}

			set
			{
				if (Node != null)
				{
					GeometryNode node = Node;
					if (CADProjectViewContext != null && CADProjectViewContext.GeometryToViewedGeometry.ContainsKey(node))
					{
						bool isVis = CADProjectViewContext.GeometryToViewedGeometry[node].IsExplicitlyVisible;

						CADProjectViewContext.GeometryToViewedGeometry[node].IsExplicitlyVisible = value;
						if (isVis != value)
						{
							RaisePropertyChanged("IsNodeVisible", isVis, value);
						}
					}
				}
			}
		}

		public void OnGeometryNodeViewIsVisibleChanged(Object sender, PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "IsExplicitlyVisible")
			{
				RaisePropertyChanged("IsNodeVisible");
			}
		}

		public bool IsNodeActiveInStage
		{
			get
			{
				return _isNodeActiveInStage;
			}
			private set
			{
				if (value != _isNodeActiveInStage)
				{
					bool oldval = _isNodeActiveInStage;
					_isNodeActiveInStage = value;
					RaisePropertyChanged("IsNodeActiveInStage", oldval, value);
				}
			}
		}

		/// <summary>
		/// A null Node is inactive. Otherwise the node is inactive if its property for the current
		/// stage is null, the project's dummy property or the excavated-material property; any
		/// other property makes it active.
		/// </summary>
		protected void updateIsNodeActiveInStage()
		{
			bool newVal = false;
			if (Node != null)
			{
				Stage stage = StageViewContext.CurrentStage;
				PropertyData pData = Node.AppliedProperties[stage];
				if (pData == null || pData == StageViewContext.StagedProject.DummyPropOb() || pData == StageViewContext.StagedProject.ExcavatedMaterialOb())
				{
					newVal = false;
				}
				else
				{
					newVal = true;
				}
			}
			IsNodeActiveInStage = newVal;
		}

		/// <summary>
		/// This handler and the stage handler below recompute activity only for AppliedProperties
		/// or CurrentStage changes.
		/// </summary>
		public void OnGeometryNodeAppliedPropertiesChanged(Object sender, PropertyChangedExtendedEventArgs args)
		{
            if (args.PropertyName == "AppliedProperties")
            {
                updateIsNodeActiveInStage();
            }
		}

		public void OnCurrentStageOrSRFChanged0(Object sender, PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "CurrentStage")
			{
				updateIsNodeActiveInStage();
			}
		}
    }
}
