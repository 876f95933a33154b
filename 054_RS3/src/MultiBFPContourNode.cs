/*
 * Builds the contour result geometry for the node held as a MultiBFPContourOperationNode's
 * BFPNode, split into that operation's contiguous pieces. The static getSectionsSegments runs
 * first, inside the base constructor call, and yields one point list per piece. The constructor
 * body then records one results identifier per piece and reads Vertices from the base class to
 * create one label model per vertex, indexed by (piece, vertex). IntersectWithMesh only clips
 * against the bounding volume.
 */
using LORRAVIA;
using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace RS3 {
	public class MultiBFPContourGeometryNode : MultiLineQueryBase {
		public MultiBFPContourGeometryNode(string uid, string name, CAD3DGraph graph, MultiBFPContourOperationNode parentOperation, bool initializeLater)
			:base(uid, name, getSectionsSegments(parentOperation.BeamsForepolesPilesResultsMetaData, parentOperation.BFPNode, parentOperation),
				 null, graph, 5, false, initializeLater) {
			FileLabel = "MultiBFPContourGeometryNode";
			if (parentOperation != null) {
				growParents(1);
				ParentOperation = parentOperation;
			}
			// The identifier's layer depends on the node kind. With a beam, every piece gets layer
			// 0; otherwise each piece gets its own index. For three pieces that gives (UID,0)
			// three times for a beam, and (UID,0), (UID,1), (UID,2) otherwise.
			int numParents = parentOperation.getNumContiguousPieces();
			BFPIDs = new List<ResultsBeamsForepolesPilesMetaData.BFPIdentifier>(numParents);
			bool isBeam = parentOperation.BeamNode != null;
			for (int pieceIndex = 0; pieceIndex < numParents; ++pieceIndex) {
				int layerIndex = isBeam? 0: pieceIndex;
				ResultsBeamsForepolesPilesMetaData.BFPIdentifier boundaryApplicationID = new ResultsBeamsForepolesPilesMetaData.BFPIdentifier(parentOperation.BFPNode.UID, layerIndex);
				BFPIDs.Add(boundaryApplicationID);
			}
			//initialize Vertices, labels and labels2D
			Labels.Clear();
			// Labels2D gets one inner list per vertex list, each pre-sized to that list's vertex
			// count. Meanwhile count sums all vertices so Labels can be sized once; vertex lists
			// of 4 and 6 give a capacity of 10.
			Labels2D = new List<List<Label2DEntry>>(Vertices.Count);
			int count = 0;
			for (int i = 0; i < Vertices.Count; ++i) {
				count += Vertices[i].Count;
				Labels2D.Add(new List<Label2DEntry>(Vertices[i].Count));
			}
			Labels.Capacity = count;
			for (int i = 0; i < Vertices.Count; ++i) {
				for (int j = 0; j < Vertices[i].Count; ++j) {
					MultiBFPContourLabelModel label = new MultiBFPContourLabelModel(Guid.NewGuid().ToString(),
						Vertices[i][j], this, (i, j));
					// Each entry pairs the label with its flat position in Labels, taken before
					// the null placeholder is appended. In the 4 and 6 example, the second list's
					// first vertex gets position 4. Appending the placeholder is what advances
					// Labels.Count for the next entry.
					Labels2D[i].Add(new Label2DEntry(label, Labels.Count));
					Labels.Add(null);
				}
			}
		}
		public MultiBFPContourOperationNode BFPContourOperation => ParentOperation as MultiBFPContourOperationNode;

		public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes) {
			requiredSolidDataTypes.Add(47U);
		}

		public List<ResultsBeamsForepolesPilesMetaData.BFPIdentifier> BFPIDs { get; private set; }

		/// <summary>
		/// Returns one point list per contiguous piece, in piece order, which is the same order the
		/// constructor uses for BFPIDs. Without a beam, each list comes from getPFPSectionsSegments
		/// by piece index; with a beam, it comes from the operation's getBeamSectionsSegments.
		/// </summary>
		public static List<List<Point3D>> getSectionsSegments(ResultsBeamsForepolesPilesMetaData bfpResultsMetaData,
			BoundaryApplicationGeometryNode bfpGeometryNode, MultiBFPContourOperationNode queryOpNode) {
			int numParents = queryOpNode.getNumContiguousPieces();
			List<List<Point3D>> sectionsSegments = new List<List<Point3D>>(numParents);
			if (queryOpNode.BeamNode == null) {
				for (int pieceIndex = 0; pieceIndex < numParents; ++pieceIndex) {
					List<Point3D> pieceSectionsSegments = BFPContourGeometryNode.getPFPSectionsSegments(
						queryOpNode.BeamsForepolesPilesResultsMetaData, queryOpNode.BFPNode.UID, pieceIndex);
					sectionsSegments.Add(pieceSectionsSegments);
				}
			}
			else {
				// Must translate model coords to outline coords
				for (int pieceParentIndex = 0; pieceParentIndex < numParents; ++pieceParentIndex) {
					List<Point3D> pieceSectionsSegments = MultiBFPContourOperationNode.getBeamSectionsSegments(queryOpNode, pieceParentIndex);
					sectionsSegments.Add(pieceSectionsSegments);
				}
			}
			return sectionsSegments;
		}
		public static string getBFPContourGeometryNodeID(BoundaryApplicationGeometryNode bfpNode) {
			return "geom-" + bfpNode.UID;
		}

		public override void IntersectWithMesh() {
			// Don't do any mesh operations or the operaton will have to be expensive for no reason. This has strong implications with how plotting works.
			IntersectWithBoundingVolume();
		}
	}
	public class MultiBFPContourLabelModel : MultiLineQueryLabelModel {
		public MultiBFPContourLabelModel(string id, Point3D target, MultiLineQueryBase bfpNode, (int layer, int index) index):
			base(id, target, bfpNode, index) {
		}
	}
}
