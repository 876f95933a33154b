/*
 * Keeps a combo box of groups in step with the active CAD document: it shows which group the
 * selected nodes belong to at the current stage, and picking an item assigns them all to that
 * group. When the bound document view model changes, its handlers move from the old model to the
 * new one. Stage changes, finalized selections, replacement of the project's group list and edits
 * to that list all lead to UpdateCombo, which rebuilds ItemsSource and SelectedIndex. A user's
 * choice goes to GroupSelectionChanged, which records the assignment as one undoable action.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media;
using System.Linq;

namespace LORRAVIA
{
    public class GroupSelectionCombo : ComboBox
    {
        /// <summary>
        /// The getter casts the stored value to CADDocumentViewModel, so any other
        /// DocumentViewModel reads back as null and leaves the combo disabled.
        /// </summary>
        public DocumentViewModel ActiveDocumentViewModel
        {
            get { return GetValue(ActiveDocumentViewModelProperty) as CADDocumentViewModel; }
            set { SetValue(ActiveDocumentViewModelProperty, value); }
        }

        public CADDocumentViewModel CADActiveDocumentViewModel
        {
            get { return ActiveDocumentViewModel as CADDocumentViewModel; }
        }

        public static readonly DependencyProperty ActiveDocumentViewModelProperty =
            DependencyProperty.Register("ActiveDocumentViewModel", typeof(DocumentViewModel), typeof(GroupSelectionCombo),
                                        new FrameworkPropertyMetadata(ActiveDocumentViewModelChanged));

        public GroupSelectionCombo() : base()
        {
            SelectionChanged += GroupSelectionChanged;
        }

        protected bool IsComboEnabledForCurrentSelection()
        {
            return CADActiveDocumentViewModel != null
                && CADActiveDocumentViewModel.IsGroupingEnabledForCurrentSelection();
        }

        /// <summary>
        /// Detaches all four handlers from the previous CAD view model before attaching them to the
        /// new one, so a replaced document can no longer refresh this combo. Only a new CAD view
        /// model triggers an immediate refresh.
        /// </summary>
        private static void ActiveDocumentViewModelChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is GroupSelectionCombo theCombo)
            {
                if (args.OldValue != null)
                {
                    if (args.OldValue is CADDocumentViewModel oldCADDocVM)
                    {
                        oldCADDocVM.CADProjectViewContext.PropertyChanged -= theCombo.ListenForStageChange;
                        oldCADDocVM.CADProj.GeomGraph.GeometryDisplayControl.SelectionFinalized -= theCombo.OnSelectionFinalized;
                        oldCADDocVM.Proj.PropertyChanged -= theCombo.OnProjectPropertyChanged;
                        // DefinedGroups can be null, so its collection handler is attached and
                        // detached only when a list exists.
                        if (oldCADDocVM.Proj.DefinedGroups != null)
                        {
                            oldCADDocVM.Proj.DefinedGroups.CollectionChanged -= theCombo.OnDefinedGroupsCollectionChanged;
                        }
                    }
                }
                if (args.NewValue is CADDocumentViewModel newCADDocVM)
                {
                    newCADDocVM.CADProjectViewContext.PropertyChanged += theCombo.ListenForStageChange;
                    newCADDocVM.CADProj.GeomGraph.GeometryDisplayControl.SelectionFinalized += theCombo.OnSelectionFinalized;
                    newCADDocVM.Proj.PropertyChanged += theCombo.OnProjectPropertyChanged;
                    if (newCADDocVM.Proj.DefinedGroups != null)
                    {
                        newCADDocVM.Proj.DefinedGroups.CollectionChanged += theCombo.OnDefinedGroupsCollectionChanged;
                    }

                    theCombo.UpdateCombo();
                }
            }
        }

        /// <summary>
        /// These four handlers filter events down to the relevant property where needed and then
        /// all rebuild the combo the same way.
        /// </summary>
        private void ListenForStageChange(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName == nameof(CADProjectViewContext.CurrentStage))
            {
                UpdateCombo();
            }
        }

        private void OnSelectionFinalized(object sender)
        {
            UpdateCombo();
        }

        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName == nameof(Project.DefinedGroups))
            {
                UpdateCombo();
            }
        }

        private void OnDefinedGroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            UpdateCombo();
        }

        /// <summary>
        /// Leaves the combo disabled and empty when there is no CAD view model, selection list,
        /// context or stage.
        /// </summary>
        private void UpdateCombo()
        {
            if (CADActiveDocumentViewModel != null)
            {
                var selectedEntities = CADActiveDocumentViewModel.CADProj.GeomGraph.GeometryDisplayControl.SelectedNodes;
                var cadContext = CADActiveDocumentViewModel.CADProjectViewContext;
                var stage = cadContext.CurrentStage;
                if(selectedEntities != null 
                    && cadContext != null 
                    && stage != null)
                {
                    // An enabled combo with nothing selected still gets no items, because the
                    // branch below also requires at least one selected node.
                    IsEnabled = IsComboEnabledForCurrentSelection();

                    if (IsEnabled && selectedEntities.Any())
                    {
                        int selectedIndex = -1;
                        // Item 0 is always "Ungrouped" with an empty GUID. Defined groups follow
                        // in list order, so the group at position k ends up at index k + 1.
                        var comboSummaries = new List<GroupSummaryObject>
                        {
                            new GroupSummaryObject("Ungrouped", Colors.Transparent, "")
                        };

                        if (cadContext.CAD3DProject.DefinedGroups != null)
                            comboSummaries.AddRange(cadContext.CAD3DProject.DefinedGroups.Select(g => new GroupSummaryObject(g.GroupName, g.GroupColour, g.GUID)));

                        var viewNodes = selectedEntities.Select(sn => sn.ViewIndependentNode).ToList();
                        var firstGroup = viewNodes.First().NodeGrouping[stage];
                        bool foundMismatch = false;
                        // GUIDs are compared through null propagation: two ungrouped nodes match,
                        // while an ungrouped node next to a grouped one counts as a mismatch. The
                        // loop stops at the first difference.
                        for (int i = 1; i < viewNodes.Count; i++)
                        {
                            var otherGroup = viewNodes[i].NodeGrouping[stage];
                            if (otherGroup?.GUID != firstGroup?.GUID)
                            {
                                foundMismatch = true;
                                break;
                            }
                        }

                        if (foundMismatch)
                        {
                            // With groups A and B, mixed membership gives the items [Multiple
                            // Assigned, Ungrouped, A, B], with index 0 selected so the combo shows
                            // the mixed state.
                            comboSummaries = comboSummaries.Prepend(new GroupSummaryObject("Multiple Assigned", Colors.Black, "")).ToList();
                            selectedIndex = 0;
                        }
                        else if(firstGroup == null)
                        {
                            selectedIndex = 0;
                        }
                        else
                        {
                            bool foundFirstGroupInSet = false;
                            int index = 1;
                            // The count starts at 1 to skip "Ungrouped". For groups [A, B] with
                            // every node in B, index reaches 2 when B matches. The loop has no
                            // break, so the last matching GUID wins.
                            foreach(var group in cadContext.CAD3DProject.DefinedGroups ?? Enumerable.Empty<GroupModel>())
                            {
                                if (firstGroup.GUID == group.GUID)
                                {
                                    foundFirstGroupInSet = true;
                                    selectedIndex = index;
                                }
                                index++;
                            }
                            // A group not in DefinedGroups leaves no item selected.
                            if (!foundFirstGroupInSet)
                                selectedIndex = -1;
                        }

                        // Setting these raises SelectionChanged and so calls
                        // GroupSelectionChanged. That call does nothing here: "Multiple Assigned"
                        // is filtered out there, and any other item already matches every node's
                        // grouping.
                        ItemsSource = comboSummaries;
                        SelectedIndex = selectedIndex;
                    }
                    else
                    {
                        ItemsSource = null;
                        SelectedIndex = -1;
                    }
                }
                else
                {
                    IsEnabled = false;
                    ItemsSource = null;
                    SelectedIndex = -1;
                }
            }
            else
            {
                IsEnabled = false;
                ItemsSource = null;
                SelectedIndex = -1;
            }
        }
        
        /// <summary>
        /// Turns the user's pick into a group assignment for the selected nodes at the current
        /// stage. A null item, for example after ItemsSource is cleared, and the "Multiple
        /// Assigned" placeholder change nothing.
        /// </summary>
        private void GroupSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            var selectedSummaryObject = SelectedItem as GroupSummaryObject;
            if(selectedSummaryObject != null && CADActiveDocumentViewModel != null)
            {
                var selectedEntities = CADActiveDocumentViewModel.CADProj.GeomGraph.GeometryDisplayControl.SelectedNodes;
                var cadContext = CADActiveDocumentViewModel.CADProjectViewContext;
                var stage = cadContext.CurrentStage;
                if (selectedEntities != null 
                    && cadContext != null
                    && stage != null
                    && selectedSummaryObject.GroupName != "Multiple Assigned")
                {
                    GroupModel selectedGroup = null;
                    if(selectedSummaryObject.GroupName != "Ungrouped")
                    {
                        // If no defined group has the chosen GUID, selectedGroup stays null and
                        // the nodes are treated as a request to ungroup.
                        foreach(var group in cadContext.CAD3DProject.DefinedGroups)
                        {
                            if(group.GUID == selectedSummaryObject.GUID)
                            {
                                selectedGroup = group;
                            }
                        }
                    }

                    var viewNodes = selectedEntities.Select(sn => sn.ViewIndependentNode);
                    bool foundMismatch = false;
                    foreach(var node in viewNodes)
                    {
                        // Group objects are compared by reference here, unlike the GUID comparison
                        // in UpdateCombo.
                        if(node.NodeGrouping[stage] != selectedGroup)
                        {
                            foundMismatch = true;
                            break;
                        }
                    }

                    if(foundMismatch)
                    {
                        // Every selected node goes into one undoable action, including nodes
                        // already in the target group. A failed action is reported along with the
                        // action's log.
                        var action = new AssignGroupsAction(stage, new List<CAD3DNode>(viewNodes), selectedGroup, cadContext);
                        if(!cadContext.CAD3DProject.UndoRedoManager.DoAction(action))
                        {
                            MessageBox.Show("Failed to assign nodes to group\n\n" + action.Log);
                        }
                    }
                }
            }
        }
    }
}
