/*
 * Geometry node for primitive shapes that carries a parameter object and keeps it in step with the
 * graph's global offset. It has no parent operation: reading it returns null and setting it
 * throws. When the graph raises a change, the base handler runs first. Only a GLOBAL_OFFSET change
 * is then passed on to the parameters, with its old and new offset vectors.
 */
using devDept.Geometry;
using EntityOperators.Map;
using System;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// A geometry node for storing primitives that don't require intersections with the world space (and user-defined edges)
    /// e.g. standard mesh volumes (like discs, box meshes and synthetic meshes).
    /// </summary>
    public class PrimitiveGeomNode : GeometryNode
    {
        private PrimitiveParameters _geometryPrimitiveParameters;

        /// <summary>
        /// Convenience overload that passes no label, components or user-defined edges to the full
        /// constructor.
        /// </summary>
        public PrimitiveGeomNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities = true, bool initializeLater = false, PrimitiveParameters parameters = null)
            : this(uid, name, origEnt, cleanEnt, null, graph, requiresSubEntities: requiresSubEntities, initializeLater: initializeLater, parameters: parameters)
        {
        }

        public PrimitiveGeomNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, PrimitiveParameters parameters = null, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null)
            : base(uid, name, origEnt, cleanEnt, label, graph, requiresSubEntities: requiresSubEntities, initializeLater: initializeLater, components: components, udes: udes)
        {
            // Appends to whatever NodeType the base constructor set rather than replacing it.
            NodeType += "Prim";
            GeometryPrimitiveParameters = parameters;
            FileLabel = "PrimitiveGeomNode";
        }

        public override OperationNode ParentOperation { get { return null; } protected set { throw new Exception("PrimitiveGeomNode has no ParentOperation"); } }

        public virtual PrimitiveParameters GeometryPrimitiveParameters
        {
            get { return _geometryPrimitiveParameters; }
            set
            {
                // Only a different instance raises a change, so assigning the same parameters
                // object again is silent.
                if (!ReferenceEquals(_geometryPrimitiveParameters, value))
                {
                    _geometryPrimitiveParameters = value;
                    RaisePropertyChanged(nameof(GeometryPrimitiveParameters));
                }
            }
        }

        protected void updatePrimitiveParametersWithGlobalOffset(Vector3D oldValue, Vector3D newValue)
        {
            if (GeometryPrimitiveParameters != null)
            {
                GeometryPrimitiveParameters.handleGraphGlobalOffsetChanged(oldValue, newValue);
            }
        }

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            base.OnGraphGlobalOffsetChanged(sender, args);
            if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET)
            {
                // Values that are not Vector3D arrive as null, and the parameters then skip the
                // matching half of the shift.
                updatePrimitiveParametersWithGlobalOffset(args.OldValue as Vector3D, args.NewValue as Vector3D);
            }
        }
    }
}
