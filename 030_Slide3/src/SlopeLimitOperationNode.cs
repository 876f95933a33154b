/*
 * Operation node that takes a geometry node as its parent and, under a slope limit property,
 * builds one child geometry node. The child's type depends on the parent's clean entity and on the
 * property's flags. perform clears any earlier children and then branches. An open surface yields
 * one of three surface node types, chosen by plan_projection and z_limits. A volume yields an
 * entity node, and anything else makes perform return false. The child shares the parent's clean
 * entity, is linked to this operation in both directions, and has the property applied for all
 * stages.
 */
using System;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA;
using EntityOperators.Map;

namespace Slide3
{
    public class SlopeLimitOperationNode : LORRAVIA.OperationNode
    {
        //custom properties
        private LORRAVIA.PropertyData _slopeLimitProperty;

        public string Log;

        /// <summary>
        /// The slope limit property the child nodes carry; the node writer saves its ID.
        /// </summary>
        public LORRAVIA.PropertyData SlopeLimitProperty
        {
            get { return _slopeLimitProperty; }
        }

        /// <summary>
        /// Links the given surface as parent straight away, so perform can run as soon as the node
        /// exists.
        /// </summary>
        public SlopeLimitOperationNode(string uid, string name, GeometryNode surface, LORRAVIA.PropertyData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            FileLabel = "SlopeLimitOperationNode";
            addParent(surface);
            _slopeLimitProperty = property;
            IsParentDeletable = isParentDeletable;
        }

        /// <summary>
        /// Leaves the parent list empty, so perform returns false until a geometry parent is added.
        /// </summary>
        public SlopeLimitOperationNode(string uid, string name, LORRAVIA.PropertyData property, LORRAVIA.CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            FileLabel = "SlopeLimitOperationNode";
            _slopeLimitProperty = property;
            IsParentDeletable = isParentDeletable;
        }


        public override bool perform()
        {
            //Get rid of the previous children (if the method is called again)
            clearChildren();

            //Preliminary Check for performing operation 
            if (!Parents.Any() || !(Parents.First() is LORRAVIA.GeometryNode))
            {

                // Fails, with children already cleared, when there is no parent or the first
                // parent is not a geometry node.
                return false;
            }

            // Only the first parent is used, even if more are linked.
            LORRAVIA.GeometryNode parent = Parents.First() as LORRAVIA.GeometryNode;
            var ent = parent.CleanEntity;

            if (LORRAVIA.Geometer.IsOpenSurface(ent)) //if the entity is as a surface/spline 
            {
                // Flag cases: projection without z limits gives a plain SlopeLimitGeometryNode,
                // projection with z limits gives a z-limit surface node, and no projection gives a
                // non-projection surface node. Together the three branches cover every combination
                // of the two flags.
                if ((_slopeLimitProperty as SlopeLimitData).plan_projection && (!(_slopeLimitProperty as SlopeLimitData).z_limits))
                {
                    LORRAVIA.GeometryNode n_geometry_node = null;
                    if (_slopeLimitProperty is SlopeLimitData)
                        n_geometry_node = new SlopeLimitGeometryNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, ent, this, GeomGraph, false);
                    // The node stays null only when the property is not SlopeLimitData.
                    if (n_geometry_node == null)
                        return false;
                    n_geometry_node.addParent(this);
                    n_geometry_node.Role = CAD3DGraph.SLOPELIMIT_ROLE;
                    // Each child is set up in the same order: linked to this operation, given its
                    // role, has its original entity rebuilt from the clean one, has the property
                    // applied to every stage, and is registered as a child.
                    n_geometry_node.updateOriginalEntityFromClean(false);
                    n_geometry_node.ApplyPropertyForAllStages(_slopeLimitProperty);
                    this.addChild(n_geometry_node);
                }
                else if ((_slopeLimitProperty as SlopeLimitData).plan_projection && (_slopeLimitProperty as SlopeLimitData).z_limits)
                {
                    LORRAVIA.GeometryNode n_geometry_node = null;
                    if (_slopeLimitProperty is SlopeLimitData)
                        n_geometry_node = new SlopeLimitZLimitSurfaceNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, ent, this, GeomGraph, false, null);
                    if (n_geometry_node == null)
                        return false;
                    n_geometry_node.addParent(this);
                    n_geometry_node.Role = CAD3DGraph.SLOPELIMITZSURFACE_ROLE;
                    n_geometry_node.updateOriginalEntityFromClean(false);
                    n_geometry_node.ApplyPropertyForAllStages(_slopeLimitProperty);
                    this.addChild(n_geometry_node);
                }
                else if ((!(_slopeLimitProperty as SlopeLimitData).plan_projection))
                {
                    LORRAVIA.GeometryNode n_geometry_node = null;
                    if (_slopeLimitProperty is SlopeLimitData)
                        n_geometry_node = new SlopeLimitNonProjectionSurfaceNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, ent, this, GeomGraph, false, null);
                    if (n_geometry_node == null)
                        return false;
                    n_geometry_node.addParent(this);
                    n_geometry_node.Role = CAD3DGraph.SLOPELIMITNPSURFACE_ROLE;
                    n_geometry_node.updateOriginalEntityFromClean(false);
                    n_geometry_node.ApplyPropertyForAllStages(_slopeLimitProperty);
                    this.addChild(n_geometry_node);
                }
            }
            else if (LORRAVIA.Geometer.IsVolume(ent)) //if the entity is a volume
            {
                //Variables
                SlopeLimitGeometryNode slopeLimitNode = null;

                // A volume always becomes a SlopeLimitEntityNode, whatever the projection flags
                // are.
                if (_slopeLimitProperty is SlopeLimitData)
                    slopeLimitNode = new SlopeLimitEntityNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, ent, this, GeomGraph, false, null);
                if (slopeLimitNode == null)
                    return false;
                slopeLimitNode.addParent(this);
                slopeLimitNode.Role = CAD3DGraph.SLOPELIMITENTITY_ROLE;
                slopeLimitNode.updateOriginalEntityFromClean(false);
                slopeLimitNode.ApplyPropertyForAllStages(_slopeLimitProperty);
                this.addChild(slopeLimitNode);
            }
            else
            {
                // An entity that is neither an open surface nor a volume gets no child.
                return false;
            }
            return true;
        }

        /// <summary>
        /// A settable counterpart of SlopeLimitProperty. The setter raises "AppliedProperty" only
        /// when the new value differs, and it does not rebuild the children itself.
        /// </summary>
        public LORRAVIA.PropertyData slopeLimitProperty
        {
            get { return _slopeLimitProperty; }
            set
            {
                if (value != _slopeLimitProperty)
                {
                    _slopeLimitProperty = value;
                    RaisePropertyChanged("AppliedProperty");
                }
            }
        }

        /// <summary>
        /// Set by the constructors from their isParentDeletable argument; only this class or a
        /// subclass can change it.
        /// </summary>
        public bool IsParentDeletable { get; protected set; }
    }
}
