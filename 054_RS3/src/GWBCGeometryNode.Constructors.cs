/*
 * Defines the geometry node for a groundwater boundary condition, built either from a property
 * applicator and applied geometry or from explicit entities, level, indices and label. Both
 * constructors pass false where DynamicBCGeometryNode passes true.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace RS3
{
    public class GWBCGeometryNode : BoundaryApplicationGeometryNode
    {
        public GWBCGeometryNode(string uid, string name, PropertyApplicatorNode parent, 
            System.Tuple<Entity, EntityLevel, System.Collections.Generic.List<int>> applied_geometry, bool initializeLater) :
            base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            FileLabel = "GWBCGeometryNode";
            // Any level other than an internal edge, boundary edge or face is reset to
            // EntityLevel.CURRENT.
            if (AppliedOn != EntityLevel.INTERNAL_EDGE && AppliedOn != EntityLevel.BOUNDARY_EDGE && AppliedOn != EntityLevel.FACE)
            {
                AppliedOn = EntityLevel.CURRENT;
            }
            Role = CAD3DGraph.GWBC_ROLE;
        }

        public GWBCGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity,
            EntityLevel applied_on, System.Collections.Generic.List<int> idx, LabelModel label, CAD3DGraph graph, bool initializeLater) : base(uid, name, 
                origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater)
        {
            FileLabel = "GWBCGeometryNode";
            Role = CAD3DGraph.GWBC_ROLE;
        }

        public override void ApplyProperty(Stage s, PropertyData p)
        {
            base.ApplyProperty(s, p);
        }
        public override void ApplyPropertyForAllStages(PropertyData p)
        {
            // Returns without applying, so stage-wide application leaves this node unchanged;
            // ApplyProperty for a single stage still reaches the base.
            return;
        }

        }

    }
