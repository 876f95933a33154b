/*
 * Replaces the project's defined groups with a new set, matched by GUID, and clears every node
 * assignment that points at a deleted group, all as an undoable action. Do clones the current
 * definitions as a snapshot. It builds the new list, reusing and updating in place any existing
 * object whose GUID matches, so nodes keep referring to the same instance. It records and nulls
 * each node and stage whose group GUID is in the deleted set, swaps in the new collection and
 * reprocesses all geometry nodes. Undo reverses these steps from the snapshot and the record, and
 * needs Do to have run first.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class DefineGroupsAction : UndoableAction
    {
        readonly List<GroupModel> _newGroups;
        readonly HashSet<string> _deletedGroups;
        readonly CADProjectViewContext _cadViewContext;

        /// <summary>
        /// These are clones, so the in-place CopyPropertiesFrom calls in Do cannot overwrite the
        /// values Undo restores.
        /// </summary>
        List<GroupModel> _oldGroups;
        /// <summary>
        /// Holds only nodes that had at least one stage cleared, and for each of them only those
        /// stages, mapped to the group object the stage held.
        /// </summary>
        Dictionary<CAD3DNode, Dictionary<Stage, GroupModel>> _replacedGrouping;

        public DefineGroupsAction(List<GroupModel> newGroups, HashSet<string> deletedGroups, CADProjectViewContext cadViewContext) : base("Changed group definitions")
        {
            _newGroups = newGroups;
            _deletedGroups = deletedGroups;
            _cadViewContext = cadViewContext;
            
            Affects["Mesh"] = false;
            Affects["Results"] = false;
        }

        public override bool Do()
        {
            Log = "";
            if (_newGroups != null && _deletedGroups != null && _cadViewContext != null)
            {
                {
                    // The clones are taken before any existing group is modified below.
                    _oldGroups = new List<GroupModel>(_cadViewContext.CAD3DProject.DefinedGroups.Count);
                    foreach (var group in _cadViewContext.CAD3DProject.DefinedGroups)
                    { _oldGroups.Add(group.Clone() as GroupModel); }
                }

                // The result follows the order of _newGroups, and an existing group whose GUID is
                // absent from _newGroups is left out of the list. Its node assignments are cleared
                // only if its GUID is also in _deletedGroups.
                var updatedGrouping = new List<GroupModel>(_newGroups.Count);
                foreach (var newGroup in _newGroups)
                {
                    bool found = false;
                    foreach (var existingGroup in _cadViewContext.CAD3DProject.DefinedGroups)
                    {
                        if (existingGroup.GUID == newGroup.GUID)
                        {
                            found = true;
                            // The existing object is kept rather than newGroup, so node
                            // assignments that reference it pick up the new properties and name.
                            updatedGrouping.Add(existingGroup);

                            existingGroup.CopyPropertiesFrom(newGroup);
                            existingGroup.GroupName = newGroup.GroupName;
                        }
                    }

                    // An unmatched GUID is a new definition, so the passed-in object itself joins
                    // the list.
                    if (!found)
                    { updatedGrouping.Add(newGroup); }
                }

                _replacedGrouping = new Dictionary<CAD3DNode, Dictionary<Stage, GroupModel>>();
                foreach (var n in _cadViewContext.CADProject.GeomGraph.Nodes)
                {
                    // Stages are collected first and updated in a second loop, so NodeGrouping is
                    // not modified while its StageValues are being enumerated.
                    HashSet<Stage> stagesWithDeletedGroups = new HashSet<Stage>(n.NodeGrouping.Count);
                    foreach (var v in n.NodeGrouping.StageValues)
                    {
                        if (v.Value != null && _deletedGroups.Contains(v.Value.GUID))
                        { stagesWithDeletedGroups.Add(v.Key); }
                    }

                    // An entry is created only when something is cleared, so Undo touches no other
                    // node.
                    if (stagesWithDeletedGroups.Any())
                    { _replacedGrouping.Add(n, new Dictionary<Stage, GroupModel>()); }
                    foreach (var stage in stagesWithDeletedGroups)
                    {
                        // The previous group is recorded before the stage is set to null.
                        _replacedGrouping[n][stage] = n.NodeGrouping[stage];
                        n.NodeGrouping.Update(stage, null);
                    }
                }

                // A new ObservableCollection is assigned rather than the existing one being
                // edited.
                _cadViewContext.CAD3DProject.DefinedGroups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>(updatedGrouping);

                // Every geometry node is reprocessed, since any of them may have lost a group or
                // reference one whose properties changed.
                _cadViewContext.ProcessChangesToNodeGroups(_cadViewContext.CADProject.GeomGraph.Nodes.Where(n => n is GeometryNode).Cast<GeometryNode>());

                return true;
            }

            Log = "Define groups action is ill-formed";
            return false;
        }

        public override bool Undo()
        {
            if (_newGroups != null && _deletedGroups != null && _cadViewContext != null && _oldGroups != null && _replacedGrouping != null)
            {
                {
                    // The restored list follows the snapshot order, so groups that Do added and
                    // the snapshot lacks are dropped.
                    var grouping = new List<GroupModel>(_oldGroups.Count);

                    foreach (var originalGroup in _oldGroups)
                    {
                        bool found = false;
                        foreach (var group in _cadViewContext.CAD3DProject.DefinedGroups)
                        {
                            if (group.GUID == originalGroup.GUID)
                            {
                                found = true;
                                grouping.Add(group);

                                // Properties go onto the live object rather than the clone being
                                // reinserted, which keeps node references pointing at the same
                                // instance.
                                group.CopyPropertiesFrom(originalGroup);
                                group.GroupName = originalGroup.GroupName;

                                break;
                            }
                        }

                        // A group removed by Do no longer exists in the live list, so the object the
                        // restored node assignments point at is put back, or else its snapshot clone.
                        if (!found)
                        {
                            var assignedGroup = _replacedGrouping.Values.SelectMany(d => d.Values).FirstOrDefault(g => g != null && g.GUID == originalGroup.GUID);
                            grouping.Add(assignedGroup ?? originalGroup);
                        }
                    }

                    // Each cleared node and stage gets back the exact group object recorded by Do.
                    foreach (var nodeGroupingChanges in _replacedGrouping)
                    {
                        foreach (var stageGroup in nodeGroupingChanges.Value)
                        {
                            nodeGroupingChanges.Key.NodeGrouping.Update(stageGroup.Key, stageGroup.Value);
                        }
                    }

                    _cadViewContext.CAD3DProject.DefinedGroups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>(grouping);
                }

                _cadViewContext.ProcessChangesToNodeGroups(_cadViewContext.CADProject.GeomGraph.Nodes.Where(n => n is GeometryNode).Cast<GeometryNode>());

                return true;
            }

            Log = "Defined groups action is ill-formed or became ill-formed during it's execution";
            return false;
        }
    }
}
