/*
 * Turns a borehole container into stratum surface nodes. perform builds a SurfaceInterpolation
 * from the container and wraps each surface it yields in a BoreholeSurfaceNode child. The geometry
 * nodes given to the constructor become parents of this node. The container is shared state:
 * perform resets its top_surface and then sets it again, so anything reading that field sees the
 * result of the latest run.
 */
using EntityOperators;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class BoreholeApplicationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {        
        public BoreholeApplicationNode(string uid, string name, IList<GeometryNode> geometryNodes, BoreholeContainer boreholeContainer)
            : base(uid, name, boreholeContainer.Graph)
        {
            // NodeType is appended to, not replaced, so the base type name stays as a prefix.
            this.NodeType += "BoreholeApplication";
            foreach (GeometryNode geomNode in geometryNodes)
            {
                addParent(geomNode);
            }
            this.BoreholeContainer = boreholeContainer;
            FileLabel = "BoreholeApplicationNode";
        }
        public BoreholeContainer BoreholeContainer { get; private set; }        

        public override bool perform()
        {
            bool ret_val = false;

            clearChildren(); //clear children in case this is a new calculation seed    
            // Reset before interpolating, so a run that yields no surfaces or skips top generation
            // leaves no stale top surface behind.
            this.BoreholeContainer.top_surface = null;

            var interpolation = new SurfaceInterpolation(this.BoreholeContainer);

            if (interpolation.Surfaces != null)
            {
                foreach (var surface_and_name in interpolation.Surfaces)
                {
                    string uid = Guid.NewGuid().ToString();
                    string name = surface_and_name.Item2;
                    // The name is registered under the new uid, and a clash gets a unique variant,
                    // so two strata with the same name both survive.
                    string actual_name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, name);
                    // Item3 and Item4 of each tuple become the positive and negative materials
                    // that a splitter later gives to the pieces on either side.
                    GeometryNode node = new BoreholeSurfaceNode(uid, actual_name, null, surface_and_name.Item1, this, surface_and_name.Item3, surface_and_name.Item4, GeomGraph, false);
                    node.Role = CAD3DGraph.BOREHOLE_SURFACE_ROLE;
                    addChild(node);
                    if (this.BoreholeContainer.BoreholeSettings.generate_top)
                    {
                        // Only the first surface in interpolation order becomes the top surface.
                        if (this.BoreholeContainer.top_surface == null)
                        {
                            this.BoreholeContainer.top_surface = node;
                        }
                    }
                }
                // An empty surface list still counts as success and leaves no children; only a
                // null list gives false, after the children are already cleared.
                ret_val = true;
            }    

            return ret_val;
        }
    }
}
