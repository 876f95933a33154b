using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace LORRAVIA
{
	/// <summary>
	/// This rule is a fix rule. Fix rules fix some aspect of the geometry. 
	/// 
	/// The first primary node check is created so that the very first node checked, by default, is the entire database.
	/// 
	/// For this particular rule, the first node, the database, is checked for every Polyline2DNode, and every bounding box ()
	/// that passes is either A) fixed, in this case, having its lines split and re-attached.
	/// 
	/// Most of the assumption is that Polyline2Ds that will be created are lines rather than polylines or polygons.
	/// </summary>
	public abstract class IntersectPolylinesRule : CAD2DGeometryFixRule
	{
		#region superclass overrides

		protected override bool IsCorrectNodeType(TypeInfo type)
		{
			if (type.IsOrIsSubclassOf(typeof(Polyline2DNode)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Executes this fix rule. Splits intersecting nodes, subdivides Intersecting 2D polyline, and updates connected vertices
		/// in project.
		/// </summary>
		/// <param name="cadProject"></param>
		public override void Execute(CAD2DProject cadProject)
		{
			CAD2DDatabase database = cadProject.Database;

			// grab all the line nodes
			List<Polyline2DNode> lineNodes = RetrievePrimaryNodes(database).OfType<Polyline2DNode>().ToList();

			// grab epsilon
			double epsilon = GetEpsilon(lineNodes);
			// Only nodes whose polyline is an Intersecting2DPolyline take part; other nodes are
			// skipped.
			List<Tuple<Polyline2DNode, Intersecting2DPolyline>> converted2DPolys = new List<Tuple<Polyline2DNode, Intersecting2DPolyline>>(lineNodes.Count);
			List<PolylineIntersectionPoints> pointSets = new List<PolylineIntersectionPoints>(lineNodes.Count);

			foreach (Polyline2DNode line in lineNodes)
			{
				Intersecting2DPolyline converted2DPoly = line.Polyline as Intersecting2DPolyline;
				if(converted2DPoly != null)
				{
					converted2DPolys.Add(new Tuple<Polyline2DNode, Intersecting2DPolyline>(line, converted2DPoly));
					pointSets.Add(new PolylineIntersectionPoints(converted2DPoly, line));
				}
			}

			//perform actual intersections
            VertexIntersectionMapper intersectionMapper;

			// Intersection points are added in place, using the largest tolerance among the nodes,
			// and vertex connections are recorded in the project.
			CAD2DGeometryRuleHelpers.IntersectPolylinePoints(pointSets, epsilon, out intersectionMapper, cadProject.VertexConnections);

			//update original polylines
			foreach(Tuple<Polyline2DNode, Intersecting2DPolyline> converted in converted2DPolys)
			{
                //forces update to visuals since points were added outside of polylinenode class
                converted.Item1.ForceVisualizationUpdate();
            }
        }

		#endregion

		#region constructor
        protected IntersectPolylinesRule() : base()
        {
            
        }
		#endregion
	}

	/// <summary>
	/// Intersects all lines.
	/// </summary>
	public class IntersectAllPolylinesRule : IntersectPolylinesRule
	{
		public IntersectAllPolylinesRule() : base()
		{
			AddPrimaryNodeType(typeof(Polyline2DNode).GetTypeInfo(), true);
		}
	}
}
