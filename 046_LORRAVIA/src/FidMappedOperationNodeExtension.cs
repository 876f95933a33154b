/*
 * Follows fid-to-uidx links across operation nodes until it reaches end nodes picked by a caller
 * predicate. ConcatFid2Uidx gathers the maps of several operations into one. MapFidsToEndNode
 * looks up each uidx of a geometry node in that map and hands the hits to GetFidsOfEndNode, which
 * keeps walking links until they stop. Between hops, ConvertToFIDs turns (uid, uidx) pairs into
 * (uid, fid) pairs through each node's MTtoFace table, with uid2ign used to find nodes by uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EntityOperators;
using EntityOperators.Map;

using static EntityOperators.MeshUtility;

namespace LORRAVIA
{
    public static class FidMappedOperationNodeExtension
    {
        #region Extensions regarding Fid2Uidx merging

        /// <summary>
        /// Null operations and operations without a map are skipped. The output is null only when
        /// ops is null, and the result says whether the combined map has entries.
        /// </summary>
        public static bool ConcatFid2Uidx(this IEnumerable<FidMappedOperationNode> ops,
            out KeyedHashset<(string uid, int uidx), (string uid, int uidx)> fid2uidx)
        {
            fid2uidx = null;
            if (ops is null)
                return false;

            fid2uidx = new KeyedHashset<(string uid, int uidx), (string uid, int uidx)>();
            foreach (var op in ops.Where(op => !(op?.Fid2Uidx is null)))
                fid2uidx.Concat(op.Fid2Uidx);
            return fid2uidx.Count > 0;
        }

        #endregion

        #region Extensions regarding Fid2Uidx to Uidx

        /// <summary>
        /// The caller's test for the nodes at which GetFidsOfEndNode stops following links.
        /// </summary>
        public delegate bool IsEndNode(CAD3DNode node);

        /// <summary>
        /// If gn itself is an end node, every key of its MTtoFace reverse table maps to itself.
        /// Otherwise, each (gn.UID, uidx) found in fid2uidx is traced through GetFidsOfEndNode, and
        /// the end-node fids it reaches are filed under that pair. A uidx with no link, or from
        /// which no end node is reached, is left out.
        /// </summary>
        public static bool MapFidsToEndNode(this GeometryNode gn,
            Dictionary<string, IGraphGeometryNode> uid2ign, 
            KeyedHashset<(string uid, int uidx), (string uid, int uidx)> fid2uidx, 
            IsEndNode is_endnode, out KeyedHashset<(string uid, int uidx), (string uid, int uidx)> map)
        {
            map = null;
            if (gn?.Sub?.MTtoFace?.Reverse is null || gn.UID is null || uid2ign is null || fid2uidx is null || is_endnode is null)
                return false;

            map = new KeyedHashset<(string uid, int uidx), (string uid, int uidx)>();
            if (is_endnode(gn))
                foreach (var gr in gn.Sub.MTtoFace.Reverse)
                    map.Add((uid: gn.UID, uidx: gr.Key), (uid: gn.UID, uidx: gr.Key));
            else
                foreach (var gr in gn.Sub.MTtoFace.Reverse)
                {
                    var key = (uid: gn.UID, uidx: gr.Key);
                    if (fid2uidx.TryGetValue(key, out var uidxes) && GetFidsOfEndNode(uidxes.ConvertToFIDs(uid2ign), uid2ign, fid2uidx, is_endnode, out var fids))
                        map.AddRange(key, fids);
                }
            return map.Count > 0;
        }

        /// <summary>
        /// Depth-first walk seeded with ifids. A popped pair that has an entry in fid2uidx is an
        /// inner link: its values are expanded by ConvertToFIDs and the valid ones are pushed. A
        /// pair with no entry is a leaf, and it is kept only if its uid resolves in uid2ign to a
        /// node the predicate accepts.
        /// </summary>
        public static bool GetFidsOfEndNode(IEnumerable<(string, int)> ifids, Dictionary<string, IGraphGeometryNode> uid2ign,
            KeyedHashset<(string uid, int uidx), (string uid, int uidx)> fid2uidx,
            IsEndNode is_endnode, out List<(string uid, int uidx)> ofids)
        {
            ofids = null;
            if (ifids is null || uid2ign is null || fid2uidx is null || is_endnode is null)
                return false;

            ofids = new List<(string uid, int uidx)>();
            var adjstack = new UniqueStack<(string uid, int uidx)>(ifids);
            while (adjstack.Count > 0)
            {
                var fid = adjstack.Pop();
                if (!fid2uidx.TryGetValue(fid, out var uidxes))
                {
                    // The as-cast yields null for a node that is not a CAD3DNode, so the predicate
                    // must cope with a null argument.
                    if (uid2ign.TryGetValue(fid.uid, out var temp) && is_endnode(temp as CAD3DNode))
                        ofids.Add(fid);
                    continue;
                }

                var adjfids = uidxes.ConvertToFIDs(uid2ign);
                if (!(adjfids is null))
                    foreach (var adj in adjfids.Where(adj => !MeshUtility.IsInvalid(adj)))
                        adjstack.Push(adj);
            }
            return ofids.Count > 0;
        }

        /// <summary>
        /// Each valid (uid, uidx) whose node has an MTtoFace table expands to one pair per forward
        /// value, keeping the same uid. For example, ("A", 2) with forward values {5, 6} gives
        /// ("A", 5) and ("A", 6). Pairs that fail a lookup are dropped, so the list can be empty;
        /// null is returned only for null arguments.
        /// </summary>
        public static List<(string uid, int uidx)> ConvertToFIDs(this IEnumerable<(string, int)> uidx, Dictionary<string, IGraphGeometryNode> uid2ign)
        {
            if (uidx is null || uid2ign is null)
                return null;

            var opfids = new List<(string, int)>();
            IEnumerable<int> others = null;
            foreach (var id in uidx.Where(id => !MeshUtility.IsInvalid(id)))
                if (uid2ign.TryGetValue(id.Item1, out var temp) && !(temp?.Sub?.MTtoFace is null)
                    && temp.Sub.MTtoFace.GetForward(id.Item2, out others))
                        opfids.AddRange(others.Select(f => (uid: id.Item1, uidx: f)));

            return opfids;
        }

        #endregion

    }
}
