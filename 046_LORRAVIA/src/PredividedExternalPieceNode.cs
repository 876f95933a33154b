/*
 * Primitive geometry node for a piece of an external volume that was divided beforehand.
 * ExternalPresplittedNode takes these nodes as parents and copies each one into a child. The
 * shorter constructor passes a null label.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;

namespace LORRAVIA
{
    public class PredividedExternalPieceNode : PrimitiveGeomNode
    {

        public PredividedExternalPieceNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, origEnt, cleanEnt, null, graph, initializeLater)
        {
            FileLabel = "PredividedExternalPieceNode";
        }

        public PredividedExternalPieceNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, true, initializeLater, null, null, null)
        {
            FileLabel = "PredividedExternalPieceNode";
        }
    }
}
