using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Serialization;
using OpenGL;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// An entity of a collection consisting of line segments e.g. from structural element geometry.
    /// Draws each segment as a line (no triangulation).
    /// </summary>
    public class LineSegmentStructuralElementCollectionEntity : Entity
    {
        /// <summary>Number of vertices per line segment (start and end).</summary>
        public const int LineVertexNum = 2;

        /// <summary>
        /// Returns a deep copy of the vertices array. Point3D is a reference type, so this allocates
        /// new Point3D instances for each element. Vertices support in-place editing without affecting the source.
        /// </summary>
        public static Point3D[] CloneVertices(Point3D[] vertices)
        {
            // Each Point3D is copied, so later edits to the result leave the source points
            // unchanged.
            if (vertices == null)
                throw new ArgumentNullException(nameof(vertices));
            var result = new Point3D[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                var src = vertices[i];
                result[i] = new Point3D(src.X, src.Y, src.Z);
            }
            return result;
        }

        /// <param name="vertices">Vertices array; length must be a multiple of LineVertexNum. The constructor clones them (Point3D is a reference type), so in-place edits do not affect the source.</param>
        public LineSegmentStructuralElementCollectionEntity(Point3D[] vertices) : base(entityNatureType.Linear)
        {
            if (vertices == null)
                throw new ArgumentNullException(nameof(vertices));
            // Each pair of vertices is one segment; an odd count would leave a dangling start
            // point, so it is rejected.
            if (vertices.Length % LineVertexNum != 0)
                throw new ArgumentException($"Vertices length must be a multiple of {nameof(LineVertexNum)} ({LineVertexNum}).", nameof(vertices));
            // Cloned so that the caller's Point3D instances cannot change the drawn segments
            // afterwards.
            Vertices = CloneVertices(vertices);
        }

        /// <summary>
        /// Draws the entity: each group of LineVertexNum vertices represents one line segment.
        /// Only lines are rendered, without triangles and normals.
        /// 
        /// The OpenGL line width is global state, so it is set here before DrawLines() is called.
        /// </summary>
        /// <param name="data">The DrawParams</param>
        protected override void Draw(DrawParams data)
        {
            // Set on every draw because the OpenGL line width is shared and any other entity may
            // have changed it.
            gl.LineWidth(LineWeight);
            data.RenderContext.DrawLines(Vertices);
        }

         /// <summary>
        /// Returns a deep copy of this entity. The clone has its own Vertices array (Point3D instances
        /// are cloned). Vertices support in-place editing without affecting the original.
        /// </summary>
        public override object Clone()
        {
            // The constructor clones the vertices, so the copy shares no Point3D with this entity.
            return new LineSegmentStructuralElementCollectionEntity(this);
        }

        private LineSegmentStructuralElementCollectionEntity(LineSegmentStructuralElementCollectionEntity another) : base(another)
        {
            Vertices = CloneVertices(another.Vertices);
        }


        /// <summary>
        /// Exports the Entity to a surrogate object that can be serialized.
        /// </summary>
        public override EntitySurrogate ConvertToSurrogate()
        {
            return new EntitySurrogate(this);
        }

        /// <summary>
        /// Estimates the bounding box, updating it first if it has not been computed.
        /// </summary>
        public override Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers)
        {
            // Computes the box on demand when it has not been set yet, so callers never receive
            // null corners.
            if (this.BoxMin == null || this.BoxMax == null)
                this.UpdateBoundingBox(null);

            return new Point3D[2]
            {
                BoxMin,
                BoxMax
            };
        }

        /// <summary>
        /// Computes the bounding box of the line segments taking into account the current transformation.
        /// </summary>
        protected override bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax)
        {

            // The transformation is applied so the box matches where the segments are actually
            // drawn.
            Utility.ComputeBoundingBox(data.Transformation, Vertices, out boxMin, out boxMax);
            return true;
        }
    }
}
