/*
 * Checks that every polyline of the secondary types lies inside the first polyline of the primary
 * types, and reports the first one that does not. RulePasses first tests each inner vertex against
 * the outline. It then cleans copies of both polylines, passes them through IntersectPolylines,
 * and tests the midpoint of every inner segment, excusing a segment that runs along an outline
 * edge. Only the first primary node is used as the outline. The check stops at the first failing
 * polyline, so at most one message is added per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;

namespace LORRAVIA {
    public class CompletelyInsidePolygonRule : CAD2DGeometryCheckRule {
        /// <summary>
        /// Primary types are the outlines to test against, and secondary types are the polylines
        /// that must lie inside them; each bool list says whether subtypes of the matching type are
        /// included.
        /// </summary>
        public CompletelyInsidePolygonRule(IList<TypeInfo> typesToClipTo, IList<TypeInfo> typesToClip, IList<bool> includeSubTypes = null, IList<bool> includeSecondarySubTypes = null) {
            AddPrimaryNodeTypeList(typesToClipTo, includeSubTypes);
            AddSecondaryNodeTypeList(typesToClip, includeSecondarySubTypes);
        }

        protected override bool IsCorrectNodeType(TypeInfo type) {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode))) {
                return true;
            }
            return false;
        }

        public override bool RulePasses(CAD2DProject cadProject, List<RuleErrorMessage> errorMessages) {
            CAD2DDatabase cadDatabase = cadProject?.Database;
            var primaryNodes = RetrievePrimaryNodes(cadDatabase).OfType<Polyline2DNode>().ToList();
            var secondaryNodes = RetrieveSecondaryNodes(cadDatabase).OfType<Polyline2DNode>().ToList();
            // With no outline there is nothing to test against, so the rule passes even when there
            // are secondary polylines.
            if (primaryNodes.Count == 0) {
                return true;
            }
            // The tolerance is taken from the outlines and passed back in with the inner
            // polylines, so both sets of nodes shape the single epsilon used by every comparison
            // below.
            double epsilon = GetEpsilon(primaryNodes);
            epsilon = GetEpsilon(secondaryNodes, epsilon);
            Polyline2DNode firstPolyNode = primaryNodes.FirstOrDefault();
            if (firstPolyNode == null) {
                return true;
            }
            LORRAVIA2DPoint errSourceEntityLocation = null;

            bool entirePasses = true;
            // Both inside tests run against these raw outline points, not against the cleaned
            // outline copy made later.
            var pbcOuterPolyline = firstPolyNode.Polyline.Points;
            foreach (Polyline2DNode subPolyNode in secondaryNodes) {
                Polyline2D subPolyTmp = subPolyNode.Polyline;
                var pbcInnerPolyline = subPolyTmp.Points;
                if (entirePasses) {
                    for (int subPoint = 0; subPoint < pbcInnerPolyline.Count; subPoint++) {
                        // Vertex step: the first vertex found outside, tested with
                        // kInclChk_BndryOneStartDoAll, becomes the error location. Vertices alone
                        // cannot prove containment, since an edge between two inside vertices can
                        // still leave a concave outline, so the segment step follows.
                        if (!BCGeometry.InsidePolygon(pbcInnerPolyline.ElementAt(subPoint).X, pbcInnerPolyline.ElementAt(subPoint).Y, pbcOuterPolyline, BCGeometry.eBCEdgeFlags.kInclChk_BndryOneStartDoAll, epsilon)) {
                            entirePasses = false;
                            errSourceEntityLocation = pbcInnerPolyline.ElementAt(subPoint);
                            break;
                        }
                    }
                }
                if (entirePasses) {
                    // Sometimes the vent polylines have nearly-coincident vertices
                    // Remove them before checking for intersections
                    List<LORRAVIA2DPoint> simplifiedPoints;

                    // When simplification succeeds, the simplified points replace the polyline,
                    // vertices closer than epsilon are merged and the vertices are reordered.
                    // Otherwise a plain copy is made, so the node's own polyline is never changed
                    // by the steps below.
                    if (CAD2DGeometryRuleHelpers.get_simplified_polyline(subPolyTmp, out simplifiedPoints)) {
                        subPolyTmp = new LORRAVIA2DPolyline(simplifiedPoints, subPolyTmp.IsPolygon);
                        CAD2DGeometryRuleHelpers.RemoveDuplicateVertices(subPolyTmp, epsilon);
                        (subPolyTmp as LORRAVIA2DPolyline).OrderVertices();
                    } else {
                        subPolyTmp = new LORRAVIA2DPolyline(subPolyTmp.Points, subPolyTmp.IsPolygon);
                    }

                    // The outline copy goes through the same duplicate removal and ordering as the
                    // inner copy; the outline node itself is left untouched.
                    LORRAVIA2DPolyline periphPoly = new LORRAVIA2DPolyline(firstPolyNode.Polyline.Points, firstPolyNode.Polyline.IsPolygon);
                    CAD2DGeometryRuleHelpers.RemoveDuplicateVertices(periphPoly, epsilon);
                    periphPoly.OrderVertices();
                    
                    VertexIntersectionMapper pvimOuter;
                    // The inner copy goes first in the list; the point lists below are read from
                    // both copies only after this call.
                    CAD2DGeometryRuleHelpers.IntersectPolylines(new List<Polyline2D>() { subPolyTmp, periphPoly },
                                                  epsilon, out pvimOuter);

                    // Each vertex once (no closing vertex): the loops below wrap to vertex 0
                    // themselves, and a repeated vertex 0 would give a zero-length segment and
                    // hide the outline edge that ends at it.
                    var pbcVentNewPolyline = subPolyTmp.PointsForDrawing;
                    var pbcPeriphNewPolyline = periphPoly.PointsForDrawing;
                    //each check relies on previous segment being checked as pass
                    //can be shown that if segment intersects, the segment on either side is guaranteed to be fail
                    //because our previous segment is check as pass by isomorphism (or "known" if first segment), are sufficient condition to detect all intersections is to only check for cases where previous segment passes
                    {
                        // Segment step: segment i runs from vertex prevI to vertex i, and its
                        // midpoint is tested. For an open polyline, i = 0 has no segment and is
                        // skipped; for a closed one it pairs with the last vertex. Example: a
                        // closed square with vertices 0..3 gives the midpoints of 3-0, 0-1, 1-2
                        // and 2-3.
                        for (int i = 0; i < pbcVentNewPolyline.Count(); ++i) {
                            int prevI = i - 1;
                            if (i == 0) {
                                if (!subPolyTmp.IsPolygon) {
                                    continue;
                                } else {
                                    prevI = CollectionUtil.UpperBound(pbcVentNewPolyline);
                                }
                            }
                            var vent3 = LORRAVIA2DPoint.AverageOf(pbcVentNewPolyline.ElementAt(i), pbcVentNewPolyline.ElementAt(prevI));

                            // Midpoints are tested with kInclChk_None rather than the vertex
                            // step's flag; a failing midpoint fails the polyline unless its
                            // segment matches an outline edge.
                            if (!BCGeometry.InsidePolygon(vent3.X, vent3.Y, pbcOuterPolyline, BCGeometry.eBCEdgeFlags.kInclChk_None, epsilon)) {
                                entirePasses = false;
                                // find out if we are on vertex of subpoly that connects to vertex of outer polygon
                                // if so, easily fixed
                                int indexOfVertexOfSubPolyThatConnectsToOuter = -1;
                                // Takes the first outline vertex that equals the segment's end
                                // vertex i within epsilon.
                                for (int j = 0; j < pbcPeriphNewPolyline.Count; ++j) {
                                    if (BCGeometry.PointsEqual(pbcVentNewPolyline.ElementAt(i).X, pbcVentNewPolyline.ElementAt(i).Y, pbcPeriphNewPolyline.ElementAt(j).X, pbcPeriphNewPolyline.ElementAt(j).Y, epsilon)) {
                                        indexOfVertexOfSubPolyThatConnectsToOuter = j;
                                        break;
                                    }
                                }
                                if(indexOfVertexOfSubPolyThatConnectsToOuter != -1) {
                                    // The outline index before j wraps to the last vertex when j
                                    // is 0, mirroring prevI on the inner side.
                                    int prevIndexOfVertexOfSubPolyThatConnectsToOuter = indexOfVertexOfSubPolyThatConnectsToOuter == 0 ? CollectionUtil.UpperBound(pbcPeriphNewPolyline) : indexOfVertexOfSubPolyThatConnectsToOuter - 1;
                                    // The segment is excused only when it runs the same way as the
                                    // outline edge, with inner vertex prevI equal to outline
                                    // vertex j-1; an edge shared in the opposite direction is not
                                    // matched here.
                                    if (BCGeometry.PointsEqual(pbcVentNewPolyline.ElementAt(prevI).X, pbcVentNewPolyline.ElementAt(prevI).Y, pbcPeriphNewPolyline.ElementAt(prevIndexOfVertexOfSubPolyThatConnectsToOuter).X, pbcPeriphNewPolyline.ElementAt(prevIndexOfVertexOfSubPolyThatConnectsToOuter).Y, epsilon)) {
                                        entirePasses = true;
                                        errSourceEntityLocation = pbcVentNewPolyline.ElementAt(prevI);
                                    }
                                }
                                // A failure that was not excused ends the segment loop, and
                                // entirePasses stays false for the report below.
                                if (!entirePasses) {
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!entirePasses) {
                    if (errorMessages != null) {
                        // The location falls back to vertex 0 of the node's own polyline when no
                        // vertex was recorded; the outer loop then stops, so later secondary
                        // polylines are not checked.
                        LORRAVIA2DPoint blah = errSourceEntityLocation ?? subPolyNode.Polyline?.GetVertex(0);
                        errSourceEntityLocation = blah;
                        errorMessages.Add(new RuleErrorMessage($"{subPolyNode.Name} must be completely inside {firstPolyNode.Name}", subPolyNode, errSourceEntityLocation));
                    }
                    break;
                }
            }
            // True when there is no outline, no secondary polyline, or every secondary polyline
            // passed both steps.
            return entirePasses;
        }
    }
}
