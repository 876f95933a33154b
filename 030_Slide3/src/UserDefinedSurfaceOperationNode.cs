using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Makes a user-defined slip surface of its parent surface: one UserDefinedSurfaceGeometryNode
    /// child, a copy of the parent's surface, carrying the surface property and its parameters.
    /// </summary>
    public class UserDefinedSurfaceOperationNode : OperationNode
    {
        public const string FILE_LABEL = "UserDefinedSurfaceOperationNode";

        private UserDefinedSurfaceData _userDefinedSurfaceProperty;

        public UserDefinedSurfaceOperationNode(string uid, string name, UserDefinedSurfaceData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            FileLabel = FILE_LABEL;
            _userDefinedSurfaceProperty = property;
            IsParentDeletable = isParentDeletable;
        }

        public UserDefinedSurfaceData UserDefinedSurfaceProperty
        {
            get { return _userDefinedSurfaceProperty; }
            set
            {
                if (value != _userDefinedSurfaceProperty)
                {
                    _userDefinedSurfaceProperty = value;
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
            if (parent?.CleanEntity == null || _userDefinedSurfaceProperty == null)
                return false;

            Entity surface = parent.CleanEntity.Clone() as Entity;
            string uid = Guid.NewGuid().ToString();
            string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, _userDefinedSurfaceProperty.Name);
            var child = new UserDefinedSurfaceGeometryNode(uid, name, null, surface, this, GeomGraph, false);
            child.surface_params = _userDefinedSurfaceProperty;
            child.ApplyPropertyForAllStages(_userDefinedSurfaceProperty);
            addChild(child);
            return true;
        }
    }
}
