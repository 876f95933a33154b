using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// The faces shotcrete is applied to.
    /// </summary>
    public class ShotcreteGeometryNode : BoundaryApplicationGeometryNode
    {
        public ShotcreteGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> appliedGeometry, bool initializeLater)
            : base(uid, name, parent, appliedGeometry, true, initializeLater)
        {
            FileLabel = "ShotcreteGeometryNode";
        }
    }
}
