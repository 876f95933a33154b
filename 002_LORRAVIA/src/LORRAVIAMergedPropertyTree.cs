/*
 * Combines the property trees of several objects into one tree that shows only the properties they
 * all share, and writes edited values back to every object. MergeProperties builds or receives one
 * tree per item. DetermineSharedProps then walks each tree and groups leaf properties by the
 * propertyID of their DisplayPropertyAttribute into MergeTreeHelper records that count occurrences
 * and remember each owning object and PropertyInfo. Records whose count equals the number of items
 * form the shared set, and the constructor takes the first item's tree and hides every other node
 * with FilterMergedTree. FinalizeProperties later reads values from one object and pushes them
 * through the stored PropertyInfo lists into all items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
   /// <summary>
   /// A merged tree under a placeholder root; backingClasses lists the objects the merged view
   /// stands for.
   /// </summary>
   public class LORRAVIAMergedPropertyTree : RFCPropertyTree
   {
      /// <summary>
      /// The existing tree is added under the placeholder root and then filtered against the shared
      /// records, which can hide its nodes and write null into the objects behind them.
      /// </summary>
      public LORRAVIAMergedPropertyTree(RFCPropertyTree existingTree, IRFCProperty property, IList<MergeTreeHelper> properties) : base("DummyRootNode")
      {
         SetFilter(eLORRAVIAPropertyTreeFilters.DIALOG);
         AddSubTreeToRoot(existingTree);
         FilterMergedTree(this, property, properties);
      }

      /// <summary>
      /// Appends the trees unfiltered; backingClasses is cleared first so it ends up holding
      /// exactly the given properties.
      /// </summary>
      public LORRAVIAMergedPropertyTree(IList<RFCPropertyTree> trees, IList<IRFCProperty> properties) : base("DummyRootNode")
      {
         foreach (RFCPropertyTree tree in trees)
         {
            AddSubTreeToRoot(tree);
         }
         backingClasses.Clear();
         backingClasses.AddRange(properties);
      }

      /// <summary>
      /// One shared display property, where propertyList and propertyInfoList are parallel: index j
      /// pairs an object with the PropertyInfo used to read or write it. The value field keeps the
      /// first object's value, count rises once per occurrence, and setNull is raised when a later
      /// object's value differs.
      /// </summary>
      public class MergeTreeHelper
      {
         public MergeTreeHelper(IRFCProperty _property, PropertyInfo _propertyInfo, string _propertyID, object _value)
         {
            propertyID = _propertyID;
            value = _value;
            propertyInfoList.Add(_propertyInfo);
            propertyList.Add(_property);
            count = 1;
            setNull = false;
         }
         public string propertyID { get; set; }
         public List<IRFCProperty> propertyList { get; private set; } = new List<IRFCProperty>();
         public List<PropertyInfo> propertyInfoList { get; private set; } = new List<PropertyInfo>();
         public object value { get; set; }
         public bool setNull { get; set; }
         public int count { get; set; }
      }

      public List<IRFCProperty> backingClasses { get; set; } = new List<IRFCProperty>();

      public List<MergeTreeHelper> propertyValuePairsAllItems { get; set; }

      /// <summary>
      /// Items implementing ITabbedProperty contribute only their tree for tabHeader; all other
      /// items contribute their full tree.
      /// </summary>
      public static RFCPropertyTree MergeProperties(IEnumerable<IRFCProperty> items, IStagedProject proj, string tabHeader = "")
      {
         List<RFCPropertyTree> trees = new List<RFCPropertyTree>();
         foreach (IRFCProperty prop in items)
         {
            if (prop is ITabbedProperty tabbedProp)
            {
               trees.Add(tabbedProp.GetTabPropertyTree(tabHeader, proj));
            }
            else
            {
               trees.Add(prop.buildTree(proj));
            }
         }
         return MergeProperties(items, trees, proj);
      }

      /// <summary>
      /// Items and trees are matched by index, so both sequences must be in the same order.
      /// </summary>
      public static RFCPropertyTree MergeProperties(IEnumerable<IRFCProperty> items, IEnumerable<RFCPropertyTree> trees, IStagedProject proj)
      {
         // A single tree needs no merging and is returned as it is, without a merged wrapper.
         if (trees.Count() == 1)
         {
            return trees.ElementAt(0);
         }

         List<MergeTreeHelper> newKeys = new List<MergeTreeHelper>();
         Dictionary<string, MergeTreeHelper> namePresent = new Dictionary<string, MergeTreeHelper>();
         RFCPropertyTree tree = null;
         IRFCProperty property = null;

         for (int i = 0; i < items.Count(); i++)
         {
            RFCPropertyTree curTree = trees.ElementAt(i);
            IRFCProperty curProperty = items.ElementAt(i);
            // An item with a null tree adds no occurrences, which keeps its properties from
            // reaching the full item count below.
            if (curTree != null)
            {
               // The first non-null tree and its object become the template the merged tree is
               // built from.
               if (tree == null)
               {
                  tree = curTree;
                  property = curProperty;
               }
               DetermineSharedProps(curTree, curProperty, proj, namePresent);
            }
         }

         int numNodes = items.Count();

         // Example: if two of three items expose propertyID Width, its count is 2, which is below
         // 3, so Width is left out of the merged view.
         foreach (var keyValuePair in namePresent)
         {
            if (keyValuePair.Value.count == numNodes)
            {
               newKeys.Add(keyValuePair.Value);
            }
         }

         // Zero items yields null; the earlier check only returns early for exactly one tree.
         if (numNodes == 0)
         {
            return null;
         }
         else
         {
            var output = new LORRAVIAMergedPropertyTree(tree, property, newKeys);
            output.backingClasses.AddRange(items);
            // The shared records are kept so FinalizeProperties can later write back to every
            // item.
            output.propertyValuePairsAllItems = newKeys;
            return output;
         }
      }

      public static LORRAVIAMergedPropertyTree AppendTrees(IList<RFCPropertyTree> trees, IList<IRFCProperty> items)
      {
         return new LORRAVIAMergedPropertyTree(trees, items);
      }

      /// <summary>
      /// Reads each visible value from new_property and writes it into every object recorded in
      /// items.
      /// </summary>
      public static void FinalizeProperties(RFCPropertyTree propertyTree, IList<MergeTreeHelper> items, IRFCProperty new_property)
      {
         FinalizeProperties(propertyTree, new_property, items, new_property);
      }

      private static void FinalizeProperties(RFCPropertyTree propertyTree, IRFCProperty property, IList<MergeTreeHelper> items, IRFCProperty new_property)
      {
         Type type = property.GetType();
         // Nested property nodes switch to the child object and its type, while ID-node branches
         // recurse with the same object, and all of them advance the same tree's traversal.
         for (LORRAVIATreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
         {
            if (propertyTree.IsCurrentNodeBranch())
            {
               if (node is LORRAVIAPropertyNode propNode)
               {
                  FinalizeProperties(propertyTree, propNode.nodeValue, items, new_property);
               }
               else if (node is RFCIDNode idNode)
               {
                  FinalizeProperties(propertyTree, property, items, new_property);
               }
            }
            else
            {
               if (node is RFCIDNode idNode)
               {
                  // Nodes hidden or nulled during filtering are skipped, so the items keep their
                  // own values for those properties.
                  if (idNode.filter == eLORRAVIAPropertyNodeFilters.FORCED_INVISIBLE || idNode.forceNull)
                  {
                     continue;
                  }
                  PropertyInfo propInfo = type.GetProperty(idNode.nodeValue);
                  if (propInfo != null)
                  {
                     var attributes = Attribute.GetCustomAttribute(propInfo, typeof(DisplayPropertyAttribute)) as DisplayPropertyAttribute;
                     if (attributes != null)
                     {
                        FindAndSetPropertyValue(items, attributes.propertyID, propInfo.GetValue(property));
                     }
                  }
               }
            }
         }
      }

      private static void FindAndSetPropertyValue(IList<MergeTreeHelper> items, string parameterName, object value)
      {
         for (int i = 0; i < items.Count; i++)
         {
            if (items[i].propertyID == parameterName)
            {
               for (int j = 0; j < items[i].propertyList.Count; j++)
               {
                  // Copyable values are copied into each item's existing instance rather than
                  // assigned, so items do not end up sharing one object; an item whose current
                  // value is not copyable is left unchanged.
                  if(value is ICopyableObject copyableValue)
                  {
                     if(items[i].propertyInfoList[j].GetValue(items[i].propertyList[j]) is ICopyableObject copyableItem)
                     {
                        copyableItem.CopyFrom(copyableValue);
                     }
                  }
                  else
                  {
                     // Other values are assigned directly, so a reference-type value becomes the
                     // same instance in every item.
                     items[i].propertyInfoList[j].SetValue(items[i].propertyList[j], value);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Returns true when no leaf in the subtree matched a shared propertyID, and the caller then
      /// hides that branch, so a group with nothing shared disappears entirely.
      /// </summary>
      protected static bool FilterMergedTree(RFCPropertyTree propertyTree, IRFCProperty property, IList<MergeTreeHelper> properties)
      {
         bool output = true;
         Type type = property.GetType();
         for (LORRAVIATreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
         {
            if (propertyTree.IsCurrentNodeBranch())
            {
               bool childOutput = false;
               if (node is LORRAVIAPropertyNode propNode)
               {
                  childOutput = FilterMergedTree(propertyTree, propNode.nodeValue, properties);
               }
               else if (node is RFCIDNode idNode)
               {
                  childOutput = FilterMergedTree(propertyTree, property, properties);
               }
               if (childOutput)
               {
                  node.filter = eLORRAVIAPropertyNodeFilters.FORCED_INVISIBLE;
               }
               // The parent branch stays visible if any child branch contained a shared leaf.
               output &= childOutput;
            }
            else
            {
               if (node is RFCIDNode idNode)
               {
                  PropertyInfo propInfo = type.GetProperty(idNode.nodeValue);
                  if (propInfo != null)
                  {
                     var dAttribute = Attribute.GetCustomAttribute(propInfo, typeof(DisplayPropertyAttribute)) as DisplayPropertyAttribute;
                     if (dAttribute != null)
                     {
                        // Properties that are not shared by every item are hidden.
                        if (!properties.Any(x => x.propertyID == dAttribute.propertyID))
                        {
                           node.filter = eLORRAVIAPropertyNodeFilters.FORCED_INVISIBLE;
                        }
                        else
                        {
                           // A null stored value writes null into the object behind this node and
                           // marks the node so that FinalizeProperties skips it.
                           if (properties.First(x => x.propertyID == dAttribute.propertyID).value == null)
                           {
                              propInfo.SetValue(property, null);
                              idNode.forceNull = true;
                           }
                           output = false;
                        }
                     }
                  }
               }
            }

         }
         return output;
      }

      /// <summary>
      /// Fills namePresent with one record per propertyID, either adding this object and
      /// PropertyInfo to an existing record or creating a new one.
      /// </summary>
      private static void DetermineSharedProps(RFCPropertyTree propertyTree, IRFCProperty property, IStagedProject proj, Dictionary<string, MergeTreeHelper> namePresent)
      {

         Type type = property.GetType();
         for (LORRAVIATreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
         {
            if (propertyTree.IsCurrentNodeBranch())
            {
               if (node is LORRAVIAPropertyNode propNode)
               {
                  DetermineSharedProps(propertyTree, propNode.nodeValue, proj, namePresent);
               }
               else if (node is RFCIDNode idNode)
               {
                  DetermineSharedProps(propertyTree, property, proj, namePresent);
               }
            }
            else
            {
               if (node is RFCIDNode idNode)
               {
                  PropertyInfo propInfo = type.GetProperty(idNode.nodeValue);
                  if (propInfo != null)
                  {
                     var dAttribute = Attribute.GetCustomAttribute(propInfo, typeof(DisplayPropertyAttribute)) as DisplayPropertyAttribute;
                     var statPropAttribute = Attribute.GetCustomAttribute(propInfo, typeof(StatisticalProperty)) as StatisticalProperty;
                     if (dAttribute != null)
                     {
                        object value = propInfo.GetValue(property);
                        if (namePresent.ContainsKey(dAttribute.propertyID))
                        {
                           namePresent[dAttribute.propertyID].propertyList.Add(property);
                           namePresent[dAttribute.propertyID].propertyInfoList.Add(propInfo);
                           namePresent[dAttribute.propertyID].count++;
                           // Differences are only flagged against a non-null first value. For a
                           // StatisticalProperty, a difference is flagged only when the new value
                           // is a StatsDistribution that IsEqualTo reports as unequal. Example:
                           // values 5, 5 and 7 give count 3 and setNull true.
                           if (namePresent[dAttribute.propertyID].value != null && !object.Equals(value, namePresent[dAttribute.propertyID].value))
                           {
                              if (statPropAttribute == null || (value is StatsDistribution dist && !dist.IsEqualTo(namePresent[dAttribute.propertyID].value)))
                              {
                                 namePresent[dAttribute.propertyID].setNull = true;
                              }
                           }
                        }
                        else
                        {
                           namePresent.Add(dAttribute.propertyID, new MergeTreeHelper(property, propInfo, dAttribute.propertyID, value));
                        }
                     }
                  }


               }
            }

         }
      }
   }

   /// <summary>
   /// Copies the added and removed items into new lists at construction, so later changes to the
   /// source sequences do not affect them.
   /// </summary>
   public class CondensedCollectionChangedEventArgs
   {
      public List<object> AddedItems { get; private set; }
      public List<object> RemovedItems { get; private set; }
      public CondensedCollectionChangedEventArgs(IEnumerable<object> addedItems, IEnumerable<object> removedItems)
      {
         AddedItems = new List<object>(addedItems);
         RemovedItems = new List<object>(removedItems);
      }
   }
}
