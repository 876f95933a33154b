/*
 * Shows and edits the Name shared by the CAD3DNode objects in a bound list. Setting ActiveNodeList
 * or ActiveProject runs a static callback that moves event subscriptions from the old object to
 * the new one and then refreshes the text and the enabled state. Name changes on nodes and changes
 * to the list feed back into the same two refresh methods. Typing sets textChanged, and on Return
 * or loss of keyboard focus each node gets a DefineCADNodeNameAction run through the project's
 * UndoRedoManager.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace LORRAVIA
{
	public class MultipleNodeNameTextBox : TextBox
	{
		/// <summary>
		/// True once Text has changed since the last refresh; updatePropertiesWithControl writes
		/// names only while it is set.
		/// </summary>
		private bool textChanged;

		public MultipleNodeNameTextBox()
		{
			textChanged = false;

			IsEnabled = true;

			LostKeyboardFocus
				+= HandleLostFocus;

			TextChanged
				+= HandleTextChanged;

			KeyDown
				+= HandleKeyDown;
		}

		public Project? ActiveProject
		{
			get
			{
				return GetValue(ActiveProjectProperty) as Project;
			}
			set
			{
				SetValue(ActiveProjectProperty,
						 value);
			}
		}
		public static readonly DependencyProperty ActiveProjectProperty =
			DependencyProperty.Register("ActiveProject",
										typeof(Project),
										typeof(MultipleNodeNameTextBox),
										new FrameworkPropertyMetadata(OnActiveProjectChanged));
		/// <summary>
		/// Moves the ActiveOperation listener from the old project to the new one, then refreshes
		/// text before the enabled state, because only the second refresh clears the textChanged
		/// flag that the programmatic Text assignment sets.
		/// </summary>
		static void OnActiveProjectChanged(DependencyObject dependencyObject,
									 DependencyPropertyChangedEventArgs args)
		{
			MultipleNodeNameTextBox edit_box = dependencyObject as MultipleNodeNameTextBox;

			var oldProject = args.OldValue as Project;
			if (oldProject != null)
			{
				oldProject.PropertyChangedExtended
					-= edit_box.OnProjectActiveOperationChanged;
			}

			var newProject = args.NewValue as Project;
			if (newProject != null)
			{
				newProject.PropertyChangedExtended
					+= edit_box.OnProjectActiveOperationChanged;
			}

			edit_box.updateControlTextWithProperties();

			edit_box.updateControlIsEnabledWithProperties();
		}

		/// <summary>
		/// Only ActiveOperation changes count here; they re-run the enabled check, which also
		/// clears textChanged, so typed text not yet committed is no longer written on the next
		/// Return or focus loss.
		/// </summary>
		public void OnProjectActiveOperationChanged(object? sender,
													PropertyChangedExtendedEventArgs args)
		{
			if (args.PropertyName == "ActiveOperation")
			{
				updateControlIsEnabledWithProperties();
			}
		}

		public ReadOnlyObservableCollection<CAD3DNode>? ActiveNodeList
		{
			get
			{
				return GetValue(ActiveNodeListProperty)
					as ReadOnlyObservableCollection<CAD3DNode>;
			}
			set
			{
				SetValue(ActiveNodeListProperty,
						 value);
			}
		}
		public static readonly DependencyProperty ActiveNodeListProperty =
			DependencyProperty.Register("ActiveNodeList",
										typeof(ReadOnlyObservableCollection<CAD3DNode>),
										typeof(MultipleNodeNameTextBox),
										new FrameworkPropertyMetadata(OnActiveNodeListChanged));
		/// <summary>
		/// Moves the collection and per-node Name subscriptions from the old list to the new one.
		/// The preview event is hooked only on a ReadOnlyDelayedObservableCollection.
		/// </summary>
		static void OnActiveNodeListChanged(DependencyObject dependencyObject,
									 DependencyPropertyChangedEventArgs args)
		{
			MultipleNodeNameTextBox edit_box = dependencyObject as MultipleNodeNameTextBox;

			if (args.OldValue != null)
			{
				(args.OldValue as INotifyCollectionChanged).CollectionChanged
					-= edit_box.HandleNodeListPropertyChanged;

				// Only the delayed collection type exposes PreviewCollectionChanged, so the type
				// pattern picks which lists had that handler attached.
				if (args.OldValue is ReadOnlyDelayedObservableCollection<CAD3DNode> oldDelayedList)
					oldDelayedList.PreviewCollectionChanged
						-= edit_box.PreviewNodeListPropertyChanged;

				// Each node of the old list loses its Name listener so it no longer refreshes this
				// box after the list is replaced.
				var nodes = args.OldValue as ReadOnlyObservableCollection<CAD3DNode>;
				foreach (var node in nodes)
				{
					node.PropertyChangedExtended
						-= edit_box.NodeNameChangedListener;
				}
			}

			if (args.NewValue != null)
			{

				if (args.NewValue is ReadOnlyDelayedObservableCollection<CAD3DNode> newDelayedList)
					newDelayedList.PreviewCollectionChanged
						+= edit_box.PreviewNodeListPropertyChanged;

				(args.NewValue as INotifyCollectionChanged).CollectionChanged
					+= edit_box.HandleNodeListPropertyChanged;

				var nodes = args.NewValue as ReadOnlyObservableCollection<CAD3DNode>;
				// Nodes already in the new list are subscribed here; nodes added later are
				// subscribed in HandleNodeListPropertyChanged.
				foreach (var node in nodes)
				{
					node.PropertyChangedExtended
						+= edit_box.NodeNameChangedListener;
				}
			}

			edit_box.updateControlTextWithProperties();

			edit_box.updateControlIsEnabledWithProperties();
		}
		/// <summary>
		/// Refreshes only for "Name" changes, in the text-then-enabled order that leaves
		/// textChanged false.
		/// </summary>
		public void NodeNameChangedListener(object? sender,
											System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName.Equals("Name"))
			{
				updateControlTextWithProperties();

				updateControlIsEnabledWithProperties();
			}
		}
		/// <summary>
		/// Takes the Name listener off the nodes being removed; on Reset the sender's current
		/// contents are treated as the removed items, and null entries are skipped.
		/// </summary>
		public void PreviewNodeListPropertyChanged(object? sender,
											NotifyCollectionChangedEventArgs args)
		{
			List<CAD3DNode>? oldItems = null;
			if (args.Action == NotifyCollectionChangedAction.Reset)
			{
				oldItems = ((ReadOnlyDelayedObservableCollection<CAD3DNode>)sender).ToList();
			}
			else if (args.OldItems != null)
			{
				oldItems = args.OldItems.Cast<CAD3DNode>().ToList();
			}


			if (oldItems != null)
			{
				foreach (CAD3DNode oldNode in oldItems)
				{
					if (oldNode != null)
					{
						oldNode.PropertyChangedExtended
							-= NodeNameChangedListener;
					}
				}
			}

		}

		/// <summary>
		/// Puts the Name listener on added nodes, or on every item of the sender after a Reset,
		/// then refreshes the display; removal is handled in PreviewNodeListPropertyChanged when
		/// the list is a delayed collection.
		/// </summary>
		public void HandleNodeListPropertyChanged(object? sender,
									 NotifyCollectionChangedEventArgs args)
		{
			List<CAD3DNode>? newItems = null;
			if (args.Action == NotifyCollectionChangedAction.Reset)
			{
				newItems = (sender as System.Collections.IEnumerable).Cast<CAD3DNode>().ToList();
			}
			else if (args.NewItems != null)
			{
				newItems = args.NewItems.Cast<CAD3DNode>().ToList();
			}

			if (newItems != null)
			{
				foreach (CAD3DNode newNode in newItems)
				{
					if (newNode != null)
					{
						newNode.PropertyChangedExtended
							+= NodeNameChangedListener;
					}
				}
			}

			updateControlTextWithProperties();

			updateControlIsEnabledWithProperties();
		}

		/// <summary>
		/// Losing keyboard focus commits the typed name, but only while both a node list and a
		/// project are bound.
		/// </summary>
		public void HandleLostFocus(object? sender,
									 KeyboardFocusChangedEventArgs e)
		{
			if (ActiveNodeList != null && ActiveProject != null)
			{
				updatePropertiesWithControl();
			}
		}

		public void HandleTextChanged(object? sender,
									 TextChangedEventArgs e)
		{
			textChanged = true;
		}
		/// <summary>
		/// Return commits the typed name under the same conditions as losing focus.
		/// </summary>
		public void HandleKeyDown(object? sender,
								  KeyEventArgs e)
		{
			if (ActiveNodeList != null
				&& ActiveProject != null
				&& e.Key == Key.Return)
			{
				updatePropertiesWithControl();
			}
		}

		/// <summary>
		/// With names "A","A" Text becomes "A"; with "A","B" it becomes "Multiple"; with an empty
		/// list, or with no list or project, it becomes empty.
		/// </summary>
		private void updateControlTextWithProperties()
		{
			textChanged = false;

			if (ActiveNodeList != null
				&& ActiveProject != null
				&& ActiveNodeList.Count > 0)
			{
				string nodeName = ActiveNodeList[0].Name;
				bool emitTextNotMultiple = true;
				foreach (var node in ActiveNodeList)
				{
					if (!node.Name.Equals(nodeName))
					{
						Text = "Multiple";
						emitTextNotMultiple = false;
						break;
					}
				}
				if (emitTextNotMultiple)
				{
					Text = ActiveNodeList[0].Name;
				}
			}
			else
			{
				Text = "";
			}
		}
		/// <summary>
		/// Editing is allowed only for exactly one node whose CanEditNodeName is true; clearing
		/// textChanged here cancels the flag set by the Text assignment in
		/// updateControlTextWithProperties.
		/// </summary>
		private void updateControlIsEnabledWithProperties()
		{
			IsEnabled = ActiveNodeList != null
						&& ActiveNodeList.Count == 1
						&& ActiveNodeList.First().CanEditNodeName;

			textChanged = false;
		}
		private void updatePropertiesWithControl()
		{
			if (textChanged)
			{
				// The listener is detached around the action so that any Name notification it
				// raises does not rerun the refresh and rewrite Text in the middle of the loop.
				foreach (CAD3DNode node in ActiveNodeList)
				{
					node.PropertyChangedExtended
						-= NodeNameChangedListener;

					UndoableAction nameAction = new DefineCADNodeNameAction(node,
																													 Text);
					ActiveProject.UndoRedoManager.DoAction(nameAction);

					node.PropertyChangedExtended
						+= NodeNameChangedListener;

					// The loop never checks the flag, so every node in the list still gets the
					// action.
					textChanged = false;
				}
			}
		}
	}
}
