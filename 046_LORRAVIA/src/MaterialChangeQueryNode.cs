/*
 * Abstract base for queries that pick surfaces where the material changes. Subclasses only supply
 * includeInterface, which gets the presence flag and material of both sides of an interface.
 * Construction always passes result material 0 and no sub-entities to the surface query base.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public abstract class MaterialChangeQueryNode : SurfaceQueryNode
    {
        public abstract bool includeInterface(bool mat0Present, PropertyData mat0, bool mat1Present, PropertyData mat1);

        public MaterialChangeQueryNode(string uid, string name, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, (List<LabelModel>)null, graph, initializeLater)
        { }

        public MaterialChangeQueryNode(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, new List<LabelModel>() { label }, graph, initializeLater)
        { }

        public MaterialChangeQueryNode(string uid, string name, List<LabelModel> labels, CAD3DGraph graph, bool initializeLater) :
            base(uid, name, labels, graph, 0, false, initializeLater)
        { }

        /// <summary>
        /// Intersection does not cut the mesh here. When an FE mesh exists, the visible mesh entity
        /// is emptied and regenerated, and listeners are told the geometry changed. Without a mesh,
        /// nothing happens and no event is raised.
        /// </summary>
        public override void IntersectWithMesh()
        {
            if (FEMesh != null)
            {
                MeshEntity.Vertices = (new Point3D[0]);
                MeshEntity.Triangles = (new IndexTriangle[0]);
                MeshEntity.Regen(0);

                if (GeometryUpdated != null)
                    GeometryUpdated(this, null);
            }
        }
    }
}
