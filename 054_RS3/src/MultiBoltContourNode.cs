/*
 * Produces contour results for bolts. MultiBoltContourOperationNode takes a bolt node, which must
 * also be a CAD3DNode, as its only parent. On perform it discards any earlier child and creates
 * one MultiBoltContourGeometryNode. That geometry node turns each bolt's result sections into a
 * polyline through the static getSectionsSegments, which runs inside the base constructor call. It
 * then records one results identifier per bolt and one label model per vertex. BoltNode,
 * BoltCADNode and the child's ID all read Parents[0], so they rely on the parent added in the
 * constructor.
 */
using LORRAVIA;
using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace RS3 {
	// Bolt-specific
	public class MultiBoltContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable {
		//will not be stored as a child to a node
		public MultiBoltContourOperationNode(string uid, string name, IBoltNode boltGeometryNode, ResultsBoltsMetaData boltsResultsMetaData, CAD3DGraph graph)
			:base(uid, name, graph) {
			// The as-cast yields null for a bolt node that is not a CAD3DNode, which ends in the
			// ArgumentException below. This is what lets BoltCADNode and BoltNode read Parents[0]
			// without further checks.
			var boltCADNode = boltGeometryNode as CAD3DNode;
			if (boltCADNode != null) {
				Role = CAD3DGraph.QUERY_ROLE;
				FileLabel = "MultiBoltContourOperationNode";
				BoltsResultsMetaData = boltsResultsMetaData;
				addParent(boltCADNode);
			}
			else {
				throw new ArgumentException("Bolt node must be a CAD3DNode", nameof(boltGeometryNode));
			}
		}

		/// <summary>
		/// Clearing children first means repeated calls leave exactly one geometry node, named
		/// after the bolt with " Results" appended.
		/// </summary>
		public override bool perform() {
			clearChildren();
			var node = new MultiBoltContourGeometryNode(MultiBoltContourGeometryNode.getBoltContourGeometryNodeID(BoltNode), BoltCADNode.Name + " Results", GeomGraph, this, false);
			addChild(node);
			return true;
		}

		public CAD3DNode BoltCADNode => Parents[0];

		public IBoltNode BoltNode => (IBoltNode)Parents[0];

		public ResultsBoltsMetaData BoltsResultsMetaData { get; }

		/// <summary>
		/// Delegates to BoltContourOperationNode, so this operation and that one get the same ID
		/// for a given bolt node.
		/// </summary>
		public static string getBoltContourOperationNodeID(IBoltNode boltNode) {
			return BoltContourOperationNode.getBoltContourOperationNodeID(boltNode);
		}
	}

	public class MultiBoltContourGeometryNode : MultiLineQueryBase {
		public MultiBoltContourGeometryNode(string uid, string name, CAD3DGraph graph, MultiBoltContourOperationNode parentOperation, bool initializeLater)
			: base(uid, name, getSectionsSegments(parentOperation.BoltsResultsMetaData, parentOperation.BoltNode),
				 null, graph, 3, false, initializeLater) {
			FileLabel = "MultiBoltContourGeometryNode";
			if (parentOperation != null) {
				growParents(1);
				ParentOperation = parentOperation;
			}
			// Bolt indices run from 0 to BoltInvalidAndValidCount minus one, matching the order of
			// the point lists produced by getSectionsSegments.
			int numParents = parentOperation.BoltNode.BoltInvalidAndValidCount;
			BoltIDs = new List<ResultsBoltsMetaData.BoltIdentifier>(numParents);
			for (int pieceIndex = 0; pieceIndex < numParents; ++pieceIndex) {
				ResultsBoltsMetaData.BoltIdentifier boundaryApplicationID = new ResultsBoltsMetaData.BoltIdentifier(
					parentOperation.BoltNode.UID, pieceIndex);
				BoltIDs.Add(boundaryApplicationID);
			}
			// initialize Vertices, labels and labels2D
			Labels.Clear();
			Labels2D = new List<List<Label2DEntry>>(Vertices.Count);
			int count = 0;
			for (int i = 0; i < Vertices.Count; ++i) {
				count += Vertices[i].Count;
				Labels2D.Add(new List<Label2DEntry>(Vertices[i].Count));
			}
			Labels.Capacity = count;
			// Labels are built exactly as in the other multi-line contour nodes. Each Label2DEntry
			// stores the flat position that its null placeholder in Labels takes.
			for (int i = 0; i < Vertices.Count; ++i) {
				for (int j = 0; j < Vertices[i].Count; ++j) {
					MultiBoltContourLabelModel label = new MultiBoltContourLabelModel(Guid.NewGuid().ToString(),
						Vertices[i][j], this, (i, j));
					Labels2D[i].Add(new Label2DEntry(label, Labels.Count));
					Labels.Add(null);
				}
			}
		}
		public MultiBoltContourOperationNode BoltContourOperation => ParentOperation as MultiBoltContourOperationNode;

		public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes) {
			requiredSolidDataTypes.Add(47U);
		}

		public List<ResultsBoltsMetaData.BoltIdentifier> BoltIDs { get; private set; }

		/// <summary>
		/// Builds each bolt's polyline element by element across all sections in order. For each
		/// element it adds the first node location and, when present, the third location. After the
		/// walk it appends the second location of the final element only. For two elements without
		/// third locations, starting at A and B and with the last ending at C, the list is A, B, C.
		/// </summary>
		public static List<List<Point3D>> getSectionsSegments(ResultsBoltsMetaData boltsResultsMetaData, IBoltNode boltGeometryNode) {
			int numParents = boltGeometryNode.BoltInvalidAndValidCount;
			List<List<Point3D>> sectionsSegments = new List<List<Point3D>>(boltGeometryNode.BoltInvalidAndValidCount);
			for (int pieceIndex = 0; pieceIndex < numParents; ++pieceIndex) {
				List<Point3D> pieceSectionsSegments = new List<Point3D>();

				ResultsBoltsMetaData.BoltIdentifier boundaryApplicationID = new ResultsBoltsMetaData.BoltIdentifier(boltGeometryNode.UID, pieceIndex);
				int numPieces = boltsResultsMetaData.getBoltNumSections(boundaryApplicationID);
				if (numPieces > 0) {
					// All sections are read first so the walk below can tell the final section
					// from the rest.
					List<ResultsBoltsMetaData.BoltSection> sections = new List<ResultsBoltsMetaData.BoltSection>();
					for (int i = 0; i < numPieces; ++i) {
						ResultsBoltsMetaData.BoltSection section = boltsResultsMetaData.getBoltSection(boundaryApplicationID, i);
						sections.Add(section);
					}
					Point3D pieceLastNode = null;
					for (int currPiece = 0; currPiece < numPieces; ++currPiece) {
						for (int idx = 0; idx < sections[currPiece].elements.Count; ++idx) {
							pieceSectionsSegments.Add(sections[currPiece].elements[idx].nodeLocations.Item1);
							if(sections[currPiece].elements[idx].nodeLocations.Item3 != null)
								pieceSectionsSegments.Add(sections[currPiece].elements[idx].nodeLocations.Item3);
							// Only the last element of the last section sets the end point; the
							// second location of every earlier element is not added.
							if (currPiece == numPieces - 1 && idx == sections[currPiece].elements.Count - 1) {
								pieceLastNode = sections[currPiece].elements[idx].nodeLocations.Item2;
							}
						}
					}
					pieceSectionsSegments.Add(pieceLastNode);
				}

				// The list is added even when the bolt has no sections, so a list's position
				// always equals its bolt index.
				sectionsSegments.Add(pieceSectionsSegments);
			}
			return sectionsSegments;
		}
		public static string getBoltContourGeometryNodeID(IBoltNode boltNode) {
			return "geom-" + boltNode.UID;
		}

		public override void IntersectWithMesh() {
			// Don't do any mesh operations or the operaton will have to be expensive for no reason. This has strong implications with how plotting works.
			IntersectWithBoundingVolume();
		}
	}
	public class MultiBoltContourLabelModel : MultiLineQueryLabelModel {
		public MultiBoltContourLabelModel(string id, Point3D target, MultiLineQueryBase boltNode, (int layer, int index) index) :
			base(id, target, boltNode, index) {
		}
	}
}
