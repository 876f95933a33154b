/*
 * Shows the CAD model as a tree and keeps its selection in step with the bound document's geometry
 * display active node list. _activeNodeSet records what this tree has selected. Clicks and keys
 * call AddItemToSelection and RemoveItemFromSelection with fromView or fromKeyboard set, which
 * also pass the change to the display control. The active node list handlers call them with both
 * flags clear, so outside changes update the set without being sent back. Setting
 * ActiveDocumentView moves those subscriptions to the new document, and click and Space/Return
 * handling finish with a viewport refresh of entities and labels.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Core;

namespace LORRAVIA
{
    public class VisibilityTreeControl : TreeListControl
    {
        /// <summary>
        /// Its change callback moves the active node list and selection context subscriptions from
        /// the old document to the new one.
        /// </summary>
        public static readonly DependencyProperty ActiveDocumentViewProperty =
            DependencyProperty.Register("ActiveDocumentView",
            typeof(DocumentViewModel),
            typeof(VisibilityTreeControl),
            new FrameworkPropertyMetadata(OnActiveDocumentViewChanged));

        /// <summary>
        /// Tracks when the user clicked an item last, for handling a shift selection
        /// </summary>
        private LastClickedRowInfo _lastClickedRow = null;

        /// <summary>
        /// hasmap of the currently selected nodes in this control
        /// </summary>
        private HashSet<CAD3DNode> _activeNodeSet = new HashSet<CAD3DNode>();

        /// <summary>
        /// Anchor for Shift-click ranges: whether the clicked node was a GeometryNode, the row's
        /// tree level and its visible index, with -1 meaning unset.
        /// </summary>
        private class LastClickedRowInfo
        {
            public LastClickedRowInfo()
            {}

            public bool isGeomNode = false;
            public int rowLevel = -1;
            public int rowIndex = -1;
        }

        public VisibilityTreeControl()
            : base()
        {
            // PreviewKeyDown is used so Space, Return and Ctrl+A reach this handler before the
            // tree list's own key handling.
            base.SelectionChanged += TreeListControl_SelectionChanged;
            PreviewKeyDown += VisibilityTreeControl_KeyDown;
            SelectionMode = MultiSelectMode.MultipleColumn;
            Focusable = true;
            AllowInitiallyFocusedRow = false;
        }

        private void VisibilityTreeControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                // Captured before the clear below. If the one selected node is the current row,
                // the clear deselects it and it is not re-added, so Space on the only selected row
                // turns it off. Space on another row clears the rest and selects that row, while
                // with Shift or Ctrl held nothing is cleared and any other current row is toggled.
                CAD3DNode onlyInViewSelection = (this._activeNodeSet.Count == 1) ? this._activeNodeSet.First() : null;

                // unless shift or ctrl is down...
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    //deselect everything in view first
                    UnselectAllCADNodesFromView();
                }

                // ... then select the new field from the tree
                if (this.CurrentItem is CAD3DNode && this.CurrentItem != onlyInViewSelection)
                {
                    CAD3DNode temp = this.CurrentItem as CAD3DNode;
                    if (!this._activeNodeSet.Contains(temp))
                    {
                        AddItemToSelection(temp, false, fromKeyboard: true);
                    }
                    else
                    {
                        RemoveItemFromSelection(temp, false, fromKeyboard: true);
                    }
                }

                e.Handled = true;

                // The viewport redraws entities and labels to show the new selection.
                if ((this.ActiveDocumentView as CADDocumentViewModel) is CADDocumentViewModel context)
                {
                    context.CADProjectViewContext.ViewportLayout.PostProcessEntitiesAndLabels();
                }
                return;
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.A)
                {
                    if ((this.ActiveDocumentView as CADDocumentViewModel) is CADDocumentViewModel context)
                    {
                        ViewCommands.SelectAllLeafNodes(context);
                        e.Handled = true;
                        return;
                    }
                }
            }
            // Other keys, and Ctrl+A without a CAD document, are left for the tree list to handle.
            e.Handled = false;
        }

        public DocumentViewModel ActiveDocumentView
        {
            get { return GetValue(ActiveDocumentViewProperty) as DocumentViewModel; }
            set { SetValue(ActiveDocumentViewProperty, value); }
        }

        private static void OnActiveDocumentViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var visibilityTreeControl = dependencyObject as VisibilityTreeControl;
            if ((args.OldValue as CADDocumentViewModel) is CADDocumentViewModel oldCADDocumentView)
            {
                // The old document is unhooked first so that only the bound document's changes
                // reach this control.
                oldCADDocumentView.CADProj.GeomGraph.GeometryDisplayControl.ActiveNodeList.PreviewCollectionChanged -= visibilityTreeControl.PreviewActiveNodeListCollectionChanged;
                ((System.Collections.Specialized.INotifyCollectionChanged)oldCADDocumentView.CADProj.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged -= visibilityTreeControl.OnActiveNodeListCollectionChanged;
                oldCADDocumentView.CADProjectViewContext.unregisterSelectionChangedContext(visibilityTreeControl);
            }
            if ((args.NewValue as CADDocumentViewModel) is CADDocumentViewModel newCADDocumentView)
            {
                newCADDocumentView.CADProj.GeomGraph.GeometryDisplayControl.ActiveNodeList.PreviewCollectionChanged += visibilityTreeControl.PreviewActiveNodeListCollectionChanged;
                ((System.Collections.Specialized.INotifyCollectionChanged)newCADDocumentView.CADProj.GeomGraph.GeometryDisplayControl.ActiveNodeList).CollectionChanged += visibilityTreeControl.OnActiveNodeListCollectionChanged;
                newCADDocumentView.CADProjectViewContext.registerSelectionChangedContext(visibilityTreeControl, "SELECTION_CHANGED_CONTEXT_LISTVIEW");
            }
        }

        /// <summary>
        /// Null gives an empty list. A node row gives its own CAD3DNode, and a group row gives each
        /// GeometryNode in its group, with duplicates dropped by the hash set.
        /// </summary>
        private IList<CAD3DNode> getCADNodesFromTreeNode(TreeListNode treeNode)
        {
            if (treeNode == null)
            {
                return new List<CAD3DNode>();
            }

            HashSet<CAD3DNode> cadNodes = new HashSet<CAD3DNode>();

            // individual node
            if (treeNode.Content is CAD3DNode)
            {
                CAD3DNode nodeNew = treeNode.Content as CAD3DNode;
                cadNodes.Add(nodeNew);
            }
            // group node
            else if (treeNode.Content is GroupTreeViewModel temp)
            {
                foreach (GeometryNode gd in temp.GroupNodes)
                {
                    cadNodes.Add(gd);
                }
            }

            return cadNodes.ToList<CAD3DNode>();
        }

        public bool GetIsCADNodeSelected(CAD3DNode node)
        {
            return this._activeNodeSet.Contains(node);
        }

        public void OnRowClicked(TreeListRowData sender, MouseButtonEventArgs args)
        {
            if (args.RightButton == MouseButtonState.Pressed)
            {
                // Right-click only opens the popup menu from the main window's resources and
                // leaves the selection unchanged.
                var menu = System.Windows.Application.Current.MainWindow.FindResource("VisibilityTreeViewItemPopupMenu") as PopupMenu;
                if (menu != null)
                {
                    var owner = args.OriginalSource as System.Windows.UIElement;
                    menu.ShowPopup(owner);
                    args.Handled = true;
                }
                return;
            }

            Workspace main = Workspace.This;
            // Clicks are ignored while free-hand manipulation is the active operation.
            if(this.ActiveDocumentView.Proj.ActiveOperation == "FreeHandObjectManipulation")
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Without an anchor from an earlier click, Shift-click behaves like a plain click.
                if (_lastClickedRow == null)
                {
                    HandleSingleSelection(sender);
                }
                else
                {
                    HandleShiftSelection(sender);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                HandleCtrlSelection(sender);
            }
            else
            {
                HandleSingleSelection(sender);
            }

            IList<CAD3DNode> CADNodes = getCADNodesFromTreeNode(sender.Node);
            CAD3DNode lastCADNode = CADNodes.Any() ? CADNodes.Last() : null;
            // The anchor moves only if the clicked row's last node is now selected, so a click
            // that deselects keeps the previous anchor. The visible index is stored because ranges
            // are walked by visible index.
            if(this._activeNodeSet.Contains(lastCADNode))
            {
                this._lastClickedRow = new LastClickedRowInfo();
                this._lastClickedRow.isGeomNode = lastCADNode is GeometryNode;
                this._lastClickedRow.rowLevel   = sender.RowLevel;
                this._lastClickedRow.rowIndex   = GetRowVisibleIndexByHandle(sender.RowHandle.Value);
            }

            if ((this.ActiveDocumentView as CADDocumentViewModel) is CADDocumentViewModel context)
            {
                context.CADProjectViewContext.ViewportLayout.PostProcessEntitiesAndLabels();
            }
        }

        private void HandleCtrlSelection(TreeListRowData tempItem)
        {
            // Toggles each node separately, so a group row with A selected and B not ends with B
            // selected and A not.
            IList<CAD3DNode> CADNodes = getCADNodesFromTreeNode(tempItem.Node);
            foreach (CAD3DNode g in CADNodes)
            {
                if (this._activeNodeSet.Contains(g))
                {
                    RemoveItemFromSelection(g, true);
                }
                else
                {
                    AddItemToSelection(g, true);
                }
            }
        }

        private void HandleSingleSelection(TreeListRowData tempItem)
        {
            //now single click removes all other items
            UnselectAllCADNodesFromView();

            // After the clear, every node of the clicked row is added, so a plain click leaves
            // that row's nodes as the only selection.
            IList<CAD3DNode> CADNodes = getCADNodesFromTreeNode(tempItem.Node);
            foreach (CAD3DNode g in CADNodes)
            {
                if (!this._activeNodeSet.Contains(g))
                {
                    AddItemToSelection(g, true);
                }
                else
                {
                    RemoveItemFromSelection(g, true);
                }
            }
        }

        private void HandleShiftSelection(TreeListRowData tempItem)
        {
            // A range spans only rows on the anchor's tree level; a click on another level toggles
            // like Ctrl-click.
            if (tempItem.RowLevel == _lastClickedRow.rowLevel)
            {
                bool lastClickedIsGeomNode = _lastClickedRow.isGeomNode;

                int firstRowIndex = _lastClickedRow.rowIndex;
                int secondRowIndex = GetRowVisibleIndexByHandle(tempItem.RowHandle.Value);
                // Ordering the two visible indices lets the range run either way; for example,
                // anchor 5 and click 2 walk rows 2 to 5 inclusive.
                int startIndex = Math.Min(firstRowIndex, secondRowIndex);
                int endIndex = Math.Max(firstRowIndex, secondRowIndex);

                var model = this.ActiveDocumentView;

                for (int j = startIndex; j <= endIndex; j++)
                {
                    int rowHandle = GetRowHandleByVisibleIndex(j);
                    // individual node
                    if (GetRow(rowHandle) is CAD3DNode)
                    {
                        CAD3DNode nodeNew = (CAD3DNode)GetRow(rowHandle);
                        bool isGeomNode = nodeNew is GeometryNode;
                        // Only rows of the same kind as the anchor, GeometryNode or not, are
                        // added. Group rows are not CAD3DNodes and are skipped, and nothing in the
                        // range is deselected.
                        if (lastClickedIsGeomNode == isGeomNode)
                        {
                            AddItemToSelection(nodeNew, true);
                        }
                    }
                }
                return;
            }

            HandleCtrlSelection(tempItem);
        }

        private void TreeListControl_SelectionChanged(object sender, TreeListSelectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// PreviewCollectionChanged for the active node list
        /// </summary>
        private void PreviewActiveNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Runs before the list changes, so on Reset the sender still holds the old contents
            // and all of them leave _activeNodeSet; otherwise the removed items come from
            // OldItems. fromView is false, so nothing is sent back to the display control.
            List<CAD3DNode> oldItems = null;
            if(args.Action == NotifyCollectionChangedAction.Reset)
            {
                oldItems = (sender as IEnumerable<CAD3DNode>).ToList();
            }
            else if(args.OldItems != null)
            {
                oldItems = args.OldItems.Cast<CAD3DNode>().ToList();
            }
            
            if(oldItems != null)
            {
                foreach (CAD3DNode node in oldItems)
                {
                    this.RemoveItemFromSelection(node, false);
                }
            }
        }

        /// <summary>
        /// CollectionChanged for the active node list
        /// </summary>
        private void OnActiveNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Runs after the change: on Reset the sender's new contents are added, otherwise
            // NewItems. A Replace thus drops the old nodes in the preview handler and adds the new
            // ones here.
            List<CAD3DNode> newItems = null;
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                newItems = (sender as IEnumerable<CAD3DNode>).ToList();
            }
            else if (args.NewItems != null)
            {
                newItems = args.NewItems.Cast<CAD3DNode>().ToList();
            }

            if (newItems != null)
            {
                foreach (CAD3DNode node in newItems)
                {
                    this.AddItemToSelection(node, false);
                }
            }
        }

        /// <summary>
        /// Handles Updates to the _activeNodeSet
        /// </summary>
        /// <param name="cadNode">The CAD3DNode that is being selected</param>
        public void AddItemToSelection(CAD3DNode cadNode, bool fromView, bool fromKeyboard = false)
        {
            var model = this.ActiveDocumentView;
            // A node already in the set is left alone, so a repeated call adds nothing and sends
            // nothing to the display control.
            if (!this._activeNodeSet.Contains(cadNode))
            {
                this._activeNodeSet.Add(cadNode);

                // Changes made in this tree go to the display control with this control as the
                // source, while changes arriving from the active node list scroll the node into
                // view instead.
                if (fromView || fromKeyboard)
                {
                    var model2 = model as CADDocumentViewModel;
                    model2.CADProj.GeomGraph.GeometryDisplayControl.addNodeToSelection(cadNode, this);
                }
                else
                {
                    if (fromKeyboard)
                    {
                        bool expanded = ExpandContainingNodes(cadNode);
                        if (!expanded)
                        {
                            View.ExpandToLevel(0);
                            ExpandContainingNodes(cadNode);
                        }
                    }
                    View.ScrollIntoView(cadNode);
                }
            }
        }

        private bool ExpandContainingNodes(object treeNode)
        {
            // Returns false when the content has no node in the tree. Otherwise it collects each
            // collapsed ancestor, walking up from the parent, then reverses them so the outermost
            // is expanded first and the node's row becomes reachable.
            TreeListNode targetNode = View.GetNodeByContent(treeNode);
            if(targetNode == null)
            {
                return false;
            }
            targetNode = View.GetNodeByContent(treeNode);
            if(targetNode != null)
            {
                List<TreeListNode> nodes = new List<TreeListNode>();
                TreeListNode current = targetNode.ParentNode;
                while (current != null)
                {
                    if(!current.IsExpanded)
                    {
                        nodes.Add(current);
                    }
                    current = current.ParentNode;
                }

                nodes.Reverse();

                foreach(TreeListNode node in nodes)
                {
                    View.ExpandNode(node.RowHandle);
                }
            }

            return true;
        }

        /// <summary>
        /// Handles Updates to the _activeNodeSet
        /// </summary>
        /// <param name="cadNode">The CAD3DNode that is being unselected</param>
        public void RemoveItemFromSelection(CAD3DNode cadNode, bool fromView, bool fromKeyboard = false)
        {
            var model = this.ActiveDocumentView;
            // Mirrors AddItemToSelection: only nodes in the set are removed and passed on to the
            // display control, and removals from outside do not scroll.
            if (this._activeNodeSet.Contains(cadNode))
            {
                this._activeNodeSet.Remove(cadNode);

                if (fromView || fromKeyboard)
                {
                    var model2 = model as CADDocumentViewModel;
                    model2.CADProj.GeomGraph.GeometryDisplayControl.removeNodeFromSelection(cadNode, this);
                }
            }
        }

        private void UnselectAllCADNodesFromView()
        {
            // Copied because RemoveItemFromSelection removes from the hash set, which cannot
            // change while it is being enumerated. fromView is true, so the display control
            // deselects the nodes as well.
            List<CAD3DNode> tempList = this._activeNodeSet.ToList();

            if (!tempList.Any())
            {
                return;
            }

            foreach (CAD3DNode node in tempList)
            {
                RemoveItemFromSelection(node, true);
            }
        }

    }
}
