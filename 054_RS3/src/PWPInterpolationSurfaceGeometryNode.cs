/*
 * Boundary application node carrying the PWP interpolation role. One constructor builds it from a
 * property applicator and applied geometry, the other from stored entities, indices and a label.
 * Both pass true for the same base flag and set the shared file label. Its group role is the water
 * group, reported through GetGroupRole.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    public class PWPInterpolationSurfaceGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// The label under which the node is written to and read from the project file.
        /// </summary>
        public const string NodeFileLabel = "PWPInterpolationSurfaceGeometryNode";

        public PWPInterpolationSurfaceGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, bool initializeLater)
            : base(uid, name, parent, applied_geometry, true, initializeLater)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.PWPINTERPOLATION_ROLE;
        }
        public PWPInterpolationSurfaceGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, true, initializeLater, null)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.PWPINTERPOLATION_ROLE;
        }

        public string GroupRole
        {
            get { return CAD3DGraph.WATER_GROUP_NAME; }
        }
        /// <summary>
        /// Overrides the base so grouping uses the water group.
        /// </summary>
        public override string GetGroupRole()
        {
            return GroupRole;
        }
    }
}
