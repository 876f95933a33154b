using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using devDept.Geometry;

namespace Examine3
{
    /// <summary>
    /// 2020-08-26: add
    /// </summary>
    public class FieldPointsSurfaceOperationNode : OperationNode
    {
        private string _newFieldPointsSurfaceName;
        public const string FieldPointsSurfaceOperationNodeFileLabel = "FieldPointsSurfaceOperationNode";
        public string Log;
        public bool IsParentDeletable { get; protected set; }
        private const string _operationName = "<field points surface>";

        private bool _refineMeshAroundFieldPoints;
        private Examine3FieldPointMeshSettings _meshSettings;

        //NEW Constructor
        public FieldPointsSurfaceOperationNode(string newFieldPointsSurfaceName, GeometryNode surface, CAD3DGraph graph,
            bool isParentDeletable,
            Examine3FieldPointMeshSettings meshSettings,
            bool refineMeshAroundFieldPoints)
            : base(System.Guid.NewGuid().ToString(), _operationName, graph)
        {
            // The file label written on save must match the label used to recognise this node when
            // loading.
            FileLabel = FieldPointsSurfaceOperationNodeFileLabel;
            addParent(surface);
            IsParentDeletable = isParentDeletable;

            _newFieldPointsSurfaceName = newFieldPointsSurfaceName;

            _meshSettings = meshSettings;
            _refineMeshAroundFieldPoints = refineMeshAroundFieldPoints;
        }

        //DESERIALIZE Constructor
        public FieldPointsSurfaceOperationNode(string uid, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, _operationName, graph)
        {
            FileLabel = FieldPointsSurfaceOperationNodeFileLabel;
            IsParentDeletable = isParentDeletable;
        }

        /// <summary>
        /// Performs the operation
        /// </summary>
        /// <returns>success of operation</returns>
        public override bool perform()
        {
            //1. Find Parent and clone
            // The file keeps the name, mesh settings and refinement only on the child, so a node
            // read from file (deserialize constructor) takes them from its child.
            if (_meshSettings == null && Children.FirstOrDefault() is FieldPointsSurfaceNode saved)
            {
                _newFieldPointsSurfaceName = saved.Name;
                _meshSettings = saved.MeshSettings;
                _refineMeshAroundFieldPoints = saved.RefineAroundStressGrid;
            }
            clearChildren();

            // Only the first parent is used, and it must be a GeometryNode.
            if (!Parents.Any() || !(Parents.First() is GeometryNode))
            {
                return false;
            }
            // The clean entity is cloned so the child never shares geometry with the parent.
            Entity entityToConvert = (Parents.First() as GeometryNode).CleanEntity.Clone() as Entity;

            //2. Create the new FieldPointsSurfaceNode
            if (Geometer.IsOpenSurface(entityToConvert))
            {
                // Only open surfaces become field-point surfaces. Any other entity makes perform
                // return false with no child, since clearChildren has already run.
                FieldPointsSurfaceNode child = new FieldPointsSurfaceNode(_newFieldPointsSurfaceName, null, entityToConvert, GeomGraph,
                    this, _meshSettings, _refineMeshAroundFieldPoints, false);
                //3. Set up and store child
                addChild(child);
            }
            //Fail if the entity is not an open surface
            else
            {
                return false;
            }

            return true;
        }
    }
}
