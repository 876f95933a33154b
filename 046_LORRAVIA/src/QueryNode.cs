/*
 * Base for query nodes in the geometry graph. Each node holds a results material, a bounding
 * volume and an IMesher3D mesh to compute results against, plus an outline for subclasses to fill.
 * SetIntersectedGeometry stores the volume and mesh and can immediately run the subclass's
 * IntersectWithMesh. The two invalidate helpers route through it, clearing both or only the mesh,
 * then recomputing. ForceRecompute raises the ForceCompute event for listeners, and all
 * constructors funnel into one that clears applied properties and assigns the query role.
 */
using System;
using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;


namespace LORRAVIA
{
    public abstract class QueryNode : GeometryNode
    {
        /// <summary>
        /// Material index passed in at construction. Only subclasses can change it, through
        /// ResultsMaterial.
        /// </summary>
        protected int _resultsMaterial;
        protected Mesh _boundingVolume;
        protected IMesher3D _feMesh;

        public EventHandler GeometryUpdated;
        public EventHandler ForceCompute;
        
        // calling this function will compute the results.
        public abstract void IntersectWithMesh();
        
        // Default constructor to initialize the QueryNode for graph import
        public QueryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, int resultMaterial, bool requiresSubEntities, bool initializeLater) :
            // for now we are just going to pass the cleaned entity.
            this(uid, name, GeometryNode.getCleanEntityListFromOriginalOrClean(origEnt, cleanEnt, graph), (LabelModel)null, graph, resultMaterial, requiresSubEntities, initializeLater)
        {
        }

        // default constructor to initialize the QueryNode for the user
        public QueryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph,
            int resultMaterial, bool requiresSubEntities, bool initializeLater) :
            // for now we are just going to pass the cleaned entity.
            this(uid, name, GeometryNode.getCleanEntityListFromOriginalOrClean(origEnt, cleanEnt, graph), new List<LabelModel>() { label }, graph, resultMaterial, requiresSubEntities, initializeLater)
        {
        }

        // default constructor to initialize the QueryNode for the user (multi entity)
        public QueryNode(string uid, string name, List<Entity> cleanEnts, LabelModel label, CAD3DGraph graph,
            int resultMaterial, bool requiresSubEntities, bool initializeLater) :
            // for now we are just going to pass the cleaned entity.
            this(uid, name, cleanEnts, new List<LabelModel>() { label }, graph, resultMaterial, requiresSubEntities, initializeLater)
        {
        }

        /// <summary>
        /// Every other constructor lands here. The graph-import constructor passes (LabelModel)null
        /// so the single-label overload is chosen, which leaves labels as a one-element list
        /// holding null.
        /// </summary>
        public QueryNode(string uid, string name, List<Entity> cleanEnts, List<LabelModel> labels, CAD3DGraph graph,
        int resultMaterial, bool requiresSubEntities, bool initializeLater) :
            base(uid, name, cleanEnts, labels, graph, requiresSubEntities, initializeLater, null, null)
        {
            AppliedProperties.Clear();
            Role = CAD3DGraph.QUERY_ROLE;

            _boundingVolume = null;
            _feMesh = null;

            _resultsMaterial = resultMaterial;
        }

        public override bool getShouldUseViewForExport()
        {
            return true;
        }

        public int ResultsMaterial
        {
            protected set
            {
                if (_resultsMaterial != value)
                {
                    _resultsMaterial = value;
                }
            }
            get { return _resultsMaterial; }
        }

        public virtual bool getUsesVariableDataType()
        {
            return true;
        }

        /// <summary>
        /// Subclasses add the data types they need to the caller's set; the base adds none.
        /// </summary>
        public virtual void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {

        }
        
        public Mesh BoundingVolume
        {
            get { return _boundingVolume; }
        }

        public IMesher3D FEMesh
        {
            get { return _feMesh; }
        }
        
        /// <summary>
        /// Either argument may be null to mean no geometry, as the invalidate methods below show.
        /// With intersectWithMesh false, the values are stored without recomputing.
        /// </summary>
        public void SetIntersectedGeometry(Mesh boundingVolume, IMesher3D feMesh, bool intersectWithMesh)
        {
            _boundingVolume = boundingVolume;
            _feMesh = feMesh;
            if (intersectWithMesh)
            {
                this.IntersectWithMesh();
            }
        }

        public void InvalidateIntersectedGeometry()
        {
            this.SetIntersectedGeometry(null, null, true);
        }

        /// <summary>
        /// Keeps the current bounding volume but drops the mesh, then recomputes.
        /// </summary>
        public void InvalidateMesh()
        {
            this.SetIntersectedGeometry(this.BoundingVolume, null, true);
        }

        public virtual void InvalidateValues()
        {
            this.RaisePropertyChanged("InvalidateValues");
        }

        /// <summary>
        /// Filled by subclasses; callers see it read-only through Outline.
        /// </summary>
        protected List<Point3D> _outline = new List<Point3D>();
        public IReadOnlyList<Point3D> Outline
        {
            get { return _outline; }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void ForceRecompute()
        {
            if(ForceCompute != null)
            {
                ForceCompute(this, new EventArgs());
            }
        }
    }
}
