using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    /// <summary>
    /// Reads and writes the values a property tree shows as strings, keyed by their path from the
    /// backing object ("Stats.mean" is the mean of the object in the backing object's Stats
    /// property): the defaults and preferences files are written and read back through it.
    /// </summary>
    public static class RFCPropertyGeneratorModel
    {
        /// <summary>
        /// Follows the dotted path from the backing object to the object that owns the last
        /// property, and leaves only that property's name in variableName. A segment that names no
        /// property, or whose value is not an IRFCProperty, throws.
        /// </summary>
        public static IRFCProperty ParseStringForVariable(ref string variableName, IRFCProperty backingClass)
        {
            string[] segments = variableName.Split('.');
            IRFCProperty owner = backingClass;
            for (int i = 0; i < segments.Length - 1; i++)
            {
                PropertyInfo ownerProperty = owner.GetType().GetProperty(segments[i]);
                if (ownerProperty == null)
                {
                    throw new ArgumentException($"\"{segments[i]}\" is not a property of {owner.GetType().Name}.");
                }
                owner = ownerProperty.GetValue(owner) as IRFCProperty;
                if (owner == null)
                {
                    throw new ArgumentException($"\"{segments[i]}\" holds no property object.");
                }
            }
            variableName = segments[segments.Length - 1];
            return owner;
        }

        /// <summary>
        /// Sets the property of the owner from its string form (as written by
        /// GetDataValueLookup). A read-only property is left as it is; a string that does not
        /// convert to the property's type throws.
        /// </summary>
        public static void SetValueStringForProperty(PropertyInfo property, IRFCProperty owner, string value)
        {
            if (!property.CanWrite || value == null)
            {
                return;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            property.SetValue(owner, converter.ConvertFromString(null, CultureInfo.InvariantCulture, value));
        }

        /// <summary>
        /// The values of the backing object's tree, built for the project with the filter (nodes
        /// carrying a filter bit are left out), keyed by their path. A node holding a property
        /// object contributes that object's own tree under its name; only values that convert to
        /// and from a string are taken.
        /// </summary>
        public static Dictionary<string, object> GetDataValueLookup(IRFCProperty backingClass, IStagedProject proj, eRFCPropertyTreeFilters filter)
        {
            var lookup = new Dictionary<string, object>();
            AddTreeValues(lookup, "", backingClass, proj, filter, new HashSet<IRFCProperty>());
            return lookup;
        }

        private static void AddTreeValues(Dictionary<string, object> lookup, string prefix, IRFCProperty owner, IStagedProject proj, eRFCPropertyTreeFilters filter, HashSet<IRFCProperty> visited)
        {
            // An object met again (a cycle, or one shown twice) adds nothing more.
            if (owner == null || !visited.Add(owner))
            {
                return;
            }
            RFCPropertyTree tree = owner.buildTree(proj);
            if (tree == null)
            {
                return;
            }
            tree.SetFilter(filter);
            tree.SetRootNodeAsCurrent();
            for (RFCTreeNode node = tree.GetNextContentNode(); node != null; node = tree.GetNextContentNode())
            {
                if (node is RFCIDNode idNode)
                {
                    IRFCProperty nodeOwner = FindOwner(tree, node, owner);
                    string path = PathOf(nodeOwner, owner, prefix);
                    if (path == null)
                    {
                        continue;
                    }
                    AddValue(lookup, path, nodeOwner, idNode.nodeValue, proj, filter, visited);
                }
                else if (node is RFCPropertyNode propertyNode && propertyNode.nodeValue != null && !ReferenceEquals(propertyNode.nodeValue, owner))
                {
                    // A sub-tree of another object: its values go under the name of the property
                    // that holds it.
                    string name = propertyNode.thisVariableName ?? NameOfValue(owner, propertyNode.nodeValue);
                    if (name != null && propertyNode.children.Count == 0)
                    {
                        AddTreeValues(lookup, prefix + name + ".", propertyNode.nodeValue, proj, filter, visited);
                    }
                }
            }
        }

        private static void AddValue(Dictionary<string, object> lookup, string prefix, IRFCProperty nodeOwner, string propertyName, IStagedProject proj, eRFCPropertyTreeFilters filter, HashSet<IRFCProperty> visited)
        {
            PropertyInfo property = nodeOwner.GetType().GetProperty(propertyName);
            if (property == null || !property.CanRead || property.GetIndexParameters().Length > 0)
            {
                return;
            }
            object value = property.GetValue(nodeOwner);
            if (value is IRFCProperty subProperty)
            {
                AddTreeValues(lookup, prefix + propertyName + ".", subProperty, proj, filter, visited);
                return;
            }
            if (value == null || !property.CanWrite)
            {
                return;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            if (converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string)))
            {
                lookup[prefix + propertyName] = converter.ConvertToString(null, CultureInfo.InvariantCulture, value);
            }
        }

        /// <summary>
        /// The object a string node names a property of: the nearest property node above it.
        /// </summary>
        private static IRFCProperty FindOwner(RFCPropertyTree tree, RFCTreeNode node, IRFCProperty root)
        {
            RFCTreeNode parent = ParentOf(tree.GetRootNode(), node);
            while (parent != null)
            {
                if (parent is RFCPropertyNode propertyNode && propertyNode.nodeValue != null)
                {
                    return propertyNode.nodeValue;
                }
                parent = ParentOf(tree.GetRootNode(), parent);
            }
            return root;
        }

        private static RFCTreeNode ParentOf(RFCTreeNode from, RFCTreeNode node)
        {
            foreach (RFCTreeNode child in from.children)
            {
                if (ReferenceEquals(child, node))
                {
                    return from;
                }
                RFCTreeNode found = ParentOf(child, node);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The path prefix of a node owner: the prefix itself for the tree's own object, else the
        /// name of the property of that object holding it; null when none does.
        /// </summary>
        private static string PathOf(IRFCProperty nodeOwner, IRFCProperty owner, string prefix)
        {
            if (ReferenceEquals(nodeOwner, owner))
            {
                return prefix;
            }
            string name = NameOfValue(owner, nodeOwner);
            return name == null ? null : prefix + name + ".";
        }

        private static string NameOfValue(IRFCProperty owner, IRFCProperty value)
        {
            return owner.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && typeof(IRFCProperty).IsAssignableFrom(p.PropertyType))
                .FirstOrDefault(p => ReferenceEquals(p.GetValue(owner), value))?.Name;
        }
    }
}
