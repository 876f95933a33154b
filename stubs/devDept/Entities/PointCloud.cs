// Stand-in for devDept.Eyeshot.Entities.PointCloud (outside library not served by any registry): a set of points
// drawn as dots; its vertices are the points (PointRGB for coloured clouds).
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class PointCloud : Entity
    {
        /// <summary>Whether the points share the entity colour or each has its own.</summary>
        public enum natureType
        {
            Plain,
            Multicolor
        }

        /// <summary>How the points are drawn.</summary>
        public enum visualizationType
        {
            Dots,
            Squares
        }

        /// <summary>A cloud of the given number of points (null until set), drawn with the point size.</summary>
        public PointCloud(int count, float pointSize = 1, natureType nature = natureType.Plain) : base(entityNatureType.Linear)
        {
            Vertices = new Point3D[count];
            LineWeight = pointSize;
            Nature = nature;
        }

        /// <summary>A cloud of the points; an array is kept as it is, another list is copied; coloured points make a multicolour cloud.</summary>
        public PointCloud(IList<Point3D> points, float pointSize = 1) : base(entityNatureType.Linear)
        {
            Vertices = points as Point3D[] ?? points.ToArray();
            LineWeight = pointSize;
            Nature = Vertices.Length > 0 && Vertices.All(p => p is PointRGB) ? natureType.Multicolor : natureType.Plain;
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor.</summary>
        public PointCloud(PointCloud another) : base(another)
        {
            Nature = another.Nature;
            DrawingStyle = another.DrawingStyle;
        }

        public natureType Nature { get; set; }

        public visualizationType DrawingStyle { get; set; }

        /// <summary>The same points as a fast cloud (flat coordinate array, and colours for a multicolour cloud).</summary>
        public FastPointCloud ConvertToFastPointCloud()
        {
            var coordinates = new float[Vertices.Length * 3];
            for (int i = 0; i < Vertices.Length; i++)
            {
                coordinates[3 * i] = (float)Vertices[i].X;
                coordinates[3 * i + 1] = (float)Vertices[i].Y;
                coordinates[3 * i + 2] = (float)Vertices[i].Z;
            }
            var cloud = new FastPointCloud(coordinates)
            {
                Nature = Nature,
                Color = Color,
                ColorMethod = ColorMethod,
                LayerName = LayerName,
                LineWeight = LineWeight,
                LineWeightMethod = LineWeightMethod,
                EntityData = EntityData
            };
            if (Nature == natureType.Multicolor)
                cloud.ColorArray = Vertices.SelectMany(p => p is PointRGB c ? new[] { c.R, c.G, c.B } : new byte[] { Color.R, Color.G, Color.B }).ToArray();
            return cloud;
        }

        public override object Clone() => new PointCloud(this);
    }
}
