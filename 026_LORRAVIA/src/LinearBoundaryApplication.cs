/*
 * Boundary application along a run of polylines, stored as an ordered list of attachments that are
 * either polyline vertices or points on segments. FinishApplicationConstruction turns an
 * interactive construction into attachments, and BeginApplicationEdit does the reverse.
 * GetPolyline reads the construction while one is in progress and the attachments otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LORRAVIA
{
	public class LinearBoundaryApplication : BoundaryApplication {
		public LinearBoundaryApplication ( ICAD2DStagedProject project ) : base( project ) {}
		public LinearBoundaryApplication ( BoundaryApplication other ) : base( other ) {}
		public LinearBoundaryApplication() { }
		public override object Clone() => new LinearBoundaryApplication( this );

		public override void FinishApplicationConstruction() {
			Action<Polyline2DNode, int, LORRAVIA2DPoint> setupPoint = (node, segmentIndex, point) => {
				getSegmentInfo( point, segmentIndex, node.Polyline, out int newVertexInCurveIndex, out double t );

				// A non-negative index means the point falls on an existing vertex; otherwise it
				// is stored on the segment with parameter t.
				if ( newVertexInCurveIndex >= 0 ) {
					_boundaryAttachments.Add( new BoundaryVertexAttachment( Tuple.Create( node, newVertexInCurveIndex ) ) );
				}
				else {
					_boundaryAttachments.Add( new BoundaryPointOnSegmentAttachment( Tuple.Create( node, segmentIndex ), t ) );
				}
			};

			_boundaryAttachments.Clear();
			setupPoint( BoundaryConstruction.FirstPointNode, BoundaryConstruction.FirstPointSegmentIndex, BoundaryConstruction.FirstPoint );

			// Example: with three selected vertices, entries 1 and 2 are added between the two end
			// points, giving four attachments; entry 0 is not used here.
			for ( int v = 1; v < BoundaryConstruction.SelectedVertices.Count; v++ ) {
				GluePoly.PolylineSegment seg = BoundaryConstruction.SegmentsToCheck[BoundaryConstruction.SelectedSegments[v - 1]];
				setupPoint( seg.PolylineNode, seg.SegmentIndex, BoundaryConstruction.SelectedVertices[v] );
			}

			setupPoint( BoundaryConstruction.SecondPointNode, BoundaryConstruction.SecondPointSegmentIndex, BoundaryConstruction.SecondPoint );

			if ( BoundaryConstruction.IsConstructionReversed ) {
				_boundaryAttachments.Reverse();
			}

			resetListenersForAttachedNodes();

			base.FinishApplicationConstruction();
		}

		public override void BeginApplicationEdit( bool editingFirstPoint ) {
			// Read before _isConstructing is set, so this comes from the stored attachments rather
			// than from the new construction.
			List<LORRAVIA2DPoint> vertices = GetPolyline().Points;

			_isConstructing = true;
			initializeBoundaryConstruction();
			BoundaryConstruction.IsConstructionReversed = editingFirstPoint;

			// Editing the first point reverses the list so that end is fed last. Example: A, B, C
			// becomes C, B, A, with C the permanent first point and A the last second point.
			// FinishApplicationConstruction then reverses the attachments back to A, B, C.
			if ( BoundaryConstruction.IsConstructionReversed ) {
				vertices.Reverse();
			}

			BoundaryConstruction.SetFirstPointPermanent( vertices.First() );

			for ( int p = 1; p < vertices.Count; p++ ) {
				BoundaryConstruction.SetSecondPoint( vertices[p] );
			}
		}

		public void SetOnVertices( List<Tuple<Polyline2DNode, int>> vertices ) {
			_boundaryAttachments.Clear();

			for ( int i = 0; i < vertices.Count; i++ ) {
				_boundaryAttachments.Add( new BoundaryVertexAttachment( vertices[i] ) );
			}

			resetListenersForAttachedNodes();
		}

		public LORRAVIA2DPolyline GetPolyline() {
		
			if ( _isConstructing ) {
				return BoundaryConstruction.GetPolyline();
			}

			List<LORRAVIA2DPoint> vertices = new List<LORRAVIA2DPoint>( _boundaryAttachments.Count );

			foreach ( var attach in _boundaryAttachments ) {
				vertices.Add( attach.GetVertex() );
			}

			return new LORRAVIA2DPolyline( vertices, false );
		}
	}
}
