/*
 * Displays an elevation-map node's mesh as a height-coloured contour surface with a viewport
 * legend, and exports that surface's contour polygons. The constructor first builds a contour
 * range from the mesh's vertex heights. It hands that range to a contour mesh, fills the mesh
 * triangle by triangle, then subscribes to graph, viewport, node, option and range events. Range
 * updates and viewport layout changes rebuild the contours and the legend, while draw-mode and
 * outline-width changes only copy the options to the mesh and refresh the viewport. detach removes
 * every subscription and the legend, which shares its node-UID key with drawLegend.
 */
using System;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace LORRAVIA {
    /// <summary>
    /// Option set shown in a property grid; the expandable converter lets the grid open it as a
    /// nested group. Each setter raises a change named after its property, and ElevationMapNodeView
    /// listens for those names.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DisplayName("View Options")]
    public class ElevationMapNodeViewOptions : ViewOptionsBase {
        // Default values
        private ContourDrawMode _drawMode = ContourDrawMode.POLYGONS;
        private float _lineWeight = 2f;

        public ElevationMapNodeViewOptions() {
        }

        [System.ComponentModel.Category("View Options")]
        [System.ComponentModel.DisplayName("Draw Mode")]
        public ContourDrawMode DrawMode {
            get => _drawMode;
            set {
                _drawMode = value;
                // The name "DrawMode" must match the string ListenNodePropertyChanged tests, or
                // the contour mesh never receives the new mode.
                RaisePropertyChanged("DrawMode");
            }
        }

        [System.ComponentModel.Category("View Options")]
        [System.ComponentModel.DisplayName("Outline Width")]
        public float LineWeight {
            get => _lineWeight;
            set {
                _lineWeight = value;
                RaisePropertyChanged("LineWeight");
            }
        }
    }

    public partial class ElevationMapNodeView : GeometryNodeView, IGenericViewOptionsProvider, IExportableContourSurface {
        // Mesh entity used to display the contour mesh if not hidden
        protected LORRAVIAContourMesh _elevationContourMap;

        protected ContourRange _cRange;
        private ElevationMapNodeViewOptions _viewOptions;
        public ContourRange CRange => _cRange;
        public ElevationMapNodeViewOptions ViewOptions {
            get => _viewOptions;

            protected set {
                _viewOptions = new ElevationMapNodeViewOptions();
            }
        }
        public ViewOptionsBase ViewOptionsAsBase { get => _viewOptions; }

        public ElevationMapNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory) :
            base(geometry, stageContext, cadContext, labelFactory, (devDept.Eyeshot.Entities.Entity)null, true) {
            // The range must exist before the contour mesh is created, because the mesh is given
            // this same instance.
            RebuildContourRange();

            _elevationContourMap = new LORRAVIAContourMesh(cadContext, this, _cRange);
            // RebuildElevationMap recomputes the range and draws the legend, so the mesh is filled
            // before any listener is attached.
            RebuildElevationMap();

            if (CADContext != null) {
                CADContext.CADProject.GeomGraph.PropertyChangedExtended += ListenGeomGraphChanged;
                CADContext.ViewportLayoutChanged += ListenViewportLoaded;
            }
            this.PropertyChangedExtended += ListenNodePropertyChanged;
            CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
            // Subscribing must follow this assignment: before it _viewOptions is null, and the
            // setter installs a fresh options object.
            ViewOptions = new ElevationMapNodeViewOptions();
            ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;

            setViewedGeometryEntity(_elevationContourMap);
            Transparency = 1.0;
        }
        /// <summary>
        /// Every handler attached in the constructor is detached here with the same delegate. A
        /// handler left attached keeps the graph, viewport or range holding this view and
        /// rebuilding it after removal. The legend key is the node UID, as in drawLegend.
        /// </summary>
        public override void detach() {
            base.detach();
            // As in the constructor, CADContext may be null.
            if (CADContext != null) {
                CADContext.CADViewContext.RemoveViewportLegend(GeometryNode.UID.ToString());
                CADContext.CADProject.GeomGraph.PropertyChangedExtended -= ListenGeomGraphChanged;
                CADContext.ViewportLayoutChanged -= ListenViewportLoaded;
            }
            this.PropertyChangedExtended -= ListenNodePropertyChanged;
            ViewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
            CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
        }

        protected void ListenGeomGraphChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "External") {
            }
        }
        protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            // Both the view's own changes and ViewOptions changes arrive here. Only these two
            // names affect the mesh, and they need no contour rebuild.
            if (args.PropertyName == "DrawMode" || args.PropertyName == "LineWeight") {
                updateDrawOptions();
            }

        }
        /// <summary>
        /// The range raises "ContourUpdate" when its stages change, and the contour colours depend
        /// on them, so the whole mesh is rebuilt.
        /// </summary>
        protected virtual void ListenContourRangePropertyChanged(object sender, PropertyChangedExtendedEventArgs args) {
            if (args.PropertyName == "ContourUpdate") {
                RebuildElevationMap();
                drawLegend();
            }
        }

        /// <summary>
        /// Runs on any layout change, whatever the arguments, rebuilding the contours and legend
        /// for the new viewport.
        /// </summary>
        protected virtual void ListenViewportLoaded(object sender, PropertyChangedExtendedEventArgs args) {
            RebuildElevationMap();
            drawLegend();
        }

        public void updateDrawOptions() {
            _elevationContourMap.DrawMode = ViewOptions.DrawMode;
            _elevationContourMap.LineWeight = ViewOptions.LineWeight;
            // The refresh is skipped when the view has no CAD context.
            CADContext?.ViewportLayout.Refresh();
        }



        /// <summary>
        /// Sets the contour range to the heights of the node's mesh vertices. The first call
        /// creates the range (terrain colours); later calls update the same range, so the contour
        /// mesh, the legend and the listeners keep it.
        /// </summary>
        protected void RebuildContourRange() {
            var stats = new SummaryStatistics();
            var mesh = (this.GeometryNode as ElevationMapNode)?.CleanEntity as devDept.Eyeshot.Entities.Mesh;
            if (mesh?.Vertices != null && mesh.Vertices.Length > 0) {
                // Population statistics over vertex Z: for heights 1, 2 and 3 the mean is 2 and
                // stdv is sqrt(2/3) ≈ 0.816. With no mesh or no vertices, the statistics keep
                // whatever SummaryStatistics starts with.
                stats.data = mesh.Vertices.Select(v => v.Z).ToList();
                stats.num_data = stats.data.Count;
                stats.min = stats.data.Min();
                stats.max = stats.data.Max();
                stats.mean = stats.data.Average();
                stats.stdv = Math.Sqrt(stats.data.Sum(z => (z - stats.mean) * (z - stats.mean)) / stats.num_data);
            }

            if (_cRange == null) {
                _cRange = new ContourRange(stats.min, stats.max, stats, new ColourTable(ColourTable.BuiltInTable.Terrain));
            } else {
                // Keeps the range's current units and only moves its bounds and statistics.
                _cRange.updateStageRanges(stats.min, stats.max, stats, _cRange.Units);
            }
        }

        public void RebuildElevationMap() {
            // Clearing first stops the triangles of a previous build from piling up with the new
            // ones.
            _elevationContourMap.clearContours();
            RebuildContourRange();
            ElevationMapNode contourMapNode = this.GeometryNode as ElevationMapNode;

            devDept.Geometry.Point3D[] worldVertices = (contourMapNode.CleanEntity as devDept.Eyeshot.Entities.Mesh).Vertices;
            devDept.Geometry.IndexTriangle[] elevTriangles = (contourMapNode.CleanEntity as devDept.Eyeshot.Entities.Mesh).Triangles;

            // Centroid of all vertices, used only to orient triangle normals: vertices (0,0,0),
            // (2,0,0) and (0,2,0) give (0.67, 0.67, 0).
            Point3D mesh_center = worldVertices.Aggregate((total, next) => total + next) / worldVertices.Count();
            foreach (var tri in elevTriangles) {
                Point3D[] tVertices = new Point3D[] {
                    worldVertices[tri.V1],
                    worldVertices[tri.V2],
                    worldVertices[tri.V3]
                };
                // Each corner's contour value is its own elevation, so the colours follow height.
                double[] heights = new double[] {
                    tVertices[0].Z,
                    tVertices[1].Z,
                    tVertices[2].Z
                };

                // Want triangle with normal pointing towards mesh center
                Vector3D normal = LORRAVIAContourMesh.getTriangleNormal(tVertices, mesh_center);

                _elevationContourMap.contourTriangle(null, normal, tVertices, heights, -1, _cRange);
            }

            // Edges are turned off and contours on before UpdateContours builds the display from
            // the triangles fed in above.
            _elevationContourMap.EnableDrawEdges = false;
            _elevationContourMap.DrawContours = true;
            _elevationContourMap.UpdateContours();

            // To resize with new contours
            drawLegend();
        }

        /// <summary>
        /// The legend is keyed by the node UID string, so each redraw replaces this node's legend
        /// instead of adding another. Nothing is drawn without a CAD context.
        /// </summary>
        protected virtual void drawLegend() {
            var args = new ViewportLegendDrawArgs {
                title = "Elevation Map",
                subtitle = "Height Data",
                flipped = true
            };
            CADContext?.CADViewContext.UpdateViewportLegend(GeometryNode.UID.ToString(), _cRange, args);
        }

        /// <summary>
        /// Returns the surface contour polygons that correspond to this mesh node.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.IReadOnlyDictionary<int, System.Collections.Generic.List<ContourPolygon>>> exportContourPolygons() {
            System.Collections.Generic.IReadOnlyDictionary<int, System.Collections.Generic.List<ContourPolygon>> contourPolys = null;

            // We can just use the stored value
            if (_elevationContourMap.ContourPolygons != null && _elevationContourMap.ContourPolygons.Any()) {
                contourPolys = _elevationContourMap.ContourPolygons;
            } else {
                // Otherwise the same triangle loop as RebuildElevationMap runs. Here
                // getContourPolygons fills this local dictionary and leaves the displayed mesh
                // untouched.
                var ContourPolygons = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<ContourPolygon>>();

                // Obtain the contour polygons
                ElevationMapNode contourMapNode = this.GeometryNode as ElevationMapNode;

                devDept.Geometry.Point3D[] worldVertices = (contourMapNode.CleanEntity as devDept.Eyeshot.Entities.Mesh).Vertices;
                devDept.Geometry.IndexTriangle[] elevTriangles = (contourMapNode.CleanEntity as devDept.Eyeshot.Entities.Mesh).Triangles;

                Point3D mesh_center = worldVertices.Aggregate((total, next) => total + next) / worldVertices.Count();
                foreach (var tri in elevTriangles) {
                    Point3D[] tVertices = new Point3D[] {
                        worldVertices[tri.V1],
                        worldVertices[tri.V2],
                        worldVertices[tri.V3]
                    };
                    double[] heights = new double[] {
                    tVertices[0].Z,
                    tVertices[1].Z,
                    tVertices[2].Z
                };

                    // Want triangle with normal pointing towards mesh center
                    Vector3D normal = LORRAVIAContourMesh.getTriangleNormal(tVertices, mesh_center);

                    _elevationContourMap.getContourPolygons(null, normal, tVertices, heights, -1, _cRange, ContourPolygons);
                }
                contourPolys = ContourPolygons;
            }

            // The result always holds exactly one dictionary, for this single surface.
            return new System.Collections.Generic.List<System.Collections.Generic.IReadOnlyDictionary<int, System.Collections.Generic.List<ContourPolygon>>>() { contourPolys };
        }

        /// <summary>
        /// This returns the corresponding node's name, so that we can create a CSV file with such a name.
        /// </summary>
        /// <returns>The name of this view's corresponding node/model</returns>
        public string getContourNodeName() {
            return GeometryNode.Name;
        }
    }
}
