using System.IO;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Writes the model graph of a slope in the layout SlideNodeReader reads: the root label
    /// "SLIDE_MODEL_GRAPH" with the geometry node version in the metadata, then one object per
    /// node named by its file label. Node types the base writer knows are written there; the
    /// slope-specific ones are written here, field for field in the order their loaders read.
    /// </summary>
    public class SlideNodeWriter : NodeWriter
    {
        public const string SLIDE_MODEL_GRAPH_FILE_ROOT_LABEL = "SLIDE_MODEL_GRAPH";

        public SlideNodeWriter(Project project_) : base(project_)
        {
            numGeomNodes = project.GeomGraph.Nodes.Count;
        }

        protected override void WriteHeader(Stream geometry_stream)
        {
            base.WriteHeaderWithRootLabel(geometry_stream, SLIDE_MODEL_GRAPH_FILE_ROOT_LABEL);
            _shDoc.addVersionMetadata(PersisterConstants.SLIDE3_GEOMETRY_NODE_VERSION_LABEL, PersisterConstants.SLIDE3_GEOMETRY_NODE_VERSION, "F3");
        }

        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            // Node types the base writer knows are written there.
            if (base.WriteNode(nodeType, node))
                return true;

            switch (nodeType)
            {
                // The slope limit geometry nodes carry only the common geometry node data.
                case SlopeLimitGeometryNode.FILE_LABEL:
                case SlopeLimitAreaNode.FILE_LABEL:
                case SlopeLimitEntityNode.FILE_LABEL:
                case SlopeLimitNonProjectionSurfaceNode.FILE_LABEL:
                case SlopeLimitZLimitSurfaceNode.FILE_LABEL:
                    CreateCommonGeometryNodeData(node as GeometryNode);
                    return true;
                // Tension crack and weak layer surfaces carry the common geometry node data; their
                // operation nodes carry their common data, the ID of their property and whether
                // their parent may be deleted.
                case TensionCrackGeometryNode.FILE_LABEL:
                case TensionCrackByLocationNode.FILE_LABEL:
                case WeakLayerSurfaceGeometryNode.FILE_LABEL:
                case WeakLayerSurfaceByLocationNode.FILE_LABEL:
                    CreateCommonGeometryNodeData(node as GeometryNode);
                    return true;
                case "SlopeLimitOperationNode":
                    SlopeLimitOperationNode sl = node as SlopeLimitOperationNode;
                    CreateCommonNodeData(sl);
                    _shCurrentNodeObject.Write(sl.SlopeLimitProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(sl.IsParentDeletable);
                    return true;
                // A focus search region carries the common geometry node data and the ID of its
                // settings; the grid of a grid search is written without its entity.
                case FocusSearchGeometryNode.FILE_LABEL:
                    FocusSearchGeometryNode fs = node as FocusSearchGeometryNode;
                    CreateCommonGeometryNodeData(fs);
                    _shCurrentNodeObject.Write(fs.settings?.ID ?? "");
                    return true;
                case GridSearchGeometryNode.FILE_LABEL:
                    CreateNoEntityGeometryNodeData(node as GeometryNode);
                    return true;
                case WeakLayerSurfaceOperationNode.FILE_LABEL:
                    WeakLayerSurfaceOperationNode wl = node as WeakLayerSurfaceOperationNode;
                    CreateCommonNodeData(wl);
                    _shCurrentNodeObject.Write(wl.WeakLayerProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(wl.IsParentDeletable);
                    return true;
                case TensionCrackOperationNode.FILE_LABEL:
                    TensionCrackOperationNode tc = node as TensionCrackOperationNode;
                    CreateCommonNodeData(tc);
                    _shCurrentNodeObject.Write(tc.TensionCrackProperty?.ID ?? "");
                    _shCurrentNodeObject.Write(tc.IsParentDeletable);
                    return true;
            }
            return false;
        }
    }
}
