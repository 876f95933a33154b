using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using devDept.Geometry;

using EntityOperators.Map;
using EntityOperators;

namespace Examine3
{
    public class GroundSurfaceOperationNode : OperationNode
    {
        public const string NodeFileLabel = "GroundSurfaceOperationNode";

        public string FailureReason { get; protected set; } = "";

        public GroundSurfaceOperationNode(GeometryNode surface, CAD3DGraph graph)
            : this(System.Guid.NewGuid().ToString(), "<ground surface>", graph)
        {
            addParent(surface);
        }

        public GroundSurfaceOperationNode(string guid, string name, CAD3DGraph graph) : base(guid, name, graph) 
        { FileLabel = NodeFileLabel; }


        /// <summary>
        /// Performs the operation and records the failure reason if it fails
        /// </summary>
        /// <returns>success of operation</returns>
        public override bool perform()
        {
            // Children are cleared before validation, so a failed run leaves no stale
            // ground-surface child.
            clearChildren();
            if (Parents.Any())
            {
                // 1. Get parent geometry
                GeometryNode parentNode = Parents.First() as GeometryNode;
                if (parentNode != null)
                {
                    // 2. Clone the clean entity
                    Entity clonedEnt = parentNode.CleanEntity.Clone() as Entity;

                    // 3. Check that the parent is correctly oriented
                    Mesh meshEnt;
                    string failureReason;
                    if (!validateAndCleanSurface(clonedEnt, out meshEnt, out failureReason))
                    {
                        FailureReason = failureReason;
                        return false;
                    }

                    // 4. Create geometry node as child of this operation
                    GroundSurfaceNode childNode = new GroundSurfaceNode(meshEnt, null, this, GeomGraph, false);
                    addChild(childNode);
                    return true;
                }
            }
            // When there is no parent, or the first parent is not a GeometryNode, perform fails
            // and FailureReason keeps its earlier value.
            return false;
        }

        /// <summary>
        /// Returns a boolean indicating whether this surface is considered a valid ground surface.
        /// Performs a basic clean up to the mesh and ensures that it is a manifold and simply connected
        /// </summary>
        /// <param name="ent"></param>
        /// <returns></returns>
        protected bool validateAndCleanSurface(Entity ent, 
            out Mesh validated, out string failureReason)
        {
            failureReason = "";
            validated = null;

            #region Conversion to mesh
            Mesh mesh = Geometer.ConvertToMesh(ent, null, false, true);
            if(mesh == null)
            {
                // A failed conversion returns false with an empty failureReason.
                return false;
            }

            if(!Geometer.IsOpenSurface(mesh))
            {
                failureReason = "selected surface is not an open surface";
                return false;
            }

            #endregion

            #region Basic clean up
            // 2020-03-13: replaced by CM2Util.Repair.BasicCleanUp(
            List<IndexTriangle> res_tris;
            List<Point3D> res_pts;
            KeyedHashset<int, int> map_from_clean_to_dirty;

            if (!CM2Util.Repair.BasicCleanUp(mesh.Triangles, out res_tris,
                mesh.Vertices, out res_pts, null, out map_from_clean_to_dirty ))
            {
                failureReason = "the basic clean up to the surface failed";
                return false;
            }
            #endregion

            #region Contour check
            //We now expect a single contour. Multiple contours imply the surface contains
            //one or more disconnected patches or holes in the mesh, both of which violate
            //our expectations.
            var contours = MeshUtility.Edge.FindContours(res_tris, false);
            // A closed surface yields zero contours, and a patch with holes or several patches
            // yields more than one. Exactly one boundary loop is required.
            if (contours == null || contours.Count != 1)
            {
                failureReason = "the surface either contains multiple disconnected patches or has holes or non-manifold connections";
                return false;
            }
            #endregion

            #region Orient triangles

            //Find a triangle with a normal most aligned with the Z axis.
            int n_tri_index = -1;
            // Starting at 0 means the first triangle with a nonzero Z component is picked. A
            // triangle lying in a vertical plane (normal dot Z is 0) can never be chosen.
            double n_align_with_z = 0.0;
            for (int i = 0; i < res_tris.Count; i++)
            {
                var t = res_tris[i];
                Vector3D n = new Vector3D(res_pts[t.V1], res_pts[t.V2], res_pts[t.V3]);
                //Ignore zero triangles.
                if (n.IsZero)
                {
                    continue;
                }

                n.Normalize();
                double n_w = Vector3D.Dot(n, Vector3D.AxisZ);
                // The magnitude of alignment is compared, so a downward normal counts as strongly
                // as an upward one. The sign is handled after the loop.
                if (Math.Abs(n_align_with_z) < Math.Abs(n_w))
                {
                    n_tri_index = i;
                    n_align_with_z = n_w;
                }
            }
            if (n_tri_index == -1)
            {
                failureReason = "a triangle could not be found with near vertical normal either because the surface is entirely degenerate or strictly vertical";
                return false;
            }

            //Flip n if pointing downwards.
            if (n_align_with_z < 0.0)
            {
                // The seed triangle is flipped so its normal points up (+Z). OrientTriangles then
                // spreads that direction to the whole mesh.
                MeshUtility.FlipNormal(res_tris[n_tri_index]);
            }

            //Orient the rest of the triangles consistently with the seed triangle.
            MeshUtility.OrientTriangles(res_tris, n_tri_index);

            // validated is assigned before the flip check, so a caller may receive a mesh even
            // when the method returns false.
            validated = new Mesh(res_pts, res_tris);
            if (MeshUtility.AnyFlip(res_tris))
            {
                failureReason = "the surface has inconsistent normals";
                return false;
            }
            #endregion

            return true;
        } 
    }
}
