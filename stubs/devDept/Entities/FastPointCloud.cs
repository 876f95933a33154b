// Stand-in for devDept.Eyeshot.Entities.FastPointCloud (outside library not served by any registry): a point cloud
// kept as a flat array of x, y, z coordinates (and, for a multicolour cloud, an array of r, g, b bytes).
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class FastPointCloud : Entity
    {
        public FastPointCloud(float[] pointArray) : base(entityNatureType.Linear)
        {
            PointArray = pointArray;
            UpdateBoundingBox(null);
        }

        public FastPointCloud(float[] pointArray, byte[] colorArray) : this(pointArray)
        {
            ColorArray = colorArray;
            Nature = colorArray == null ? PointCloud.natureType.Plain : PointCloud.natureType.Multicolor;
        }

        /// <summary>Copy constructor: the arrays are copied.</summary>
        public FastPointCloud(FastPointCloud another) : base(another)
        {
            PointArray = (float[])another.PointArray?.Clone();
            ColorArray = (byte[])another.ColorArray?.Clone();
            Nature = another.Nature;
        }

        /// <summary>x, y, z of each point in turn.</summary>
        public float[] PointArray { get; set; }

        /// <summary>The points' colours (r, g, b of each point in turn).</summary>
        public byte[] ColorArray { get; set; }

        public PointCloud.natureType Nature { get; set; }

        /// <summary>How many points a zoom-fit skips between the ones it looks at (0 looks at all); kept for the viewport.</summary>
        public int ZoomFitSpeed { get; set; }

        /// <summary>The points, made from (and written back to) the coordinate array.</summary>
        public override Point3D[] Vertices
        {
            get
            {
                if (PointArray == null)
                    return null;
                var points = new Point3D[PointArray.Length / 3];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new Point3D(PointArray[3 * i], PointArray[3 * i + 1], PointArray[3 * i + 2]);
                return points;
            }
            set
            {
                if (value == null)
                {
                    PointArray = null;
                    return;
                }
                var array = new float[value.Length * 3];
                for (int i = 0; i < value.Length; i++)
                {
                    array[3 * i] = (float)value[i].X;
                    array[3 * i + 1] = (float)value[i].Y;
                    array[3 * i + 2] = (float)value[i].Z;
                }
                PointArray = array;
            }
        }

        public override void TransformBy(Transformation xform)
        {
            Point3D[] points = Vertices;
            if (points != null)
            {
                foreach (Point3D p in points)
                    p.TransformBy(xform);
                Vertices = points;
            }
            if (BoxMin != null && BoxMax != null)
                UpdateBoundingBox(null);
        }

        public override object Clone() => new FastPointCloud(this);
    }
}
