using System;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Makes a tension crack of its parent surface: one TensionCrackGeometryNode child carrying
    /// the tension crack property.
    /// </summary>
    public class TensionCrackOperationNode : OperationNode
    {
        public const string FILE_LABEL = "TensionCrackOperationNode";

        private PropertyData _tensionCrackProperty;

        public TensionCrackOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            FileLabel = FILE_LABEL;
            _tensionCrackProperty = property;
            IsParentDeletable = isParentDeletable;
        }

        public PropertyData TensionCrackProperty
        {
            get { return _tensionCrackProperty; }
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

            var child = new TensionCrackGeometryNode(Guid.NewGuid().ToString(), _tensionCrackProperty?.Name ?? Name, null, ent, this, GeomGraph, false);
            child.addParent(this);
            child.updateOriginalEntityFromClean(false);
            child.ApplyPropertyForAllStages(_tensionCrackProperty);
            this.addChild(child);
            return true;
        }
    }
}
