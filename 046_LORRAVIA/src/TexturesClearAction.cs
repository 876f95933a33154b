/*
 * Works on the node through its UID, so each step looks the node up again in the project instead
 * of holding the instance. The constructor snapshots the stage's applied textures and the UID of
 * the node texture mapping. Do clears and unassigns, and Undo replays that snapshot.
 */
using System;
using System.Linq;
using LORRAVIA;
using static LORRAVIA.GeometryNode;

namespace LORRAVIA
{
    /// <summary>
    /// Undoable action that empties the applied image textures of one node for one stage and
    /// unassigns its node texture. Undo puts back all applied textures.
    /// </summary>
    public class TexturesClearAction : UndoableAction
    {
        private readonly string _nodeID;
        private readonly CAD3DProject _project;
        private readonly Stage _stage;

        private readonly string _nodeTextureID;
        private readonly TextureInfo[] _oldTextures;

        /// <summary>
        /// Resolves through the geometry graph and yields null when the ID maps to something other
        /// than a GeometryNode.
        /// </summary>
        public GeometryNode NodeToProcess => _project.GeomGraph.getNodeFromID(_nodeID) as GeometryNode;
        public NodeTextureMappingModel NodeTexture
        {
            // Looks the mapping up afresh on every access and throws if it cannot be obtained.
            get
            {
                GeometryNode _;
                NodeTextureMappingModel result;
                string error;
                if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage,
                    _nodeID, out _, out result, out error))
                {
                    throw new Exception("Textures Resources Obtaining Failed.");
                }

                return result;
            }
        }


        public TexturesClearAction(CAD3DProject project, Stage stage, GeometryNode node)
            : base("Clear Textures")
        {
            _project = project;
            _stage = stage;

            _nodeID = node.UID;

            NodeTextureMappingModel _nodeTexture;
            string error;
            // The out argument replaces the node parameter with the instance resolved from the
            // project, and the snapshot below is taken from that instance.
            if (!TexturesEditUtilty.ObtainResourcesFromProject(_project, _stage,
                 _nodeID, out node, out _nodeTexture, out error))
            {
                throw new Exception("Textures Resources Obtaining Failed.");

            }

            _nodeTextureID = _nodeTexture.UID;
            // ToArray copies the entries into a new array, so the Clear in Do does not empty the
            // snapshot.
            _oldTextures = node.AppliedImageTextures[_stage].ToArray();
        }

        public override bool Do()
        {
            var node = TexturesEditUtilty.GetNodeFromProject(_project, _nodeID);
            // A node that can no longer be found makes Do fail with nothing changed.
            if (node == null)
            {
                return false;
            }

            node.AppliedImageTextures[_stage].Clear();
            node.AssignNodeTexture(_stage, "");
            return true;
        }

        public override bool Undo()
        {
            var node = TexturesEditUtilty.GetNodeFromProject(_project, _nodeID);
            if (node == null)
            {
                return false;
            }

            foreach (var oldTexture in _oldTextures)
            {
                // Old textures are appended rather than swapped in, so any entries added since Do
                // stay ahead of them.
                node.AppliedImageTextures[_stage].Add(oldTexture);
            }

            node.AssignNodeTexture(_stage, _nodeTextureID);
            return true;
        }
    }
}
