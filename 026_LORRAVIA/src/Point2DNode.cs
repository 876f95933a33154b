/*
 * Wraps one point as a geometry node. It re-raises the point's PointGeometryChanged as
 * NodeGeometryChanged, so node listeners hear about in-place edits of the point as well as its
 * replacement.
 */
using System;

namespace LORRAVIA
{
    public class Point2DNode : CAD2DGeometryNode
    {
        protected Point2DNode()
            : base() { }
        public Point2DNode(string uid, LORRAVIA2DPoint point, string name, IStagedProject stagedProject)
            : base(uid, name, stagedProject)
        {
            this.Point = point;
        }
        /// <summary>
        /// Gives the node a new GUID string as its uid.
        /// </summary>
        public Point2DNode(LORRAVIA2DPoint point, string name, IStagedProject stagedProject)
            : this(Guid.NewGuid().ToString(), point, name, stagedProject)
        {
        }

        [RFCJson.Serializable]
        private LORRAVIA2DPoint _point;

        public LORRAVIA2DPoint Point
        {
            get { return _point; }
            set
            {
                // Assigning the same reference does nothing. Otherwise the handler moves from the
                // old point to the new one, either of which may be null, and both change
                // notifications fire.
                if (_point != value)
                {
                    if (_point != null)
                    {
                        _point.PointGeometryChanged -= this.PointGeometryChanged;
                    }
                    _point = value;
                    if (_point != null)
                    {
                        _point.PointGeometryChanged += this.PointGeometryChanged;
                    }
                    RaisePropertyChanged("Point");
                    NodeGeometryChanged?.Invoke();
                }
            }
        }

        private void PointGeometryChanged(object sender)
        {
            NodeGeometryChanged?.Invoke();
        }
    }
}
