/*
 * Graph nodes for an FE model: a region-of-interest node that maps its field points to mesh
 * elements, tunnel geometry and sequence nodes, a node holding one user coordinate frame, and a
 * wick-drain node that cuts vertical drains into segments per tetrahedral element. For the region
 * of interest, the mesh is stored first (SetIntersectedGeometry) and the points are built by
 * ConstructFieldPoints. Whichever of these happens second runs IntersectWithMesh, which fills one
 * element-ID array per clean field point. FEMeshIntersect indexes every tetrahedron's bounding box
 * in an R-tree and tests each drain line against the four faces of each candidate element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA;
using Dallatix.RTree;

namespace RS3;

public partial class RegionOfInterestNode : StressGridBoxFieldPointNode
{
	/// <summary>
	/// One array per clean field point, at the same index, holding the 1-based IDs of the elements
	/// found for that point. The array is empty when no element is found.
	/// </summary>
	protected List<int[]> _elementIDs;
	protected IMesher3D _feMesh;
	/// <summary>
	/// Holds data type, stage and values in that order; it stays null until SetPointResults is
	/// called.
	/// </summary>
	protected Tuple<ulong, Stage, List<double>> _pointResults;

	public RegionOfInterestNode( string uid, string name, Entity origEnt, Entity cleanEnt, LORRAVIA.CAD3DGraph graph, bool initializeLater, string role, PrimitiveBoxParameters boxParameters ) : base( uid, name, origEnt, cleanEnt, graph, initializeLater, role, boxParameters, "RegionOfInterestNode" )
	{
		_elementIDs = new List<int[]>( );
		_feMesh = null;
	}

	/// <summary>
	/// Passes initializeLater as true, then re-adds the source node's transformations in their
	/// original order.
	/// </summary>
	public RegionOfInterestNode( StressGridBoxFieldPointNode node ) : this( node.UID, node.Name, node.OriginalEntity, node.CleanEntity, node.GeomGraph, true, node.Role, node.BoxParameters )
	{
		for( int i = 0; i < node.Transformations.Count; ++i )
		{
#pragma warning disable CS0612 // Type or member is obsolete
			AddTransformation( node.Transformations[ i ] );
#pragma warning restore CS0612 // Type or member is obsolete
		}
	}

	public List<int[]> ElementIDs
	{
		get
		{
			return ( _elementIDs );
		}
	}

	public IMesher3D FEMesh
	{
		get
		{
			return ( _feMesh );
		}
	}

	public Tuple<ulong, Stage, List<double>> PointResults
	{
		get
		{
			return ( _pointResults );
		}
	}

	public void SetPointResults( List<double> results, Stage stage, ulong dataType )
	{
		_pointResults = new Tuple<ulong, Stage, List<double>>( dataType, stage, results );
	}

	/// <summary>
	/// Recomputes containment for every point instead of reading ElementIDs, so the count reflects
	/// the current mesh. With no mesh, getElementID returns empty arrays and every point counts.
	/// With no clean field points the result is 0.
	/// </summary>
	public int checkEmptyPoints()
	{
		int ctr = 0;
		if( CleanFieldPoints != null )
		{
			for( int i = 0; i < CleanFieldPoints.Count; i++ )
			{
				if( getElementID( CleanFieldPoints.ElementAt( i ) ).Any( ) == false )
				{
					ctr++;
				}
			}
		}
		return ctr;
	}

	/// <summary>
	/// Intersection runs only when both the mesh and the points exist. Passing null stores null but
	/// leaves the previously computed ElementIDs in place.
	/// </summary>
	public void SetIntersectedGeometry( IMesher3D feMesh )
	{
		_feMesh = feMesh;

		if( FEMesh != null && CleanFieldPoints != null )
		{
			IntersectWithMesh( );
		}
	}

	public override void ConstructFieldPoints( )
	{
		// The base call must come first because IntersectWithMesh reads CleanFieldPoints.
		base.ConstructFieldPoints( );

		//Intersect with FE-Mesh if it exists
		if( FEMesh != null )
		{
			IntersectWithMesh( );
		}
	}

	/// <summary>
	/// Asks the mesh which elements connect to the location, then tests the point against each one
	/// as a tetrahedron. Boundary hits accumulate, and the first interior hit is added and ends the
	/// search. Example: a point on the face shared by 0-based elements 4 and 7 yields [5, 8]. An
	/// interior hit in element 9 after a boundary hit in 2 yields [3, 10].
	/// </summary>
	protected int[] getElementID( Point3D location )
	{
		List<int> eleIDs = new List<int>( );
		if( FEMesh != null )
		{
			IReadOnlyList<int> elem = FEMesh.GetElementsConnectedToNode( location );
			foreach( int id in elem )
			{
				devDept.Eyeshot.Entities.Mesh current = Geometer.getTetElementAsMeshEntity( FEMesh.Nodes, FEMesh.Elements, id );
				GeometricContainment geo = Geometer.InsideMesh( location, current, -1.0 );
				if( geo == GeometricContainment.BOUNDARY )//only on plane
				{
					eleIDs.Add( id + 1 );
				}
				else if( geo == GeometricContainment.INTERIOR ) // inside or on boundary
				{
					eleIDs.Add( id + 1 );//Debug will have point ID - 1 (0 based debugging)
					break;
				}
			}
			return eleIDs.ToArray( );
		}
		else
		{
			return eleIDs.ToArray( );
		}
	}

	/// <summary>
	/// Replaces the list with one sized to the point count, so index i always corresponds to
	/// CleanFieldPoints[i]. CleanFieldPoints must be non-null.
	/// </summary>
	public void IntersectWithMesh( )
	{
		_elementIDs.Clear( );
		_elementIDs = new List<int[]>( CleanFieldPoints.Count );
		for( int i = 0; i < CleanFieldPoints.Count; i++ )
		{
			_elementIDs.Add( getElementID( CleanFieldPoints[ i ] ) );
		}
	}
}

public class TunnelGeometryNode : DerivedGeometryNode, IFacePreservable, IPropagatable
{
	public TunnelGeometryNode( string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater, KeyedHashset<int, int> components = null, UserDefinedEdges udes = null, double volume = 0.0 ) : base( uid, name, origEnt, cleanEnt, null, parent, graph, requiresSubEntities, initializeLater, components, udes )
	{
		FileLabel = "TunnelGeometryNode";
		NodeType += "TunnelGeometryNode";
	}

	public virtual bool CanPropagate( )
	{
		return true;
	}

	/// <summary>
	/// Returns false when Children is null or empty. Otherwise it is true only if some child is a
	/// PropertyApplicatorNode.
	/// </summary>
	public bool HasConstraints( )
	{
		if( ( Children?.Count ?? 0 ) > 0 )
		{
			return Children?.Where( i => i is PropertyApplicatorNode ).Any( ) == true;
		}
		return false;
	}
}
public class TunnelSequenceNode : PrimitiveGeomNode
{
	public TunnelSequenceNode( string uid, string name, Entity e, Entity oe, RS3ModelGraph graph ) : base( uid, name, e, oe, graph, true, false, null )
	{
		Role = CAD3DGraph.TUNNELSEQUENCE_ROLE;
		FileLabel = "TunnelSequenceGeometryNode";
		NodeType += "TunnelSequenceGeometryNode";
		// A transparent colour is applied to every stage.
		ColourPropertyData tunnelColor = new ColourPropertyData( "Tunnel", System.Windows.Media.Colors.Transparent );
		ApplyPropertyForAllStages( tunnelColor );
	}

	public static TunnelDesigner.TunnelPropertyData GetTunnelPropertyData( RS3Project p )
	{
		// Each type filter keeps library order. Example: materials [A, B] become [A, excavated,
		// B], and [A] becomes [A, excavated]; Insert at index 1 is valid at the end of a one-item
		// list.
		List<MaterialProperty> mp = p.PropertyLibrary.Where( e => e is MaterialProperty ).Cast<MaterialProperty>( ).ToList( );
		// The excavated material goes in at index 1 whenever at least one material exists; with
		// none the list is left as is.
		if( mp.Count > 0 )
		{
			mp.Insert( 1, p.ExcavatedMaterialOb( ) as MaterialProperty );
		}
		List<BoltData> bd = p.PropertyLibrary.Where( f => f is BoltData ).Cast<BoltData>( ).ToList( );
		List<LiningData> ld = p.PropertyLibrary.Where( g => g is LiningData ).Cast<LiningData>( ).ToList( );
		List<BeamData> d = p.PropertyLibrary.Where( h => h is BeamData ).Cast<BeamData>( ).ToList( );

		return new TunnelDesigner.TunnelPropertyData( mp, bd, ld, d );
	}
}
public partial class UserFrameNode : VisualizationNode, ICoordinateFrameSource
{
	/// <summary>
	/// The user-defined coordinate frame this node shows and hands out.
	/// </summary>
	public UserDefinedCoordinateFrame UserDefinedFrame { get; private set; }

	/// <summary>
	/// The axis and origin entities are handed to the base in x, y, z, origin order.
	/// </summary>
	public UserFrameNode( string uid, string name, CAD3DGraph graph, Entity origin, Entity xAxis, Entity yAxis, Entity zAxis, UserDefinedCoordinateFrame frame ) : base( uid, name, new List<Entity>( ) { xAxis, yAxis, zAxis, origin }, null, graph )
	{
		UserDefinedFrame = frame;
		FileLabel = "UserFrameNode";
	}

	/// <summary>
	/// Every mesh node gets the same frame; all three arguments are ignored.
	/// </summary>
	public DefinedCoordinates getFrameForNodeID( int meshNodeID, IReadOnlyDictionary<ValueTuple<string, int>, List<List<int>>> faceIDToFaceNodeIDs, Vector3D surfaceNormal )
	{
		return this.UserDefinedFrame;
	}

	string ICoordinateFrameSource.Name => this.Name;
}

public partial class WickDrainGeometryNode : BoundaryApplicationGeometryNode
{
	private WickDrainAppProperties _wickDrainProps;

	public WickDrainGeometryNode( string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, WickDrainAppProperties property, bool initializeLater ) : base( uid, name, parent, applied_geometry, false, initializeLater )
	{
		FileLabel = "WickDrainGeometryNode";
		WickDrainProperties = property;
		// Any level other than VERTEX is treated as a region or solid application.
		if( AppliedOn != EntityLevel.VERTEX )
		{
			AppliedOn = EntityLevel.ENTITY;
		}
		// The role is set after the AppliedOn normalisation.
		Role = CAD3DGraph.WICKDRAIN_ROLE;
	}

	public WickDrainGeometryNode( string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, OperationNode parent, WickDrainAppProperties wickDrainAppProps, bool initializeLater ) : base( uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater, parent )
	{
		FileLabel = "WickDrainGeometryNode";
		WickDrainProperties = wickDrainAppProps;
		Role = CAD3DGraph.WICKDRAIN_ROLE;
	}

	/// <summary>
	/// Raises a change notification under the given name without changing any state.
	/// </summary>
	public void Call( string name, WickDrainAppProperties tempProp = null )
	{
		RaisePropertyChanged( name, tempProp );
	}

	public WickDrainAppProperties WickDrainProperties
	{
		get
		{
			return _wickDrainProps;
		}
		set
		{
			// A notification is raised only when a different instance is assigned, and it carries
			// both the old and the new value.
			if( !ReferenceEquals( _wickDrainProps, value ) )
			{
				var old = _wickDrainProps;
				_wickDrainProps = value;
				RaisePropertyChanged( "WickDrainAppProps", old, value, null );
			}
		}
	}

	//single element part
	public static void FEMeshIntersect( out List<Tuple<int, Point3D, Point3D>> intersectLocations, RS3Project proj, WickDrainAppProperties appProps )
	{
		// Output tuples are (0-based element index, upper point, lower point), one per drain and
		// element pair that yields a segment. Example: a drain at z 10 of length 5 that enters an
		// element's top face at z 8 and ends inside it gives the segment z 8 to z 5.
		intersectLocations = new List<Tuple<int, Point3D, Point3D>>( );
		int id = 0;
		IMesh3D femesh = proj.GetFEMesh;

		//Generate RTree of tetrahedral element bounds
		RTree<int> faceTriangleTree = new RTree<int>( );
		// The R-tree key is the element's position in Elements, so the same index retrieves it
		// later. Each box spans the four node positions, padded by 1e-6.
		foreach( var item in femesh.Elements )
		{
			List<Point3D> tetNodes = new List<Point3D>( );
			for( int face = 0; face < 4; ++face )
			{
				int nodeId = item[ face ];
				tetNodes.Add( femesh.Nodes[ nodeId ] );
			}

			Rectangle faceRect = RTreeUtility.PointsToRect( tetNodes, 1e-6 );
			faceTriangleTree.Add( faceRect, id++ );
		}

		//check intersect of each drain with faces from the tree
		foreach( Point3D drainPt in appProps.PointLocations )
		{
			// Starting from the extreme values reduces the min and max to the drain's X and Y. Z
			// spans from the drain's bottom (Z minus Length) up to its top.
			Point3D minPoint = new Point3D( double.MaxValue, double.MaxValue, double.MaxValue );
			Point3D maxPoint = new Point3D( double.MinValue, double.MinValue, double.MinValue );
			minPoint.X = Math.Min( minPoint.X, drainPt.X );
			minPoint.Y = Math.Min( minPoint.Y, drainPt.Y );
			minPoint.Z = Math.Min( minPoint.Z, drainPt.Z - appProps.Length );
			maxPoint.X = Math.Max( maxPoint.X, drainPt.X );
			maxPoint.Y = Math.Max( maxPoint.Y, drainPt.Y );
			maxPoint.Z = Math.Max( maxPoint.Z, drainPt.Z );

			// The query box has zero width in X and Y, so it only returns elements whose padded
			// box contains the drain's vertical line.
			Rectangle drainTriangleRect = new Rectangle( minPoint.X, minPoint.Y, maxPoint.X, maxPoint.Y, minPoint.Z, maxPoint.Z );//Handles vertical lines parallel to axis
			List<int> intersectingTriangles = faceTriangleTree.Intersects( drainTriangleRect ).ToList( );
			foreach( int triangleID in intersectingTriangles )
			{
				if( triangleID != -1 )//triangleID of -1 doesn't exist in femesh
				{
					var tet = femesh.Elements[ triangleID ];

					Point3D p1 = femesh.Nodes[ tet[ 0 ] ];
					Point3D p2 = femesh.Nodes[ tet[ 1 ] ];
					Point3D p3 = femesh.Nodes[ tet[ 2 ] ];
					Point3D p4 = femesh.Nodes[ tet[ 3 ] ];

					List<Point3D> intersectionPointsForDrain = new List<Point3D>( );
					if( check_drain_triangle_intersect( p1, p2, p3, drainPt, appProps.Length, out Point3D intersectPoint ) )
					{
						intersectionPointsForDrain.Add( intersectPoint );
					}
					if( check_drain_triangle_intersect( p1, p2, p4, drainPt, appProps.Length, out intersectPoint ) )
					{
						intersectionPointsForDrain.Add( intersectPoint );
					}
					if( check_drain_triangle_intersect( p1, p3, p4, drainPt, appProps.Length, out intersectPoint ) )
					{
						intersectionPointsForDrain.Add( intersectPoint );
					}
					if( check_drain_triangle_intersect( p2, p3, p4, drainPt, appProps.Length, out intersectPoint ) )
					{
						intersectionPointsForDrain.Add( intersectPoint );
					}

					// An element is used only if at least one face was hit and Distinct finds no
					// repeated point. If two face tests return equal points, such as where the
					// drain crosses a shared edge, the element yields nothing.
					if( intersectionPointsForDrain.Any( ) && ( intersectionPointsForDrain.Distinct( ).ToList( ).Count( ) == intersectionPointsForDrain.Count( ) ) )
					{
						// A single hit means the drain ends inside this element, so its bottom end
						// becomes the second point.
						if( intersectionPointsForDrain.Count == 1 )
						{
							Point3D end = new Point3D( drainPt.X, drainPt.Y, drainPt.Z - appProps.Length );
							intersectionPointsForDrain.Add( end );
						}
						// Sorting by descending Z puts the upper point first. With three or more
						// hits, only the top two form the segment.
						intersectionPointsForDrain = intersectionPointsForDrain.OrderByDescending( p => p.Z ).ToList( );

						double tolerance = 1e-6;
						//failsafe - only add to list if distance between start/end points is > 0
						if( !( intersectionPointsForDrain[ 0 ].DistanceTo( intersectionPointsForDrain[ 1 ] ) <= appProps.Length * tolerance ) )
						{
							intersectLocations.Add( new Tuple<int, Point3D, Point3D>( triangleID, intersectionPointsForDrain[ 0 ], intersectionPointsForDrain[ 1 ] ) );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Intersects the plane through the three points with the segment running from the drain point
	/// down by drain_length. The hit must match the drain's X and Y exactly, lie within the drain's
	/// Z range, and fall inside the triangle. When false, intersectPoint is a default Point3D.
	/// </summary>
	private static bool check_drain_triangle_intersect( Point3D pt1, Point3D pt2, Point3D pt3, Point3D drain, double drain_length, out Point3D intersectPoint )
	{
		intersectPoint = new Point3D( );
		Plane plane = new Plane( pt1, pt2, pt3 );
		Point3D end = new Point3D( 0, 0, -drain_length );
		if( Utility.LinePlaneIntersection( drain, drain + end, plane.Equation, out Point3D iPoint ) )
		{
			List<Point3D> tri = new List<Point3D>( );
			tri.Add( pt1 );
			tri.Add( pt2 );
			tri.Add( pt3 );
			tri.Add( iPoint );
			if( iPoint.X == drain.X && iPoint.Y == drain.Y && iPoint.Z <= drain.Z && iPoint.Z >= ( drain.Z - drain_length ) )
			{
				if( RTreeUtility.ArePointsInTriangle( tri, plane, 1e-6, 6, false, true ) )
				{
					intersectPoint = iPoint;
					return true;
				}
			}
		}
		return false;
	}
}
