// Stand-in for devDept.Eyeshot.Entities.Entity (outside library not served by any registry): the base of every
// drawable entity: its attributes (colour, layer, line weight, visibility, user data), its vertices, its bounding
// box and its transformations. The draw, render and compile hooks are plain stand-ins that draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Serialization;

namespace devDept.Eyeshot.Entities
{
    public abstract class Entity : ICloneable, IDisposable
    {
        protected entityNatureType entityNature;

        protected Entity()
        {
            Color = Color.Black;
            ColorMethod = colorMethodType.byLayer;
            LineWeightMethod = colorMethodType.byLayer;
            LineTypeMethod = colorMethodType.byLayer;
            LineWeight = 1;
            Visible = true;
            Selectable = true;
        }

        protected Entity(entityNatureType nature) : this()
        {
            entityNature = nature;
        }

        /// <summary>Copy constructor: attributes, a deep copy of the vertices and the bounding box.</summary>
        protected Entity(Entity another) : this()
        {
            entityNature = another.entityNature;
            Color = another.Color;
            ColorMethod = another.ColorMethod;
            LayerName = another.LayerName;
            LineWeight = another.LineWeight;
            LineWeightMethod = another.LineWeightMethod;
            LineTypeName = another.LineTypeName;
            LineTypeMethod = another.LineTypeMethod;
            LineTypeScale = another.LineTypeScale;
            MaterialName = another.MaterialName;
            Visible = another.Visible;
            Selectable = another.Selectable;
            EntityData = another.EntityData;
            GroupIndex = another.GroupIndex;
            AutodeskProperties = another.AutodeskProperties;
            if (another.Vertices != null)
                Vertices = CloneVertices(another.Vertices);
            BoxMin = (Point3D)another.BoxMin?.Clone();
            BoxMax = (Point3D)another.BoxMax?.Clone();
        }

        /// <summary>The entity's compiled graphics buffers, which derived entities fill and draw.</summary>
        protected EntityGraphicsData drawData = new EntityGraphicsData();

        /// <summary>Copies the attributes of another entity (colour, layer, line weight and type, material,
        /// visibility, selectability, user data and group), not its vertices.</summary>
        public void CopyAttributes(Entity another)
        {
            Color = another.Color;
            ColorMethod = another.ColorMethod;
            LayerName = another.LayerName;
            LineWeight = another.LineWeight;
            LineWeightMethod = another.LineWeightMethod;
            LineTypeName = another.LineTypeName;
            LineTypeMethod = another.LineTypeMethod;
            LineTypeScale = another.LineTypeScale;
            MaterialName = another.MaterialName;
            Visible = another.Visible;
            Selectable = another.Selectable;
            EntityData = another.EntityData;
            GroupIndex = another.GroupIndex;
            AutodeskProperties = another.AutodeskProperties;
        }

        #region Attributes

        public Color Color { get; set; }

        public colorMethodType ColorMethod { get; set; }

        public string LayerName { get; set; }

        public float LineWeight { get; set; }

        public colorMethodType LineWeightMethod { get; set; }

        public string LineTypeName { get; set; }

        public colorMethodType LineTypeMethod { get; set; }

        public float LineTypeScale { get; set; } = 1;

        public string MaterialName { get; set; }

        public virtual bool Visible { get; set; }

        public bool Selected { get; set; }

        public bool Selectable { get; set; }

        public object EntityData { get; set; }

        public int GroupIndex { get; set; } = -1;

        /// <summary>Extra data kept for the DWG/DXF formats.</summary>
        public AutodeskMiscProperties AutodeskProperties { get; set; }

        public entityNatureType EntityNature => entityNature;

        public regenType RegenMode { get; set; } = regenType.RegenAndCompile;

        /// <summary>Whether the entity is drawn as a plain (not shaded) one.</summary>
        public virtual bool IsPlanar => false;

        #endregion

        #region Geometry

        /// <summary>The entity's vertices (for meshes and paths: the points they are built on).</summary>
        public virtual Point3D[] Vertices { get; set; }

        public Point3D BoxMin { get; protected set; }

        public Point3D BoxMax { get; protected set; }

        /// <summary>The size of the bounding box along X, Y and Z.</summary>
        public Size3D BoxSize => BoxMin == null || BoxMax == null
            ? new Size3D(0, 0, 0)
            : new Size3D(BoxMin, BoxMax);

        /// <summary>Recomputes BoxMin and BoxMax.</summary>
        public void UpdateBoundingBox(TraversalParams data = null)
        {
            Point3D boxMin, boxMax;
            if (ComputeBoundingBox(data, out boxMin, out boxMax))
            {
                BoxMin = boxMin;
                BoxMax = boxMax;
            }
            else
            {
                BoxMin = null;
                BoxMax = null;
            }
        }

        /// <summary>The box of the vertices, each moved by the traversal's transformation when there is one.</summary>
        protected virtual bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax)
        {
            return BoxOf(Vertices, data?.Transformation, out boxMin, out boxMax);
        }

        /// <summary>Two points, the lower and the upper corner of the bounding box.</summary>
        public virtual Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers)
        {
            Point3D boxMin, boxMax;
            if (!ComputeBoundingBox(null, out boxMin, out boxMax))
                return null;
            return new[] { boxMin, boxMax };
        }

        /// <summary>The box of the points (moved by the transformation when it is not null); false when there are none.</summary>
        internal static bool BoxOf(IEnumerable<Point3D> points, Transformation transformation, out Point3D boxMin, out Point3D boxMax)
        {
            boxMin = null;
            boxMax = null;
            if (points == null)
                return false;
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            bool any = false;
            foreach (Point3D source in points)
            {
                if (source == null)
                    continue;
                Point3D p = source;
                if (transformation != null)
                {
                    p = (Point3D)source.Clone();
                    p.TransformBy(transformation);
                }
                any = true;
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y); minZ = Math.Min(minZ, p.Z);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y); maxZ = Math.Max(maxZ, p.Z);
            }
            if (!any)
                return false;
            boxMin = new Point3D(minX, minY, minZ);
            boxMax = new Point3D(maxX, maxY, maxZ);
            return true;
        }

        internal static Point3D[] CloneVertices(Point3D[] vertices)
        {
            if (vertices == null)
                return null;
            var copy = new Point3D[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
                copy[i] = (Point3D)vertices[i]?.Clone();
            return copy;
        }

        /// <summary>The box along the vertices' principal directions, as of the last UpdateOrientedBoundingBox.</summary>
        public OrientedBoundingBox OrientedBounding { get; protected set; }

        /// <summary>
        /// Fits the oriented box: its axes are the principal directions of the vertices (the eigenvectors of their
        /// covariance), its sides span the vertices along them.
        /// </summary>
        public void UpdateOrientedBoundingBox(TraversalParams data)
        {
            Point3D[] points = Vertices;
            if (points == null || points.Length == 0)
            {
                OrientedBounding = null;
                return;
            }
            if (data?.Transformation != null)
            {
                points = CloneVertices(points);
                foreach (Point3D p in points)
                    p.TransformBy(data.Transformation);
            }
            double cx = 0, cy = 0, cz = 0;
            foreach (Point3D p in points)
            {
                cx += p.X;
                cy += p.Y;
                cz += p.Z;
            }
            cx /= points.Length;
            cy /= points.Length;
            cz /= points.Length;
            var c = new double[3, 3];
            foreach (Point3D p in points)
            {
                double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        c[i, j] += d[i] * d[j];
            }
            double[,] v = Eigenvectors(c);
            var axes = new Vector3D[3];
            for (int k = 0; k < 3; k++)
                axes[k] = new Vector3D(v[0, k], v[1, k], v[2, k]);
            var min = new[] { double.MaxValue, double.MaxValue, double.MaxValue };
            var max = new[] { double.MinValue, double.MinValue, double.MinValue };
            foreach (Point3D p in points)
            {
                for (int k = 0; k < 3; k++)
                {
                    double s = p.X * axes[k].X + p.Y * axes[k].Y + p.Z * axes[k].Z;
                    min[k] = Math.Min(min[k], s);
                    max[k] = Math.Max(max[k], s);
                }
            }
            Point3D corner = new Point3D(0, 0, 0) + axes[0] * min[0] + axes[1] * min[1] + axes[2] * min[2];
            OrientedBounding = new OrientedBoundingBox(corner, axes[0], axes[1], max[0] - min[0], max[1] - min[1], max[2] - min[2]);
        }

        /// <summary>The eigenvectors (columns, a right-handed frame) of a symmetric 3 x 3 matrix, by Jacobi rotations.</summary>
        private static double[,] Eigenvectors(double[,] m)
        {
            var a = (double[,])m.Clone();
            var v = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-15 * (Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2]) + 1e-300))
                    break;
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0)
                            continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0)
                            t = 1;
                        double cos = 1 / Math.Sqrt(t * t + 1), sin = t * cos;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = cos * akp - sin * akq;
                            a[k, q] = sin * akp + cos * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = cos * apk - sin * aqk;
                            a[q, k] = sin * apk + cos * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cos * vkp - sin * vkq;
                            v[k, q] = sin * vkp + cos * vkq;
                        }
                    }
                }
            }
            // The third axis is made the cross product of the first two, so the frame is right-handed.
            v[0, 2] = v[1, 0] * v[2, 1] - v[2, 0] * v[1, 1];
            v[1, 2] = v[2, 0] * v[0, 1] - v[0, 0] * v[2, 1];
            v[2, 2] = v[0, 0] * v[1, 1] - v[1, 0] * v[0, 1];
            return v;
        }

        #endregion

        #region Transformations

        /// <summary>Moves every vertex by the transformation and refreshes the bounding box.</summary>
        public virtual void TransformBy(Transformation xform)
        {
            if (Vertices != null)
            {
                foreach (Point3D p in Vertices)
                    p?.TransformBy(xform);
            }
            if (BoxMin != null && BoxMax != null)
                UpdateBoundingBox(null);
        }

        public void Translate(double dx, double dy, double dz = 0)
        {
            TransformBy(new Translation(dx, dy, dz));
        }

        public void Translate(Vector3D delta)
        {
            Translate(delta.X, delta.Y, delta.Z);
        }

        public void Rotate(double angleInRadians, Vector3D axis)
        {
            TransformBy(new Rotation(angleInRadians, axis));
        }

        public void Rotate(double angleInRadians, Vector3D axis, Point3D center)
        {
            TransformBy(new Rotation(angleInRadians, axis, center));
        }

        public void Scale(double factor)
        {
            TransformBy(new Scaling(factor));
        }

        public void Scale(double x, double y, double z)
        {
            TransformBy(new Scaling(x, y, z));
        }

        public void Scale(Point3D fixedPoint, double factor)
        {
            TransformBy(new Scaling(fixedPoint, factor));
        }

        public void Scale(Point3D fixedPoint, double x, double y, double z)
        {
            TransformBy(new Scaling(fixedPoint, x, y, z));
        }

        #endregion

        #region Regeneration and drawing (stand-ins: nothing is drawn)

        /// <summary>Rebuilds what the entity draws from its data: here only the bounding box.</summary>
        public virtual void Regen(RegenParams data)
        {
            UpdateBoundingBox(null);
        }

        public virtual void Regen(double chordalErr)
        {
            UpdateBoundingBox(null);
        }

        /// <summary>Regenerates the entity with the default chordal error.</summary>
        public void Regen()
        {
            Regen(0);
        }

        /// <summary>Regenerates the entity without marking it as changed.</summary>
        public void RegenNoChanges(double chordalErr)
        {
            Regen(chordalErr);
        }

        public virtual void Compile(CompileParams data)
        {
        }

        /// <summary>Places the entity for drawing (stand-in: nothing is drawn).</summary>
        public virtual void MoveTo(DrawParams data)
        {
        }

        /// <summary>Places the entity for drawing in a way of its own (stand-in: nothing is drawn).</summary>
        public virtual void CustomMoveTo(DrawParams data)
        {
        }

        /// <summary>Advances an animated entity to the frame (stand-in: nothing is animated).</summary>
        protected virtual void Animate(int frameNumber)
        {
        }

        public virtual bool IsInFrustum(FrustumParams data, Point3D center, double radius)
        {
            return true;
        }

        /// <summary>Whether the entity's bounding sphere (about its box centre) is in the frustum.</summary>
        public bool IsInFrustum(FrustumParams data)
        {
            if (BoxMin == null || BoxMax == null)
                return IsInFrustum(data, null, 0);
            return IsInFrustum(data, (BoxMin + BoxMax) / 2, BoxMin.DistanceTo(BoxMax) / 2);
        }

        protected virtual bool InsideOrCrossingFrustum(FrustumParams data)
        {
            return true;
        }

        protected virtual bool AllVerticesInFrustum(FrustumParams data)
        {
            return true;
        }

        protected virtual void Draw(DrawParams data)
        {
        }

        protected virtual void DrawSelected(DrawParams data)
        {
        }

        protected virtual void DrawEdges(DrawParams data)
        {
        }

        protected virtual void DrawIsocurves(DrawParams data)
        {
        }

        protected virtual void DrawWireframe(DrawParams data)
        {
        }

        protected virtual void DrawWireframeSelected(DrawParams data)
        {
        }

        protected virtual void DrawFlat(DrawParams data)
        {
        }

        protected virtual void DrawFlatSelected(DrawParams data)
        {
        }

        protected virtual void DrawHiddenLines(DrawParams data)
        {
        }

        protected virtual void DrawVertices(DrawParams data)
        {
        }

        protected virtual void DrawNormals(DrawParams data)
        {
        }

        protected virtual void DrawSilhouettes(DrawSilhouettesParams data)
        {
        }

        protected virtual void DrawForSelection(GfxDrawForSelectionParams data)
        {
        }

        protected virtual void DrawForSelectionWireframe(GfxDrawForSelectionParams data)
        {
        }

        protected virtual void DrawForShadow(RenderParams data)
        {
        }

        protected virtual void DrawOnScreen(DrawOnScreenParams data)
        {
        }

        protected virtual void Render(RenderParams data)
        {
        }

        protected virtual void DrawEntity(RenderContextBase context, object myParams)
        {
        }

        protected virtual void SetShader(DrawParams data)
        {
        }

        #endregion

        /// <summary>The stored form of the entity for the vendor's binary format (a stand-in holding the entity).</summary>
        public virtual EntitySurrogate ConvertToSurrogate()
        {
            return new EntitySurrogate(this);
        }

        /// <summary>A copy sharing everything with this entity, its vertex array too.</summary>
        public Entity ShallowCopy()
        {
            return (Entity)MemberwiseClone();
        }

        /// <summary>Whether the entity's data can be used: it has vertices and every coordinate is a number.</summary>
        public virtual bool IsValid()
        {
            Point3D[] vertices = Vertices;
            if (vertices == null || vertices.Length == 0)
                return false;
            foreach (Point3D p in vertices)
            {
                if (p == null || double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z) ||
                    double.IsInfinity(p.X) || double.IsInfinity(p.Y) || double.IsInfinity(p.Z))
                    return false;
            }
            return true;
        }

        /// <summary>A copy with its own vertices; the other attributes are shared values.</summary>
        public virtual object Clone()
        {
            var copy = (Entity)MemberwiseClone();
            copy.Vertices = CloneVertices(Vertices);
            copy.BoxMin = (Point3D)BoxMin?.Clone();
            copy.BoxMax = (Point3D)BoxMax?.Clone();
            return copy;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>A description of the entity: its kind, layer, colour, number of vertices and bounding box.</summary>
        public virtual string Dump(linearUnitsType units, massUnitsType massUnits)
        {
            var text = new System.Text.StringBuilder();
            text.AppendLine(GetType().Name);
            text.AppendLine("Layer: " + LayerName);
            text.AppendLine("Color: " + Color.Name + " (" + ColorMethod + ")");
            text.AppendLine("Vertices: " + (Vertices?.Length ?? 0));
            if (BoxMin != null && BoxMax != null)
                text.AppendLine("Bounding box: " + BoxMin + " - " + BoxMax + " (" + units + ")");
            return text.ToString();
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
