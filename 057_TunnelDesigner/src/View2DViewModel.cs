/*
 * Connects a tunnel design's view models to a 2D model-space control. It turns the profile curves,
 * the reference point, the material regions, the boundary-condition supports and the drawn path
 * into layered entities and labels, and pushes them to the control as entity, label and
 * tool-context actions. Change notifications from the tunnel view models arrive in the overridden
 * handlers, and each handler picks a redraw (DrawProfile or DrawDrawPath) and a tool context.
 * Edits made in the control flow back through the model-space events to the profile, the path and
 * the selected support sequence. _VMToEID is rebuilt while entities are generated and read by
 * ToSelected, so generation must run first. Nested node-view classes build the 2D glyphs for
 * bolts, loads, liners and beams.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime;
using TunnelDesigner;
using TunnelDesigner.Model;
using TunnelProfiler;
using TDModelSpace2D;
using devDept.Geometry;
using Tooler.Utils;
using CADModelSpace2D;
using System.Windows.Documents;
using devDept.Eyeshot.Translators;
using Tooler;
using System.Runtime.Remoting.Messaging;
using Region = devDept.Eyeshot.Entities.Region;

namespace TunnelDesigner
{
    /// <summary>
    /// Works against one model-space control for its whole lifetime, while the tunnel it shows
    /// (_TD) and the selected sequence (_SelectedSQ) can be swapped by ChangeTunnelDesign and
    /// ChangeSelectedSequence.
    /// </summary>
    internal class View2DViewModel : ViewViewModel
    {
        #region Private Variables
        /// <summary>
        /// Maps a view-model ID to the ID stored on the drawn entity. A material sequence maps to
        /// itself, each material inside it maps to its sequence's ID, and a boundary-condition
        /// sequence maps to itself. It is filled only as a side effect of GetMaterialEntities and
        /// BCSToEntities, and it is emptied when the tunnel changes.
        /// </summary>
        private Dictionary<string, string> _VMToEID = new Dictionary<string, string>();

        /// <summary>
        /// The control that receives every entity, label and tool-context change; the handlers call
        /// it without null checks, so it must be supplied to the constructor.
        /// </summary>
        private TD2DModelSpaceControl _MS { get; set; }
        #endregion

        #region Constructors
        public View2DViewModel(TD2DModelSpaceControl m)
        {
            _MS = m;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Binds to a tunnel and sends a first full picture to the control, then zooms to fit.
        /// ToEntitiesAndLabels runs before ToSelected so that _VMToEID already holds the IDs needed
        /// to resolve the current selection. The tool context type is derived from the tunnel
        /// itself here, not from the selected sequence.
        /// </summary>
        public void Initialize(TunnelViewModel td)
        {
            _TD = td;
            AttachTDListeners(_TD);
            AttachMSListeners();

            var entities = ToEntitiesAndLabels();
            IList<string> selected = ToSelected(_SelectedSQ);
            VMType type = ToVMType(_TD);

            // When the profile carries error hints, the normal picture is discarded and only the
            // profile curves and the red error markers are shown; materials, supports and their
            // labels are left out.
            if (!_TD.Profile.ErrorHints.IsEmpty())
            {
                var result = ToErrorEntitiesAndLabels();
                entities.Item1 = result.Item1;
                entities.Item2 = result.Item2;
            }

            _MS.OnTunnelDesignChanged(entities.Item1, entities.Item2, type, selected);
            _MS.ZoomFit();
        }
        /// <summary>
        /// Undoes both subscriptions made by Initialize; the tunnel side uses whatever _TD
        /// currently holds, so it must be called before _TD is replaced elsewhere.
        /// </summary>
        public void DetachListeners()
        {
            DetachTDListeners(_TD);
            DetachMSListeners();
        }
        #endregion

        #region TDVM Events
        /// <summary>
        /// Switches the view to a newly selected tunnel. A null new tunnel leaves everything,
        /// including the listeners, unchanged.
        /// </summary>
        protected override void ChangeTunnelDesign(SelectedTunnelChangedEventArgs e)
        {
            TunnelViewModel tunnelNew = e.TunnelNew;
            TunnelViewModel tunnelOld = e.TunnelOld;

            if (tunnelNew is null)
                return;

            // Unsubscribes both the tunnel currently held and the tunnel the event reports as old,
            // so neither can keep sending property changes after the switch.
            if (!(_TD is null) && _TD != tunnelOld)
                DetachTDListeners(_TD);

            if (!(tunnelOld is null))
                DetachTDListeners(tunnelOld);


            // Closes any tool action still in progress before the entities it works on are
            // replaced.
            _MS.EndActiveAction();

            _TD = tunnelNew;
            _SelectedSQ = e.SequenceNew;
            // Stale IDs from the previous tunnel must go before ToEntitiesAndLabels refills the
            // map, or ToSelected could resolve to an entity that no longer exists.
            _VMToEID.Clear(); //Clear _VMToEID

            AttachTDListeners(tunnelNew);


            var entities = ToEntitiesAndLabels();
            IList<string> selected = ToSelected(_SelectedSQ);
            VMType type = ToVMType(_SelectedSQ);

            if (!_TD.Profile.ErrorHints.IsEmpty())
            {
                var result = ToErrorEntitiesAndLabels();
                entities.Item1 = result.Item1;
                entities.Item2 = result.Item2;
            }

            _MS.OnTunnelDesignChanged(entities.Item1, entities.Item2, type, selected);

            // For a planar-drawn path with points, the profile picture just sent is cleared and
            // replaced by the path-editing view, and the control is put into path editing.
            if (IsEditPathMode(_SelectedSQ))
            {
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                DrawDrawPath(true);
                _MS.OnToolContextChange(ToolContext.EDIT_PATH);
            }
        }

        /// <summary>
        /// Reacts to a different sequence being selected within the same tunnel. A null sequence is
        /// ignored and the previous selection stays.
        /// </summary>
        protected override void ChangeSelectedSequence(SelectedTunnelChangedEventArgs e)
        {
            if(e.SequenceNew is null)
            {
                return;
            }

            _MS.EndActiveAction();
            _SelectedSQ = e.SequenceNew;

            // Outside path-editing mode the whole picture is redrawn, which also refreshes
            // _VMToEID before the selection is resolved just below.
            if (!IsEditPathMode(_SelectedSQ))
            {
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                DrawProfile();
            }

            IList<string> selected = ToSelected(_SelectedSQ);
            VMType type = ToVMType(_SelectedSQ);
            _MS.OnSelectedSequenceChanged(type, selected);

            // In path-editing mode the profile redraw is skipped and the path-editing view is
            // drawn after the control has been told about the new selection.
            if (IsEditPathMode(_SelectedSQ))
            {
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                DrawDrawPath(true);
                _MS.OnToolContextChange(ToolContext.EDIT_PATH);
            }
        }
        #endregion

        #region MS Events
        /// <summary>
        /// Subscribes to the control's edit notifications; all four are paired one-to-one with
        /// DetachMSListeners so handlers are never attached twice.
        /// </summary>
        private void AttachMSListeners()
        {
            if (_MS is null) return;
            _MS.ProfileChanged += OnProfileMSChanged;
            _MS.PathChanged += OnPathMSChanged;
            _MS.MaterialChanged += OnMaterialMSChanged;
            _MS.BCSupportChanged += OnBCSupportMSChanged;
        }
        private void DetachMSListeners()
        {
            if (_MS is null) return;
            _MS.ProfileChanged -= OnProfileMSChanged;
            _MS.PathChanged -= OnPathMSChanged;
            _MS.MaterialChanged -= OnMaterialMSChanged;
            _MS.BCSupportChanged -= OnBCSupportMSChanged;
        }

        /// <summary>
        /// A single PropertyChangedExtended subscription per tunnel; ChangeTunnelDesign relies on
        /// detaching it before attaching the new tunnel.
        /// </summary>
        private void AttachTDListeners(TunnelViewModel t)
        {
            if (t is null) return;
            t.PropertyChangedExtended += OnTunnelDesignPropertyChanged;
        }
        private void DetachTDListeners(TunnelViewModel t)
        {
            if (t is null) return;
            t.PropertyChangedExtended -= OnTunnelDesignPropertyChanged;
        }

        #endregion

        #region EventHandler Methods
        /// <summary>
        /// Handles whole-design commands. Matching uses Contains, so any property name holding
        /// "PasteCmd" or "ClearCmd" as a substring triggers these branches.
        /// </summary>
        protected override void OnDesignPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // After a paste everything is rebuilt from scratch: entities and labels are cleared,
            // regenerated (or replaced by the error view when hints exist), and the default tool
            // is restored for the selected sequence.
            if (e.PropertyName.Contains("PasteCmd"))
            {
                _MS.EndActiveAction();

                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR)); //Clear all entities
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.CLEAR));

                var result = ToEntitiesAndLabels();

                if (!_TD.Profile.ErrorHints.IsEmpty())
                {
                    var result_error = ToErrorEntitiesAndLabels();

                    result.Item1 = result_error.Item1;
                    result.Item2 = result_error.Item2;
                }

                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REPLACE_LAYERS, result.Item1, new List<Entity>()));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.ADD, result.Item2));

                _MS.SetDefaultToolContext(ToVMType(_SelectedSQ));

            }
            else if (e.PropertyName.Contains("ClearCmd"))
            {
                // A clear removes every entity and resets the tool for the tunnel's type; labels
                // are not touched in this branch.
                _MS.EndActiveAction();

                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR)); //Clear all entities

                _MS.SetDefaultToolContext(ToVMType(_TD));
            }
        }

        /// <summary>
        /// Dispatches profile changes by property name, first by exact match against the ViewChange
        /// descriptions and then by substring. The state flag decides whether the tool context is
        /// reset at the end; branches that put the control into a drawing tool set it false so that
        /// tool stays active.
        /// </summary>
        protected override void OnProfileVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            bool state = true;
            if (e.PropertyName == ViewChange.CLEAR.GetDescription())
            {
                //Clear all proifle related entities
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
            }
            else if (e.PropertyName == ViewChange.NONE.GetDescription())
            {
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                DrawProfile();
            }
            else if (e.PropertyName == ViewChange.TEMP2D.GetDescription() && e.NewValue is IList<Entity>)
            {
                System.Collections.Generic.IList<Entity> list = e.NewValue as IList<Entity>;
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.TEMP, list, new List<Entity>()));
            }
            else if (e.PropertyName.Contains("SetProfileDefinition")
                || e.PropertyName.Contains("UpdateProfileDefinition")
                || e.PropertyName.Contains("UpdateProfileCurves")
                || e.PropertyName.Contains("UpdateInnerCurves")
                || e.PropertyName.Contains("SetProfileAsOuter")
                )
            {
                DrawProfile();
            }
            else if (e.PropertyName.Contains("DrawMode")) //Drawing tool mode
            {
                // Entering draw mode shows the existing profile curves as greyed reference lines
                // on the AUX layer and switches to outer-curve drawing. The curves are cloned
                // first because GetProfileEntities restyles and relayers the profile's own curve
                // objects, and the reference style must not stick to them.
                if (_TD.Profile.DrawMode == true)
                {
                    _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                    var ents = GetProfileEntities();
                    if (ents.Any())
                    {
                        List<Entity> vs = new List<Entity>(ents.Count());
                        foreach (var ent in ents)
                        {
                            var clone = ent.Clone() as Entity;

                            SetReferenceLineStyle(clone);
                            clone.LayerName = LayerType.AUX.GetDescription();
                            vs.Add(clone);
                        }
                        _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.ADD, vs, new List<Entity>()));

                    }
                    _MS.OnToolContextChange(ToolContext.DRAW_OUTER);
                    state = false;
                }
                else
                    DrawProfile();
            }
            else if (e.PropertyName.Contains("ProfileRefPt")) //Reference Point as a color-filled circle.
            {
                var reps = new List<Entity>();
                var labs = new List<Label>();

                reps.AddRange(GetPathPointEntity());
                var mat = GetMaterialEntities();
                labs.AddRange(mat.Item2);

                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REPLACE_LAYERS, reps, new List<Entity>()));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.CLEAR));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.ADD, labs));

            }
            else if (e.PropertyName.Contains("DrawPointMode")) //Drawing pointcloud mode    
            {
                // Only entering point mode changes the tool; leaving it falls through to the reset
                // at the end.
                if (_TD.Profile.DrawPointMode == true)
                {
                    _MS.OnToolContextChange(ToolContext.DRAW_PATH_PT);
                    state = false;
                }
            }
            else if (e.PropertyName.Contains("3D")
                || e.PropertyName.Contains("OuterType")
                || e.PropertyName.Contains("UpdateCustomOrientation"))
            {
                //Do Nothing for 2D
                return;
            }

            if (state)
            {
                // Falls back to profile editing once an outer curve exists, otherwise to drawing
                // the outer curve; a null tunnel or profile also yields DRAW_OUTER.
                _MS.OnToolContextChange(_TD?.Profile?.IsOuterDefined == true ? ToolContext.PROFILE : ToolContext.DRAW_OUTER);

            }
        }

        /// <summary>
        /// Forwards geometry edited in the control to the profile view model, which is expected to
        /// answer with property changes handled above.
        /// </summary>
        private void OnProfileMSChanged(object sender, ProfileChangedEventArgs e)
        {

            _TD.Profile.OnProfileGeometryChanged(e);
        }

        /// <summary>
        /// Path counterpart of the profile handler: the same state flag keeps a drawing or editing
        /// tool active, and otherwise the control is returned to the PATH tool.
        /// </summary>
        protected override void OnPathVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            bool state = true;
            if (e.PropertyName == ViewChange.CLEAR.GetDescription())
            {
                // Clearing the path redraws the profile, so the cross-section stays visible.
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                DrawProfile();
            }
            else if (e.PropertyName == ViewChange.TEMP2D.GetDescription() && e.NewValue is IList<Entity>)
            {
                System.Collections.Generic.IList<Entity> list = e.NewValue as IList<Entity>;
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.TEMP, list, new List<Entity>()));
            }
            else if (e.PropertyName.Contains("ExtrudeCmd")
                || e.PropertyName.Contains("DataPathOptionCmd")
                )
            {
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                DrawProfile(); //Refresh profile with hatching
            }
            else if (e.PropertyName.Contains("DrawPathOptionCmd"))
            {
                // Only redraws when the selected sequence is a planar-drawn path with points;
                // otherwise the PATH tool is restored below without a redraw.
                if (IsEditPathMode(_SelectedSQ))
                {
                    _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                    DrawDrawPath(true);
                    _MS.OnToolContextChange(ToolContext.EDIT_PATH);
                    state = false;
                }
            }
            else if (e.PropertyName.Contains("DrawMode")) //Drawing tool mode
            {
                // Entering path draw mode shows the outer curve projected onto the draw plane,
                // positioned at the reference point because edit mode is false, and no existing
                // drawn path yet unless one is present.
                if (_TD.Path.DrawMode == true)
                {
                    _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR));
                    DrawDrawPath(false);

                    _MS.OnToolContextChange(ToolContext.DRAW_PATH);
                    state = false;
                }
                else if (IsEditPathMode(_SelectedSQ))
                {
                    DrawDrawPath(true);
                    _MS.OnToolContextChange(ToolContext.EDIT_PATH);
                    state = false;
                }

                else
                    DrawProfile();
            }
            else if (e.PropertyName.Contains("DrawPlaneOrientationPropertyChanged"))
            {
                DrawDrawPath(true);
                _MS.OnToolContextChange(ToolContext.EDIT_PATH);
                state = false;
            }
            else if (e.PropertyName.Contains("3D")
                || e.PropertyName.Contains("PathType")
                || e.PropertyName.Contains("IsPartialPath")
                || e.PropertyName.Contains("ExtrudeLength")
                || e.PropertyName.Contains("TunnelStartDepth")
                || e.PropertyName.Contains("TunnelEndDepth")
                || e.PropertyName.Contains("PlaneDefinitionChanged")
                )
            {
                //Do Nothing for 2D
                return;
            }

            if (state)
                _MS.OnToolContextChange(ToolContext.PATH);
        }
        /// <summary>
        /// Forwards path geometry edited in the control to the path view model.
        /// </summary>
        private void OnPathMSChanged(object sender, PathChangedEventArgs e)
        {

            _TD.Path.OnPathGeometryChanged(e);
        }

        /// <summary>
        /// Regenerated sweep or extrusion geometry triggers a redraw that matches the current mode;
        /// other geometry properties are ignored and the tool context is not reset.
        /// </summary>
        protected override void OnTunnelGeometryVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName.Contains("ExtrudedProfile")
                || e.PropertyName.Contains("SweepProfileDataPath")
                || e.PropertyName.Contains("SweepProfileDrawPath")
                )
            {
                if (IsEditPathMode(_SelectedSQ))
                {
                    DrawDrawPath(true);
                    _MS.OnToolContextChange(ToolContext.EDIT_PATH);
                }
                else
                    DrawProfile();
            }
        }
        /// <summary>
        /// Redraws on material sequencing, paste or naming changes; "Name" is a substring test, so
        /// any property whose name contains it also redraws.
        /// </summary>
        protected override void OnMaterialVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName.Contains("ApplyMaterialSequencingCmd")
            || e.PropertyName.Contains("PasteCmd")
            || e.PropertyName.Contains("Name")
            )
            {
                DrawProfile();
            }
        }
        private void OnMaterialMSChanged(object sender, MaterialChangedEventArgs e)
        {

        }

        /// <summary>
        /// Drives the boundary-condition support tools and their drawing. Every branch reads the
        /// "VM" entry of the change context and only acts when it is the expected view-model type.
        /// </summary>
        protected override void OnBCSupportVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if(e.PropertyName.Contains("AddBCSupportEvent"))
            {
                // BCS_VIEW is set first and then replaced by the placement tool when the VM is a
                // support sequence. Front application uses the face tool for bolts and the offset
                // face tool for the other types; any non-front mode, including None, gets the side
                // tool.
                _MS.OnToolContextChange(ToolContext.BCS_VIEW);

                object vm = e.PropertyChangeContext["VM"];
                BCSSequenceViewModel bcs = vm as BCSSequenceViewModel;
                if(bcs is not null)
                {
                    if(bcs.application_mode == TunnelBCApplication.Front)
                    {
                        if(bcs.ent_type == BCSType.Bolt)
                        {
                            _MS.OnToolContextChange(ToolContext.DO_BCS_FACE);
                        }
                        else
                        {
                            _MS.OnToolContextChange(ToolContext.DO_BCS_FACE_OFFSET1);
                        }
                    }
                    else
                    {
                        _MS.OnToolContextChange(ToolContext.DO_BCS_SIDE);
                    }
                }
            }
            else if(e.PropertyName.Contains("OnAddBCSupport")
                || e.PropertyName.Contains("SupportUpdate")
                || e.PropertyName.Contains("offset_start")
                || e.PropertyName.Contains("offset_end")
                || e.PropertyName.Contains("isAdvanced")
                )
            {
                object vm = e.PropertyChangeContext["VM"];
                BCSSequenceViewModel bcs = vm as BCSSequenceViewModel;
                // Sequences with no application mode are skipped. Otherwise the full redraw runs
                // first, because it removes all support layers, and the support's own layer is
                // then put back from freshly built entities.
                if ((bcs is not null) && (bcs.application_mode != TunnelBCApplication.None))
                {
                    DrawProfile(); //Refresh

                    List<Entity> ents = new List<Entity>();
                    ents.AddRange(BCSToEntities(bcs, out _));

                    _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REPLACE_LAYERS, ents, new List<Entity>()));
                    _MS.OnToolContextChange(ToolContext.BCS_VIEW);
                }
            }
            else if(e.PropertyName.Contains("RemoveSequence")
                || e.PropertyName.Contains("RemoveSelf")
                )
            { 
                object vm = e.PropertyChangeContext["VM"];

                BCSSequenceViewModel bcs = vm as BCSSequenceViewModel;
                if(bcs is not null)
                {

                    // One sequence removed: its layer, named after the sequence, is dropped.
                    _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REMOVE_LAYERS, new List<string>() { bcs.Name }));
                }
                else if((vm is BCSCollectionViewModel))
                {
                    // The whole collection changed: the removed layer names travel in OldValue,
                    // and nothing happens if it is not a string list.
                    IList<string> names = e.OldValue as IList<string>;
                    if(names is not null)
                    {
                        _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REMOVE_LAYERS, names));
                    }
                }
            }
        }

        /// <summary>
        /// Hands a selection made in the control to the selected support sequence, if one is
        /// selected. After a deletion the control returns to the support overview tool whether or
        /// not a support sequence was selected.
        /// </summary>
        private void OnBCSupportMSChanged(object sender, SelectedItemsArgs e)
        {
            BCSSequenceViewModel bcs = _SelectedSQ as BCSSequenceViewModel;

            if(bcs is not null)
                bcs.OnAddBCSupport(e);

            if(e.Action == MSAction.DELETE)
                _MS.OnToolContextChange(ToolContext.BCS_VIEW);
        }
        #endregion

        #region Draw Methods
        /// <summary>
        /// Rebuilds the standard 2D picture, or the error picture when the profile has error hints.
        /// </summary>
        private void DrawProfile()
        {
            // outer curve, inner curves, top headings

            if (_TD.Profile.ErrorHints.IsEmpty())
            {
                var result = ToEntitiesAndLabels();

                // The first three actions run in order: empty the AUX layer, drop every support
                // layer returned in Item3, then replace the layers present in the new entity list,
                // so support layers that no longer produce entities do not linger.
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REMOVE, new List<string>() { LayerType.AUX.GetDescription() })); //Remove the layer's entities to prevent entity leekage
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REMOVE_LAYERS, result.Item3)); //Remove all entities to prevent leekage
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REPLACE_LAYERS, result.Item1, new List<Entity>()));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.CLEAR));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.ADD, result.Item2));
            }
            else
            {
                // With error hints the active tool action is ended and the whole scene is cleared
                // before the profile curves and error markers are added back.
                _MS.EndActiveAction();

                var result = ToErrorEntitiesAndLabels();

                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.CLEAR)); //Remove all entities to prevent leekage
                _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.ADD, result.Item1, new List<Entity>()));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.CLEAR));
                _MS.OnLabelsChange(new LabelActionArgs(LabelAction.ADD, result.Item2));
            }

        }

        /// <summary>
        /// Shows the path-drawing view: the projected outer curve and its reference marker, plus
        /// the drawn path when the path is planar-drawn. Layers are replaced rather than cleared,
        /// so callers clear first when other layers must go. No labels are sent; the label list is
        /// unused.
        /// </summary>
        private void DrawDrawPath( bool isEditMode)
        {

            List<Entity> ents = new List<Entity>();
            List<Label> labs = new List<Label>();

            ents.AddRange(GetOuterCurveOn2DPlane(isEditMode));
            ents.AddRange(GetDrawPathEntities());

            _MS.OnEntitiesChange(new EntityActionArgs(EntityAction.REPLACE_LAYERS, ents, new List<Entity>()));
        }
        #endregion

        #region Convert Methods
        /// <summary>
        /// Collects the standard picture: profile curves, reference marker, material regions with
        /// their labels, and support entities with the support layer names. As a side effect it
        /// refreshes _VMToEID through the material and support builders.
        /// </summary>
        private (List<Entity>, List<Label>, List<string>) ToEntitiesAndLabels()
        {
            List<Entity> ents = new List<Entity>();
            List<Label> labs = new List<Label>();
            List<string> names = new List<string>();

            ents.AddRange(GetProfileEntities());
            ents.AddRange(GetPathPointEntity());
            
            var mat_ents = GetMaterialEntities();
            ents.AddRange(mat_ents.Item1);
            labs.AddRange(mat_ents.Item2);

            // Item3 carries the support layer names so DrawProfile can remove those layers before
            // replacing them.
            GetBCSEntities(_TD, out var bcs_ents, out var bcs_names);
            ents.AddRange(bcs_ents);
            names.AddRange(bcs_names);

            return (ents, labs,names);
        }

        /// <summary>
        /// Builds the error picture from the styled profile curves plus the profile's error-hint
        /// entities and labels. Only curve-type hint entities are restyled, and they are changed in
        /// place.
        /// </summary>
        private (List<Entity>, List<Label>) ToErrorEntitiesAndLabels()
        {
            List<Entity> ents = GetProfileEntities().ToList();
            List<Label> labs = new List<Label>();

            var errors = _TD.Profile.ErrorHints;
            foreach (var e in errors.Entities)
                SetErrorStyle(e);

            ents.AddRange(errors.Entities);
            labs.AddRange(errors.Labels);
            return (ents, labs);
        }

        /// <summary>
        /// Turns a sequence into the entity IDs to highlight: an empty list for null or for an ID
        /// not in _VMToEID, otherwise one entry. For example, selecting a material inside a
        /// sequence resolves to that sequence's ID.
        /// </summary>
        private IList<string> ToSelected(SequenceViewModel t)
        {
            List<string> vs = new List<string>();
            if (t is null) return vs;
            string id = t.ID;
            if(_VMToEID.ContainsKey(id))
            {
                vs.Add(_VMToEID[id]);
            }
            return vs;
        }

        /// <summary>
        /// Returns the profile's own 2D curve objects, not copies, after setting each one's line
        /// style and layer (outer, top heading, inner). The styling therefore persists on the
        /// profile's objects, and callers that need a different style clone first. A profile with
        /// none of these curves gives an empty list.
        /// </summary>
        private IList<Entity> GetProfileEntities()
        {
            List<Entity> ents = new List<Entity>();

            if (_TD?.Profile == null) return ents;

            string layer_name;

            layer_name = LayerType.OUTER_CURVES.GetDescription();
            if (_TD?.Profile?.OuterCurve2D is ICurve c)
            {
                Entity cc = c as Entity;
                SetOuterCurveLineStyle(cc);
                cc.LayerName = layer_name;
                ents.Add(cc);
            }



            layer_name = LayerType.TOP_HEADING_CURVES.GetDescription();
            if (_TD?.Profile?.TopHeading2D is ICurve th)
            {
                Entity tth = th as Entity;
                SetTopHeadingLineStyle(tth);
                tth.LayerName = layer_name;
                ents.Add(tth);
            }
            
            
            
            layer_name = LayerType.INNER_CURVES.GetDescription();
            // An empty inner-curve list is skipped; Cast will throw if an inner curve is not an
            // Entity.
            if (_TD?.Profile?.InnerCurves2D is IReadOnlyList<ICurve> ics)
            {
                if (ics.Any())
                {
                    var vs = ics.Cast<Entity>().ToList();
                    vs.ForEach(SetInnerCurveLineStyle);
                    vs.ForEach(c=> { c.LayerName  = layer_name; });
                    ents.AddRange(vs);
                }
            }



            return ents;
        }

        /// <summary>
        /// Builds the reference-point marker as a filled grey circle sized from the outer curve.
        /// Both the reference point and an outer curve must exist, but the circle is placed at the
        /// profile's X and Y rather than at the reference point itself.
        /// </summary>
        private IList<Entity> GetPathPointEntity()
        {
            List<Entity> ents = new List<Entity>();

            if (_TD?.Profile == null) return ents;


            string layer_name = LayerType.AUX.GetDescription();

            if (_TD?.Profile?.ReferencePt2D is Point3D pt)
            {
                if (_TD?.Profile?.OuterCurve2D is ICurve curve)
                {
                    // A missing bounding box means the curve has not been regenerated yet, so it
                    // is regenerated once without changes to make BoxSize available.
                    if ((_TD?.Profile?.OuterCurve2D as Entity)?.BoxMin is null)
                    {
                        (_TD?.Profile?.OuterCurve2D as Entity)?.RegenNoChanges(0.1);
                    }

                    // Marker size is a hundredth of the outer curve's bounding-box diagonal. For
                    // example, a diagonal of 20 gives rad 0.2 and a circle of radius 0.1. A null
                    // box or a zero size produces no marker.
                    var r = (_TD?.Profile?.OuterCurve2D as Entity)?.BoxSize?.Diagonal / 100;

                    if (r is double rad && rad > 0)
                    {
                        double x = _TD.Profile.X;
                        double y = _TD.Profile.Y;

                        Region circle = Region.CreateCircle(rad / 2);
                        circle.LayerName = layer_name;
                        circle.ColorMethod = colorMethodType.byEntity;
                        circle.Color = Color.DarkGray;
                        circle.Selectable = false;

                        // The circle is created at the origin, so it is translated to the
                        // reference coordinates and then regenerated with the marker size as
                        // tolerance.
                        circle.Translate(x, y);
                        circle.Regen(rad);
                        ents.Add(circle);
                    }
                }
            }


            return ents; 
        }

        /// <summary>
        /// Only curves turn red and bold; other error entities keep their own style.
        /// </summary>
        private void SetErrorStyle(Entity e)
        {
            if (e is ICurve)
            {
                SetLineRedBold(e);
            }
        }

        /// <summary>
        /// Fallback for tunnels without a materials view model: one non-selectable region per
        /// polygonal region, tinted with its default material's colour, and a name label at its
        /// interior point. Regions with no material or no polygon are skipped without a label.
        /// </summary>
        private (List<Entity>, List<Label>) GetRegionEntities()
        {
            List<Entity> ents = new List<Entity>();
            List<Label> labs = new List<Label>();

            if (_TD?.Profile == null) return (ents, labs);
            if (_TD?.Profile?.PolygonalRegions2D?.Any() != true) return (ents, labs);

            string layer_name;
            layer_name = LayerType.EXCAVATIONS.GetDescription();
            for(int i=0;i<_TD.Profile.PolygonalRegions2D.Count;++i)
            {
                var x = _TD.Profile.PolygonalRegions2D[i];

                MaterialProperty m = x.DefaultMaterial;
                if (m is null) continue;

                Region r = x.Polygon?.Clone() as Region;
                if (r is null) continue;
                // Keeps the region's own alpha and takes only the RGB channels from the material
                // colour.
                r.Color = Color.FromArgb(r.Color.A, m.Colour.R, m.Colour.G, m.Colour.B);
                r.ColorMethod = colorMethodType.byEntity;
                r.LayerName = layer_name;
                r.Selectable = false;
                ents.Add(r);

                string name = x.Name;
                Point3D pt = x.InteriorPoint;
                labs.Add(new LeaderAndText(pt, name, this.LabelFont, Color.Black,10,10));
            }

            return (ents, labs);
        }

        /// <summary>
        /// Builds the material regions from each material sequence's 2D section, with the same
        /// colouring rule as GetRegionEntities, and labels them with the sequence name. The stg
        /// parameter is not read. Skipped sequences get no map entry.
        /// </summary>
        private (List<Entity>, List<Label>) GetMaterialEntities(Stage stg=null)
        {
            if(_TD?.Materials is null)
            {
                return GetRegionEntities();
            }
            List<Entity> ents = new List<Entity>();
            List<Label> labs = new List<Label>();

            string layer_name;
            layer_name = LayerType.EXCAVATIONS.GetDescription();

            for (int i = 0; i < _TD.Materials.MaterialSequences.Count; ++i)
            {
                MaterialSequenceViewModel seq = _TD.Materials.MaterialSequences[i];
                ProfileSection section = seq.Section2D;

                MaterialProperty m = section?.DefaultMaterial;
                if (m is null) continue;

                Region r = section.Polygon?.Clone() as Region;
                if (r is null) continue;
                r.Color = System.Drawing.Color.FromArgb(r.Color.A, m.Colour.R, m.Colour.G, m.Colour.B);
                r.ColorMethod = colorMethodType.byEntity;
                r.LayerName = layer_name;
                r.Selectable = false;
                ents.Add(r);

                // Tags the region with the sequence ID so a pick in the control can be traced back
                // to it. An existing EntityID keeps its identity and carries the sequence ID as
                // auxiliary data; otherwise the ID string becomes the entity data.
                EntityID id=r.EntityData as EntityID;
                if (id is not null)
                {
                    id.AuxData = seq.ID;
                }
                else
                {
                    r.EntityData = seq.ID;
                }

                // Indexer assignment overwrites, so repeated redraws and duplicate material IDs do
                // not throw; a later sequence wins for a shared material ID.
                _VMToEID[seq.ID] = seq.ID; //Add entry

                if (seq.Materials is not null)
                {
                    foreach(var mat in seq.Materials)
                    {
                        _VMToEID[mat.ID] = seq.ID;
                    }
                }

                string name = seq.Name;
                Point3D pt = section.InteriorPoint;
                labs.Add(new LeaderAndText(pt, name, this.LabelFont, Color.Black, 15, 15));
            }
            return (ents, labs);
        }

        /// <summary>
        /// Shows the 3D outer curve as a flat polyline on the path draw plane: the curve is cloned,
        /// moved into path space when a path type is set, tessellated, and each vertex projected
        /// onto the plane. The marker for the reference point is appended. Any exception ends the
        /// method with whatever was added before it, so nothing may be shown.
        /// </summary>
        private IList<Entity> GetOuterCurveOn2DPlane(bool isEditMode)
        {
            List<Entity> ents = new List<Entity>();

            if (_TD?.Profile == null) return ents;
            if (_TD?.Profile?.GetAllCurves()?.Any() != true) return ents;

            try
            {
                var ent = (_TD.Profile.OuterCurve as Entity)?.Clone() as Entity;

                if (_TD.Path.PathType != TunnelPathType.NONE)
                {
                    // The flag passed as clockwise is true only for extruded paths.
                    bool clockwise = (_TD.Path.PathType == TunnelPathType.EXTRUDE);
                    PlaneOrientation orientation = _TD.Path.SweepDrawParameters.DrawPlaneOrientation;
                    // In edit mode the curve is placed at the start point of the drawn path,
                    // otherwise at the profile's reference point, so the backdrop sits where the
                    // user is drawing.
                    Point3D new_center = isEditMode ? _TD.Path.Path.StartPoint.Clone() as Point3D : _TD.Profile.ReferencePt.Clone() as Point3D;

                    var tr = Aux.From2DTo3D(_TD.Profile.ReferencePt, new_center, _TD.Path.Path.StartTangent, clockwise, orientation);
                    ent.TransformBy(tr);
                }
                // Regeneration fills Vertices, which the projection below reads.
                ent.Regen(0.1);

                Plane plane = _TD.Path.SweepDrawParameters.DrawPlane;

                List<Point3D> pts = new List<Point3D>(ent.Vertices.Length);
                foreach (var p in ent.Vertices)
                {
                    var pp = plane.Project(p);
                    // Only the in-plane coordinates are kept, so the polyline lies in the XY view.
                    var point3d = new Point3D(pp.X, pp.Y);
                    pts.Add(point3d);
                }

                LinearPath line = new LinearPath(pts);
                SetOuterCurveLineStyle(line);
                line.LayerName = LayerType.OUTER_CURVES.GetDescription();
                line.LineWeight = 4;
                line.Selectable = false;
                ents.Add(line);
                ents.AddRange(GetPathPointOn2DPlane());
            }
            catch (Exception)
            {

            }
            return ents;
        }

        /// <summary>
        /// Draws the reference point on the draw plane as a grey cube whose side is a hundredth of
        /// the outer curve's diagonal. For example, a diagonal of 20 gives a 0.2 cube offset by 0.1
        /// on each axis, so it is centred on the projected point.
        /// </summary>
        private IList<Entity> GetPathPointOn2DPlane()
        {
            List<Entity> ents = new List<Entity>();

            if (_TD?.Profile == null) return ents;

            string layer_name = LayerType.AUX.GetDescription();

            if (_TD?.Profile?.ReferencePt is Point3D pt)
            {
                if (_TD?.Profile?.OuterCurve is ICurve curve)
                {
                    if ((_TD?.Profile?.OuterCurve as Entity)?.BoxMin is null)
                    {
                        (_TD?.Profile?.OuterCurve as Entity)?.RegenNoChanges(0.1);
                    }

                    var r = (_TD?.Profile?.OuterCurve as Entity)?.BoxSize?.Diagonal / 100;

                    if (r is double rad && rad > 0)
                    {
                        Point3D new_pt3d = _TD.Profile.ReferencePt;

                        Plane plane = _TD.Path.SweepDrawParameters.DrawPlane;

                        var pp = plane.Project(new_pt3d);
                        var point3d = new Point3D(pp.X,pp.Y);
                        


                        Mesh box = Mesh.CreateBox(rad,rad,rad);
                        box.LayerName = layer_name;
                        box.ColorMethod = colorMethodType.byEntity;
                        box.Color = Color.DarkGray;
                        box.Selectable = false;
                        box.Translate(point3d.X-rad/2, point3d.Y - rad / 2, point3d.Z - rad / 2);

                        box.Regen(rad);
                        ents.Add(box);
                    }
                }
            }

            return ents;
        }
        /// <summary>
        /// Returns nothing unless the path is an Entity and the 2D outer curve has a bounding box.
        /// Only planar-drawn paths produce entities: a greyed AUX copy of the path mapped from the
        /// draw plane into XY, and a bold black polyline of the points the user drew.
        /// </summary>
        private IList<Entity> GetDrawPathEntities()
        {
            List<Entity> ents = new List<Entity>();

            string layer_name = LayerType.PATH.GetDescription();
            if (!(_TD?.Path?.Path is Entity path) || _TD?.Profile?.OuterCurve2D is not Entity path_ent || path_ent?.BoxMin is null || path_ent?.BoxMax is null)
            {
                return ents;
            }



            if (_TD.Path.PathType == TunnelPathType.PLANAR_DRAW)
            {
                Entity orje = (_TD.Path.Path as Entity).Clone() as Entity;
                SetReferenceLineStyle(orje);
                orje.LayerName = LayerType.AUX.GetDescription();





                Plane plane = _TD.Path.SweepDrawParameters.DrawPlane;
                Plane xyplane = Plane.XY;

                // The inverted alignment takes geometry from the draw plane into the XY plane,
                // where the 2D view works.
                Align3D align = new Align3D(xyplane,plane);
                align.Invert();
                orje.TransformBy(align);
                ents.Add(orje);

                // The drawn points are cloned, so the polyline does not share point objects with
                // the path view model.
                if ((_TD.Path.PathOriginalPts is not null) && (_TD.Path.PathOriginalPts.Any() == true))
                {
                    List< Point3D> ptts = new List<Point3D>();
                    foreach (var point in _TD.Path.PathOriginalPts)
                    {
                        ptts.Add(point.Clone() as Point3D);
                    }

                    LinearPath path2d = new LinearPath(ptts);
                    path2d.Color = Color.Black;
                    path2d.ColorMethod = colorMethodType.byEntity;
                    path2d.LayerName = layer_name;
                    path2d.LineWeight = 3f;
                    path2d.LineWeightMethod = colorMethodType.byEntity;
                    ents.Add(path2d);
                }


            }

            return ents;
        }

        #endregion
        #region Utility
        /// <summary>
        /// True only for a PATH sequence that is a path view model using planar drawing with at
        /// least one drawn point; every other selection is treated as normal profile view.
        /// </summary>
        private bool IsEditPathMode(SequenceViewModel vm)
        {
            VMType t = ToVMType(vm);

            if(t != VMType.PATH)
            {
                return false;
            }
            PathGeometryViewModel pathVM = vm as PathGeometryViewModel;
            if(pathVM is not null)
            {
                return pathVM.PathType == TunnelPathType.PLANAR_DRAW && pathVM.PathOriginalPts.Any();
            }
            return false;
        }


        /// <summary>
        /// Builds the support glyph for a boundary-condition sequence and sets the output layer
        /// name to the sequence name. Front application draws a preview: a coloured bolt preview,
        /// or a region mesh hatched with pattern 1 for loads and 0 for liners. Side application
        /// builds a bolt, load, liner or beam view along the boundary curves. A sequence that is
        /// not application-defined returns empty and is not added to _VMToEID.
        /// </summary>
        protected override IList<Entity> BCSToEntities(BCSSequenceViewModel vm, out string lyrname)
        {
            lyrname = vm.Name;
            List<Entity> ents = new List<Entity>();

            if (!vm.ApplicationDefined)
                return ents;

            if (vm.application_mode == TunnelBCApplication.Front)
            {
                if (vm.isBolt)
                {
                    var color = vm.bolt_prop.Colour.ConvertColour();
                    var node_view = new SimpleNodeView(vm.ent_type, vm.ID, lyrname, vm.GetPreview(), color);
                    ents.AddRange(node_view.entities);
                }
                else if (vm.isLoad)
                {
                    var hatch = new PatternMesh(vm.GetPreviewRegionMesh().Clone() as Mesh, 1);
                    var node_view = new SimpleNodeView(vm.ent_type, vm.ID, lyrname, hatch);
                    ents.AddRange(node_view.entities);
                }
                else if (vm.isLiner)
                {
                    var hatch = new PatternMesh(vm.GetPreviewRegionMesh().Clone() as Mesh, 0);
                    var node_view = new SimpleNodeView(vm.ent_type, vm.ID, lyrname, hatch);
                    ents.AddRange(node_view.entities);
                }
            }
            else if (vm.application_mode == TunnelBCApplication.Side)
            {
                var boundary = vm.getBCBOUndary();

                // The outer curve's diagonal sets the liner thickness scale, defaulting to 1 when
                // the profile or its box is missing.
                double full_speed = (vm?.TunnelVM?.Profile?.OuterCurve2D as Entity)?.BoxSize?.Diagonal ?? 1;

                // Side views need at least two boundary items with an Entity first; with fewer the
                // method returns before registering the ID.
                Entity c4 = (boundary.Count >1 && boundary.First() is Entity) ? c4 = boundary.First() as Entity : null;
                if (c4 is null)
                {
                    return ents;
                }
                if (vm.isBolt)
                {
                    var color = vm.bolt_prop.Colour.ConvertColour();
                    List<Entity> cs = new List<Entity>();
                    foreach (var c in boundary)
                    {
                        cs.Add(c as Entity);
                    }
                    var node_view = new BoltNodeView(vm.ID, lyrname, cs, vm.GetProfileContour() as Mesh, color, vm.bolt_application_prop, vm.linear_direction, vm.TunnelVM.Profile.Outer2DCenter);
                    ents.AddRange(node_view.entities);
                }
                else if (vm.isLoad)
                {
                    var node_view = new LoadNodeView(vm.ID, lyrname, c4, vm.GetProfileContour() as Mesh, vm.linear_direction, vm.TunnelVM.Profile.Outer2DCenter);
                    ents.AddRange(node_view.entities);
                }
                else if (vm.isLiner)
                {
                    var color = vm.liner_prop.Colour.ConvertColour();
                    var node_view = new LinerSideNodeView(vm.ID, lyrname, c4, color, vm.linear_direction, vm.TunnelVM.Profile.Outer2DCenter, full_speed);
                    ents.AddRange(node_view.entities);

                }
                else if (vm.isBeam)
                {
                    var color = vm.beam_prop.Colour.ConvertColour();
                    var node_view = new BeamSideNodeView(vm.ID, lyrname, c4, color);
                    ents.AddRange(node_view.entities);

                }
            }

            // Registers the support so ToSelected can highlight it; reached for every applied
            // mode, including ones that produced no entities.
            _VMToEID[vm.ID] = vm.ID;
            return ents;
        }
        #endregion

        #region Nodal Views
        /// <summary>
        /// Passes the given entities straight into the view; the shorter constructor uses a
        /// transparent colour.
        /// </summary>
        internal class SimpleNodeView : ViewViewModel.BCSView
        {
            protected override void FillEntities(List<Entity> model_entities)
            {
                entities.AddRange(model_entities);
                base.FillEntities(entities);
            }
            public SimpleNodeView(BCSType type, string id, string layer_name, Entity ent) : this(type, id, layer_name, ent, Color.Transparent)
            {

            }
            public SimpleNodeView(BCSType type, string id, string layer_name, Entity ent, System.Drawing.Color color) : base(id, type, layer_name, new List<Entity>() { ent }, color)
            {

            }
        }
        /// <summary>
        /// Draws bolts along a boundary curve: evenly spaced points with a line of the bolt length
        /// pointing along the oriented normal at each, plus a point cloud marking the bolt heads.
        /// </summary>
        internal class BoltNodeView : ViewViewModel.BCSView
        {
            private BoltApplicationProperties bolt_app_prop_;
            private LinearDirection orientation_;
            private Point3D center_;
            /// <summary>
            /// Tags every entity with the host ID so picks map back to the support, and applies the
            /// view's line weight. Point clouds get 6, which overrides the 10 set in FillEntities
            /// because the constructor configures after filling.
            /// </summary>
            public override void Configure()
            {
                foreach (var e in entities)
                {
                    e.EntityData = this.host_id;
                    e.Selectable = true;
                    e.ColorMethod = colorMethodType.byEntity;
                    e.LineWeightMethod = colorMethodType.byEntity;
                    e.LineWeight = this.LineWeight;
                    if ((e as PointCloud) is not null)
                    {
                        e.LineWeight = 6;
                        
                    }
                }
            }
            public bool IsOrientedClockwise(ICurve profile, Point3D center)
            {
                BrepOperations op = new BrepOperations();
                return op.IsOrientedClockwise(profile, center);
            }

            /// <summary>
            /// Tessellates a curve into a polyline with tolerance equal to a hundredth of its
            /// shortest-edge estimate, regenerating the source first when it has no vertices yet.
            /// </summary>
            public LinearPath convert(ICurve curve)
            {
                var model_length = AuxICurve.MinEdgeLengthEstimate(curve);
                
               var entt= (curve as Entity);
                if (entt.Vertices == null)
                {
                    entt.Regen(model_length / 100);
                }
                LinearPath lp = new LinearPath(entt.Vertices);
                lp.Regen(model_length / 100);
                return lp;
            }

            /// <summary>
            /// Samples positions and outward directions along the curve. Composite curves are first
            /// turned into polylines. The parameter step is the parameter reached at one bolt
            /// spacing from the start, and points are taken from t0 until the domain end. A zero
            /// step stops after the first point.
            /// </summary>
            public Tuple<List<Point3D>, List<Vector3D>> get_2d_side_locations(ICurve profile_in)
            {
                var profile_out = profile_in;
                if(profile_in is CompositeCurve)
                {
                    profile_out = convert(profile_in);
                }

                double spacing = this.bolt_app_prop_.VerticalSpacing;
                // Spacing has a floor of 0.2, so for example 0.05 becomes 0.2, which bounds the
                // number of bolts.
                spacing = spacing < 0.2 ? 0.2 : spacing;
                List<Vector3D> normals = new List<Vector3D>();
                List<Point3D> points = new List<Point3D>();
                double L;
                profile_out.GetLengthFromParam(profile_out.Domain.t0, out L);

                double profile_L;
                profile_out.GetLengthFromParam(profile_out.Domain.t1, out profile_L);

                bool clockwise = this.IsOrientedClockwise(profile_out, center_);

                double tt;
                double tt0 = profile_out.Domain.t0;
                double span_length = spacing;

                profile_out.GetParamFromLength(span_length, out tt);

                if (tt < 0)
                {
                    tt -= profile_out.Domain.t0;
                }

                while (tt0 < profile_out.Domain.t1)
                {
                    // Tangent crossed with +Z gives the in-plane perpendicular. It is reversed for
                    // curves running clockwise around the centre so that all normals point the
                    // same way relative to the centre, then mapped by the bolt's linear direction.
                    var vec = Vector3D.Cross(profile_out.TangentAt(tt0), new Vector3D(0, 0, 1));
                    var pt = profile_out.PointAt(tt0);
                    vec.Z = 0;

                    if (clockwise)
                        vec *= -1;
                    var vec2 = LinearOrientationConverters.ConverVector2DBolt(this.orientation_, vec);

                    points.Add(pt);
                    normals.Add(vec2);


                    L = L + span_length;
                    tt0 = tt0 + Math.Abs(tt);

                    if (tt == 0)
                        break;
                }
                Tuple<List<Point3D>, List<Vector3D>> tup = new Tuple<List<Point3D>, List<Vector3D>>(points, normals);
                return tup;
            }
            /// <summary>
            /// Needs bolt application properties, otherwise the view stays empty. Lines are laid
            /// from each sampled point along its normal for the bolt length; for example, a length
            /// of 3 and normal (0,1,0) at (1,2) ends at (1,5). Items from index 2 onward are
            /// appended unchanged.
            /// </summary>
            protected override void FillEntities(List<Entity> model_entities)
            {

                if(this.bolt_app_prop_ is null)
                {
                    return;
                }
                double ell = this.bolt_app_prop_.Length;
                ICurve affine_ic = model_entities[0] as ICurve;
                var res = get_2d_side_locations(affine_ic);
                var points = res.Item1;
                var vecs = res.Item2;

                for(int i = 0; i < points.Count; ++i)
                {
                    Vector3D n = vecs[i];
                    Point3D p = points[i];

                    Vector3D normal = n;
                    Line l = new Line(p, p + ell * normal);

                    this.entities.Add(l);
                    
                }
                // The head markers are only added when at least one position was found, since an
                // empty point cloud has nothing to show.
                if(points.Count > 0)
                {
                    PointCloud pc = new PointCloud(points);
                    pc.LineTypeMethod = colorMethodType.byEntity;
                    pc.LineWeightMethod = colorMethodType.byEntity;
                    pc.LineWeight = 10;
                    this.entities.Add(pc);
                }

                List<Entity> others = new List<Entity>();

                for (int i = 2; i < model_entities.Count; ++i)
                {
                    this.entities.Add(model_entities[i]);
                }

                base.FillEntities(this.entities);
            }

            /// <summary>
            /// Only the first supplied boundary entity is cloned and used as the curve the bolts
            /// follow; the contour mesh and colour go to the base view and configuration.
            /// </summary>
            public BoltNodeView(
                string id, string lyrname,List<Entity> ents, Entity ent2, System.Drawing.Color color, BoltApplicationProperties bolt_app_prop, LinearDirection orientation, Point3D center)
                : base(id, BCSType.Bolt, lyrname, new List<Entity>(), color)
            {
                bolt_app_prop_ = bolt_app_prop;
                center_ = center;
                this.orientation_ = new LinearDirection(orientation);
                List<Entity> model_entities = new List<Entity>();
                foreach(Entity e in ents)
                {
                    model_entities.Add(e.Clone() as Entity);
                    break;
                }
                this.FillEntities(model_entities);
                this.Configure();
                this.ConfigureColor();
                this.ConfigureLayer(lyrname);

            }

        }

        /// <summary>
        /// Draws a load as red arrows at the start, middle and end of the boundary curve, with the
        /// curve itself dash-dotted.
        /// </summary>
        internal class LoadNodeView : ViewViewModel.BCSView
        {
            private LinearDirection orientation_;
            private Point3D center_;

            public override float LineWeight => 10;

            public bool IsOrientedClockwise(ICurve profile, Point3D center)
            {
                BrepOperations op = new BrepOperations();
                return op.IsOrientedClockwise(profile, center);
            }

            public LinearPath convert(ICurve curve)
            {
                var model_length = AuxICurve.MinEdgeLengthEstimate(curve);

                var entt = (curve as Entity);
                if (entt.Vertices == null)
                {
                    entt.Regen(model_length / 100);
                }
                LinearPath lp = new LinearPath(entt.Vertices);
                lp.Regen(model_length / 100);
                return lp;
            }

            /// <summary>
            /// Samples three parameters: the domain start, midpoint and end. For example, a domain
            /// of 0 to 8 gives 0, 4 and 8. Each normal is oriented as for bolts and mapped by the
            /// load direction.
            /// </summary>
            public Tuple<List<Point3D>, List<Vector3D>> get_2d_side_locations(ICurve profile_in)
            {
                var profile_out = profile_in;
                if (profile_in is CompositeCurve)
                {
                    profile_out = convert(profile_in);
                }
                List<Vector3D> normals = new List<Vector3D>();
                List<Point3D> points = new List<Point3D>();

                bool clockwise = this.IsOrientedClockwise(profile_out, center_);

                List<double> ts = new List<double>();
                ts.Add(profile_out.Domain.t0);
                ts.Add((profile_out.Domain.t0+profile_out.Domain.t1)/2);
                ts.Add(profile_out.Domain.t1);


                foreach(var t in ts)
                {
                    var vec = Vector3D.Cross(profile_out.TangentAt(t), new Vector3D(0, 0, 1));
                    var pt = profile_out.PointAt(t);
                    vec.Z = 0;

                    if (clockwise)
                        vec *= -1;
                    var vec2 = LinearOrientationConverters.ConverVector2DLoad(this.orientation_, vec);

                    points.Add(pt);
                    normals.Add(vec2);
                }
                var tup = new Tuple<List<Point3D>, List<Vector3D>>(points, normals);
                return tup;
            }

            /// <summary>
            /// Requires both constructor entities; with fewer nothing is drawn. Only the first one,
            /// the boundary curve, is used for arrows and added to the view.
            /// </summary>
            protected override void FillEntities(List<Entity> model_entities)
            {
                if (model_entities.Count < 2)
                    return;
                var affine_ic = model_entities[0] as ICurve;
                var res = get_2d_side_locations(affine_ic);
                var points = res.Item1;
                var vecs = res.Item2;

                for (int i = 0; i < points.Count; ++i)
                {
                    Vector3D n = vecs[i];
                    Point3D p = points[i];

                    double arrowLength = 0.015;
                    double height = 0.4;
                    double upperRadius = 0.1;
                    double lowerRadius = 0.3;

                    Vector3D normal = n;
                    Vector3D normal2 = new Vector3D(-normal.X, -normal.Y, -normal.Z);

                    // The arrow is built pointing against the normal, rotated half a turn and then
                    // mirrored about a point halfway along its height plus its lower radius: (0.4
                    // + 0.3) / 2 = 0.35 along the normal from p.
                    Mesh arrow = Mesh.CreateArrow(p, normal2, arrowLength, height, upperRadius, lowerRadius);
                    arrow.Rotate(Math.PI, p, p);

                    var transformation = new Transformation();
                    Point3D middlePoint = p + normal * (height + lowerRadius) / 2;
                    transformation.Mirror(middlePoint, normal2);
                    arrow.TransformBy(transformation);

                    arrow.Color = Color.FromArgb(255, 255, 0, 0);
                    arrow.ColorMethod = colorMethodType.byEntity;

                    // The arrow is wrapped anchored at p; its bounding box and normals are
                    // refreshed after wrapping so it renders and picks correctly.
                    var bl = new ZoomInvariantMesh(arrow, p, 0);
                    Geometer.UpdateBoundingBox(bl);
                    bl.UpdateNormals();
                    this.entities.Add(bl);

                }

                var tmp = affine_ic as Entity;
                // A line type already set on the curve is kept; only an unstyled curve becomes
                // dash-dotted.
                if (tmp is ICurve && tmp.LineTypeName == null)
                {
                    tmp.LineTypeName = "DashDot1";
                    tmp.LineTypeMethod = colorMethodType.byEntity;
                    tmp.LineTypeScale = 1.0f;
                }

                this.entities.Add(affine_ic as Entity);
                base.FillEntities(this.entities);
            }
            /// <summary>
            /// Both entities are cloned, so styling the boundary curve does not alter the support
            /// view model's geometry.
            /// </summary>
            public LoadNodeView(
                string id, string lyrname, Entity ent1, Entity ent2, LinearDirection orientation, Point3D center)
                : base(id, BCSType.Load, lyrname, new List<Entity>())
            {
                orientation_ = new LinearDirection(orientation);
                center_ = center;
                List<Entity> model_entities = new List<Entity>();
                model_entities.Add(ent1.Clone() as Entity);
                model_entities.Add(ent2.Clone() as Entity);
                this.FillEntities(model_entities);
                this.Configure();
                this.ConfigureColor();
                this.ConfigureLayer(lyrname);
            }
        }

        /// <summary>
        /// Draws a liner as the boundary curve offset by a thickness derived from the profile size,
        /// on the side chosen by curve orientation and the flip setting.
        /// </summary>
        internal class LinerSideNodeView : ViewViewModel.BCSView
        {
            private Point3D center_;
            private LinearDirection orientation_;
            private double scale_;
            public bool IsOrientedClockwise(ICurve profile, Point3D center)
            {
                BrepOperations op = new BrepOperations();
                return op.IsOrientedClockwise(profile, center);
            }

            public LinerSideNodeView(
                string id, string lyrname, Entity ent, System.Drawing.Color color, LinearDirection orientation, Point3D center, double scale)
                : base(id, BCSType.Liner, lyrname, new List<Entity>() { ent }, color)
            {
                center_ = center;
                orientation_ = orientation;
                scale_ = scale;
                this.FillEntities(new List<Entity>() { ent });
                this.Configure();
                this.ConfigureColor();
                this.ConfigureLayer(lyrname);
            }

            /// <summary>
            /// Turns the scale into a thickness of scale/1000, limited to 0.001 through 0.1. For
            /// example, a diagonal of 20 gives 0.02, 0.5 gives 0.001 and 500 gives 0.1.
            /// </summary>
            private double ScaleToThickness()
            {
                double scale_n = this.scale_ / 1000;
                double mnl = 0.001;
                double mxl = 0.1;

                if (scale_n < mnl)
                    return mnl;
                else if (scale_n > mxl)
                    return mxl;
                else
                    return scale_n;
            }
            /// <summary>
            /// Does nothing without an orientation. Only curves with no line type set are offset,
            /// and just the offset curves are added here.
            /// </summary>
            protected override void FillEntities(List<Entity> model_entities)
            {
                if (this.orientation_ == null)
                {
                    return;
                }
                double thickness = this.ScaleToThickness();

                for (int i = 0; i < model_entities.Count; ++i)
                {
                    Entity entt = model_entities[i];
                    var curveish = entt as ICurve;

                    if (curveish is not null && entt.LineTypeName == null)
                    {
                        // Each condition reverses the sign of the thickness: clockwise
                        // orientation, a negative domain start and FlipDirection. For example, a
                        // clockwise curve with flip set keeps the original sign.
                        bool is_clocko = this.IsOrientedClockwise(curveish, center_);

                        if (is_clocko)
                            thickness = -1 * thickness;
                        if (curveish.Domain.t0 < 0)
                        {
                            thickness = -1 * thickness;
                        }
                        if (this.orientation_.FlipDirection)
                            thickness = -1 * thickness;

                        // Offsets in the XY plane with a tolerance of 0.0001.
                        var tmp = curveish.Offset(thickness, Vector3D.AxisZ, 0.0001, true) as Entity;

                        this.entities.Add(tmp);
                    }

                }

                base.FillEntities(this.entities);
            }

            public override float LineWeight => 7;

        }

        /// <summary>
        /// Shows the boundary entities unchanged, drawn with line weight 10.
        /// </summary>
        internal class BeamSideNodeView : ViewViewModel.BCSView
        {

            public BeamSideNodeView(
                string id, string lyrname, Entity ent, System.Drawing.Color color)
                : base(id, BCSType.Beam, lyrname, new List<Entity>() { ent }, color)
            {
            }
            protected override void FillEntities(System.Collections.Generic.List<Entity> model_entities)
            {
                this.entities.AddRange(model_entities);
                base.FillEntities(this.entities);
            }
            public override float LineWeight => 10;

        }

        #endregion
    }
}
