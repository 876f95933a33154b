using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace CADModelSpace
{
    /// <summary>
    /// The entities of a CAD control: adding, removing, editing, selecting and the entity
    /// clipboard. Every change of the entities is raised through CollectionChanged and to the
    /// listeners the active tool added; edits go to the edit listeners.
    /// </summary>
    public class EntitiesViewModel : INotifyCollectionChanged
    {
        private CADControl _CADMV;
        private LayersViewModel _LayersVM;

        private readonly List<NotifyCollectionChangedEventHandler> _collectionChangedListeners = new List<NotifyCollectionChangedEventHandler>();
        private readonly List<EventHandler<EditedEntitiesEventArg>> _editEntityListeners = new List<EventHandler<EditedEntitiesEventArg>>();
        private List<Entity> _clipboard = new List<Entity>();

        #region Events

        /// <summary>
        /// Raised on every change of the entities, for listeners that stay.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised when the selection changes, with NumberSelectedEntities as the property name.
        /// </summary>
        public event PropertyChangedEventHandler SelectedItemsChanged;

        /// <summary>
        /// Raised after the coordinates of an entity were edited, with the new and the old entity.
        /// </summary>
        public event EventHandler<EditedEntitiesEventArg> EntityCoordEditedEvent;

        /// <summary>
        /// Raised after an edit of the entities is done, with the kind of edit.
        /// </summary>
        public event EventHandler<string> OnEditDone;

        #endregion

        #region Initialization

        /// <summary>
        /// Binds the view model to the control whose entities it handles.
        /// </summary>
        public void Initialize(CADControl cadMV, LayersViewModel layersVM)
        {
            _CADMV = cadMV;
            _LayersVM = layersVM;
            _CADMV.NumberSelectedChanged += (sender, count) => RaiseSelectedItemsChanged();
        }

        #endregion

        #region Properties

        /// <summary>
        /// True while entities are added or removed again by a redo, until RedoDone.
        /// </summary>
        public bool IsRedoAction { get; private set; }

        /// <summary>
        /// The number of selected entities.
        /// </summary>
        public int NumberSelectedEntities
        {
            get { return _CADMV == null ? 0 : _CADMV.Entities.Count(entity => entity.Selected); }
        }

        #endregion

        #region Listeners

        /// <summary>
        /// Adds a listener of the entity changes, kept until ClearCollectionChangedListeners.
        /// </summary>
        public void AddCollectionChangedListener(NotifyCollectionChangedEventHandler listener)
        {
            _collectionChangedListeners.Add(listener);
        }

        public void ClearCollectionChangedListeners()
        {
            _collectionChangedListeners.Clear();
        }

        /// <summary>
        /// Adds a listener of the entity edits, kept until ClearEditEntityListeners.
        /// </summary>
        public void AddEditEntityListener(EventHandler<EditedEntitiesEventArg> listener)
        {
            _editEntityListeners.Add(listener);
        }

        public void ClearEditEntityListeners()
        {
            _editEntityListeners.Clear();
        }

        #endregion

        #region Adding and removing

        public void Add(Entity entity)
        {
            AddRange(new[] { entity });
        }

        /// <summary>
        /// Adds the entities; isRedo marks the change as a redo until RedoDone.
        /// </summary>
        public void AddRange(IEnumerable<Entity> entities, bool isRedo = false)
        {
            var added = entities?.Where(entity => entity != null).ToList() ?? new List<Entity>();
            if (added.Count == 0)
            {
                return;
            }
            IsRedoAction = isRedo;
            _CADMV.Entities.AddRange(added);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
        }

        /// <summary>
        /// Adds the entities on the layer, each drawn in the colour given.
        /// </summary>
        public void AddRange(IEnumerable<Entity> entities, string layerName, System.Drawing.Color colour)
        {
            var added = entities?.Where(entity => entity != null).ToList() ?? new List<Entity>();
            foreach (Entity entity in added)
            {
                entity.LayerName = layerName;
                entity.ColorMethod = colorMethodType.byEntity;
                entity.Color = colour;
            }
            AddRange(added);
        }

        public void Remove(Entity entity)
        {
            RemoveRange(new[] { entity });
        }

        public void RemoveAt(int index)
        {
            RemoveRange(new[] { _CADMV.Entities[index] });
        }

        /// <summary>
        /// Removes the entities; isRedo marks the change as a redo until RedoDone.
        /// </summary>
        public void RemoveRange(IEnumerable<Entity> entities, bool isRedo = false)
        {
            var removed = entities?.Where(entity => entity != null && _CADMV.Entities.Contains(entity)).ToList() ?? new List<Entity>();
            if (removed.Count == 0)
            {
                return;
            }
            IsRedoAction = isRedo;
            foreach (Entity entity in removed)
            {
                _CADMV.Entities.Remove(entity);
            }
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            if (removed.Any(entity => entity.Selected))
            {
                RaiseSelectedItemsChanged();
            }
        }

        /// <summary>
        /// Removes every entity.
        /// </summary>
        public void Clear()
        {
            _CADMV.Entities.Clear();
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            RaiseSelectedItemsChanged();
        }

        /// <summary>
        /// Ends a redo started with AddRange or RemoveRange.
        /// </summary>
        public void RedoDone()
        {
            IsRedoAction = false;
        }

        #endregion

        #region Editing

        /// <summary>
        /// Puts the edited entities in place of the ones they replace and tells the edit listeners.
        /// </summary>
        public void EntitiesEdited(EditedEntitiesEventArg e)
        {
            if (e?.Edited == null)
            {
                return;
            }
            RemoveRange(e.UnEdited);
            AddRange(e.Edited);
            foreach (var listener in _editEntityListeners.ToList())
            {
                listener(this, e);
            }
            OnEditDone?.Invoke(this, "EntitiesEdited");
        }

        /// <summary>
        /// Puts the entity with edited coordinates at the index of the one it replaces.
        /// </summary>
        public void EntityCoordsEdited(int index, Entity edited)
        {
            if (edited == null || index < 0 || index >= _CADMV.Entities.Count)
            {
                return;
            }
            Entity old = _CADMV.Entities[index];
            _CADMV.Entities[index] = edited;
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, edited, old, index));
            EntityCoordEditedEvent?.Invoke(this, new EditedEntitiesEventArg(new List<Tuple<Entity, Entity>> { Tuple.Create(edited, old) }));
            OnEditDone?.Invoke(this, "EntityCoordsEdited");
        }

        #endregion

        #region Selection and clipboard

        public void ClearSelection()
        {
            _CADMV.Entities.ClearSelection();
            RaiseSelectedItemsChanged();
        }

        public void DeleteSelected()
        {
            RemoveRange(SelectedEntities());
        }

        /// <summary>
        /// Keeps copies of the selected entities for Paste.
        /// </summary>
        public void CopySelection()
        {
            _clipboard = SelectedEntities().Select(entity => (Entity)entity.Clone()).ToList();
        }

        /// <summary>
        /// Copies the selected entities, then removes them.
        /// </summary>
        public void CutSelection()
        {
            CopySelection();
            DeleteSelected();
        }

        /// <summary>
        /// Adds copies of the copied entities, selected instead of the current selection.
        /// </summary>
        public void Paste()
        {
            if (_clipboard.Count == 0)
            {
                return;
            }
            _CADMV.Entities.ClearSelection();
            var pasted = _clipboard.Select(entity => (Entity)entity.Clone()).ToList();
            foreach (Entity entity in pasted)
            {
                entity.Selected = true;
            }
            AddRange(pasted);
            RaiseSelectedItemsChanged();
        }

        private List<Entity> SelectedEntities()
        {
            return _CADMV == null ? new List<Entity>() : _CADMV.Entities.Where(entity => entity.Selected).ToList();
        }

        #endregion

        #region Raising

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
            foreach (var listener in _collectionChangedListeners.ToList())
            {
                listener(this, args);
            }
        }

        private void RaiseSelectedItemsChanged()
        {
            SelectedItemsChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumberSelectedEntities)));
        }

        #endregion
    }
}
