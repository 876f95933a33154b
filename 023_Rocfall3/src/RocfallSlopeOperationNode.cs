/*
 * Turns a selected surface into a rockfall slope. The operation node takes a GeometryNode parent,
 * clones its clean entity and repairs the triangle winding, then adds one RocfallSlopeNode child
 * that carries the repaired mesh and the parent's material when that is MaterialData. perform
 * rebuilds this child from scratch on each run and reports success as a bool.
 */
using System;
using System.Linq;
using System.Windows;

using devDept.Eyeshot.Entities;

using LORRAVIA;

namespace Rocfall3
{
    public class RocfallSlopeOperationNode : OperationNode 
    {
        public const string NodeFileLabel = "RocfallSlopeOperationNode";
        /// <summary>
        /// Creates the node with a fresh GUID and the name "&lt;slope&gt;", then links the surface
        /// as its parent so that perform can find it.
        /// </summary>
        public RocfallSlopeOperationNode(GeometryNode surface, CAD3DGraph graph) : this(Guid.NewGuid().ToString(), "<slope>", graph) 
        { 
            addParent(surface);          
        }

        public string FailureReason { get; protected set; } = "";

        public RocfallSlopeOperationNode(string guid, string name, CAD3DGraph graph) : base(guid,name,graph)
        {
            FileLabel = NodeFileLabel;
        }

       
        /// <summary>
        /// Children are cleared first, so a failed run leaves no slope node behind; only the first
        /// parent is used, and false is returned when there is none or it is not a GeometryNode.
        /// </summary>
        public override bool perform()
        {
            this.clearChildren();
            if (Parents.Any())
            {
                var parent = Parents.First() as GeometryNode;
                if (parent != null)
                {
                    var meshEntity = CleanMeshForSlope(parent.CleanEntity.Clone() as Entity);
                    if (meshEntity == null)
                    {
                        MessageBox.Show("The selected slope geometry has triangles which could not be consistently oriented.");
                        return false;
                    }
                    var grandchild = new RocfallSlopeNode(meshEntity, null, this, GeomGraph, false);
                    // Only the first applied property is looked at, and it is applied to the new
                    // slope node for all stages only when it is MaterialData.
                    PropertyData mpd = parent.AppliedProperties.FirstOrDefault().Value;
                    if (mpd != null)
                    {
                        var matData = mpd as MaterialData;
                        if (matData != null)
                        {
                            grandchild.ApplyPropertyForAllStages(matData);
                        }
                    }

                    // The operation is attached to the parent only after the mesh has been
                    // repaired, so a failed repair leaves the parent without this operation.
                    parent.attachOperation(this);
                    addChild(grandchild);
                    return true;
                }
            }
            return false;
        }

        public Mesh CleanMeshForSlope(Entity slopeEntity)
        {
            // Returns null when the winding check cannot make the triangles consistent or yields
            // no mesh; perform treats null as a failure.
            if (!LORRAVIA.Terrain.SurfaceUtility.CheckAndRepairTriangleConsistencyByWindingNumber(slopeEntity as Mesh, out var correctMesh)) return null;
            if (correctMesh == null) return null;

            return correctMesh;
        }
    }
}
