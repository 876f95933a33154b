/*
 * Load node for water load applied to geometry, created either by an applicator parent or directly
 * from entities. Its own role is the water load role, but it reports the general load role as its
 * group. Call lets outside code raise a named property change, optionally carrying a property.
 */
using System;
using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class WP_LoadNode : BoundaryApplicationGeometryNode
    {
        public WP_LoadNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, PropertyData appliedProperty, bool initializeLater) :
                base(uid, name, parent, applied_geometry, false, true)
        {
            // Only face-level application is kept; any other level from the applicator is reset to
            // NONE.
            if(AppliedOn != EntityLevel.FACE)
            {
                AppliedOn = EntityLevel.NONE;
            }
            Role = CAD3DGraph.WATER_LOAD_ROLE;
            FileLabel = "WP_LoadNode";
        }

        public WP_LoadNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, 
                                       LabelModel label, CAD3DGraph graph, bool initializeLater) : 
                                       base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, true, null)
        {
            Role = CAD3DGraph.WATER_LOAD_ROLE;
            FileLabel = "WP_LoadNode";
        }
        
        public string GroupRole
        {
            get
            {
                return CAD3DGraph.LOAD_ROLE;
            }
        }

        public override string GetGroupRole()
        {
            return GroupRole;
        }

        public void Call(string name, PropertyData tempProp = null)
        {
            this.RaisePropertyChanged(name, tempProp);
        }
    }
}
