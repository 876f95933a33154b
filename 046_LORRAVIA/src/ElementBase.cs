/*
 * Base for elements that have an ID, may depend on one other element, and record a per-node-ID
 * mapping before and after an update. GetInitialAndUpdated joins the two mappings for the nodes
 * present in both.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public abstract class ElementBase
    {
        public readonly int ID;
        /// <summary>
        /// -1 means no dependency, and passing a null element maps to it.
        /// </summary>
        public const int NULL_DEPENDENCY = -1;

        public int DependentElementID { get; protected set; } = NULL_DEPENDENCY;

        protected Dictionary<int, int> _nodeIDBeforeUpdate { get; private set; } = new Dictionary<int, int>();
        protected Dictionary<int, int> _nodeIDAfterUpdate { get; private set; } = new Dictionary<int, int>();

        protected ElementBase(int id) => ID = id;

        public virtual bool UpdateDependency(ElementBase e) => UpdateDependency(e == null ? NULL_DEPENDENCY : e.ID);

        public bool UpdateDependency(int id)
        {
            // Any id from -1 upward is accepted. Lower values leave the dependency unchanged, so
            // -2 returns false.
            bool changed = id >= NULL_DEPENDENCY;
            if (changed)
            {
                DependentElementID = id;
            }

            return changed;
        }

        protected bool mapNID(Dictionary<int, int> map, int nid, int mapped)
        {
            // A repeated node ID overwrites its earlier mapping. The result is false only when
            // there is no map.
            bool changed = map != null;
            
            if (changed)
            {
                map[nid] = mapped;
            }

            return changed;
        }

        public bool GetInitialByNodeID(int nid, out int mapped)
        {
            // mapped stays -1 when the node has no recorded mapping.
            mapped = -1;

            if (_nodeIDBeforeUpdate != null && _nodeIDBeforeUpdate.TryGetValue(nid, out var m))
            {
                mapped = m;
                return true;
            }

            return false;
        }

        public bool SetInitialByNodeID(int nid, int mapped) => mapNID(_nodeIDBeforeUpdate, nid, mapped);

        public bool GetUpdatedByNodeID(int nid, out int mapped)
        {
            mapped = -1;
            return _nodeIDAfterUpdate != null && _nodeIDAfterUpdate.TryGetValue(nid, out mapped);
        }

        public bool SetUpdatedByNodeID(int nid, int mapped) => mapNID(_nodeIDAfterUpdate, nid, mapped);

        /// <summary>
        /// Lists (node ID, before, after) for each node that has both mappings. For example, before
        /// {1:5, 2:6} and after {1:7} give only (1, 5, 7).
        /// </summary>
        public List<Tuple<int, int, int>> GetInitialAndUpdated()
        {
            if (_nodeIDBeforeUpdate == null || _nodeIDAfterUpdate == null)
            {
                return null;
            }

            var res = new List<Tuple<int, int, int>>();

            foreach (var kv in _nodeIDAfterUpdate)
            {
                if (_nodeIDBeforeUpdate.TryGetValue(kv.Key, out var m1))
                {
                    res.Add(new Tuple<int, int, int>(kv.Key, m1, kv.Value));
                }
            }

            return res;
        }
    }
}
