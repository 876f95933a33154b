/*
 * Attaches a boundary point part of the way along one segment of a polyline node, given by the
 * node, the segment index and a percent. Its position is recomputed from the polyline's current
 * vertices on every GetVertex call. When saved, it writes the node's UID instead of the node, and
 * a loaded value waits in _segmentWriteable until RelinkProject finds that node in the project's
 * database.
 */
using RFCJson;
using System;

namespace LORRAVIA
{
    public class BoundaryPointOnSegmentAttachment : BoundaryPointAttachment
    {
        /// <summary>
        /// Holds the (UID, index) read back from a save until RelinkProject resolves it; _segment
        /// stays unset until then.
        /// </summary>
        protected Tuple<string, int> _segmentWriteable;
        protected Tuple<Polyline2DNode, int> _segment;
        [RFCJson.Serializable]
        protected Tuple<string, int> _segmentSaveable
        {
            // Only the getter reads _segment, so saving needs a resolved node; loading goes
            // through the setter and leaves _segment untouched.
            get { return new Tuple<string, int>(_segment.Item1.UID, _segment.Item2); }
            set { _segmentWriteable = value; }
        }

        [RFCJson.Serializable]
        protected double _percentDistanceAlongSegment;

        internal Tuple<Polyline2DNode, int> Segment
        {
            get { return _segment; }
            set { _segment = value; }
        }

        public double PercentDistanceAlongSegment
        {
            get { return _percentDistanceAlongSegment; }
            internal set { _percentDistanceAlongSegment = value; }
        }

        public BoundaryPointOnSegmentAttachment(Tuple<Polyline2DNode, int> segment, double percentDistanceAlongSegment)
        {
            _segment = segment;
            _percentDistanceAlongSegment = percentDistanceAlongSegment;
        }

        public BoundaryPointOnSegmentAttachment(BoundaryPointOnSegmentAttachment other)
        {
            CopyFrom(other);
        }

        protected BoundaryPointOnSegmentAttachment() { }

        /// <summary>
        /// The tuple is new but the node is the same reference, so clones attach to the same
        /// polyline node.
        /// </summary>
        public void CopyFrom(BoundaryPointOnSegmentAttachment other)
        {
            _segment = new Tuple<Polyline2DNode, int>(other._segment.Item1, other._segment.Item2);
            _percentDistanceAlongSegment = other._percentDistanceAlongSegment;
        }

        /// <summary>
        /// Percent is relative to the segment from vertex k to k+1: start (0,0), end (10,0) and
        /// percent 0.3 give (3,0).
        /// </summary>
        public override LORRAVIA2DPoint GetVertex()
        {
            LORRAVIA2DPoint segmentStartVertex = _segment.Item1.Polyline.GetVertex(_segment.Item2);
            LORRAVIA2DPoint segmentEndVertex = _segment.Item1.Polyline.GetVertex(_segment.Item2 + 1);
            var segmentVec = new LORRAVIA2DVector(segmentStartVertex, segmentEndVertex);
            return segmentStartVertex + _percentDistanceAlongSegment * segmentVec;
        }

        public override Polyline2DNode GetNodeForAttachment()
        {
            return _segment.Item1;
        }

        public override object Clone()
        {
            return new BoundaryPointOnSegmentAttachment(this);
        }

        internal override int getIndexForAttachment()
        {
            return _segment.Item2;
        }

        /// <summary>
        /// Matches on the same node, segment and percent under the double IsEqualTo comparison;
        /// against a vertex attachment it delegates to that attachment's rule, which pairs percent
        /// 0 or 1 with the segment's end vertices.
        /// </summary>
        public override bool IsEqualTo(BoundaryPointAttachment attachment)
        {
            if (attachment == null) return false;

            if (attachment is BoundaryPointOnSegmentAttachment attachmentAsSoS)
            {
                return attachmentAsSoS._segment.Item1 == _segment.Item1 && attachmentAsSoS._segment.Item2 == _segment.Item2 && attachmentAsSoS._percentDistanceAlongSegment.IsEqualTo(_percentDistanceAlongSegment);
            }
            else if (attachment is BoundaryVertexAttachment attachmentAsVertex)
            {
                return attachmentAsVertex.IsEqualTo(this);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves only when a project is given and a saved value is waiting; if the UID does not
        /// resolve to a Polyline2DNode, the saved value stays for a later call.
        /// </summary>
        public override void RelinkProject(ICAD2DStagedProject project)
        {
            if (project != null && _segmentWriteable != null)
            {
                if (project.Database.GetNode(_segmentWriteable.Item1) is Polyline2DNode nodeToConnect)
                {
                    _segment = new Tuple<Polyline2DNode, int>(nodeToConnect, _segmentWriteable.Item2);
                    _segmentWriteable = null; //throw this away so that it is never readable
                }
            }
        }
    }
}
