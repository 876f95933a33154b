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
    /// Label that reads "Applied On:" only when a project is set and every node in the active list
    /// is a BoundaryApplicationGeometryNode, and "Entity:" in every other case.
    /// </summary>
    public class MultipleEntityOrAppliedTextBlock : TextBlock
    {
        public MultipleEntityOrAppliedTextBlock() : base() { }

        /// <summary>
        /// Dependency property for the active project. The label only switches to "Applied On:" while a project is set
        /// </summary>
        public static readonly DependencyProperty ActiveProjectProperty =
            DependencyProperty.Register("ActiveProject", typeof(Project), typeof(MultipleEntityOrAppliedTextBlock),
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
        /// <summary>
        /// A project change only rebuilds the text. This control has no IsEnabled logic.
        /// </summary>
        private static void OnActiveProjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            MultipleEntityOrAppliedTextBlock currentControl = dependencyObject as MultipleEntityOrAppliedTextBlock;
            currentControl.updateControlTextWithProperties();
        }

        /// <summary>
        /// Bindable property for the active node list, either the applied nodes or the selected nodes in a tree.
        /// If every node is a boundary application node, "Applied On:" is shown, otherwise "Entity:"
        /// </summary>
        public static readonly DependencyProperty ActiveNodeListProperty =
            DependencyProperty.Register("ActiveNodeList", typeof(ReadOnlyObservableCollection<CAD3DNode>), typeof(MultipleEntityOrAppliedTextBlock), new FrameworkPropertyMetadata(OnActiveNodeListChanged));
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
            MultipleEntityOrAppliedTextBlock currentControl = dependencyObject as MultipleEntityOrAppliedTextBlock;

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
        }
        private void updateControlTextWithProperties()
        {
            // "Entity:" is the default for a null project, a null list, an empty list, or a first
            // node that is not a boundary application node.
            Text = "Entity:";

            // The first-node check lets a mixed list fail early. The loop below still checks every
            // node, including the first.
            if (ActiveNodeList != null && ActiveProject != null &&
                ActiveNodeList.Count > 0 && ActiveNodeList[0] is BoundaryApplicationGeometryNode)
            {
                Text = "Applied On:";

                foreach (var item in ActiveNodeList)
                {
                    // A node that is not a GeometryNode casts to null, which is never a
                    // BoundaryApplicationGeometryNode, so it also reverts the label to "Entity:".
                    if (!(item as GeometryNode is BoundaryApplicationGeometryNode))
                    {
                        Text = "Entity:";
                        // A single non-matching node is enough, so the rest of the list is not
                        // checked.
                        return;
                    }
                }
            }
        }
    }
}
