/*
 * Records adding a mesh refinement region to a project's model graph as an undoable step. The
 * first Do registers the settings with the project and builds a new graph node from the clean
 * entity. Undo removes that settings entry and the node's subtree. A later Do re-inserts the same
 * kept node instead of building another.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace RS3
{
    public class AddMeshRefinementAction : UndoableAction
    {
        /// <summary>
        /// The action title becomes "Add Mesh Refinement " followed by the name, and the settings'
        /// Name is replaced with getCustomName() before Do ever runs.
        /// </summary>
        public AddMeshRefinementAction(RS3Project proj, MeshRefinementSettings settings, string name, Entity cleanEntity)
            : base(string.Concat("Add Mesh Refinement ", name))
        {
            _project = proj;
            _graph = proj.RS3ModelGraph;
            _settings = settings;
            _name = name;
            _entity = cleanEntity;
            _newNode = null;
            _settings.Name = _settings.getCustomName();
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            Log = "";
            bool res = false;
            // A null node means creation has not yet succeeded, so this branch builds it; a failed
            // attempt leaves it null, and the next Do tries again.
            if (_newNode == null)
            {
                if (_entity == null)
                {
                    Log = "Could not create primitive.";
                }
                else
                {
                    _project.AddPropertyData(_settings);
                    _newNode = _graph.addMeshRefinementGeometryNode(_entity, _name, _settings);
                    if (_newNode == null)
                    {
                        Log = "Failed to add " + _name;
                    }
                    else res = true;
                }
            }
            else
            {
                // Redo path: the node made on the first Do is put back, so its identity survives
                // undo and redo.
                _project.UpdatePropertyData(_settings);
                res = _graph.addExistingNode(_newNode);
                if (!res)
                    Log = "Failed to add " + _name;
            }
            return res;
        }

        public override bool Undo()
        {
            Log = "";
            _project.RemovePropertyData(_settings);
            // Removes the node together with everything below it in the graph.
            bool res = _graph.removeSubTreeFromGraph(_newNode);
            if (!res)
            {
                Log = "Failed to remove " + _name;
            }
            return res;
        }

        private RS3ModelGraph _graph;
        private RS3Project _project;
        private MeshRefinementSettings _settings;
        private Entity _entity;
        private string _name;
        private MeshRefinementNode _newNode;
    }
}
