/*
 * Helpers that find a geometry node and its texture mapping for a stage in a project by node UID.
 * The texture actions call them in Do and Undo.
 */
using System.Linq;

namespace LORRAVIA
{
    public static class TexturesEditUtilty
    {
        /// <summary>
        /// Returns false with a message when either the node or its mapping is missing. nodeTexture
        /// stays null when the node itself is not found.
        /// </summary>
        public static bool ObtainResourcesFromProject(CAD3DProject project, Stage stage, string nodeID, out GeometryNode node, out NodeTextureMappingModel nodeTexture, out string errorMsg)
        {
            nodeTexture = null;
            errorMsg = string.Empty;
            node = GetNodeFromProject(project, nodeID);
            if (node == null)
            {
                errorMsg = "Node not exist.";
                return false;
            }
            if (!project.NodeTextureModels.TryGetNodeTextureMappingModelByUID(node.NodeTextures[stage], out nodeTexture))
            {
                errorMsg = "Node texture not exist in this project.";
                return false;
            }
            return true;
        }

        public static GeometryNode GetNodeFromProject(CAD3DProject project, string nodeID)
        {
            // Temporary geometry is checked first. The main graph is searched only when the ID is
            // not there, and a result that is not a GeometryNode becomes null.
            if (project.GeomGraph.TemporaryGeom.ContainsNode(nodeID))
            {
                return project.GeomGraph.TemporaryGeom.GeometryPool.Where(n => n.UID == nodeID).FirstOrDefault();
            }
            return project.GeomGraph.getNodeFromID(nodeID) as GeometryNode;
        }
    }
}
