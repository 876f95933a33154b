/*
 * Enables a node's delete button only while the active project is idle and the node is not an
 * external piece. The button listens to three sources and re-evaluates IsEnabled on each: the
 * project's ActiveOperation changes, the node view model's IsExplicitlyVisible changes and the
 * node's IsExternalPiece attached property. Subscriptions move when ActiveProjectViewContext or
 * Node changes, and they are removed on Unloaded and re-added on Loaded. A button that leaves the
 * visual tree therefore stops receiving project events. Clicking adds nothing beyond the base
 * button.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Core;

namespace LORRAVIA
{
    public class NodeDeleteButton : SimpleButton
    {
        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext", typeof(CADProjectViewContext), typeof(NodeDeleteButton),
                                        new FrameworkPropertyMetadata(OnActiveProjectViewChanged));

        public static readonly DependencyProperty NodeProperty =
  DependencyProperty.Register("Node", typeof(GeometryNode), typeof(NodeDeleteButton), new PropertyMetadata(OnNodeChanged));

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
        private static void OnActiveProjectViewChanged(DependencyObject dependencyObject,
                                                       DependencyPropertyChangedEventArgs args)
        {
            // Old listeners are detached before new ones are attached, using the current Node in
            // both cases. A context swap therefore leaves handlers only on the new context's view
            // model and project.
            var settings = dependencyObject as NodeDeleteButton;
            var oldViewContext = args.OldValue as CADProjectViewContext;
            if (oldViewContext != null)
            {
                settings.removeNodeViewPropertyChangedListener(oldViewContext, settings.Node);
                oldViewContext.CAD3DProject.PropertyChangedExtended -= settings.OnProjectActiveOperationChanged;
            }

            var newViewContext = args.NewValue as CADProjectViewContext;
            if (newViewContext != null)
            {
                newViewContext.CAD3DProject.PropertyChangedExtended += settings.OnProjectActiveOperationChanged;
                settings.addNodeViewPropertyChangedListener(newViewContext, settings.Node);
            }

            settings.updateIsEnabled();

        }
    

        /// <summary>
        /// The Node dependency property's name.
        /// </summary>
        public GeometryNode Node
        {
            get { return GetValue(NodeProperty)  as GeometryNode; }
            set { SetValue(NodeProperty, value); }
        }



        public static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var button = d as NodeDeleteButton;

            var oldNode = args.OldValue as GeometryNode;

            // The view-model lookup uses the current context for both the old and the new node. If
            // the context has no entry for a node, no listener is added or removed for it.
            button.removeNodeViewPropertyChangedListener(button.ActiveProjectViewContext, oldNode);
            button.removeNodeIsExternalPieceChangedListener(oldNode);

            var newNode = args.NewValue as GeometryNode;

            button.addNodeViewPropertyChangedListener(button.ActiveProjectViewContext, newNode);
            button.addNodeIsExternalPieceChangedListener(newNode);

            // IsEnabled is recomputed after the swap so the button reflects the new node even if
            // no event fires afterwards.
            button.updateIsEnabled();
        }

        public void OnNodeViewPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Visibility changes trigger a full re-evaluation of IsEnabled even though the rule
            // reads no visibility value. The outcome depends only on the project operation and the
            // external-piece state.
            if (args.PropertyName == "IsExplicitlyVisible")
            {
                updateIsEnabled();
            }
        }

        public void OnNodeIsExternalPieceChanged(object sender, EventArgs args)
        {
            updateIsEnabled();
        }

        private void updateIsEnabled()
        {
            // Enabled requires a context with a project whose ActiveOperation is "Idle" or empty;
            // any other operation in progress disables the button.
            IsEnabled = ActiveProjectViewContext != null && ActiveProjectViewContext.CAD3DProject != null
                && (ActiveProjectViewContext.CAD3DProject.ActiveOperation == "Idle" || ActiveProjectViewContext.CAD3DProject.ActiveOperation == "");

            // only exteral pieces should have their deletion disabled
            if (this.IsEnabled)
            {
                // The external-piece check reads DataContext rather than Node, and only applies
                // when the DataContext is a GeometryNode; otherwise the idle rule alone decides.
                var nodeModel = DataContext as CAD3DNode;
                if (nodeModel is GeometryNode)
                    this.IsEnabled = !CAD3DGraph.GetIsExternalPiece(nodeModel);
            }
                    

        }

        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveOperation")
            {
                updateIsEnabled();
            }
        }


        private void removeNodeViewPropertyChangedListener(CADProjectViewContext viewContext, GeometryNode oldNode)
        {
            // The view model is looked up by node in the context's map. The ContainsKey guard
            // skips a node without a viewed geometry instead of throwing.
            if (viewContext != null && oldNode != null && viewContext.GeometryToViewedGeometry.ContainsKey(oldNode))
            {
                viewContext.GeometryToViewedGeometry[oldNode].PropertyChangedExtended -= OnNodeViewPropertyChanged;
            }
        }

        private void addNodeViewPropertyChangedListener(CADProjectViewContext viewContext, GeometryNode newNode)
        {
            if (viewContext != null && newNode != null && viewContext.GeometryToViewedGeometry.ContainsKey(newNode))
            {
                viewContext.GeometryToViewedGeometry[newNode].PropertyChangedExtended += OnNodeViewPropertyChanged;
            }
        }

        private void removeNodeIsExternalPieceChangedListener(GeometryNode oldNode)
        {
            if (oldNode != null)
            {
                // Removal must use the same property, owner type and handler as the matching
                // AddValueChanged call below, or the handler stays attached.
                System.ComponentModel.DependencyPropertyDescriptor.FromProperty(LORRAVIA.CAD3DGraph.IsExternalPieceProperty, typeof(GeometryNode)).RemoveValueChanged(oldNode, OnNodeIsExternalPieceChanged);
            }
        }

        private void addNodeIsExternalPieceChangedListener(GeometryNode newNode)
        {
            if (newNode != null)
            {
                System.ComponentModel.DependencyPropertyDescriptor.FromProperty(LORRAVIA.CAD3DGraph.IsExternalPieceProperty, typeof(GeometryNode)).AddValueChanged(newNode, OnNodeIsExternalPieceChanged);
            }
        }

        public NodeDeleteButton()
        {
            Loaded += OnButtonLoaded;
            Unloaded += OnButtonUnloaded;
        }

        private void OnButtonLoaded(object sender, RoutedEventArgs e)
        {
            // Unloaded released every listener; each is removed first so that a load without an
            // unload before it does not add a second one.
            OnButtonUnloaded(sender, e);
            addNodeIsExternalPieceChangedListener(Node);
            addNodeViewPropertyChangedListener(ActiveProjectViewContext, Node);
            // The project subscription is made only when a context exists; with none,
            // updateIsEnabled leaves the button disabled.
            if (ActiveProjectViewContext != null)
                ActiveProjectViewContext.CAD3DProject.PropertyChangedExtended += OnProjectActiveOperationChanged;
            updateIsEnabled();
        }

        private void OnButtonUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the listeners for the current Node and context are removed; the
            // property-changed callbacks handle earlier values.
            removeNodeIsExternalPieceChangedListener(Node);
            removeNodeViewPropertyChangedListener(ActiveProjectViewContext, Node);
            if (ActiveProjectViewContext != null)
                ActiveProjectViewContext.CAD3DProject.PropertyChangedExtended -= OnProjectActiveOperationChanged;
        }

        protected override void OnClick()
        {
            base.OnClick();
  
        }
    }
}
