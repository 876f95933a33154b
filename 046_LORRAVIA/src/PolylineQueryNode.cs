/*
 * Base for query nodes shaped as a linear path built from given vertices, plus a settings struct
 * for polyline queries. The node keeps its own outline of points, which UpdateGeometry replaces.
 * IntersectWithBoundingVolume pushes the outline into the path, regenerates the entity and raises
 * GeometryUpdated.
 */
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class LineQueryBase : QueryNode
    {
        /// <summary>
        /// The new modifier hides the inherited constant of the same name, so the value read
        /// depends on which type name it is accessed through.
        /// </summary>
        public new const long DEFAULT_NUM_SAMPLES = 10;
        public const uint MIN_NUM_VERTICES = 1;

        public devDept.Eyeshot.Entities.LinearPath Path {
            get { return (devDept.Eyeshot.Entities.LinearPath)this.CleanEntity; }
        }

        /// <summary>
        /// The cast selects the list overload, so a null label list is passed on to the main
        /// constructor.
        /// </summary>
        public LineQueryBase(string uid, string name, IReadOnlyList<Point3D> vertices,
        CAD3DGraph graph, int resultMaterial,
        bool requiresSubEntities, bool initializeLater) :
            this(uid, name, vertices, (List<LabelModel>)null, graph, resultMaterial,
                requiresSubEntities, initializeLater) { }
        
        /// <summary>
        /// Wraps the single label in a one-item list, even when the label is null.
        /// </summary>
        public LineQueryBase(string uid, string name, IReadOnlyList<Point3D> vertices,
            LabelModel label, CAD3DGraph graph, int resultMaterial,
            bool requiresSubEntities, bool initializeLater) :
            this(uid, name, vertices, new List<LabelModel>() { label }, graph, resultMaterial,
                requiresSubEntities, initializeLater) { }

        public LineQueryBase(string uid, string name, IReadOnlyList<Point3D> vertices,
            List<LabelModel> labels, CAD3DGraph graph, int resultMaterial,
            bool requiresSubEntities, bool initializeLater) :
            base(uid, name, new List<devDept.Eyeshot.Entities.Entity>
                    { new devDept.Eyeshot.Entities.LinearPath(vertices.ToList()) }, labels, graph,
                 resultMaterial, requiresSubEntities, initializeLater) {
            // Copies the list but not the points: the outline holds the same point objects as
            // vertices and the path, since Point3D is a reference type.
            this._outline = new List<Point3D>(vertices);
        }

        public virtual void IntersectWithBoundingVolume() {
            {
                // The path's new vertex array holds the outline's own point objects.
                this.Path.Vertices=this._outline.ToArray();
            }
            this.Entity.Regen(0);
            if (this.GeometryUpdated != null)
            {
                this.GeometryUpdated(this, null);
            }
        }

        #region "creation"

        /// <summary>
        /// Replace the stored outline with copies of the given vertices
        /// </summary>
        /// <param name="newVertices">List of new vertices defining the clipped outline</param>
        protected void UpdateGeometry(List<Point3D> newVertices) {
            // The path is not touched here; the new outline only appears in the path after
            // IntersectWithBoundingVolume. Each point is copied, so later edits to newVertices do
            // not reach the outline.
            this._outline.Clear();
            this._outline.AddRange(newVertices.Select(v => new Point3D(v.X, v.Y, v.Z)));
        }


        #endregion
    }

    /// <summary>
    /// Struct to hold all polyline query settings
    /// </summary>
    public struct PolylineQuerySettings {
        public const int DEFAULT_NUM_SAMPLES = 10;

        /// <summary>
        /// Vertices can only be set here; a default-constructed struct has null Vertices and zero
        /// samples.
        /// </summary>
        public PolylineQuerySettings(IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, DistanceMetric distanceMetric) {
            Vertices = vertices;
            this.SampleGenerationLocation = sampleGenerationLocation;
            this.NumSamples = numSamples;
            this.DistanceMetric = distanceMetric;
        }

        public IReadOnlyList<Point3D> Vertices { get; private set; }
        public PolylineQueryNode.SampleType SampleGenerationLocation { get; set; }
        public int NumSamples { get; set; }
        public DistanceMetric DistanceMetric { get; set; }
    }
}
