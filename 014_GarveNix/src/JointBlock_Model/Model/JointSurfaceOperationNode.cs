using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Makes joint surfaces from the selected geometry: a copy of each surface that can become a
    /// mesh, as a child of this node, with the chosen joint property.
    /// </summary>
    public class JointSurfaceOperationNode : OperationNode
    {
        public const string NodeFileLabel = "JointSurfaceOperationNode";

        public JointSurfaceOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, JointData jointProperty, CAD3DGraph graph) : base(uid, name, graph)
        {
            FileLabel = NodeFileLabel;
            Geoms = gns;
            JointProperty = jointProperty;
        }

        public IReadOnlyCollection<GeometryNode> Geoms { get; private set; }

        public JointData JointProperty { get; private set; }

        /// <summary>
        /// False when there is nothing to copy or no geometry could become a mesh.
        /// </summary>
        public override bool perform()
        {
            if (Geoms == null || Geoms.Count == 0)
                return false;

            clearChildren();
            foreach (GeometryNode gn in Geoms)
            {
                Mesh surface = gn == null ? null : Geometer.ConvertToMesh(gn.CleanEntity);
                if (surface == null)
                    continue;

                string id = System.Guid.NewGuid().ToString();
                string name = string.IsNullOrEmpty(gn.Name) ? GeomGraph.NodeNames.AddOrMakeUniqueName(id, "Joint Surface") : gn.Name;
                var joint = new JointSurfaceGeometryNode(id, name, surface, JointProperty, GeomGraph);

                gn.attachOperation(this);
                joint.addParent(this);
                addChild(joint);
                addParent(gn);
            }
            return Parents.Count > 0 && Children.Count > 0;
        }
    }
}
