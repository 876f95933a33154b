/*
 * Builds the project's list of ponded load conditions once, at construction. The list starts with
 * one default condition. It then walks the geometry nodes that count as load-applicable water
 * leaves and adds one derived condition for each distinct pair of owning operation (or the node
 * itself) and first staged property. Nodes with no staged property add nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA
{
    public class PondedLoadingModel
    {
        CAD3DProject _project;
        public PondedLoadingModel(CAD3DProject proj)
        {
            _project = proj;
            InitPondedLoading();
        }

        void InitPondedLoading()
        {
            // Because the default entry is added first, the collection is never empty, even when
            // no node qualifies.
            PondedLoadConditions = new ObservableCollection<PondedLoadCondition>() { new PondedLoadCondition()};
            List<GeometryNode> water_leaves = getLoadApplicableWaterLeaves().ToList();

            // Initialize a list of pre-existing ponded loads from loading conditions, geometry nodes, and properties
            var existingPondedLoadConditions = new HashSet<Tuple<string, PropertyData>>();
            foreach (var node in water_leaves)
            {
                PondedLoadCondition.Type loadType = PondedLoadCondition.Type.Derived;
                PropertyData property = null;
                if (node.AppliedProperties.OrderedStageValues().Any())
                {
                    property = node.AppliedProperties.OrderedStageValues().FirstOrDefault().Value;
                }

                // The key uses the parent operation's UID when there is one, so leaves from the
                // same operation with the same property become a single condition. That condition
                // still records the first such leaf's own name and UID.
                string uid = "";
                if (node.ParentOperation != null)
                {
                    uid = node.ParentOperation.UID;
                }
                else
                {
                    uid = node.UID;
                }
                Tuple<string, PropertyData> tuple = new Tuple<string, PropertyData>(uid, property);

                if (property != null && !existingPondedLoadConditions.Contains(tuple))
                {
                    existingPondedLoadConditions.Add(tuple);

                    PondedLoadConditions.Add(
                        new PondedLoadCondition(
                            loadType,
                            node.Name,
                            node.UID,
                            property.Colour
                        )
                    );
                }
            }
        }

        public IEnumerable<GeometryNode> getLoadApplicableWaterLeaves()
        {
            // Because && binds tighter than ||, a node qualifies in one of two ways. It can be a
            // GWBC-role node whose parent is a property applicator with a load-applicable GWBC
            // property. Or it can be any water-surface-role node, whatever its parent.
            return _project.GeomGraph.GeometryNodeEnumerator.Where(
                n =>
                        n.Role == CAD3DGraph.GWBC_ROLE
                        && n.ParentOperation is PropertyApplicatorNode
                        && ((n.ParentOperation as PropertyApplicatorNode).AppliedProperty as GWBCData).is_load_applicable
                    || n.Role == CAD3DGraph.WATERSURFACE_ROLE
            );
        }

        public ObservableCollection<PondedLoadCondition> PondedLoadConditions { get; set; }
    }
}
