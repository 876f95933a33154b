/*
 * Produces result contours for a liner geometry node. The operation node keeps the liner as its
 * only parent and, on perform, replaces its children with one MultiLinerContourGeometryNode. That
 * node's layers are the positions in the applied lining composition that hold LinerLayerData.
 * IntersectWithMesh then maps each layer to its result identifiers and computes the outlines. The
 * static getOutline and getPieceOutline are also used by the joint contour node.
 */
using LORRAVIA;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3 {
	public class MultiLinerContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable {
		// will not be stored as a child to a node
		public MultiLinerContourOperationNode(string uid, string name, LinerGeometryNode linerGeometryNode, ResultsLinersMetaData linersResultsMetaData, CAD3DGraph graph)
			: base(uid, name, graph) {
			Role = CAD3DGraph.QUERY_ROLE;
			FileLabel = "MultiLinerContourOperationNode";
			LinersResultsMetaData = linersResultsMetaData;
			addParent(linerGeometryNode);
		}

		/// <summary>
		/// Clearing children first leaves exactly one geometry node, named after the liner with "
		/// Results" appended.
		/// </summary>
		public override bool perform() {
			clearChildren();
			var node = new MultiLinerContourGeometryNode(MultiLinerContourGeometryNode.getLinerContourGeometryNodeID(LinerNode), LinerNode.Name + " Results", GeomGraph, this, false);
			addChild(node);
			return true;
		}

		public LinerGeometryNode LinerNode => (LinerGeometryNode)Parents[0];

		public ResultsLinersMetaData LinersResultsMetaData { get; }

		public static string getLinerContourOperationNodeID(LinerGeometryNode linerNode) {
			return LinerContourOperationNode.getLinerContourOperationNodeID(linerNode);
		}
	}

	public class MultiLinerContourGeometryNode : MultiSurfaceQueryBase {
		public MultiLinerContourGeometryNode(string uid, string name, CAD3DGraph graph, MultiLinerContourOperationNode parentOperation, bool initializeLater)
			: base(uid, name, getLayers(parentOperation.LinersResultsMetaData, parentOperation.LinerNode),
				 null, graph, 1, false, initializeLater) {
			FileLabel = "MultiLinerContourGeometryNode";
			if (parentOperation != null) {
				growParents(1);
				ParentOperation = parentOperation;
			}
			// LayerIDs stays null until IntersectWithMesh runs.
			LayerIDs = null;
		}
		public MultiLinerContourOperationNode LinerContourOperation => ParentOperation as MultiLinerContourOperationNode;

		public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes) {
			requiredSolidDataTypes.Add(47U);
		}

		public List<HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier>> LayerIDs {
			get;
			private set;
		}

		/// <summary>
		/// Requires the liner's parent operation to be a PropertyApplicatorNode whose applied
		/// property is LiningData; otherwise a null is dereferenced. A composition of layer,
		/// interface, layer gives [0, 2].
		/// </summary>
		public static List<int> getLayers(ResultsLinersMetaData linersResultsMetaData, LinerGeometryNode linerGeometryNode) {
			List<int> layers = new List<int>();
			var lining = (linerGeometryNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData;
			for (int i = 0; i < lining.Composition.Count; i++) {
				if (lining.Composition[i].Item is LinerLayerData)
					layers.Add(i);
			}
			return layers;
		}

		public static string getLinerContourGeometryNodeID(LinerGeometryNode linerNode) {
			return LinerContourGeometryNode.getLinerContourGeometryNodeID(linerNode);
		}

		/// <summary>
		/// Entry i of the new LayerIDs holds the identifiers for composition index Layers[i]. With
		/// Layers [0, 2], it takes entries 0 and 2 of the per-layer list from the results metadata.
		/// </summary>
		public override void IntersectWithMesh() {
			var linerContourOpNode = (MultiLinerContourOperationNode)ParentOperation;
			var linerResMetaData = linerContourOpNode.LinersResultsMetaData;

			LayerIDs = new List<HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier>>(NumLayers);
			List<HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier>> layerIDsForNode =
				linerResMetaData.getLayerIDsForLinerGeometryNodeByLayer(linerContourOpNode.LinerNode);
			for (int i = 0; i < NumLayers; ++i) {
				int layerIndex = Layers[i];
				LayerIDs.Add(layerIDsForNode[layerIndex]);
			}
			Outlines = getOutline(linerContourOpNode.LinerNode);
		}

		/// <summary>
		/// Visits only the parent operation's sub-entity pieces listed in SubEntityPieceIdx, in
		/// that order; indices [2, 5] select pieces 2 and 5. Pieces without an outline are skipped.
		/// The result is an empty list rather than null when none qualify.
		/// </summary>
		public static List<Tuple<IReadOnlyList<IReadOnlyList<Point3D>>, Vector3D>> getOutline(LinerGeometryNode lgn) {
			var outlines = new List<Tuple<IReadOnlyList<IReadOnlyList<Point3D>>, Vector3D>>();
			var parentOp = (LinerOperationNode)lgn.ParentOperation;
			for (int pieceIndex = 0; pieceIndex < lgn.SubEntityPieceIdx.Count; pieceIndex++) {
				EntityPiece piece = parentOp.SubEntityPieces[lgn.SubEntityPieceIdx[pieceIndex]];
				IReadOnlyList<IReadOnlyList<Point3D>> pieceOutline = getPieceOutline(piece);

				if (pieceOutline != null) {
					Vector3D orientation = lgn.getOrientation(piece);
					outlines.Add(Tuple.Create(pieceOutline, orientation));
				}
			}
			return outlines;
		}

		/// <summary>
		/// Treats the piece's entity as an Eyeshot Mesh and keeps only bounding curves that are
		/// LinearPath polylines, copying their vertices into new Point3D values. Other curve kinds
		/// are dropped, and null is returned when no curve list comes back.
		/// </summary>
		public static IReadOnlyList<IReadOnlyList<Point3D>> getPieceOutline(EntityPiece piece) {
			List<IReadOnlyList<Point3D>> pieceOutline = null;
			var outlines = Geometer.getBoundingCurves((devDept.Eyeshot.Entities.Mesh)piece.Entity);
			if (outlines != null) {
				pieceOutline = new List<IReadOnlyList<Point3D>>(outlines.Count);
				for (int outlineIndex = 0; outlineIndex < outlines.Count; outlineIndex++) {
					devDept.Eyeshot.Entities.LinearPath polyline = outlines[outlineIndex] as devDept.Eyeshot.Entities.LinearPath;
					if (polyline != null) {
						pieceOutline.Add(polyline.Vertices.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList());
					}
				}
			}
			return pieceOutline;
		}
	}
}
