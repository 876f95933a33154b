/*
 * Drives a 3D CAD view that does no editing of its own. Callers push whole designs, selections,
 * and entity, label and preview changes, and the view model mirrors them into the viewport's
 * entities, layers, labels and blocks, then redraws. Initialize must run first, because it stores
 * the CAD control that every update method uses. Two maps are kept in step with the viewport:
 * _eIDToEntity groups entities by their string EntityData id so selection can be set by id, and
 * _bIDToBlockRef keeps preview blocks by id so RestorePreview can put them back and RemovePreview
 * can find them.
 */
using CADModelSpace;
using CADModelSpace3D;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using TDModelSpace2D;

namespace TDModelSpace3D
{
    public class TD3DViewModel : CAD3DViewModel
    {
        public TD3DViewModel() : base()
        {
            Caption = "Tunnel Designer VM";
            LayersVM.Caption = "Visibility";
        }

        public override void Initialize(CAD3DControl cadMV)
        {
            base.Initialize(cadMV);

            // Stored for every later update; the methods below dereference it without a check.
            _CAD3DMV = cadMV;

            // This VM does not process user events for controlling entities on View.
            StatusVM.IsEditEnabled = false;

            // For the sake of simplicity, this VM does not allow to open/import external files.
            FileIOVM.IsImportEnabled = false;

            // Make LinePattern to display preview (i.e., highlight) objects.
            var dashDot = new LinePattern("DashDot", new float[] { 1f, -0.5f, 0.2f, -0.5f });
            _CAD3DMV.LineTypes.TryAdd(dashDot);


            // Customize DisplayVM =========================================================
            // (1) Turn off all origin symbols.
            DisplayVM.OriginSymbolVisible = false;

            // (2) Move tool bar to bottom right corner.
            DisplayVM.ToolBarPositionType = devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight;

            // (3) Turn off ContextMenu
            ContextMenu.Clear();
        }

        /// <summary>
        /// Adds the initial entities without registering layers or filling the id map. Entities
        /// added here therefore cannot be selected by id through OnSelectedSequenceChanged.
        /// </summary>
        public override void InitializeModelData(IList<Entity> e, Stack<UndoRedoCommandItem> u, Stack<UndoRedoCommandItem> r)
        {
            EntitiesVM.AddRange(e);
            _CAD3DMV.Invalidate();
        }

        public void SetHelpURL(string url)
        {
            HelpVM.Help_Page_Link = url;
        }
        public void ZoomFit()
        {
            _CAD3DMV.ZoomFit();
        }
        public void OnTunnelDesignChanged(IList<Entity> entities,
                                          IList<devDept.Eyeshot.Labels.Label> labels,
                                          VMType selectedVMType,
                                          IList<string> selectedEntities)
        {
            // Order matters. ClearView empties the view but then restores the saved previews, so
            // ClearPreviews runs after it to drop those as well. Selection is applied last because
            // it looks entities up in the id map that AddEntities has just rebuilt.
            ClearView();
            ClearPreviews();
            LayersVM.ClearEmptyLayers();
            AddEntities(entities);

            AddLabels(labels);

            OnSelectedSequenceChanged(selectedVMType, selectedEntities);
        }

        public void OnSelectedSequenceChanged(VMType selectedVMType, IList<string> selectedEntities)
        {
            // Replaces the selection rather than extending it. For example, ids ["A","X"], where
            // "A" maps to two entities and "X" is unknown, select both A entities and skip X. The
            // VM type is kept for ReplaceLayers.
            _CAD3DMV.ClearSelection();
            _SelectedVM = selectedVMType;
            foreach (var id in selectedEntities)
            {
                if (_eIDToEntity.ContainsKey(id))
                    foreach (var e in _eIDToEntity[id])
                    {
                        e.Selected = true;
                    }
            }
            _CAD3DMV.Invalidate();
        }


        public void OnEntitiesChange(EntityActionArgs args)
        {
            // Every case except TEMP clears the temporary entities first. CLEAR leaves the switch
            // and falls through to ClearView, which clears them too, while unknown actions do
            // nothing.
            switch (args.Action)
            {
                case EntityAction.ADD:
                    ClearTempEntities();
                    AddEntities(args.AddedEntities);
                    return;
                case EntityAction.REMOVE:
                    ClearTempEntities();
                    RemoveEntities(args.RemovedEntities);
                    return;
                case EntityAction.REPLACE:
                    ClearTempEntities();
                    RemoveEntities(args.RemovedEntities);
                    AddEntities(args.AddedEntities);
                    return;
                case EntityAction.REPLACE_LAYERS://Layers
                    ClearTempEntities();
                    ReplaceLayers(args);
                    return;
                case EntityAction.REMOVE_LAYERS:
                    ClearTempEntities();
                    RemoveLayers(args);
                    return;
                case EntityAction.TEMP:
                    AddTempEntities(args.AddedEntities);
                    return;
                case EntityAction.CLEAR_TEMP:
                    ClearTempEntities();
                    return;
                case EntityAction.CLEAR:
                    break;
                default:
                    return;
            }
            ClearView();
        }


        public void OnLabelsChange(LabelActionArgs args)
        {
            // REPLACE clears every viewport label, not just the ones being replaced. CLEAR does
            // not call Invalidate, so the emptied label set appears on the next redraw.
            switch (args.Action)
            {
                case LabelAction.ADD:
                    AddLabels(args.Labels);
                    break;
                case LabelAction.CLEAR:
                    _CAD3DMV.Labels.Clear();
                    break;
                case LabelAction.REMOVE:
                    RemoveLabels(args.Labels);
                    break;
                case LabelAction.REPLACE:
                    _CAD3DMV.Labels.Clear();
                    AddLabels(args.Labels);
                    break;
                default:
                    break;
            }
        }
        public void OnPreviewChange(PreviewActionArgs args)
        {
            switch (args.Action)
            {
                case PreviewAction.ADD:
                    AddPreview(args);
                    break;
                case PreviewAction.REMOVE:
                    RemovePreview(args);
                    break;
                case PreviewAction.CLEAR:
                    ClearPreviews();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Collects each distinct layer name used by the entities and maps all of them to black.
        /// Duplicates collapse: entities on layers A, A and B give {A: Black, B: Black}. An empty
        /// list gives an empty dictionary.
        /// </summary>
        private Dictionary<string, System.Windows.Media.Color> GetLayerColorDictionary(IList<Entity> es)
        {
            Dictionary<string, System.Windows.Media.Color> layerColorDict =
                new Dictionary<string, System.Windows.Media.Color>();
            foreach (Entity e in es)
            {
                layerColorDict[e.LayerName] = System.Windows.Media.Colors.Black;
            }
            return layerColorDict;
        }
        private void AddLabels(IList<devDept.Eyeshot.Labels.Label> es)
        {
            _CAD3DMV.Labels.AddRange(es);

            _CAD3DMV.Invalidate();
        }

        private void RemoveLabels(IList<devDept.Eyeshot.Labels.Label> ls)
        {
            foreach (var l in ls)
                _CAD3DMV.Labels.Remove(l);

            _CAD3DMV.Invalidate();
        }

        /// <summary>
        /// Layers are registered before the entities that use them are added. Entities are then
        /// indexed by string EntityData. Entities whose EntityData is not a string stay out of the
        /// map and cannot be selected by id, while several entities may share one id.
        /// </summary>
        private void AddEntities(IList<Entity> es)
        {
            var layers = GetLayerColorDictionary(es);

            LayersVM.AddLayers(layers);
            EntitiesVM.AddRange(es);
            _CAD3DMV.Invalidate();

            foreach (Entity e in es)
            {
                if (e.EntityData is string id)
                {
                    if (!_eIDToEntity.ContainsKey(id))
                        _eIDToEntity[id] = new HashSet<Entity>();

                    _eIDToEntity[id].Add(e);
                }
            }
        }

        private void RemoveEntities(IList<Entity> es)
        {
            EntitiesVM.RemoveRange(es, false);
            _CAD3DMV.Invalidate();

            foreach (Entity e in es)
            {
                // Drops the whole id entry, including any entities that share that id but were not
                // in this list.
                if (e.EntityData is string id)
                {
                    if (_eIDToEntity.ContainsKey(id))
                        _eIDToEntity.Remove(id);
                }
            }
        }
        /// <summary>
        /// Maps each id to its entities. AddEntities fills it, RemoveEntities drops ids, ClearView
        /// empties it, and OnSelectedSequenceChanged reads it.
        /// </summary>
        Dictionary<string, HashSet<Entity>> _eIDToEntity = new Dictionary<string, HashSet<Entity>>();

        /// <summary>
        /// Holds preview blocks and references by preview id. Unlike _eIDToEntity it survives
        /// ClearView; only ClearPreviews empties it, and RemovePreview drops single ids.
        /// </summary>
        private Dictionary<string, (devDept.Eyeshot.Block, devDept.Eyeshot.Entities.BlockReference)> _bIDToBlockRef =
            new Dictionary<string, (devDept.Eyeshot.Block, devDept.Eyeshot.Entities.BlockReference)>();

        private void AddPreview(PreviewActionArgs args)
        {
            try
            {
                // All previews go on one layer, so ClearPreviews can drop them by removing that
                // layer. An id that is already stored is overwritten in the map, which keeps only
                // the newest pair.
                var lname = LayerType.TUNNEL_PREVIEW.GetDescription();
                var color = System.Windows.Media.Color.FromArgb(150, 206, 177, 128);
                LayersVM.TryAddLayer(lname, color);

                foreach (var t in args.BBR)
                {
                    _CAD3DMV.Blocks.AddOrReplace(t.b);
                    t.bref.LayerName = lname;
                    EntitiesVM.Add(t.bref);
                    _bIDToBlockRef[t.id] = (t.b, t.bref);
                }
                _CAD3DMV.Invalidate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-adds every stored preview after ClearView has emptied the entities and layers,
        /// recreating the preview layer first with a colour that differs from AddPreview's.
        /// </summary>
        private void RestorePreview()
        {
            try
            {
                var lname = LayerType.TUNNEL_PREVIEW.GetDescription();
                var color = System.Windows.Media.Color.FromArgb(100, 135, 206, 250);
                LayersVM.TryAddLayer(lname, color);

                foreach (var t in _bIDToBlockRef.Values)
                {
                    _CAD3DMV.Blocks.AddOrReplace(t.Item1);
                    t.Item2.LayerName = lname;
                    EntitiesVM.Add(t.Item2);
                }

                _CAD3DMV.Invalidate();
            }
            catch (Exception)
            {
            }
        }

        private void RemovePreview(PreviewActionArgs args)
        {
            try
            {
                foreach (var t in args.BBR)
                {
                    // Ids never added, or already removed, are skipped. The stored block and
                    // reference are the ones removed, not those in the args, so the args only need
                    // the matching id.
                    if (_bIDToBlockRef.ContainsKey(t.id))
                    {
                        (var b, var bref) = _bIDToBlockRef[t.id];
                        _CAD3DMV.Blocks.TryRemove(b);
                        EntitiesVM.Remove(bref);
                        _bIDToBlockRef.Remove(t.id);
                    }
                }
                _CAD3DMV.Invalidate();
            }
            catch (Exception)
            {
            }
            _CAD3DMV.Invalidate();
        }

        private void ClearPreviews()
        {
            // Removes the preview layer and forgets all stored previews, so a later ClearView has
            // nothing to restore.
            var lname = LayerType.TUNNEL_PREVIEW.GetDescription();
            LayersVM.TryRemoveLayer(lname);
            _bIDToBlockRef.Clear();
            _CAD3DMV.Invalidate();
        }
        /// <summary>
        /// Last VM type given to OnSelectedSequenceChanged; ReplaceLayers checks it for DYNAMIC.
        /// </summary>
        private VMType _SelectedVM = VMType.AUX;
        private void ClearView()
        {
            EntitiesVM.Clear();
            LayersVM.Clear();
            ClearTempEntities();
            _CAD3DMV.Labels.Clear();
            _CAD3DMV.Invalidate();
            _eIDToEntity.Clear();
            // Runs last so the restored previews are not wiped by the clears above.
            RestorePreview();
        }

        private void ReplaceLayers(EntityActionArgs args)
        {
            if (args.AddedEntities == null) return;
            // Captured before the new entities are added, so ZoomFit below runs only when the
            // viewport held no entities beforehand, as on a first load.
            var isEmpty = !_CAD3DMV.Entities.Any();
            //! Clear Selected VBs for other VMs when A) Profile or B) Path entities are changed in PointsVM
            foreach (var layer in GetLayerColorDictionary(args.AddedEntities))
            {
                // Removes every layer named by the incoming entities, so AddEntities creates each
                // of those layers again.
                LayersVM.TryRemoveLayer(layer.Key);
            }

            // When the dynamic VM is selected, its layer is removed too, even if no incoming
            // entity uses it.
            if (_SelectedVM == VMType.DYNAMIC)
            {
                LayersVM.TryRemoveLayer(LayerType.DYNAMIC.GetDescription());
            }

            AddEntities(args.AddedEntities);
            if (isEmpty)
            {
                _CAD3DMV.ZoomFit();
            }
        }
        private void RemoveLayers(EntityActionArgs args)
        {
            // A null or empty name list does nothing. After that, only names found among the
            // viewport's current layers are passed to TryRemoveLayer, and any other name is
            // ignored.
            if (args.LayerNames == null || !args.LayerNames.Any()) return;

            // keep a hash so that removal is faster
            var layerNameHash = new HashSet<string>(_CAD3DMV.Layers.Count);
            foreach (var layer in _CAD3DMV.Layers)
            {
                layerNameHash.Add(layer.Name);
            }

            foreach (var layer in args.LayerNames)
            {
                if (layerNameHash.Contains(layer))
                {
                    LayersVM.TryRemoveLayer(layer);
                }
            }
        }

    }
}
