/*
 * Predivided external piece with its own file label. Both constructors pass straight through to
 * PredividedExternalPieceNode and change only FileLabel.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    public class RS2SplittedNode : PredividedExternalPieceNode
    {

        public RS2SplittedNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, graph, initializeLater)
        {
            FileLabel = "RS2SplittedNode";
        }

        public RS2SplittedNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, initializeLater)
        {
            FileLabel = "RS2SplittedNode";
        }
    }
}
