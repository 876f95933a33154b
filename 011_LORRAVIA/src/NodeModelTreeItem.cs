/*
 * Represents one CAD node in the model tree by wrapping the node's 2D view model. Its selection
 * and visibility are not stored on the item: they are read from and written to the view context's
 * selection set and the view model. When the view model reports a selection change, the item
 * raises IsSelected so the tree redraws, and lookups match the item by its view model or node.
 */
using System;
using System.Linq;

namespace LORRAVIA
{
    public class NodeModelTreeItem : ModelTreeItem
    {
        public CAD2DNodeViewModel ViewModel { get; set; }
        /// <summary>
        /// Read again from ViewModel on every access, so it follows the view model's current
        /// context and throws if ViewModel is null.
        /// </summary>
        private CAD2DViewContext _context { get { return ViewModel.CAD2DViewContext; } }

        public NodeModelTreeItem(CAD2DNodeViewModel viewModel, string Name_, string Icon_, bool ShowSelectionCheck_) : base(Name_, Icon_, ShowSelectionCheck_, true)
        {
            ViewModel = viewModel;
            // This subscription is removed only in DisconnectListeners, which must run before the
            // item is dropped.
            ViewModel.NodeViewSelectionChanged += OnViewModelSelectionChanged;
            // Copied once at construction; a later change to the node's selectability does not
            // reach the item.
            IsSelectable = ViewModel.CAD2DNode.IsSelectable;
        }

        public override Type GetItemType()
        {
            return ViewModel?.Node?.GetType();
        }

        public override void DisconnectListeners()
        {
            if (ViewModel != null)
            {
                ViewModel.NodeViewSelectionChanged -= OnViewModelSelectionChanged;
            }

            foreach (ModelTreeItem child in children)
            {
                child.DisconnectListeners();
            }
        }

        /// <summary>
        /// Prefers the node's own display settings, then the view context's display settings, and
        /// only then the base value.
        /// </summary>
        public override IRFCProperty GetLORRAVIAProperty()
        {
            if (ViewModel?.entDisplaySettings != null)
            {
                return ViewModel.entDisplaySettings;
            }

            if (_context?.DisplaySettings != null)
            {
                return _context.DisplaySettings;
            }

            return base.GetLORRAVIAProperty();
        }

        // Catch-all for if anything selection related changes in the viewModel
        // that we haven't explicitly listened to
        private void OnViewModelSelectionChanged(object sender)
        {
            RaisePropertyChanged("IsSelected");
        }

        public bool IsSelected
        {
            get
            {
                // Nothing is stored here, and the setter raises no notice itself; the change
                // reaches bindings through OnViewModelSelectionChanged when the view model fires
                // its event.
                return _context.Selection.IsNodeSelected(ViewModel.CAD2DNode);
            }
            set
            {
                if (value)
                {
                    _context.Selection.AddSelectedNode(ViewModel.CAD2DNode);
                }
                else
                {
                    _context.Selection.RemoveSelectedNode(ViewModel.CAD2DNode);
                }
            }
        }

        public override void SetIsSelectedRecursively(bool val)
        {
            IsSelected = val;
            foreach (ModelTreeItem i in children)
            {
                i.SetIsSelectedRecursively(val);
            }
        }

        public bool IsVisible
        {
            get { return ViewModel.IsVisible; }
            set 
            {
                // The view model is written, and a notice is raised, only on a real change, so
                // recursive hide or show calls do not cause redundant notices.
                if (ViewModel.IsVisible != value)
                {
                    ViewModel.IsVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public override bool findAndRemoveItemRecursively(object obj_to_match)
        {
            // A match on either the view model or its node reports this item itself as the one
            // found; otherwise the base search runs.
            if (ReferenceEquals(ViewModel, obj_to_match) || ReferenceEquals(ViewModel.Node, obj_to_match))
            {
                return true;
            }
            else
            {
                return base.findAndRemoveItemRecursively(obj_to_match);
            }
        }

        public override bool Contains(object obj)
        {
            // Only a view model reference is matched here; a CADNode argument, which is what the
            // tree view model passes, falls through to the base check.
            CAD2DNodeViewModel viewModel = obj as CAD2DNodeViewModel;
            if (viewModel != null && ReferenceEquals(viewModel, ViewModel))
            {
                return true;
            }
            return base.Contains(obj);
        }

    }
}
