/*
 * Picks the FE mesh faces that lie inside a model geometry and builds a triangle mesh entity from
 * them. The operation node takes the geometry as its parent, and perform replaces its children
 * with one ModelFacetQueryNode named after that parent. IntersectWithMesh walks the faces of each
 * geometry leaf and finds the matching mesh faces. It keeps those whose bounding box overlaps the
 * geometry mesh and whose centroid lies inside it, then passes their adjacent elements to
 * CachedResults.addElementsFace, which gathers vertices, triangles and element IDs.
 * getTriangleElementToAdd judges each adjacent element and returns its one-based index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Serilog;
using EyeshotExtensions;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using LORRAVIA;
using LORRAVIA.DataModel;

using devDept.Graphics;




namespace RS3
{
	public class ModelFacetQueryOperationNode : OperationNode, IValidChildNodeOfModelLeaf
	{
		public ModelFacetQueryOperationNode( string uid, string name, GeometryNode geometry,
			int resultMaterial, RS3ModelGraph graph )
			: base( uid, name, graph )
		{
			Role = CAD3DGraph.QUERY_ROLE;
			FileLabel = "ModelFacetQueryOperationNode";
			NodeType += "ModelFacetQuery";

			ResultMaterial = resultMaterial;

			// There should only be one child, but there should also be NO geometry defined.

			if( geometry != null )
			{
				addParent( geometry );
			}
		}
		public override bool perform()
		{
			clearChildren();
            // Parents.Single throws unless exactly one parent exists, so perform needs the
            // geometry parent set in the constructor.
            ModelFacetQueryNode qn = new ModelFacetQueryNode(Guid.NewGuid().ToString(), Parents.Single().Name + " Results", RS3Graph, this, ResultMaterial, false);
			addChild( qn );

			return true;
		}

		public RS3ModelGraph RS3Graph
		{
			get
			{
				return ( RS3ModelGraph )GeomGraph;
			}
		}
		public int ResultMaterial { get; private set; }
	}

	public class ModelFacetQueryNode : SurfaceQueryNode, IHaveParentsRequiredImmediately 
	{
        /// <summary>
        /// Fraction of the geometry mesh's bounding-box diagonal; for example, a diagonal of 100
        /// gives a gap of 0.003.
        /// </summary>
        private const double RELATIVE_ELEMENT_GAP_SIZE = 0.000030; // Holey if ELEMENT_GAP_SIZE is too little or too much.

        public ModelFacetQueryNode(string uid, string name, RS3ModelGraph graph, ModelFacetQueryOperationNode parent, int resultMaterial,
            bool initializeLater) : this(uid, name, null, graph, parent, resultMaterial, initializeLater)
		{
		}

        public ModelFacetQueryNode( string uid, string name, LabelModel label, RS3ModelGraph graph, ModelFacetQueryOperationNode parent, int resultMaterial,
			bool initializeLater )
			: base( uid, name, label, graph, resultMaterial, false, initializeLater )
		{
			FileLabel = "ModelFacetQueryNode";
			if( parent != null )
            {
                growParents(1);
				ParentOperation = parent;
            }
		}


		public RS3ModelGraph RS3Graph
		{
			get
			{
				return ( RS3ModelGraph ) GeomGraph;
			}
		}
		/// <summary>
		/// Walks up two levels, to this node's single parent operation and then to that operation's
		/// single geometry parent; returns null when this node has no parents.
		/// </summary>
		public GeometryNode GeometryNode
		{
			get
			{
				GeometryNode geom_node = null;
				OperationNode op_node = null;
				if ( Parents.Any() )
				{
					op_node = ( OperationNode ) Parents.Single();
					geom_node = ( GeometryNode ) op_node.Parents.Single();
				}
				return geom_node;
			}
		}


		public override void IntersectWithMesh()
		{
			// Cleared first, so a call made without an FE mesh leaves no stale element IDs.
			_triangleElementIDs.Clear();

			if( FEMesh != null )
			{

				RS3ModelGraph graph = ( RS3ModelGraph ) GeomGraph;
				RS3Project proj = ( RS3Project ) graph.StagedProject;

				RFCBackgroundWorker worker = null;
				Stopwatch stopwatch = null;
				if( worker != null )
				{
					stopwatch = new System.Diagnostics.Stopwatch();
					stopwatch.Restart();
				}

				List<Point3D> vertices = new List<Point3D>();
				List<IndexTriangle> indexTriangles = new List<IndexTriangle>();

				IMesh3D msh = graph.FEMeshNode.Msh;
				// Gather all geometry leaves in case this geometry node has sub-models in it
				List<GeometryNode> geometryNodes = new List<GeometryNode>();
				CAD3DGraph.collectGeometryLeaves( GeometryNode, geometryNodes );
				// Leaves may come from sub-models; mapping them into this model's graph means the
				// UIDs used as face keys below are this model's.
				geometryNodes = geometryNodes.Select( gn => graph.GetMapped( gn ) ).ToList(); // convert the graph from the sub models to the graph from this model

				devDept.Eyeshot.Entities.Mesh geomMesh = Geometer.ConvertToMesh( GeometryNode.CleanEntity );
				// Without a geometry mesh, nothing is gathered and MeshEntity is left untouched.
				if ( geomMesh != null )
				{
					geomMesh.Regen( 0.0 );
					double GAP_SIZE = RELATIVE_ELEMENT_GAP_SIZE * geomMesh.BoxSize.Diagonal;
					int bar = 0;
					int barLimit = 0;
					if ( worker != null )
					{
						foreach ( GeometryNode gn in geometryNodes )
						{
							if ( gn.Sub != null )
							{
								barLimit += gn.Sub.FaceToEdgesMap.Count;
							}
						}
					}
					foreach ( GeometryNode gn in geometryNodes )
					{
						int numFacets = 0;
						if ( gn.Sub != null )
						{
							numFacets = gn.Sub.FaceToEdgesMap.Count;
						}

						for ( int fid = 0; fid < numFacets; fid ++ )
						{
							(string geomID, int faceID) key = (gn.UID, fid );
	                        if (msh.FaceID_To_FaceNodeIDs.TryGetValue(key, out var faceNodes))
	                        {
								foreach ( List<int> faceNodeIDs in faceNodes )
								{
									List<Point3D> facetFaceNodes = faceNodeIDs.Select( nid => proj.CachedResults.getMeshPoint( (ulong) nid ) ).ToList();
									// Starting at opposite extremes lets the first point set both
									// corners of the box.
									Point3D minPt = new Point3D( double.MaxValue, double.MaxValue, double.MaxValue );
									Point3D maxPt = new Point3D( double.MinValue, double.MinValue, double.MinValue );

									// Get bounding box of facets points
									for( int i = 0; i < facetFaceNodes.Count; i ++)
									{
										Point3D curPt = facetFaceNodes[i];
										if( curPt.X < minPt.X ) { minPt.X = curPt.X; }
										if( maxPt.X < curPt.X ) { maxPt.X = curPt.X; }

										if( curPt.Y < minPt.Y ) { minPt.Y = curPt.Y; }
										if( maxPt.Y < curPt.Y ) { maxPt.Y = curPt.Y; }

										if( curPt.Z < minPt.Z ) { minPt.Z = curPt.Z; }
										if( maxPt.Z < curPt.Z ) { maxPt.Z = curPt.Z; }
									}
									
									// A cheap bounding-box rejection runs before the costlier
									// containment test.
									if( PointExtension.DoRangesOverlap(geomMesh.BoxMin, geomMesh.BoxMax, minPt, maxPt) )
									{
										// test that it's far enough inside the intersecting polygon
										bool farEnoughInside = true;
										// The facet centroid must test as INTERIOR against the
										// geometry mesh, with GAP_SIZE as the tolerance.
										if ( farEnoughInside && Geometer.InsideMesh( Geometer.pointSetAverage( facetFaceNodes ), geomMesh, GAP_SIZE ) != GeometricContainment.INTERIOR )
										{
											farEnoughInside = false;
										}

										if ( farEnoughInside && msh.FaceNodeIDs_To_AdjElementIDs.TryGetValue( faceNodeIDs, out List<int> adjacentIDs ) )
										{
											// Add the element adjacent to this face, on the model side.
											int queryElementIndex1 = -1;
											int queryElementIndex2 = -1;
											int elementIndex = -1;
											bool isOut1 = true;
											bool isOut2 = true;

											// There might be more than 2 elements per face
											if ( 0 < adjacentIDs.Count && adjacentIDs[0] < msh.Elements.Count )
											{
												elementIndex = getTriangleElementToAdd( geomMesh, adjacentIDs[0], faceNodeIDs, out isOut1 );
												if ( isOut1 == true ) 
	                                            { 
	                                                queryElementIndex1 = elementIndex; 
	                                            }
												else 
	                                            { 
	                                                queryElementIndex2 = elementIndex; 
	                                            }
											}
											if ( 1 < adjacentIDs.Count && adjacentIDs[1] < msh.Elements.Count )
											{
												elementIndex = getTriangleElementToAdd( geomMesh, adjacentIDs[1], faceNodeIDs, out isOut2 );
												if ( isOut1 == true ) 
	                                            { 
	                                                queryElementIndex2 = elementIndex; 
	                                            }
												else 
	                                            { 
	                                                queryElementIndex1 = elementIndex; 
	                                            }
											}

											// A slot still at -1 was not filled here; the call
											// appends to vertices, indexTriangles and
											// _triangleElementIDs.
											proj.CachedResults.addElementsFace( queryElementIndex1, queryElementIndex2,
												faceNodeIDs, faceNodeIDs, vertices, indexTriangles, FEMesh, _triangleElementIDs );
										}
									}
								}

							}
							if ( worker != null )
							{
								bar++;
								if ( stopwatch.ElapsedMilliseconds > 100 )
								{
									int percent = Math.Max( 1, ( int )( 100.0 * ( ( double )bar / ( double )barLimit ) ) );
									worker.ReportProgress( percent );
									stopwatch.Restart();
								}
							}
						}
					}

					// The collected triangles replace MeshEntity's geometry before GeometryUpdated
					// listeners are notified.
					MeshEntity.Vertices = vertices.ToArray();
					MeshEntity.Triangles = indexTriangles.ToArray();
					MeshEntity.Regen( 0.0 );

					if ( GeometryUpdated != null )
					{
						GeometryUpdated.Invoke( this, null );
					}
				}

				if( worker != null )
				{
					worker.ReportProgress( 100 );
				}
			}

		}

		/// <summary>
		/// Returns triElementIndex + 1 (element 3 gives 4) when the element is accepted, otherwise
		/// -1. A closed query mesh always accepts and sets isOut from whether the element's
		/// centroid lies inside it. An open mesh accepts only when the face centroid is INTERIOR,
		/// and leaves isOut true.
		/// </summary>
		private int getTriangleElementToAdd( devDept.Eyeshot.Entities.Mesh queryMesh, int triElementIndex, 
            List<int> triangleNodeIDs, out bool isOut )
		{
			isOut = true; // default
			int triangleElementID = -1;
			double GAP_SIZE = RELATIVE_ELEMENT_GAP_SIZE * queryMesh.BoxSize.Diagonal; 
			bool queryElementIsGood = false;
			if( queryMesh == null )
			{
				queryElementIsGood = true;
			}
			else if( queryMesh.IsClosed )
			{
				// Test that element centerpoint is inside the query geomattery mesh
				Point3D testPoint = Geometer.pointSetAverage( FEMesh.GetMeshEntityForFElement( triElementIndex ).Vertices );
				isOut = queryMesh.IsPointInside( testPoint ) == false;
				queryElementIsGood = true;
			}
			else
			{
				// Test that triangle face average point is inside the query (open) mesh

				Point3D avgTriPt = Geometer.pointSetAverage( triangleNodeIDs.Select( nid => FEMesh.Nodes[nid] ).ToList() );
				if( Geometer.InsideMesh( avgTriPt, queryMesh, GAP_SIZE ) == GeometricContainment.INTERIOR )
				{
					queryElementIsGood = true;
				}
			}
			if( queryElementIsGood == true )
			{
				triangleElementID = triElementIndex + 1;
			}
			return triangleElementID;
		}
	}


}
