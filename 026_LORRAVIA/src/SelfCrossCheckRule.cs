/*
 * Two checks over polylines of the primary types; each returns false and adds one message for the
 * first failing node. NotCrossingSelfRule looks for a crossing between non-adjacent segments.
 * NotZeroAreaRule rejects open polylines, polylines with three or fewer points, and polygons whose
 * computed area is below 1e-9.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;

namespace LORRAVIA {
    public class NotCrossingSelfRule : CAD2DGeometryCheckRule {
        public NotCrossingSelfRule(IList<TypeInfo> types, IList<bool> includeSubTypes = null) {
            AddPrimaryNodeTypeList(types, includeSubTypes);
        }

        protected override bool IsCorrectNodeType(TypeInfo type) {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Segment v runs from vertex v to v+1 and is tested against every segment from v+2 on, so
        /// adjacent segments are never paired, except the closing segment with segment 0 in a
        /// polygon, which share vertex 0. For an open polyline the wrap-around segment is skipped,
        /// and three or fewer points return false before any test.
        /// </summary>
        private bool IsPolylineCrossingSelf(Polyline2D polyline, LORRAVIA2DPoint pt) {
            var vertices = polyline.Points;
            if (vertices.Count <= 3) {
                return false;
            }

            int x = CollectionUtil.UpperBound(vertices);

            double param0 = 0, param1 = 0;
            for (int v = 0; v < x; v++) {
                for (int v2 = v + 2; v2 < vertices.Count; v2++) {
                    int next_v2 = v2 < x ? v2 + 1 : 0;
                    if (next_v2 == 0 && !polyline.IsPolygon) {
                        break;
                    }
                    if (BCGeometry.CanLinesIntersect(vertices[v].X, vertices[v].Y, vertices[v + 1].X, vertices[v + 1].Y,
                            vertices[v2].X, vertices[v2].Y, vertices[next_v2].X, vertices[next_v2].Y, out param0, out param1, double.NaN)) {
                        // A hit counts only when the crossing lies strictly inside at least one
                        // segment, so segments that meet only at end points are not reported. The
                        // crossing point is written into pt, using param0 along segment v.
                        if ((param0 > 0 && param0 < 1) || (param1 > 0 && param1 < 1)) {
                            pt.Set(vertices[v].X + (param0 * (vertices[v + 1].X - vertices[v].X)),
                                vertices[v].Y + (param0 * (vertices[v + 1].Y - vertices[v].Y)));
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override bool RulePasses(CAD2DProject cadProject, List<RuleErrorMessage> errorMessages) {
            var cadDatabase = cadProject.Database;
            var poly_ents = RetrievePrimaryNodes(cadDatabase).OfType<Polyline2DNode>().ToList();
            // One point object serves every node; it is overwritten only on a hit and is used in
            // the message right after.
            LORRAVIA2DPoint pt = new LORRAVIA2DPoint();
            foreach (var ent in poly_ents) {
                if (IsPolylineCrossingSelf(ent.Polyline, pt)) {
                    if (errorMessages != null) {
                        errorMessages.Add(new RuleErrorMessage($"{ent.Name} must not cross itself.", ent, pt));
                    }
                    return false;
                }
            }
            return true;
        }
    }

    public class NotZeroAreaRule : CAD2DGeometryCheckRule {
        public NotZeroAreaRule(IList<TypeInfo> types, IList<bool> includeSubTypes = null) {
            AddPrimaryNodeTypeList(types, includeSubTypes);
        }

        protected override bool IsCorrectNodeType(TypeInfo type) {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode))){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Open polylines always fail, as do polygons with three or fewer points; otherwise the
        /// area from PolygonArea must reach 1e-9, an absolute limit that does not depend on the
        /// rule epsilon.
        /// </summary>
        private bool IsPolylineZeroArea(Polyline2D polyline) {
            var vertices = polyline.Points;
            if (!polyline.IsPolygon) {
                return true;
            }
            if (vertices.Count <= 3) {
                return true;
            }
            int x = CollectionUtil.UpperBound(vertices);
            BCGeometry.PolygonArea(polyline, out double area);
            return area < 1e-9;
        }

        public override bool RulePasses(CAD2DProject cadProject, List<RuleErrorMessage> errorMessages) {
            var cadDatabase = cadProject.Database;
            var poly_ents = RetrievePrimaryNodes(cadDatabase).OfType<Polyline2DNode>().ToList();
            foreach (var ent in poly_ents) {
                if (IsPolylineZeroArea(ent.Polyline)) {
                    if (errorMessages != null) {
                        // The error is placed at the second-to-last vertex.
                        errorMessages.Add(new RuleErrorMessage($"{ent.Name} must not have zero area.", ent, ent.Polyline?.GetVertex(ent.Polyline.GetNumVertices()-2)));
                    }
                    return false;
                }
            }
            return true;
        }
    }
}
