/*
 * Graph operation that holds a cleaned geometry entity made from one or more original geometry
 * nodes. The constructor makes each original a parent, and perform rebuilds the node's output as a
 * single derived child carrying the cleaned geometry.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using LORRAVIA.StageFactors;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class GeomCleanupNode : OperationNode
    {
        public GeomCleanupNode(string uid, string name, List<GeometryNode> originalNodes, Entity cleanGeom, string role, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType += "GeomCleanup";
            growParents(1);
            originals = originalNodes;
            cleanedGeometry = cleanGeom;
             
            foreach (GeometryNode originalNode in originalNodes)
                addParent(originalNode);
        }

        public List<GeometryNode> originals { get; set;}
        public Entity cleanedGeometry { get; set; }
        public override bool perform()
        {
            bool retValue = false;
            // Earlier output is cleared first, so repeated runs leave at most one child.
            clearChildren();
            if (cleanedGeometry != null)
            {
                var child = new DerivedGeometryNode(System.Guid.NewGuid().ToString(), 
                    "Clean Geometry", (Entity)null,
                    cleanedGeometry, this, GeomGraph,
                    true, false, null, null);
                child.Role = CAD3DGraph.CLEANED_GEOM_ROLE;
                // The child takes the first applied property of the first original node. With no
                // originals, or no properties, null is passed.
                child.ApplyPropertyForAllStages(originals.FirstOrDefault()?.AppliedProperties?.OrderedValues()?.FirstOrDefault());
                addChild(child);
                retValue = true;
            }
            // Returns false when there is no cleaned geometry; the node then has no children.
            return retValue;
        }
    }
}
