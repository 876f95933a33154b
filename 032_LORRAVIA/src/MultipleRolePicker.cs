/*
 * Drives a combo box that shows and changes the role of the nodes currently selected in a CAD
 * project. Three dependency properties supply its inputs: the node list, the project and the
 * project view context. Changing any of them moves event subscriptions from the old value to the
 * new one, then rebuilds the offered roles and the enabled state. The roleChanged flag keeps the
 * picker's own item updates apart from user picks. It is set when the control gets focus and
 * cleared before each rebuild. A user pick that passes its checks becomes an ApplyRoleAction on
 * the project's undo/redo manager.
 */
namespace LORRAVIA {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The items are role strings. They are rebuilt from the node list rather than bound directly.
    /// </summary>
    public class MultipleRolePicker : ComboBox {
        /// <summary>
        /// This entry is added only when the selected nodes hold different roles. Selecting it
        /// returns early in HandleSelectionChanged, so no action is created.
        /// </summary>
        public static readonly string MULTIPLE_ASSIGNED_ROLE = "Multiple Assigned";
        public static readonly DependencyProperty ActiveNodeListProperty = DependencyProperty.Register(
            "ActiveNodeList", typeof(ReadOnlyObservableCollection<CAD3DNode>), typeof(MultipleRolePicker), 
            new FrameworkPropertyMetadata(OnActiveNodeListChanged));
        public static readonly DependencyProperty ActiveProjectProperty = DependencyProperty.Register(
            "ActiveProject", typeof(Project), typeof(MultipleRolePicker),
            new FrameworkPropertyMetadata(OnActiveProjectChanged));
        public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register(
            "ActiveProjectViewContext", typeof(CADProjectViewContext), typeof(MultipleRolePicker),
            new FrameworkPropertyMetadata(OnActiveProjectViewChanged));
        /// <summary>
        /// A true value means the next SelectionChanged counts as a user choice. It is reset at the
        /// start of each rebuild, so the ItemsSource and SelectedItem assignments there do not
        /// apply a role.
        /// </summary>
        private bool roleChanged;

        public MultipleRolePicker() {
            // The picker stays disabled until updateIsEnabledWithProperties finds every input set.
            IsEnabled = false;

            SelectionChanged += new SelectionChangedEventHandler(HandleSelectionChanged);
            GotFocus += new RoutedEventHandler(GotFocusHandler);
        }

        public ReadOnlyObservableCollection<CAD3DNode> ActiveNodeList
        {
            get { return GetValue(ActiveNodeListProperty) as ReadOnlyObservableCollection<CAD3DNode>; }
            set { SetValue(ActiveNodeListProperty, value); }
        }

        private static void OnActiveNodeListChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args) {
            if (dependencyObject is MultipleRolePicker picker) {
                // Detaching from the old collection stops a replaced list from still triggering
                // rebuilds of this picker.
                if (args.OldValue is INotifyCollectionChanged oldCollection)
                    oldCollection.CollectionChanged -=
                        picker.HandleNodeListCollectionChanged;
                if (args.NewValue is INotifyCollectionChanged newCollection)
                    newCollection.CollectionChanged +=
                        picker.HandleNodeListCollectionChanged;

                // Selection is rebuilt before the enabled check because that check reads
                // Items.Count, which depends on the ItemsSource set here.
                picker.updateSelectedItemWithProperties();
                picker.updateIsEnabledWithProperties();
            }
        }

        public void HandleNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            updateSelectedItemWithProperties();
            updateIsEnabledWithProperties();
        }

        public Project ActiveProject
        {
            get { return GetValue(ActiveProjectProperty) as Project; }
            set { SetValue(ActiveProjectProperty, value); }
        }

        public static void OnActiveProjectChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args) {
            if (dependencyObject is MultipleRolePicker picker) {
                if (args.OldValue is Project p) p.PropertyChangedExtended -= picker.OnProjectActiveOperationChanged;
                if (args.NewValue is Project p2) p2.PropertyChangedExtended += picker.OnProjectActiveOperationChanged;

                picker.updateSelectedItemWithProperties();
                picker.updateIsEnabledWithProperties();
            }
        }

        public CADProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        private static void OnActiveProjectViewChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args) {
            if (dependencyObject is MultipleRolePicker picker) {
                if (args.OldValue is CADProjectViewContext oldContext) {
                    oldContext.PropertyChangedExtended -= picker.OnStageChanged;
                    // The context's CAD3DProject shares the project handler, so its
                    // ActiveOperation changes also re-check the enabled state.
                    oldContext.CAD3DProject.PropertyChangedExtended -= picker.OnProjectActiveOperationChanged;
                }

                if (args.NewValue is CADProjectViewContext newContext) {
                    newContext.PropertyChangedExtended += picker.OnStageChanged;
                    newContext.CAD3DProject.PropertyChangedExtended += picker.OnProjectActiveOperationChanged;
                }

                picker.updateSelectedItemWithProperties();
                picker.updateIsEnabledWithProperties();
            }
        }

        public void OnStageChanged(object sender, PropertyChangedExtendedEventArgs args) { }

        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args) {
            // Only the enabled state is re-evaluated here. The role list is not rebuilt.
            if (args.PropertyName == "ActiveOperation") updateIsEnabledWithProperties();
        }

        private void updateSelectedItemWithProperties() {
            // Clearing the flag first stops the assignments below from reaching
            // HandleSelectionChanged as a user pick.
            roleChanged = false;

            // An empty or missing selection clears SelectedItem but leaves the previous
            // ItemsSource in place.
            if (ActiveProjectViewContext == null || ActiveNodeList == null || ActiveNodeList.Count <= 0) {
                SelectedItem = null;
            }
            else {
                List<string> assignableRoles = null;
                string assignedRole = null;
                bool isSameRole = true;

                foreach (var node in ActiveNodeList) {
                    string nodeRole;
                    List<string> nodeAssignableRoles;
                    // A geometry node offers the roles its graph allows for it. Any other node
                    // offers only its own role, and the construction role is shown as "OPERATION".
                    if (node is GeometryNode geomNode) {
                        nodeRole = geomNode.Role;
                        nodeAssignableRoles = geomNode.GeomGraph.GetApplicableRoles(geomNode);
                    }
                    else {
                        nodeRole = node.Role != CAD3DGraph.CONSTRUCTION_ROLE
                            ? node.Role
                            : "OPERATION";
                        nodeAssignableRoles = new List<string> {nodeRole};
                    }

                    if (assignedRole == null)
                        assignedRole = nodeRole;
                    else if (nodeRole != assignedRole) isSameRole = false;

                    // Only roles valid for every node survive. For example, A has role X and
                    // allows {X,Y,Z}, and B has role Y and allows {Y,Z,W}. The intersection is
                    // {Y,Z}, and the roles differ, so the list becomes [Multiple Assigned, Y, Z].
                    if (assignableRoles == null)
                        assignableRoles = nodeAssignableRoles;
                    else
                        assignableRoles = assignableRoles.Intersect(nodeAssignableRoles).ToList();
                }

                // When roles differ, the placeholder goes first so it can be shown as the
                // selection; picking it later applies no role.
                if (!isSameRole) assignableRoles.Insert(0, MULTIPLE_ASSIGNED_ROLE);
                ItemsSource = assignableRoles;
                if (isSameRole) SelectedItem = assignedRole;
                else SelectedItem = MULTIPLE_ASSIGNED_ROLE;
            }
        }

        /// <summary>
        /// Determines if the picker is enabled or not.
        /// </summary>
        protected virtual void updateIsEnabledWithProperties() {
            // Enabling requires every selected node to be a GeometryNode that passes
            // CAD3DGraph.IsNotConnectedToPropagatable. A single non-geometry node disables the
            // picker.
            if (ActiveProject == null || ActiveProjectViewContext == null
                                      || ActiveNodeList == null || ActiveNodeList.Count <= 0
                                      || !ActiveNodeList.All(n => n is GeometryNode g &&
                                                                  CAD3DGraph.IsNotConnectedToPropagatable(g))) {
                IsEnabled = false;
            }
            else {
                // At least two items are needed, so a selection with only one applicable role
                // stays disabled. The placeholder counts as an item: [Multiple Assigned, Y]
                // enables the picker.
                IsEnabled = Items.Count > 1;
            }
        }

        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs args) {
            // Occurs when the user selects a new item.
            if (!roleChanged || ActiveProjectViewContext == null
                || MULTIPLE_ASSIGNED_ROLE.Equals(SelectedItem)) return;

            // The nodes are copied into a list so the action works on a fixed snapshot of the
            // current selection.
            var nodes = ActiveNodeList.OfType<CAD3DNode>().ToList();

            if (nodes != null && nodes.Count > 0) {
                // A warning is shown only when switching to the construction role and at least one
                // node has a PropertyApplicatorNode child.
                if (SelectedItem is string role && role == CAD3DGraph.CONSTRUCTION_ROLE) {
                    // Give a warning if dependant node for construction entity.
                    if (nodes.Any(n => n.Children != null && n.Children.Any() &&
                                       n.Children.Any(m => m is PropertyApplicatorNode))) {
                        var result = MessageBox.Show(
                            "There are boundary conditions, supports, and/or other dependent entities. " +
                            "Changing the 'Role' to 'Construction' will remove the dependent entities. " +
                            "Do you want to continue?", "",
                            MessageBoxButton.YesNo);
                        // Any answer except Yes stops the change, and no action is created.
                        if (result == MessageBoxResult.No || result == MessageBoxResult.Cancel
                            || result == MessageBoxResult.None)
                            return;
                    }
                }

                // The action is built from the view context's CADProject and current stage. It
                // runs through ActiveProject's UndoRedoManager so the change can be undone.
                var action = new ApplyRoleAction(ActiveProjectViewContext.CADProject,
                    ActiveProjectViewContext.CurrentStage, nodes, SelectedItem as string);
                ActiveProject.UndoRedoManager.DoAction(action);
            }
        }

        /// <summary>
        /// Receiving focus marks the following selection changes as user-driven until the next
        /// rebuild clears the flag.
        /// </summary>
        private void GotFocusHandler(object sender, System.EventArgs args) {
            roleChanged = true;
        }
    }
}
