using System;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Makes a weak layer of its parent surface: one WeakLayerSurfaceGeometryNode child carrying
    /// the weak layer property.
    /// </summary>
    public class WeakLayerSurfaceOperationNode : OperationNode
    {
        public const string FILE_LABEL = "WeakLayerSurfaceOperationNode";

        private PropertyData _weakLayerProperty;

        public WeakLayerSurfaceOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            FileLabel = FILE_LABEL;
            _weakLayerProperty = property;
            IsParentDeletable = isParentDeletable;
        }

        public PropertyData WeakLayerProperty
        {
            get { return _weakLayerProperty; }
        }

        public bool IsParentDeletable { get; protected set; }

        /// <summary>
        /// Rebuilds the child from scratch on every call; returns false when there is no
        /// geometry parent or its entity is not an open surface.
        /// </summary>
        public override bool perform()
        {
            clearChildren();

            if (!Parents.Any() || !(Parents.First() is GeometryNode))
                return false;

            GeometryNode parent = Parents.First() as GeometryNode;
            var ent = parent.CleanEntity;
            if (!Geometer.IsOpenSurface(ent))
                return false;

            var child = new WeakLayerSurfaceGeometryNode(Guid.NewGuid().ToString(), _weakLayerProperty?.Name ?? Name, null, ent, this, GeomGraph, false);
            child.addParent(this);
            child.updateOriginalEntityFromClean(false);
            child.ApplyPropertyForAllStages(_weakLayerProperty);
            this.addChild(child);
            return true;
        }
    }
}
