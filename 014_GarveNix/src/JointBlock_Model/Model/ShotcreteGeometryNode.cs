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

        /// <summary>
        /// A shotcrete node read from a file; it is linked to its shotcrete operation afterwards.
        /// </summary>
        public ShotcreteGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel appliedOn, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, appliedOn, idx, label, graph, true, initializeLater)
        {
            FileLabel = "ShotcreteGeometryNode";
        }
    }
}
