/*
 * Applies a water load property to its geometry. Each perform clears earlier children and creates
 * one WP_LoadNode per applied geometry entry, named after the property. It then has the graph
 * recompute its scale factors.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class WP_LoadOperationNode : PropertyApplicatorNode
    {
        public WP_LoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
                : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "WP_LoadOperationNode";
        }


        public override bool perform()
        {
            clearChildren();

            PropertyData appl_prop = AppliedProperty;

            foreach (var applied_geometry in AppliedGeometry)
            {
                string WP_load_uid = System.Guid.NewGuid().ToString();
                string pt_load_name = AppliedProperty.Name;
                // The name is registered against the new GUID and made unique, so several loads
                // from one property get distinct names.
                string unique_pt_name = GeomGraph.NodeNames.AddOrMakeUniqueName(WP_load_uid, pt_load_name);
                var WP_load_node = new WP_LoadNode(WP_load_uid, unique_pt_name, this, applied_geometry, appl_prop, true);
                addChild(WP_load_node);
            }

            GeomGraph.computeScaleFactors(true);
            return true;
        }
    }
}
