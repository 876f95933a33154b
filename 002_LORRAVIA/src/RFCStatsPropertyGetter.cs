/*
 * Collects the statistical settings of a property object as a list of StatsDistribution. The entry
 * point builds the object's RFCPropertyTree and moves the cursor to the root. The walker then
 * moves over the tree with the tree's own cursor, recursing into branches. Leaf ID nodes name
 * properties of the current backing object. Properties marked StatisticalProperty and typed double
 * or StatsDistribution become entries, with range and unit taken from their attributes and stored
 * settings copied from the backing object's stats map.
 */
using System;
using System.Collections.Generic;

using System.Reflection;

//Wrapper for getting statistical property values
namespace LORRAVIA
{
    public static class RFCStatsPropertyGetter
    {

        public static List<StatsDistribution> GetAllStatsProperties(IRFCProperty Property, IStagedProject project)
        {
            if (Property != null)
            {
               
                var tree = Property.buildTree(project);
                // Sets the filter to NONE, replacing whatever filter buildTree left on the tree.
                tree.SetFilter(eRFCPropertyTreeFilters.NONE);
                // Traversal is relative to the current node, so the walk must start at the root.
                tree.SetRootNodeAsCurrent();
                return GetAllStatsFromSubTree(Property, tree, project);
            }
            else
            {
                // A null property gives null, not an empty list.
                return null;
            }
        }

        private static List<StatsDistribution> GetAllStatsFromSubTree(IRFCProperty backingClass, RFCPropertyTree propertyTree, IStagedProject project)
        {
            List<StatsDistribution> return_list = new List<StatsDistribution>();
            Type bc_typ = backingClass.GetType();
            // The first step descends to the first child, and later steps move across siblings.
            // When the siblings run out, GetNextSiblingNode moves the cursor up to the parent and
            // returns null, which ends this level. A recursive call therefore leaves the cursor on
            // the branch node, so the caller continues with that branch's next sibling.
            for (var node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    if (node is RFCPropertyNode)
                    {
                        var type_node = (RFCPropertyNode)node;
                        // The recursive call uses the same tree cursor, starting from this branch.
                        // It walks the branch's children with the branch's own property object as
                        // the backing class.
                        return_list.AddRange(GetAllStatsFromSubTree(type_node.nodeValue, propertyTree, project));
                    }
                    else if (node is RFCIDNode)
                    {
                        //This is a ui grouping variable
                        return_list.AddRange(GetAllStatsFromSubTree(backingClass, propertyTree, project));
                    }
                }
                else
                {
                    if (node is RFCIDNode)
                    {
                        //This is ui grouping variable
                        var id_node = node as RFCIDNode;
                        // The node's string is used as a property name on the backing type. Names
                        // that match no property give null and are skipped.
                        PropertyInfo prop = bc_typ.GetProperty(id_node.nodeValue);
                        if (prop != null && prop.GetCustomAttribute<StatisticalProperty>() != null)
                        {
                            var disp_attrib = prop.GetCustomAttribute<DisplayPropertyAttribute>();

                            bool not_container_class = prop.PropertyType == typeof(Double);
                            bool container_class = prop.PropertyType == typeof(StatsDistribution);
                            if (container_class || not_container_class)
                            {
                                // A StatsDistribution value is copied through the copy
                                // constructor. A double starts a fresh distribution, with the
                                // value stored as its mean just below.
                                var distr_class = container_class ? new StatsDistribution((StatsDistribution)prop.GetValue(backingClass)) : new StatsDistribution();
                                distr_class.prop_name = prop.Name;
                                if (not_container_class)
                                    distr_class.mean = (double)prop.GetValue(backingClass);
                                distr_class.unitType = prop.GetCustomAttribute<DisplayPropertyAttribute>().unitType;
                                // Parses the range string of the display attribute to get the
                                // minimum and maximum allowed values.
                                LORRAVIADoubleValidation prop_val = new LORRAVIADoubleValidation(disp_attrib.rangeString, prop);
                                distr_class.rangeMin = prop_val.getMinValue();
                                distr_class.rangeMax = prop_val.getMaxValue();

                                // If the backing object keeps a stats map, the stored entry for
                                // this property name overrides the distribution type, relative
                                // bounds, standard deviation and in-use flag.
                                var bstats = backingClass as IRFCStatsProperty;
                                if (bstats != null)
                                {
                                    distr_class.backing_class = bstats;
                                    var stat_dict = bstats.GetStatsMap();
                                    if (stat_dict != null)
                                    {
                                        if (stat_dict.ContainsKey(prop.Name))
                                        {
                                            var temp_dist_class = stat_dict[prop.Name];
                                            distr_class.dist = temp_dist_class.dist;
                                            distr_class.set_relative_max(temp_dist_class.get_relative_max());
                                            distr_class.set_relative_min(temp_dist_class.get_relative_min());
                                            distr_class.stdv = temp_dist_class.stdv;
                                            distr_class.isInUse = temp_dist_class.isInUse;
                                        }
                                    }
                                }

                                return_list.Add(distr_class);
                            }
                        }
                    }
                }
            }
            return return_list;
        }

    }
}
