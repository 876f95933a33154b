using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// Class to store information associated with the different geometry
    /// roles used from identifying geometry roles based on their Ids used in
    /// LORRAVIA.CAD3DGraph.AddGeomNode
    /// </summary>
    public class GeometryNodeRoles
    {
        /// <summary>
        /// Keys are kept sorted by role ID, so enumerating Roles yields IDs in ordinal string order
        /// rather than insertion order.
        /// </summary>
        private SortedList<string, string> _roles;
        /// <summary>
        /// Built lazily on first access and wraps _roles without copying, so later Add calls show
        /// through it.
        /// </summary>
        private ReadOnlyDictionary<string, string> _roRoles;

        private Dictionary<Type, List<string>> _rolesByType;

        /// <summary>
        /// Initializes a new instance of the GeometryNodeRoles class.
        /// </summary>
        public GeometryNodeRoles()
        {
            Init();
        }

        /// <summary>
        /// Gets the Role associetd with the 
        /// roleID or an empty string if this is not a role
        /// supported in this class
        /// </summary>
        /// <param name="k">The roleID for the node</param>
        /// <returns>The role represented in the CAD3DGraph</returns>
        public string Get(string k)
        {
            if (_roles.ContainsKey(k))
            {
                return _roles[k];
            }
            return "";
        }

        public void Add(string id, string value, params Type[] applicableTypes)
        {
            // A role is added only when both its ID and its value are new; a duplicate of either
            // is silently ignored, including its applicable types.
            if(!_roles.ContainsKey(id) && !_roles.ContainsValue(value))
            {
                _roles[id] = value;
                foreach(var t in applicableTypes)
                {
                    addRoleForType(t, id);
                }
            }
        }

        /// <summary>
        /// Types are only ever appended for an existing ID; unknown IDs are ignored and nothing is
        /// removed from earlier type lists.
        /// </summary>
        public void SetApplicableTypes(string id, params Type[] applicableTypes)
        {
            if (_roles.ContainsKey(id))
            {
                foreach (var t in applicableTypes)
                {
                    addRoleForType(t, id);
                }
            }
        }

        private void Init()
        {
            if (_roles == null)
            {
                _roles = new SortedList<string, string>();
                _rolesByType = new Dictionary<Type, List<string>>();
            }
            else
            {
                _roles.Clear();
                _rolesByType.Clear();
            }
        }

        private void addRoleForType(Type type, string key)
        {
            // Each type gets its list on first use; the Contains check keeps an ID from appearing
            // twice for the same type.
            if (!_rolesByType.ContainsKey(type))
                _rolesByType[type] = new List<string>();
            if (!_rolesByType[type].Contains(key))
                _rolesByType[type].Add(key);
        }


        /// <summary>
        /// Gets a read only dictionary whose keys are the IDs of the geometry roles representing the dictionary's keys of the roles
        ///  as understood in the LORRAVIA.NodeEditor class.
        /// </summary>
        public ReadOnlyDictionary<string,string> Roles
        {
            get
            {
                // Cached once; Init clears _roles in place rather than replacing it, so the cached
                // wrapper stays valid.
                if(_roRoles == null)
                    _roRoles = new ReadOnlyDictionary<string, string>(_roles);
                return _roRoles;
            }
        }

        /// <summary>
        /// Gets a dictionary showing a mapping between a Type and a list of keys of geometry roles
        /// that can appear for this type.
        /// Use Add(string, string, Types[]) to add a new geometry role for different types
        /// </summary>
        public IReadOnlyDictionary<Type, List<string>> RolesByType
        {
            get
            {
                // The lists themselves are mutable; callers can alter them through this view.
                return _rolesByType;
            }
        }
    }
}
