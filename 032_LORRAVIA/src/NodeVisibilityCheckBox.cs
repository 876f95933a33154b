/*
 * Ties a check box to the explicit visibility of a geometry node's view model in the active
 * project view context. Changing Node or ActiveProjectViewContext moves the IsExplicitlyVisible
 * listener to the matching view model and copies its value into IsChecked. Checking or unchecking
 * writes the value back, either to this node alone or, when the node is selected, to every
 * selected geometry node, and reports each real change to the context. Hovering sets the node's
 * highlight and refreshes the viewport when highlight or visibility changes. Holding Shift or Ctrl
 * while toggling writes nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.Contracts;
using Microsoft.Win32;

namespace LORRAVIA
{
    public class NodeVisibilityCheckBox : CheckBox
    {
        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext", typeof(CADProjectViewContext), typeof(NodeVisibilityCheckBox),
                                        new FrameworkPropertyMetadata(OnActiveProjectViewChanged));

        /// <summary>
        /// The ActiveProjectViewContext dependency property's name.
        /// </summary>
        public CADProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        /// <summary>
        /// Handles plumbing up events in the Document -> Project -> ProjectViewContext -> View
        /// </summary>
        private static void OnActiveProjectViewChanged(DependencyObject d,
                                                       DependencyPropertyChangedEventArgs args)
        {
            // The listener is moved from the old context's view model to the new one's for the
            // current Node, then IsChecked is refreshed from the new context.
            var settings = d as NodeVisibilityCheckBox;

            var oldViewContext = args.OldValue as CADProjectViewContext;
            if (oldViewContext != null)
            {
                settings.removeNodeViewPropertyChangedListener(oldViewContext, settings.Node);

            }

            var newViewContext = args.NewValue as CADProjectViewContext;
            if (newViewContext != null)
            {
                settings.addNodeViewPropertyChangedListener(newViewContext, settings.Node);
            }

            settings.updateControlWithProperties();
        }

        public NodeVisibilityCheckBox()
        {
            this.MouseEnter += customMouseEnter;
            this.MouseLeave += customMouseLeave;
        }

        private void customMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Node == null)
                return;     

            if (!ActiveProjectViewContext.GeometryToViewedGeometry.TryGetValue(Node, out var viewModel))
                return;

            // Visibility is sampled before and after highlighting because setting IsHighlighted
            // can change whether any entity of the view model is visible. The result decides
            // whether the viewport has to be redrawn.
            bool oldVisible = viewModel.getAreAnyEntitiesVisible();

            var oldHighlight = Node.IsHighlighted;
            Node.IsHighlighted = true;
            bool newVisible = viewModel.getAreAnyEntitiesVisible();
            var newHighlight = Node.IsHighlighted;

            //if visility has changed, then refresh
            if (oldVisible != newVisible || oldHighlight != newHighlight)
            {
                ActiveProjectViewContext.ViewportLayout.UpdateBoundingBox(); //needed because it doesn't get updated anywhere else
                ActiveProjectViewContext.ViewportLayout.Refresh();
            }
        }

        private void customMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Node == null)
                return;

            if (!ActiveProjectViewContext.GeometryToViewedGeometry.TryGetValue(Node, out var viewModel))
                return;

            bool oldVisible = viewModel.getAreAnyEntitiesVisible();

            var oldHighlight = Node.IsHighlighted;
            // Mirrors the mouse-enter handler with the highlight cleared. The viewport is
            // refreshed only when leaving actually changes the highlight or the visible entities,
            // so a node that is already unhighlighted causes no redraw unless visibility changed.
            Node.IsHighlighted = false;
            bool newVisible = viewModel.getAreAnyEntitiesVisible();
            var newHighlight = Node.IsHighlighted;


            //if visility has changed, then refresh
            if (oldVisible != newVisible || oldHighlight != newHighlight)
            {
                ActiveProjectViewContext.ViewportLayout.UpdateBoundingBox(); //needed because it doesn't get updated anywhere else
                ActiveProjectViewContext.ViewportLayout.Refresh();
            }
        }

        public static readonly DependencyProperty NodeProperty =
            DependencyProperty.Register("Node", typeof(GeometryNode), typeof(NodeVisibilityCheckBox), new PropertyMetadata(OnNodeChanged));

        /// <summary>
        /// The Node dependency property's name.
        /// </summary>
        public GeometryNode Node
        {
            get { return GetValue(NodeProperty) as GeometryNode; }
            set { SetValue(NodeProperty, value); }
        }

        public static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var visiblityCheckBox = d as NodeVisibilityCheckBox;

            var oldNode = args.OldValue as GeometryNode;
            // Both the old and the new node are looked up in the current context, so the listener
            // is only moved for nodes that have a view model there.
            visiblityCheckBox.removeNodeViewPropertyChangedListener(visiblityCheckBox.ActiveProjectViewContext, oldNode);

            var newNode = args.NewValue as GeometryNode;
            visiblityCheckBox.addNodeViewPropertyChangedListener(visiblityCheckBox.ActiveProjectViewContext, newNode);

            visiblityCheckBox.updateControlWithProperties();
        }

        public void OnNodeViewPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "IsExplicitlyVisible")
            {
                updateControlWithProperties();
            }
        }

        /// <summary>
        /// Both check states route to the same write-back, which reads IsChecked to pick the new
        /// visibility.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            updatePropertiesWithControl();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            updatePropertiesWithControl();
        }

        private void updatePropertiesWithControl()
        {
            //if in multi selection mode, process is different
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Returning here means toggling with a modifier held changes only the check box,
                // not any view model; a later updateControlWithProperties call can resync it.
                return;
            }

            //shouldn't need to set visibility when geomnode is selected, updates linked via event
            if (ActiveProjectViewContext != null && Node != null && !Node.IsSelected)
            {
                // A node with no viewed geometry in the context is skipped silently.
                if (ActiveProjectViewContext.GeometryToViewedGeometry.TryGetValue(Node, out var viewModel))
                {
                    // The change flag is computed before assignment, so an event is reported only
                    // when the value actually flips and not when it is set to what it already was.
                    bool needsModificationEvent = viewModel.IsExplicitlyVisible != (bool)IsChecked;
                    viewModel.IsExplicitlyVisible = (bool)IsChecked;

                    //visibility state changed event report now handles triggering application modification flag
                    if (needsModificationEvent)
                        ActiveProjectViewContext.reportVisibilityEvent(new VisibilityStateChangedEventArgs(viewModel, this));
                }
            }
            //if in multi selection model, then just set for all the selection independently of the tree selection
            else if (ActiveProjectViewContext != null)
            {
                // This branch runs when a context exists and Node is null or selected. The new
                // state goes to every selected geometry node of the project graph, and each one
                // reports its own event when its value changes.
                foreach (var node in ActiveProjectViewContext.CADProject.GeomGraph.GeometryNodeEnumerator.Where(gn => gn.IsSelected))
                {
                    if (ActiveProjectViewContext.GeometryToViewedGeometry.TryGetValue(node, out var viewModel))
                    {
                        bool needsModificationEvent = viewModel.IsExplicitlyVisible != (bool)IsChecked;
                        viewModel.IsExplicitlyVisible = (bool)IsChecked;

                        //visibility state changed event report now handles triggering application modification flag
                        if (needsModificationEvent)
                            ActiveProjectViewContext.reportVisibilityEvent(new VisibilityStateChangedEventArgs(viewModel, this));
                    }
                }
            }

        }

        /// <summary>
        /// Copies one way, from the view model into IsChecked; when the context, node or map entry
        /// is missing, IsChecked keeps its previous value. Setting IsChecked here raises OnChecked
        /// or OnUnchecked, which writes the same value back. Because that value equals the view
        /// model's, no visibility event is reported.
        /// </summary>
        private void updateControlWithProperties()
        {
            if (ActiveProjectViewContext != null && Node != null &&
                ActiveProjectViewContext.GeometryToViewedGeometry.ContainsKey(Node))
            {
                IsChecked = ActiveProjectViewContext.GeometryToViewedGeometry[Node].IsExplicitlyVisible;
            }
        }



        /// <summary>
        /// Uses the same ContainsKey guard as the add method, so a node whose view model is missing
        /// is skipped on both sides.
        /// </summary>
        private void removeNodeViewPropertyChangedListener(CADProjectViewContext projViewContext, GeometryNode oldNode)
        {
            if (projViewContext != null && oldNode != null && projViewContext.GeometryToViewedGeometry.ContainsKey(oldNode))
            {
                projViewContext.GeometryToViewedGeometry[oldNode].PropertyChangedExtended -= OnNodeViewPropertyChanged;
            }
        }

        private void addNodeViewPropertyChangedListener(CADProjectViewContext projViewContext, GeometryNode newNode)
        {
            if (projViewContext != null && newNode != null && projViewContext.GeometryToViewedGeometry.ContainsKey(newNode))
            {
                projViewContext.GeometryToViewedGeometry[newNode].PropertyChangedExtended += OnNodeViewPropertyChanged;
            }
        }

        public Boolean IsThisChecked
        {
            // Reads false whenever the context, node or view model is missing, instead of
            // throwing.
            get { return ActiveProjectViewContext != null && Node != null && ActiveProjectViewContext.GeometryToViewedGeometry.ContainsKey(Node) && ActiveProjectViewContext.GeometryToViewedGeometry[Node].IsExplicitlyVisible; }
            set
            {
                if (ActiveProjectViewContext != null && Node != null)
                {
                    ActiveProjectViewContext.GeometryToViewedGeometry[Node].IsExplicitlyVisible = value;
                }
            }
        }


    }
}
