/*
 * Rule that cuts polylines of the secondary types against each polygon among the primary types and
 * keeps only the pieces inside. Execute clips every secondary against each primary polygon and
 * adds the created pieces as nodes. It then moves vertex connections from each original onto its
 * pieces through the returned index maps. Finally it removes every original that produced at least
 * one piece, together with its connections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{

    public class ClipPolylinesRule : CAD2DGeometryFixRule
    {
        /// <summary>
        /// typesToClipTo are the primary types that act as boundaries; typesToClip are the
        /// secondary types that get cut.
        /// </summary>
        public ClipPolylinesRule(IList<TypeInfo> typesToClipTo, IList<TypeInfo> typesToClip, IList<bool> includeSubTypes = null, IList<bool> includeSecondarySubTypes = null)
        {
            AddPrimaryNodeTypeList(typesToClipTo, includeSubTypes);
            AddSecondaryNodeTypeList(typesToClip, includeSecondarySubTypes);
        }

        protected override bool IsCorrectNodeType(TypeInfo type)
        {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode)))
                return true;
            return false;
        }

        override public void Execute(CAD2DProject cadProject)
        {
            var database = cadProject.Database;
            var polysFromPrimaryNodes = RetrievePrimaryNodes(database).OfType<Polyline2DNode>().ToList();
            var polysFromSecondaryNodes = RetrieveSecondaryNodes(database).OfType<Polyline2DNode>().ToList();

            if (!polysFromPrimaryNodes.Any() || !polysFromSecondaryNodes.Any())
                return;

            // eps is taken from the primary nodes only.
            double eps = CAD2DGeometryRule.GetEpsilon(polysFromPrimaryNodes);

            var new_resulting_polys = new List<Polyline2DNode>();
            var remapInfo = new List<(Polyline2DNode, Polyline2DNode, Dictionary<int, int>)>();
            var bHasIntersection = new bool[polysFromSecondaryNodes.Count];


            foreach (var poly in polysFromPrimaryNodes)
            {
                // Open primary polylines are skipped; only polygons clip.
                if (poly.Polyline.IsPolygon)
                {
                    var pts = new List<LORRAVIA2DPoint>();
                    var polyLocal = poly.Polyline;
                    var result = CAD2DGeometryRuleHelpers.get_simplified_polyline(poly.Polyline, out pts);
                    // If simplification fails, the unsimplified polyline is used as the boundary.
                    if (result)
                    {
                        polyLocal = new LORRAVIA2DPolyline(pts, poly.Polyline.IsPolygon);
                    }

                    foreach (var intersectingPoly in polysFromSecondaryNodes)
                    {
                        int nCountResult = new_resulting_polys.Count;

                        CAD2DGeometryRuleHelpers.Helper_ClipPolylineToPolygon(intersectingPoly, polyLocal, cadProject, eps, ref new_resulting_polys, ref remapInfo);

                        // A secondary counts as clipped only when pieces were created; one lying
                        // fully inside, or with no inside edge, adds none and stays as it is.
                        bool bWasClipped = !(new_resulting_polys.Count == nCountResult);

                        // Flags accumulate over all primaries, so one secondary can yield pieces
                        // from several polygons.
                        bHasIntersection[polysFromSecondaryNodes.IndexOf(intersectingPoly)] |= bWasClipped;
                    }
                }

            }

            if (new_resulting_polys.Count > 0)
            {
                cadProject.Database.AddNodes(new_resulting_polys, false);

                // Connections are moved onto the pieces before the originals are removed, while
                // they still refer to the original nodes.
                foreach (var r in remapInfo)
                {
                    foreach (var v in r.Item3)
                    {
                        cadProject.VertexConnections.UpdateVertexConnections(Tuple.Create(r.Item1, v.Key), Tuple.Create(r.Item2, v.Value));
                    }
                }
            }

            for (int i = 0; i < polysFromSecondaryNodes.Count; i++)
            {
                if (bHasIntersection[i])
                {
                    cadProject.Database.RemoveNode(polysFromSecondaryNodes[i], false);
                    cadProject.VertexConnections.RemoveConnectionsForNode(polysFromSecondaryNodes[i]);
                }
            }
        }
    }
}
