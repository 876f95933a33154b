using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using devDept.Graphics;
using devDept.Serialization;

namespace LORRAVIA.Bolts
{
    /// <summary>
    /// Due to the framework model of mutable Entities, this class is a little tricky to handle.
    ///
    /// * Do NOT mutate the original Entity that you pass to the system. This could lead to undefined behavior.
    /// * Do NOT try and display the same Entity in different views at the same time.
    /// * You should ensure that if you want updates to display, you must call SetupBoltHeadVertices() after Vertices has
    ///   been updated.
    /// </summary>
    public class StaticBoltsCollectionEntity : Entity
    {
        public const int LINE_VERTEX_NUM = 2;
        private const float BOLT_HEAD_POINT_SIZE = 10f;
        private Point3D[] _boltHeadsVertices;
        private float _boltHeadPointSize = BOLT_HEAD_POINT_SIZE;

        public StaticBoltsCollectionEntity(Point3D[] vertices) : base(entityNatureType.Linear)
        {
            if (vertices == null)
            {
                throw new ArgumentNullException(nameof(vertices));
            }
            // Vertices are stored as start and end pairs, one pair per bolt, so the count has to
            // be even.
            if (vertices.Length % 2 != 0)
            {
                throw new ArgumentException("The size of vertices cannot be odd number.", nameof(vertices));
            }

            // The array is copied, so later changes to the caller's array do not reach this
            // entity.
            Vertices = new Point3D[vertices.Length];
            vertices.CopyTo(Vertices, 0);
        }

        public StaticBoltsCollectionEntity(Point3D[] vertices, Point3D[] boltHeads, float boltHeadSize) : this(vertices)
        {
            // The boltHeads argument is not stored. The heads are rebuilt from the vertices on the
            // next draw.
            _boltHeadPointSize = boltHeadSize;
        }

        public float BoltHeadPointSize
        {
            set => _boltHeadPointSize = value;
        }

        protected override void Draw(DrawParams data)
        {
            OpenGL.gl.LineWidth(LineWeight);
            data.RenderContext.DrawLines(Vertices);

            // Heads are built lazily here, so an entity that was cloned or never set up still
            // draws its points.
            if (_boltHeadsVertices == null)
            {
                // force setup if not yet done
                SetupBoltHeadVertices();
            }

            OpenGL.gl.PointSize(_boltHeadPointSize);
            data.RenderContext.DrawPoints(_boltHeadsVertices);
        }

        public override object Clone()
        {
            return new StaticBoltsCollectionEntity(Vertices, _boltHeadsVertices, _boltHeadPointSize);
        }

        public override EntitySurrogate ConvertToSurrogate()
        {
            return new EntitySurrogate(this);
        }

        public override Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers)
        {
            // The box is computed on demand so that callers never receive null bounds.
            if (BoxMin == null || BoxMax == null)
                base.UpdateBoundingBox(null);
            Point3D[] ret = new Point3D[2] { BoxMin, BoxMax };
            return ret;
        }

        protected override bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax)
        {
            devDept.Geometry.Utility.ComputeBoundingBox(data.Transformation, Vertices, out boxMin, out boxMax);
            return true;
        }


        public void SetupBoltHeadVertices()
        {
            // There is one head per bolt, taken from the start vertex of each pair. For example, 6
            // vertices give 3 heads at indices 0, 2 and 4.
            var boltHeadCount = Vertices.Length / 2;
            _boltHeadsVertices = new Point3D[boltHeadCount];
            int i = 0;
            int j = 0;
            for (int n = 0; n < boltHeadCount; n++)
            {
                _boltHeadsVertices[j] = Vertices[i];
                i += 2;
                j++;
            }
        }
    }
}
