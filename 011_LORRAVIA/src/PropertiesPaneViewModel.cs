using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;


namespace LORRAVIA
{
	//  This is a ToolViewModel, the classes that inherit from ModelTreeItem can get
	//	RFCProperties for themselves and this viewer will show them
	public class PropertiesPaneViewModel : ToolViewModel
	{
		private ICAD2DStagedProject _proj;
		private CAD2DProjectViewContext _viewContext;
		protected readonly Workspace _workspace;

        //  the consructor
		public PropertiesPaneViewModel(Workspace ws) : base("Properties")
		{
            this.ShowPinButton = true;
            this.AutoHide = false;

			//  these MIGHT not be the same as the ones that the workspace has
			_workspace = ws;
			proj = ws.ActiveProject as ICAD2DStagedProject;
			ViewContext = ws.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

			//  listen to when any properties change
			_workspace.PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;

			// listen for node selection changes
			if (ViewContext != null)
			{
				ViewContext.Selection.NodeSelectionChanged += OnNodeSelectionChanged;
			}

			CloseEvent += PropertiesPaneViewModel_Closing;

        }

		public ICAD2DStagedProject proj 
		{ get => _proj; protected set 
			{ 
				_proj = value; 
				RaisePropertyChanged("proj"); 
			} 
		}

		public CAD2DProjectViewContext ViewContext { get => _viewContext; 
			protected set
			{
				if (_viewContext != value)
				{ 
					_viewContext = value;
					RaisePropertyChanged(nameof(ViewContext));
				}
			} 
		}


		//  this one will return the project as a 2D project, or return null
		protected CAD2DProject proj2D
		{
			get => _proj as CAD2DProject;
		}


		public string modelTreeItemName { get
			{
				if(_treeItemsSelection.Count > 1)
				{
					return $"{_treeItemsSelection.Count} items selected";
				}
				else if (_treeItemsSelection.Count == 1)
				{
					return _treeItemsSelection[0].Name;
				}
				return String.Empty;
			} }

		public bool PropGridVisible { get => _treeItemsSelection.Count > 0; }

		public bool GroupingVisible  { get => ViewContext?.DisplaySettings?.VisualizeByGroups == true && _groupingItems.Count > 0; }

		//  when called we should be on the main thread
		protected void RegeneratePropertyGrid()
		{
			if(propertyGenerator != null)
			{
                applyMergedChanged();
				GeneratedPropertyTree();
			}
		}


        protected override string WorkspaceName => "RightHost";

		#region Grouping

		private List<GroupSummaryObject> _groupItemsSource = null;
		public List<GroupSummaryObject> GroupItemsSource
		{
			get => _groupItemsSource;
			set
			{
				_groupItemsSource = value;
				RaisePropertyChanged("GroupItemsSource");
			}
		}

		private GroupSummaryObject _currentGroup = null;
		public GroupSummaryObject CurrentGroup
		{
			get => _currentGroup;
			set
			{
				_currentGroup = value;
				if (!useApplyButton)
				{
					applyGrouping();
				}
				RaisePropertyChanged("CurrentGroup");
			}
		}

		#endregion

		#region Properties Grid
		//  in this class we need to be able to generate a datagrid for our properties
		//	so we need the PropertyTreeGenerator and the list of properties
		private ObservableCollection<DataGridDisplayProperty> _GridItemSource = null;
		public ObservableCollection<DataGridDisplayProperty> GridItemsSource
		{
			get => _GridItemSource;
			set
			{
				if(_GridItemSource != value)
				{
					_GridItemSource = value;
					RaisePropertyChanged("GridItemsSource");
				}
			}
		}


        private ObservableCollection<UICommandModel> _ExtraCommands;
		//  if you just select one node, we can show some things like expand/collapse node
		public ObservableCollection<UICommandModel> ExtraCommands
		{
			get => _ExtraCommands;
			set
			{
				if(_ExtraCommands != value)
				{
					_ExtraCommands = value;
					RaisePropertyChanged("ExtraCommands");
				}
			}
		}


        private LORRAVIA2DPropertyGenerator propertyGenerator { get; set; } = null;
		private RFCPropertyTree propertyTree { get; set; } = null;
		private IRFCProperty propToUse { get; set; } = null;
		private Type typeToUse { get; set; } = null;

        private List<ModelTreeItem> _treeItemsSelection = new List<ModelTreeItem>();
		private List<ModelTreeItem> _groupingItems = new List<ModelTreeItem>();
		private bool useApplyButton = true;

        /// <summary>
        /// Rebuilds everything from _treeItemsSelection. With the apply button on, each ICloneable
        /// property is cloned so that grid edits touch only the copy until Apply; items that cannot
        /// be cloned are edited directly.
        /// </summary>
        public void RefreshSelectedProperties()
		{
			propertyGenerator = null;
			propertyTree = null;
			ExtraCommands = null;
			propToUse = null;
			typeToUse = null;

			// resetting the clone values
			clonedOriginalPairProperties.Clear();

			// one from the project, and one from the tree
			selectedItems.Clear();
			// Keys are positions in selectedItems. Items with no property are skipped, so these
			// can differ from positions in _treeItemsSelection.
			selectedItemIndexToTreeItem.Clear();

            for(int i = 0; i < _treeItemsSelection.Count; ++i)
			{
				ModelTreeItem mti = _treeItemsSelection[i];
				IRFCProperty item = mti.GetLORRAVIAProperty();
				if(item != null)
				{

					if (useApplyButton)
					{
						if (item is ICloneable cloneableItem)
						{
							var cloned = cloneableItem.Clone();
							clonedOriginalPairProperties.Add(new Tuple<object, object>(cloned, item));
							selectedItems.Add(cloned as IRFCProperty);
							item = cloned as IRFCProperty;
						}
						else
						{
							selectedItems.Add(item);
						}
					}
					else
					{
						selectedItems.Add(item);
					}
					selectedItemIndexToTreeItem.Add(selectedItems.Count - 1, mti);
				}


			}

			GeneratedPropertyTree();

			// Extra commands are only offered when exactly one node is selected; with several
			// selected, ExtraCommands stays null.
			if (_treeItemsSelection.Count == 1 && _treeItemsSelection[0] is NodeModelTreeItem NMTI)
			{
				var cmds = NMTI.ViewModel.GetExtraCommandsForPropertiesPane();
				ExtraCommands = new ObservableCollection<UICommandModel>(cmds);
			}

            // These getters derive from the selection and the clone list, so they must be raised
            // after both are rebuilt.
            RaisePropertyChanged("modelTreeItemName");
			RaisePropertyChanged("PropGridVisible");
			RaisePropertyChanged("ApplyButtonVisible");
			RaisePropertyChanged("GroupingVisible");
        }

        private List<IRFCProperty> selectedItems = new List<IRFCProperty>();
		private List<RFCPropertyTree> trees = new List<RFCPropertyTree>();
		private Dictionary<int, ModelTreeItem> selectedItemIndexToTreeItem = new Dictionary<int, ModelTreeItem>();
        /// <summary>
        /// With no selection, an empty collection is assigned rather than null so the grid shows
        /// nothing instead of stale rows.
        /// </summary>
        private void GeneratedPropertyTree()
		{
			if(selectedItems.Count == 0)
			{
                GridItemsSource = new ObservableCollection<DataGridDisplayProperty>();
                return;
            }

			trees.Clear();

			for (int i = 0; i < selectedItems.Count; ++i)
			{
                IRFCProperty item = selectedItems[i];
				if (item is IRFCPropertyTypeBuilder treeObj)
				{
                    // Builders get a tree for the type of their tree item, looked up by index i,
                    // the item's position in selectedItems.
                    trees.Add(treeObj.getTreeForType(selectedItemIndexToTreeItem[i].GetItemType()));
                }
                else
				{ 
                    trees.Add(item.buildTree(_proj));
                }

			}
			// Merging keeps only properties shared by all items, so selecting two unlike nodes can
			// give an empty merge.
			propertyTree = RFCMergedPropertyTree.MergeProperties(selectedItems, trees, _proj);

			//  if merged...lets do a little degenerate case checking here
			if (propertyTree is RFCMergedPropertyTree mergedTree)
			{

				//  no matter what we need to have something...so we know what kind of things and what not
				propToUse = mergedTree.backingClasses[0];

				//  if there are no common properties, we should generate it so that we can still see
				//	the types that are available in the grid...

				//  the use would then select a type in the grid and we would change the type of the grid
				if (mergedTree.propertyValuePairsAllItems.Count == 0)
				{
					// An empty merge would leave a blank grid, so the separate trees are appended
					// instead and every item's types stay visible.
					propertyTree = RFCMergedPropertyTree.AppendTrees(trees, selectedItems);
				}
			}
			else
			{
				//  if the tree isn't merged, then we have the master one that builds a tree off of
				//	all items
				propToUse = selectedItems[0];
			}

			// The generator is handed RegeneratePropertyGrid as a callback so that changes made in
			// the grid can rebuild it.
			if (propertyTree != null && propToUse != null)
			{
                propertyGenerator = new LORRAVIA2DPropertyGenerator(propToUse, ((ICAD2DProject)_proj)?.Units, RegeneratePropertyGrid, null, _proj);
                GridItemsSource = propertyGenerator.GenerateDataGrid(propertyTree);
            }

        }

		/// <summary>
		/// Pushes the merged values into every selected item. When cloning is on, these are the
		/// clones, not the originals.
		/// </summary>
		private void applyMergedChanged()
		{
			if(propertyTree is RFCMergedPropertyTree treer)
			{
				foreach (var item in selectedItems)
				{
					RFCMergedPropertyTree.FinalizeProperties(treer, treer.propertyValuePairsAllItems, item);
				}
			}

		}

        protected void PropertiesPaneViewModel_Closing(object sender, System.ComponentModel.CancelEventArgs args)
        {
			disconnect_listeners();
		}

        protected virtual void disconnect_listeners()
        {
            if (ViewContext != null)
            {
                ViewContext.Selection.NodeSelectionChanged -= OnNodeSelectionChanged;
            }
        }

		/// <summary>
		/// Each selected node can have several views, and every view becomes its own tree item. The
		/// grouping list is rebuilt as well, before the group choice and the grid are worked out.
		/// </summary>
		private void OnNodeSelectionChanged(object sender)
		{
			_treeItemsSelection.Clear();
			_groupingItems.Clear();
            foreach (var selected in ViewContext.Selection.GetSelectedNodes())
            {
                foreach (var selectedView in ViewContext.ViewModelContainer.GetNodeViews(selected))
				{
                    var item = new NodeModelTreeItem(selectedView, selectedView.DisplayName, "", false);
                    _treeItemsSelection.Add(item);
					_groupingItems.Add(item);
                }
            }
			DetermineGroupSelection();
            RefreshSelectedProperties();

        }

		/// <summary>
		/// Picks the group shown for the selection at the current stage. If any node differs from
		/// the first one found, the selection counts as mixed.
		/// </summary>
		private void DetermineGroupSelection()
		{
			//  the index of the current group
			if(_proj is Project CADProj)
			{
				if(ViewContext?.CurrentStage !=  null)
				{
                    GroupModel? current = null;
					bool hasSet = false;
					bool hasChanged = false;
					for (int i = 0; i < _groupingItems.Count; ++i)
					{
						if (_groupingItems[i] is NodeModelTreeItem NMTI)
						{
							var node = ((NodeViewModel)NMTI.ViewModel)?.Node;
							if (node != null)
							{
								if(hasSet == false) { current = node.NodeGrouping[ViewContext.CurrentStage]; hasSet = true; }
								// Comparison is by GUID. A null group on one node and a set group
								// on another also counts as mixed.
								if(node.NodeGrouping[ViewContext.CurrentStage]?.GUID != current?.GUID)
								{
									hasChanged = true;
									break;
								}
							}
						}
					}

                    //  we need to take into account that because of the 'multiple good' state we need to
                    //	just leave the Grouping out
                    List<GroupSummaryObject> gsiss = new List<GroupSummaryObject>()
					{
						new GroupSummaryObject("Ungrouped", System.Windows.Media.Colors.Transparent, "")
                    };

					//  ok now we need to see what group it was set to
					gsiss.AddRange(CADProj.DefinedGroups.Select((g) => new GroupSummaryObject(g.GroupName, g.GroupColour, g.GUID)));
					int selIndex = 0;
					if(hasChanged == true)
					{
						// The mixed entry is put in front so index 0 selects it; "Ungrouped" then
						// moves to index 1.
						gsiss = gsiss.Prepend(new GroupSummaryObject("Multiple Assigned", System.Windows.Media.Colors.Black, "")).ToList();
						selIndex = 0;
					}
					else if(current == null)
					{
						//  ungrouped you don't need to find it in the list, we just leave the current group
						selIndex = 0;
					}
					else
					{
						//  we need to find the selected item group
						bool found = false;
						// Starts at 1 because index 0 is "Ungrouped", matching the order in which
						// gsiss was built.
						int idx = 1;
						foreach (GroupModel group in CADProj.DefinedGroups)
						{
							if(current.GUID == group.GUID)
							{
								found = true;
								selIndex = idx;
							}
							++idx;
						}
						if(found == false) { selIndex = 0; }
					}
                    GroupItemsSource = gsiss;
                    // This goes through the CurrentGroup setter, so with the apply button off it
                    // immediately reapplies the same grouping to the nodes.
                    CurrentGroup = GroupItemsSource[selIndex];
                }
			}

		}

		/// <summary>
		/// Only a real defined group is written. Choosing "Ungrouped", the mixed entry, or a GUID
		/// that no longer matches leaves current null, and the nodes are not changed.
		/// </summary>
		private void applyGrouping()
		{
            if (ViewContext?.CurrentStage != null)
            {
                    GroupModel? current = null;
                    GroupSummaryObject item = CurrentGroup;
                    if (item.GroupName != "Ungrouped")
                    {
                        foreach (GroupModel group in ViewContext.Project.DefinedGroups)
                        {
                            if (group.GUID == item.GUID)
                            {
                                current = group;
                            }
                        }
                    }

                    //  apply the grouping to all of the items
                    if (current != null)
                    {
                        for (int i = 0; i < _groupingItems.Count; ++i)
                        {
                            if (_groupingItems[i] is NodeModelTreeItem NMTI)
                            {
                                var node = ((NodeViewModel)NMTI.ViewModel)?.Node;
                                if (node != null)
                                {
                                    node.UpdateNodeGrouping(ViewContext.CurrentStage, current);
                                }
                            }
                        }
                    }
            }

        }


		//  if we change the project, we want to then switch to listening to all the new information here
		private void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs e)
		{
			// Only rewires when the active project actually changes; a view switch within the same
			// project keeps the current listeners.
			if (e.PropertyName == "ActiveDocumentView" && !object.ReferenceEquals(proj, _workspace.ActiveProject))
			{
				//  DETACH
                if (ViewContext != null)
                {
                    ViewContext.Selection.NodeSelectionChanged -= OnNodeSelectionChanged;
                }

				proj = _workspace.ActiveProject as ICAD2DStagedProject;
				ViewContext = _workspace.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;

				//  CONNECT
				if (ViewContext != null)
				{
					// OnNodeSelectionChanged clears the selection and grouping lists before
					// refilling them.
					ViewContext.Selection.NodeSelectionChanged += OnNodeSelectionChanged;
					OnNodeSelectionChanged(this);
				}
				else
				{
					_treeItemsSelection.Clear();
					_groupingItems.Clear();
					RefreshSelectedProperties();
				}
			}
		}

		/// <summary>
		/// Hidden when nothing was cloned, because edits were then applied directly and there is
		/// nothing to copy back.
		/// </summary>
		public bool ApplyButtonVisible { get => PropGridVisible == true && clonedOriginalPairProperties.Count > 0; }

		private RelayCommand _ApplyButtonCommand = null;
		public ICommand? ApplyButtonCommand
		{
			get
			{
				if(_ApplyButtonCommand == null)
				{
					_ApplyButtonCommand = new RelayCommand(
						(object p) =>
						{
							OnApplyButton();
						});
				}
				return _ApplyButtonCommand;
			}
		}

		/// <summary>
		/// Order matters: merged grid values go into the clones first, then the clones are copied
		/// onto the originals, then grouping is applied.
		/// </summary>
		private void OnApplyButton()
		{
			applyMergedChanged();
			clonedPropertiesToOriginalProperties();
			applyGrouping();
		}



		/// <summary>
		/// Item1 is the clone and Item2 is the original it came from.
		/// </summary>
		protected List<Tuple<object, object>> clonedOriginalPairProperties = new List<Tuple<object, object>>();

		private void clonedPropertiesToOriginalProperties()
		{
			for (int i = 0; i < clonedOriginalPairProperties.Count; ++i)
			{
				var clonedItem = clonedOriginalPairProperties[i].Item1 as IRFCProperty;
				var originalItem = clonedOriginalPairProperties[i].Item2 as ICopyableSettings;
				// Originals that do not implement ICopyableSettings are skipped silently, so their
				// edits stay only on the clone.
				originalItem?.copy_settings(clonedItem);
			}
		}
		#endregion
    }
}
