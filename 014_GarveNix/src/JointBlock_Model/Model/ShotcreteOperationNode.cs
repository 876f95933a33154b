/*
 * Turns a shotcrete application into child geometry nodes: perform drops any earlier children and
 * adds one ShotcreteGeometryNode per applied piece of geometry. Each child gets a fresh GUID and a
 * name built from the applied property's name. The imprint operand, imprint nodes and wizard
 * parameters are kept in public fields for other code, and perform does not read them.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Applies shotcrete to faces: one shotcrete node per face applied to.
    /// </summary>
    public class ShotcreteOperationNode : PropertyApplicatorNode
    {
        public GeometryNode imprint_operand;

        public List<GeometryNode> imprint_nodes;

        public BCApplicationWizardParameters bc_application_parameters;

        public ShotcreteOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> faces, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph,
            GeometryNode imprint_operand_ = null, List<GeometryNode> imprint_nodes_ = null, BCApplicationWizardParameters params_ = null)
            : base(uid, name, geometryNodes, faces, appliedProperty, duration, graph)
        {
            FileLabel = "ShotcreteOperationNode";
            imprint_operand = imprint_operand_;
            imprint_nodes = imprint_nodes_;
            bc_application_parameters = params_;
        }

        public override bool perform()
        {
            // Clearing first makes perform repeatable, so running it again replaces the children
            // rather than adding a second set beside them.
            clearChildren();
            foreach (Tuple<Entity, EntityLevel, List<int>> geom in AppliedGeometry)
            {
                // A new GUID per piece means two pieces, or two runs, never share a child UID.
                string uid = Guid.NewGuid().ToString();
                string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, AppliedProperty.Name);
                addChild(new ShotcreteGeometryNode(uid, name, this, geom, false));
            }
            return true;
        }
    }
}
