using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Simple TextBlock that binds to a ReadOnlyObservableCollection of CAD3DNodes and displays
    /// the entity type of the geometry nodes in the collection, or "Multiple" when the types differ.
    /// The class also binds a Project, which must be set before any text is shown
    /// </summary>
    public class MultipleEntityNameTextBlock : TextBlock
    {
        /// <summary>
        /// Constructor that immediately sets IsEnabled to True so a control using this default style
        /// may not appear grayed out upon release
        /// </summary>
        public MultipleEntityNameTextBlock() : base()
        {
            // Start by assuming IsEnabled should be true - one of the next property changes can disable IsEnabled if this control is irrelevant
            IsEnabled = true;
        }
        
        /// <summary>
        /// Dependency property for the active project. The text is only filled in while a project is set
        /// </summary>
        public static readonly DependencyProperty ActiveProjectProperty =
            DependencyProperty.Register("ActiveProject", typeof(Project), typeof(MultipleEntityNameTextBlock),
            new FrameworkPropertyMetadata(OnActiveProjectChanged));
        /// <summary>
        /// The active project property will notify whenever the active project field changes. This calls the
        /// updateControlTextWithProperties method to determine the Text shown.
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
        private static void OnActiveProjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            MultipleEntityNameTextBlock currentControl = dependencyObject as MultipleEntityNameTextBlock;
            // Text is rebuilt before IsEnabled because the text only fills in once a project is
            // set, while IsEnabled depends on the node list alone.
            currentControl.updateControlTextWithProperties();
            currentControl.updateControlIsEnabledWithProperties();
        }
        /// <summary>
        /// Only the "ActiveOperation" property name triggers a refresh; changes to any other
        /// project property are ignored.
        /// </summary>
        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveOperation")
            {
                updateControlIsEnabledWithProperties();
            }
        }

        /// <summary>
        /// Bindable property for the active node list, either the applied nodes or the selected nodes in a tree.
        /// If all geometry nodes share an entity type, that type is shown. For differing types, "Multiple" is shown
        /// </summary>
        public static readonly DependencyProperty ActiveNodeListProperty =
            DependencyProperty.Register("ActiveNodeList", typeof(ReadOnlyObservableCollection<CAD3DNode>), typeof(MultipleEntityNameTextBlock), new FrameworkPropertyMetadata(OnActiveNodeListChanged));
        /// <summary>
        /// Property to get and set the active node list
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
        /// The static (class-level) OnActiveNodeListChanged method is called when the node list property changes.
        /// It moves the control's collection handlers from the old list to the new list and updates the text
        /// </summary>
        /// <param name="dependencyObject">Usually set to the control class level</param>
        /// <param name="args">Contains the old and new version of the property to update</param>
        private static void OnActiveNodeListChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Access and save the control class level
            MultipleEntityNameTextBlock currentControl = dependencyObject as MultipleEntityNameTextBlock;

            // If the old value is not null, it needs to be removed
            if (args.OldValue != null)
            {
                (args.OldValue as INotifyCollectionChanged).CollectionChanged -= currentControl.HandleNodeListPropertyChanged;
                if (args.OldValue is ReadOnlyDelayedObservableCollection<CAD3DNode> oldDelayedList)
                    oldDelayedList.PreviewCollectionChanged -= currentControl.PreviewNodeListPropertyChanged;
            }

            // New value changes the control's added handler to the new node list
            if (args.NewValue != null)
            {
                if (args.NewValue is ReadOnlyDelayedObservableCollection<CAD3DNode> newDelayedList)
                    newDelayedList.PreviewCollectionChanged += currentControl.PreviewNodeListPropertyChanged;
                (args.NewValue as INotifyCollectionChanged).CollectionChanged += currentControl.HandleNodeListPropertyChanged;
            }

            // Update the control text based on the new list
            currentControl.updateControlTextWithProperties();
            // IsEnabled follows the new list at once, so binding a null or empty list disables the
            // control straight away.
            currentControl.updateControlIsEnabledWithProperties();
        }

        /// <summary>
        /// PreviewNodeListPropertyChanged is called with the node list before the collection change is applied
        /// </summary>
        /// <param name="sender">the typeless collection of stage nodes</param>
        /// <param name="args">Contains the argument's new, old, and reset list</param>
        public void PreviewNodeListPropertyChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // If the collection was reset, all the nodes in the collection are gathered
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                (sender as ReadOnlyDelayedObservableCollection<CAD3DNode>).ToList();
            }

            // If the old items are not null, the removed nodes are gathered
            else if (args.OldItems != null)
            {
                args.OldItems.Cast<CAD3DNode>().ToList();
            }
        }

        /// <summary>
        /// HandleNodeListPropertyChanged subscribed to the active node list's collection changed event. This function also
        /// initiates updateControlTextWithProperties to build the Text variable to display on the control
        /// </summary>
        /// <param name="sender">the typeless collection of stage nodes</param>
        /// <param name="args">Contains the argument's new, old, and reset list</param>
        public void HandleNodeListPropertyChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // If the collection was reset, all the nodes in the collection are gathered
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                (sender as IEnumerable).Cast<CAD3DNode>().ToList();
            }

            // Else if new items is not null, the new nodes are gathered
            else if (args.NewItems != null)
            {
                args.NewItems.Cast<CAD3DNode>().ToList();
            }

            // Updates the control's Text with updateControlTextWithProperties function
            updateControlTextWithProperties();
            // Both text and IsEnabled are recomputed from the whole list on every collection
            // change, so the outcome is the same whatever the change action was.
            updateControlIsEnabledWithProperties();
        }

        /// <summary>
        /// Updates the control's Text with the entity type if the type is the same throughout
        /// </summary>
        private void updateControlTextWithProperties()
        {
            // Only proceed if all properties are hooked up correctly
            if (ActiveNodeList != null && ActiveProject != null && ActiveNodeList.Count > 0)
            {
                // Cast the node to geometry node to access the entity type
                if (ActiveNodeList[0] is GeometryNode firstNode)
                {
                    // Assumes the first entity type is displayed as the name
                    Text = firstNode.EntityType;

                    // Iterates over the rest of the nodes to check for any type mismatch
                    foreach (var item in ActiveNodeList)
                    {
                        // The loop also visits index 0, which trivially matches. Nodes that are
                        // not GeometryNode are skipped and never cause "Multiple". For example,
                        // types A, A, B give "Multiple", while A, A and a non-geometry node give
                        // "A".
                        if (item is GeometryNode node && !node.EntityType.Equals(Text))
                        {
                            // If a mismatch, the Text is set to multiple and the functino terminates
                            Text = "Multiple";
                            // Returning here keeps "Multiple" instead of falling through to the
                            // empty-text reset below.
                            return;
                        }
                    }
                    // Every geometry node matched, so the first node's type is kept as the Text.
                    return;
                }
            }

            // In all other cases, the Text is reset to an empty string
            Text = "";
        }
        /// <summary>
        /// The control is enabled only when the list holds at least one node. A null list counts as
        /// empty, and the project plays no part in this.
        /// </summary>
        private void updateControlIsEnabledWithProperties()
        {
            IsEnabled = !(ActiveNodeList == null || ActiveNodeList.Count < 1);
        }
    }
}
