/*
 * Turns a box pick in an Eyeshot viewport layout into selection hits at entity, face, edge or
 * vertex level. BoxSelect sets the layout's select mode from the active filter, runs the pick, and
 * converts the resulting buffers into model hits for the active pieces. process_visible_selection
 * drives the pick. In sub-select mode it re-runs the base pick three times per hit sub-selectable,
 * changing SearchLevel between runs. get_entities_from_back_buffer files each pass's ids into the
 * face, edge or vertex buffer and returns no whole entities. The SearchLevel field, the one-shot
 * SSBufForSearch and _process_subselectables are shared state across these calls, so the order of
 * the passes matters.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using static devDept.Eyeshot.Environment;
using System;
using Eyeshot3DView;

namespace Render
{
    public class Selection
    {
        /// <summary>
        /// The mode is set by BoxSelect. The processing flag is raised only while
        /// process_visible_selection runs its sub-select passes.
        /// </summary>
        bool _is_subselect_mode = false;
        bool _process_subselectables = false;
        /// <summary>
        /// Registered sub-selectables keyed by UID. Each has its SelectSubState cleared at the
        /// start of every processed selection.
        /// </summary>
        private Dictionary<string, ISubSelectable> _uid_to_subselectable = new Dictionary<string, ISubSelectable>();


        /// <summary>
        /// Read through SSBufForSearch, which empties it on read.
        /// </summary>
        private ISubSelectable _subselectable_buffer;

        /// <summary>
        /// Stays null until an entity-mode selection has been processed, so SelectedEntityBuffer
        /// can be null.
        /// </summary>
        private Entity[] _entbuf;

        public bool isForceRemoveFromSelection { get; set; } = false;

        public RegionDrawMode region_draw_mode { get; set; } = RegionDrawMode.Rectangle;

        /// <summary>
        /// Get SelectionBehaviour according to currently pressed keyboard keys.
        /// </summary>
        public LORRAVIA.SelectionBehaviour get_selection_behaviour()
        {
            // Reads the WPF keyboard state at the moment of the call, not when the pick started.
            bool ctrl = Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control);
            bool alt = Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Alt);
            bool shift = Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift);

            // Alt with Shift or Ctrl removes, and this check comes before the plain Ctrl and Shift
            // cases. With no modifier held, isForceRemoveFromSelection turns the default SET
            // into UNSET.
            if (alt && (shift || ctrl))
            {
                return LORRAVIA.SelectionBehaviour.UNSET;
            }
            else if (ctrl)
            {
                return LORRAVIA.SelectionBehaviour.TOGGLE;
            }
            else if (shift)
            {
                return LORRAVIA.SelectionBehaviour.COMPONENT;
            }

            if (!isForceRemoveFromSelection)
            {
                return LORRAVIA.SelectionBehaviour.SET;
            }
            else
                return LORRAVIA.SelectionBehaviour.UNSET;
        }

        /// <summary>
        /// Uses the layout's own Selection for the mode switch and the buffers. A filter level
        /// outside ENTITY, FACE, EDGE, VERTEX and ANY returns before any pick or change.
        /// </summary>
        public static void BoxSelect(System.Drawing.Rectangle rect, LORRAVIA.SelectionBehaviour behaviour, BaseViewportLayout vl, LORRAVIA.ActivePieces ap)
        {
            var active_viewport = vl;
            if(active_viewport == null || ap == null) { return; }

            var active_filter = ap.EntityLevelSelectionFilter;
            if(active_filter == LORRAVIA.EntityLevel.ENTITY)
            {
                active_viewport.Selection.SwitchToEntitySelectMode();
            }
            else if(active_filter == LORRAVIA.EntityLevel.FACE || active_filter == LORRAVIA.EntityLevel.EDGE || active_filter == LORRAVIA.EntityLevel.VERTEX || active_filter == LORRAVIA.EntityLevel.ANY)
            {
                active_viewport.Selection.SwitchToSubSelectMode();
            }
            else
            {
                return;
            }

            active_viewport.ProcessSelectionVisibleOnly(rect, false, false, new SelectionChangedEventArgs(active_viewport), true, false);

            if (behaviour == LORRAVIA.SelectionBehaviour.SET)
            {
                // SET clears only after the pick, so the pick runs against the current scene
                // state.
                ap.ClearSelection(active_viewport);
            }

            List<LORRAVIA.ISelectableEntityModel> model_hits = new List<LORRAVIA.ISelectableEntityModel>();
            if(active_filter == LORRAVIA.EntityLevel.ENTITY)
            {
                if(active_viewport.Selection.SelectedEntityBuffer != null)
                {
                    // Maps each hit entity to its EntityData model. An EntityPiece is replaced by
                    // its ViewIndependentNode, and entities without a selectable model are
                    // dropped.
                    model_hits.AddRange(active_viewport.Selection.SelectedEntityBuffer.Select(ent => 
                    {
                        var data = ent.EntityData as LORRAVIA.ISelectableEntityModel;
                        if(data is LORRAVIA.EntityPiece piece)
                        {
                            data = piece.ViewIndependentNode;
                        }
                        return data;
                    }).Where(s => s != null));
                }
            }
            else
            {
                if(active_filter == LORRAVIA.EntityLevel.FACE || active_filter == LORRAVIA.EntityLevel.ANY)
                {
                    // Each batch pairs a sub-selectable with ids. A batch of (node, [3, 7])
                    // becomes two FACE pieces, ids 3 and 7. Batches whose sub-selectable is not an
                    // IGeometryNode are skipped.
                    foreach(var batch in active_viewport.Selection.SelectedFaceBuffer)
                    {
                        if(batch.Item1 is LORRAVIA.IGeometryNode node && batch.Item2 != null)
                        {
                            model_hits.AddRange(batch.Item2.Select(id => new LORRAVIA.EntityPiece(node.GeometryNode, LORRAVIA.EntityLevel.FACE, id)));
                        }
                    }
                }
                // Under ANY, face, edge and vertex hits all go into the same list.
                if (active_filter == LORRAVIA.EntityLevel.EDGE || active_filter == LORRAVIA.EntityLevel.ANY)
                {
                    foreach (var batch in active_viewport.Selection.SelectedEdgeBuffer)
                    {
                        if (batch.Item1 is LORRAVIA.IGeometryNode node && batch.Item2 != null)
                        {
                            model_hits.AddRange(batch.Item2.Select(id => new LORRAVIA.EntityPiece(node.GeometryNode, LORRAVIA.EntityLevel.EDGE, id)));
                        }
                    }
                }
                if(active_filter == LORRAVIA.EntityLevel.VERTEX || active_filter == LORRAVIA.EntityLevel.ANY)
                {
                    foreach (var batch in active_viewport.Selection.SelectedVertBuffer)
                    {
                        if (batch.Item1 is LORRAVIA.IGeometryNode node && batch.Item2 != null)
                        {
                            model_hits.AddRange(batch.Item2.Select(id => new LORRAVIA.EntityPiece(node.GeometryNode, LORRAVIA.EntityLevel.VERTEX, id)));
                        }
                    }
                }
            }

            // The behaviour chosen by the caller, such as SET, TOGGLE or UNSET, is applied to the
            // collected hits on the active pieces.
            ap.modifyGeometrySelectionWithHit(behaviour, model_hits,active_viewport);
        }

        public void SwitchToSubSelectMode()
        {
            _is_subselect_mode = true;
        }
        public void SwitchToEntitySelectMode()
        {
            _is_subselect_mode = false;
        }
        /// <summary>
        /// True only inside process_visible_selection's sub-select loop, and only after
        /// SwitchToSubSelectMode.
        /// </summary>
        public bool CanSelectSub => _process_subselectables && _is_subselect_mode;
        public void AddSelectableSub(ISubSelectable ss)
        {
            // A UID already present is ignored, so the first object registered under a UID stays.
            if (_uid_to_subselectable == null || ss == null || ss.UID == null) { return; }
            if (!_uid_to_subselectable.ContainsKey(ss.UID))
            {
                _uid_to_subselectable.Add(ss.UID, ss);
            }
        }
        public void RemoveSelectableSub(ISubSelectable ss)
        {
            if (_uid_to_subselectable == null || ss == null || ss.UID == null) { return; }
            if (_uid_to_subselectable.ContainsKey(ss.UID))
            {
                _uid_to_subselectable.Remove(ss.UID);
            }
        }
        public void ClearSelectableSubs()
        {
            _uid_to_subselectable?.Clear();
        }
        /// <summary>
        /// Each read returns the stored value and clears it, so every back-buffer search needs a
        /// fresh assignment. A second read yields null.
        /// </summary>
        public ISubSelectable SSBufForSearch
        {
            get
            {
                var temp = _subselectable_buffer;
                _subselectable_buffer = null;
                return temp;
            }
            set { _subselectable_buffer = value; }
        }

        public SearchLevel SearchLevel { get; set; } = SearchLevel.None;
        /// <summary>
        /// Tuples of (sub-selectable, ids) filled per search pass and cleared at the start of each
        /// sub-select processing.
        /// </summary>
        readonly List<(ISubSelectable, int[])> _fbuf = new List<(ISubSelectable, int[])>();
        public IReadOnlyCollection<(ISubSelectable, int[])> SelectedFaceBuffer { get { return _fbuf; } }
        readonly List<(ISubSelectable, int[])> _ebuf = new List<(ISubSelectable, int[])>();
        public IReadOnlyCollection<(ISubSelectable, int[])> SelectedEdgeBuffer { get { return _ebuf; } }
        readonly List<(ISubSelectable, int[])> _vbuf = new List<(ISubSelectable, int[])>();
        public IReadOnlyCollection<(ISubSelectable, int[])> SelectedVertBuffer { get { return _vbuf; } }
        public IReadOnlyCollection<Entity> SelectedEntityBuffer { get { return _entbuf; } }

        /// <summary>
        /// Clears sub-selection flags, runs the base pick, and unmarks picked entities. Then it
        /// either stores the entities or runs the three sub-level passes per hit.
        /// </summary>
        public void process_visible_selection(BaseViewportLayout viewport_layout, System.Drawing.Rectangle rect, bool first_only, bool invert, SelectionChangedEventArgs args, bool selectable_only = true, bool temporary_selection = false)
        {
            //상태 초기화
            foreach (var props in _uid_to_subselectable)
            {
                ISubSelectable ss = props.Value;
                if (ss != null)
                {
                    ss.SelectSubState = false;
                }
            }
            viewport_layout.base_process_visible_selection_visible_only(rect, first_only, invert, args, selectable_only, temporary_selection);
            // Without event args there are no added items to process.
            if(args == null) { return; }

            //엔티티 선택 상태 초기화
            foreach (var added in args.AddedItems)
            {
                // Picked entities are unmarked, so the result lives in the buffers rather than in
                // entity Selected flags.
                if (added.Item is Entity entity)
                {
                    entity.Selected = false;
                }
            }

            if (!_is_subselect_mode)
            {
                // Entity mode keeps one entry per added item and skips the sub-level passes and
                // buffer clearing.
                _entbuf = args.AddedItems.Select(sel => sel.Item as Entity).ToArray();
                return;
            }

            //서브 선택 시 선택 대상을 중복처리하지 않도록 함.
            _fbuf.Clear();
            _ebuf.Clear();
            _vbuf.Clear();
            // Raising the flag makes CanSelectSub true for the back-buffer searches below.
            // Suspending selection colouring covers all the passes.
            _process_subselectables = true;
            viewport_layout.SuspendSetColorForSelection = true;
            // Snapshots the added items, because each pass below reuses the same args.
            foreach (ISubSelectable ss in args.AddedItems.Select(added => added?.Item as ISubSelectable).ToArray())
            {
                if (ss != null)
                {
                    //Face 검색
                    ss.SelectSubState = true;
                    // Only this sub-selectable is flagged for each pass. The order Face, Edge,
                    // Vert matters: face and edge ids set a search filter on the sub-selectable
                    // before the next pass.
                    viewport_layout.UpdateVisibleSelection();
                    SearchLevel = SearchLevel.Face;
                    // Passes run as temporary selections, and each pass's ids arrive through
                    // get_entities_from_back_buffer under the current SearchLevel.
                    viewport_layout.base_process_visible_selection_visible_only(rect, first_only, invert, args, selectable_only, true);
                    viewport_layout.UpdateVisibleSelection();

                    //Edge 검색
                    SearchLevel = SearchLevel.Edge;
                    viewport_layout.base_process_visible_selection_visible_only(rect, first_only, invert, args, selectable_only, true);
                    viewport_layout.UpdateVisibleSelection();

                    //Vert 검색
                    SearchLevel = SearchLevel.Vert;
                    viewport_layout.base_process_visible_selection_visible_only(rect, first_only, invert, args, selectable_only, true);
                    viewport_layout.UpdateVisibleSelection();

                    //상태 초기화
                    SearchLevel = SearchLevel.None;
                    // Resetting SearchLevel to None makes any later back-buffer search in sub mode
                    // file nothing.
                    ss.SelectSubState = false;
                }
            }
            // Restores colouring and drops CanSelectSub, so later back-buffer reads pass straight
            // through.
            viewport_layout.SuspendSetColorForSelection = false;
            _process_subselectables = false;
        }

        public int[] get_entities_from_back_buffer(BaseViewportLayout viewport_layout, Viewport viewport, byte[] rgbValues, int stride, int bpp, System.Drawing.Rectangle selectionBox, bool firstOnly)
        {
            // Outside the sub-select loop this is a plain passthrough to the layout's base search.
            if (!CanSelectSub)
            {
                return viewport_layout.base_get_visible_entities_from_back_buffer(viewport, rgbValues, stride, bpp, selectionBox, firstOnly);
            }

            // Consumes the one-shot buffer. With nothing assigned the search is skipped and
            // nothing is filed.
            ISubSelectable ss = SSBufForSearch;
            if (ss == null) { return new int[] { }; }
            // The ids are filed by the switch below instead of being returned, so the base pick
            // selects no whole entities during sub passes.
            int[] ent = viewport_layout.base_get_visible_entities_from_back_buffer(viewport, rgbValues, stride, bpp, selectionBox, firstOnly);

            switch (SearchLevel)
            {
                // Face and edge ids also become the sub-selectable's search filter when it
                // implements the matching interface. Vertex ids only go to the buffer.
                case SearchLevel.Face:
                    (ss as ISelectableFaces)?.SetSearchFilter(ent);
                    _fbuf.Add((ss, ent));
                    break;
                case SearchLevel.Edge:
                    (ss as ISelectableEdges)?.SetSearchFilter(ent);
                    _ebuf.Add((ss, ent));
                    break;
                case SearchLevel.Vert:
                    _vbuf.Add((ss, ent));
                    break;
            }
            // The empty return applies even after ids were filed, so only the buffers carry
            // sub-level hits.
            return new int[] { };
        }

        public enum RegionDrawMode
        {
            Rectangle,
            Lasso
        }
    }
}
