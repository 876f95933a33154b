/*
 * Graph node for a point set. It takes its role from CAD3DGraph.PWP_POINT_SET and its file label
 * from NodeFileLabel. It reports the water group name as its group role, so it is grouped with
 * other water items.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class PWPPointSetNode : PrimitiveGeomNode, ISpecialPrimitiveGeomNode
    {
        public const string NodeFileLabel = "PWPPointSetNode";
        public bool aux_reuse;
        public PWPPointSetNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph) :
                    base(uid, name, origEnt, cleanEnt, graph, false, true, null)
        {
            Role = CAD3DGraph.PWP_POINT_SET;
            FileLabel = NodeFileLabel;
        }

        public string GroupRole
        {
            get
            {
                return CAD3DGraph.WATER_GROUP_NAME;
            }
        }

        public override string GetGroupRole()
        {
            return GroupRole;
        }
    }
}
