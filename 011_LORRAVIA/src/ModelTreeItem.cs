/*
 * Builds a tree of view-model items with change notification for a model tree view. Every item
 * keeps its children in an observable collection. Recursive walks over that collection filter by
 * name, set selection, set any named property by reflection, and remove matching entries while
 * pruning folders they leave empty. A static pass collapses chains of single-child items into
 * their leaf. PropertyModelTreeItem wraps one PropertyData and follows its name and colour
 * changes. It matches that object by reference in Contains and removal, and must have
 * DisconnectListeners called when it is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace LORRAVIA
{
    public class ModelTreeItem : PropertyChangedRaiser, ITreeMultiSelectableItem
    {
        public ObservableCollection<object> ContextMenuItems { get; set; } = new ObservableCollection<object>();
        /// <summary>
        /// Child items shown under this one; every recursive operation below walks this collection
        /// depth first.
        /// </summary>
        public ObservableCollection<ModelTreeItem> children { get; private set; } = new ObservableCollection<ModelTreeItem>();
        /// <summary>
        /// IsSelected is assigned while IsSelectable is still false, so its setter does nothing and
        /// the field keeps its default false.
        /// </summary>
        public ModelTreeItem(string Name_, string Icon_, bool ShowSelectionCheck_ = true, bool IsExpanded_ = true)
            :base()
        {
            this.Name = Name_;
            this.Icon = Icon_;
            this.ShowSelectionCheck = ShowSelectionCheck_;
            this.IsExpanded = IsExpanded_;
            this.IsSelected = false;
            this.IsSelectable = true;
            this.Collapsable = false;
            this.IsFilterMatch = true;
        }
        /// <summary>
        /// This is the name that will show up in the dialog.
        /// e.g. "this is the universe and the universe is delicious"
        /// </summary>
        public string Name { get; set; }

        private bool _IsFilterMatch;
        public bool IsFilterMatch
        {
            get { return _IsFilterMatch; }
            set
            {
                // Like the other notifying setters here, an event is raised only when the value
                // actually changes.
                if (_IsFilterMatch != value)
                {
                    _IsFilterMatch = value;
                    RaisePropertyChanged(nameof(IsFilterMatch));
                }
            }
        }

        private string _Icon;
        /// <summary>
        /// File Path to the icon we are using.
        /// ~i.e. "universeDeliciousIcon.png"
        /// </summary>
        public string Icon
        {
            get 
            {
                // A blank icon path is never returned; the placeholder path stands in, and hasIcon
                // treats that path as no icon.
                if(string.IsNullOrWhiteSpace(_Icon))
                {
                    return "/ScientificComputing;component/Icons/null.ico";
                }
                return _Icon; 
            }
            set
            {
                if (_Icon != value)
                {
                    _Icon = value;
                    RaisePropertyChanged(nameof(Icon));
                }
            }
        }

        public bool Collapsable { get; set; }

        public bool ShowSelectionCheck { get; set; }

        bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return this._IsSelected; }
            set
            {
                // Items that are not selectable ignore every assignment, including clearing the
                // selection.
                if (_IsSelected != value && IsSelectable)
                {
                    _IsSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsSelectable { get; set; }

        /// <summary>
        /// Because selected items always look for CAD2DModelListItem, a child of this class.
        /// </summary>
        public IEnumerable<ITreeMultiSelectableItem> selectable_children
        {
            get { return children.Cast<ITreeMultiSelectableItem>(); }
        }

        public bool hasChildren
        {
            get { return children.Count > 0; }
        }
        
        public bool hasIcon
        {
            get { return !string.IsNullOrWhiteSpace(this.Icon) && !this.Icon.Equals("/ScientificComputing;component/Icons/null.ico"); }
        }

        public virtual IRFCProperty GetLORRAVIAProperty()
        {
            return null;
        }

        public virtual System.Type GetItemType()
        {
            return null;
        }

        public void AddItem(ModelTreeItem new_item)
        {
            children.Add(new_item);
        }

        /// <summary>
        /// Must be implemented to ensure its children get disconnected too 
        /// Not implemented for abstract class because derived classes may 
        /// not have anything to disconnect, and I don't want to make them abstract
        /// </summary>
        public virtual void DisconnectListeners()
        {
            // The base item has no listeners of its own and only passes the call down the tree.
            foreach(ModelTreeItem child in children)
            {
                child.DisconnectListeners();
            }
        }

        public void SetPropertyRecursively(string propName, object val)
        {
            // Looks up a public property by name on each item's runtime type; items without it are
            // skipped, but their children are still visited.
            PropertyInfo propertyInfo = this.GetType().GetProperty(propName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(this, val);
            }

            foreach (ModelTreeItem child in children)
            {
                child.SetPropertyRecursively(propName, val);
            }
        }

        public void SetPropertyRecursively(string propName, object val, string predicatePropName, object predicateVal)
        {
            PropertyInfo propertyInfo = this.GetType().GetProperty(propName);
            PropertyInfo predicateInfo = this.GetType().GetProperty(predicatePropName);
            // Both the predicate property's value and predicateVal are cast to bool. For example,
            // SetPropertyRecursively("IsExpanded", true, "IsFilterMatch", true) expands only the
            // items that match the current filter.
            if (propertyInfo != null && predicateInfo != null && ((bool)predicateInfo.GetValue(this) == (bool)predicateVal))
            {
                propertyInfo.SetValue(this, val);
            }

            foreach (ModelTreeItem child in children)
            {
                child.SetPropertyRecursively(propName, val, predicatePropName, predicateVal);
            }
        }

        public virtual void SetIsSelectedRecursively(bool val)
        {
            // An unselectable item keeps its state, but its descendants are still set.
            IsSelected = val;
            foreach(ModelTreeItem child in children)
            {
                child.SetIsSelectedRecursively(val);
            }
        }

        /// <summary>
        /// The base item never matches itself; it only reports a match found in a descendant, and
        /// subclasses add their own test.
        /// </summary>
        public virtual bool Contains(object obj)
        {
            foreach(ModelTreeItem child in children)
            {
                if(child.Contains(obj))
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual bool IsCriteriaMatched(string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
            {
                return true;
            } 
            else
            {
                // Culture-aware, case-insensitive substring test: "clay" matches "Soft Clay
                // Layer", and blank criteria match every item.
                return CultureInfo.CurrentCulture.CompareInfo.IndexOf(this.Name, criteria, CompareOptions.IgnoreCase) >= 0;
            }
        }

        public virtual bool FilterItemsRecursively(string criteria)
        {
            bool matched = false;
            if(IsCriteriaMatched(criteria))
            {
                matched = true;
            }
            
            foreach(ModelTreeItem child in children)
            {
                // The |= operator does not short-circuit, so every child is filtered even after a
                // match and each child's IsFilterMatch is updated; a parent stays visible when any
                // descendant matches.
                matched |= child.FilterItemsRecursively(criteria);
            }
            IsFilterMatch = matched;
            return matched;
        }

        public virtual bool findAndRemoveItemRecursively(object obj_to_match)
        {
            bool removedSomething = false;
            // A child reports true when it is the match itself or when it just lost its last
            // child; removing it and stepping i back keeps the next child from being skipped.
            for(int i = 0; i < children.Count; i++)
            {
                // iterate through all the items. If any of them match, remove that item from the list.
                if(children[i].findAndRemoveItemRecursively(obj_to_match))
                {
                    children[i].DisconnectListeners();
                    children.RemoveAt(i);
                    --i;
                    removedSomething = true;
                }
            }
            // Example: a folder holding one property; the property returns true, the folder
            // removes it, is left empty and returns true, so its own parent removes the folder
            // too. An item that was already empty returns false.
            if(removedSomething && children.Count==0)
            {
                return true; // if we removed something and there's no children left, return true.
            }
            return false;
        }

        public virtual bool findAndRemoveItemRecursively<T>(object obj_to_match, Dictionary<T, ModelTreeItem> lookup)
        {
            bool removedSomething = false;
            for (int i = 0; i < children.Count; i++)
            {
                // Children are searched with the non-generic overload, so only lookup entries
                // pointing at this item's direct children are removed.
                if (children[i].findAndRemoveItemRecursively(obj_to_match))
                {
                    // now remove the lookup
                    var removeFromLookup = lookup.Where(x => x.Value == children[i]).ToList();

                    // Iterate through the list and remove elements
                    if (removeFromLookup != null)
                    {
                        if (removeFromLookup.Count > 0)
                        {
                            // The matching pairs were copied into a list first, since removing
                            // keys while enumerating the dictionary itself would throw.
                            foreach (var kvp in removeFromLookup)
                            {
                                if (lookup.ContainsKey(kvp.Key))
                                {
                                    lookup.Remove(kvp.Key);
                                }
                            }
                        }
                    }
                    children[i].DisconnectListeners();
                    children.RemoveAt(i);
                    --i;
                    removedSomething = true;
                }
            }
            if (removedSomething && children.Count == 0)
            {
                return true; // if we removed something and there's no children left, return true.
            }
            return false;
        }

        /// <summary>
        /// Recursively determine if any collapses can be made.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="newItem"></param>
        private static bool _collapseSingletonRecursiveHelper(ModelTreeItem item, bool collapsable, ref ModelTreeItem newItem)
        {
            // leafs are not collapsed
            if (!item.hasChildren)
            {
                // The flag is true when the starting item or any item on the single-child path
                // down to this leaf is Collapsable; the leaf then replaces that whole path.
                if (collapsable)
                {
                    newItem = item;
                    return true;
                }
                // return false if not collapsable, so that the leaf doesn't take over the parent.
                return false;
            }
            newItem = null;
            // An item with several children is never replaced. Each child that has children gets
            // its own attempt with the inherited flag and is swapped in place if it collapses, and
            // false is returned.
            if (item.children.Count > 1)
            {
                // try for all of the children.
                for (int i = 0; i < item.children.Count; ++i)
                {
                    if (item.children[i].hasChildren)
                    {
                        ModelTreeItem newChild = null;
                        if (_collapseSingletonRecursiveHelper(item.children[i], collapsable || item.Collapsable, ref newChild))
                        {
                            item.children[i] = newChild;
                        }
                    }  
                }
                return false;
            }
            // Example: a -> b -> c (leaf) with only b Collapsable. helper(a, false) reaches b with
            // false and c with true, returns c, and the caller replaces a with c. A chain that
            // reaches a multi-child item returns false, so nothing above it is replaced.
            return _collapseSingletonRecursiveHelper(item.children.First(), collapsable || item.Collapsable, ref newItem);
        }

        public static void CollapseSingeletons(IList<ModelTreeItem> items)
        {
            
            // Top-level leaves stay as they are; a top-level item with children is replaced by the
            // leaf its chain collapses to, if any.
            for (int i = 0; i < items.Count; ++i)
            {
                if(items[i].hasChildren)
                {
                    ModelTreeItem newItem = null;
                    // if we need to collapse the items in question, ie it goes a -> b -> c and b and c are collapsable, we collapse,
                    // and we set the new item, new item has no reference to anything it used to reference.
                    if (_collapseSingletonRecursiveHelper(items[i], items[i].Collapsable, ref newItem)) 
                    {
                        items[i] = newItem;
                    }
                }
            }
        }
    }

    public class ImageSourceModelTreeItem : ModelTreeItem
    {

        protected System.Windows.Media.ImageSource _ImageSource;

        /// <summary>
        /// The empty icon path makes Icon return the placeholder and hasIcon false; the picture
        /// comes from ImageSrc instead, and the selection check is hidden.
        /// </summary>
        public ImageSourceModelTreeItem(string Name_, System.Windows.Media.ImageSource imgSource_) :
            base(Name_, "", false, true)
        {
            _ImageSource = imgSource_;
        }

        public System.Windows.Media.ImageSource ImageSrc
        {
            get { return _ImageSource; }
            // Unlike the other setters, this raises PropertyChanged on every assignment, even for
            // the same image.
            set { _ImageSource = value; RaisePropertyChanged(nameof(ImageSrc)); }
        }       
    }

    public class GroupedModelTreeItem : ImageSourceModelTreeItem
    {
        public GroupedModelTreeItem(string Name_, System.Windows.Media.ImageSource imgSource_)
            :base(Name_, imgSource_)
        {
   
        }
    }

    public class PropertyModelTreeItem : ImageSourceModelTreeItem
    {
       
        /// <summary>
        /// Same size as the literal passed to the base constructor, so rebuilt squares match the
        /// first one.
        /// </summary>
        private readonly int _image_size = 16;

        public PropertyModelTreeItem(PropertyData prop_, string Name_) :
            base(Name_, ColorSquareHelper.GetColorSquareImageSource(prop_, 16))
        {
            
            Prop = prop_;
            // This handler is removed only in DisconnectListeners, which
            // findAndRemoveItemRecursively calls on each item it removes.
            Prop.PropertyChanged += Prop_PropertyChanged;
        }
        

        public PropertyData Prop { get; set; }


        public override System.Type GetItemType()
        {
            return Prop?.GetType();
        }

        public override IRFCProperty GetLORRAVIAProperty()
        {
            IRFCProperty ret = Prop as IRFCProperty;
            if(ret != null)
            {
                return ret;
            }
            return base.GetLORRAVIAProperty();
        }

        /// <summary>
        /// Unhooks its own handler, then repeats the base recursion instead of calling base.
        /// </summary>
        public override void DisconnectListeners()
        {
            if (Prop != null)
            {
                Prop.PropertyChanged -= Prop_PropertyChanged;
            }
            foreach (ModelTreeItem child in children)
            {
                child.DisconnectListeners();
            }
        }

        private void Prop_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                Name = Prop.Name;
                // Name is a plain auto-property, so its change is raised here by hand.
                RaisePropertyChanged(nameof(Name));
            }

            if (e.PropertyName == "Colour" || e.PropertyName == "HatchLineColour" || e.PropertyName == "HatchStyle")
            {
                // Any change to the fill, the hatch line colour or the hatch style regenerates the
                // colour square.
                ImageSrc = ColorSquareHelper.GetColorSquareImageSource(Prop, _image_size);
            }
        }

        /// <summary>
        /// Looks in the dictionary parameter to see if any of the items within it match the parameter.
        /// If so, remove the item.
        /// </summary>
        /// <param name="obj_to_match"></param>
        public override bool findAndRemoveItemRecursively(object obj_to_match)
        {
            // Only this exact PropertyData instance counts as a match, and true tells the parent
            // to remove this item; otherwise the children are searched.
            if(ReferenceEquals(Prop, obj_to_match))
            {
                return true;
            }
            return base.findAndRemoveItemRecursively(obj_to_match);
        }

        public override bool Contains(object obj)
        {
            // Matching is by identity, as in removal; otherwise the descendants are searched.
            if(obj is PropertyData tmp && ReferenceEquals(tmp, Prop))
            {
                return true;
            }
            return base.Contains(obj);
        }
    }
}
