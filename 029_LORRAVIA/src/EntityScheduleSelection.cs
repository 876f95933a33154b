using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Base event arguments for entity schedule selection change notifications.
    /// Different subclasses allow to include specific information about the entity/EntityStage in the event, or omit it.
    /// </summary>
    [Obsolete("Use CADModel.NodeStageSelectionChangedEventArgs instead.", error:true)]
    public class EntityScheduleSelectionChangedEventArgsBase
    {
        /// <summary>
        /// What caused the change? 
        /// </summary>
        public object ChangeSource { get; }

        /// <summary>
        /// Change action.
        /// </summary>
        public EntityScheduleSelectionChangedAction Action { get; }

        /// <summary>
        /// List of entities that are included in the change notification (or null).
        /// </summary>
        public virtual IEnumerable<EntityViewModel> ChangedEntities { get; }

        /// <summary>
        /// List of entity stages that are included in the change notification (or null).
        /// </summary>
        public virtual IEnumerable<EntityStageViewModel> ChangedEntityStages { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityScheduleSelectionChangedEventArgsBase"/> class.
        /// </summary>
        /// <param name="changeSource">Change source object.</param>
        /// <param name="action_">Change action.</param>
        /// <param name="changedEntities">List of changed entities (or null).</param>
        /// <param name="changedEntityStages">List of changed entity stages (or null).</param>
        public EntityScheduleSelectionChangedEventArgsBase(object changeSource, EntityScheduleSelectionChangedAction action_,
            IEnumerable<EntityViewModel> changedEntities, IEnumerable<EntityStageViewModel> changedEntityStages)
        {
            ChangeSource = changeSource;
            Action = action_;

            ChangedEntities = changedEntities;
            ChangedEntityStages = changedEntityStages;
        }
    }

    /// <summary>
    /// EntityScheduleSelectionChangedEventArgsBase that includes information about <see cref="EntityViewModel"/>s, but not about <see cref="EntityStageViewModel"/>s.
    /// </summary>
    [Obsolete("Use CADModel.NodeStageSelectionChangedEventArgs instead.", error: true)]
    public class EntitySelectionChangedEventArgs : EntityScheduleSelectionChangedEventArgsBase
    {
        /// <summary>
        /// Always null.
        /// </summary>
        public override IEnumerable<EntityStageViewModel> ChangedEntityStages => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntitySelectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="changeSource">Change source object.</param>
        /// <param name="changedEntities">List of changed entities.</param>
        public EntitySelectionChangedEventArgs(object changeSource, EntityScheduleSelectionChangedAction action, IEnumerable<EntityViewModel> changedEntities) : base(changeSource, action, changedEntities, null) { }
    }

    /// <summary>
    /// EntityScheduleSelectionChangedEventArgsBase that includes information about<see cref="EntityStageViewModel"/>s, but not about <see cref="EntityViewModel"/>s.
    /// </summary>
    [Obsolete("Use CADModel.NodeStageSelectionChangedEventArgs instead.", error: true)]
    public class EntityStageSelectionChangedEventArgs : EntityScheduleSelectionChangedEventArgsBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntityStageSelectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="changeSource">Change source object.</param>
        /// <param name="changedEntityStages">List of changed entity stages.</param>
        public EntityStageSelectionChangedEventArgs(object changeSource, EntityScheduleSelectionChangedAction action, IEnumerable<EntityStageViewModel> changedEntityStages) : base(changeSource, action, null, changedEntityStages) { }
    }

    /// <summary>
    /// View model for the entity schedule selection.
    /// </summary>
    [Obsolete("Use CADModel.NodeStageSelectionModel instead.", error: true)]
    public class EntityScheduleSelectionViewModel
    {
        /// <summary>
        /// Keyed by ID; a value of false means the item was once selected and later removed, which
        /// Any and the getters treat as unselected.
        /// </summary>
        Dictionary<string, bool> _entitySelectionDict;
        Dictionary<string, bool> _entityStageSelectionDict;

        /// <summary>
        /// <see cref="EntityScheduleControlViewModel "/> that contains this view model.
        /// </summary>
        public EntityScheduleControlViewModel EntitySchedule { get; }

        /// <summary>
        /// Called whenever anything about the selection has changed: Which entities or entity stages are selected. Does NOT get called when "something else", such as the highlight state changes.
        /// </summary>
        public event EventHandler<EntityScheduleSelectionChangedEventArgsBase> SelectionChanged;
        void RaiseSelectionChanged(EntityScheduleSelectionChangedEventArgsBase args)
        {
            // While updates are suppressed, changes still apply but no event is queued, so a
            // listener must call Refresh afterwards to resync.
            if (!_suppressUpdates)
                SelectionChanged?.Invoke(this, args);
        }

        #region internal methods for setting data, don't invoke these from outside this class

        internal void Clear(object changeSource)
        {
            // While modification is suppressed, every mutating call returns silently without
            // raising an event.
            if (_suppressModification)
                return;

            // Old selection is captured before clearing so the Reset event can carry what was
            // deselected.
            var fullOld = ClearImpl();
            RaiseSelectionChanged(new EntityScheduleSelectionChangedEventArgsBase(changeSource, EntityScheduleSelectionChangedAction.Reset, fullOld.Item1, fullOld.Item2));
        }

        /// <returns>tuple with old selection info.</returns>
        Tuple<IEnumerable<EntityViewModel>, IEnumerable<EntityStageViewModel>> ClearImpl()
        {
            IEnumerable<EntityViewModel> oldSelection = GetFullySelectedEntities().ToList();
            // The getters are lazy, so their results are copied into lists here, before the Clear
            // calls below empty the dicts.
            IEnumerable<EntityStageViewModel> oldGrid = GetStandaloneSelectedEntityStages().ToList();

            _entitySelectionDict.Clear();
            _entityStageSelectionDict.Clear();

            return Tuple.Create(oldSelection, oldGrid);
        }

        internal void Refresh(object changeSource)
        {
            // Refresh ignores _suppressModification because it changes nothing; it only
            // re-announces the current selection.
            RaiseSelectionChanged(new EntityScheduleSelectionChangedEventArgsBase(changeSource, EntityScheduleSelectionChangedAction.Refresh, GetFullySelectedEntities(), GetStandaloneSelectedEntityStages()));
        }

        internal void AddEntity(EntityViewModel entity, object changeSource)
        {
            if (_suppressModification)
                return;

            if (entity == null)
                return;

            if (AddEntityImpl(entity))
                RaiseSelectionChanged(new EntitySelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Add, new List<EntityViewModel> {entity}));
        }

        internal void AddEntities(IEnumerable<EntityViewModel> entities, object changeSource)
        {
            if (_suppressModification)
                return;

            // Only entities that actually changed are reported; if none changed, no event is
            // raised.
            var added = new List<EntityViewModel>();
            
            // Null items in the sequence are skipped by AddEntityImpl; a null sequence itself
            // throws.
            foreach (var entity in entities)
                if (AddEntityImpl(entity))
                    added.Add(entity);

            if (added.Any())
                RaiseSelectionChanged(new EntitySelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Add, added));
        }

        bool AddEntityImpl(EntityViewModel entity)
        {
            if (entity == null)
                return false;

            // Adding an already selected entity returns false, so no event is raised for
            // duplicates.
            if (!ContainsEntity(entity))
            {
                // Marking the entity true does not clear its standalone stage entries; those still
                // appear in GetStandaloneSelectedEntityStages, and GetAllSelectedEntityStages
                // removes the duplicates with Distinct.
                _entitySelectionDict[entity.ID] = true;
                return true;
            }

            return false;
        }

        internal void RemoveEntity(EntityViewModel entity, object changeSource)
        {
            if (_suppressModification)
                return;

            if (entity == null)
                return;

            if (RemoveEntityImpl(entity))
                RaiseSelectionChanged(new EntitySelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Remove, new SortedSet<EntityViewModel> {entity}));
        }

        internal void RemoveEntities(IEnumerable<EntityViewModel> entities, object changeSource)
        {
            if (_suppressModification)
                return;

            List<EntityViewModel> removed = new List<EntityViewModel>();
            foreach (var entity in entities)
                if (RemoveEntityImpl(entity))
                    removed.Add(entity);

            if (removed.Any())
                RaiseSelectionChanged(new EntitySelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Remove, removed));
        }

        bool RemoveEntityImpl(EntityViewModel entity)
        {
            if (entity == null)
                return false;

            if (ContainsEntity(entity))
            {
                _entitySelectionDict[entity.ID] = false;
                // Removing a fully selected entity only clears its entity flag; its stages stay
                // out of the stage dict, so nothing stage-level is left selected.
                return true;
            }
            
            // Reached when the entity itself was not fully selected, so the remove instead clears
            // each of its standalone-selected stages and reports a change if any one was cleared.
            bool removedAnyEntityStage = false;
            // Also remove selection state of all entity stages that are part of the selected entity.
            foreach (var entityStage in entity.EntityStages)
                removedAnyEntityStage |= RemoveEntityStageImpl(entityStage);

            return removedAnyEntityStage;
        }

        internal bool ContainsEntity(EntityViewModel entity)
        {
            if (entity == null)
                return false;

            // Removed items stay in the dicts with false, so the key check alone does not mean
            // selected.
            return _entitySelectionDict.ContainsKey(entity.ID) && _entitySelectionDict[entity.ID];  // true always means there is an entry, but better safe than sorry
        }

        internal void InvertEntity(EntityViewModel entity, object changeSource)
        {
            if (_suppressModification)
                return;

            if (entity == null)
                return;

            // Order of checks is important here, because fully selected entities do NOT include their entity stages in the selection, so we check the entity first.
            if (ContainsEntity(entity))
                RemoveEntity(entity, changeSource);
            else
                AddEntity(entity, changeSource);
        }

        internal void AddEntityStage(EntityStageViewModel entityStage, object changeSource)
        {
            if (_suppressModification)
                return;

            if (entityStage == null)
                return;
            
            if (AddEntityStageImpl(entityStage))
                RaiseSelectionChanged(new EntityStageSelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Add, new List<EntityStageViewModel> {entityStage}));
        }

        internal void AddEntityStages(IEnumerable<EntityStageViewModel> entityStages, object changeSource)
        {
            if (_suppressModification)
                return;

            var added = new List<EntityStageViewModel>();

            foreach (var entityStage in entityStages)
                if (AddEntityStageImpl(entityStage))
                    added.Add(entityStage);

            if (added.Any())
                RaiseSelectionChanged(new EntityStageSelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Add, added));
        }

        bool AddEntityStageImpl(EntityStageViewModel entityStage)
        {
            if (entityStage == null)
                return false;

            // A stage of a fully selected entity counts as contained, so it is not written to the
            // stage dict and no Add event is raised for it.
            if (!ContainsEntityStage(entityStage))  // this also checks the entity selection dict
            {
                _entityStageSelectionDict[entityStage.ID] = true;
                return true;
            }

            // Nothing has changed, currently selected entity stage is still counted as selected. Note that "selected" can also refer to when the entire parent-entity is selected, regardless of whether the entity stage is in the entity stage selection dict.
            return false;
        }

        internal void RemoveEntityStage(EntityStageViewModel entityStage, object changeSource)
        {
            if (_suppressModification)
                return;

            if (entityStage == null)
                return;

            if (RemoveEntityStageImpl(entityStage))
                RaiseSelectionChanged(new EntityStageSelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Remove, new List<EntityStageViewModel> {entityStage}));
        }

        internal void RemoveEntityStages(IEnumerable<EntityStageViewModel> entityStages, object changeSource)
        {
            if (_suppressModification)
                return;

            List<EntityStageViewModel> removed = new List<EntityStageViewModel>();
            foreach (var entityStage in entityStages)
                if (RemoveEntityStageImpl(entityStage))
                    removed.Add(entityStage);

            if (removed.Any())
                RaiseSelectionChanged(new EntityStageSelectionChangedEventArgs(changeSource, EntityScheduleSelectionChangedAction.Remove, removed));
        }

        bool RemoveEntityStageImpl(EntityStageViewModel entityStage)
        {
            if (entityStage == null)
                return false;

            // If entity of this entity stage is selected, need to mark it as NOT selected and also mark all other entity stages of that entity as selected.
            if (ContainsEntity(entityStage.Entity))
            {
                // Splitting a fully selected entity: clearing the flag first makes
                // ContainsEntityStage fall through to the stage dict, so the AddEntityStageImpl
                // calls below actually write every stage, including the requested one, which is
                // then cleared. Example: an entity with stages A, B, C fully selected; removing B
                // leaves A and C selected as standalone stages.
                _entitySelectionDict[entityStage.Entity.ID] = false;

                foreach (var e in entityStage.Entity.EntityStages)
                    AddEntityStageImpl(e);
            }

            // Now remove the actually requested entity stage.
            if (_entityStageSelectionDict.ContainsKey(entityStage.ID))
            {
                _entityStageSelectionDict[entityStage.ID] = false;
                return true;
            }

            return false;
        }

        internal bool ContainsEntityStage(EntityStageViewModel entityStage)
        {
            if (entityStage == null)
                return false;

            // Fully selected entities keep no stage entries, so containment of their stages must
            // be answered from the entity flag first.
            if (ContainsEntity(entityStage.Entity))
                return true;

            return _entityStageSelectionDict.ContainsKey(entityStage.ID) && _entityStageSelectionDict[entityStage.ID];
        }

        internal void InvertEntityStage(EntityStageViewModel entityStage, object changeSource)
        {
            if (_suppressModification)
                return;

            if (entityStage == null)
                return;

            // Goes through the public Remove/Add methods so that an event is raised; removing a
            // stage of a fully selected entity splits that entity.
            if (ContainsEntityStage(entityStage))
                RemoveEntityStage(entityStage, changeSource);
            else
                AddEntityStage(entityStage, changeSource);
        }

        #endregion

        #region external methods for getting the data

        public EntityScheduleSelectionViewModel(EntityScheduleControlViewModel entitySchedule)
        {
            _entitySelectionDict = new Dictionary<string, bool>();
            _entityStageSelectionDict = new Dictionary<string, bool>();

            EntitySchedule = entitySchedule;
        }

        public IEnumerable<EntityViewModel> GetFullySelectedEntities()
        {
            // IDs that the schedule no longer resolves are dropped rather than returned as null.
            return _entitySelectionDict
                .Where(kvp => kvp.Value)
                .Select(kvp => EntitySchedule.GetEntityByEntityID(kvp.Key))
                .Where(x => x != null)
                .Distinct();
        }

        IEnumerable<EntityStageViewModel> GetStandaloneSelectedEntityStages()
        {
            return _entityStageSelectionDict
                .Where(kvp => kvp.Value)
                .Select(kvp => EntitySchedule.GetEntityStageByEntityStageID(kvp.Key))
                .Where(x => x != null);
        }

        public IEnumerable<EntityStageViewModel> GetAllSelectedEntityStages()
        {
            // A stage can be both standalone-selected and part of a fully selected entity, hence
            // Distinct.
            return GetStandaloneSelectedEntityStages()
                .Concat(GetFullySelectedEntities().SelectMany(x => x.EntityStages))
                .Distinct();
        }

        public IEnumerable<EntityViewModel> GetAllSelectedEntities()
        {
            return GetFullySelectedEntities()
                .Concat(GetStandaloneSelectedEntityStages().Select(x => x.Entity))
                .Distinct();
        }

        /// <summary>
        /// Does this selection contain anything at all?
        /// </summary>
        public bool Any() => _entityStageSelectionDict.Any(kvp => kvp.Value) || _entitySelectionDict.Any(kvp => kvp.Value);


        bool _suppressUpdates;                          // If true, SelectionChanged is not invoked (to suppress events to avoid overhead and for events to userinterface components)
        bool _suppressModification;                     // If true, Selection Changes add, remove, invert, clear, etc. are ignored. 
        /// <summary>
        /// The flags are plain booleans, not counters, so nested Begin/End pairs do not nest; the
        /// first End re-enables.
        /// </summary>
        internal void BeginSuppressSelectionChanged() => _suppressUpdates = true;       
        internal void EndSuppressSelectionChanged() => _suppressUpdates = false;
        internal void BeginSuppressModification() => _suppressModification = true;
        internal void EndSuppressModification() => _suppressModification = false;

        #endregion        
    }
}
