/*
 * Wraps isosurface settings in a graph node whose geometry is a mesh that starts empty. Changing
 * the data type and value through the node empties the mesh and raises GeometryUpdated.
 * ForceRecompute only raises ForceCompute, for whichever subscriber rebuilds the surface.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityOperators.Map;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA {

    public class IsosurfaceNode : GeometryNode {
        public static string IsosurfaceNodeFileLabel = "IsosurfaceNode";

        public System.EventHandler GeometryUpdated;
        /// <summary>
        /// value.ToString() follows the current culture, so data type "Stress" with value 2.5 gives
        /// "Isosurface Stress (2.5)" or "Isosurface Stress (2,5)".
        /// </summary>
        public static string GetNewIsosurfaceNodeName(string dataType, double value) {
            return $"Isosurface {dataType} ({value.ToString()})";
        }
        public IsosurfaceNode(string uid, string name, CAD3DGraph graph, bool initializeLater, IsosurfaceData data) : this(uid, name, null, graph, initializeLater, data) { }
        public IsosurfaceNode(string uid, string name,
            LabelModel label, CAD3DGraph graph, bool initializeLater, IsosurfaceData data) :
            base(uid, name, new EdgyMesh(), null, label, graph, false, initializeLater, null, null) {
            this.Data = data;
            this.FileLabel = IsosurfaceNodeFileLabel;
            // Cleared after the base constructor has run, so any properties the base applied are
            // dropped.
            this.AppliedProperties.Clear();
            this.Role = LORRAVIA.CAD3DGraph.QUERY_ROLE;
        }

        public override bool getShouldUseViewForExport() { return true; }

        public EdgyMesh MeshEntity => (EdgyMesh)CleanEntity;

        public System.EventHandler ForceCompute;

        /// <summary>
        /// OfType skips items that are not IsosurfaceNode, so mixed collections are accepted; the
        /// returned items are the nodes' own data objects, not copies.
        /// </summary>
        public static IList<IsosurfaceData> getData(System.Collections.IEnumerable nodes) {
            List<IsosurfaceData> retn = new List<IsosurfaceData>();
            foreach (IsosurfaceNode node in nodes.OfType<IsosurfaceNode>()) {
                retn.Add(node.Data);
            }
            return retn;
        }
        /// <summary>
        /// Copies field by field into the existing data object and leaves its UID and grid list
        /// alone. The type and value go last, so the mesh is cleared only once, after all the other
        /// settings are in place.
        /// </summary>
        public void setData(IsosurfaceData data) {
            this.Data.SourceOfColour = data.SourceOfColour;
            this.Data.CustomColour = data.CustomColour;
            this.Data.StressGridSelection = data.StressGridSelection;
            SetDataTypeAndValueToPlot(data.DataType, data.ValueToPlot);
        }
        public IsosurfaceData Data { get; protected set; }
        public void SetDataTypeAndValueToPlot(ulong dataType, double value) {
            this.Data.DataType = dataType;
            this.Data.ValueToPlot = value;
            this.ResetGeometry();
        }

        public void SetIntersectedGeometry() {
            this.ResetGeometry();
        }

        /// <summary>
        /// Empty vertex and triangle arrays followed by Regen leave a blank mesh; subscribers of
        /// GeometryUpdated receive null event arguments.
        /// </summary>
        public virtual void ResetGeometry() {
            this.MeshEntity.Vertices = new Point3D[0];
            this.MeshEntity.Triangles = new IndexTriangle[0];
            this.MeshEntity.Regen(0);
            GeometryUpdated?.Invoke(this, null);
        }

        #region "update node"

        public virtual void InvalidateValues() {
            // Passes this method's own name as the property name, so listeners must match that
            // string.
            this.RaisePropertyChanged(nameof(InvalidateValues));
        }
        /// <summary>
        /// the coloring, need to recompute, (the threshold data type and threshold value changed)
        /// </summary>
        public void ForceRecompute() {
            ForceCompute?.Invoke(this, new System.EventArgs());
        }

        #endregion
    }

}
