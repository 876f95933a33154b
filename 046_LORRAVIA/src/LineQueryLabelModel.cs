using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Label for one sample of a line query; Index is the sample's position in the query's list of
    /// sample locations.
    /// </summary>
    public class LineQueryLabelModel : LabelModel, IGeometryNodeWrapper
    {
        public LineQueryLabelModel(string id, Point3D target, LineQueryBase lineQueryNode, int index)
            : base(id, target)
        {
            QueryNode = lineQueryNode;
            Index = index;
        }
        /// <summary>
        /// Gets the Query Node.
        /// </summary>
        public LineQueryBase QueryNode { get; private set; }
        /// <summary>
        /// Gets the <see cref="GeometryNode"/>
        /// </summary>
        public GeometryNode GeometryNode { get { return QueryNode; } }
        /// <summary>
        /// Gets the line query.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// To the serial object.
        /// </summary>
        /// <param name="shObject">The sh object.</param>
        /// <param name="shDoc">The sh document.</param>
        /// <returns></returns>
        public override SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // we don't serialize the line query label model, since this is handled by the polyline query
            // we leave a blank, though, to avoid this label from trying to call update position via its id.
            return shObject;
        }
        /// <summary>
        /// Froms the serial object.
        /// </summary>
        /// <param name="shObject">The sh object.</param>
        /// <param name="shDoc">The sh document.</param>
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // don't do anything here, we don't serialize this.
        }
    }
}
