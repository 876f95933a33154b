using System.Collections.Generic;
using System.Collections.Specialized;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class EntityPieceNormalTests
    {
        /// <summary>
        /// A node holding one entity, with the face, edge and vertex lists built from it.
        /// </summary>
        private class Node : IGraphGeometryNode
        {
            public Node(Entity entity)
            {
                Entity = entity;
                Sub = new SubEntityList(this);
            }

            public Entity Entity { get; }
            public IReadOnlyList<Entity> Entities => new[] { Entity };
            public event NotifyCollectionChangedEventHandler GeometryListChangedEvent { add { } remove { } }
            public event ValueChangedEventHandler<Vector3D> OffsetChangedEvent { add { } remove { } }
            public string UID => "node";
            public string Name => "node";
            public string Role => "";
            public List<IGraphGeometryNode> GetNextParentGeometry(bool consider_internal = true) => new List<IGraphGeometryNode>();
            public List<IGraphGeometryNode> GetNextChildGeometry(bool consider_internal = true) => new List<IGraphGeometryNode>();
            public SubEntityList Sub { get; }
            public IReadOnlyList<KeyValuePair<Stage, PropertyData>> Materials => null;
            public IGraphGeometryNodeCollection getContainingCollection() => null;
        }

        /// <summary>
        /// The normal (0,0,1) of a face in the XY plane lies in a plane normal to X, so it comes
        /// back unchanged, wherever along X that plane sits.
        /// </summary>
        [Fact]
        public void GetNormal_InPlaneOffsetFromOrigin_KeepsTheInPlaneDirection()
        {
            var mesh = new Mesh(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) },
                new[] { new IndexTriangle(0, 1, 2) });
            var face = new EntityPiece(new Node(mesh), EntityLevel.FACE, 0);

            Vector3D normal = face.GetNormal(new Plane(new Point3D(5, 0, 0), Vector3D.AxisX));

            Assert.Equal(0.0, normal.X, 6);
            Assert.Equal(0.0, normal.Y, 6);
            Assert.Equal(1.0, normal.Z, 6);
        }
    }
}
