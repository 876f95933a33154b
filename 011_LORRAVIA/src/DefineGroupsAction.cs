/*
 * Replaces the project's set of defined groups as a reversible action. Do snapshots the current
 * groups as clones and merges the new definitions into existing instances matched by GUID. It then
 * clears every node-stage assignment that points at a GUID in the deleted set, recording what it
 * cleared. Undo merges the clones back, reinstates deleted instances and restores the recorded
 * assignments, so it depends on Do having run.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.AppActions;

namespace LORRAVIA
{
    internal class CAD2DDefineGroupsAction : CAD2DNonDatabaseAction
    {
        private readonly List<GroupModel> _newGroups;
        private readonly HashSet<string> _deletedGroups;

        private readonly CAD2DProject _proj;

        /// <summary>
        /// Clones of the groups as they were before Do, used by Undo to restore names and
        /// properties.
        /// </summary>
        private List<GroupModel> _oldGroups;

        /// <summary>
        /// For each node that lost an assignment, this maps each affected stage to the group
        /// instance it held before Do cleared it.
        /// </summary>
        private Dictionary<CADNode, Dictionary<Stage, GroupModel>> _replacedGrouping;

        public CAD2DDefineGroupsAction(List<GroupModel> newGroups, HashSet<string> deletedGroups, CAD2DProject proj)
        {
            _newGroups = newGroups;
            _deletedGroups = deletedGroups;
            _proj = proj;
        }

        public override string Name
        {
            get => "Changed Group Definitions";
        }

        public override bool Do()
        {
            if (_newGroups != null && _deletedGroups != null && _proj != null)
            {
                _oldGroups = new List<GroupModel>(this._proj.DefinedGroups.Count);
                foreach (GroupModel group in this._proj.DefinedGroups)
                {
                    this._oldGroups.Add(group.Clone() as GroupModel);
                }
                List<GroupModel> newDefinedGroups = new List<GroupModel>(_newGroups.Count);
                // A new definition whose GUID matches an existing group updates that existing
                // instance and keeps it. Nodes that reference that instance then see the change
                // without being reassigned. Unmatched definitions are added as they are.
                foreach (GroupModel g in _newGroups)
                {
                    bool foundIt = false;
                    foreach (GroupModel oldG in this._proj.DefinedGroups)
                    {
                        if (oldG.GUID == g.GUID)
                        {
                            foundIt = true;
                            newDefinedGroups.Add(oldG);
                            oldG.CopyPropertiesFrom(g);
                            oldG.GroupName = g.GroupName;
                        }
                    }
                    if (!foundIt)
                    {
                        newDefinedGroups.Add(g);
                    }
                }
                this._replacedGrouping = new Dictionary<CADNode, Dictionary<Stage, GroupModel>>();
                // Deletion is decided by the GUID set passed in, not by absence from the new list.
                // A group left out of the new list but not in the deleted set vanishes from the
                // definitions while nodes keep pointing at it.
                foreach (CADNode n in this._proj.Database.GetAllNodes())
                {
                    HashSet<Stage> stagesData = new HashSet<Stage>(n.NodeGrouping.Count);
                    foreach (var firstSecond in n.NodeGrouping)
                    {
                        if (firstSecond.Value != null && this._deletedGroups.Contains(firstSecond.Value.GUID))
                        {
                            stagesData.Add(firstSecond.Key);
                        }
                    }
                    // Only nodes with at least one cleared stage get an entry, so the map stays
                    // empty when no node used a deleted group.
                    if (stagesData.Any())
                    {
                        this._replacedGrouping.Add(n, new Dictionary<Stage, GroupModel>());
                    }
                    foreach (Stage s in stagesData)
                    {
                        this._replacedGrouping[n][s] = n.NodeGrouping[s];
                        n.NodeGrouping.Update(s, null);
                    }
                }
                // A new collection replaces the old one, rather than the old one being edited in
                // place.
                this._proj.DefinedGroups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>(newDefinedGroups);
                return true;
            }
            return false;
        }

        public override bool Undo()
        {
            if (_newGroups != null && _deletedGroups != null && _proj != null && _oldGroups != null && _replacedGrouping != null)
            {
                // Existing instances with the same GUID get their earlier properties and names
                // back, and break stops at the first match.
                List<GroupModel> newDefinedGroups = new List<GroupModel>(this._oldGroups.Count);
                foreach (GroupModel g in _oldGroups)
                {
                    bool foundIt = false;
                    foreach (GroupModel oldG in this._proj.DefinedGroups)
                    {
                        if (oldG.GUID == g.GUID)
                        {
                            foundIt = true;
                            newDefinedGroups.Add(oldG);
                            oldG.CopyPropertiesFrom(g);
                            oldG.GroupName = g.GroupName;
                            break;
                        }
                    }
                    if (!foundIt)
                    {
                        // A deleted group that nodes still point back to is restored as that same
                        // instance, so the node assignments match the defined groups.
                        GroupModel original = this._replacedGrouping.Values.SelectMany(d => d.Values).FirstOrDefault(o => o != null && o.GUID == g.GUID);
                        newDefinedGroups.Add(original ?? g);
                    }
                }
                this._proj.DefinedGroups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>(newDefinedGroups);
                // Assignments are restored after the definitions are reset, so each node gets back
                // the exact instance it held, which the step above has just put back into the
                // defined groups.
                foreach (var pair in _replacedGrouping)
                {
                    foreach (var reverting in pair.Value)
                    {
                        pair.Key.NodeGrouping.Update(reverting.Key, reverting.Value);
                    }
                }
            }
            // Undo reports success even when its guard fails and nothing is restored.
            return true;
        }
    }
}
