/*
 * Adds face, edge and vertex picking on top of entity selection. A normal base selection pass runs
 * first, and the entity-level Selected flags it sets are cleared again. In entity mode the added
 * entities are kept in a buffer. In sub mode, each added ISubSelectable is marked and the base
 * pass runs again three times, once each for Face, Edge and Vert. During these passes the
 * back-buffer override hands the picked ids to the object's search filter, records them in the
 * matching face, edge or vertex buffer, and returns no ids to the base. SSBufForSearch supplies
 * the object for each of those back-buffer reads.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Eyeshot3DView
{
    public class SubSelectableViewportLayout : PresetViewportLayout
    {
        /// <summary>
        /// Tells the back-buffer override which level the current pass is for; it is None outside
        /// the sub-selection loop.
        /// </summary>
        public SearchLevel SearchLevel { get; private set; } = SearchLevel.None;
        protected bool _select_sub_mode = false; // If true, select both selectable and its subs, Otherwise, only entities.
        /// <summary>
        /// True only while the face, edge and vertex passes of ProcessSelectionVisibleOnly run.
        /// </summary>
        protected bool _proc_sub = false;
        /// <summary>
        /// Registered sub-selectables keyed by UID; each selection pass starts by setting every
        /// one's SelectSubState to false.
        /// </summary>
        protected Dictionary<string, ISubSelectable> _uid2ss = new Dictionary<string, ISubSelectable>();
        protected ISubSelectable _ssbuf = null;
        private Entity[] _entbuf = null;
        private readonly List<(ISubSelectable, int[])> _fbuf = new List<(ISubSelectable, int[])>();
        private readonly List<(ISubSelectable, int[])> _ebuf = new List<(ISubSelectable, int[])>();
        private readonly List<(ISubSelectable, int[])> _vbuf = new List<(ISubSelectable, int[])>();

        public void SwitchToSubSelectMode() { this._select_sub_mode = true; }
        public void SwitchToEntitySelectMode() { this._select_sub_mode = false; }
        /// <summary>
        /// Both the mode switch and an active sub pass are required, so entity mode never reaches
        /// the filtering branch of the back-buffer override.
        /// </summary>
        public bool CanSelectSub => this._proc_sub && this._select_sub_mode;

        /// <summary>
        /// Null objects or UIDs are ignored, and an already registered UID keeps its first object.
        /// </summary>
        public void AddSelectableSub(ISubSelectable ss)
        {
            if (null == this._uid2ss || null == ss || null == ss.UID) { return; }
            if (this._uid2ss.ContainsKey(ss.UID) == false)
            {
                this._uid2ss.Add(ss.UID, ss);
            }
        }

        public void RemoveSelectableSub(ISubSelectable ss)
        {
            if (null == this._uid2ss || null == ss || null == ss.UID) { return; }
            if (this._uid2ss.ContainsKey(ss.UID))
            {
                this._uid2ss.Remove(ss.UID);
            }
        }

        public void ClearSelectableSubs()
        {
            this._uid2ss?.Clear();
        }

        /// <summary>
        /// Reading returns the stored object and clears it, so each value set serves at most one
        /// back-buffer search. With nothing set, the override records nothing for that call.
        /// </summary>
        public ISubSelectable SSBufForSearch
        {
            get
            {
                var ssbuf = this._ssbuf;
                this._ssbuf = null;
                return ssbuf;
            }
            set
            {
                this._ssbuf = value;
            }
        }

        public IReadOnlyCollection<(ISubSelectable, int[])> SelectedFaceBuffer => this._fbuf;
        public IReadOnlyCollection<(ISubSelectable, int[])> SelectedEdgeBuffer => this._ebuf;
        public IReadOnlyCollection<(ISubSelectable, int[])> SelectedVertBuffer => this._vbuf;
        /// <summary>
        /// Null until the first entity-mode selection; items that are not Entity appear as null
        /// entries.
        /// </summary>
        public IReadOnlyCollection<Entity> SelectedEntityBuffer => this._entbuf;

        /// <summary>
        /// This override the original guy for recursion and filtering sub entities
        /// </summary>
        public sealed override void ProcessSelectionVisibleOnly(Rectangle selectionBox, bool firstOnly, bool invert, SelectionChangedEventArgs eventArgs, bool selectableOnly = true, bool temporarySelection = false)
        {
            // Select Nothing in advance to update selection.
            foreach (var kv in this._uid2ss)
            {
                var ss = kv.Value;
                if (ss == null) { continue; }
                ss.SelectSubState = false;
            }

            // Process selection with base method again with all target ss and find Enity.
            base.ProcessSelectionVisibleOnly(selectionBox, firstOnly, invert, eventArgs, selectableOnly, temporarySelection);

            // Ignore when no selection has been changed.
            if (null == eventArgs) { return; }

            // Cancel entity-level selection state of the added entities.
            foreach (var added in eventArgs.AddedItems)
            {
                var entity = added.Item as Entity;
                if (entity != null)
                {
                    entity.Selected = false;
                }
            }

            // Return entity set immediately when not in sub-selection mode.
            if (false == this._select_sub_mode)
            {
                // Uses the items added by the first pass, after their Selected flags were cleared.
                this._entbuf = eventArgs.AddedItems.Select(sel => sel.Item as Entity).ToArray();
                return;
            }

            // For secondary selection test...
            this._fbuf.Clear();
            this._ebuf.Clear();
            this._vbuf.Clear();

            // Turn on sub-selection searching mode.
            this._proc_sub = true;
            {
                // Suspend selection color updates.
                base.SuspendSetColorForSelection = true;

                // The added items are copied to an array first, because the same eventArgs is
                // passed into the repeated base passes.
                foreach (var s in eventArgs.AddedItems.Select(added => added?.Item as ISubSelectable).ToArray())
                {
                    if (s == null) { continue; }

                    // Face level selection
                    {
                        s.SelectSubState = true;
                        // The visible selection is refreshed before each level pass.
                        this.UpdateVisibleSelection();

                        this.SearchLevel = SearchLevel.Face;
                        // Each level pass is temporary, so it produces only the buffered ids
                        // collected by the back-buffer override.
                        base.ProcessSelectionVisibleOnly(selectionBox, firstOnly, invert, eventArgs, selectableOnly, temporarySelection: true);
                    }

                    // Edge level selection
                    {
                        this.UpdateVisibleSelection();

                        this.SearchLevel = SearchLevel.Edge;
                        base.ProcessSelectionVisibleOnly(selectionBox, firstOnly, invert, eventArgs, selectableOnly, temporarySelection: true);
                    }

                    // Vertex level selection
                    {
                        this.UpdateVisibleSelection();

                        this.SearchLevel = SearchLevel.Vert;
                        base.ProcessSelectionVisibleOnly(selectionBox, firstOnly, invert, eventArgs, selectableOnly, temporarySelection: true);
                    }

                    // Finalize...
                    {
                        this.UpdateVisibleSelection();
                        this.SearchLevel = SearchLevel.None;
                        // Unmarks the object, so the next added object is searched on its own.
                        s.SelectSubState = false;
                    }
                }

                // Set the colors selected appearance after selection process
                base.SuspendSetColorForSelection = false;
            }

            // Turn off sub-selection process.
            this._proc_sub = false;
        }

        /// <summary>
        /// Filter used to filter selected entities
        /// </summary>
        protected sealed override int[] GetVisibleEntitiesFromBackBuffer(Viewport viewport, byte[] rgbValues, int stride, int bpp, Rectangle selectionBox, bool firstOnly)
        {
            // Outside a sub pass, selection works as in the base.
            if (false == this.CanSelectSub)
            {
                return base.GetVisibleEntitiesFromBackBuffer(viewport, rgbValues, stride, bpp, selectionBox, firstOnly);
            }

            var ssbuf = this.SSBufForSearch;
            if (ssbuf == null) { return new int[0]; }
            var ents = base.GetVisibleEntitiesFromBackBuffer(viewport, rgbValues, stride, bpp, selectionBox, firstOnly);

            switch (this.SearchLevel)
            {
                case SearchLevel.Face:
                    (ssbuf as ISelectableFaces)?.SetSearchFilter(ents);
                    this._fbuf.Add((ssbuf, ents));
                    break;
                case SearchLevel.Edge:
                    (ssbuf as ISelectableEdges)?.SetSearchFilter(ents);
                    this._ebuf.Add((ssbuf, ents));
                    break;
                case SearchLevel.Vert:
                    this._vbuf.Add((ssbuf, ents));
                    break;
            }

            // An empty result keeps sub passes from selecting whole entities; the ids are kept
            // only in the buffers.
            return new int[0];
        }
    }
}
