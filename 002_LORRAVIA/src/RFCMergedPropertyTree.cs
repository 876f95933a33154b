using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// RFCMergedPropertyTree builds a property tree that can be shown in the property editor
    ///  and allows the user to edit properties of all selected objects at once
    /// </summary>
    public class RFCMergedPropertyTree : RFCPropertyTree
    {
        /// <summary>
        /// One entry per property ID met while merging. propertyList and propertyInfoList run in
        /// parallel, so index j pairs an object with the PropertyInfo used to read or write it.
        /// count is how often the ID was met, and value is the first object's value.
        /// </summary>
        public class MergeTreeHelper
        {
            public MergeTreeHelper(IRFCProperty _property, PropertyInfo _propertyInfo, string _propertyID, object _value)
            {
                this.propertyID = _propertyID;
                this.value = _value;
                propertyInfoList.Add(_propertyInfo);
                propertyList.Add(_property);
                this.count = 1;
                setNull = false;
            }

            public List<IRFCProperty> propertyList { get; private set; } = new List<IRFCProperty>();
            public List<PropertyInfo> propertyInfoList { get; private set; } = new List<PropertyInfo>();
            public string propertyID { get; set; }
            public object value { get; set; }
            /// <summary>
            /// Set when a later object's value differs from a non-null first value.
            /// </summary>
            public bool setNull { get; set; }
            public int count { get; set; }
        }

        /// <summary>
        /// Only the IDs that every selected object shares.
        /// </summary>
        public List<MergeTreeHelper> propertyValuePairsAllItems { get; set; }

        public List<IRFCProperty> backingClasses { get; set; } = new List<IRFCProperty>();

        /// <summary>
        /// A RFCMergedPropertyTree constructor that
        ///  builds a tree of properties
        /// </summary>
        /// <param name="existingTree">An initial tree for a single object</param>
        /// <param name="property">The property managed by existingTree</param>
        /// <param name="properties">All the properties of other,existing properties</param>
        public RFCMergedPropertyTree(RFCPropertyTree existingTree, IRFCProperty property, IList<MergeTreeHelper> properties) : base("DummyRootNode")
        {
            SetFilter(eRFCPropertyTreeFilters.DIALOG);
            AddSubTreeToRoot(existingTree);
            // Filtering walks the first object's tree and may write null into that object's own
            // properties.
            FilterMergedTree(this, property, properties);
        }

        /// <summary>
        /// A RFCMergedPropertyTree constructor that
        ///  merges other RFCPropertyTrees
        /// </summary>
        /// <param name="trees">A list of one or more RFCPropertyTrees to join</param>
        public RFCMergedPropertyTree(IList<RFCPropertyTree> trees, IList<IRFCProperty> properties) : base("DummyRootNode")
        {
            // Trees are joined as they are, with no filtering and no shared-value check.
            foreach (RFCPropertyTree tree in trees)
                AddSubTreeToRoot(tree);
            // Replaces any earlier backing list with exactly the given properties.
            backingClasses.Clear();
            backingClasses.AddRange(properties);
        }

        public static RFCPropertyTree MergeProperties(IEnumerable<IRFCProperty> items, IStagedProject proj, string tabHeader = "")
        {
            List<RFCPropertyTree> trees = new List<RFCPropertyTree>();
            foreach (IRFCProperty property in items)
            {
                // Tabbed properties supply the tree for tabHeader instead of their full tree.
                if (property is ITabbedProperty tabbedProperty)
                    trees.Add(tabbedProperty.GetTabPropertyTree(tabHeader, proj));
                else
                    trees.Add(property.buildTree(proj));
            }
            return MergeProperties(items, trees, proj);
        }

        public static RFCPropertyTree MergeProperties(IEnumerable<IRFCProperty> items, IEnumerable<RFCPropertyTree> trees, IStagedProject proj)
        {
            // A single tree is returned unchanged rather than as a merged tree, so it has no
            // backingClasses or shared-value list.
            if (trees.Count() == 1)
                return trees.ElementAt(0);

            List<MergeTreeHelper> propertyValuePairsSharedItems = new List<MergeTreeHelper>();
            Dictionary<string, MergeTreeHelper> namePresent = new Dictionary<string, MergeTreeHelper>();

            RFCPropertyTree existingTree = null;
            IRFCProperty existingProperty = null;
            // items and trees are matched by position, so trees must hold at least as many entries
            // as items. ElementAt re-walks non-list sequences on every pass.
            for (int i = 0; i < items.Count(); i++)
            {
                RFCPropertyTree tree = trees.ElementAt(i);
                IRFCProperty property = items.ElementAt(i);

                // An item without a tree adds no IDs, so no ID reaches the full count unless it is
                // met more than once in another tree.
                if (tree != null)
                {
                    // set the initial tree to use for merges
                    if (existingTree == null)
                    {
                        // The first item with a tree supplies the displayed tree; the others only
                        // decide which IDs are shared.
                        existingTree = tree;
                        existingProperty = property;
                    }

                    //property gets set to NULL, if the value of the parameter is different between items
                    DetermineSharedProps(tree, property, proj, namePresent);
                }
            }

            // With no items and no trees the single-tree shortcut does not apply, so the check
            // below returns null.
            int number_of_items = items.Count();
            // Shared means met once per item: with 3 items, an ID met in only 2 trees is left out
            // and its node is hidden.
            foreach (KeyValuePair<string, MergeTreeHelper> pair in namePresent)
                if (pair.Value.count == number_of_items)
                    propertyValuePairsSharedItems.Add(pair.Value);

            // items could be an empty list (convex items usually)
            if (number_of_items == 0)
                return null;

            RFCMergedPropertyTree mergedTree = new RFCMergedPropertyTree(existingTree, existingProperty, propertyValuePairsSharedItems);
            mergedTree.backingClasses.AddRange(items);
            mergedTree.propertyValuePairsAllItems = propertyValuePairsSharedItems;

            return mergedTree;
        }

        public static RFCMergedPropertyTree AppendTrees(IList<RFCPropertyTree> trees, IList<IRFCProperty> items)
        {
            // all trees must be unique objects
            return new RFCMergedPropertyTree(trees, items);
        }

        /// <summary>
        /// Writes the edited values back to every selected object. The public form reads from
        /// new_property and walks its tree.
        /// </summary>
        public static void FinalizeProperties(RFCPropertyTree propertyTree, IList<MergeTreeHelper> items, IRFCProperty new_property)
        {
            FinalizeProperties(propertyTree, new_property, items, new_property);
        }

        private static void FinalizeProperties(RFCPropertyTree propertyTree, IRFCProperty property, IList<MergeTreeHelper> items, IRFCProperty new_property)
        {
            // Grab the type of the class we are modifying properties for
            Type aType = property.GetType();

            RFCTreeNode currNode = propertyTree.GetNextNodeInSubTree();

            while (currNode != null)
            {
                // Branches recurse. A property node switches to the object it holds, whose type
                // then resolves the child IDs.
                if (propertyTree.IsCurrentNodeBranch())
                {
                    if (currNode is RFCPropertyNode)
                        FinalizeProperties(propertyTree, (currNode as RFCPropertyNode).nodeValue, items, new_property);
                    else if (currNode is RFCIDNode)
                        FinalizeProperties(propertyTree, property, items, new_property);
                }
                else if (currNode is RFCIDNode)
                {
                    RFCIDNode idNode = currNode as RFCIDNode;
                    // Hidden nodes and nodes forced to null are not written, so a null placeholder
                    // is never copied onto the selected objects.
                    if ((idNode.filter != (byte)eRFCPropertyTreeFilters.DIALOG) && (!idNode.forceNull))
                    {
                        PropertyInfo propInfo = aType.GetProperty(idNode.nodeValue);
                        if (propInfo != null)
                        {
                            DisplayPropertyAttribute dAttribute = propInfo.GetCustomAttribute<DisplayPropertyAttribute>();
                            if (dAttribute != null)
                            {
                                FindAndSetPropertyValue(items, dAttribute.propertyID, propInfo.GetValue(property));
                            }
                        }
                    }
                }
                else
                {
                    if (currNode.children?.Count > 0)
                        // its a branch and the filter wasn't set, this is an error that needs fixing
                        Globals.RFCDebug.LogError("RFCMergedPropertyTree: Both filters not set; one must be set");
                }

                // next node (auto detects if next is a sibling or a child, and auto backtracks when we reach the end of a tree
                currNode = propertyTree.GetNextSiblingNode();
            }
        }

        /// <summary>
        /// Copyable values are copied into each object's existing instance instead of replacing the
        /// reference. An object whose current value is not copyable is left unchanged. A value of
        /// the wrong type makes SetValue throw ArgumentException.
        /// </summary>
        private static void FindAndSetPropertyValue(IList<MergeTreeHelper> items, string parameterName, object value)
        {
            for (int i = 0; i < items.Count; ++i)
                if (items[i].propertyID == parameterName)
                    for (int j = 0; j < items[i].propertyList.Count; ++j)
                        if (value is ICopyableObject src)
                        {
                            if (items[i].propertyInfoList[j].GetValue(items[i].propertyList[j]) is ICopyableObject dst)
                                dst.CopyFrom(src);
                        }
                        else
                            items[i].propertyInfoList[j].SetValue(items[i].propertyList[j], value);
        }

        // This function searches for unique instances of differences in the trees
        protected static bool FilterMergedTree(RFCPropertyTree propertyTree, IRFCProperty property, IList<MergeTreeHelper> properties)
        {
            // Starts true, so an empty subtree counts as fully hidden. The same holds for a
            // subtree whose leaves are all hidden or lack a matching attributed property.
            bool all_dialog_filtered = true;

            // Grab the type of the class we are modifying properties for
            Type aType = property.GetType();

            RFCTreeNode currNode = propertyTree.GetNextNodeInSubTree();

            while (currNode != null)
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    // we cannot remove branch nodes right away from multi-select... we need to check their children first
                    bool all_dialog_children_filtered = false;
                    if (currNode is RFCPropertyNode)
                        all_dialog_children_filtered = FilterMergedTree(propertyTree, (currNode as RFCPropertyNode).nodeValue, properties);
                    else if (currNode is RFCIDNode)
                        all_dialog_children_filtered = FilterMergedTree(propertyTree, property, properties);

                    // A branch is hidden only when all its children are; one visible leaf keeps
                    // the branch and its ancestors visible.
                    if (all_dialog_children_filtered)
                        currNode.filter = (byte)eRFCPropertyTreeFilters.DIALOG;

                    // we filter each nodes children; then we check if all are filtered at the bottom of the tree
                    // we trickle the result "up" the stack; if all children are filtered, it gets filtered, else its not
                    all_dialog_filtered &= all_dialog_children_filtered;
                }
                else if (currNode is RFCIDNode)
                {
                    // we are an end of a branch node, and must try to match the value we have to filter on
                    RFCIDNode idNode = currNode as RFCIDNode;

                    PropertyInfo propInfo = aType.GetProperty(idNode.nodeValue);
                    if (propInfo != null)
                    {
                        DisplayPropertyAttribute dAttribute = propInfo.GetCustomAttribute<DisplayPropertyAttribute>();
                        if (dAttribute != null)
                        {
                            // set to filtered (will be hidden by the property editor)
                            if (!properties.Any(x => x.propertyID == dAttribute.propertyID))
                            {
                                // IDs not met in every object are hidden.
                                currNode.filter = (byte)eRFCPropertyTreeFilters.DIALOG;
                            }
                            else  // the property was not filtered, make sure we set the value appropriately
                            {
                                // properties that don't match, should be filtered to null;
                                if (properties.First(x => x.propertyID == dAttribute.propertyID).value == null)
                                {
                                    // The null goes into the first object itself, and forceNull
                                    // stops FinalizeProperties from copying it out.
                                    propInfo.SetValue(property, null);
                                    idNode.forceNull = true;
                                }
                                // if the filter isn't set for a property, we want to make sure to clear it
                                //   we know the tree is unique by now, so we don't need to check for others
                                all_dialog_filtered = false;
                            }
                        }
                    }
                }
                else
                {
                    if (currNode.children?.Count > 0)
                        // its a branch and the filter wasn't set, this is an error that needs fixing
                        Globals.RFCDebug.LogError("RFCMergedPropertyTree: Both filters not set; one must be set");
                }

                // next node (auto detects if next is a sibling or a child, and auto backtracks when we reach the end of a tree
                currNode = propertyTree.GetNextSiblingNode();
            }

            return all_dialog_filtered;
        }


        // This function merges based upon matching parameter ids between property items
        // note: the property ids MUST BE UNIQUE per class type, we don't catch that case 
        private static void DetermineSharedProps(RFCPropertyTree propertyTree, IRFCProperty property, IStagedProject proj, Dictionary<string, MergeTreeHelper> namePresent)
        {
            // Grab the type of the class we are modifying properties for
            Type aType = property.GetType();

            RFCTreeNode currNode = propertyTree.GetNextNodeInSubTree();

            while (currNode != null)
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    if (currNode is RFCPropertyNode)
                        DetermineSharedProps(propertyTree, (currNode as RFCPropertyNode).nodeValue, proj, namePresent);
                    else if (currNode is RFCIDNode)
                        DetermineSharedProps(propertyTree, property, proj, namePresent);
                }
                else if (currNode is RFCIDNode)
                {
                    RFCIDNode idNode = currNode as RFCIDNode;
                    // IDs are resolved as property names on the current object's type. Nodes
                    // without such a property, or without DisplayPropertyAttribute, take no part
                    // in the merge.
                    PropertyInfo propInfo = aType.GetProperty(idNode.nodeValue);

                    if (propInfo != null)
                    {
                        DisplayPropertyAttribute dAttribute = propInfo.GetCustomAttribute<DisplayPropertyAttribute>();
                        StatisticalProperty statAttribute = propInfo.GetCustomAttribute<StatisticalProperty>();
                        if (dAttribute != null)
                        {
                            // object.Equals compares boxed value types by value and other objects
                            // through their own Equals.
                            object value = propInfo.GetValue(property);

                            // The first sighting of an ID creates its entry with count 1 and sets
                            // the value that later objects are compared with.
                            if (namePresent.ContainsKey(dAttribute.propertyID))
                            {
                                namePresent[dAttribute.propertyID].propertyList.Add(property);
                                namePresent[dAttribute.propertyID].propertyInfoList.Add(propInfo);
                                namePresent[dAttribute.propertyID].count++;
                                // A null first value is never marked as differing.
                                if ((namePresent[dAttribute.propertyID].value != null) && (!Equals(value, namePresent[dAttribute.propertyID].value)))
                                {
                                    if ((statAttribute != null) && (statAttribute is StatisticalProperty))
                                    {
                                        StatsDistribution stat = value as StatsDistribution;
                                        if ((stat != null) && stat.IsEqualTo(namePresent[dAttribute.propertyID].value))
                                        {
                                            currNode = propertyTree.GetNextSiblingNode();
                                            continue;
                                        }
                                    }
                                    namePresent[dAttribute.propertyID].setNull = true;
                                }
                            }
                            else
                                namePresent.Add(dAttribute.propertyID, new MergeTreeHelper(property, propInfo, dAttribute.propertyID, value));
                        }
                    }
                }
                else
                {
                    if (currNode.children?.Count > 0)
                        // its a branch and the filter wasn't set, this is an error that needs fixing
                        Globals.RFCDebug.LogError("RFCMergedPropertyTree: Both filters not set; one must be set");
                }

                // next node (auto detects if next is a sibling or a child, and auto backtracks when we reach the end of a tree
                currNode = propertyTree.GetNextSiblingNode();
            }   
        }
    }
}
