/*
 * Hosts a 2D CAD view spread over WPF drawing surfaces, one per WpfControlLayerOrder value (rear,
 * main, front). Each surface has its own map of which drawing layers it may draw. Entities are
 * added directly or mirrored from attached view model containers, and every change to them is
 * forwarded to all surfaces. SetControl registers surfaces by name. Only the MAIN surface is
 * stored in _mainControl, gets the default mouse handlers that forward to this class's public
 * handler fields, and answers layer queries, sorting, cursor and invalidation. Picking and zooming
 * walk Entities in world coordinates through the shared Transform.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RFCCollections;

namespace LORRAVIA
{
    public class CAD2DViewport
   {
        /// <summary>
        /// Which surface a WpfDrawingLayers plays; controlNameToOrder maps control names to these
        /// values, and MAIN is the fallback for unknown names.
        /// </summary>
        public enum WpfControlLayerOrder
        {
            REAR = 0,
            MAIN = 1,
            FRONT = 2
        }

        /// <summary>
        /// Pairs one drawing surface with its order value, its layer visibility map, and the
        /// foreground/background layers created for it by AddGridAndSpecialLayers.
        /// </summary>
        protected class WpfControlLayer
        {
            public readonly Dictionary<int, bool> layerCanDraw = new Dictionary<int, bool>(); // from layerDisplaySettings
            /// <summary>
            /// Snapshot filled by SetAllLayerCanDrawTemporarily and emptied by
            /// RestoreAllLayerCanDraw; calls must alternate, because a second temporary call would
            /// Add keys already present and throw ArgumentException.
            /// </summary>
            private Dictionary<int, bool> _layerCanDrawOld = new Dictionary<int, bool>();

            public WpfControlLayer(WpfControlLayerOrder id, WpfDrawingLayers _control)
            {
                control_id = id;
                control = _control;
            }
            /// <summary>
            /// Used by GetOrAddControlLayer when flags are set before any surface exists; control
            /// stays null until AddWpfDrawingLayer assigns it.
            /// </summary>
            public WpfControlLayer(WpfControlLayerOrder id)
            {
                control_id = id;
                control = null;
            }

            public WpfControlLayerOrder control_id { get; set; }
            public WpfDrawingLayers control { get; set; }
            public WpfLayerInfo foreground { get; set; }
            public WpfLayerInfo background { get; set; }

            // allows temporarily setting all layers to show/(not show), retains a private copy of current truth for later
            public void SetAllLayerCanDrawTemporarily(bool newVal)
            {
                // Iterates a copy because the loop writes back into layerCanDraw through the
                // indexer.
                foreach (KeyValuePair<int, bool> kvp in layerCanDraw.ToList())
                {
                    _layerCanDrawOld.Add(kvp.Key, kvp.Value);
                    layerCanDraw[kvp.Key] = newVal;
                }
            }
            // allows temporarily setting all layers after which user may restore the setup before SetAllLayerCanDrawTemporarily()
            public void RestoreAllLayerCanDraw()
            {
                foreach (KeyValuePair<int, bool> kvp in layerCanDraw.ToList())
                {
                    // Keys added after the snapshot have no saved value and keep whatever they
                    // hold now.
                    if (_layerCanDrawOld.ContainsKey(kvp.Key))
                    {
                        layerCanDraw[kvp.Key] = _layerCanDrawOld[kvp.Key];
                    }
                }
                // Emptying the snapshot lets the next temporary call Add the same keys again.
                _layerCanDrawOld.Clear();
            }
        }
        /// <summary>
        /// The MAIN surface, or null until SetControl registers one; GetEntityLayer, SetCursor, the
        /// Control property and SortEntities on a non-null list read it directly.
        /// </summary>
        protected WpfDrawingLayers _mainControl;
        /// <summary>
        /// Holds at most one entry per order value, because entries are only created through
        /// GetOrAddControlLayer.
        /// </summary>
        protected List<WpfControlLayer> _control_layers = new List<WpfControlLayer>();

        protected CAD2DViewContext _viewContext 
        { 
            get; set;
        }

        /// <summary>
        /// Raised by the default handlers attached to the main surface, so subscribers here see
        /// main-surface clicks and moves in the point form the surface reports.
        /// </summary>
        public CADHostMouseEventHandler LORRAVIAMouseLeftButtonDown;
        public CADHostMouseEventHandler LORRAVIAMouseLeftButtonUp;
        public CADHostMouseEventHandler LORRAVIAMouseRightButtonDown;
        public CADHostMouseEventHandler LORRAVIAMouseMove;
        public CADHostMouseEventHandler LORRAVIAMouseLeftButtonDoubleClick;
               
        /// <summary>
        /// Moves each rear or front layer off the MAIN surface: for rears = [5], REAR gets {5:
        /// true} and MAIN gets {5: false}. A layer id listed as both rear and front ends up drawn
        /// on REAR and FRONT but not on MAIN. Missing settings give empty lists and no change. Only
        /// the maps change here; the flags reach a surface when SetControl copies them or a
        /// temporary set/restore pushes them.
        /// </summary>
        public virtual void SetupViewControlLayers()
        {
            List<int> rears = _viewContext?.DisplaySettings?.GetRearLayers() ?? new List<int>();
            List<int> fronts = _viewContext?.DisplaySettings?.GetFrontLayers() ?? new List<int>();
            foreach (int layerId in rears)
            {
                SetLayerDraw(WpfControlLayerOrder.REAR, layerId, true);
                SetLayerDraw(WpfControlLayerOrder.MAIN, layerId, false);
            }
            foreach (int layerId in fronts)
            {
                SetLayerDraw(WpfControlLayerOrder.FRONT, layerId, true);
                SetLayerDraw(WpfControlLayerOrder.MAIN, layerId, false);
            }
        }

        private WpfControlLayer GetControlLayerFromControl(WpfDrawingLayers control)
        {
            // Returns null for a surface that is not registered; SingleOrDefault throws if two
            // entries hold the same control.
            return _control_layers.SingleOrDefault(x => x.control == control);
        }

        private WpfControlLayer GetOrAddControlLayer(WpfControlLayerOrder control_id)
        {
            if (_control_layers.Any(x => x.control_id == control_id))
            {
                return _control_layers.SingleOrDefault(x => x.control_id == control_id);
            }
            else
            {
                var control_layer = new WpfControlLayer(control_id);
                _control_layers.Add(control_layer);
                return control_layer;
            }
        }

        /// <summary>
        /// Inserts or updates the flag in the map only; an already attached surface is not told
        /// until the flags are pushed again.
        /// </summary>
        public void SetLayerDraw(WpfControlLayerOrder control_id, int layer_id, bool draw)
        {
            var wpf_layer = GetOrAddControlLayer(control_id);
            if (wpf_layer.layerCanDraw.ContainsKey(layer_id))
            {
                wpf_layer.layerCanDraw[layer_id] = draw;
            }
            else
            {
                wpf_layer.layerCanDraw.Add(layer_id, draw);
            }
        }

        /// <summary>
        /// Pushes every flag of every entry to its surface, so each entry in _control_layers needs
        /// an attached control when this runs.
        /// </summary>
        public void SetAllLayersDrawTemporarily(bool canDraw)
        {
            foreach (var c in _control_layers)
            {
                c.SetAllLayerCanDrawTemporarily(canDraw);
                foreach (KeyValuePair<int, bool> kvp in c.layerCanDraw)
                {
                    c.control.SetLayerCanDraw(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Puts back the snapshot from SetAllLayersDrawTemporarily and pushes the restored flags to
        /// each surface.
        /// </summary>
        public void RestoreAllLayerDrawInformation()
        {
            foreach (var c in _control_layers)
            {
                c.RestoreAllLayerCanDraw();
                foreach (KeyValuePair<int, bool> kvp in c.layerCanDraw)
                {
                    c.control.SetLayerCanDraw(kvp.Key, kvp.Value);
                }
            }
        }
        /// <summary>
        /// Applied on every surface so all of them keep the same layer assignment; GetEntityLayer
        /// reads only the main surface and depends on that agreement.
        /// </summary>
        public void SetEntityLayer(RFC2DEntity entity, int newLayer)
        {
            foreach (var control_layer in _control_layers )
            {
                control_layer.control.SetEntityLayer(entity, newLayer);
            }
        }
        public void SetEntityLayer(RFC2DEntity entity, int newLayer, int newSubPriority)
        {
            foreach (var control_layer in _control_layers)
            {
                control_layer.control.SetEntityLayer(entity, newLayer, newSubPriority);
            }
        }
        /// <summary>
        /// Answers from the main surface only, so a main surface must already be registered.
        /// </summary>
        public int GetEntityLayer(RFC2DEntity entity)
        {
            return _mainControl.GetEntityLayer(entity);
        }
        public int GetEntityLayer(RFC2DEntity entity, out int subPriority)
        {
            return _mainControl.GetEntityLayer(entity, out subPriority);
        }
        /// <summary>
        /// Reorders on every surface, keeping the stacking that SortEntities reads from the main
        /// surface the same on the others.
        /// </summary>
        public void MoveEntityUpDownInLayer(RFC2DEntity entity, bool moveUp)
        {
            foreach (var control_layer in _control_layers)
            {
                control_layer.control.MoveEntityUpDownInLayer(entity, moveUp);
            }
        }
        /// <summary>
        /// drawLayerDefault is set true only for the MAIN surface. Registering a second control for
        /// the same order replaces the control in the existing entry and keeps its flags.
        /// </summary>
        private void AddWpfDrawingLayer(WpfDrawingLayers control, WpfControlLayerOrder control_id)
        {
            control.drawLayerDefault = control_id == WpfControlLayerOrder.MAIN;
            var control_layer = GetOrAddControlLayer(control_id);
            control_layer.control = control;
        }

        /// <summary>
        /// Fans a redraw out from the main surface to its siblings. Calls coming from any other
        /// surface return at once, so a sibling's own redraw does not start another fan-out.
        /// </summary>
        public void DrawSiblings(WpfLayerInfo.ChangeType change, WpfDrawingLayers sender)
        {
            if (sender != _mainControl) return;

            foreach (var c in _control_layers.Where(x=>x.control != sender))
            {
                c.control?.Draw(change);
            }
        }

        public bool ShouldToggleAntiAliasing { get; set; }
        public Func<System.Windows.Input.Cursor> GetCursorAction {  get; set; }
        public void SetCursor(System.Windows.Input.Cursor newCursor)
        {
            // Requires a registered main surface.
            _mainControl.CurrentCursor = newCursor;
        }

        public UIElement Control 
        { 
            get
            {
                return _mainControl;
            }
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException, and a null name throws
        /// ArgumentNullException; both are caught, so the surface is treated as MAIN. The surface
        /// is added to _control_layers first so that GetControlLayerFromControl below can find it.
        /// </summary>
        internal virtual void SetControl(WpfDrawingLayers newDrawingLayers, string controlName = "")
        {
            WpfControlLayerOrder control_id = WpfControlLayerOrder.MAIN;
            try
            {
                control_id = controlNameToOrder[controlName];
            }
            catch
            {
                // use defaults otherwise
            }

            bool this_is_the_main_control = control_id == WpfControlLayerOrder.MAIN;

            if (newDrawingLayers != null)
            {
                AddWpfDrawingLayer(newDrawingLayers, control_id);
            }

            // Registering a MAIN surface first strips the default handlers from the old one;
            // passing null for a MAIN name just detaches the current main surface.
            if (this_is_the_main_control)
            {
                if (_mainControl != null)
                {
                    UnsubscribeAllEvents(_mainControl);
                    _mainControl = null;
                }
            }

            if (newDrawingLayers != null)
            {
                var control_layer = GetControlLayerFromControl(newDrawingLayers);
                // Gives the surface its own foreground and background layers, with the grid drawn
                // on the background.
                AddGridAndSpecialLayers(control_layer);
                if (this_is_the_main_control)
                {
                    SubscribeDefaultEvents(newDrawingLayers);
                    _mainControl = newDrawingLayers;
                }
                // All surfaces share the one Transform, so panning and zooming stay in step across
                // them.
                newDrawingLayers.Transform = Transform;
                // Copies the flags that may have been set earlier, for example by
                // SetupViewControlLayers, onto the surface now that it exists.
                foreach (var l in control_layer.layerCanDraw)
                {
                    newDrawingLayers.SetLayerCanDraw(l.Key, l.Value);
                }
            }
        }
        /// <summary>
        /// Must contain the surface names before SetControl is called, otherwise every surface
        /// lands on MAIN.
        /// </summary>
        public Dictionary<string,WpfControlLayerOrder> controlNameToOrder { get; set;} = new Dictionary<string, WpfControlLayerOrder>();
        
        public LORRAVIAObservableCollection<RFC2DEntity> Entities { get; } = new LORRAVIAObservableCollection<RFC2DEntity>();

        /// <summary>
        /// The listener is hooked only when Workspace.This implements ITransformChangedListener.
        /// The grid is built before the context constructor assigns _viewContext, so it always
        /// receives the unset value. It starts hidden, has a minimum automatic spacing of 0.0625 on
        /// both axes, and its visual changes redraw the background layers.
        /// </summary>
        public CAD2DViewport()
        {
            Transform = new DBTransform();
            if (Workspace.This is ITransformChangedListener This)
            {
                Transform.NotifyTransformChanged += This.TransformChanged;
            }
            Grid = new ViewportGridEntity(_viewContext)
            {
                IsVisible = false // retain the setting but don't draw it until it's been decided to do so.
            };
            Grid.SetMinAutoGridSpacing(new LORRAVIA2DDimensions(0.0625, 0.0625));
            Grid.EntityVisualizationChanged += OnGridRulersEntityVisualizationChanged;

            Entities.CollectionChangedCondensed += OnEntitiesCollectionChanged;
        }

        public CAD2DViewport(CAD2DViewContext context)
            : this()
        {
            _viewContext = context;
        }

        /// <summary>
        /// Only subscribes; view models reach Entities when the container raises its condensed
        /// change event, and DetachViewModelContainer removes the same handler.
        /// </summary>
        public void AttachViewModelContainer(CAD2DViewModelContainer viewModelContainer)
        {
            viewModelContainer.ViewModelsCollectionChangedCondensed += OnViewModelCollectionChanged;
        }

        public void DetachViewModelContainer(CAD2DViewModelContainer viewModelContainer)
        {
            viewModelContainer.ViewModelsCollectionChangedCondensed -= OnViewModelCollectionChanged;
        }

        public virtual void AddEntity(RFC2DEntity newEntity)
        {
            Entities.Add(newEntity);
        }
        public virtual void RemoveEntity(RFC2DEntity newEntity)
        {
            Entities.Remove(newEntity);
        }
        public virtual void ForceEntitiesNotification()
        {
            Entities.ForceNotification();
        }

        /// <summary>
        /// Added entities get their visualization handler hooked and a drawing layer on every
        /// attached surface; removed entities are unhooked and their layers removed. Surfaces with
        /// no control yet are skipped by the null-conditional call.
        /// </summary>
        private void OnEntitiesCollectionChanged(object sender, CondensedCollectionChangedEventArgs args)
        {
            foreach (var entity in args.AddedItems.OfType<RFC2DEntity>())
            {
                entity.EntityVisualizationChanged += OnEntityVisualizationChanged;

                foreach (var control_layer in _control_layers)
                {
                    control_layer.control?.AddLayerForEntity(entity);
                }
            }

            foreach (var entity in args.RemovedItems.OfType<RFC2DEntity>())
            {
                entity.EntityVisualizationChanged -= OnEntityVisualizationChanged;
                foreach (var control_layer in _control_layers)
                {
                    control_layer.control?.RemoveLayerForEntity(entity);
                }
            }
        }

        /// <summary>
        /// The sender is cast to RFC2DEntity; this handler is only hooked on entities in
        /// OnEntitiesCollectionChanged.
        /// </summary>
        private void OnEntityVisualizationChanged(object sender)
        {
            foreach (var control_layer in _control_layers)
            {
                control_layer.control?.RedrawEntity((RFC2DEntity)sender);
            }
        }

        /// <summary>
        /// Redraws every entity the view model shows, on each attached surface.
        /// </summary>
        private void OnViewModelGeometryChanged(object sender) // sender would be an IRFC2DViewModel
        {
            foreach (var control_layer in _control_layers)
            {
                control_layer.control?.RedrawEntities(((IRFC2DViewModel)sender).ViewedEntities);
            }
        }

        /// <summary>
        /// Mirrors a view model's own entity changes into Entities, which in turn updates the
        /// surfaces through OnEntitiesCollectionChanged.
        /// </summary>
        private void OnViewedGeometryCollectionChanged(object sender, CondensedCollectionChangedEventArgs args)
        {
            Entities.AddRange(args.AddedItems.OfType<RFC2DEntity>());
            Entities.RemoveRange(args.RemovedItems.OfType<RFC2DEntity>());
        }
        /// <summary>
        /// The current entities are copied in before the handlers are hooked, so the handlers only
        /// handle later changes.
        /// </summary>
        private void LinkNewViewModel(IRFC2DViewModel viewModel)
        {

            viewModel.ViewedEntities.ForceNotification();
            Entities.AddRange(viewModel.ViewedEntities);

            viewModel.ViewedEntities.CollectionChangedCondensed += OnViewedGeometryCollectionChanged;
            viewModel.ViewedGeometryChanged += OnViewModelGeometryChanged;
        }

        /// <summary>
        /// Undoes LinkNewViewModel: its entities leave Entities and both handlers are removed.
        /// </summary>
        private void DetachRemovedViewModel(IRFC2DViewModel viewModel)
        {
            viewModel.ViewedEntities.ForceNotification();
            Entities.RemoveRange(viewModel.ViewedEntities);
            viewModel.ViewedEntities.CollectionChangedCondensed -= OnViewedGeometryCollectionChanged;
            viewModel.ViewedGeometryChanged -= OnViewModelGeometryChanged;
        }

        protected virtual void OnViewModelCollectionChanged(object sender, CondensedCollectionChangedEventArgs args)
        {
                        
            foreach(IRFC2DViewModel viewModel in args.AddedItems.OfType<IRFC2DViewModel>())
            {
                LinkNewViewModel(viewModel);
            }

            foreach (IRFC2DViewModel viewModel in args.RemovedItems.OfType<IRFC2DViewModel>())
            {
                DetachRemovedViewModel(viewModel);
            }
        }

        /// <summary>
        /// Returns the pair as (foreground, background); AddGridAndSpecialLayers deconstructs it in
        /// that order.
        /// </summary>
        protected Tuple<WpfLayerInfo, WpfLayerInfo> AddForegroundBackgroundLayers(WpfDrawingLayers layers)
        {
            var foreground = layers.AddLayer(Int32.MaxValue, null);
            var background = layers.AddLayer(2, null);
            return new Tuple<WpfLayerInfo, WpfLayerInfo>(foreground, background);
        }

        public ViewportGridEntity Grid { get; protected set; }
        public ViewportRulersEntity Rulers { get; protected set; }

        /// <summary>
        /// A grid change redraws each surface's background layer and a rulers change its foreground
        /// layer; other senders are ignored.
        /// </summary>
        protected void OnGridRulersEntityVisualizationChanged(object sender)
        {
            if (sender is ViewportGridEntity)
            {
                foreach (var control_layer in _control_layers)
                {
                    control_layer.control?.RedrawLayer(control_layer.background);
                }
            }
            else if (sender is ViewportRulersEntity)
            {
                foreach (var control_layer in _control_layers)
                {
                    control_layer.control?.RedrawLayer(control_layer.foreground);
                }
            }
        }

        /// <summary>
        /// Without a Grid no special layers are made, and the foreground and background stay null.
        /// Only the background gets a draw delegate here.
        /// </summary>
        protected virtual void AddGridAndSpecialLayers(WpfControlLayer control_layer)
        {
            if (Grid != null) // then add layer at specific priority
            {                
                (control_layer.foreground, control_layer.background) = this.AddForegroundBackgroundLayers(control_layer.control);
                control_layer.background.SetDrawDelegate(Grid.Draw);
            }
        }

        /// <summary>
        /// Removes the grid handler that the constructor added.
        /// </summary>
        private void RemoveGridAndRulers()
        {
            Grid.EntityVisualizationChanged -= OnGridRulersEntityVisualizationChanged;
        }

        /// <summary>
        /// Returns a reference to the surface's delegate field itself, so callers can += and -= on
        /// it directly. An unlisted type throws ArgumentException.
        /// </summary>
        private ref CADHostMouseEventHandler GetControlEvent(WpfDrawingLayers layers, eCADHostMouseEventType type)
        {
            switch (type)
            {
                case eCADHostMouseEventType.MouseLeftButtonDown:
                    return ref layers.LORRAVIAMouseLeftButtonDown;
                case eCADHostMouseEventType.MouseLeftButtonUp:
                    return ref layers.LORRAVIAMouseLeftButtonUp;
                case eCADHostMouseEventType.MouseRightButtonDown:
                    return ref layers.LORRAVIAMouseRightButtonDown;
                case eCADHostMouseEventType.MouseMove:
                    return ref layers.LORRAVIAMouseMove;
                case eCADHostMouseEventType.MouseLeftButtonDoubleClick:
                    return ref layers.LORRAVIAMouseLeftButtonDoubleClick;
                default:
                    throw new ArgumentException("Invalid type");
            }
        }

        /// <summary>
        /// Each call builds a new delegate, but delegates compare equal on target and method, so
        /// the result can be removed with -= and compared in IsOverriden.
        /// </summary>
        private CADHostMouseEventHandler GetDefaultEvent(eCADHostMouseEventType type)
        {
            switch (type)
            {
                case eCADHostMouseEventType.MouseLeftButtonDown:
                    return OnDrawingLayersLeftButtonDownDefault;
                case eCADHostMouseEventType.MouseLeftButtonUp:
                    return OnDrawingLayersLeftButtonUpDefault;
                case eCADHostMouseEventType.MouseRightButtonDown:
                    return OnDrawingLayersRightButtonDownDefault;
                case eCADHostMouseEventType.MouseMove:
                    return OnDrawingLayersMouseMoveDefault;
                case eCADHostMouseEventType.MouseLeftButtonDoubleClick:
                    return OnDrawingLayersLeftButtonDoubleClickDefault;
                default:
                    throw new ArgumentException("Invalid type");
            }
        }

        public void ResubscibeDefaultEvents()
        {
            if (_mainControl != null) SubscribeDefaultEvents(_mainControl);
        }
        public void UnsubscribeDefaultEvents()
        {
            if (_mainControl != null) UnsubscribeAllEvents(_mainControl);
        }


        /// <summary>
        /// Double-click is left out, so its default handler is only attached through
        /// RemoveEventOverride or invoked by callBaseMouseEvent.
        /// </summary>
        protected void SubscribeDefaultEvents(WpfDrawingLayers layers)
        {
            SubscribeDefaultEvent(layers, eCADHostMouseEventType.MouseLeftButtonDown);            
            SubscribeDefaultEvent(layers, eCADHostMouseEventType.MouseLeftButtonUp);
            SubscribeDefaultEvent(layers, eCADHostMouseEventType.MouseRightButtonDown);
            SubscribeDefaultEvent(layers, eCADHostMouseEventType.MouseMove);
        }

        /// <summary>
        /// Removes only the first handler in the invocation list: for [default, X] it removes the
        /// default and X stays subscribed.
        /// </summary>
        protected void UnsubscribeEvent(WpfDrawingLayers layers, eCADHostMouseEventType type)
        {
            ref var control_event = ref GetControlEvent(layers, type);
            if (control_event == null) return;
            var invokeList = control_event.GetInvocationList();   
            control_event -= invokeList[0] as CADHostMouseEventHandler;
        }

        /// <summary>
        /// Does nothing if any handler is already attached, which keeps an override in place and
        /// prevents a duplicate default.
        /// </summary>
        protected void SubscribeDefaultEvent(WpfDrawingLayers layers, eCADHostMouseEventType type)
        {
            ref var control_event = ref GetControlEvent(layers, type);
            if (control_event != null) return;
            var handler = GetDefaultEvent(type);
            if (handler != null) control_event += handler;
        }

        /// <summary>
        /// Covers the same four events as SubscribeDefaultEvents, each losing only its first
        /// handler.
        /// </summary>
        protected void UnsubscribeAllEvents(WpfDrawingLayers layers)
        {
            UnsubscribeEvent(layers, eCADHostMouseEventType.MouseLeftButtonDown);
            UnsubscribeEvent(layers, eCADHostMouseEventType.MouseLeftButtonUp);
            UnsubscribeEvent(layers, eCADHostMouseEventType.MouseRightButtonDown);
            UnsubscribeEvent(layers, eCADHostMouseEventType.MouseMove);
        }

        /// <summary>
        /// Throws unless the event is empty or holds exactly the default. The default is then
        /// removed (a no-op if absent) and newHandler added, so the event ends holding only
        /// newHandler.
        /// </summary>
        private void OverrideDefaultEvent(WpfDrawingLayers layers, eCADHostMouseEventType type, CADHostMouseEventHandler newHandler)
        {
            if (IsOverriden(layers, type)) throw new ArgumentException("Already overriden.");

            ref var control_event = ref GetControlEvent(layers, type);
            switch (type)
            {
                case eCADHostMouseEventType.MouseLeftButtonDown:
                    control_event -= OnDrawingLayersLeftButtonDownDefault;
                    break;
                case eCADHostMouseEventType.MouseLeftButtonUp:
                    control_event -= OnDrawingLayersLeftButtonUpDefault;
                    break;
                case eCADHostMouseEventType.MouseRightButtonDown:
                    control_event -= OnDrawingLayersRightButtonDownDefault;
                    break;
                case eCADHostMouseEventType.MouseMove:
                    control_event -= OnDrawingLayersMouseMoveDefault;
                    break;
                case eCADHostMouseEventType.MouseLeftButtonDoubleClick:
                    control_event -= OnDrawingLayersLeftButtonDoubleClickDefault;
                    break;
            }
            control_event += newHandler;
        }

        private bool IsOverriden(WpfDrawingLayers layers, eCADHostMouseEventType type)
        {
            // Compares the whole delegate now held by the event with a fresh default delegate;
            // delegate equality matches on the same target and method, so a list holding the
            // default plus another handler also counts as overridden.
            // An event with no handler at all is not overridden.
            var control_event = GetControlEvent(layers, type);
            return control_event != null && control_event != GetDefaultEvent(type);
        }

        /// <summary>
        /// For an event holding only override X, the list goes from [X] to empty and then to
        /// [default].
        /// </summary>
        private void RemoveEventOverride(WpfDrawingLayers layers, eCADHostMouseEventType type)
        {
            UnsubscribeEvent(layers, type);
            ref var control_event = ref GetControlEvent(layers, type);
            control_event += GetDefaultEvent(type);
        }

        /// <summary>
        /// Each of the four events loses its first handler and gets the default only if it is then
        /// empty; an event that held two handlers keeps the second and gets no default.
        /// </summary>
        private void RemoveAllEventOverrides(WpfDrawingLayers layers)
        {
            UnsubscribeAllEvents(layers);
            SubscribeDefaultEvents(layers);
        }

        /// <summary>
        /// Each default handler forwards the surface's point to the matching public field, if
        /// anyone subscribed.
        /// </summary>
        private void OnDrawingLayersLeftButtonDownDefault(Point pt)
        {
            this.LORRAVIAMouseLeftButtonDown?.Invoke(pt);
        }
        private void OnDrawingLayersLeftButtonUpDefault(Point pt)
        {
            this.LORRAVIAMouseLeftButtonUp?.Invoke(pt);
        }
        private void OnDrawingLayersLeftButtonDoubleClickDefault(Point pt)
        {
            this.LORRAVIAMouseLeftButtonDoubleClick?.Invoke(pt);
        }
        private void OnDrawingLayersRightButtonDownDefault(Point pt)
        {
            this.LORRAVIAMouseRightButtonDown?.Invoke(pt);
        }        
        private void OnDrawingLayersMouseMoveDefault(Point pt)
        {
            this.LORRAVIAMouseMove?.Invoke(pt);
        }
        public void Invalidate(bool forceImmediate = false)
        {
            // Only the main surface is invalidated; without one this does nothing.
            _mainControl?.InvalidateViewport(forceImmediate);
        }

        public virtual DBTransform Transform { get; protected set; }

        /// <summary>
        /// Unions the extents of every visible entity. If the result has any NaN or infinite
        /// coordinate, DBTransform.DefaultExtents is used instead, and the view is zoomed to it and
        /// redrawn.
        /// </summary>
        public void ZoomFitAll()
        {
            var rect = new LORRAVIA2DRect(true);
            foreach(var entity in Entities)
            {
                if (!entity.IsVisible) continue;
                rect.ExpandToContain(entity.Extents());
            }
            if (rect.AnyNaN() || rect.AnyInfinity()) rect = DBTransform.DefaultExtents;
            Transform.zoom_extents(rect.TopLeft(), rect.BottomRight(), true);
            this.Invalidate();
        }
        /// <summary>
        /// Same as ZoomFitAll but limited to entities that are both visible and selected.
        /// </summary>
        public void ZoomFitSelected()
        {
            var rect = new LORRAVIA2DRect(true);
            foreach (var entity in Entities)
            {
                if (!entity.IsVisible) continue;
                if (!entity.IsSelected) continue;
                rect.ExpandToContain(entity.Extents());
            }
            if (rect.AnyNaN() || rect.AnyInfinity()) rect = DBTransform.DefaultExtents;
            Transform.zoom_extents(rect.TopLeft(), rect.BottomRight(), true);
            this.Invalidate();
        }

        /// <summary>
        /// Uses the main surface's layer comparer, so result order follows the main surface's
        /// stacking.
        /// </summary>
        public virtual void SortEntities(ref List<RFC2DEntity> foundEntities)
        {
            foundEntities?.Sort((x, y) => _mainControl.EntityLayerCompare(x, y));
        }
        /// <summary>
        /// The first entity after sorting, or null when nothing is hit.
        /// </summary>
        public RFC2DEntity GetEntityAtPoint(Point pt) => GetEntitiesAtPoint(pt).FirstOrDefault();

        public List<RFC2DEntity> GetEntitiesAtPoint(Point pt)
        {
            // The point becomes a world pick box, and insideOnly is false so crossing the box
            // counts as a hit.
            var result = GetEntitiesInsideRect(Transform.GetWorldPickBoxFromWorldPoint(pt), false);
            SortEntities(ref result);
            return result;
        }
        public List<RFC2DEntity> GetEntitiesInsideRect(LORRAVIA2DRect searchRect, bool insideOnly, bool includeInvisible = false, bool sort = true)
        {
            var results = new List<RFC2DEntity>();
            foreach (var entity in Entities)
            {
                if (includeInvisible || entity.IsVisible)
                {
                    // Each entity adds at most one result: the entity named by its first crossing.
                    var crossings = entity.Crosses(searchRect, insideOnly);
                    if (crossings != null && crossings.Any()) results.Add(crossings.First().Entity);
                }
            }
            if (sort) SortEntities(ref results);
            return results;

        }

        
        /// <summary>
        /// Searches a copy of Entities taken now.
        /// </summary>
        public List<EntityIntersectionContext> FindIntersections(Point pointToSearch) => FindIntersections(Entities.ToList(), pointToSearch);
        public List<EntityIntersectionContext> FindIntersections(List<RFC2DEntity> entitiesToSearch, Point pointToSearch) => FindIntersections(entitiesToSearch, Transform.GetWorldPickBoxFromWorldPoint(pointToSearch), false);
        /// <summary>
        /// Unlike GetEntitiesInsideRect, keeps every crossing an entity reports and does no
        /// sorting.
        /// </summary>
        public static List<EntityIntersectionContext> FindIntersections(List<RFC2DEntity> entitiesToSearch, LORRAVIA2DRect searchRect, bool insideOnly, bool includeInvisible = false)
        {
            var results = new List<EntityIntersectionContext>();
            foreach (var entity in entitiesToSearch)
            {
                if (includeInvisible || entity.IsVisible)
                {
                    var crossings = entity.Crosses(searchRect, insideOnly);
                    if (crossings != null && crossings.Any()) results.AddRange(crossings);
                }
            }
            return results;

        }

        CAD2DViewportControllerContainer _controllers = null;
        /// <summary>
        /// Built on first access. The context's lambdas read _mainControl when they run, not when
        /// built, so they follow later main-surface changes but need one to exist at call time.
        /// </summary>
        public CAD2DViewportControllerContainer Controllers 
        { 
            get
            {
                if (_controllers == null)
                {
                    _controllers = new CAD2DViewportControllerContainer(this, GetControlEventContext());
                }
                return _controllers;
            }
        }

        private CAD2DViewportEventContext GetControlEventContext()
        {
            return new CAD2DViewportEventContext(
                overrideMouseEvent: (eCADHostMouseEventType type, CADHostMouseEventHandler newHandler) => OverrideDefaultEvent(_mainControl, type, newHandler),
                callBaseMouseEvent: (eCADHostMouseEventType type, CADHostMouseEventArgs args) => {
                    // Runs the default forwarding handler directly, so the public handler fields
                    // are raised even while the event is overridden.
                    GetDefaultEvent(type).Invoke(args.clickPoint);
                },
                isEventOverriden: (eCADHostMouseEventType type) => IsOverriden(_mainControl, type),
                removeOverrides: () => RemoveAllEventOverrides(_mainControl)
            );
        }
    }
}
