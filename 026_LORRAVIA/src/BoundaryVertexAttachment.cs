/*
 * Attaches a boundary point to one vertex of a polyline node by index and reads its position from
 * the polyline each time. It saves the node as its UID and restores the node reference through
 * RelinkProject, the same scheme the point-on-segment attachment uses.
 */
using RFCJson;
using System;

namespace LORRAVIA
{
    public class BoundaryVertexAttachment : BoundaryPointAttachment
    {
        /// <summary>
        /// Holds the (UID, index) read back from a save until RelinkProject resolves it into
        /// _vertex.
        /// </summary>
        protected Tuple<string, int> _vertexWriteable;

        protected Tuple<Polyline2DNode, int> _vertex;
        [RFCJson.Serializable]
        protected Tuple<string, int> _vertexSaveable
        {
            // Saving needs _vertex resolved; loading only fills _vertexWriteable.
            get { return new Tuple<string, int>(_vertex.Item1.UID, _vertex.Item2); }
            set { _vertexWriteable = value; }
        }

        internal Tuple<Polyline2DNode, int> Vertex
        {
            get { return _vertex; }
            set { _vertex = value; }
        }

        public BoundaryVertexAttachment(Tuple<Polyline2DNode, int> vertex)
        {
            _vertex = vertex;
        }

        public BoundaryVertexAttachment(BoundaryVertexAttachment other)
        {
            CopyFrom(other);
        }

        protected BoundaryVertexAttachment() { }

        public void CopyFrom(BoundaryVertexAttachment other)
        {
            // A new tuple, but the same node reference.
            _vertex = new Tuple<Polyline2DNode, int>(other._vertex.Item1, other._vertex.Item2);
        }

        public override LORRAVIA2DPoint GetVertex()
        {
            return _vertex.Item1.Polyline.GetVertex(_vertex.Item2);
        }

        public override Polyline2DNode GetNodeForAttachment()
        {
            return _vertex.Item1;
        }

        public override object Clone()
        {
            return new BoundaryVertexAttachment(this);
        }

        internal override int getIndexForAttachment()
        {
            return _vertex.Item2;
        }

        /// <summary>
        /// A point on segment k equals vertex k at percent 0 and vertex k+1 at percent 1; for
        /// example, (node, 3) at 1.0 matches vertex (node, 4). Any other percent never matches a
        /// vertex.
        /// </summary>
        public override bool IsEqualTo(BoundaryPointAttachment attachment)
        {
            if (attachment == null) return false;

            if (attachment is BoundaryVertexAttachment attachmentAsVertex)
            {
                return attachmentAsVertex._vertex.Item1 == _vertex.Item1 && attachmentAsVertex._vertex.Item2 == _vertex.Item2;
            }
            else if (attachment is BoundaryPointOnSegmentAttachment attachmentOnSegment)
            {
                if (attachmentOnSegment.Segment.Item1 == _vertex.Item1)
                {
                    if (attachmentOnSegment.PercentDistanceAlongSegment.IsEqualTo(1))
                    {
                        return attachmentOnSegment.Segment.Item2 + 1 == _vertex.Item2;
                    }
                    if (attachmentOnSegment.PercentDistanceAlongSegment.IsEqualTo(0))
                    {
                        return attachmentOnSegment.Segment.Item2 == _vertex.Item2;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves only with a project and a waiting saved value; an unresolved UID keeps the
        /// saved value for a later call.
        /// </summary>
        public override void RelinkProject(ICAD2DStagedProject project)
        {
            if (project != null && _vertexWriteable != null)
            {
                if (project.Database.GetNode(_vertexWriteable.Item1) is Polyline2DNode nodeToConnect)
                {
                    _vertex = new Tuple<Polyline2DNode, int>(nodeToConnect, _vertexWriteable.Item2);
                    _vertexWriteable = null; //throw this away so that it is never readable
                }
            }
        }
    }
}
