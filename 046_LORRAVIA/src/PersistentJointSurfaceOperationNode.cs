using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Create persistent joint surface geometries by copying a list of selected geometry nodes with surfaces and pasting
    /// copies as children of this operation node. 
    /// Automatically associate the new geometries with specified input joint properties. 
    /// </summary>
    public class PersistentJointSurfaceOperationNode : OperationNode
    {
        /// <summary>
        /// Only stores the inputs. The joint surfaces are created later, in perform.
        /// </summary>
        public PersistentJointSurfaceOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, InterfaceData interfaceProperty, Stage instage, Stage rmvstage, CAD3DGraph graph) : base(uid, name, graph)
        {
            NodeType = NodeType + "PersistentJointSurfaceOperationNode";
            FileLabel = "PersistentJointSurfaceOperationNode";

            // remember the parameters
            Geoms = gns;
            InterfaceProperty = interfaceProperty;
            InStage = instage;
            RmvStage = rmvstage;
        }

        /// <summary>
        /// Rebuilds one joint surface child per input geometry that can be converted to a mesh. It
        /// returns false when there are no inputs or when nothing was linked.
        /// </summary>
        public override bool perform()
        {
            // An empty or null input list produces no children, and the existing children are
            // kept.
            if (Geoms == null || Geoms.Count == 0)
            {
                return false;
            }

            // clear any existing child nodes to force a recreation
            clearChildren();

            // Each geometry adds about two node links, a parent and a child, so the batching
            // threshold is asked about twice the input count.
            var shouldBeginLongNodeListOperation = GeomGraph.getShouldBeginLongNodeListOperation(Geoms.Count * 2);
            if (shouldBeginLongNodeListOperation)
                GeomGraph.beginLongNodeListOperation();

            foreach (GeometryNode gn in Geoms)
            {
                if (gn == null)
                    continue;
                // convert the clean entity into a surface if possible
                Mesh pc = Geometer.ConvertToMesh(gn.CleanEntity);
                // Geometry that cannot become a mesh is skipped silently. It does not become a
                // parent of this node.
                if (pc == null)
                    continue;

                // set the name of the new node
                string id = System.Guid.NewGuid().ToString();
                // An unnamed input gets a unique generated "Joint Surface" name. A named input's
                // name is reused as is, even if several inputs share it.
                string name = string.IsNullOrEmpty(gn?.Name) ? GeomGraph.NodeNames.AddOrMakeUniqueName(id, "Joint Surface") : gn.Name;

                // make the joint interface geometry node
                PersistentJointSurfaceGeometryNode jsuf = new PersistentJointSurfaceGeometryNode(
                    id, 
                    name, 
                    CAD3DGraph.JOINTSURFACE_ROLE,
                    null,
                    pc, 
                    InterfaceProperty, 
                    InStage, 
                    RmvStage, 
                    GeomGraph, 
                    false);

                // establish parent/child relationship
                gn.attachOperation(this);
                // The links are made in both directions, so the graph sees this node as the child
                // of the source geometry and the parent of the new surface.
                jsuf.addParent(this);
                addChild(jsuf);                    
                addParent(gn);
            }

            // The long operation is closed only if it was opened. Any exception before this point
            // leaves it open.
            if (shouldBeginLongNodeListOperation)
                GeomGraph.endLongNodeListOperation();

            // Success requires at least one source geometry and at least one created surface.
            return Parents.Count > 0 && Children.Count > 0;
        }

        /// <summary>
        /// list of geometries to copy from
        /// </summary>
        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }

        /// <summary>
        /// input interface properties
        /// </summary>
        public InterfaceData InterfaceProperty { get; private set; }

        /// <summary>
        /// the stage at which any resulting geometries become installed in with- and without- case selection.
        /// </summary>
        public Stage InStage { get; private set; }

        /// <summary>
        /// the stage at which the resulting geometries are removed from the case problem.
        /// </summary>
        public Stage RmvStage { get; private set; }
    }
}
