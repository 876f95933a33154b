/*
 * Keeps a 3D model-space control in step with the selected tunnel design. It turns the tunnel's
 * material solids, path, profile curves, regions and boundary-condition sequences into Eyeshot
 * entities and labels, and pushes them to the control as clear, replace, add, remove-layer and
 * temp actions. Initialize or ChangeTunnelDesign subscribe to the tunnel's change event and do a
 * full rebuild. After that, the per-view-model property handlers match substrings of the property
 * name to decide whether to rebuild, clear, swap in error geometry or ignore the change. While
 * material and boundary-condition entities are built, a map from view-model IDs to entity IDs is
 * filled, which later turns a selected sequence into the IDs to highlight.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

using LORRAVIA;
using TunnelDesigner.Model;
using LayerType = TDModelSpace2D.LayerType;

namespace TunnelDesigner
{
    /// <summary>
    /// Takes _TD, _SelectedSQ and LabelFont from ViewViewModel; the protected overrides below are
    /// the per-source property handlers it routes changes to.
    /// </summary>
    internal class View3DViewModel : ViewViewModel
    {
        /// <summary>
        /// Maps a material, sequence or boundary-condition view-model ID to the IDs written into
        /// its entities. GetMaterialEntities and BCSToEntities overwrite entries on each build,
        /// ChangeTunnelDesign empties it before switching tunnels, and ToSelected reads it, so a
        /// lookup only finds entries once a build has run.
        /// </summary>
        Dictionary<string, List<string>> _VMToEID = new Dictionary<string, List<string>>();

        /// <summary>
        /// The 3D control that receives every entity, label, preview and selection update; the
        /// listener methods tolerate it being null.
        /// </summary>
        private TDModelSpace3D.TD3DModelSpaceControl _MS { get; set; }

        public View3DViewModel(TDModelSpace3D.TD3DModelSpaceControl m)
        {
            _MS = m;
        }

        /// <summary>
        /// First-time setup for a tunnel: subscribe to the tunnel and the control, build entities,
        /// selection and labels, send them, then fit the camera. ToSelected runs after ToEntities
        /// because the build refills _VMToEID; when the design has errors, the normal entities and
        /// labels are swapped for the error ones before anything is sent.
        /// </summary>
        public void Initialize(TunnelViewModel td)
        {
            _TD = td;

            AttachTDListeners(_TD);
            AttachMSListeners();

            (List<Entity> es, List<string> ids) = ToEntities(_TD);

            IList<string> ss = ToSelected(_SelectedSQ);

            TDModelSpace2D.VMType vmtp = ToVMType(_TD);

            List<Label> ls = ToLabels(_TD);

            if (_TD.HasError())
            {
                (es, ls) = ToErrorEntitiesAndLabels(_TD);               
            }

            // Entities go in with an empty label list; labels are then cleared and added as
            // separate actions, so labels left from an earlier design are gone before the new set
            // appears.
            _MS.OnTunnelDesignChanged(es, new List<Label>(), vmtp, ss);

            _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
            _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));

            _MS.ZoomFit();
        }

        /// <summary>
        /// Removes both subscriptions so neither the tunnel nor the control keeps calling into this
        /// view model.
        /// </summary>
        public void DetachListeners()
        {
            DetachTDListeners(_TD);
            DetachMSListeners();
        }

        /// <summary>
        /// Switches to the tunnel carried by the event; a null new tunnel leaves everything as it
        /// is. The handler is removed from the current tunnel and from the old one, so the new
        /// tunnel ends up with exactly one subscription from here. The map is then emptied and the
        /// same build as Initialize runs, except that the view-model type comes from the selected
        /// sequence and the camera is not refitted.
        /// </summary>
        protected override void ChangeTunnelDesign(SelectedTunnelChangedEventArgs e)
        {
            TunnelViewModel t = e.TunnelNew;
            TunnelViewModel told = e.TunnelOld;

            if (t == null)
            {
                return;                
            }
            
            // When _TD is the old tunnel, the next check detaches it instead; removing a handler
            // that is not attached leaves a C# event unchanged.
            if (_TD != null && _TD != told)
            {
                DetachTDListeners(_TD);
            }

            if (told != null)
            {
                DetachTDListeners(told);
            }

            _TD = t;
            _SelectedSQ = e.SequenceNew;

            // Emptied so IDs belonging to the previous tunnel's materials and sequences can no
            // longer be matched by ToSelected.
            _VMToEID.Clear();

            AttachTDListeners(t);
                        
            (List<Entity> es, List<string> ids) = ToEntities(_TD);
            
            IList<string> ss = ToSelected(_SelectedSQ);
         
            TDModelSpace2D.VMType vmtp = ToVMType(_SelectedSQ);
            
            List<Label> ls = ToLabels(_TD);

            if (_TD.HasError())
            {
                (es, ls) = ToErrorEntitiesAndLabels(_TD);               
            }
                   
            _MS.OnTunnelDesignChanged(es, new List<Label>(), vmtp, ss);

            _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
            _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));

            // Previews are only redrawn when the event carries some; otherwise the previews
            // already in the control stay as they are.
            if (!e.Previews.Any())
            {
                return;
            }

            ShowPreviews(e.Previews);
        }

        /// <summary>
        /// Changes only the highlight: no geometry is rebuilt, so the IDs come from the map filled
        /// by the last build. A null new sequence keeps the previous selection.
        /// </summary>
        protected override void ChangeSelectedSequence(SelectedTunnelChangedEventArgs e)
        {
            
            if (e.SequenceNew == null)
            {
                return;
            }
            _SelectedSQ = e.SequenceNew;
            var ss = ToSelected(_SelectedSQ);

            var vmtp = ToVMType(_SelectedSQ);

            _MS.OnSelectedSequenceChanged(vmtp, ss);
        }

       

        /// <summary>
        /// Subscribes to the four change events the control raises; with no control nothing is
        /// attached.
        /// </summary>
        private void AttachMSListeners()
        {
            if (_MS == null)
            {
                return;
            }

            _MS.ProfileChanged += OnProfileMSChanged;
            _MS.PathChanged += OnPathMSChanged;
            _MS.MaterialChanged += OnMaterialMSChanged;
            _MS.BCSupportChanged += OnBCSupportMSChanged;
        }

        private void DetachMSListeners()
        {
            if (_MS == null)
            {
                return;
            }

            _MS.ProfileChanged -= OnProfileMSChanged;
            _MS.PathChanged -= OnPathMSChanged;
            _MS.MaterialChanged -= OnMaterialMSChanged;
            _MS.BCSupportChanged -= OnBCSupportMSChanged;
        }

        /// <summary>
        /// Routes the tunnel's PropertyChangedExtended to OnTunnelDesignPropertyChanged; a null
        /// tunnel is ignored.
        /// </summary>
        private void AttachTDListeners(TunnelViewModel t)
        {
            if (t == null)
            {
                return;
            }

            t.PropertyChangedExtended += OnTunnelDesignPropertyChanged;
        }

        private void DetachTDListeners(TunnelViewModel t)
        {
            if (t == null)
            {
                return;
            }

            t.PropertyChangedExtended -= OnTunnelDesignPropertyChanged;
        }

        /// <summary>
        /// Replaces the previews with one block per other tunnel. Existing previews are cleared
        /// first; null entries, the current tunnel and tunnels not marked as shown in 3D are
        /// skipped. All blocks go out in a single ADD action, and when none qualify only the clear
        /// is sent, so the view ends with no previews.
        /// </summary>
        private void ShowPreviews(IList<TunnelViewModel> tds)
        {
            ClearPreviews();

            var arg = new TDModelSpace3D.PreviewActionArgs(TDModelSpace3D.PreviewAction.ADD);

            foreach (TunnelViewModel t in tds)
            {
                if (t == null)
                {
                    continue;
                }

                if (t == _TD)
                {
                    continue;
                }

                if (t.IsShownIn3DView == false)
                {
                    continue;
                }

                // Every preview shares this layer, and ToBlockAndLabels sets colour by layer, so
                // all previews draw in the layer's colour.
                string lyrname = LayerType.TUNNEL_PREVIEW.GetDescription();

                var (blk, bbr, ids) = ToBlockAndLabels(t, lyrname);

                // Each entry carries the block, its reference and the tunnel ID, so the control
                // receives every preview together with the tunnel it belongs to.
                arg.BBR.Add((blk, bbr, t.ID));

            }

            if (!arg.BBR.Any())
            {
                return;
            }

            _MS.OnPreviewChange(arg);
        }

        /// <summary>
        /// Sends a CLEAR preview action; ShowPreviews starts with it, so previews never pile up
        /// across calls.
        /// </summary>
        private void ClearPreviews()
        {
            var arg = new TDModelSpace3D.PreviewActionArgs(TDModelSpace3D.PreviewAction.CLEAR);
            _MS.OnPreviewChange(arg);
        }       

        /// <summary>
        /// Reacts to design-level commands by case-sensitive substring matches on the property
        /// name. Paste and advanced-options commands trigger a full rebuild: entities and labels
        /// are cleared, rebuilt, swapped for error output when the design has errors, then sent as
        /// REPLACE and ADD. Any other name is ignored unless it contains ClearCmd.
        /// </summary>
        protected override void OnDesignPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            
            if (e.PropertyName.Contains("PasteCmd") ||
                e.PropertyName.Contains("AdvancedOptionsCmd")
                )
            {
                // Entities and labels are cleared before the rebuild so nothing from the previous
                // state remains next to the new set.
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));


                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));

                (List<Entity> es, List<string> ids) = ToEntities(_TD);
                var ls = ToLabels(_TD);

                if (_TD.HasError())
                {
                    (es, ls) = ToErrorEntitiesAndLabels(_TD);
                }

                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));

                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));

                return;
            }

            // A clear command empties only the entities; labels stay until a later rebuild resets
            // them.
            if (e.PropertyName.Contains("ClearCmd"))
            {
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));
               
                return;
            }
        }

        /// <summary>
        /// Handles profile changes. CLEAR and TEMP3D are compared for equality with their
        /// descriptions, and the rest by substring, checked in order so the first matching group
        /// wins. TEMP3D also needs the new value to be a list of entities; otherwise the name falls
        /// through to the later checks.
        /// </summary>
        protected override void OnProfileVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == ViewChange.CLEAR.GetDescription())
            {
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));

                return;
            }

            if (e.PropertyName == ViewChange.TEMP3D.GetDescription() && e.NewValue is IList<Entity> tmp_es)
            {
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.TEMP, tmp_es, new List<Entity>()));

                return;
            }
            

            // Changes to the profile definition, its curves, the outer flag or the custom
            // orientation rebuild the whole tunnel view.
            if (e.PropertyName.Contains("SetProfileDefinition") ||
                e.PropertyName.Contains("UpdateProfileDefinition") ||
                e.PropertyName.Contains("UpdateProfileCurves") ||
                e.PropertyName.Contains("UpdateInnerCurves") ||
                e.PropertyName.Contains("SetProfileAsOuter") ||
                e.PropertyName.Contains("UpdateCustomOrientation")
             )
            {                

                // Without errors, the error layer and the layers named by the build's ids are
                // removed before the REPLACE, and the labels are reset. With errors, the view is
                // cleared and only the error entities are added.
                if (!_TD.HasError())
                {
                    var (es, ids) = ToEntities(_TD);
                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, new List<string> { LayerType.ERROR.GetDescription() }));
                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, ids));

                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));

                    var ls = ToLabels(_TD);

                    _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
                    _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));
                }
                else
                {
                    var (es, ls) = ToErrorEntitiesAndLabels(_TD);
                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));
                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.ADD, es, new List<Entity>()));
                }

                return;
            }

            // A moved reference point is redrawn only for draw and data paths. GetPathEntities
            // returns nothing for a data path or for an outer curve without a bounding box, and in
            // that case the reference-point cube is sent instead. Labels are reset in both cases.
            if (e.PropertyName.Contains("ProfileRefPt"))
            {
                if (_TD.Path.PathType == TunnelPathType.PLANAR_DRAW || _TD.Path.PathType == TunnelPathType.DATA)
                {                   
                    var es = new List<Entity>();
                    es.AddRange(GetPathEntities(_TD));

                    if (!es.Any())
                    {
                        es.AddRange(GetPathPointEntity(_TD));
                    }

                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));

                    var ls = ToLabels(_TD);

                    _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
                    _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));
                }
                return;
            }           

            // Names containing these substrings leave the 3D view unchanged, as does any name not
            // matched above.
            if (e.PropertyName.Contains("2D") || e.PropertyName.Contains("DrawMode") || e.PropertyName.Contains("DrawPointMode") || e.PropertyName.Contains("OuterType"))            
            {
                return;
            }
        }
        
        private void OnProfileMSChanged(object sender, TDModelSpace2D.ProfileChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Handles path changes. Unlike the profile handler, CLEAR here rebuilds right after
        /// clearing, so the view shows the tunnel as it now stands rather than an empty scene;
        /// labels are left as they are on that branch.
        /// </summary>
        protected override void OnPathVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == ViewChange.CLEAR.GetDescription())
            {
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));

                (List<Entity> es, List<string> ids) = ToEntities(_TD);
               
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));
                
                return;
            }

            // DrawMode changes return at once, before the rebuild checks below are reached.
            if (e.PropertyName.Contains("DrawMode"))
            {
                
                return;
            }
            

            // Partial-path, start and end depth, and draw-plane orientation changes clear the view
            // and rebuild both entities and labels.
            if (e.PropertyName.Contains("IsPartialPath") ||
                e.PropertyName.Contains("TunnelStartDepth") ||
                e.PropertyName.Contains("TunnelEndDepth") ||
                e.PropertyName.Contains("DrawPlaneOrientationPropertyChanged"))
            {
                
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));

                (List<Entity> es, List<string> ids) = ToEntities(_TD);
                
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));

                var ls = ToLabels(_TD);

                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));

                return;
            }           
            
            // These names return without changing the view; OnTunnelGeometryVMPropertyChanged
            // rebuilds when the extruded or swept profile names arrive.
            if (e.PropertyName.Contains("PathType") ||
                e.PropertyName.Contains("ExtrudeLength") ||
                e.PropertyName.Contains("ExtrudeCmd") ||
                e.PropertyName.Contains("DataPathOptionCmd") ||
                e.PropertyName.Contains("DrawPathOptionCmd"))
                {                
                return;
            }
        }

        private void OnPathMSChanged(object sender, TDModelSpace2D.PathChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Handles solid-geometry changes. Error output here is chosen by the geometry's error
        /// hints alone, not by HasError. When geometry hints exist, ToErrorEntitiesAndLabels still
        /// checks profile hints first, so profile errors can decide what is shown.
        /// </summary>
        protected override void OnTunnelGeometryVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName.Contains("ExtrudedProfile") ||
                e.PropertyName.Contains("SweepProfileDataPath") ||
                e.PropertyName.Contains("SweepProfileDrawPath"))
            {                
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));

                (List<Entity> es, List<string> ids) = ToEntities(_TD);
                var ls = ToLabels(_TD);

                if (!_TD.Geometry.ErrorHints.IsEmpty())
                {
                    (es, ls) = ToErrorEntitiesAndLabels(_TD);
                }

                // The ids reported for the boundary-condition entities are passed as layer names
                // and removed before the REPLACE.
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, ids));
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));
                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));

                return;
            }

            // Only switches error display: with no geometry hints the error layer is dropped and
            // the rest of the view kept; otherwise the view is cleared and replaced with the error
            // entities and labels.
            if (e.PropertyName.Contains("UpdateCustomOrientation"))
            {                                    
                if (_TD.Geometry.ErrorHints.IsEmpty())
                {
                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, new List<string> { LayerType.ERROR.GetDescription() }));
                    return;
                }

                var (es, ls) = ToErrorEntitiesAndLabels(_TD);

                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.CLEAR));

                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.ADD, es, new List<Entity>()));

                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.CLEAR));
                _MS.OnLabelsChange(new TDModelSpace2D.LabelActionArgs(TDModelSpace2D.LabelAction.ADD, ls));
                
                return;
            }            
        }
        
        

        /// <summary>
        /// Material sequencing, paste and in-use changes rebuild the entities with REPLACE; labels
        /// and error output are left untouched on this branch.
        /// </summary>
        protected override void OnMaterialVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName.Contains("ApplyMaterialSequencingCmd") ||
                e.PropertyName.Contains("PasteCmd") ||
                e.PropertyName.Contains("IsUsed"))

            {
                (List<Entity> es, List<string> ids) = ToEntities(_TD);
                
                _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));                
                
                return;
            }
        }

        private void OnMaterialMSChanged(object sender, TDModelSpace2D.MaterialChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Handles boundary-condition changes. The changed view model is read from the event
        /// context under the key VM. Additions and edits rebuild only for a sequence whose
        /// application mode is not None, and removals delete layers without a rebuild.
        /// </summary>
        protected override void OnBCSupportVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {                        
            if (e.PropertyName.Contains("OnAddBCSupport") ||
                e.PropertyName.Contains("SupportUpdate") ||
                e.PropertyName.Contains("offset_start") ||
                e.PropertyName.Contains("offset_end") ||
                e.PropertyName.Contains("isAdvanced"))
            {
                var obj = e.PropertyChangeContext["VM"];
                var vm = obj as BCSSequenceViewModel;
                if (vm != null)
                {
                    // Old boundary-condition layers are removed before the REPLACE, so each
                    // sequence's previous drawing is dropped before the new set arrives.
                    if (vm.application_mode != TunnelBCApplication.None)
                    {
                        (List<Entity> es, List<string> ids) = ToEntities(_TD);
                        _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, ids));
                        _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REPLACE, es, new List<Entity>()));
                        return;
                    }

                   
                }                
                return;
            }

            // Removal works by layer name. A single sequence uses its Name, which BCSToEntities
            // also uses as its layer name. A collection passes the removed names as the event's
            // old value, and nothing is removed if that value is not a list of strings.
            if (e.PropertyName.Contains("RemoveSequence")
                || e.PropertyName.Contains("RemoveSelf"))
            {
                var obj = e.PropertyChangeContext["VM"];

                var vm1 = obj as BCSSequenceViewModel;
                if (vm1 != null)
                {
                    _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, new List<string> { vm1.Name }));
                    return;
                }
                var vm2 = obj as BCSCollectionViewModel;
                if (vm2 != null)
                {
                    if (e.OldValue is IList<string> ss)
                    {
                        _MS.OnEntitiesChange(new TDModelSpace2D.EntityActionArgs(TDModelSpace2D.EntityAction.REMOVE_LAYERS, ss));
                    }
                    
                }
                return;
            }
        }
        
        private void OnBCSupportMSChanged(object sender, TDModelSpace2D.SelectedItemsArgs e)
        {
        }

        /// <summary>
        /// Builds the main view's entities, chosen by path. A non-data path gives the material
        /// solids plus the path curve and its start cube. A data path with polygonal regions gives
        /// the profile curves, the reference cube and coloured regions. Anything else gives only
        /// the profile curves and cube. Boundary-condition entities are appended in every case, and
        /// only their IDs are returned; callers pass them on as layer names to remove.
        /// </summary>
        private (List<Entity>, List<string>) ToEntities(TunnelViewModel t)
        {
            var es = new List<Entity>();
            var ids = new List<string>(); /// <para> Keep track of the entities to select in the view controller </para>           
            

            // The null-conditional tests let a null tunnel or path fall through to the
            // profile-only branch.
            if (t?.Path != null && t?.Path?.PathType != TunnelPathType.DATA)
            {            
                es.AddRange(GetMaterialEntities(t));    /// <para>This dictionary just keeps track of the some entities to selected from the material viewmodel to the entity, so that can be selected later in this viewcontroller </para>
                es.AddRange(GetPathEntities(t));
            }
            else if (t?.Path != null && t.Profile.PolygonalRegions.Any())
            {
                
                es.AddRange(GetProfileEntities(t));

                es.AddRange(GetRegionEntities(t));                
            }
            else
            {               
                es.AddRange(GetProfileEntities(t));
                                   
            }

            GetBCSEntities(t, out IList<Entity> bs, out IList<string> bid);

            es.AddRange(bs);
            ids.AddRange(bid);


            return (es, ids);
        }

        /// <summary>
        /// Produces the entities shown in place of the normal view when hints exist. Profile hints
        /// come first: every profile entity, reference cube included, is cloned onto the error
        /// layer, and no labels are returned. Otherwise geometry hint entities are cloned and given
        /// the error style, and the hint labels are copied into a new list. With no hints at all,
        /// both lists are empty.
        /// </summary>
        private (List<Entity>, List<Label>) ToErrorEntitiesAndLabels(TunnelViewModel t)
        {
            
            if (t.Profile.ErrorHints.IsEmpty() == false)
            {
                var ps = GetProfileEntities(t);
                var es = new List<Entity>(ps.Count);
                foreach (var p in ps)
                {
                    // The error layer is set on a copy; the profile's own curves keep the layers
                    // GetProfileEntities just gave them.
                    var e = p.Clone() as Entity;                    
                    e.LayerName = LayerType.ERROR.GetDescription();
                    es.Add(e);
                }
                               
                var ls = new List<Label>();
                return (es, ls);
            }

            if (t.Geometry.ErrorHints.IsEmpty() == false)
            {               
                var es = new List<Entity>();
                var hm = _TD.Geometry.ErrorHints;

                foreach (var e1 in hm.Entities)
                {
                    var e2 = e1.Clone() as Entity;
                    SetErrorStyle(e2);
                    es.Add(e2);
                }

                var ls = hm.Labels.ToList();
                return (es, ls);
            }
            return (new List<Entity>(), new List<Label>());
        }

        /// <summary>
        /// Picks one coordinate label: the path start for a non-data path, otherwise the profile
        /// reference point. The two label builders read _TD rather than t; every caller here passes
        /// _TD.
        /// </summary>
        private List<Label> ToLabels(TunnelViewModel t)
        {
            var ls = new List<Label>();
            if (t?.Path != null && t?.Path?.PathType != TunnelPathType.DATA)
            {
                ls.AddRange(GetPathLabels());
            }
            else
            {
                ls.AddRange(GetPathPointLabel());
            }

            return ls;
        }

        /// <summary>
        /// Looks up the selected sequence's ID in _VMToEID to get the entity IDs to highlight; a
        /// null sequence or an ID not yet recorded gives an empty list. The IDs are copied into a
        /// new list, so callers cannot change the map's entry. A sequence whose materials M1 and M2
        /// each have one solid gives [M1, M2].
        /// </summary>
        private IList<string> ToSelected(SequenceViewModel t)
        {
            var entity_ids = new List<string>();
            if (t == null)
            {
                return entity_ids;
            }

            string id = t.ID;
            if (_VMToEID.ContainsKey(id))
            {
                entity_ids.AddRange(_VMToEID[id]);
            }

            return entity_ids;
        }

        /// <summary>
        /// Returns the profile's own curve objects, not copies, after restyling them in place, and
        /// appends the reference-point cube at the end. A missing profile, or one with no curves,
        /// gives an empty list without the cube.
        /// </summary>
        private IList<Entity> GetProfileEntities(TunnelViewModel t)
        {
            var es = new List<Entity>();

            if (t?.Profile == null || !t.Profile.GetAllCurves().Any())
            {
                return es;
            }

            es = t.Profile.GetAllCurves().Cast<Entity>().ToList();

            foreach (var e in es)
            {
                // Compared by reference, so only the exact objects stored as outer curve and top
                // heading get their own style and layer; every other curve goes to the inner-curve
                // layer.
                if (e == t.Profile.OuterCurve)
                {                    
                    SetOuterCurveLineStyle(e);
                    e.LayerName = LayerType.OUTER_CURVES.GetDescription();                    
                }
                else if (e == t.Profile.TopHeading)
                {                   
                    SetTopHeadingLineStyle(e);
                    e.LayerName = LayerType.TOP_HEADING_CURVES.GetDescription();                    
                }
                else
                {                    
                    SetInnerCurveLineStyle(e);
                    e.LayerName = LayerType.INNER_CURVES.GetDescription();                    
                }
            }

            es.AddRange(GetPathPointEntity(t));
            return es;
        }

        /// <summary>
        /// Builds a small grey, non-selectable cube on the auxiliary layer marking the profile
        /// reference point. It needs both a reference point and an outer curve. The outer curve is
        /// regenerated with tolerance 0.1 when it has no bounding box yet, because the cube's size
        /// comes from that box.
        /// </summary>
        private IList<Entity> GetPathPointEntity(TunnelViewModel t)
        {
            var es = new List<Entity>();
            if (t?.Profile == null)
            {
                return es;
            }

            string lyrname = LayerType.AUX.GetDescription();

            if (t?.Profile?.ReferencePt != null)
            {
                if (t?.Profile?.OuterCurve != null)
                {
                    if ((t?.Profile?.OuterCurve as Entity)?.BoxMin == null)
                    {
                        (t?.Profile?.OuterCurve as Entity)?.RegenNoChanges(0.1);
                    }
                    // The edge is one hundredth of the outer curve's box diagonal: a 6 by 8 planar
                    // box has diagonal 10, giving a 0.1 cube. A null box yields 0 and no cube.
                    double size = (t?.Profile?.OuterCurve as Entity)?.BoxSize?.Diagonal / 100 ?? 0.0;
                    
                    if (size > 0.0)
                    {
                        // The reference point is cloned as a Point3D so the cube can be placed
                        // using X, Y and Z.
                        var pt = (t.Profile.ReferencePt as Point2D).Clone() as Point3D;
                        var pt_box = Mesh.CreateBox(size, size, size);
                        pt_box.LayerName = lyrname;
                        pt_box.ColorMethod = colorMethodType.byEntity;
                        pt_box.Color = System.Drawing.Color.DarkGray;
                        pt_box.Selectable = false;
                        // Shifting by half the edge on each axis centres the cube, which is
                        // created from the origin, on the point.
                        pt_box.Translate(
                            pt.X - size / 2,
                            pt.Y - size / 2,
                            pt.Z - size / 2);

                        pt_box.Regen(size);

                        es.Add(pt_box);
                    }                    
                }
            }

            return es;
        }

        /// <summary>
        /// Turns each polygonal region whose default material is a MaterialProperty into a coloured
        /// copy of its polygon on the excavation layer. The colour is the material colour with the
        /// default transparency from Aux. Regions without such a material or without a polygon are
        /// skipped.
        /// </summary>
        private IList<Entity> GetRegionEntities(TunnelViewModel t)
        {
            var list = new List<Entity>();

            if (t?.Profile == null)
            {
                return list;
            }

            string lyrname = LayerType.EXCAVATIONS.GetDescription();

            list = new List<Entity>(t.Profile.PolygonalRegions.Count);

            foreach (var section in t.Profile.PolygonalRegions)
            {
                if (section?.DefaultMaterial is MaterialProperty m)
                {
                    var c = Aux.DefaultTransparency(m.Colour);

                    var r = section.Polygon?.Clone() as devDept.Eyeshot.Entities.Region;
                    if (r is null) continue;

                    r.Color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                    r.ColorMethod = colorMethodType.byEntity;
                    r.LayerName = lyrname;
                    list.Add(r);
                }
            }

            return list;
        }

        /// <summary>
        /// Collects the 3D solids of every material sequence and records which view model each
        /// solid belongs to. The entities returned are the model's own objects: their colour
        /// method, layer and EntityData are changed in place. A sequence with materials contributes
        /// each material's solids tagged with the material ID; a sequence without materials
        /// contributes its own solids tagged with the sequence ID.
        /// </summary>
        private IList<Entity> GetMaterialEntities(TunnelViewModel t, Stage stg = null)
        {
            var es = new List<Entity>();
            
            if (t.Materials == null)
            {
                return es;                
            }

            int count = 0;

            foreach (var mseq in t.Materials.MaterialSequences)
            {
                // Only a capacity estimate: each sequence counts its materials, or 1 when it has
                // none. Sequences with 3 and 0 materials give 4; no sequences give 0 and an early
                // empty return.
                count += mseq.Materials.Any() ? mseq.Materials.Count : 1; 
            }

            if (count <= 0)
            {
                return es;
            }

            es = new List<Entity>(count);

            var lyrname = LayerType.EXCAVATIONS.GetDescription();

            foreach (var mseq in t.Materials.MaterialSequences)
            {
                if (mseq.Materials.Any())
                {
                    var ids = new List<string>(mseq.Materials.Count());
                    foreach (var m in mseq.Materials)
                    {
                        foreach (var e in m.Geometry3D)
                        {                            
                            // Breps set to regenerate always are regenerated once with tolerance
                            // 0.01, but only when they have no bounding box yet.
                            if (e.RegenMode == regenType.RegenAlways)
                            {
                                if (e is Brep)
                                {
                                    double tol = 0.01;
                                    if (e.BoxMax == (Point3D)null)
                                    {
                                        e.Regen(tol);
                                    }                                    
                                }
                            }

                            e.ColorMethod = colorMethodType.byEntity;
                            e.LayerName = lyrname;                            

                            es.Add(e);

                            // An existing EntityID keeps its identity and receives the material ID
                            // as auxiliary data; any other EntityData is replaced by the ID
                            // string.
                            EntityID entity_id = e.EntityData as EntityID;
                            if (entity_id != null)
                            {
                                entity_id.AuxData = m.ID;
                            }
                            else
                            {
                                e.EntityData = m.ID;
                            }
                            
                            // Each material maps to itself, and its sequence collects one entry
                            // per solid, so a material with two solids adds its ID twice. A
                            // sequence whose materials have no solids maps to an empty list.
                            this._VMToEID[m.ID] = new List<string> { m.ID };
                            ids.Add(m.ID);
                        }
                    }
                    this._VMToEID[mseq.ID] = ids;
                }
                else if (mseq.Geometry3D != null)
                {                    
                    foreach (var e in mseq.Geometry3D)
                    {                        
                        if (e.RegenMode == regenType.RegenAlways)
                        {
                            if (e is Brep)
                            {
                                // These breps are regenerated on every build, without the
                                // bounding-box check, using the tunnel's own brep tolerance from
                                // Aux.
                                double tol = Aux.GetBrepTolerance(mseq?.TunnelVM?.TunnelM);
                                e.RegenNoChanges(tol);
                            }
                        }

                        e.ColorMethod = colorMethodType.byEntity;
                        e.LayerName = lyrname;                        
                        
                        es.Add(e);

                        EntityID entity_id = e.EntityData as EntityID;
                        if (entity_id != null)
                        {
                            entity_id.AuxData = mseq.ID;
                        }
                        else
                        {
                            e.EntityData = mseq.ID;
                        }                        

                        // A sequence without materials maps to its own ID, the same ID written
                        // into its entities.
                        this._VMToEID[mseq.ID] = new List<string> { mseq.ID };
                    }                    
                }
            }

            return es;           
        }

        /// <summary>
        /// Returns the path curve itself, restyled in place as black, weight 5, on the path layer,
        /// plus a grey cube at its start point. Nothing is returned for a data path, a missing
        /// path, or an outer curve without a bounding box, because the cube size comes from that
        /// box.
        /// </summary>
        private IList<Entity> GetPathEntities(TunnelViewModel t)
        {

            var es = new List<Entity>();

            string lyrname = LayerType.PATH.GetDescription();

            if (t?.Path?.Path == null || (t?.Profile?.OuterCurve as Entity)?.BoxMin == null || (t?.Profile?.OuterCurve as Entity)?.BoxMax == null)
            {
                return es;
            }
            
            if (t.Path.PathType != TunnelPathType.DATA)
            {
                (t.Path.Path as Entity).Color = System.Drawing.Color.Black;
                (t.Path.Path as Entity).ColorMethod = colorMethodType.byEntity;

                (t.Path.Path as Entity).LineWeight = 5;
                (t.Path.Path as Entity).LineWeightMethod = colorMethodType.byEntity;

                var path = (t.Path.Path as Entity);
                path.LayerName = lyrname;
                
                                
                es.Add(path);

                /// <para>Path point </para>
                
                double size = (t?.Profile?.OuterCurve as Entity)?.BoxSize?.Diagonal / 100 ?? 0.0;
                // The cube is sized like the reference marker, one hundredth of the outer curve's
                // box diagonal, and centred on the path's start point.
                var  P = (path as ICurve)?.StartPoint;

                var pt1 = Mesh.CreateBox(size, size, size);
                pt1.Translate(P.X - size / 2,
                         P.Y - size / 2,
                         P.Z - size / 2);
                pt1.Color = System.Drawing.Color.DarkGray;
                pt1.ColorMethod = colorMethodType.byEntity;
                pt1.LayerName = lyrname;

                es.Add(pt1);
            }
           
            return es;
        }

        /// <summary>
        /// Labels the start of the current tunnel's path with its coordinates. The guards are the
        /// same as in GetPathEntities, so the label appears exactly when the start cube does.
        /// </summary>
        private IList<Label> GetPathLabels()       
        {

            var labels = new List<Label>();

            string lyrname = LayerType.PATH.GetDescription();

            if (_TD?.Path?.Path == null || (_TD?.Profile?.OuterCurve as Entity)?.BoxMin == null || (_TD?.Profile?.OuterCurve as Entity)?.BoxMax == null)
            {
                return labels;
            }

            if (_TD.Path.PathType != TunnelPathType.DATA)
            {
                var path = (_TD.Path.Path as Entity);
                var one = (path as ICurve)?.StartPoint.Clone() as Point3D;
                
                
                   
                // Each coordinate is written with two decimals and trimmed by ToZeroString; with a
                // point as decimal separator, (12, 0, 3.5) reads as 12, 0, 3.50.
                var xyz = ToZeroString(one.X.ToString("F")) + ", " + ToZeroString(one.Y.ToString("F")) + ", " + ToZeroString(one.Z.ToString("F"));
                labels.Add(new LeaderAndText(one, xyz, LabelFont, System.Drawing.Color.Black, 10, 10));
            }

            return labels;
        }

        /// <summary>
        /// Labels the reference point with its coordinates, using the same conditions and size test
        /// as the cube from GetPathPointEntity, so label and cube appear together.
        /// </summary>
        private IList<Label> GetPathPointLabel()
        {
            var labels = new List<Label>();

            Label lab = null;
           
            if (_TD?.Profile == null)
            {
                return labels;
            }

            string lyrname = LayerType.AUX.GetDescription();

            if (_TD?.Profile?.ReferencePt != null)
            {
                if (_TD?.Profile?.OuterCurve != null)
                {
                    if ((_TD?.Profile?.OuterCurve as Entity)?.BoxMin == null)
                    {
                        (_TD?.Profile?.OuterCurve as Entity)?.RegenNoChanges(0.1);
                    }
                    double size = (_TD?.Profile?.OuterCurve as Entity)?.BoxSize?.Diagonal / 100 ?? 0.0;

                    if (size > 0.0)
                    {
                        var pt = (_TD.Profile.ReferencePt as Point2D).Clone() as Point3D;

                        var xyz = ToZeroString(pt.X.ToString("F")) + ", " + ToZeroString(pt.Y.ToString("F")) + ", " + ToZeroString(pt.Z.ToString("F"));
                        
                        lab = new LeaderAndText(pt, xyz, LabelFont, System.Drawing.Color.Black, 10, 10);
                        labels.Add(lab);
                      
                    }
                }
            }           

            return labels;

        }

        /// <summary>
        /// Shortens a two-decimal number: 0.00 becomes 0 and every .00 is removed, so 12.00 becomes
        /// 12 while 12.50 stays as it is.
        /// </summary>
        private string ToZeroString(string n)
        {
            if (String.Equals(n, "0.00"))
            {
                return "0";
            }
            return n.Replace(".00", "");
        }

        /// <summary>
        /// Draws one boundary-condition sequence on a layer named after the sequence. A sequence
        /// without a defined application, or any tunnel with a data path, gives no entities and no
        /// map entry. Colour comes from the bolt, liner or beam properties, while loads and None
        /// stay transparent. Side application draws loads uncoloured and bolts and liners coloured;
        /// front application also colours beams; other types give nothing in either mode.
        /// </summary>
        protected override IList<Entity> BCSToEntities(BCSSequenceViewModel vm, out string lyrname)
        {
            lyrname = vm.Name;
            var ens = new List<Entity>();
            if (!vm.ApplicationDefined)
            {
                return ens;
            }
            if (_TD.Path.PathType == TunnelPathType.DATA)
            {
                return ens;
            }
            System.Drawing.Color color = System.Drawing.Color.Transparent;
            switch (vm.ent_type)
            {
                case BCSType.Bolt:
                    color = vm.bolt_prop.Colour.ConvertColour();
                    break;
                case BCSType.Liner:
                    color = vm.liner_prop.Colour.ConvertColour();
                    break;
                case BCSType.Beam:
                    color = vm.beam_prop.Colour.ConvertColour();
                    break;
                case BCSType.Load:
                    break;
                case BCSType.None:
                    break;
            }
            if (vm.application_mode == TunnelBCApplication.Side)
            {
                switch (vm.ent_type)
                {
                    case BCSType.Load:
                        var piece = new BCSurfaceMeshView(vm.ent_type, vm.ID, lyrname, MakeBCView(vm.bc_model, vm));
                        ens.AddRange(piece.entities);
                        break;
                    case BCSType.Bolt:
                    case BCSType.Liner:
                        var piece4 = new BCSurfaceMeshView(vm.ent_type, vm.ID, lyrname, MakeBCView(vm.bc_model, vm), color);
                        ens.AddRange(piece4.entities);
                        break;
                    default:
                        break;
                }
            }
            else if (vm.application_mode == TunnelBCApplication.Front)
            {
                switch (vm.ent_type)
                {
                    case BCSType.Load:
                        var piece = new BCSurfaceMeshView(vm.ent_type, vm.ID, lyrname, MakeBCView(vm.bc_model, vm));
                        ens.AddRange(piece.entities);
                        break;
                    case BCSType.Bolt:
                    case BCSType.Beam:
                    case BCSType.Liner:
                        var piece4 = new BCSurfaceMeshView(vm.ent_type, vm.ID, lyrname, MakeBCView(vm.bc_model, vm), color);
                        ens.AddRange(piece4.entities);
                        break;
                    default:
                        break;
                }
            }
            // Once past the early returns, the sequence ID maps to itself even when its mode or
            // type drew nothing, so selecting it yields its own ID.
            this._VMToEID[vm.ID] = new List<string> { vm.ID };
            return ens;
        }
       
        /// <summary>
        /// Builds a preview of another tunnel. It uses the same choice of entities as ToEntities
        /// but without path or boundary-condition entities, clones each onto the given layer with
        /// colour taken from the layer, and wraps them in a block named after the tunnel. The label
        /// list is always empty. GetMaterialEntities still restyles and tags the previewed tunnel's
        /// own solids and adds its IDs to _VMToEID.
        /// </summary>
        private (Block, devDept.Eyeshot.Entities.BlockReference, List<string>) ToBlockAndLabels(TunnelViewModel t, string lyrname)
        {
            var es = new List<Entity>();

            if (t?.Path != null && t?.Path?.PathType != TunnelPathType.DATA)
            {
                es.AddRange(GetMaterialEntities(t));    /// <para>This dictionary just keeps track of the some entities to selected from the material viewmodel to the entity, so that can be selected later in this viewcontroller </para>
                /// <para>THERE ARE NO PATH ENTITIES TO SHOW IN THIS VIEW CONTROLLER </para>
            }
            else if (t?.Path != null && t.Profile.PolygonalRegions.Any())
            {
                es.AddRange(GetProfileEntities(t));

                es.AddRange(GetRegionEntities(t));
            }
            else
            {
                es.AddRange(GetProfileEntities(t));

            }



            // The clones keep preview styling off the previewed tunnel's own entities, so changing
            // the layer and colour method here does not restyle them.
            var clones = new List<Entity>(es.Count);
            foreach (var e0 in es)
            {
                var e1 = e0.Clone() as Entity;
                e1.LayerName = lyrname;
                e1.ColorMethod = colorMethodType.byLayer;
                clones.Add(e1);
            }
            var (blk, bbr) = ToBlockAndReference(t.Name, lyrname, clones);
            var labels = new List<string>();
            return (blk, bbr, labels);
        }

        /// <summary>
        /// Creates a block of the given name holding the entities, and a reference that refers to
        /// the block by that name, placed on the given layer.
        /// </summary>
        private (Block, devDept.Eyeshot.Entities.BlockReference) ToBlockAndReference(string blkname, string lyrname, IList<Entity> es)
        {
            var blk = new Block(blkname);
            blk.Entities.AddRange(es);

            var bbr = new devDept.Eyeshot.Entities.BlockReference(blk.Name);
            bbr.LayerName = lyrname;

            return (blk, bbr);
        }

        /// <summary>
        /// Samples a surface point and its normal, either at the middle of both parameter domains
        /// or, with offset, at the point 70% of the way from t0 to t1. For a domain of 0 to 10 that
        /// is 5, or 7 with offset.
        /// </summary>
        private Tuple<Point3D, Vector3D> GetMeSurfaceQuery(Surface surf, bool offset = false)
        {
            double u = (surf.DomainU.t1 + surf.DomainU.t0) / 2;
            double v = (surf.DomainV.t1 + surf.DomainV.t0) / 2;
            if (offset)
            {
                u = 0.7 * surf.DomainU.t1 + 0.3 * surf.DomainU.t0;
                v = 0.7 * surf.DomainV.t1 + 0.3 * surf.DomainV.t0;
            }
            Point3D pt = surf.Evaluate(u, v);
            Vector3D vec = surf.Normal(u, v);
            return Tuple.Create(pt, vec);
        }
        /// <summary>
        /// Returns a new spline through the path's vertices after shifting each one inside the
        /// profile plane. For each vertex, the tangent at its closest path parameter and the
        /// profile reference point give a profile-to-world transform. That transform is mirrored
        /// for planar draw paths and combined with the profile lift. The vertex is taken back to
        /// profile space, shifted, and returned to world space. The input path is cloned first.
        /// </summary>
        private Entity ProcessPath(Entity path, BCSSequenceViewModel vm, double tol)
        {
            var outer_curve = (vm.TunnelVM.TunnelM.Profile.OuterCurve2D as Entity).Clone() as Entity;
            var main_normal = (vm.TunnelVM.Profile.CustomOrientation.Item1.Vector).Clone() as Vector3D;
            var global_dir = new Vector3D(main_normal.X, main_normal.Y, main_normal.Z);
            var profile_orient = vm.TunnelVM.Profile.CustomOrientation.Item1;
            path = path.Clone() as Entity;
            outer_curve.Regen(tol);
            // Centre of the outer curve's box; a box from (0,0) to (4,6) has centre (2,3).
            Point3D oc_center = (outer_curve.BoxMax + outer_curve.BoxMin) / 2;
            path.Regen(tol);
            List<Point3D> all_points = path.Vertices.ToList();
            TunnelDesignModel tunnel_m = vm.TunnelVM.TunnelM;
            global_dir.Normalize();
            double a = global_dir.X;
            double b = global_dir.Y;
            double c = global_dir.Z;
            double den = Math.Sqrt((a * a + b * b));
            foreach (var pt  in all_points)
            {
                var profile_lift = tunnel_m.Profile.GetProfileTransformation();
                var center = tunnel_m.Profile.ReferencePt;
                double param;
                (path as ICurve).ClosestPointTo(pt, out param);
                var normal = (path as ICurve).TangentAt(param);
                var profile_pt = (pt as Point2D).Clone() as Point3D;
                var need_mirror = tunnel_m.Path.PathType == TunnelPathType.PLANAR_DRAW;
                var to_world = Aux.From2DTo3D(center, profile_pt, normal, need_mirror, null);

                var to_world2 = to_world * profile_lift;
                var to_profile = new Transformation(to_world2.Matrix);
                to_profile.Invert();
                
                // TransformBy changes the point objects held in all_points in place, and the
                // spline below interpolates those moved points.
                pt.TransformBy(to_profile); 
                // The shift runs from the profile reference point to the outer curve's box centre:
                // reference (1,1) and centre (2,3) move each vertex by (1,2) in profile space.
                pt.TransformBy(new Translation(oc_center.X - _TD.Profile.ReferencePt2D.X, oc_center.Y - _TD.Profile.ReferencePt2D.Y, 0));
                pt.TransformBy(to_world2);                
            }
            // The moved vertices are rejoined by a cubic spline, which is regenerated with the
            // given tolerance.
            path = Curve.CubicSplineInterpolation(all_points);
            path.Regen(tol);
            return path;
        }
        /// <summary>
        /// A bolt is a straight line from the point along the normal. The normal is not normalised
        /// here, so a normal of length 2 with bolt_len 3 gives a 6-unit line.
        /// </summary>
        private Entity CreateBolt(Point3D one, Vector3D normal, double bolt_len)
        {
            var p1 = one;
            var p2 = one + normal * bolt_len;
            return new Line(p1, p2);
        }

        /// <summary>
        /// Builds a red, smooth arrow mesh at the point along the reversed normal. It then mirrors
        /// the arrow across the plane perpendicular to the normal through the point moved (0.4 +
        /// 0.3) / 2 = 0.35 along the normal. The result is wrapped in a ZoomInvariantMesh anchored
        /// at the point, with silhouette drawing off, and its box and normals are refreshed after
        /// wrapping.
        /// </summary>
        private Entity CreateArrow(Point3D one, Vector3D normal)
        {
            var normal_inverse_ = normal;
            var normal_inverse = new Vector3D(-1 * normal_inverse_.X, -1 * normal_inverse_.Y, -1 * normal_inverse_.Z);
            double rad = 0.015;
            double big_rad = 0.4;
            double small_rad = 0.1;
            double len = 0.3;
            var arrow = Mesh.CreateArrow(one, normal_inverse, rad, big_rad, small_rad, len, 4, Mesh.natureType.Smooth, Mesh.edgeStyleType.Sharp);
            arrow.Rotate(Math.PI, one, one);
            var transf = new Transformation();          
            var mirror_center = one + normal_inverse_ * (big_rad + len)/ 2 ;
            transf.Mirror(mirror_center, normal_inverse);
            arrow.TransformBy(transf);
            arrow.Color = System.Drawing.Color.FromArgb(255, 255, 0, 0);
            arrow.ColorMethod = colorMethodType.byEntity;

            var x = new ZoomInvariantMesh(arrow, one, 0.0);
            x.draw_silhouette = false;


            Geometer.UpdateBoundingBox(x, null);
            x.UpdateNormals();
            return x;
        }

        /// <summary>
        /// Offset handed to FaceView: -3 for load sequences, -10 for every other type and for a
        /// null view model.
        /// </summary>
        private float GetOffset(BCSSequenceViewModel vm)
        {
            if (vm != null && (vm.ent_type == BCSType.Load))
            {
                return -3;
            }
            else
                return -10;
        }
        /// <summary>
        /// For a flat boundary condition, keeps only the faces of a material solid that lie in the
        /// section plane and adds them as one FaceView. Flat models skip every region except their
        /// own region_ref. A face is kept when it is planar, its mid-domain point is within 0.01 of
        /// the plane, and its normal is parallel to the plane normal within 0.01.
        /// </summary>
        private void DoOnePiece(Entity cloneed_, BCSSequenceViewModel vm, devDept.Eyeshot.Entities.ICurve outr_curve,
    IBCModel sector_model, int region_id, double tol, ref List<Entity> view3d_entities, Plane plane)
        {
            if (sector_model is FlatBCModel && sector_model.region_ref != region_id)
            {
                return;
            }
            float offset = GetOffset(vm);

            var faces = (cloneed_ as Brep).Faces;
            var brep__ = cloneed_ as Brep;
            double tol_ = vm.GetBrepTol();
            BrepOperations.Rebuild(ref brep__, tol_);
            List<Brep.Face> picked_faces = new List<Brep.Face>();
            foreach (var face in faces)
            {
                if (face.Parametric.Length == 0)
                {
                    continue;
                }
                if (!(face.Surface is PlanarSurf))
                {
                    continue;
                }

                var query_res = GetMeSurfaceQuery(face.Parametric.First(), false);
                var pnt = (query_res.Item1 as Point2D).Clone() as Point3D;
                var normal = (query_res.Item2 as Vector2D).Clone() as Vector3D;
                var pp = new Plane(pnt, normal);
                if (Math.Abs(plane.DistanceTo(pnt)) < 0.01 && Vector3D.AreParallel(normal, plane.Equation, 0.01))
                {
                    picked_faces.Add(face);
                }
            }
            if (picked_faces.Count > 0)
            {
                // The new brep reuses the clone's vertices and edges but holds only the picked
                // faces; once wrapped, it is regenerated with the tolerance passed in.
                var brep = new Brep(cloneed_.Vertices, (cloneed_ as Brep).Edges, picked_faces.ToArray());
                brep.ColorMethod = colorMethodType.byEntity;
                brep.RegenMode = regenType.RegenAlways;
                var x = new FaceView(brep, offset);
                x.Regen(tol);
                view3d_entities.Add(x);
            }
        }
        /// <summary>
        /// For a sector boundary condition, keeps the faces of a material solid that touch the
        /// inflated sector boundary. Flat models and a null boundary give nothing. Each face is
        /// probed at its mid-domain point and at its 70% point with a segment reaching
        /// SmallFeatureTol along the face normal on each side. A face is kept when
        /// FindClosestTriangle on the inflated brep returns any hit for either probe; with 0.05,
        /// each probe spans 0.1 centred on the face point.
        /// </summary>
        private void DoOneSector(Entity cloneed_, IBCModel sector_model, BCSSequenceViewModel vm,
            ref List<Entity> view3d_entities, Entity inflated)
        {
            if (sector_model is FlatBCModel)
            {
                return;
            }

            if (inflated == null)
            {
                return;
            }
            var faces = (cloneed_ as Brep).Faces;
            
            float offset = GetOffset(vm);            

            var brep__ = cloneed_ as Brep;
            double tol_ = vm.GetBrepTol();
            BrepOperations.Rebuild(ref brep__, tol_);

            List<Brep.Face> picked_faces = new List<Brep.Face>();
            double cut_at_front_ = vm.TunnelVM.SmallFeatureTol;
            foreach (var face in faces)
            {
                if (face.Parametric.Length == 0)
                {
                    continue;
                }
                var query_res = GetMeSurfaceQuery(face.Parametric.First(), false);
                var normal = (query_res.Item2 as Vector2D).Clone() as Vector3D;
                var pnt = (query_res.Item1 as Point2D).Clone() as Point3D;
                var query_res2 = GetMeSurfaceQuery(face.Parametric.First(), true);
                var normal2 = (query_res2.Item2 as Vector2D).Clone() as Vector3D;
                var pnt2 = (query_res2.Item1 as Point2D).Clone() as Point3D;
                var res = (inflated as Brep).FindClosestTriangle(null, new Segment3D(pnt - cut_at_front_ * normal, pnt + cut_at_front_ * normal));
                if (res.Any())
                {
                    picked_faces.Add(face);
                    continue;
                }
                var res2 = (inflated as Brep).FindClosestTriangle(null, new Segment3D(pnt2 - cut_at_front_ * normal2, pnt2 + cut_at_front_ * normal2));
                if (res2.Any())
                {
                    picked_faces.Add(face);
                }
            }
            if (picked_faces.Count > 0)
            {
                var brep = new Brep(cloneed_.Vertices, (cloneed_ as Brep).Edges, picked_faces.ToArray());               
                brep.ColorMethod = colorMethodType.byEntity;
                brep.RegenMode = regenType.RegenAlways;
                var x = new FaceView(brep, offset);                
                view3d_entities.Add(x);
            }
        }
        /// <summary>
        /// Collects surface faces for a sequence from every material solid whose start depth lies
        /// in the sequence's offset range. Data paths and a tunnel without materials give nothing.
        /// Flat models pass each solid, with the plane of its first planar region, to DoOnePiece.
        /// Sector models pass it with the inflated 2D boundary to DoOneSector and use the tunnel's
        /// brep tolerance instead of 0.01.
        /// </summary>
        private void BuildSurfaceMesh(IBCModel sector_model, BCSSequenceViewModel vm, ref List<Entity> view3d_entities)
        {
            if (_TD.Path.PathType == TunnelPathType.DATA)
            {
                return;
            }
            var vertices = new HashSet<double>(new DoubleComparer(0.01));
            var path = _TD.Path.Path;
            var path2dori = path;
            Entity outer_curve = null;
            double tol = 0.01;

            if (sector_model is SectorBCModel)
            {
                outer_curve = vm.getBCBOUndary()[0] as Entity;
                tol = Aux.GetBrepTolerance(_TD.TunnelM);
            }

            Entity path_pro = null;
            //handle the view difference between 3d path and 2d path
            var get_world = new BrepOperations();
            var need_mirror_vec = _TD.Path.PathType == TunnelPathType.PLANAR_DRAW;
            var sec_rotate = Aux.From2DTo3D(_TD.Profile.ReferencePt, path.StartPoint,
                path.StartTangent, need_mirror_vec);
            var section_lift_transf = _TD.Profile.GetProfileTransformation();

            if (sector_model is SectorBCModel)
            {
                // The inflated profile from the sequence is the boundary DoOneSector tests faces
                // against; when it is null, sector solids add nothing.
                path_pro = vm.GetInflated(); //2d profile
            }          

            //here argument is in 2d (plane view), so use *_2D will solve the problem
            var surface_detect = (_TD.Profile.OuterCurve2D) as Entity;
            double tol_val = 0.01;

            if (_TD.Materials == null)
            {
                return;
            }

            // i counts Sequences, indexes MaterialSequences and is the region ID given to
            // DoOnePiece, so these collections line up by position.
            for (int i = 0; i < _TD.Materials.Sequences.Count; i++)
            {
                
                if (_TD.Materials.MaterialSequences[i].Materials.Count > 0)
                {
                    foreach (var material in _TD.Materials.MaterialSequences[i].Materials)
                    {
                        if (material.Geometry3D.Any())
                        {
                            var en = material.Geometry3D.First().Clone() as Brep;
                            var along_ = material.Planar3D;
                            if (along_.Count >= 1)
                            {
                                var along = (along_[0] as devDept.Eyeshot.Entities.Region).Plane;

                                // Start must fall within the offset range widened by 0.01 at each
                                // end: with offsets 2 to 5, a start of 1.995 passes and 1.98 does
                                // not.
                                if (!(material.Start < vm.offset_start - tol_val) && !(material.Start > vm.offset_end + tol_val))
                                {
                                    if (sector_model is FlatBCModel)
                                    {
                                       
                                        DoOnePiece(en, vm, surface_detect as devDept.Eyeshot.Entities.ICurve, sector_model, i,
                                      tol, ref view3d_entities, along);
                                    }
                                    else if (path_pro != null)
                                    {
                                        DoOneSector(en, sector_model, vm,
                                      ref view3d_entities, path_pro);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
                
                else if (_TD.Materials.MaterialSequences[i].Geometry3D.Any())
                {
                    // A sequence without materials is tested by its truncated start depth against
                    // the same range, using its first solid and first planar region.
                    var cloneed_ = _TD.Materials.MaterialSequences[i].Geometry3D.First().Clone() as Brep;
                    var truncation_q_ = cloneed_;
                    var along_ = _TD.Materials.MaterialSequences[i].Planar3D;
                    if (along_.Count >= 1)
                    {
                        var along = (along_[0] as Region).Plane;
                        var start_at  = _TD.Materials.MaterialSequences[i].TruncateStartDepth;
                        var end_at = _TD.Materials.MaterialSequences[i].TruncateEndDepth;
                        if (!(start_at < vm.offset_start - tol_val) && !(start_at > vm.offset_end + tol_val))
                        {
                            if (sector_model is FlatBCModel)
                            {
                                DoOnePiece(truncation_q_, vm, surface_detect as devDept.Eyeshot.Entities.ICurve, sector_model, i,
                            tol, ref view3d_entities, along);
                            }
                            else
                            {
                                DoOneSector(truncation_q_, sector_model, vm, ref view3d_entities, path_pro);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sector beams only: adds the inflated side-beam curves the sequence computes along the
        /// path, if there are any.
        /// </summary>
        private void BuildSideBeamsInflated(IBCModel sector_model, BCSSequenceViewModel vm, ref List<Entity> view3d_entities)
        {
            if (!(sector_model is SectorBCModel))
            {
                return;
            }                

            if (vm.ent_type != BCSType.Beam)
            {
                return;
            }

            var path = _TD.Path.Path;
            var side_beams = vm.get_3d_side_beam_inflated_curves(path);
            if ((side_beams != null) && (side_beams.Any()))
            {
                view3d_entities.AddRange(side_beams);
            }
        }

        /// <summary>
        /// Sector bolts and loads only. One item is placed at each side location the sequence
        /// returns, with its direction from ConverVectorBolt: bolts become lines, loads become
        /// arrows. If the location and vector lists differ in length, nothing is added.
        /// </summary>
        private void BuildSideBoltsInflated(IBCModel sector_model, BCSSequenceViewModel vm,
            ref List<Entity> view3d_entities)
        {
            if (!(sector_model is SectorBCModel))
            {
                return;
            }

            if (vm.ent_type != BCSType.Bolt && vm.ent_type != BCSType.Load)
            {
                return;
            }

            var path = _TD.Path.Path;

            Entity outer_curve = null;            

            if (sector_model is SectorBCModel)
            {
                outer_curve = vm.getBCBOUndary()[0] as Entity;                
            }

            if (_TD.Materials == null)
            {
                return;
            }

            var bol_prop = vm.bolt_application_prop;
            var dir = vm.linear_direction;

            var (es, vs) = vm.get_3d_side_bolt_inflated_locations(path, outer_curve as ICurve);
            

            if (es.Count != vs.Count)
            {
                return;
            }

            // The sign of the configured length is dropped, so -2 and 2 give the same bolt.
            var len = bol_prop.Length;
            len = Math.Abs(len);

            for (int i = 0; i < es.Count; i++)
            {
                var e = es[i];
                var v = vs[i];

                Entity the_entity = null;
                var v2 = dir.ConverVectorBolt(v);
                if (vm.ent_type == BCSType.Bolt)
                {
                    the_entity = new Line(e, e + v2 * len);
                }
                else if (vm.ent_type == BCSType.Load)
                {
                    the_entity = CreateArrow(e, v2);
                }
                   
                view3d_entities.Add(the_entity);
            }
        }

        /// <summary>
        /// Works like the bolt builder but uses the side load locations and ConverVectorLoad. Only
        /// liners are turned away at the start; types other than bolt and load get a null entity,
        /// which is skipped.
        /// </summary>
        private void BuildSideLoadsInflated(IBCModel sector_model, BCSSequenceViewModel vm,
            ref List<Entity> view3d_entities)
        {
            if (!(sector_model is SectorBCModel))
            {
                return;
            }
            if (vm.ent_type == BCSType.Liner)
            {
                return;
            }
            var path = _TD.Path.Path;

            Entity outer_curve = null;

            if (sector_model is SectorBCModel)
            {
                outer_curve = vm.getBCBOUndary()[0] as Entity;
            }

            if (_TD.Materials == null)
            {
                return;
            }

            var bol_prop = vm.bolt_application_prop;
            var dir = vm.linear_direction;

            var (es, vs) = vm.get_3d_side_load_inflated_locations(path, outer_curve as ICurve);

            if (es.Count != vs.Count)
            {
                return;
            }

            var len = bol_prop.Length;
            len = Math.Abs(len);

            for (int i = 0; i < es.Count; i++)
            {
                var e = es[i];
                var v = vs[i];

                Entity the_entity = null;
                var v2 = dir.ConverVectorLoad(v);
                if (vm.ent_type == BCSType.Bolt)
                {
                    the_entity = new Line(e, e + v2 * len);
                }
                else if (vm.ent_type == BCSType.Load)
                {
                    the_entity = CreateArrow(e, v2);
                }
               
                if (the_entity != null)
                {
                    view3d_entities.Add(the_entity);
                }
            }
        }
        
        
        /// <summary>
        /// Front-face bolts and loads for non-sector models. The sequence supplies path parameters
        /// and section regions for its region between the offsets, and differing counts give
        /// nothing. Only flat models draw: at each parameter the section is aligned with the path
        /// tangent, the preview points are placed in 3D on it, and each point gets a load arrow or
        /// a bolt line.
        /// </summary>
        private void BuildFrontBolts(IBCModel sector_model, BCSSequenceViewModel vm, ref List<Entity> view3d_entities)
        {
            if (sector_model is SectorBCModel)
            {
                return;
            }
            var offset_start = vm.offset_start;

            var offset_end = vm.offset_end;
            var parametric_list = vm.GetAllT(sector_model.region_ref, offset_start, offset_end);
            var regions = vm.GetAllPlanes(sector_model.region_ref, offset_start, offset_end);

            if (parametric_list.Count != regions.Count)
            {
                return;
            }
            var path = _TD.Path.Path as Entity;
            var path2dori = path;
            
            var rotate_path = path2dori as Entity;
            var direction = vm.linear_direction;

            // One preview template is fetched once and placed on every section by GetPreview3D.
            var one_preview = vm.GetPreview();

            if (sector_model is FlatBCModel)
            {
                for (int i = 0; i < parametric_list.Count; i++)
                {
                    double param = parametric_list[i];

                    var pnt = (rotate_path as ICurve).PointAt(param);
                    var normal = (rotate_path as ICurve).TangentAt(param);
                    var region = regions[i];
                    /// BCS - Test whether the section normal is the same as the curve normal.
                    /// If not in the same direction, invert the normal of the section region.
                    var normal_test = Vector3D.Dot(normal, region.Plane.Equation);
                    // A dot product of 0 or less means the section normal does not point along the
                    // path, so the region is flipped; this changes the region object the sequence
                    // returned.
                    if (normal_test <= 0.0)
                    {
                        region.FlipNormal();
                    }
                    var preview = vm.GetPreview3D(vm.TunnelVM.Profile.ReferencePt, pnt, normal, region, one_preview);
                    // The section normal is the direction unless the sequence's linear direction
                    // is of another type, in which case its own vector is used; either is then
                    // passed through ConverVectorBolt.
                    Vector3D direction_ = region.Plane.Equation;
                    if (vm.linear_direction.DirectionType != LinearDirectionType.LINEAR_DIRECTION_NORMAL)
                    {
                        direction_ = vm.linear_direction.Vector;
                    }

                    var direction_bak = direction.ConverVectorBolt(direction_);
                    foreach (var pt in preview.Vertices)
                    {
                        if (vm.ent_type == BCSType.Load)
                        {                            
                            var arrow = CreateArrow(pt, -1 * direction_bak);
                            view3d_entities.Add(arrow);
                        }
                        else if (vm.ent_type == BCSType.Bolt)
                        {
                            var bolt = CreateBolt(pt, direction_bak, vm.bolt_application_prop.Length);
                            view3d_entities.Add(bolt);
                        }
                    }
                }
            }            
        }
        
        /// <summary>
        /// Uses the first true flag in the order liner, load, bolt, beam. Liners get surface faces;
        /// loads get surface faces, front arrows and side arrows; bolts get front and side lines;
        /// beams get side curves. The front builder acts only on non-sector models and the side
        /// builders only on sector models, so for one model just one of each pair adds entities.
        /// </summary>
        private List<Entity> MakeBCView(IBCModel sector_model, BCSSequenceViewModel vm)
        {
            var e = new List<Entity>();
            if (vm.isLiner)
            {
                BuildSurfaceMesh(sector_model, vm, ref e);
            }
            else if (vm.isLoad)
            {
                BuildSurfaceMesh(sector_model, vm, ref e);
                BuildFrontBolts(sector_model, vm, ref e);
                BuildSideLoadsInflated(sector_model, vm, ref e);
            }
            else if (vm.isBolt)
            {
                BuildFrontBolts(sector_model, vm, ref e);
                BuildSideBoltsInflated(sector_model, vm, ref e);
            }
            else if (vm.isBeam)
            {
                BuildSideBeamsInflated(sector_model, vm, ref e);
            }
            return e;
        }
        /// <summary>
        /// A brep drawn with solid fill: Draw and Render each push the rasterizer state, force
        /// solid fill, draw, and pop, so the viewport's own fill setting is restored for the next
        /// entity. It also keeps the offset it was built with.
        /// </summary>
        private class FaceView : Brep
        {
            public FaceView(Brep geom, float offset) : base(geom)
            {
                ColorMethod = colorMethodType.byEntity;
                
                offset_ = offset;
            }
            protected override void Draw(DrawParams data)
            {              
                data.RenderContext.PushRasterizerState();
                data.RenderContext.SetState(devDept.Graphics.rasterizerStateType.FillModeSolid);
                base.Draw(data);
                data.RenderContext.PopRasterizerState();

            }

            protected override void Render(RenderParams data)
            {
                data.RenderContext.PushRasterizerState();
                data.RenderContext.SetState(devDept.Graphics.rasterizerStateType.FillModeSolid);
                base.Render(data);
                data.RenderContext.PopRasterizerState();
            }
            private float offset_;
        }

        /// <summary>
        /// Wraps built entities as a boundary-condition view for a type, ID, layer and colour, and
        /// the four-argument constructor uses a transparent colour. FillEntities appends the given
        /// entities to the inherited list, then passes that whole list to the base FillEntities.
        /// </summary>
        private class BCSurfaceMeshView : ViewViewModel.BCSView
        {
            protected override void FillEntities(List<Entity> model_entities)
            {

                base.entities.AddRange(model_entities);
                base.FillEntities(this.entities);
            }
            public BCSurfaceMeshView(BCSType type, string id, string lyrname,
                List<Entity> ent1) : this(type, id, lyrname, ent1, System.Drawing.Color.Transparent)
            {
            }
            public BCSurfaceMeshView(BCSType type, string id, string lyrname,
                List<Entity> ent1, System.Drawing.Color color) : base(id, type, lyrname, ent1, color)
            {
            }
        }
    }
}
