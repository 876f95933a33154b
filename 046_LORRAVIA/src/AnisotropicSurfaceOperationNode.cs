/*
 * Turns a parent geometry node into an anisotropic surface geometry node that carries this node's
 * property for every stage. perform clears any previous child, clones the first parent's clean
 * entity, and adds a new child with a fresh GUID and a unique name. It returns false when there is
 * no geometry parent or the property is not an anisotropic surface.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Linq;

namespace LORRAVIA
{
    public class AnisotropicSurfaceOperationNode : OperationNode
    {
        private PropertyData _anisotropicSurfaceProperty;
        public string Log;

        public AnisotropicSurfaceOperationNode(string uid, string name, GeometryNode surface, PropertyData property, CAD3DGraph graph, bool isParentDeletable) :
            base(uid, name, graph)
        {
            FileLabel = "AnisotropicSurfaceOperationNode";
            addParent(surface);
            IsParentDeletable = isParentDeletable;

            _anisotropicSurfaceProperty = property;
        }

        /// <summary>
        /// Creates the node with no parent, so perform returns false until one is added.
        /// </summary>
        public AnisotropicSurfaceOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph, bool isParentDeletable) :
            base(uid, name, graph)
        {
            FileLabel = "AnisotropicSurfaceOperationNode";
            IsParentDeletable = isParentDeletable;

            _anisotropicSurfaceProperty = property;
        }

        public override bool perform()
        {
            // Old children are removed first, so each run leaves at most one child.
            clearChildren();

            if (!Parents.Any() || !(Parents.First() is GeometryNode))
            {
                return false;
            }
            // Cloning keeps the child from sharing the parent's entity.
            Entity geom = ((GeometryNode)Parents.First()).CleanEntity.Clone() as Entity;

            GeometryNode geomNode = null;
            // Subclasses such as the by-location surface data also pass this test.
            if (_anisotropicSurfaceProperty is AnisotropicSurfaceData)
            {
                string gnUID = Guid.NewGuid().ToString();
                string gnName = _anisotropicSurfaceProperty.Name;
                // Registers the GUID in the graph's name table, which may alter the name to keep
                // it unique.
                gnName = GeomGraph.NodeNames.AddOrMakeUniqueName(gnUID, gnName);
                geomNode = new AnisotropicSurfaceGeometryNode(gnUID, gnName, null, geom, this, GeomGraph, false);
            }

            if (geomNode == null)
            {
                return false;
            }
            geomNode.ApplyPropertyForAllStages(_anisotropicSurfaceProperty);
            addChild(geomNode);

            return true;
        }

        public PropertyData AnisotropicSurfaceProperty
        {
            get
            {
                return _anisotropicSurfaceProperty;
            }
            set
            {
                if (value != _anisotropicSurfaceProperty)
                {
                    _anisotropicSurfaceProperty = value;
                    // Listeners are notified under the name "AppliedProperty".
                    this.RaisePropertyChanged("AppliedProperty");
                }
            }
        }

        public bool IsParentDeletable { get; protected set; }
    }
}
