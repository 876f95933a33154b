using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Specialized;
using DevExpress.Xpf.Core;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// Base edit button that tracks the active project, the active node list, the project view context
    /// and the workspace. Derived buttons decide the text, whether the button is enabled, and what a click does
    /// </summary>
    public class NodeEditButton : SimpleButton
    {
        /// <summary>
        /// Constructor for the NodeEditButton that sets the initial Text and then enables the button
        /// for use
        /// </summary>
        public NodeEditButton()
        {
            // Initialize the text and enable the button
            Content = "Edit";
            // IsEnabled starts true. A derived class's updateControlIsEnabledWithProperties can
            // turn it off once properties are bound.
            IsEnabled = true;
            // Clicks always go through HandleClicked, so a derived button only needs to override
            // that method to supply its action.
            Click += this.HandleClicked;
        }

        /// <summary>
        /// Dependency property that sets a reference to the active project, whose active operation
        /// changes trigger updates of the button
        /// </summary>
        public static readonly DependencyProperty ActiveProjectProperty =
            DependencyProperty.Register("ActiveProject", typeof(Project), typeof(NodeEditButton),
            new FrameworkPropertyMetadata(OnActiveProjectChanged));
        /// <summary>
        /// Getter and setter for the dependency property
        /// </summary>
        public Project ActiveProject
        {
            get
            {
                return GetValue(ActiveProjectProperty) as Project;
            }
            set
            {
                SetValue(ActiveProjectProperty, value);
            }
        }
        /// <summary>
        /// Property changed update method that moves the active operation handler from the old
        /// project to the new one and updates the button
        /// </summary>
        /// <param name="dependencyObject">Typeless value that always passes the instance that this method maps to in C#</param>
        /// <param name="args">Contains the old and new version of the property that triggered this change</param>
        private static void OnActiveProjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Grab instance
            NodeEditButton currentControl = dependencyObject as NodeEditButton;

            // Check old version first, to witness when an old one is being removed
            if (args.OldValue as Project is Project oldProject)
            {
                // Unsubscribing from the old project stops its later operation changes from
                // refreshing this button.
                oldProject.PropertyChangedExtended -= currentControl.OnProjectActiveOperationChanged;
            }

            // New value witnesses active operation changes if it is not null
            if (args.NewValue as Project is Project newProject)
            {
                // Subscribing to the new project lets active operation changes refresh the button,
                // without rebinding the project.
                newProject.PropertyChangedExtended += currentControl.OnProjectActiveOperationChanged;
            }

            // Update the text and also the whether the button is enabled
            currentControl.updateControlTextWithProperties();
            // Both virtual updates run after the handlers are moved, so a derived implementation
            // already sees the new project.
            currentControl.updateControlIsEnabledWithProperties();
        }
        /// <summary>
        /// Method that gets called when a property of the project changes, and updates the button
        /// when the active operation has changed
        /// </summary>
        /// <param name="sender">Typeless value from updater that starts this method</param>
        /// <param name="args">Contains a PropertyName that users can check for deciding when to update the control</param>
        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Update text and button enabled only when the active operation changes
            if (args.PropertyName == "ActiveOperation")
            {
                // Text is updated before IsEnabled, the same order used by every other trigger in
                // this class.
                updateControlTextWithProperties();
                updateControlIsEnabledWithProperties();
            }
        }

        /// <summary>
        /// The node list the button acts on. Changes to the list update the text and whether
        /// the button is enabled
        /// </summary>
        public static readonly DependencyProperty ActiveNodeListProperty =
            DependencyProperty.Register("ActiveNodeList", typeof(ReadOnlyObservableCollection<CAD3DNode>), typeof(NodeEditButton),
            new FrameworkPropertyMetadata(OnActiveNodeListChanged));
        /// <summary>
        /// Getter and setter for dependency property
        /// </summary>
        public ReadOnlyObservableCollection<CAD3DNode> ActiveNodeList
        {
            get
            {
                return GetValue(ActiveNodeListProperty) as ReadOnlyObservableCollection<CAD3DNode>;
            }
            set
            {
                SetValue(ActiveNodeListProperty, value);
            }
        }
        /// <summary>
        /// Property changed update method that moves the collection changed handler from the old
        /// node list to the new one and updates the button
        /// </summary>
        /// <param name="dependencyObject">Typeless value that always passes the instance that this method maps to in C#</param>
        /// <param name="args">Contains the old and new version of the property that triggered this change</param>
        private static void OnActiveNodeListChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Grab instance
            NodeEditButton currentControl = dependencyObject as NodeEditButton;

            // Old version unsubscribes from the collection changed like with other nodes list controls
            if (args.OldValue != null)
            {
                (args.OldValue as INotifyCollectionChanged).CollectionChanged -= currentControl.HandleNodeListPropertyChanged;
            }

            // The new version adds collection changed to the new node list if not null
            if (args.NewValue != null)
            {
                (args.NewValue as INotifyCollectionChanged).CollectionChanged += currentControl.HandleNodeListPropertyChanged;
            }

            // Update the button's text and whether the button should be enabled
            currentControl.updateControlTextWithProperties();
            currentControl.updateControlIsEnabledWithProperties();
        }
        /// <summary>
        /// Handler subscribed to the collection changed event that updates the text and
        /// whether the control should be enabled
        /// </summary>
        /// <param name="sender">This method does not use sender</param>
        /// <param name="args">This method does not use the event args</param>
        public void HandleNodeListPropertyChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Update the button's text and whether the button should be enabled
            updateControlTextWithProperties();
            updateControlIsEnabledWithProperties();
        }

        /// <summary>
        /// The active project view context, whose current stage changes trigger updates of the button
        /// </summary>
        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext", typeof(CADProjectViewContext), typeof(NodeEditButton), 
            new FrameworkPropertyMetadata(OnActiveProjectViewChanged));
        /// <summary>
        /// Getter and setter for the view context dependency property
        /// </summary>
        public CADProjectViewContext ActiveProjectViewContext
        {
            get
            {
                return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext;
            }
            set
            {
                SetValue(ActiveProjectViewContextProperty, value);
            }
        }
        /// <summary>
        /// Property changed update method that changes the current stage property method to handle
        /// whenever the update of the stage view context occurs
        /// </summary>
        /// <param name="dependencyObject">Typeless value that always passes the instance that this method maps to in C#</param>
        /// <param name="args">Contains the old and new version of the property that triggered this change</param>
        private static void OnActiveProjectViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Grab instance to update
            NodeEditButton currentControl = dependencyObject as NodeEditButton;

            // When old view is not null, unsubscribe from its stage changes
            if (args.OldValue as CADProjectViewContext is CADProjectViewContext oldViewContext)
            {
                // Unsubscribing from the old view context stops its stage changes from reaching
                // this button.
                oldViewContext.PropertyChangedExtended -= currentControl.OnStageChanged;
            }

            // When new view is not null, subscribe to all future version of current stage changes
            if (args.NewValue as CADProjectViewContext is CADProjectViewContext newViewContext)
            {
                // Only "CurrentStage" changes on the new context refresh the button; see
                // OnStageChanged.
                newViewContext.PropertyChangedExtended += currentControl.OnStageChanged;
            }

            // Update the button's text and whether the button should be enabled
            currentControl.updateControlTextWithProperties();
            currentControl.updateControlIsEnabledWithProperties();
        }
        /// <summary>
        /// Update handler subscribed to the view context that updates the button when the current
        /// stage has changed
        /// </summary>
        /// <param name="sender">This method does not use sender</param>
        /// <param name="args">Contains the name of the property that changed</param>
        public void OnStageChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only update the text and if the button should be enabled when this property has changed
            if (args.PropertyName == "CurrentStage")
            {
                // Stage changes use the same two virtual updates as project and list changes, so
                // derived buttons handle all of these triggers in one place.
                updateControlTextWithProperties();
                updateControlIsEnabledWithProperties();
            }
        }

        /// <summary>
        /// The workspace the button belongs to
        /// </summary>
        public static readonly DependencyProperty WorkspaceContextProperty =
            DependencyProperty.Register("WorkspaceContext", typeof(Workspace), typeof(NodeEditButton),
            new FrameworkPropertyMetadata(OnWorkspaceContextChanged));
        /// <summary>
        /// Stored for derived buttons. Setting it does not refresh the text or IsEnabled.
        /// </summary>
        public Workspace WorkspaceContext
        {
            get
            {
                return GetValue(WorkspaceContextProperty) as Workspace;
            }
            set
            {
                SetValue(WorkspaceContextProperty, value);
            }
        }
        /// <summary>
        /// A workspace change triggers no update in this class.
        /// </summary>
        private static void OnWorkspaceContextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Method that gets invoked when the button is clicked. Derived buttons provide the action to take
        /// </summary>
        /// <param name="s">Button with information, but not necessary</param>
        /// <param name="e">Click information given, but not necessary</param>
        public virtual void HandleClicked(object s, EventArgs e)
        {
        }
        /// <summary>
        /// Called whenever the project, node list, active operation or current stage changes.
        /// Derived buttons set Content here.
        /// </summary>
        protected virtual void updateControlTextWithProperties() { }
        /// <summary>
        /// Called right after the text update on each of the same triggers. Derived buttons set
        /// IsEnabled here.
        /// </summary>
        protected virtual void updateControlIsEnabledWithProperties() { }
    }
}
