using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// A class which stores LORRAVIA2DEntity sorting priority.
    /// </summary>
    public static class LayerLookup
    {
        /// <summary>
        /// Add many types, with a specificed priority.
        /// </summary>
        public static void AddToLookup(int priority, params Type[] types)
        {
            foreach(var type in types)
            {
                AddToLookup(priority, type);
            }
        }
        private static readonly Dictionary<Type, int> _layersDict = new();//private set ordering for entities drawn in the viewport

        /// <summary>
        /// Add a certain type of entity to the lookup with a certain priority
        /// </summary>
        public static void AddToLookup(int priority, Type type)
        {
            // Adding a type again overwrites its priority, so the last call wins.
            _layersDict[type] = priority;
        }

        /// <summary>
        /// Get the priority of a Type t
        /// </summary>
        public static int GetPriority(Type? t)
        {
            // Types never added get priority 0, so a negative priority sorts below unregistered
            // entities.
            if(t == null || !_layersDict.ContainsKey(t))
            {
                return 0;
            }
            return _layersDict[t];
        }


        /// <summary>
        /// Get the priority of an arbitrary LORRAVIA2DEntity.  Used for sorting by draw priority.
        /// </summary>
        /// <param name="ent">The arbitrary ent.</param>
        /// <returns></returns>
        public static int GetPriority(RFC2DEntity ent)
        {
            // An entity with a Node is ranked by the node's type rather than its own, so each kind
            // of node can set its own draw order.
            if(ent.Node != null)
            {
                return GetPriority(ent.Node.GetType());
            }
            else
            {
                return GetPriority(ent.GetType());
            }
        }
    }
}
