/*
 * Acts as a geometry repair node that simplifies the triangulation of its target entities. It
 * passes the geometry settings, the entities to fix and the background worker to GeometrySimplify.
 */
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using IGLUtil;

namespace LORRAVIA {
    public class SimplifyTriangulationOperationNode : GeometryRepairOperationNodeBase {

        public SimplifyTriangulationOperationNode(string uid, string name, GeometrySettings geomSettings, IList<EntityToFix> toFix, bool addParents, CAD3DGraph graph, RFCBackgroundWorker bw) 
            : base(uid, name, geomSettings, toFix, addParents, graph, bw) {
            NodeType = "SimplifyTriangulationOperation";
            FileLabel = "SimplifyTriangulationOperationNode";
        }

        protected override bool doFix() {
            // The simplify call's boolean result is returned directly as the fix outcome.
            return GeometrySimplify.simplify(GeomSettings, ToFix, _bw);
        }
    }
}
