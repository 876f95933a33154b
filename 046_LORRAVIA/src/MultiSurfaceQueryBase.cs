using System;
using System.Linq;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public abstract class MultiSurfaceQueryBase : QueryNode, ICanHaveUnaddedEntity
    {
        /// <summary>
        /// Builds one fresh EdgyMesh per layer before the base constructor runs, so the entity
        /// count always equals layers.Count; a null layers list throws here.
        /// </summary>
        public MultiSurfaceQueryBase(string uid, string name, List<int> layers,
            List<LabelModel> labels, CAD3DGraph graph, int resultMaterial, bool requiresSubEntities, bool initializeLater) :
            base(uid, name, getEntityListFromLayers(layers.Count), labels, graph, resultMaterial, requiresSubEntities,
                initializeLater)
        {
            Layers = layers;
        }

        /// <summary>
        /// Query layers (top to bottom)
        /// </summary>
        public List<int> Layers { get; }

        /// <summary>
        /// Number of query layers -> this query type can have multiple heightfields (layers)
        /// </summary>
        public int NumLayers => Layers.Count;

        /// <summary>
        /// Generate a list of EdgyMesh entities (1 per layer)
        /// </summary>
        /// <param name="numLayers">Number of layers</param>
        /// <returns>One new EdgyMesh per layer</returns>
        public static List<Entity> getEntityListFromLayers(int numLayers)
        {
            // Each call creates new meshes, so two queries never share an entity instance; zero
            // layers gives an empty list.
            return Enumerable.Range(0, numLayers).Select(li => (Entity)new EdgyMesh()).ToList();
        }

        /// <summary>
        /// Each outline pairs a list of point loops with a vector; only derived classes can assign
        /// it, and it stays null until they do.
        /// </summary>
        public IReadOnlyList<Tuple<IReadOnlyList<IReadOnlyList<Point3D>>, Vector3D>> Outlines
        {
            get;
            protected set;
        }
    }
}
