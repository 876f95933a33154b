/*
 * Wraps one geometry node as a row of a staged entity schedule. It holds one EntityStageViewModel
 * per project stage, in stage order, so a stage's index in the project's Stages list is also its
 * index in EntityStages. The constructor wires everything. Node Name/Role changes and
 * staged-selection changes are re-raised as this object's own notifications. Stage collection
 * changes renumber the stages and keep the schedule's stage dictionary in step, and CurrentStage
 * changes move a single subscription to whichever stage entry is current. That subscription and
 * CurrentStage itself drive CurrentStageColour, which GetColourAtStage derives from the node's
 * applied properties with fixed fallbacks.
 */
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    public class EntityViewModel : PropertyChangedRaiser
    {
        /// <summary>
        /// Set once in the constructor by GetIDFromGeometryNode, so it is "entity-" followed by the
        /// node's UID.
        /// </summary>
        public string ID { get; } // Unique identifier

        public EntityScheduleControlViewModel EntitySchedule { get; }

        /// <summary>
        /// Computed on each read from the project's staged selection; OnStagedSelectionChanged
        /// raises its change notification when a selection event touches this node.
        /// </summary>
        public bool IsSelected
        {
            get => EntitySchedule.ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.ContainsNode(GeomNode);
        }

        public GeometryNode GeomNode { get; } // Underlying geometry node

        /// <summary>
        /// Subscribed in the constructor to GeomNode.PropertyChanged; it forwards only "Name" and
        /// "Role", the two node properties this class passes through, and ignores every other name.
        /// </summary>
        private void OnGeomNodePropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                RaisePropertyChanged(nameof(Name));
                return;
            }
            if (e.PropertyName == "Role")
            {
                RaisePropertyChanged(nameof(Role));
                return;
            }
        }
        public string Name
        {
            get => GeomNode.Name;
            // Writes straight to the node and raises nothing itself; bindings see the change only
            // if the node raises PropertyChanged for "Name", which OnGeomNodePropertiesChanged
            // forwards.
            set
            {
                if (GeomNode.Name != value)
                {
                    var oldValue = GeomNode.Name;
                    GeomNode.Name = value;
                }
            }
        }

        public string Role
        {
            get => GeomNode.Role;
            // Same pattern as Name: the change notification comes back only through the node's
            // PropertyChanged for "Role".
            set
            {
                if (GeomNode.Role != value)
                {
                    var oldValue = GeomNode.Role;
                    GeomNode.Role = value;
                }
            }
        }

        #region Colour

        /// <summary>
        /// Cached result of GetColourAtStage for the schedule's current stage; only
        /// UpdateCurrentStageColour writes it.
        /// </summary>
        private System.Windows.Media.Color _currentStageColour;
        public System.Windows.Media.Color CurrentStageColour
        {
            get => _currentStageColour;
        }

        /// <summary>
        /// Recomputes the cached colour and raises the change, with old and new values, only when
        /// the colour actually differs, so repeated triggers for the same stage cause no extra
        /// notifications.
        /// </summary>
        private void UpdateCurrentStageColour()
        {
            var oldValue = _currentStageColour;
            _currentStageColour = GetColourAtStage(EntitySchedule.CurrentStage);
            if (_currentStageColour != oldValue)
            {
                RaisePropertyChanged(nameof(CurrentStageColour), oldValue, _currentStageColour);
            }
        }

        #endregion Colour

        #region Stages

        private ObservableCollection<EntityStageViewModel> _entityStages;
        public ObservableCollection<EntityStageViewModel> EntityStages
        {
            get => _entityStages;
            protected set
            {
                if (_entityStages != value)
                {
                    var oldValue = _entityStages;
                    _entityStages = value;
                    RaisePropertyChanged(nameof(EntityStages), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Keeps stage numbers equal to list positions and mirrors additions and removals into the
        /// schedule's stage dictionary. A starting index of -1 means the position is unknown, so
        /// every stage is renumbered from 0; otherwise only stages from the first affected index
        /// onward can have shifted.
        /// </summary>
        private void OnEntityStagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewStartingIndex == -1)
                    {
                        UpdateStageNumbersFrom(0);
                    }
                    else
                    {
                        UpdateStageNumbersFrom(e.NewStartingIndex);
                    }
                    // When a schedule is present, the added stages are registered in its
                    // dictionary.
                    EntitySchedule?.AddEntityStagesToDict(e.NewItems.Cast<EntityStageViewModel>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldStartingIndex == -1)
                    {
                        UpdateStageNumbersFrom(0);
                    }
                    else
                    {
                        UpdateStageNumbersFrom(e.OldStartingIndex);
                    }
                    EntitySchedule?.RemoveEntityStagesFromDict(e.OldItems.Cast<EntityStageViewModel>());
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Renumbering from both indices covers either direction: moving an item from 5
                    // to 2 renumbers from 5 and then from 2, so every position from 2 to the end
                    // gets its new number. The same items remain, so the dictionary is untouched.
                    if (e.OldStartingIndex == -1 || e.NewStartingIndex == -1)
                    {
                        UpdateStageNumbersFrom(0);
                    }
                    else
                    {
                        UpdateStageNumbersFrom(e.OldStartingIndex);
                        UpdateStageNumbersFrom(e.NewStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replaced items keep their position, but the old entries are swapped for the
                    // new ones in the schedule's dictionary.
                    if (e.OldStartingIndex == -1)
                    {
                        UpdateStageNumbersFrom(0);
                    }
                    else
                    {
                        UpdateStageNumbersFrom(e.OldStartingIndex);
                    }
                    EntitySchedule?.RemoveEntityStagesFromDict(e.OldItems.Cast<EntityStageViewModel>());
                    EntitySchedule?.AddEntityStagesToDict(e.NewItems.Cast<EntityStageViewModel>());
                    break;
                // Reset renumbers everything and clears the schedule's dictionary; NewItems is
                // re-added only when the event carries it, since a plain Clear reports none.
                case NotifyCollectionChangedAction.Reset:
                default:
                    UpdateStageNumbersFrom(0);
                    EntitySchedule?.ResetEntityStagesDict();
                    if (e.NewItems != null)
                    {
                        EntitySchedule?.AddEntityStagesToDict(e.NewItems.Cast<EntityStageViewModel>());
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when stage stageNum changes. The contiguity flags of that stage and both of its
        /// neighbours depend on it, so all three are recomputed, with out-of-range neighbours
        /// skipped. A change is then raised under the name from GetEntityStageBindingName, e.g.
        /// "EntityStages[4]" for stage 4.
        /// </summary>
        public void RaiseEntityStageRelativePropertiesChanged(int stageNum)
        {
            UpdateAppliedPropertyContiguityLocation(stageNum);
            UpdateAppliedPropertyContiguityLocation(stageNum - 1);
            UpdateAppliedPropertyContiguityLocation(stageNum + 1);
            RaisePropertyChanged(GetEntityStageBindingName(stageNum));
        }

        /// <summary>
        /// Bounds-checked lookup returning null for a missing collection or any index outside
        /// 0..Count-1, which lets callers pass stageNum - 1 or stageNum + 1 freely.
        /// </summary>
        private EntityStageViewModel GetEntityStageOrElseNull(int stageNum)
        {
            if (EntityStages == null) return null;
            if (stageNum < 0 || stageNum >= EntityStages.Count) return null;

            return EntityStages[stageNum];
        }

        /// <summary>
        /// Marks whether this stage begins and/or ends a run of consecutive stages sharing the same
        /// AppliedProperty.ID, and a missing neighbour counts as a boundary. With IDs A, A, B:
        /// stage 0 gets Start, stage 1 gets End, and stage 2 gets both Start and End.
        /// </summary>
        public void UpdateAppliedPropertyContiguityLocation(int stageNum)
        {
            var stageContiguityLoc = EntityStageViewModelContiguityLocation.Default;
            var currentEntityStage = GetEntityStageOrElseNull(stageNum);
            // An index with no stage has nothing to update.
            if (currentEntityStage == null) return;

            var prevEntityStage = GetEntityStageOrElseNull(stageNum - 1);
            var nextEntityStage = GetEntityStageOrElseNull(stageNum + 1);

            if (prevEntityStage == null || prevEntityStage.AppliedProperty.ID != currentEntityStage.AppliedProperty.ID) stageContiguityLoc |= EntityStageViewModelContiguityLocation.Start;
            if (nextEntityStage == null || nextEntityStage.AppliedProperty.ID != currentEntityStage.AppliedProperty.ID) stageContiguityLoc |= EntityStageViewModelContiguityLocation.End;

            currentEntityStage.AppliedPropertyContiguityLocation = stageContiguityLoc;
        }

        #endregion Stages

        #region Children

        private ObservableCollection<EntityViewModel> _childrenEntities;
        public ObservableCollection<EntityViewModel> ChildrenEntities
        {
            get => _childrenEntities;
            protected set
            {
                if (_childrenEntities != value)
                {
                    var oldValue = _childrenEntities;
                    _childrenEntities = value;
                    RaisePropertyChanged(nameof(ChildrenEntities), oldValue, value);
                }
            }
        }

        #endregion Children

        /// <summary>
        /// False when there is no active view context or its CurrentStageIndex falls outside
        /// EntityStages; otherwise the IsActive of the stage entry at that index.
        /// </summary>
        public bool IsActiveInCurrentStage
        {
            get
            {
                if (EntitySchedule.ActiveProjectViewContext == null || EntitySchedule.ActiveProjectViewContext.CurrentStageIndex < 0 || EntitySchedule.ActiveProjectViewContext.CurrentStageIndex >= EntityStages.Count) return false;
                return EntityStages[EntitySchedule.ActiveProjectViewContext.CurrentStageIndex].IsActive;
            }
        }

        /// <summary>
        /// Order matters here. EntitySchedule and GeomNode are set before the handlers that read
        /// them are attached. The stages CollectionChanged handler is attached before the stage
        /// loop, so each Add numbers its stage and registers it with the schedule.
        /// </summary>
        public EntityViewModel(EntityScheduleControlViewModel entitySchedule, GeometryNode geomNode)
        {
            EntitySchedule = entitySchedule;
            GeomNode = geomNode;
            GeomNode.PropertyChanged += OnGeomNodePropertiesChanged;
            ID = GetIDFromGeometryNode(GeomNode);

            EntitySchedule.ActiveProjectViewContext.CADProject.GeomGraph.GeometryStagedSelection.SelectionChanged += OnStagedSelectionChanged;

            EntityStages = new ObservableCollection<EntityStageViewModel>();
            EntityStages.CollectionChanged += OnEntityStagesCollectionChanged;

            ChildrenEntities = new ObservableCollection<EntityViewModel>();
            ChildrenEntities.CollectionChanged += OnChildrenEntitiesCollectionChanged;

            EntitySchedule.PropertyChangedExtended += OnCurrentStageChanged;

            // One stage entry per project stage, added in the same order, so indices line up with
            // the project's Stages list.
            var stages = geomNode.GeomGraph.StagedProject.Stages;
            for (int k = 0; k < stages.Count; k++)
            {
                EntityStages.Add(new EntityStageViewModel(this, stages[k]));
            }

            var currentStageIndex = EntitySchedule.ActiveProjectViewContext.StagedProject.Stages.IndexOf(EntitySchedule.CurrentStage);
            // Only the current stage's entry is watched, so colour updates follow its
            // AppliedProperty; OnCurrentStageChanged moves this subscription when the current
            // stage changes.
            EntityStages[currentStageIndex].PropertyChangedExtended += OnCurrentStageAppliedPropertyChanged;

            // Initial colour, computed once all stage entries exist.
            UpdateCurrentStageColour();
        }

        /// <summary>
        /// Raises IsSelected when the event lists this node either as the first element of a
        /// node/stage pair or among the changed nodes; events about other nodes are ignored.
        /// </summary>
        private void OnStagedSelectionChanged(object sender, NodeStageSelectionChangedEventArgs e)
        {
            bool didChange = false;
            if (e.ChangedNodeStages != null && e.ChangedNodeStages.Any(nodeStage => nodeStage.Item1 == GeomNode))
            {
                didChange = true;
            }

            if (e.ChangedNodes != null && e.ChangedNodes.Any(node => node == GeomNode))
            {
                didChange = true;
            }

            if (didChange)
            {
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Sets each stage's number to its position from index to the end, e.g. index 2 in a
        /// five-stage list renumbers positions 2, 3 and 4.
        /// </summary>
        private void UpdateStageNumbersFrom(int index)
        {
            for (int k = index; k < EntityStages.Count; k++)
            {
                EntityStages[k].UpdateStageNumber(k);
            }
        }

        /// <summary>
        /// Reacts only to CurrentStage changes, and the == test compares old and new as objects, by
        /// reference. The applied-property handler is detached from the old stage's entry and
        /// attached to the new one, both found by index in the project's Stages list. The colour is
        /// then recomputed.
        /// </summary>
        private void OnCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == nameof(EntitySchedule.CurrentStage))
            {
                if (e.OldValue == e.NewValue) return;

                if (EntitySchedule.ActiveProjectViewContext != null)
                {
                    var oldStage = e.OldValue as Stage;
                    if (oldStage != null)
                    {
                        var oldStageIndex = EntitySchedule.ActiveProjectViewContext.StagedProject.Stages.IndexOf(oldStage);
                        if (oldStageIndex >= 0)
                        {
                            EntityStages[oldStageIndex].PropertyChangedExtended -= OnCurrentStageAppliedPropertyChanged;
                        }
                    }
                    var newStage = e.NewValue as Stage;
                    if (newStage != null)
                    {
                        var newStageIndex = EntitySchedule.ActiveProjectViewContext.StagedProject.Stages.IndexOf(newStage);
                        if (newStageIndex >= 0)
                        {
                            EntityStages[newStageIndex].PropertyChangedExtended += OnCurrentStageAppliedPropertyChanged;
                        }
                    }

                    UpdateCurrentStageColour();
                }
            }
        }

        /// <summary>
        /// Attached only to the current stage's entry; a different AppliedProperty object there can
        /// change CurrentStageColour.
        /// </summary>
        private void OnCurrentStageAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == nameof(EntityStageViewModel.AppliedProperty))
            {
                if (e.OldValue == e.NewValue) return;
                UpdateCurrentStageColour();
            }
        }

        private void OnChildrenEntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Falls back in order. Red comes first, when the stage is null, there is no active context
        /// or the stage is not in the project. Next is the node's applied property for this stage,
        /// if non-null, then the colour of the first non-null applied property in
        /// AppliedProperties.Values order. Sandy brown is last, when none exists.
        /// </summary>
        private System.Windows.Media.Color GetColourAtStage(Stage stage)
        {
            if (stage == null || EntitySchedule.ActiveProjectViewContext == null)
            {
                return Colors.Red;
            }

            var stageIndex = EntitySchedule.ActiveProjectViewContext.StagedProject.Stages.IndexOf(stage);
            if (stageIndex == -1)
            {
                return Colors.Red;
            }

            // Find data model
            if (GeomNode.AppliedProperties.Count > 0 && GeomNode.AppliedProperties.ContainsKey(stage))
            {
                if (GeomNode.AppliedProperties[stage] != null)
                {
                    return GeomNode.AppliedProperties[stage].Colour;
                }
            }

            // Otherwise find the first available colour
            var nonNullAppliedPropertyData = GeomNode.AppliedProperties.Values.FirstOrDefault(x => x != null);
            if (nonNullAppliedPropertyData != null)
            {
                return nonNullAppliedPropertyData.Colour;
            }

            // Last resort
            return Colors.SandyBrown;
        }

        /// <summary>
        /// Returns a new list or an empty one for a missing collection or out-of-range stageNum.
        /// With five stages and stageNum 3, the result holds the entries at 3 and 4.
        /// </summary>
        public IEnumerable<EntityStageViewModel> GetEntityStagesAtAndBeyond(int stageNum)
        {
            if (EntityStages == null) return new List<EntityStageViewModel>();
            if (stageNum < 0 || stageNum >= EntityStages.Count) return new List<EntityStageViewModel>();

            return EntityStages.Skip(stageNum).ToList();
        }

        #region Static

        /// <summary>
        /// Builds property names such as "EntityStages[2]" for stage 2, raised by
        /// RaiseEntityStageRelativePropertiesChanged.
        /// </summary>
        public static string GetEntityStageBindingName(int stageNum)
        {
            return $"{nameof(EntityStages)}[{stageNum}]";
        }

        /// <summary>
        /// A null node maps to the fixed "entity-NULLNODE" instead of throwing; otherwise the ID is
        /// "entity-" plus the node's UID.
        /// </summary>
        public static string GetIDFromGeometryNode(GeometryNode node)
        {
            if (node == null) return "entity-NULLNODE";

            return "entity-" + node.UID;
        }

        #endregion Static
    }
}
