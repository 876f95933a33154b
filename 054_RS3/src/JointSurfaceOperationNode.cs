/*
 * Operation node that builds one joint surface geometry node for each input geometry that converts
 * to a mesh. Each created node inherits the operation's interface property and its install and
 * removal stages. The new node becomes a child of the operation, and its source geometry becomes a
 * parent.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

using System;
using System.Collections.Generic;

namespace RS3
{
    public class JointSurfaceOperationNode : PersistentJointSurfaceOperationNode
    {
        public JointSurfaceOperationNode(string uid, string name, IReadOnlyCollection<GeometryNode> gns, InterfaceData interfaceProperty, Stage instage, Stage rmvstage, CAD3DGraph graph)
            : base(uid, name, gns, interfaceProperty, instage, rmvstage, graph)
        {
            NodeType = NodeType + "JointSurfaceOperationNode";
            FileLabel = "JointSurfaceOperationNode";
        }

        public override bool perform()
        {
            // With no input geometries nothing is rebuilt and existing children stay.
            if (Geoms == null || Geoms.Count == 0)
            {
                return false;
            }

            this.clearChildren();
            // The count passed is twice the number of inputs; when the graph reports a long
            // operation, begin and end calls bracket the loop.
            bool expectLongOp = GeomGraph.getShouldBeginLongNodeListOperation(Geoms.Count * 2);
            if (expectLongOp)
            {
                GeomGraph.beginLongNodeListOperation();
            }

            foreach (GeometryNode parentGeom in Geoms)
            {
                if (parentGeom is not null)
                {
                    Mesh entity;
                    entity = Geometer.ConvertToMesh(parentGeom.CleanEntity);

                    if (entity is not null)
                    {
                        string uid = Guid.NewGuid().ToString();
                        // A source without a name gets one from the graph's name registry, based
                        // on Joint Surface and registered under the new UID.
                        string name = string.IsNullOrEmpty(parentGeom?.Name)
                            ? GeomGraph.NodeNames.AddOrMakeUniqueName(uid, "Joint Surface")
                            : parentGeom.Name;

                        var newNode = new JointSurfaceGeometryNode( 
                            uid: uid,
                            name: name,
                            role: CAD3DGraph.JOINTSURFACE_ROLE,
                            orig: null,
                            surface: entity,
                            interfaceProperty: InterfaceProperty,
                            instage: InStage,
                            rmvstage: RmvStage,
                            graph: GeomGraph,
                            initializeLater: false,
                            udes: null);

                        parentGeom.attachOperation(this);
                        
                        newNode.addParent(this);

                        this.addChild(newNode);
                        // Only sources that converted to a mesh become parents of this operation.
                        this.addParent(parentGeom);
                    }
                }
            }
            if (expectLongOp)
            {
                GeomGraph.endLongNodeListOperation();
            }

            // True only when at least one source produced a joint surface node.
            return Parents.Count > 0 && Children.Count > 0;
        }
    }
}
