using System;
using System.Collections.Generic;
using device = devDept.Geometry;

namespace RS3
{
	public partial class RS3LegacyNodeReader
	{
		/// <summary>
		/// Reads an exterior query node in three steps: the shared geometry-node record through
		/// LoadCommonGeometryNodeData, one int that is discarded, and then node construction inside
		/// project.LongActionHandler.ExecOnGUI. Inside that delegate the node gets its entity data,
		/// external-divided flag, role, per-stage properties and selection state. The parent and
		/// child UID lists come from the common record and are returned through the out parameters.
		/// </summary>
		LORRAVIA.CAD3DNode LoadExteriorQueryNode(out List<string> parents, out List<string> children)
		{
			string UID, Name;
			LORRAVIA.LabelModel label;
			devDept.Eyeshot.Entities.Entity cleanEntity;
			bool isExternalDivided;
			string Role;
			List<Tuple<string, string>> appliedProperties;
			bool isSelected;

			// The two discarded outs are values from the common record that this node type does
			// not use.
			LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
				out _, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out _);

			// Skip over Flags
			_ = reader.ReadInt32();

			// node starts as null and is assigned only inside the ExecOnGUI delegate, so the
			// method returns whatever that delegate built.
			LORRAVIA.ExteriorQueryNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				// The flags int read just above only advances the reader and does not reach the
				// node.
				node = new LORRAVIA.ExteriorQueryNode(UID, Name, label, cad_project.GeomGraph, true);

				LORRAVIA.GeometryNode.SetEntityData(cleanEntity, node);
				LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
				node.Role = Role;

				// Each entry pairs a stage key (Item1) with a property key (Item2). When Item2
				// equals the sentinel string, null is applied for that stage and propertyData is
				// not consulted. For example, ("S2", sentinel) calls ApplyProperty(stages["S2"],
				// null), while ("S2", "P7") applies propertyData["P7"].
				foreach (Tuple<string, string> p in appliedProperties) {
					node.ApplyProperty(stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[p.Item2]);
				}
				// Selection is restored only after the properties have been applied.
				node.IsSelected = isSelected;
			});

			return node;
		}

		/// <summary>
		/// Reads the same bytes in the same order as LoadExteriorQueryNode, including the discarded
		/// flags int, but builds an ExcavationQueryNode.
		/// </summary>
		LORRAVIA.CAD3DNode LoadExcavationQueryNode(out List<string> parents, out List<string> children)
		{
			string UID, Name;
			LORRAVIA.LabelModel label;
			devDept.Eyeshot.Entities.Entity cleanEntity;
			bool isExternalDivided;
			string Role;
			List<Tuple<string, string>> appliedProperties;
			bool isSelected;

			LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
				out _, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out _);

			// Skip over Flags
			_ = reader.ReadInt32();

			LORRAVIA.ExcavationQueryNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ExcavationQueryNode(UID, Name, label, cad_project.GeomGraph, true);

				LORRAVIA.GeometryNode.SetEntityData(cleanEntity, node);
				LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
				node.Role = Role;

				foreach (Tuple<string, string> p in appliedProperties) {
					node.ApplyProperty(stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[p.Item2]);
				}
				node.IsSelected = isSelected;
			});

			return node;
		}

		/// <summary>
		/// A model facet query record carries one extra int after the common geometry data, and
		/// that int becomes the resultMaterial constructor argument. Unlike the two query loaders
		/// above, this node is built against project.RS3ModelGraph rather than
		/// cad_project.GeomGraph.
		/// </summary>
		LORRAVIA.CAD3DNode LoadModelFacetQueryNode(out List<string> parents, out List<string> children)
		{
			string UID, Name;
			LORRAVIA.LabelModel label;
			devDept.Eyeshot.Entities.Entity cleanEntity;
			bool isExternalDivided;
			string Role;
			List<Tuple<string, string>> appliedProperties;
			bool isSelected;

			LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
				out _, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out _);

			// This int must be read before the next record begins. Here it is kept, whereas the
			// query loaders above discard theirs.
			int resultMaterial = reader.ReadInt32();
			ModelFacetQueryNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new ModelFacetQueryNode(UID, Name, label, project.RS3ModelGraph, null, resultMaterial, true);
				LORRAVIA.GeometryNode.SetEntityData(cleanEntity, node);
				LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
				node.Role = Role;

				foreach (Tuple<string, string> p in appliedProperties) {
					node.ApplyProperty(stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[p.Item2]);
				}
				node.IsSelected = isSelected;
			});

			return node;
		}

		/// <summary>
		/// Uses the same layout as LoadModelFacetQueryNode: the common geometry record followed by
		/// one resultMaterial int. The node is built against cad_project.GeomGraph.
		/// </summary>
		LORRAVIA.CAD3DNode LoadDisplacementVectorsNode(out List<string> parents, out List<string> children)
		{
			string UID, Name;
			LORRAVIA.LabelModel label;
			devDept.Eyeshot.Entities.Entity cleanEntity;
			bool isExternalDivided;
			string Role;
			List<Tuple<string, string>> appliedProperties;
			bool isSelected;

			LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
				out _, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out _);

			int resultMaterial = reader.ReadInt32();

			DisplacementVectorsNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new DisplacementVectorsNode(UID, Name, label, cad_project.GeomGraph, null, resultMaterial, true);
				LORRAVIA.GeometryNode.SetEntityData(cleanEntity, node);
				LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
				node.Role = Role;

				foreach (Tuple<string, string> p in appliedProperties) {
					node.ApplyProperty(stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[p.Item2]);
				}
				node.IsSelected = isSelected;
			});

			return node;
		}

		/// <summary>
		/// Uses the same layout and construction sequence as LoadDisplacementVectorsNode, but
		/// creates a DeformationNode.
		/// </summary>
		LORRAVIA.CAD3DNode LoadDeformationNode(out List<string> parents, out List<string> children)
		{
			string UID, Name;
			LORRAVIA.LabelModel label;
			devDept.Eyeshot.Entities.Entity cleanEntity;
			bool isExternalDivided;
			string Role;
			List<Tuple<string, string>> appliedProperties;
			bool isSelected;

			LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children,
				out _, out cleanEntity, out label, out isExternalDivided, out appliedProperties, out isSelected, out _);

			int resultMaterial = reader.ReadInt32();

			DeformationNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new DeformationNode(UID, Name, label, cad_project.GeomGraph, null, resultMaterial, true);
				LORRAVIA.GeometryNode.SetEntityData(cleanEntity, node);
				LORRAVIA.CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
				node.Role = Role;

				foreach (Tuple<string, string> p in appliedProperties) {
					node.ApplyProperty(stages[p.Item1], p.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[p.Item2]);
				}
				node.IsSelected = isSelected;
			});

			return node;
		}

		/// <summary>
		/// From here on, operation nodes read only the lighter LoadCommonNodeData record (UID,
		/// name, role, parents, children), with no entity, label or applied properties. Their
		/// geometry inputs are constructed as null or as empty lists, and the input and output UID
		/// lists are handed back through parents and children.
		/// </summary>
		LORRAVIA.CAD3DNode LoadDifferenceNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.DifferenceNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.DifferenceNode(UID, Name, null, null, false, cad_project.GeomGraph, null, null);
			});

			// Role is assigned after ExecOnGUI has returned, so this line depends on the delegate
			// having already set node.
			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadIntersectionNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.IntersectionNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.IntersectionNode(UID, Name, null, null, cad_project.GeomGraph, null, null);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// A loft record adds three values after the common record, in this order: the int degree,
		/// the close-top boolean and the close-bottom boolean.
		/// </summary>
		LORRAVIA.CAD3DNode LoadLoftNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			int degree = reader.ReadInt32();
			// The two booleans are told apart only by their order, so swapping these reads would
			// swap the top and bottom caps without any error.
			bool close_top = reader.ReadBoolean();
			bool close_bottom = reader.ReadBoolean();

			LORRAVIA.LoftNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				// The loft starts with an empty list of indexed inputs. Only degree and the cap
				// flags come from the stream.
				node = new LORRAVIA.LoftNode(UID, Name, new List<LORRAVIA.ObservableIndexedGeometryNode>(),
									degree, close_top, close_bottom, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// Reverse-curve records and bounding-curve extraction records have no data beyond the
		/// common record, and each node starts with an empty input list.
		/// </summary>
		LORRAVIA.CAD3DNode LoadReverseCurveNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ReverseCurveNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ReverseCurveNode(UID, Name, new List<LORRAVIA.GeometryNode>(), cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadExtractBoundingCurveNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ExtractBoundingCurveNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ExtractBoundingCurveNode(UID, Name, new List<LORRAVIA.GeometryNode>(), cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// The splitter, imprint and external loaders below read nothing past the common record.
		/// They differ only in the node type they construct and in which constructor arguments are
		/// null or false.
		/// </summary>
		LORRAVIA.CAD3DNode LoadSplitterNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.SplitterNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.SplitterNode(UID, Name, null, null, cad_project.GeomGraph, null, null);
			});

			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadImprintVertexNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ImprintVertexNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ImprintVertexNode(UID, Name, null, null, cad_project.GeomGraph, false);
			});

			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadImprintEdgeNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ImprintEdgeNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ImprintEdgeNode(UID, Name, null, null, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadExternalExtensionNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ExternalExtensionNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ExternalExtensionNode(UID, Name, null, cad_project.GeomGraph, null, null);
			});


			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadExternalSplitterNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ExternalSplitterNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ExternalSplitterNode(UID, Name, null, null, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadExternalPresplittedNode(out List<string> parents,
											 out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.ExternalPresplittedNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ExternalPresplittedNode(UID, Name, null, null, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// An extrusion record holds a direction vector as three doubles (X, Y, Z), then offset and
		/// depth, and for newer versions a close-volume flag.
		/// </summary>
		LORRAVIA.CAD3DNode LoadExtrusionNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			device.Vector3D dir = new device.Vector3D();
			dir.X = reader.ReadDouble();
			dir.Y = reader.ReadDouble();
			dir.Z = reader.ReadDouble();
			double offset = reader.ReadDouble();
			double depth = reader.ReadDouble();

			bool close_volume = false;
			// close_volume is stored only when version is at least 2.0012. In older records it
			// stays false and nothing more is read. For example, version 2.0011 reads five
			// doubles, while version 2.0012 reads five doubles and then a boolean.
			if (version >= 2.0012) {
				close_volume = reader.ReadBoolean();
			}

			LORRAVIA.ExtrusionNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.ExtrusionNode(UID, Name, null, dir, offset, depth, close_volume, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// A revolve record is read in this exact order: start angle, delta angle, axis (X, Y, Z),
		/// center (X, Y, Z), an int slice count and a tolerance double. All of these are passed
		/// straight to the RevolveNode constructor.
		/// </summary>
		LORRAVIA.CAD3DNode LoadRevolveNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			double startAngle = reader.ReadDouble();
			double deltaAngle = reader.ReadDouble();

			device.Vector3D revolvingAxis = new device.Vector3D();
			revolvingAxis.X = reader.ReadDouble();
			revolvingAxis.Y = reader.ReadDouble();
			revolvingAxis.Z = reader.ReadDouble();

			device.Point3D center = new device.Point3D();
			center.X = reader.ReadDouble();
			center.Y = reader.ReadDouble();
			center.Z = reader.ReadDouble();

			int slices = reader.ReadInt32();
			double tolerance = reader.ReadDouble();

			LORRAVIA.RevolveNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.RevolveNode(UID, Name, null, cad_project.GeomGraph, startAngle, deltaAngle, revolvingAxis, center,
					slices, tolerance);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// A copy record holds two points, two vectors, two copy counts, two spacings, a 2D flag
		/// and a UID string, in that order. Each point and vector is stored as X, Y, Z doubles.
		/// </summary>
		LORRAVIA.CAD3DNode LoadCopyNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			device.Point3D firstPoint = new device.Point3D();
			firstPoint.X = reader.ReadDouble();
			firstPoint.Y = reader.ReadDouble();
			firstPoint.Z = reader.ReadDouble();

			device.Point3D secondPoint = new device.Point3D();
			secondPoint.X = reader.ReadDouble();
			secondPoint.Y = reader.ReadDouble();
			secondPoint.Z = reader.ReadDouble();

			device.Vector3D firstVector = new device.Vector3D();
			firstVector.X = reader.ReadDouble();
			firstVector.Y = reader.ReadDouble();
			firstVector.Z = reader.ReadDouble();

			device.Vector3D secondVector = new device.Vector3D();
			secondVector.X = reader.ReadDouble();
			secondVector.Y = reader.ReadDouble();
			secondVector.Z = reader.ReadDouble();

			int firstCopies = reader.ReadInt32();
			int secondCopies = reader.ReadInt32();
			double firstSpacing = reader.ReadDouble();
			double secondSpacing = reader.ReadDouble();

			bool twoD = reader.ReadBoolean();

			// This uid is a separate string from the node's own UID and is passed as the third
			// constructor argument.
			string uid = reader.ReadString();

			LORRAVIA.CopyNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.CopyNode(UID, Name, uid, cad_project.GeomGraph, firstPoint, secondPoint, firstVector, secondVector,
						firstCopies, secondCopies, firstSpacing, secondSpacing, twoD);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// Sweep records vary by version. close_volume appears from version 1.004, reverse_path
		/// appears from version 1.005, and records before 1.005 store an extra profile coordinate.
		/// For example, version 1.004 reads the close flag, leaves reverse_path false, and reads x,
		/// y and the extra z.
		/// </summary>
		LORRAVIA.CAD3DNode LoadSweepNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			bool close_volume = false;
			if (version >= 1.004)
				close_volume = reader.ReadBoolean();

			bool reverse_path = false;
			if (version >= 1.005)
				reverse_path = reader.ReadBoolean();

			double x, y;
			x = reader.ReadDouble();
			y = reader.ReadDouble();
			device.Point2D profilePoint = new device.Point2D(x, y);

			// The profile point is two-dimensional, so the old z value is read and thrown away
			// only so that the normal that follows is read from the right place.
			if (version < 1.005) {
				double z = reader.ReadDouble();
			}

			double nx, ny, nz;
			nx = reader.ReadDouble();
			ny = reader.ReadDouble();
			nz = reader.ReadDouble();
			device.Vector3D profileNormal = new device.Vector3D(nx, ny, nz);

			// The roll angle is the last field of the sweep record.
			double profileRollAngle = reader.ReadDouble();

			LORRAVIA.SweepNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.SweepNode(UID, Name, null, null, close_volume, reverse_path,
							 profilePoint, profileNormal, profileRollAngle, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// A transformation record holds a marker string. Unless the marker equals the sentinel,
		/// sixteen doubles follow and form a 4×4 matrix. With the sentinel, no doubles are read and
		/// the node receives a null transformation.
		/// </summary>
		LORRAVIA.CAD3DNode LoadTransformationNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			device.Transformation transformation = null;
			string hasTransformation = reader.ReadString();
			if (hasTransformation != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") {
				double[,] transform = new double[4, 4];
				// The matrix is filled row by row, with i as the outer loop. The first four
				// doubles fill row 0, and transform[1,0] is the fifth value read.
				for (int i = 0; i < 4; ++i)
					for (int j = 0; j < 4; ++j)
						transform[i, j] = reader.ReadDouble();
				transformation = new device.Transformation(transform);
			}

			LORRAVIA.TransformationNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.TransformationNode(UID, Name, null, transformation, cad_project.GeomGraph, null);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// Reads the same optional matrix as LoadTransformationNode, followed by a counted list of
		/// pieces. The pieces are not passed to the node. Instead they are stored in
		/// operationPieces under this node's UID.
		/// </summary>
		LORRAVIA.CAD3DNode LoadSubEntityTransformationNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

			device.Transformation transformation = null;
			string hasTransformation = reader.ReadString();
			if (hasTransformation != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") {
				double[,] transform = new double[4, 4];
				for (int i = 0; i < 4; ++i) {
					for (int j = 0; j < 4; ++j)
						transform[i, j] = reader.ReadDouble();
				}

				transformation = new device.Transformation(transform);
			}

			// pieceCount sets both the list capacity and the loop bound. A count of zero reads no
			// pieces and stores an empty list under the UID.
			int pieceCount = reader.ReadInt32();

			List<PieceData> piecesData = new List<PieceData>(pieceCount);

			for (int i = 0; i < pieceCount; ++i) {
				PieceData pieceData = new PieceData();
				pieceData.SuperEntityID = reader.ReadString();

				// The element reader wraps the same reader. Each piece's entity data therefore
				// sits in the stream between its SuperEntityID string and its level int.
				LORRAVIA.LegacyEyeshotBinReader binReader = new LORRAVIA.LegacyEyeshotBinReader(reader);

				pieceData.Piece = binReader.LoadElement();
				// The level is stored as an int and is cast directly to EntityLevel.
				pieceData.Level = (LORRAVIA.EntityLevel)reader.ReadInt32();
				piecesData.Add(pieceData);
			}

			operationPieces.Add(UID, piecesData);

			LORRAVIA.SubEntityTransformationNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.SubEntityTransformationNode(UID, Name, null, null, transformation, cad_project.GeomGraph);
			});


			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadUnionNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);
			LORRAVIA.UnionNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.UnionNode(UID, Name, null, cad_project.GeomGraph, null, null);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// Reads a segment path in this order: its uid, the UID of a 2D line node, the close and
		/// reverse flags, a vector as three doubles, and finally one element for the 3D path. The
		/// SegmentPath is built from all of these.
		/// </summary>
		void LoadSegmentPath(out LORRAVIA.SegmentPath segment_path)
		{
			string uid = reader.ReadString();
			string line2d_uid = reader.ReadString();
			bool close = reader.ReadBoolean();
			bool reverse_path = reader.ReadBoolean();

			double x, y, z;
			x = reader.ReadDouble();
			y = reader.ReadDouble();
			z = reader.ReadDouble();

			LORRAVIA.GeometryNode line2d_node = null;
			if (line2d_uid != "<none>") {
				if (nodes.Contains(line2d_uid))
					line2d_node = nodes[line2d_uid] as LORRAVIA.GeometryNode;
			}

			var binReader = new LORRAVIA.LegacyEyeshotBinReader(reader);
			var path3d = binReader.LoadElement();

			// If the loaded element is not an ICurve, the as cast passes null as the path.
			segment_path = new LORRAVIA.SegmentPath(uid, path3d as devDept.Eyeshot.Entities.ICurve, line2d_node,
									close, reverse_path, new device.Vector3D(x, y, z));
		}

		/// <summary>
		/// A segment record holds the common record, an embedded segment path, a count-prefixed
		/// list of segment lengths, and then a direction flag.
		/// </summary>
		LORRAVIA.CAD3DNode LoadSegmentNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			LoadSegmentPath(out LORRAVIA.SegmentPath path);

			// For example, a count of 3 reads three doubles into segmentLengths before the
			// directionFlipped boolean. A count of 0 reads none and goes straight to the flag.
			int segmentCount = reader.ReadInt32();
			List<double> segmentLengths = new List<double>(segmentCount);

			for (int i = 0; i < segmentCount; ++i)
				segmentLengths.Add(reader.ReadDouble());

			bool directionFlipped = reader.ReadBoolean();

			LORRAVIA.SegmentNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.SegmentNode(UID, Name, null, path, segmentLengths,
									directionFlipped, cad_project.GeomGraph, null, null);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// Section-by-plane and planar-polygon records have no data beyond the common record.
		/// </summary>
		LORRAVIA.CAD3DNode LoadSectionGeomByPlaneNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			LORRAVIA.SectionGeomByPlaneNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.SectionGeomByPlaneNode(UID, Name, null, null, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		LORRAVIA.CAD3DNode LoadPlanarPolygonNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role,
				out parents, out children);

			LORRAVIA.CreatePlanarPolygonNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.CreatePlanarPolygonNode(UID, Name, null, -1, cad_project.GeomGraph);
			});

			node.Role = Role;

			return node;
		}

		/// <summary>
		/// The borehole application node is attached to the BoreholeContainer of the geometry
		/// graph, with the graph viewed as an RS3ModelGraph. It starts with an empty input list.
		/// </summary>
		LORRAVIA.CAD3DNode LoadBoreholeApplicationNode(out List<string> parents, out List<string> children)
		{
			LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
			LORRAVIA.BoreholeApplicationNode node = null;

			project.LongActionHandler.ExecOnGUI(() => {
				node = new LORRAVIA.BoreholeApplicationNode(UID, Name, new List<LORRAVIA.GeometryNode>(), (cad_project.GeomGraph as RS3ModelGraph).BoreholeContainer);
			});

			node.Role = Role;

			return node;
		}
	}
}
