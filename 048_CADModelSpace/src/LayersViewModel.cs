/*
 * Keeps a tree of layer view models that mirrors the CAD control's layers and the entities on
 * each, and keeps ActiveItems in step between the tree's selection and the CAD viewport's
 * selection. Initialize stores the CAD control and entity view model, subscribes to their
 * selection and collection events, then builds one LayerViewModel per CAD layer. Entity collection
 * events then add or remove entity items in the matching layer view models, creating layer view
 * models for layer names not seen before. Tree selections go through SelectionChangedCommand, and
 * viewport selections go through CADMVSelectionChanged. A flag set by the viewport handler makes
 * the tree handler skip its run, and another flag asks the next SizeChangedCommand to refresh and
 * scroll the tree.
 */
using Tooler.Utils;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using static devDept.Eyeshot.Environment;
using System.Windows.Input;

namespace CADModelSpace
{
    public class LayersViewModel : PropertyChangedRaiser, IMVVMDockingProperties
    {
        /// <summary>
        /// Both commands are created lazily on first access to their properties and then reused.
        /// </summary>
        private RelayCommand _SelectionChangedCmd;
        private RelayCommand _SizeChangedCmd;
        /// <summary>
        /// Set by Initialize; most members below dereference it, so Initialize must run before
        /// them.
        /// </summary>
        private CADControl _CADMV = null;
        private EntitiesViewModel _EntitiesVM;
        /// <summary>
        /// True only while CADMVSelectionChanged edits ActiveItems, so that OnSelectionChanged
        /// returns at once instead of handling those edits as a tree selection.
        /// </summary>
        private bool _IsCADChangingActiveItems = false;
        /// <summary>
        /// Set when the viewport selection changed and cleared by OnSizeChanged after it has
        /// refreshed and scrolled the tree.
        /// </summary>
        private bool _UpdateTreeView = false;

        /// <summary>
        /// Layer items and entity items in ActiveItems at the end of the last tree selection;
        /// comparing them with the current ActiveItems shows what a Ctrl or Shift click deselected.
        /// </summary>
        private HashSet<ILayerItem> _PrevToggleItems = new HashSet<ILayerItem>();
        private HashSet<ILayerItem> _PrevEntityItems = new HashSet<ILayerItem>();

        public LayersViewModel()
        {
            // _NameToLayerVM is a property with no initializer, so it must be created here before
            // any layer is added.
            Layers = new ObservableRangeCollection<LayerViewModel>();
            ActiveItems = new ObservableRangeCollection<ILayerItem>();
            _NameToLayerVM = new Dictionary<string, LayerViewModel>();
            Caption = "Layers";
        }

        #region Events

        /// <summary>
        /// Carries the name of the CAD control's active layer after it is set.
        /// </summary>
        public event EventHandler<string> ActiveLayerChanged;
        public event EventHandler<IList<ILayerItem>> ActiveItemsChanged;
        #endregion

        #region Assign CommonToolGroup for target group
        /// <summary>
        /// The docking target is fixed; assignments are ignored.
        /// </summary>
        string IMVVMDockingProperties.TargetName
        {
            get { return "CommonToolGroup"; }
            set { }
        }
        #endregion

        #region Properties
        public string Caption { get; set; }
        public ObservableRangeCollection<LayerViewModel> Layers { get; }
        /// <summary>
        /// Holds both LayerViewModel and LayerEntityViewModel items; OnSelectionChanged uses the
        /// last item to choose the active layer.
        /// </summary>
        public ObservableRangeCollection<ILayerItem> ActiveItems { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each call subscribes both handlers. It builds view models only for the layers; entity
        /// items arrive later through the collection events or InitializeAfterBulkLoading.
        /// </summary>
        public void Initialize(CADControl cadMV, EntitiesViewModel entities)
        {
            // Events
            _CADMV = cadMV;
            _CADMV.EntitySelectionChanged += CADMVSelectionChanged;

            // Events
            _EntitiesVM = entities;
            _EntitiesVM.CollectionChanged += EntitiesVMCollectionChanged;

            if (Layers is null || cadMV is null)
                return;

            Layers.Clear();
            _NameToLayerVM.Clear();

            // Initialize the other layers
            AddLayers(_CADMV.Layers);

            RaisePropertyChanged("LayersViewModel.Initialize");
        }

        /// <summary>
        /// Rebuilds every layer view model from the CAD control's layers and entities, discarding
        /// the previous ones; the Reset case of the entity collection handler also calls it.
        /// </summary>
        public void InitializeAfterBulkLoading()
        {
            if (Layers is null || _CADMV is null)
                return;

            Layers.Clear();
            _NameToLayerVM.Clear();

            // Initialize the other layers
            AddLayers(_CADMV.Layers);

            // Add entities to layers
            AddEntitiesToLayers(_CADMV.Entities);
        }

        public void Clear()
        {
            ActiveItems.Clear();
        }

        /// <summary>
        /// The CAD control's first layer is always kept, and with fewer than two layers nothing is
        /// removed. Names are collected first because TryRemoveLayer removes entries from
        /// _NameToLayerVM, which cannot change while it is being enumerated.
        /// </summary>
        public void ClearEmptyLayers()
        {
            ActiveItems.Clear();
            if (_CADMV.Layers.Count < 2)
                return;

            List<string> remove_layers = new List<string>();
            foreach(var layer in _NameToLayerVM.Values)
            {
                if(layer.Layer != _CADMV.Layers.First() &&
                   !layer.Items.Any())
                {
                    remove_layers.Add(layer.Layer.Name);
                }
            }

            foreach(var name in remove_layers)
            {
                TryRemoveLayer(name);
            }
        }

        public void TryAddLayer(string layername, System.Windows.Media.Color color)
        {
            // The WPF colour is passed through ConvertColour before it reaches the Layer
            // constructor.
            Layer layer = new Layer(layername, color.ConvertColour());
            _CADMV.Layers.TryAdd(layer);
            // If a view model with this name already exists, AddLayers skips it and the existing
            // view model stays in place.
            AddLayers(new List<Layer>() { layer });
        }

        public void TryAddLayer(string layername, System.Windows.Media.Color color, float line_weight)
        {
            Layer layer = new Layer(layername, color.ConvertColour());
            layer.LineWeight = line_weight;
            _CADMV.Layers.TryAdd(layer);
            AddLayers(new List<Layer>() { layer });
        }

        /// <summary>
        /// Does nothing unless the CAD control holds the name; the view model is then removed as
        /// well.
        /// </summary>
        public void TryRemoveLayer(string layername)
        {
            if (_CADMV.Layers.Contains(layername))
            {
                _CADMV.Layers.Remove(layername);
                RemoveLayers(new List<string>() { layername });
            }
        }

        public void AddLayers(Dictionary<string, System.Windows.Media.Color> lyrNameColour)
        {
            // Iterates over a copy of the pairs.
            foreach (var NameColour in lyrNameColour.ToList())
            {
                TryAddLayer(NameColour.Key, NameColour.Value);
            }
        }

        /// <summary>
        /// Unknown names are ignored, and no event is raised for them.
        /// </summary>
        public void SetActiveLayer(string layername)
        {
            if (!_NameToLayerVM.ContainsKey(layername))
                return;

            _CADMV.ActiveLayer = _NameToLayerVM[layername].Layer;
            ActiveLayerChanged?.Invoke(this, _CADMV.ActiveLayer.Name);
            RaisePropertyChanged("SetActiveLayer");
        }

        public bool HasLayer(string name)
        {
            return _NameToLayerVM.ContainsKey(name);
        }

        /// <summary>
        /// Returns false for a name with no view model as well as for a layer that has items.
        /// </summary>
        public bool IsLayerEmpty(string name)
        {
            return HasLayer(name) && !_NameToLayerVM[name].Items.Any();
        }

        /// <summary>
        /// Always returns a new list, which is empty when the name is unknown.
        /// </summary>
        public IList<Entity> GetEntitiesInLayer(string name)
        {
            var entities = new List<Entity>();
            if (_NameToLayerVM.ContainsKey(name))
            {
                var layerVM = _NameToLayerVM[name];
                entities.AddRange(layerVM.GetEntities());
            }

            return entities;
        }
        #endregion

        #region Event Handlers

        public RelayCommand SelectionChangedCommand
        {
            get
            {
                if (_SelectionChangedCmd is null)
                {
                    _SelectionChangedCmd = new RelayCommand(
                        p => { OnSelectionChanged(p); },
                        p => { return CanSelectionChanged(p); }
                        );
                }
                return _SelectionChangedCmd;
            }
        }

        /// <summary>
        /// Runs only for tree-list selection events, and only once Initialize has stored the CAD
        /// control.
        /// </summary>
        private bool CanSelectionChanged(object parameter)
        {
            if (!(parameter is TreeListSelectionChangedEventArgs))
                return false;

            return (_CADMV != null);
        }

        /// <summary>
        /// The code treats ActiveItems at entry as the tree's selection after the change, then
        /// reconciles it with the snapshots from the previous run. For example, with layer A
        /// (entities e1, e2) toggled earlier, a Ctrl-click that deselects e1 also drops A, leaving
        /// e2 selected.
        /// </summary>
        private void OnSelectionChanged(object parameter)
        {
            if (_IsCADChangingActiveItems)
                return;

            TreeListView sender = (parameter as TreeListSelectionChangedEventArgs)?.Source as TreeListView;
            if (sender is null)
                return;
            
            // Counts as a toggle click only when Ctrl alone or Shift alone is held; Ctrl and Shift
            // together compare unequal to both.
            bool isCtrlDown = Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift;
            var prevLayerItems = ActiveItems.Where(a => a is LayerViewModel).ToHashSet();
            var prevEntityItems = ActiveItems.Where(a => a is LayerEntityViewModel).ToHashSet();

            if (!isCtrlDown)
            {
                // On a plain click, every layer selected in the previous run is removed, so only
                // new selections keep a layer selected.
                ActiveItems.RemoveRange(_PrevToggleItems);
            }
            else
            {
                // Layers that were toggled before and are no longer selected are removed together
                // with all their entity items.
                var remove = _PrevToggleItems.Except(prevLayerItems).ToList();
                foreach (var item in remove)
                {
                    ActiveItems.RemoveRange(item.Items);
                }
                ActiveItems.RemoveRange(remove);

                var revert = new HashSet<ILayerItem>();
                // Each entity that was selected before and is now deselected drops its parent
                // layer, if that layer had been toggled.
                foreach (var item in _PrevEntityItems.Except(prevEntityItems).Cast<LayerEntityViewModel>().ToList())
                {
                    string name = item.LayerName;
                    if (_NameToLayerVM.ContainsKey(name) && _PrevToggleItems.Contains(_NameToLayerVM[name]))
                    {
                        revert.Add(_NameToLayerVM[name]);
                    }
                }
                ActiveItems.RemoveRange(revert);
            }

            // The viewport selection is cleared here and rebuilt below by setting Selected on
            // every remaining active item.
            _CADMV.Entities.ClearSelection();

            var layers = ActiveItems.Where(a => a is LayerViewModel).ToList();
            if (layers.Any())
            {
                // First, expand all
                foreach (var layer in layers)
                {
                    ExpandNode(sender, layer);
                }

                // Last, check current layer for kids and add them
                foreach (var layer in layers)
                {
                    // Adds each selected layer's entity items, so selecting a layer selects all
                    // the entities on it.
                    ActiveItems.AddRange(layer.Items);
                }
            }

            // Switch entities to selected
            foreach (var item in ActiveItems)
            {
                item.Selected = true;
            }

            if (!ActiveItems.Any())
            {
                // With nothing selected, the CAD control's first layer becomes active.
                _CADMV.ActiveLayer = _CADMV.Layers[0];
            }
            else
            {
                if (ActiveItems.Last() is LayerViewModel layer)
                {
                    _CADMV.ActiveLayer = layer.Layer;
                }
                else if(ActiveItems.Last() is LayerEntityViewModel entity && _NameToLayerVM.ContainsKey(entity.LayerName))
                {
                    _CADMV.ActiveLayer = _NameToLayerVM[entity.LayerName].Layer;
                }
            }

            _CADMV.Invalidate();

            // Snapshots for the next tree selection; CADMVSelectionChanged clears them.
            _PrevToggleItems = ActiveItems.Where(a => a is LayerViewModel).ToHashSet();
            _PrevEntityItems = ActiveItems.Where(a => a is LayerEntityViewModel).ToHashSet();
            ActiveLayerChanged?.Invoke(this, _CADMV.ActiveLayer.Name);
            ActiveItemsChanged?.Invoke(this, ActiveItems.ToList());
            RaisePropertyChanged("SelectionChanged");
        }

        public RelayCommand SizeChangedCommand
        {
            get
            {
                if (_SizeChangedCmd is null)
                {
                    _SizeChangedCmd = new RelayCommand(
                        p => { OnSizeChanged(p); },
                        p => { return CanSizeChanged(p); }
                        );
                }
                return _SizeChangedCmd;
            }
        }

        private bool CanSizeChanged(object parameter)
        {
            return parameter is TreeListControl;
        }

        /// <summary>
        /// Acts only after a viewport selection set _UpdateTreeView. It refreshes the tree, expands
        /// the parent node of the first active item and scrolls that item into view. Exceptions are
        /// swallowed before the flag is reset, so the flag stays set and the next size change tries
        /// again.
        /// </summary>
        private void OnSizeChanged(object parameter)
        {
            try
            {
                if (!_UpdateTreeView)
                    return;

                var sender = parameter as TreeListControl;
                sender?.RefreshData();

                if (ActiveItems.Any())
                {
                    ExpandParentNode(sender?.View, ActiveItems.First());
                }

                if (ActiveItems.Any())
                {
                    sender?.View.ScrollIntoView(ActiveItems.First());
                }

                _UpdateTreeView = false;
                RaisePropertyChanged("SizeChangedCommand");
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Items with no node in the tree are ignored.
        /// </summary>
        private void ExpandNode(TreeListView treeView, object item)
        {
            var node = treeView.GetNodeByContent(item);
            if (node is null)
                return;

            treeView.ChangeNodeExpanded(node.RowHandle, true);
        }

        /// <summary>
        /// Top-level items, which have no parent node, are ignored.
        /// </summary>
        private void ExpandParentNode(TreeListView treeView, object item)
        {
            var node = treeView.GetNodeByContent(item);
            if (node is null)
                return;

            var pnode = node.ParentNode;
            if (pnode is null)
                return;

            treeView.ChangeNodeExpanded(pnode.RowHandle, true);
        }

        /// <summary>
        /// A name already in _NameToLayerVM is skipped. Because the dictionary is updated inside
        /// the loop, a second layer with the same name in one call is skipped as well. All new view
        /// models are added to Layers in one range.
        /// </summary>
        private void AddLayers(IEnumerable<Layer> layers)
        {
            var layersVM = new List<LayerViewModel>(layers.Count());
            foreach (var layer in layers)
            {
                if (!_NameToLayerVM.ContainsKey(layer.Name))
                {
                    var layerVM = new LayerViewModel(layer, _CADMV);
                    _NameToLayerVM[layer.Name] = layerVM;
                    layersVM.Add(layerVM);
                }
            }

            Layers.AddRange(layersVM);
        }

        /// <summary>
        /// Unknown names are skipped; the found view models leave Layers in one range.
        /// </summary>
        private void RemoveLayers(IEnumerable<string> layers)
        {
            var layersVM = new List<LayerViewModel>(layers.Count());
            foreach (var name in layers)
            {
                if (_NameToLayerVM.ContainsKey(name))
                {
                    layersVM.Add(_NameToLayerVM[name]);
                    _NameToLayerVM.Remove(name);
                }
            }

            Layers.RemoveRange(layersVM);
        }

        /// <summary>
        /// Every layer name on the entities must already have a view model, because the dictionary
        /// indexer is used without a check and throws KeyNotFoundException otherwise.
        /// </summary>
        private void AddEntitiesToLayers(IEnumerable<Entity> entities)
        {
            var nameToLayerEntities = ToLayerEntityDictionary(entities);

            // Add entities to layers
            foreach (string name in nameToLayerEntities.Keys)
            {
                _NameToLayerVM[name].AddEntities(nameToLayerEntities[name]);
            }
        }

        /// <summary>
        /// Groups whose layer name has no view model are skipped.
        /// </summary>
        private void RemoveEntitiesInLayers(IEnumerable<Entity> entities)
        {
            var nameToLayerEntities = ToLayerEntityDictionary(entities);

            // Remove entities from layers
            foreach (string name in nameToLayerEntities.Keys)
            {
                if (_NameToLayerVM.ContainsKey(name))
                {
                    _NameToLayerVM[name].RemoveEntities(nameToLayerEntities[name]);
                }
            }
        }

        /// <summary>
        /// Groups entities by LayerName; for example, e1 on A, e2 on B and e3 on A give {A: [e1,
        /// e3], B: [e2]}. Each new list is presized to the total entity count.
        /// </summary>
        private Dictionary<string, IList<Entity>> ToLayerEntityDictionary(IEnumerable<Entity> entities)
        {
            var nameToLayerEntities = new Dictionary<string, IList<Entity>>(_CADMV.Layers.Count());
            foreach(var entity in entities)
            {
                var name = entity.LayerName;
                if (nameToLayerEntities.ContainsKey(name))
                {
                    nameToLayerEntities[name].Add(entity);
                }
                else
                {
                    nameToLayerEntities[name] = new List<Entity>(entities.Count()) { entity };
                }
            }

            return nameToLayerEntities;
        }

        /// <summary>
        /// Each added or removed item may be a single Entity or a collection of entities. For any
        /// other item type, and for an empty added collection, the method returns, so the items
        /// that follow in the same event are not handled.
        /// </summary>
        private void EntitiesVMCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e?.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var newItem in e.NewItems)
                        {
                            IList<Entity> entities = null;
                            if (newItem is Entity)
                            {
                                entities = new List<Entity>() { newItem as Entity };
                            }
                            else if (newItem is IEnumerable<Entity>)
                            {
                                entities = (newItem as IEnumerable<Entity>)?.ToList();
                            }
                            else
                                return;

                            if (!entities.Any())
                                return;

                            List<Layer> newLayers = new List<Layer>();
                            foreach (var entity in entities)
                            {
                                // A name repeated across the batch yields several new Layer
                                // objects, but AddLayers keeps only the first, so each name gets
                                // one view model.
                                if (!_NameToLayerVM.ContainsKey(entity.LayerName))
                                {
                                    // A layer name with no view model gets one built on a new
                                    // black Layer, so that AddEntitiesToLayers below finds every
                                    // name.
                                    var layer = new Layer(entity.LayerName, System.Drawing.Color.Black);
                                    newLayers.Add(layer);
                                }
                            }
                            AddLayers(newLayers);

                            AddEntitiesToLayers(entities);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (object rItem in e.OldItems)
                        {
                            IEnumerable<Entity> entities = null;
                            if (rItem is Entity)
                            {
                                entities = new List<Entity>() { rItem as Entity };
                            }
                            else if (rItem is IEnumerable<Entity>)
                            {
                                entities = rItem as IEnumerable<Entity>;
                            }
                            else
                                return;

                            RemoveEntitiesInLayers(entities);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Every old and new item must be an Entity, since Cast throws
                        // InvalidCastException otherwise; null entries are filtered out.
                        if (e.OldItems != null && e.OldItems.Count > 0)
                        {
                            var oldEntities = e.OldItems.Cast<Entity>().Where(g => g != null);
                            RemoveEntitiesInLayers(oldEntities);
                        }
                        if (e.NewItems != null && e.NewItems.Count > 0)
                        {
                            var newEntities = e.NewItems.Cast<Entity>().Where(g => g != null);
                            AddEntitiesToLayers(newEntities);
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // A reset rebuilds everything from the CAD control's current layers and
                        // entities.
                        InitializeAfterBulkLoading();
                        break;
                    }
            }
        }

        /// <summary>
        /// Applies a viewport selection change to ActiveItems while _IsCADChangingActiveItems
        /// blocks the tree handler. The snapshots are cleared, so the next Ctrl-click in the tree
        /// does not compare against them.
        /// </summary>
        private void CADMVSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            _IsCADChangingActiveItems = true;
            _PrevToggleItems.Clear();
            _PrevEntityItems.Clear();

            // Deselect previous layers
            if(ActiveItems.Any(a => a is LayerViewModel))
            {
                var prevSelectedLayers = ActiveItems.Where(a => a is LayerViewModel).ToList();
                foreach (var layer in prevSelectedLayers)
                {
                    ActiveItems.AddRange(layer.Items);
                }
                ActiveItems.RemoveRange(prevSelectedLayers);
            }

            // Remove items
            var removed = GetItemsFromSelectedItems(args.RemovedItems);
            ActiveItems.RemoveRange(removed);

            // Add new items
            var additem = GetItemsFromSelectedItems(args.AddedItems);
            ActiveItems.AddRange(additem);

            _IsCADChangingActiveItems = false;
            // Asks the next SizeChangedCommand to refresh and scroll the tree, but only when the
            // selection actually changed.
            _UpdateTreeView = args.AddedItems.Any() || args.RemovedItems.Any();
            RaisePropertyChanged("CADMVSelectionChanged");
        }

        /// <summary>
        /// Maps viewport selections to tree items. Non-entity items, entities whose layer has no
        /// view model, and entities for which GetLayerItem gives null are dropped.
        /// </summary>
        private IList<ILayerItem> GetItemsFromSelectedItems(IList<SelectedItem> selected)
        {
            var result = new List<ILayerItem>(selected.Count);
            foreach (var item in selected)
            {
                if (item.Item is Entity)
                {
                    var entity = item.Item as Entity;
                    if (_NameToLayerVM.ContainsKey(entity.LayerName))
                    {
                        _NameToLayerVM[entity.LayerName].GetLayerItem(entity, out ILayerItem layeritem);
                        if (!(layeritem is null))
                        {
                            result.Add(layeritem);
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region Private(Flags and data)

        /// <summary>
        /// Index from layer name to view model. AddLayers and RemoveLayers update it together with
        /// Layers, so both hold the same view models.
        /// </summary>
        private Dictionary<string, LayerViewModel> _NameToLayerVM
        {
            get;
            set;
        }

        #endregion
    }
}
