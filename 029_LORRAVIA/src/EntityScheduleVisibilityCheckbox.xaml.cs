/*
 * A check box that shows and edits whether one geometry node is explicitly visible in the active
 * project view, via that view's GeometryToViewedGeometry entry for the node. When Node or
 * ActiveProjectViewContext changes, the listener on the previous pair's entry is removed, one is
 * added on the new pair's entry, and the check state is re-read. Entry changes flow into
 * IsChecked, user toggles flow back to the entry, and a suppression flag stops the echo. With no
 * Node, a toggle applies to every selected node.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA
{
    class EntityScheduleVisibilityCheckbox : CheckBox
    {
        #region Dependency Properties

        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext", typeof(CADProjectViewContext), typeof(EntityScheduleVisibilityCheckbox),
                                        new FrameworkPropertyMetadata(OnActiveProjectViewChanged));

        public CADProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        /// <summary>
        /// The node stays fixed and only the view side moves: the old view's entry is detached and
        /// the new view's entry is attached before the check state is refreshed.
        /// </summary>
        private static void OnActiveProjectViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EntityScheduleVisibilityCheckbox checkbox = d as EntityScheduleVisibilityCheckbox;
            CADProjectViewContext oldProjectView = e.OldValue as CADProjectViewContext;
            CADProjectViewContext newProjectView = e.NewValue as CADProjectViewContext;

            checkbox.DetachNodePropertyChangedHandlers(oldProjectView, checkbox.Node);

            checkbox.AttachNodePropertyChangedHandlers(newProjectView, checkbox.Node);

            checkbox.UpdateIsChecked();
        }

        #endregion

        public EntityScheduleVisibilityCheckbox()
        {
            // Hovering highlights the bound node and leaving clears the highlight; with no Node
            // set, nothing happens.
            MouseEnter += new System.Windows.Input.MouseEventHandler(OnMouseEnter);
            MouseLeave += new System.Windows.Input.MouseEventHandler(OnMouseLeave);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (Node != null)
            {
                Node.IsHighlighted = true;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (Node != null)
            {
                Node.IsHighlighted = false;
            }
        }

        #region Dependency Properties

        public static readonly DependencyProperty NodeProperty =
            DependencyProperty.Register("Node", typeof(GeometryNode), typeof(EntityScheduleVisibilityCheckbox),
                                        new PropertyMetadata(OnNodeChanged));

        public GeometryNode Node
        {
            get { return GetValue(NodeProperty) as GeometryNode; }
            set { SetValue(NodeProperty, value); }
        }

        /// <summary>
        /// Mirrors the view change handler: the view stays fixed, the old node's entry is detached
        /// and the new node's entry is attached.
        /// </summary>
        public static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EntityScheduleVisibilityCheckbox checkbox = d as EntityScheduleVisibilityCheckbox;
            GeometryNode oldNode = e.OldValue as GeometryNode;
            GeometryNode newNode = e.NewValue as GeometryNode;

            checkbox.DetachNodePropertyChangedHandlers(checkbox.ActiveProjectViewContext, oldNode);

            checkbox.AttachNodePropertyChangedHandlers(checkbox.ActiveProjectViewContext, newNode);

            checkbox.UpdateIsChecked();
        }

        /// <summary>
        /// Setting IsChecked here raises OnChecked or OnUnchecked; the suppression flag makes
        /// UpdateNodeIsExplicitlyVisible return early, so the value just read is not written back.
        /// </summary>
        public void OnNodeIsExplicitlyVisibleChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "IsExplicitlyVisible")
            {
                BeginSuppressGeometryDisplayUpdate();
                UpdateIsChecked();
                EndSuppressGeometryDisplayUpdate();
            }
        }
        #endregion

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateNodeIsExplicitlyVisible();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateNodeIsExplicitlyVisible();
        }

        /// <summary>
        /// Skipped while suppressed and while Shift or Ctrl is held; in those cases only the box
        /// changes and no view entry is touched.
        /// </summary>
        private void UpdateNodeIsExplicitlyVisible()
        {
            if (IsSuppressGeometryDisplayUpdate)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftShift) ||
                Keyboard.IsKeyDown(Key.RightShift) ||
                Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            // With a Node, only that node's entry in the active view is updated; a node with no
            // entry is left alone.
            if (Node != null)
            {
                if (ActiveProjectViewContext != null && ActiveProjectViewContext.GeometryToViewedGeometry.TryGetValue(Node, out GeometryNodeView geomNodeView))
                {
                    geomNodeView.IsExplicitlyVisible = IsChecked.Value;
                }
            }
            else if (ActiveProjectViewContext != null)
            {
                // Without a Node, every selected node in the project's geometry graph that has an
                // entry in the active view gets the same visibility.
                foreach (GeometryNode geomNode in ActiveProjectViewContext.CADProject.GeomGraph.GeometryNodeEnumerator.Where(gn => gn.IsSelected))
                {
                    if (ActiveProjectViewContext.GeometryToViewedGeometry.TryGetValue(geomNode, out GeometryNodeView geomNodeView))
                    {
                        geomNodeView.IsExplicitlyVisible = IsChecked.Value;
                    }
                }
            }
              
        }

        /// <summary>
        /// The current check state is kept when the view or the node is null, or when the node has
        /// no entry in the view. Calls from the change handlers are not suppressed, so a resulting
        /// OnChecked writes the same value back.
        /// </summary>
        private void UpdateIsChecked()
        {
            if (ActiveProjectViewContext != null && Node != null)
            {
                if (ActiveProjectViewContext.GeometryToViewedGeometry.ContainsKey(Node))
                {                    
                    IsChecked = ActiveProjectViewContext.GeometryToViewedGeometry[Node].IsExplicitlyVisible;
                }
            }
        }

        /// <summary>
        /// Does nothing if either argument is null or the node has no entry in that view.
        /// </summary>
        private void DetachNodePropertyChangedHandlers(CADProjectViewContext projectView, GeometryNode oldNode)
        {
            if (projectView != null && oldNode != null)
            {
                if (projectView.GeometryToViewedGeometry.ContainsKey(oldNode))
                {
                    projectView.GeometryToViewedGeometry[oldNode].PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(OnNodeIsExplicitlyVisibleChanged);
                }
            }
        }

        /// <summary>
        /// Runs under the same conditions as detach, so a node without an entry is never watched.
        /// </summary>
        private void AttachNodePropertyChangedHandlers(CADProjectViewContext projectView, GeometryNode newNode)
        {
            if (projectView != null && newNode != null)
            {
                if (projectView.GeometryToViewedGeometry.ContainsKey(newNode))
                {
                    projectView.GeometryToViewedGeometry[newNode].PropertyChangedExtended +=new PropertyChangedExtendedEventHandler(OnNodeIsExplicitlyVisibleChanged);
                }
            }
        }

        /// <summary>
        /// This is a plain flag, not a counter, so after nested Begin calls the first End clears
        /// it.
        /// </summary>
        public bool IsSuppressGeometryDisplayUpdate { get; protected set; }

        public void BeginSuppressGeometryDisplayUpdate()
        {
            IsSuppressGeometryDisplayUpdate = true;
        }

        public void EndSuppressGeometryDisplayUpdate()
        {
            IsSuppressGeometryDisplayUpdate = false;
        }
    }
}
