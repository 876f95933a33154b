/*
 * Operation node that turns one beam or PFP geometry node into a contour result node. That
 * geometry node is its only parent. perform clears the children; for a beam parent it first
 * gathers sorted sections through BFPContourOperationNode.gatherSections, and it then adds one
 * MultiBFPContourGeometryNode named after the parent. The sections are exposed by segment index as
 * node lists or mesh points, while for a PFP parent the piece count comes from its locations.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using devDept.Geometry;


namespace RS3
{
	public class MultiBFPContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf 
	{
		/// <summary>
		/// The beam and PFP constructors both forward to the base-typed constructor, which makes
		/// the given node this node's parent.
		/// </summary>
		public MultiBFPContourOperationNode(string uid, string name, BeamGeometryNode beamGeometryNode, 
			ResultsBeamsForepolesPilesMetaData bfpsResultsMetaData, CAD3DGraph graph)
			: this(uid, name, ( BoundaryApplicationGeometryNode ) beamGeometryNode,  bfpsResultsMetaData, graph)
		{
		}
		public MultiBFPContourOperationNode(string uid, string name, PFPGeometryNode pfpGeometryNode, 
			ResultsBeamsForepolesPilesMetaData bfpsResultsMetaData, CAD3DGraph graph)
			:this(uid, name, ( BoundaryApplicationGeometryNode ) pfpGeometryNode, bfpsResultsMetaData, graph)
		{
		}
		public MultiBFPContourOperationNode( string uid, string name, BoundaryApplicationGeometryNode bfpGeometryNode,
			ResultsBeamsForepolesPilesMetaData bfpsResultsMetaData, CAD3DGraph graph)
			: base(uid, name, graph)
		{
			FileLabel = "MultiBFPContourOperationNode";

			Role = CAD3DGraph.QUERY_ROLE;
            BeamsForepolesPilesResultsMetaData = bfpsResultsMetaData;

            addParent(bfpGeometryNode);
		}
		public override bool perform()
		{
			clearChildren();

			if ( BeamNode != null )
			{
				// Do once to gather data and store in _sortedNodes
				gatherSections();
			}

			MultiBFPContourGeometryNode mbcn = new MultiBFPContourGeometryNode( MultiBFPContourGeometryNode.getBFPContourGeometryNodeID(BFPNode ), BFPNode.Name + " Results", GeomGraph, this, false ); 
			addChild( mbcn );

			return true;
		}
		/// <summary>
		/// BeamNode and PFPNode return null when the parent is of the other type, while BFPNode
		/// casts directly and throws if the parent is neither.
		/// </summary>
		public BeamGeometryNode BeamNode
		{
			get
			{
				return Parents[0] as BeamGeometryNode;
			}
		}
		public PFPGeometryNode PFPNode
		{
			get
			{
				return Parents[0] as PFPGeometryNode;
			}
		}
		public BoundaryApplicationGeometryNode BFPNode
		{
			get
			{
				return ( BoundaryApplicationGeometryNode ) Parents[0];
			}
		}

		public ResultsBeamsForepolesPilesMetaData BeamsForepolesPilesResultsMetaData { get; private set; }

		private void gatherSections()
		{
			_sortedNodes = BFPContourOperationNode.gatherSections( BeamsForepolesPilesResultsMetaData, BFPNode );
		}

		// Returns the number of segments
		public int getNumSegments()
		{
			int numSegments = 0;
			if ( _sortedNodes != null )
			{
				numSegments = _sortedNodes.Count;
			}
			return numSegments;
		}

		/// <summary>
		/// An index outside the gathered sections yields an empty list rather than an exception.
		/// </summary>
		public IReadOnlyList<ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP> getNodesInSegment( int segmentIndex)
		{
			IReadOnlyList<ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP> section;
			if( _sortedNodes.ValidIndex( segmentIndex ) )
			{
				section = _sortedNodes[segmentIndex];
			}
			else{
				section = new List<ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP>();
			}
			return section;
		}

		public static List<Point3D> getBeamSectionsSegments( MultiBFPContourOperationNode parentOperation, int segmentIndex )
		{
			List<Point3D> segment = new List<Point3D>();

			IReadOnlyList<ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP> beamSection = parentOperation.getNodesInSegment( segmentIndex );
			for( int i = 0; i < beamSection.Count; ++i )
			{
				// Convert FE ID to vertex id
				ulong vertexID = ( ulong ) ( beamSection[i].nodeID ) - 1;
				Point3D pt = parentOperation.BeamsForepolesPilesResultsMetaData.CachedResults.getMeshPoint( vertexID );
				segment.Add( pt );
			}

			return segment;
		}

		/// <summary>
		/// A PFP parent counts its locations; a beam counts gathered segments, which is 0 until
		/// perform has run.
		/// </summary>
		public int getNumContiguousPieces()
		{
			int numPieces = 0;
			if ( BeamNode == null )
			{
				numPieces = PFPNode.getNumLocations();
			}
			else
			{
				numPieces = getNumSegments();
			}
			return numPieces;
		}

		public static string getBFPContourOperationNodeID( BoundaryApplicationGeometryNode bfpNode )
		{
			return BFPContourOperationNode.getBFPContourOperationNodeID( bfpNode );
		}

		private List<List<ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP>> _sortedNodes ;

	}
}
