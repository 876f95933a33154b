/*
 * Produces interface result contours for a liner or joint surface geometry node. The operation
 * node keeps that node as its only parent and, on perform, replaces its children with one
 * MultiJointContourGeometryNode. The geometry node's layers are the positions in the applied
 * lining composition that hold InterfaceData, or a single 0 when the applied property is itself
 * InterfaceData. IntersectWithMesh later fills LayerIDs and Outlines for those layers.
 * getAppliedProperty and getDuration translate a layer index through that child's Layers, so they
 * need perform to have created the child first.
 */
using LORRAVIA;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3 {
	public class MultiJointContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable {
		// will not be stored as a child to a node
		public MultiJointContourOperationNode(string uid, string name, GeometryNode linerOrJointGeometryNode, ResultsJointsMetaData jointsResultsMetaData, CAD3DGraph graph)
			: base(uid, name, graph) {
			Role = CAD3DGraph.QUERY_ROLE;
			FileLabel = "MultiJointContourOperationNode";
			JointsResultsMetaData = jointsResultsMetaData;
			addParent(linerOrJointGeometryNode);
		}

		public override bool perform() {
			clearChildren();
			var node = new MultiJointContourGeometryNode(MultiJointContourGeometryNode.getJointContourGeometryNodeID(LinerOrJointNode), LinerOrJointNode.Name + " Interface Results", GeomGraph, this, false);
			addChild(node);
			return true;
		}

		public GeometryNode LinerOrJointNode => (GeometryNode)Parents[0];

		/// <summary>
		/// layerIndex is a position in the child's Layers list, not a composition index. For a
		/// composition of liner, interface, liner, interface, Layers is [1, 3], so layerIndex 1
		/// returns Composition[3].Item. A property that is not LiningData is returned as is,
		/// whatever the index.
		/// </summary>
		public PropertyData getAppliedProperty(int layerIndex) {
			PropertyData prop = JointContourOperationNode.getAppliedProperty(LinerOrJointNode);
			var liningData = prop as LiningData;
			if (liningData != null) {
				int index = ((MultiJointContourGeometryNode)Children.First()).Layers[layerIndex];
				prop = liningData.Composition[index].Item;
			}
			return prop;
		}

		/// <summary>
		/// For a lining, the layer's installation and removal stages are derived by its composition
		/// entry from the stages of the whole application. Otherwise the application's own duration
		/// is returned unchanged.
		/// </summary>
		public BoundaryApplicationDuration getDuration(int layerIndex) {
			BoundaryApplicationDuration duration = JointContourOperationNode.getDuration(LinerOrJointNode);
			BoundaryApplicationDuration durationToReturn = duration;
			var liningData = JointContourOperationNode.getAppliedProperty(LinerOrJointNode) as LiningData;
			if (liningData != null) {
				int index = ((MultiJointContourGeometryNode)Children.First()).Layers[layerIndex];
				Stage startingStage = liningData.Composition[index].InstallationStage(duration.InstallationStage,
					duration.RemovalStage);
				Stage removalStage = liningData.Composition[index].RemovalStage(duration.InstallationStage,
					duration.RemovalStage);
				durationToReturn = new BoundaryApplicationDuration(startingStage, removalStage);
			}
			return durationToReturn;
		}

		public ResultsJointsMetaData JointsResultsMetaData { get; }

		public static string getJointContourOperationNodeID(GeometryNode linerOrJointNode) {
			return JointContourOperationNode.getJointContourOperationNodeID(linerOrJointNode);
		}
	}

	public class MultiJointContourGeometryNode : MultiSurfaceQueryBase {
		public MultiJointContourGeometryNode(string uid, string name, CAD3DGraph graph, MultiJointContourOperationNode parentOperation, bool initializeLater)
			: base(uid, name, getLayers(parentOperation.JointsResultsMetaData, parentOperation.LinerOrJointNode),
				 null, graph, 2, false, initializeLater) {
			FileLabel = "MultiJointContourGeometryNode";
			if (parentOperation != null) {
				growParents(1);
				ParentOperation = parentOperation;
			}
			// LayerIDs stays null until IntersectWithMesh runs.
			LayerIDs = null;
		}
		public MultiJointContourOperationNode JointContourOperation => ParentOperation as MultiJointContourOperationNode;

		public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes) {
			requiredSolidDataTypes.Add(47U);
		}

		public List<HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> LayerIDs {
			get;
			private set;
		}

		/// <summary>
		/// Returns an empty list when the property is neither a lining nor InterfaceData, which
		/// leaves the node with no layers.
		/// </summary>
		public static List<int> getLayers(ResultsJointsMetaData jointsResultsMetaData, GeometryNode linerOrJointGeometryNode) {
			List<int> layers = new List<int>();
			PropertyData prop = JointContourOperationNode.getAppliedProperty(linerOrJointGeometryNode);
			var lining = prop as LiningData;
			if (lining != null) {
				for (int i = 0; i < lining.Composition.Count; i++) {
					if (lining.Composition[i].Item is InterfaceData)
						layers.Add(i);
				}
			}
			else if (prop is InterfaceData)
				layers.Add(0);
			return layers;
		}

		public static string getJointContourGeometryNodeID(GeometryNode linerOrJointNode) {
			return JointContourGeometryNode.getJointContourGeometryNodeID(linerOrJointNode);
		}

		/// <summary>
		/// Builds a new LayerIDs list on each call, where entry i holds the identifiers for
		/// composition index Layers[i]. This keeps LayerIDs in step with the layerIndex used by the
		/// operation node's getters.
		/// </summary>
		public override void IntersectWithMesh() {
			var jointContourOpNode = (MultiJointContourOperationNode)ParentOperation;
			var jointResMetaData = jointContourOpNode.JointsResultsMetaData;

			LayerIDs = new List<HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>>(NumLayers);
			List<HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerIDsForNode =
				jointResMetaData.getLayerIDsForJointGeometryNodeByLayer(jointContourOpNode.LinerOrJointNode);
			for (int i = 0; i < NumLayers; ++i) {
				int layerIndex = Layers[i];
				LayerIDs.Add(layerIDsForNode[layerIndex]);
			}
			Outlines = getOutline(jointContourOpNode.LinerOrJointNode);
		}

		/// <summary>
		/// A liner node reuses the liner outline. A joint surface gets one entry per face piece
		/// that has a bounding outline, paired with that face's normal. The result is null when the
		/// node is of neither type or when no face piece list comes back.
		/// </summary>
		public List<Tuple<IReadOnlyList<IReadOnlyList<Point3D>>, Vector3D>> getOutline(GeometryNode linerOrJointGeomNode) {
			List<Tuple<IReadOnlyList<IReadOnlyList<Point3D>>, Vector3D>> outline = null;
			var linerGeomNode = linerOrJointGeomNode as LinerGeometryNode;
			if (linerGeomNode != null) {
				outline = MultiLinerContourGeometryNode.getOutline(linerGeomNode);
			}
			else {
				var jointGeomNode = linerOrJointGeomNode as JointSurfaceGeometryNode;
				if (jointGeomNode != null) {
					List<EntityPiece> pieces = jointGeomNode.Sub.GetFaceEntityPieces(null);
					if (pieces != null) {
						outline = new List<Tuple<IReadOnlyList<IReadOnlyList<Point3D>>, Vector3D>>(pieces.Count);
						foreach (EntityPiece piece in pieces) {
							IReadOnlyList<IReadOnlyList<Point3D>> pieceOutline = MultiLinerContourGeometryNode.getPieceOutline(piece);
							if (pieceOutline != null) {
								Vector3D orientation = jointGeomNode.Sub.GetFaceNormal(piece.RefID);
								outline.Add(Tuple.Create(pieceOutline, orientation));
							}
						}
					}
				}
			}
			return outline;
		}
	}
}
