/*
 * Declares contracts for sub-entity highlighting and selection: ISubHighlightable exposes a UID
 * and a clear call, ISubSelectable adds a selection toggle, ID search filter and
 * SearchLevel-driven back-buffer setup, and ISelectableVerts adds vertex selection.
 */
using devDept.Geometry;

using System.Collections.Generic;

namespace Eyeshot3DView
{
    public enum SearchLevel { Face, Edge, Vert, None }

    public interface ISubHighlightable
    {
        string UID { get; }

        void ClearHL();
    }

    public interface ISubSelectable : ISubHighlightable
    {
        bool SelectSubState { get; set; }

        void SetSearchFilter(IEnumerable<int> ids);

        void SetGeomAndIDForGetVisibleEntitiesFromBackBuffer(SearchLevel lv);

        void ClearSL();
    }

    public interface ISelectableVerts : ISubSelectable, ISubHighlightable, IHighlightableVerts
    {
        void VertsForSearch();

        void SLVerts(IEnumerable<int> vids, bool clear = false);

        void DSLVerts(IEnumerable<int> vids);
    }
}
