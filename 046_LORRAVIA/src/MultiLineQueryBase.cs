/*
 * Base for queries defined by several polylines. The polylines are kept as nested point lists and
 * also flattened into one outline. They become LinearPath entities for the base query node.
 * SetVertices is the single entry point for replacing them: it then either cuts the mesh or only
 * rebuilds the entities against the bounding volume, and in both cases raises GeometryUpdated.
 */
using System.Linq;
using System.Collections.Generic;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public abstract class MultiLineQueryBase : QueryNode
    {
        private List<List<Point3D>> _vertices = null;

        public MultiLineQueryBase(string uid, string name, List<List<Point3D>> vertices, 
            List<LabelModel> labels, CAD3DGraph graph, int resultMaterial, 
            bool requiresSubEntities, bool initializeLater) :
            base(uid, name, getEntityListFromVertices(vertices), labels, graph, resultMaterial, requiresSubEntities, initializeLater)
        {
            // This runs the virtual IntersectWithBoundingVolume from inside the constructor, so a
            // subclass override executes before the subclass constructor body.
            SetVertices(vertices, false);
        }

        public IReadOnlyList<IReadOnlyList<Point3D>> Vertices { get { return _vertices; } }
        public List<List<Label2DEntry>> Labels2D { get; set; }

        public void SetVertices(List<List<Point3D>> vertices, bool intersectWithMesh)
        {
            // The outline is set before the nested list, so both describe the same polylines by
            // the time either intersection runs.
            _outline = collapseVertices(vertices);
            _vertices = vertices;
            if (intersectWithMesh) // final queries need the mesh to be cut in order to find recursive queries
                IntersectWithMesh();
            else
                IntersectWithBoundingVolume();
        }

        /// <summary>
        /// Concatenates the polylines in order into one list, sized in advance from the total point
        /// count. For example, [[a,b],[c]] becomes [a,b,c], and an empty input gives an empty list.
        /// </summary>
        public static List<Point3D> collapseVertices(List<List<Point3D>> vertices)
        {
            int numPoints = 0;
            foreach (var v in vertices)
            {
                numPoints += v.Count;
            }

            List<Point3D> outline = new List<Point3D>(numPoints);
            foreach (var v in vertices)
            {
                outline.AddRange(v);
            }

            return outline;
        }

        /// <summary>
        /// Each inner point list becomes its own LinearPath, so n polylines give n entities in the
        /// same order.
        /// </summary>
        public static List<Entity> getEntityListFromVertices(List<List<Point3D>> vertices)
        {
            return vertices.Select(vs => new LinearPath(vs) as Entity).ToList();
        }

        public virtual void IntersectWithBoundingVolume()
        {
            // The entity list is rebuilt from the current _vertices, so this must follow any
            // change made through SetVertices.
            setCleanEntityList(getEntityListFromVertices(_vertices), true, true);

            if (GeometryUpdated != null)
                GeometryUpdated(this, null);
        }

        /// <summary>
        /// Pairs a label model with its position in a label list.
        /// </summary>
        public struct Label2DEntry
        {
            public Label2DEntry(LabelModel labelModel, int indexIntoLabels)
            {
                LabelModel = labelModel;
                IndexIntoLabels = indexIntoLabels;
            }

            public LabelModel LabelModel { get; set; }
            public int IndexIntoLabels { get; set; }
        }
    }
}
