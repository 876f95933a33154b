/*
 * Tells whether a node is its Examine3ModelGraph's ground surface node; a node in any other graph
 * gives false.
 */
using LORRAVIA;

namespace Examine3 {
    public static class Examine3GeometryNodeExtension {
        public static bool IsGroundSurface(this GeometryNode node) {
            return node.GeomGraph is Examine3ModelGraph eng3DG && node == eng3DG.GroundSurfaceNode;
        }
    }
}
