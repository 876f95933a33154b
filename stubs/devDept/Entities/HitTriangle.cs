// Stand-in for devDept.Eyeshot.Entities.HitTriangle (outside library not served by any registry): a triangle of an
// entity met by a segment or ray: the entity, the triangle's index and the point where it is met.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class HitTriangle
    {
        public HitTriangle(Entity entity, int triangleIndex, Point3D intersectionPoint, double distance)
        {
            Entity = entity;
            TriangleIndex = triangleIndex;
            IntersectionPoint = intersectionPoint;
            Distance = distance;
        }

        public Entity Entity { get; }

        public int TriangleIndex { get; }

        /// <summary>For a Solid, the portion the triangle belongs to; 0 for a Mesh.</summary>
        public int FaceIndex { get; set; }

        public Point3D IntersectionPoint { get; }

        /// <summary>The distance from the start of the segment or ray to the intersection point.</summary>
        public double Distance { get; }
    }
}
