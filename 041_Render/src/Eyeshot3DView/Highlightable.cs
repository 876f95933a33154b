using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace Eyeshot3DView
{
    /// <summary>
    /// An entitiy that supports sub-Highlighting should define the sub-Highlighting-related methods of this interface.
    /// </summary>
    public interface IHighlightableEdges : ISubHighlightable
    {
        /// <summary>
        /// 锁定边
        /// </summary>
        void HLEdge(int eid);

        /// <summary>
        /// The edge is given by the indices of its two vertices.
        /// </summary>
        void HLEdge((int v1, int v2) vv);
    }

    /// <summary>
    /// An entitiy that supports sub-Selecting should define the sub-Selecting-related methods of this interface.
    /// </summary>
    public interface ISelectableEdges : ISubSelectable, ISubHighlightable, IHighlightableEdges
    {
        /// <summary>
        /// 建立边选择树
        /// </summary>
        void EdgesForSearch();

        /// <summary>
        /// 选择边
        /// </summary>
        void SLEdges(IEnumerable<int> eids, bool clear = false);

        /// <summary>
        /// Removes the given edges from the selection.
        /// </summary>
        void DSLEdges(IEnumerable<int> eids);

        void SLEdges(IEnumerable<(int v1, int v2)> vvs, bool clear = false);

        void DSLEdges(IEnumerable<(int v1, int v2)> vvs);
    }

    /// <summary>
    /// An entitiy that supports sub-Highlighting should define the sub-Highlighting-related methods of this interface.
    /// </summary>
    public interface IHighlightableFaces : ISubHighlightable
    {
        /// <summary>
        /// 锁定面
        /// </summary>
        void HLFace(int fid);
    }

    /// <summary>
    /// An entitiy that supports sub-Selecting should define the sub-Selecting-related methods of this interface.
    /// </summary>
    public interface ISelectableFaces : ISubSelectable, ISubHighlightable, IHighlightableFaces
    {
        /// <summary>
        /// 建立面选择树
        /// </summary>
        void FacesForSearch();

        /// <summary>
        /// 选择面
        /// </summary>
        void SLFaces(IEnumerable<int> fids, bool clear = false);

        /// <summary>
        /// Removes the given faces from the selection.
        /// </summary>
        void DSLFaces(IEnumerable<int> fids);
    }

    /// <summary>
    /// An entitiy that supports sub-Highlighting should define the sub-Highlighting-related methods of this interface.
    /// </summary>
    public interface IHighlightableVerts : ISubHighlightable
    {
        /// <summary>
        /// 锁定点
        /// </summary>
        void HLVert(int vid);
    }
}
