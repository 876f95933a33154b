/*
 * Rule that deletes polylines of the secondary types that neither cross nor lie inside a boundary
 * polygon. The first primary node is the boundary and is simplified when possible. Each secondary
 * is tested with Helper_InsideOrCrossingPolygon as an inside check with errors skipped. All
 * failing polylines are removed in one call.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    public class DeletePolylineOutsideBoundaryRule : CAD2DGeometryFixRule
    {
        public DeletePolylineOutsideBoundaryRule(TypeInfo typeToClipTo, IList<TypeInfo> typesToClip, IList<bool> includeSecondarySubTypes = null)
        {
            AddPrimaryNodeTypeList(new List<TypeInfo>() { typeToClipTo });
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

            // With no boundary nothing is deleted; an empty secondary list just gives an empty
            // delete group.
            if (polysFromPrimaryNodes.Count == 0)
                return;

            double eps = CAD2DGeometryRule.GetEpsilon(polysFromPrimaryNodes);
            eps = CAD2DGeometryRule.GetEpsilon(polysFromPrimaryNodes, eps);

            // Only the first primary node is used, even when several match.
            Polyline2DNode pExternalPolyNode = polysFromPrimaryNodes.FirstOrDefault();
            Polyline2D pSimplifiedExternal = pExternalPolyNode.Polyline;
            var pts = new List<LORRAVIA2DPoint>();
            var result = CAD2DGeometryRuleHelpers.get_simplified_polyline(pExternalPolyNode.Polyline, out pts);
            if (result)
            {
                pSimplifiedExternal = new LORRAVIA2DPolyline(pts, pExternalPolyNode.Polyline.IsPolygon);
            }

            var deleteGrp = new List<Polyline2DNode>();

            foreach (var poly in polysFromSecondaryNodes)
            {
                // The two true arguments request an inside check without error messages; the
                // boundary node itself passes if it is also a secondary.
                bool insideOrCrossing = CAD2DGeometryRuleHelpers.Helper_InsideOrCrossingPolygon(pExternalPolyNode, pSimplifiedExternal, poly, eps, true, true, out string msg);
                if (!insideOrCrossing)
                    deleteGrp.Add(poly);
            }

            if (deleteGrp.Count > 0)
            {
                cadProject.Database.RemoveNodes(deleteGrp, false);
            }
        }
    }
}
