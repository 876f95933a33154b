/*
 * Rule run over a CAD project that removes each boundary application node whose attachments point
 * to a polyline node no longer in the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace LORRAVIA
{
	public class RemoveUnattachedBoundaryApplicationsRule : CAD2DGeometryFixRule {
		public RemoveUnattachedBoundaryApplicationsRule() {
			AddPrimaryNodeType( typeof(BoundaryApplicationNode).GetTypeInfo(), includeSubTypes: true );
			AddSecondaryNodeType( typeof(Polyline2DNode).GetTypeInfo(), includeSubTypes: true );
		}

		public override void Execute( CAD2DProject cadProject ) {
			var appNodes = RetrievePrimaryNodes( cadProject.Database ).Cast<BoundaryApplicationNode>();
			// A HashSet gives fast lookups while each application checks its attachments against
			// the existing polylines.
			var existingNodes = new HashSet<Polyline2DNode>( RetrieveSecondaryNodes( cadProject.Database ).Cast<Polyline2DNode>() );

			foreach ( var app in appNodes ) {
				if ( app.ApplicationDefinition.AnyAttachmentsToDeletedNodes( existingNodes ) ) {
					cadProject.Database.RemoveNode( app, false );
				}
			}
		}
	}
}
