using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using System.Diagnostics.Contracts;

using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// Label for a node's name that exposes the node's display colour through ShownColour.
    /// </summary>
    public class NodeNameLabel : Label
    {
        public NodeNameLabel()
            : base()
        {
            IsEnabled = true;
        }


        public static readonly DependencyProperty ActiveDocumentViewProperty =
            DependencyProperty.Register("ActiveDocumentView", typeof(DocumentViewModel), typeof(NodeNameLabel), new PropertyMetadata(OnActiveDocumentViewChanged));

        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext", typeof(CADProjectViewContext), typeof(NodeNameLabel), new FrameworkPropertyMetadata(OnActiveProjectViewChanged));

        public static void OnActiveDocumentViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
        }

        public DocumentViewModel ActiveDocumentView
        {
            get { return GetValue(ActiveDocumentViewProperty) as DocumentViewModel; }
            set { SetValue(ActiveDocumentViewProperty, value); }
        }

        /// <summary>
        /// The ActiveProjectViewContext dependency property's name.
        /// </summary>
        public CADProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        private static void OnActiveProjectViewChanged(DependencyObject dependencyObject,
                                                       DependencyPropertyChangedEventArgs args)
        {
        }




        /// <summary>
        /// The ActiveProject dependency property's name.
        /// </summary>
        public static readonly DependencyProperty ActiveProjectProperty =
            DependencyProperty.Register("ActiveProject", typeof(Project), typeof(NodeNameLabel),
            new FrameworkPropertyMetadata(OnActiveProjectChanged));

        /// <summary>
        /// The currently active project
        /// Why not use ActiveDocumentView.Project? Because I can't get 
        /// notifications on a whole document, just the view model
        /// </summary>
        public Project ActiveProject
        {
            get { return GetValue(ActiveProjectProperty) as Project; }
            set { SetValue(ActiveProjectProperty, value); }
        }

        /// <summary>
        /// Responds to changes in the active project by listening for its property changes
        /// </summary>
        private static void OnActiveProjectChanged(DependencyObject dependencyObject,
                                                   DependencyPropertyChangedEventArgs args)
        {
            var settings = dependencyObject as NodeNameLabel;
            var oldProject = args.OldValue as Project;
            if (oldProject != null)
            {
                oldProject.PropertyChangedExtended -= settings.OnProjectActiveOperationChanged;
            }

            var newProject = args.NewValue as Project;
            if (newProject != null)
            {
                newProject.PropertyChangedExtended += settings.OnProjectActiveOperationChanged;
            }

            settings.updateControlColourWithProperties();
        }

        /// <summary>
        /// The Node dependency property's name.
        /// </summary>
        public static readonly DependencyProperty ActiveNodeProperty =
            DependencyProperty.Register("ActiveNode", typeof(CAD3DNode), typeof(NodeNameLabel),
            new FrameworkPropertyMetadata(OnActiveNodeChanged));

        public CAD3DNode ActiveNode
        {
            get { return GetValue(ActiveNodeProperty)  as CAD3DNode; }
            set { SetValue(ActiveNodeProperty, value); }
        }

        /// <summary>
        /// Responds to changes in the Node by listening for its property changes
        /// </summary>
        private static void OnActiveNodeChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs args)
        {
            var settings = dependencyObject as NodeNameLabel;

            if (args.OldValue != null)
            {
                // Contract.Invariant is only meaningful inside an invariant method. Here it serves
                // only as a stated expectation that the value is a CAD3DNode.
                Contract.Invariant(args.OldValue is CAD3DNode);
                (args.OldValue as CAD3DNode).PropertyChangedExtended -= settings.HandleNodePropertyChanged;
            }
            if (args.NewValue != null)
            {
                Contract.Invariant(args.NewValue is CAD3DNode);
                (args.NewValue as CAD3DNode).PropertyChangedExtended += settings.HandleNodePropertyChanged;
            }

            settings.updateControlColourWithProperties();
        }

        /// <summary>
        /// Determines what the effect of changes in node/project state should be.
        /// </summary>
        /// <param name="sender">The source of the callback.</param>
        /// <param name="args">The event data.</param>
        public void HandleNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            updateControlColourWithProperties();
        }


        /// <summary>
        /// Determines what the effect of changes in project state should be.
        /// </summary>
        /// <param name="sender">The source of the callback.</param>
        /// <param name="args">The event data.</param>
        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
        }

        private void updateControlColourWithProperties()
        {
           
        }
        
        public System.Windows.Media.Color ShownColour
        {
            get
            {
                // With no node, the colour is near-black (1,1,1), not transparent.
                if (ActiveNode == null)
                    return System.Windows.Media.Color.FromRgb(1, 1, 1);

                //if transparent properties, then just shows the loaded colour from background
                if (!((ActiveNode as GeometryNode)?.AppliedProperties.Count > 0) || ActiveProjectViewContext == null)
                    return System.Windows.Media.Colors.Transparent;
                // AppliedProperties is indexed by the current stage of the view context, so
                // without an ActiveProjectViewContext the colour is shown as transparent.
                return (ActiveNode as GeometryNode).AppliedProperties[ActiveProjectViewContext.CurrentStage].Colour;
            }
        }
    }
}
