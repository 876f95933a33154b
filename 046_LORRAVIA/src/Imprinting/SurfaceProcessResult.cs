/*
 * Carries the result of surface processing: imprinted triangle indices on the combined target
 * mesh, plus one record per geometry node. Each record collects face indices and converts them
 * lazily to that node's triangle indices, using the node's Sub.TrianglesOfFaces, the first time
 * TrianglesToHaveImprints is read.
 */
using System.Collections.Generic;

namespace LORRAVIA.Imprinting
{
    /// <summary>
    /// Note ImprintedTrianglesOnIntersected indices is different from ImprintedTrianglesOnOrignalGeometryNodesEntity
    /// </summary>
    public class SurfaceProcessResult
    {
        public IEnumerable<ImprintsOnGeometry> ImprintedTrianglesOnOrignalGeometryNodesEntity;
        public HashSet<int> ImprintedTrianglesOnIntersected { get; } /// indices on combined target mesh

        public SurfaceProcessResult(HashSet<int> imprintedTrianglesOnIntersected,
            IEnumerable<ImprintsOnGeometry> imprintedTrianglesOnOrignalGeometryNodesEntity)
        {
            this.ImprintedTrianglesOnIntersected = imprintedTrianglesOnIntersected;
            this.ImprintedTrianglesOnOrignalGeometryNodesEntity = imprintedTrianglesOnOrignalGeometryNodesEntity;
        }
    }

    public class ImprintsOnGeometry
    {
        public GeometryNode Node { get; }
        private List<int> _trianglesToHaveImprints = null;
        public List<int> TrianglesToHaveImprints
        {
            get
            {
                // The result is cached after the first read. Faces added later are not reflected
                // until FindTrianglesFromFaces is called again.
                if (_trianglesToHaveImprints == null) this.FindTrianglesFromFaces();
                return _trianglesToHaveImprints;
            }
        }
        public HashSet<int> FacesToHaveImprints { get; } = new HashSet<int>();

        public ImprintsOnGeometry(GeometryNode node)
        {
            this.Node = node;
        }

        public void FindTrianglesFromFaces()
        {
            // This recomputes from the current face set and replaces any cached list.
            _trianglesToHaveImprints = this.Node.Sub.TrianglesOfFaces(this.FacesToHaveImprints);
        }
    }
}
