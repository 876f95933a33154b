/*
 * Rebuilds the force diagrams on the bolt nodes of a 3D graph for one slip surface's results. For
 * each bolt geometry node it clears the old diagrams and matches each bolt line to a result by UID
 * and end points. It adds a diagram for each match, refreshes the node's view, and finally hands
 * the graph to the base class's assign_bolt_force_diagram.
 */
using System.Collections.Generic;
using System.Linq;


using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3 { 
    public class SlideBoltResults : BoltResults {
        public SlideBoltResults(){ }


        public void update_bolt_force_diagrams_for_specific_slip_surface(CAD3DGraph graph, SurfaceResults results) {
            List<SingleBoltResult> res = results.rspile_bfd;

            // ToList takes a snapshot of the matching nodes before the loop starts.
            foreach (SlideBoltGeometryNode bolt_pattern in graph.Nodes.Where(x => x is SlideBoltGeometryNode).ToList()) {
                
                SlideBoltGeometryNode reinf_pattern = bolt_pattern;
                reinf_pattern.ClearBoltForceDiagrams();
                // just update force element for each existing reinforcemnt line
                for (int index = 0; index < reinf_pattern.StartLocations.Count; index++) {
                    Point3D start = reinf_pattern.StartLocations[index];
                    Point3D end = reinf_pattern.GetEndLocation(index);
                    // A result is used only if it has the node's UID and both of its end points
                    // lie within the tolerance of this line's end points. The first result that
                    // matches is used, and a line with no match gets no diagram.
                    for (int k = 0; k < res.Count; k++) {
                        if (reinf_pattern.UID == res[k].UID) {
                            double distance_start = Point3D.DistanceSquared(start, res[k].bolt_start);
                            double distance_end = Point3D.DistanceSquared(end, res[k].bolt_end);
                            // The tolerance is compared with squared distances, so no square roots
                            // are taken.
                            if (distance_start < 1.490116119385e-08 && distance_end < 1.490116119385e-08) {
                                reinf_pattern.AddNewBoltForceDiagram(start, res[k]);
                                break;
                            }
                        }
                    }
                }
                reinf_pattern.UpdateBoltForceDiagramView();
            }

            assign_bolt_force_diagram(graph);
        }
    }
}
