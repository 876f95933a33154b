/*
 * A label tied to one multi-line query node, carrying a pair of indices. The first and second
 * index are stored as given. It exposes the query node as its geometry node.
 */
using System;

using devDept.Geometry;

namespace LORRAVIA
{
	public class MultiLineQueryLabelModel : LabelModel, IGeometryNodeWrapper
	{
		public MultiLineQueryLabelModel(string id, Point3D target, MultiLineQueryBase lineQueryNode, (int firstIndex, int secondIndex) index)
			: base(id, target)
		{
            QueryNode = lineQueryNode;
            Index = index;
        }

		public MultiLineQueryBase QueryNode { get; }

        public GeometryNode GeometryNode => QueryNode;

        public (int firstIndex, int secondIndex) Index { get; }

        /// <summary>
        /// Serialization writes nothing of its own: the element is returned unchanged, and reading
        /// restores nothing.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			return shObject;
        }

		public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{ }
	}
}
