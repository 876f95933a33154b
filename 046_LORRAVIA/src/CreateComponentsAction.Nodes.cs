/*
 * Produces the same one- or two-direction translation array as a copy operation, but collects
 * every translated clone into a single multi-component geometry child instead of one node per
 * copy. The source node sits in parent slot 0 as Original, and its clean entity is read afresh on
 * each perform rather than cached. MultipleComponentGeometryNode is the geometry node type for
 * that combined result: it takes a list of entities, forces the visualization role and links back
 * to its producing operation when one is given.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System;

namespace LORRAVIA
{
    public class CreateComponentsOperationNode : OperationNode
    {
        /// <summary>
        /// Array parameters; perform uses only the vectors, copy counts, spacings and the two-D
        /// flag.
        /// </summary>
        public Point3D _firstPoint;
        public Point3D _secondPoint;
        public Vector3D _firstVector;
        public Vector3D _secondVector;
        public int _firstCopies;
        public int _secondCopies;
        public double _firstSpacing;
        public double _secondSpacing;
        public bool _twoD;

        CAD3DGraph _graph;

        public CreateComponentsOperationNode(string uid, string name, GeometryNode original, CAD3DGraph graph, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing, bool twoD)
            : base(uid, name, graph)
        {
            FileLabel = "CreateComponentsOperationNode";

            NodeType += "CreateComponentsOperationNode";
            growParents(1);
            Original = original;
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            _firstVector = firstVector;
            _secondVector = secondVector;
            _firstCopies = firstCopies;
            _secondCopies = secondCopies;
            _firstSpacing = firstSpacing;
            _secondSpacing = secondSpacing;
            _twoD = twoD;
            _graph = graph;
        }

        public override bool perform()
        {
            bool performed = false;

            clearChildren();

            // Two-D with zero second copies is treated as a single-direction array.
            if (!_twoD || _secondCopies == 0)
            {
                // Capacity matches the loop count, original included.
                var entities = new List<Entity>(_firstCopies + 1);

                for (int i = 0; i < _firstCopies + 1; i++)
                {
                    // Each iteration clones Original.CleanEntity before translating it, so the
                    // original node's entity is not moved.
                    var entity = (Entity)Original.CleanEntity.Clone();
                    // Offset is _firstSpacing times i times _firstVector: spacing 5 along (0,1,0)
                    // puts entity i at y = 5i.
                    entity.Translate(_firstSpacing * i * _firstVector.X, _firstSpacing * i * _firstVector.Y, _firstSpacing * i * _firstVector.Z);
                    entities.Add(entity);
                }

                string name = Original.Name + " 1D Component Array";
                string uid = System.Guid.NewGuid().ToString();

                // The name goes through GeomGraph.NodeNames with the new uid; both boolean flags
                // are passed as false.
                var geomnode = new MultipleComponentGeometryNode(uid, GeomGraph.NodeNames.AddOrMakeUniqueName(uid, name), entities, this, _graph, false, false);

                // Only properties are copied from Original; the role stays the visualization role
                // set by the MultipleComponentGeometryNode constructor.
                geomnode.ApplyProperties(Original);

                addChild(geomnode);

                performed = true;
            }
            else
            {
                // With 2 first and 1 second copies this gives 3 × 2 = 6 entities, ordered i outer
                // and j inner: (0,0), (0,1), (1,0) and so on.
                var entities = new List<Entity>((_firstCopies + 1) * (_secondCopies + 1));

                for (int i = 0; i < _firstCopies + 1; i++)
                {
                    for (int j = 0; j < _secondCopies + 1; j++)
                    {
                        var entity = (Entity)Original.CleanEntity.Clone();
                        entity.Translate(_firstSpacing * i * _firstVector.X, _firstSpacing * i * _firstVector.Y, _firstSpacing * i * _firstVector.Z);
                        entity.Translate(_secondSpacing * j * _secondVector.X, _secondSpacing * j * _secondVector.Y, _secondSpacing * j * _secondVector.Z);
                        entities.Add(entity);
                    }
                }

                string name = Original.Name + " 2D Component Array";

                // Unlike the one-direction branch, this name is not passed through
                // GeomGraph.NodeNames.
                var geomnode = new MultipleComponentGeometryNode(Guid.NewGuid().ToString(), name, entities, this, _graph, false, false);

                geomnode.ApplyProperties(Original);

                addChild(geomnode);

                performed = true;
            }

            // Both branches set performed, so perform returns true whenever it completes.
            return performed;
        }

        /// <summary>
        /// Unlike the copy node's profile, nothing is cached here; perform reads CleanEntity
        /// through this getter each time.
        /// </summary>
        public GeometryNode Original
        {
            get { return Parents[0] as GeometryNode; }
            set { setParent(0, value); }
        }

    }

    public class MultipleComponentGeometryNode:GeometryNode
    {
        /// <summary>
        /// Chains to the full constructor with no labels.
        /// </summary>
        public MultipleComponentGeometryNode(string uid, string name, IEnumerable<Entity> cleanEnts, OperationNode parent, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, EntityOperators.Map.KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : this(uid, name, cleanEnts, null, parent, graph, requiresSubEntities, initializeLater, components, udes) { }
            
        public MultipleComponentGeometryNode(string uid, string name, System.Collections.Generic.IEnumerable<devDept.Eyeshot.Entities.Entity> cleanEnts, System.Collections.Generic.IEnumerable<LabelModel> labels, OperationNode parent, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, EntityOperators.Map.KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : base(uid, name, cleanEnts, labels, graph, requiresSubEntities, initializeLater, components, udes)
        {
            NodeType += "MultipleComponent";
            // Overrides any role the base constructor assigned.
            Role = CAD3DGraph.VISUALIZATION_ROLE;
            // With no parent operation, no parent slot is grown and ParentOperation stays unset.
            if (parent != null)
            {
                growParents(1);
                ParentOperation = parent;
            }
            FileLabel = "MultipleComponentGeometryNode";
        }
    }
}
