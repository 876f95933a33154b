/*
 * A graph node for a point set that carries a discrete strength function. Construction fixes its
 * role and file label and stores the function. Both GroupRole and the GetGroupRole override report
 * the point-cloud surface data role.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Graphics;



namespace LORRAVIA
{
    public class DiscreteFunctionPointSetNode : PrimitiveGeomNode, ISpecialPrimitiveGeomNode
    {
        public DiscreteFunctionPointSetNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, DiscreteFunctionStrengthFunction func) : base(uid, name, origEnt, cleanEnt, graph, false, true, null)
        {
            Role = CAD3DGraph.DISCRETE_FUNCTION_POINT_SET;
            FileLabel = "DiscreteFunctionPointSetNode";
            this.Function = func;
        }

        public string GroupRole { get { return CAD3DGraph.POINT_CLOUD_SURFACE_DATA_ROLE; } }

        public override string GetGroupRole()
        {
            return GroupRole;
        }

        public DiscreteFunctionStrengthFunction Function { get; set; }
    }
}
