using EyeshotExtensions;
using System;
using System.Collections.Generic;
using LORRAVIA;
using Tooler;
using DFN3DModel;
using UnitParsingConverter;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.IO.Compression;


namespace RS3
{
	public class RS3LoadOperationNode : LoadOperationNode
	{
        public LORRAVIA.GeometryNode imprint_operand;
		public List<LORRAVIA.GeometryNode> imprint_nodes;
        public BCApplicationWizardParameters bc_application_parameters;

		public RS3LoadOperationNode(
			string uid, 
			string name, 
			IList<GeometryNode> geometryNodes,
			IList<EntityPiece> subEntities,
			PropertyData appliedProperty,
			BoundaryApplicationDuration duration,
			CAD3DGraph graph,
			GeometryNode imprint_operand_=null,
			List<GeometryNode> imprint_nodes_=null,
            BCApplicationWizardParameters params_=null)
			: base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
		{
            this.imprint_operand = imprint_operand_;
			this.imprint_nodes = imprint_nodes_;
            this.bc_application_parameters = params_;
		}

		/// <summary>
		/// Rebuilds the children from scratch each time, one LoadGeometryNode per applied entity.
		/// </summary>
		public override bool perform()
		{
			//Delete old children
			this.clearChildren();

			// Assumes AppliedProperty is an RS3LoadConditions; any other type leaves load null and
			// the next line throws.
			var load = AppliedProperty as RS3LoadConditions;

			//compute the magnitudes for coloring
			GeomGraph.Magnitudes[UID] = (load.LoadTypeIndex == LORRAVIA.LoadConditions.LoadType.SPRING) ? 0.0 : load.greatestMagnitude();

			foreach (var entity in AppliedGeometry)
			{
				// Fresh uid per child, so repeated performs never reuse ids; names are made unique
				// against the graph.
				string uid = Guid.NewGuid().ToString();
				string name = AppliedProperty.Name;
				name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, name);

				/*
				 * Make the LoadGeometryNode, converting the dynamic geometry in 
				 * into an immutable geometry node.
				 * Because we assume that we are only here after a CreateLoadOperation,
				 * there is no reason to preserve passed in assignments.  Thus,
				 * we can ignore preserveAssignments.
				 */
				var child = new LoadGeometryNode(uid, name, this, entity, load, true);

				//Add the LoadGeometryNode to this node in the load tree
				this.addChild(child);
			}
			//update global geometry properties
			GeomGraph.computeScaleFactors(true);
			return true;
		}
	}
}
