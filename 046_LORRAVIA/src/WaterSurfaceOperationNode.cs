/*
 * A graph operation that turns its first parent geometry node into a water surface child carrying
 * the node's water property. perform clones the parent's clean entity and accepts it only if it is
 * an open or closed surface. It wraps the clone in a WaterSurfaceGeometryNode, sets the child's
 * role and applies the property to every stage.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Linq;

namespace LORRAVIA
{
    public class WaterSurfaceOperationNode : OperationNode
    {
        public const string WATER_SURFACE_NODE_NAME = "<water surface>";
        private PropertyData _waterProperty;
        public string Log;
        /// <summary>
        /// Only the constructor that takes a surface sets this, to WATERSURFACE_ROLE. The other
        /// constructor leaves it null until it is assigned.
        /// </summary>
        private string _waterRole_PiezoDrawdownTable;

        public WaterSurfaceOperationNode(string uid, string name, GeometryNode surface, PropertyData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            this.FileLabel = "WaterSurfaceOperationNode";

            this.addParent(surface);
            this._waterProperty = property;
            _waterRole_PiezoDrawdownTable = CAD3DGraph.WATERSURFACE_ROLE;
            IsParentDeletable = isParentDeletable;
        }

        public WaterSurfaceOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            this.FileLabel = "WaterSurfaceOperationNode";

            this._waterProperty = property;
            IsParentDeletable = isParentDeletable;
        }

        public override bool perform()
        {
            // Children are cleared first, so a rerun replaces the old result and a failed run
            // leaves no child.
            this.clearChildren();

            if (!this.Parents.Any() || !(this.Parents.First() is GeometryNode)) return false;

            // The child is built from a clone, not from the parent's own entity.
            var surface = (this.Parents.First() as GeometryNode).CleanEntity.Clone() as Entity;

            if (Geometer.IsOpenSurface(surface) || Geometer.IsClosedSurface(surface)) //Valid for Water surface
            {
                GeometryNode gn = null;
                // Only a WaterSurfaceData property produces a child; any other property makes
                // perform return false.
                if (this._waterProperty is WaterSurfaceData)
                    gn = new WaterSurfaceGeometryNode(Guid.NewGuid().ToString(), this._waterProperty.Name, null, surface, this, this.GeomGraph, false);
                
                if (gn == null) return false;
                gn.Role = WaterRole_PiezoDrawdownTable;
                gn.ApplyPropertyForAllStages(this._waterProperty);
                addChild(gn);
            }
            else return false; //Not valid for water surface

            return true;
        }

        public PropertyData WaterProperty
        {
            get { return _waterProperty; }
            set
            {
                if (value != _waterProperty)
                {
                    _waterProperty = value;
                    RaisePropertyChanged("AppliedProperty");
                }
            }
        }

        public bool IsParentDeletable { get; protected set; }
        public string WaterRole_PiezoDrawdownTable
        {
            get
            {
                return _waterRole_PiezoDrawdownTable;
            }
            set
            {
                if (value != _waterRole_PiezoDrawdownTable)
                {
                    _waterRole_PiezoDrawdownTable = value;
                    RaisePropertyChanged("WaterRole_PiezoDrawdownTable");
                }
            }
        }
    }
}
