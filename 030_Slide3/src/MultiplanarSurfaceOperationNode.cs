using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Makes a multiplanar search plane of its parent surface: one MultiplanarSurfaceGeometryNode
    /// child, a copy of the parent's surface, carrying the multiplanar surface property.
    /// </summary>
    public class MultiplanarSurfaceOperationNode : OperationNode
    {
        public const string FILE_LABEL = "MultiplanarSurfaceOperationNode";

        private MultiplanarSurfaceData _multiplanarSurfaceProperty;

        public MultiplanarSurfaceOperationNode(string uid, string name, MultiplanarSurfaceData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            FileLabel = FILE_LABEL;
            _multiplanarSurfaceProperty = property;
            IsParentDeletable = isParentDeletable;
        }

        public MultiplanarSurfaceData MultiplanarSurfaceProperty
        {
            get { return _multiplanarSurfaceProperty; }
            set
            {
                if (value != _multiplanarSurfaceProperty)
                {
                    _multiplanarSurfaceProperty = value;
                    RaisePropertyChanged("AppliedProperty");
                }
            }
        }

        public bool IsParentDeletable { get; protected set; }

        /// <summary>
        /// Rebuilds the child from scratch on every call; returns false when there is no geometry
        /// parent with an entity or no property.
        /// </summary>
        public override bool perform()
        {
            clearChildren();

            GeometryNode parent = Parents.FirstOrDefault() as GeometryNode;
            if (parent?.CleanEntity == null || _multiplanarSurfaceProperty == null)
                return false;

            Entity surface = parent.CleanEntity.Clone() as Entity;
            string uid = Guid.NewGuid().ToString();
            string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, _multiplanarSurfaceProperty.Name);
            var child = new MultiplanarSurfaceGeometryNode(uid, name, null, surface, this, GeomGraph, false);
            child.ApplyPropertyForAllStages(_multiplanarSurfaceProperty);
            addChild(child);
            return true;
        }
    }
}
