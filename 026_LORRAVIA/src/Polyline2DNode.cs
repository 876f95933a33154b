/*
 * Wraps a Polyline2D as a geometry node, forwards its GeometryChanged as NodeGeometryChanged, and
 * exposes Length and Area in its property tree. As an ITranslateable it moves the whole polyline.
 * GenerateNodeClones saves a TempPolyline2DNode preview, Translate moves the geometry,
 * RestoreFromClones copies the saved geometry back, and ClearClonedNodes disconnects and drops the
 * preview. RestoreFromClones and ClearClonedNodes need GenerateNodeClones to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    [RFCJson.RuntimeType]
    public class Polyline2DNode : CAD2DGeometryNode, ITranslateable
    {

        [RFCJson.Serializable]
        protected Polyline2D _polyline;

        private Polyline2DNode _clonedNodeForTranslation;

        public Polyline2D Polyline
        {
            get
            {
                return _polyline;
            }
        }

        protected Polyline2DNode() : base() { }
        public Polyline2DNode(Polyline2D polyline, string name, IStagedProject stagedProject)
            : this(Guid.NewGuid().ToString(), polyline, name, stagedProject)
        {
        }
        public Polyline2DNode(string uid, Polyline2D polyline, string name, IStagedProject stagedProject)
            : base(uid, name, stagedProject)
        {
            setupNewPolyline(polyline);
        }
        /// <summary>
        /// Detaches the handler from any previous polyline before attaching it to the new one, so
        /// the old polyline no longer raises this node's events.
        /// </summary>
        private void setupNewPolyline(Polyline2D newLine)
        {
            if (_polyline != null)
            {
                _polyline.GeometryChanged -= this.OnPolylineGeometryChanged;
            }
            _polyline = newLine;
            _polyline.GeometryChanged += this.OnPolylineGeometryChanged;
        }
        public override void OnDeserialize(IStagedProject project)
        {
            if (_polyline != null)
            {
                // A deserialized _polyline has no handler attached by this class until this runs.
                _polyline.GeometryChanged += this.OnPolylineGeometryChanged;
            }
            base.OnDeserialize(project);
        }
        public override void CopyAssign(object from)
        {
            base.CopyAssign(from);
            Polyline2DNode fromNode = (Polyline2DNode)from;
            // Throws InvalidCastException unless from is a Polyline2DNode. The geometry is copied
            // into the existing polyline, so its subscription stays in place.
            _polyline.CopyAssign(fromNode._polyline);
        }
        protected virtual void OnPolylineGeometryChanged(object sender)
        {
            NodeGeometryChanged?.Invoke();
        }

        public Polyline2DNode CreateNodeToPreview()
        {
            Polyline2D newPoly = null;
            // An Intersecting2DPolyline is rebuilt through its own constructor to keep its type.
            // Any other polyline becomes a LORRAVIA2DPolyline built from its points and polygon
            // flag.
            if (Polyline is Intersecting2DPolyline intPoly)
            {
                newPoly = new Intersecting2DPolyline(intPoly);
            }
            else
            {
                newPoly = new LORRAVIA2DPolyline(Polyline.Points, Polyline.IsPolygon);
            }
            return new TempPolyline2DNode(newPoly, "Old " + this.Name, _stagedProject);
        }

        public void Translate(LORRAVIA2DVector offset, bool showingIntersectedVertices)
        {
            // Unless intersected vertices are shown, intersection points are cleared before the
            // move.
            if (!showingIntersectedVertices)
            {
                if (_polyline is Intersecting2DPolyline intPoly)
                {
                    intPoly.ClearIntersectedPoints();
                }
            }
            _polyline.Translate(offset);
        }

        public IEnumerable<CAD2DGeometryNode> GenerateNodeClones()
        {
            // Replaces any earlier preview; only one clone is kept.
            _clonedNodeForTranslation = CreateNodeToPreview();
            return new List<CAD2DGeometryNode>() { _clonedNodeForTranslation };
        }
        public void RestoreFromClones()
        {
            Polyline.CopyGeometryFromClone(_clonedNodeForTranslation.Polyline);
        }
        public void ClearClonedNodes()
        {
            _clonedNodeForTranslation.DisconnectListeners();
            _clonedNodeForTranslation = null;
        }
        public LORRAVIA2DPoint GetRoughCenter()
        {
            return Polyline.GetExtents().Center();
        }
        public IList<CADNode> GetOriginalNodes()
        {
            return new List<CADNode>() { this };
        }
        [DisplayProperty("Length", "[0,inf)", Unit.UnitType.LENGTH, "Length")]
        public double Length
        {
            get
            {
                // With no polyline the length is 0.
                if (Polyline != null)
                    return Polyline.GetLength();
                return 0;
            }
        }
        [DisplayProperty("Area", "[0,inf)", Unit.UnitType.LENGTH, "Area")]
        public double Area
        {
            get
            {
                double area = 0.0;
                // Open polylines report 0; only polygons get an area.
                if(Polyline != null && this.Polyline.IsPolygon)
                {
                    BCGeometry.PolygonArea(this.Polyline, out area);
                }
                return area;
            }
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Length");
            // Area enters the tree only for polygons, matching the Area getter.
            if (Polyline.IsPolygon)
            {
                tree.AddNodeToRoot("Area");
            }
            return tree;
        }
    }
}
