using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Keeps, for each undoable action that changed joint meshes, which joints nodes it changed
    /// and their meshes before and after it, so undo and redo can put the right meshes back.
    /// </summary>
    public class JointsNodeMeshRecomputationManager
    {
        /// <summary>
        /// Node ID to the meshes the node had when it was registered, before the running action.
        /// </summary>
        readonly Dictionary<string, List<Entity>> _nodeID2Repository = new Dictionary<string, List<Entity>>();

        /// <summary>
        /// Action ID to the nodes the action changed, each with its child geometry node.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, IGraphGeometryNode>> _actionID2UpdatedNodes = new Dictionary<string, Dictionary<string, IGraphGeometryNode>>();

        /// <summary>
        /// Action ID and node ID to the node's meshes before and after the action.
        /// </summary>
        readonly Dictionary<(string actionID, string nodeID), (List<Entity> before, List<Entity> after)> _meshes = new Dictionary<(string actionID, string nodeID), (List<Entity> before, List<Entity> after)>();

        string _currentActionID;

        public bool ActionExists(string actionID)
        {
            return _actionID2UpdatedNodes.ContainsKey(actionID);
        }

        public void AddNewAction(string actionID)
        {
            _actionID2UpdatedNodes[actionID] = new Dictionary<string, IGraphGeometryNode>();
            _currentActionID = actionID;
        }

        /// <summary>
        /// Whether the node registered its meshes.
        /// </summary>
        public bool NodeExists(string nodeID)
        {
            return _nodeID2Repository.ContainsKey(nodeID);
        }

        public void RegisterDataRepository(string nodeID, IEnumerable<Entity> meshes)
        {
            _nodeID2Repository[nodeID] = meshes.ToList();
        }

        public bool TryGetDataRepository(string nodeID, out List<Entity> meshes)
        {
            return _nodeID2Repository.TryGetValue(nodeID, out meshes);
        }

        /// <summary>
        /// Keeps the node's meshes before and after the action being done. The node's registered
        /// meshes then follow the action's result.
        /// </summary>
        public void KeepMeshesOfCurrentAction(string nodeID, List<Entity> before, List<Entity> after)
        {
            _meshes[(_currentActionID, nodeID)] = (before, after);
            _nodeID2Repository[nodeID] = after;
        }

        /// <summary>
        /// The node's meshes of the given side of the action, or null when the action did not
        /// change the node.
        /// </summary>
        public List<Entity> GetMeshes(string actionID, string nodeID, bool after)
        {
            if (!_meshes.TryGetValue((actionID, nodeID), out var pair))
                return null;
            return after ? pair.after : pair.before;
        }

        public void AddUpdatedNodeIDInAction(string actionID, string nodeID)
        {
            if (!_actionID2UpdatedNodes.TryGetValue(actionID, out var nodes))
            {
                nodes = new Dictionary<string, IGraphGeometryNode>();
                _actionID2UpdatedNodes[actionID] = nodes;
            }
            if (!nodes.ContainsKey(nodeID))
                nodes.Add(nodeID, null);
        }

        /// <summary>
        /// The nodes the action changed, keyed by node ID, or null for an unknown action. Undo and
        /// redo of the action become the current action.
        /// </summary>
        public Dictionary<string, IGraphGeometryNode> GetPreviouslyUpdatedNodesInCurrentAction(string actionID)
        {
            _currentActionID = actionID;
            _actionID2UpdatedNodes.TryGetValue(actionID, out var nodes);
            return nodes;
        }

        /// <summary>
        /// Records the geometry node that now holds the joints node's meshes in the graph.
        /// </summary>
        public void UpdateChildNodeReference(string actionID, IJointsNodeCanRecomputeMeshInterface jointNode, CAD3DGraph graph)
        {
            if (_actionID2UpdatedNodes.TryGetValue(actionID, out var nodes) && nodes.ContainsKey(jointNode.nodeID))
            {
                nodes[jointNode.nodeID] = graph.getGraphGeometryNodeFromID(jointNode.nodeID);
            }
        }

        /// <summary>
        /// Registers the node's current meshes, unless it registered them already.
        /// </summary>
        public void RegisterIfAbsent(GeometryNode node)
        {
            if (!NodeExists(node.UID))
                RegisterDataRepository(node.UID, node.CleanEntities);
        }

        /// <summary>
        /// True when the node's meshes are no longer the ones it registered, that is when the
        /// action being done changed them; both sides are then kept for the action.
        /// </summary>
        public bool TryKeepChangedMeshes(GeometryNode node)
        {
            if (!TryGetDataRepository(node.UID, out List<Entity> before))
                return false;
            List<Entity> after = node.CleanEntities.ToList();
            if (before.SequenceEqual(after))
                return false;
            KeepMeshesOfCurrentAction(node.UID, before, after);
            return true;
        }

        /// <summary>
        /// Puts back the node's meshes of the other side of the current action: the meshes from
        /// before it when the node holds those from after it (undo), otherwise those from after it
        /// (redo).
        /// </summary>
        public void RestoreMeshes(GeometryNode node)
        {
            List<Entity> before = GetMeshes(_currentActionID, node.UID, false);
            List<Entity> after = GetMeshes(_currentActionID, node.UID, true);
            if (before == null || after == null)
                return;
            List<Entity> restored = node.CleanEntities.SequenceEqual(after) ? before : after;
            node.setCleanEntityList(restored, false);
            _nodeID2Repository[node.UID] = restored;
        }
    }
}
