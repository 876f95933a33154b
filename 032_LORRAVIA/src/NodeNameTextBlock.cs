using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Contracts;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Text block for a node name that writes an edited name back through the project's undo
    /// manager when keyboard focus leaves.
    /// </summary>
    public class NodeNameTextBlock : TextBlock
    {
        public NodeNameTextBlock()
        {
            IsEnabled = true;
            LostKeyboardFocus += HandleLostFocus;
        }

        /// <summary>
        /// The ActiveProject dependency property's name.
        /// </summary>
        public static readonly DependencyProperty ActiveProjectProperty =
            DependencyProperty.Register("ActiveProject", typeof(Project), typeof(NodeNameTextBlock),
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
            var settings = dependencyObject as NodeNameTextBlock;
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

            settings.updateControlTextWithProperties();
            settings.updateControlIsEnabledWithProperties();
        }

        /// <summary>
        /// The Node dependency property's name.
        /// </summary>
        public static readonly DependencyProperty ActiveNodeProperty =
            DependencyProperty.Register("ActiveNode", typeof(CAD3DNode), typeof(NodeNameTextBlock),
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
            var settings = dependencyObject as NodeNameTextBlock;

            if (args.OldValue != null)
            {
                Contract.Invariant(args.OldValue is CAD3DNode);
                (args.OldValue as CAD3DNode).PropertyChangedExtended -= settings.HandleNodePropertyChanged;
            }
            if (args.NewValue != null)
            {
                Contract.Invariant(args.NewValue is CAD3DNode);
                (args.NewValue as CAD3DNode).PropertyChangedExtended += settings.HandleNodePropertyChanged;
            }

            settings.updateControlTextWithProperties();
            settings.updateControlIsEnabledWithProperties();
        }


        /// <summary>
        /// Updates the status of the node if the text has been modified when lost keyboard focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A rename is committed only on a real difference, so leaving focus with the name
            // unchanged adds no undo entry.
            if (ActiveNode != null && ActiveProject != null && this.Text != ActiveNode.Name)
            {
                updatePropertiesWithControl();
            }
        }

        /// <summary>
        /// Determines what the effect of changes in node/project state should be.
        /// </summary>
        /// <param name="sender">The source of the callback.</param>
        /// <param name="args">The event data.</param>
        public void HandleNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            updateControlTextWithProperties();
            updateControlIsEnabledWithProperties();
        }


        /// <summary>
        /// Determines what the effect of changes in project state should be.
        /// </summary>
        /// <param name="sender">The source of the callback.</param>
        /// <param name="args">The event data.</param>
        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveOperation")
            {
                updateControlIsEnabledWithProperties();
            }
        }

        private void updateControlTextWithProperties()
        {
            if (ActiveNode != null && ActiveProject != null)
            {
                // Without a project there is no undo manager to commit through, so the text is
                // cleared rather than shown as editable.
                this.Text = ActiveNode.Name;
            }
            else
            {
                this.Text = "";
            }
        }

        private void updateControlIsEnabledWithProperties()
        {
            // Always enabled, whatever the active operation, even though the operation-change
            // handler calls this.
            this.IsEnabled = true;
        }

        private void updatePropertiesWithControl()
        {
            // The rename goes through an undoable action rather than setting Name directly, so it
            // can be undone.
            UndoableAction action = new DefineCADNodeNameAction(ActiveNode, Text);
            ActiveProject.UndoRedoManager.DoAction(action);
        }
    }
}
