/*
 * Builds field points by triangulating a copy of the clean entity when that entity is a Mesh. The
 * triangulation is guided by a StressGridImprinter made from the node's mesh settings and the
 * larger horizontal extent of the mesh. The node also serves as a mesh-refinement source, active
 * exactly when RefineAroundStressGrid is true, with the clean entity as the region and settings
 * scaled from the same extent. Triangles and per-element flags are stored through internal
 * setters, and only the triangle setter can raise a change notification.
 */
using LORRAVIA;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using devDept.Geometry;
using System;

namespace Examine3
{
    public partial class FieldPointsSurfaceNode : FieldPointNode, IMeshRefinement, IFieldPointSurface
    {
        /// <summary>
        /// Assigned to FileLabel by the main constructor.
        /// </summary>
        public const string FieldPointsSurfaceNodeFileLabel = "FieldPointsSurfaceNode";

        private bool _refineAroundStressGrid;

        /// <summary>
        /// The triangles of the surface mesh whose vertices are the field points.
        /// </summary>
        public IReadOnlyList<IndexTriangle> MeshTriangles { get; set; }

        /// <summary>
        /// Per stage, the mesh elements that lie in excavated material.
        /// </summary>
        public Dictionary<Stage, HashSet<int>> ExcavatedFieldPointElements { get; set; }

        /// <summary>
        /// The mesh elements that lie above the ground surface.
        /// </summary>
        public HashSet<int> FieldPointElementsOutsideBoundsOfGroundSurface { get; set; }

        /// <summary>
        /// For each field point, the UIDs of the surfaces that cover it.
        /// </summary>
        public EntityOperators.Map.KeyedHashset<int, string> FieldPointIndexToUIDs { get; set; }

        public FieldPointNode FieldPointSurfaceNode => this;
        /// <summary>
        /// Null when GeomGraph is not an Examine3ModelGraph; ConstructFieldPoints passes the value
        /// on as it is.
        /// </summary>
        protected Examine3ModelGraph _examine3ModelGraph => GeomGraph as Examine3ModelGraph;

        public bool RefineAroundStressGrid
        {
            get
            {
                return _refineAroundStressGrid;
            }
            set
            {
                // Notifies only on a real change, so assigning the current value raises nothing.
                if (_refineAroundStressGrid != value)
                {
                    _refineAroundStressGrid = value;
                    RaisePropertyChanged("RefineAroundStressGrid");
                }
            }
        }

        public override OperationNode ParentOperation
        {
            get
            {
                OperationNode parent = null;
                // The parent lives in slot 0 of Parents; with no parents, or a slot-0 entry that
                // is not an OperationNode, this returns null.
                if (Parents.Count > 0)
                {
                    parent = Parents[0] as OperationNode;
                }
                return parent;
            }
            protected set
            {
                // Writes slot 0, which is why the constructor calls growParents(1) before
                // assigning a parent.
                setParent(0, value);
            }
        }

        public bool Active => RefineAroundStressGrid;

        public Entity RefinementRegion => CleanEntity;

        public MeshRefinementSettings RefinementSettings
        {
            get
            {
                // brange is the larger of the X and Y bounding-box widths, with Z ignored. For
                // example, X 0..100 and Y 0..40 give brange 100 and a maximum edge distance of 5.
                // Reading this with a null CleanEntity throws.
                var brange = Math.Max(Math.Abs(CleanEntity.BoxMax.X - CleanEntity.BoxMin.X), Math.Abs(CleanEntity.BoxMax.Y - CleanEntity.BoxMin.Y));
                var maxEdgeMultiplier = 4.0;
                var absoluteMaxEdgeDistance = brange / 20;
                // A new settings object is built on each read, so it always follows the current
                // clean entity's bounds.
                return new MeshRefinementSettings(-1, maxEdgeMultiplier, MeshRefinementSettings.DistributionType.OFFSET,
                    absoluteMaxEdgeDistance, MeshRefinementSettings.MetricType.RELATIVE);
            }
        }

        Examine3FieldPointMeshSettings _meshSettings;
        public Examine3FieldPointMeshSettings MeshSettings
        {
            get { return _meshSettings; }
            set
            {
                // if we are setting the meshSettings of this instance to a new set of mesh settings
                if (_meshSettings != value)
                {
                    _meshSettings = value;
                    RaisePropertyChanged("MeshSettings");
                }
            }
        }

        /// <summary>
        /// Gives the node a fresh GUID string as its UID.
        /// </summary>
        public FieldPointsSurfaceNode(string nodeName, Entity originalEntity, Entity cleanEntity, CAD3DGraph graph, OperationNode parent, Examine3FieldPointMeshSettings meshSettings, bool refineAroundStressGrid, bool initializeLater)
            : this(Guid.NewGuid().ToString(), nodeName, originalEntity, cleanEntity, graph, parent, meshSettings, refineAroundStressGrid, initializeLater)
        {
        }

        /// <summary>
        /// Uses LOW-density field-point mesh settings when none are supplied.
        /// </summary>
        public FieldPointsSurfaceNode(string uid, string nodeName, Entity originalEntity, Entity cleanEntity, CAD3DGraph graph, OperationNode parent, bool refineAroundStressGrid, bool initializeLater)
            : this(uid, nodeName, originalEntity, cleanEntity, graph, parent, new Examine3FieldPointMeshSettings(Examine3MeshSettings.eMeshDensity.LOW), refineAroundStressGrid, initializeLater)
        {
        }

        public FieldPointsSurfaceNode(string uid, string nodeName, Entity originalEntity, Entity cleanEntity, CAD3DGraph graph, OperationNode parent, Examine3FieldPointMeshSettings meshSettings, bool refineAroundStressGrid, bool initializeLater)
            : base(uid, nodeName, originalEntity, cleanEntity, graph, initializeLater, Examine3ModelGraph.FIELD_POINT_ROLE, null)
        {
            // Without a parent the Parents list is not grown at all.
            if (parent != null)
            {
                growParents(1);
                ParentOperation = parent;
            }
            // Backing fields are set directly, so construction raises no PropertyChanged events.
            _refineAroundStressGrid = refineAroundStressGrid;
            _meshSettings = meshSettings;
            FileLabel = FieldPointsSurfaceNodeFileLabel;
        }

        /// <summary>
        /// The list is stored by reference. Passing false lets a caller replace the triangles
        /// without notifying listeners.
        /// </summary>
        internal void SetMeshTriangles(List<IndexTriangle> newMeshTriangles, bool notifyOfChange)
        {
            this.MeshTriangles = newMeshTriangles;
            // now inform anyone that is listening to this object (most likely the meshBlockTreeNode)
            if (notifyOfChange)
                RaisePropertyChanged("MeshTriangles");
        }

        /// <summary>
        /// Replaces both flag collections together and never raises a change notification.
        /// </summary>
        internal void SetSupplementalElementData(
            Dictionary<Stage, HashSet<int>> excavatedElementFlags,
            HashSet<int> groundSurfaceFlags)
        {
            ExcavatedFieldPointElements = excavatedElementFlags;
            FieldPointElementsOutsideBoundsOfGroundSurface = groundSurfaceFlags;
        }

        /// <summary>
        /// Generates a mesh for the given surface
        /// </summary>
        public override void ConstructFieldPoints()
        {
            // Only a Mesh clean entity produces field points; any other entity, or null, leaves
            // the current points as they are.
            if (CleanEntity is Mesh mesh)
            {
                var brange = Math.Max(Math.Abs(mesh.BoxMax.X - mesh.BoxMin.X), Math.Abs(mesh.BoxMax.Y - mesh.BoxMin.Y));
                // Every field of _meshSettings is read here, so the settings must not be null. The
                // extent passed is computed the same way as in RefinementSettings.
                var imprinter = new StressGridImprinter(new FieldPointMeshSettings(_meshSettings.MeshElementSizeType, _meshSettings.Gradation1D,
                    _meshSettings.Gradation2D, _meshSettings.RelativeMinElementSize, _meshSettings.RelativeMaxElementSize,
                    _meshSettings.AbsoluteMinElementSize, _meshSettings.AbsoluteMaxElementSize), brange);
                // A clone is triangulated, so whatever the triangulation does to its input leaves
                // CleanEntity itself untouched.
                this.TriangulateSurfaceToGenerateFieldPoints((Mesh)mesh.Clone(), _meshSettings, imprinter, _examine3ModelGraph);
            }
        }

        #region Explicit implementation for IFieldPointSurface
        /// <summary>
        /// Explicit interface members forward straight to the inherited FieldPoints and
        /// CleanFieldPoints.
        /// </summary>
        List<Point3D> IFieldPointSurface.FieldPoints { get => FieldPoints; set => this.FieldPoints = value; }
        
        List<Point3D> IFieldPointSurface.CleanFieldPoints => CleanFieldPoints;
        #endregion
    }
}
