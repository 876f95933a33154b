using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// A value type, so equality compares name, icon and collapsable flag field by field.
    /// </summary>
    public struct ModelTreeItemInfo
    {
        // constructor
        public ModelTreeItemInfo(string _DisplayName, string _Icon, bool _Collapsable = true)
        {
            this.DisplayName = _DisplayName;
            this.Icon = _Icon;
            this.Collapsable = _Collapsable;
        }
        /// <summary>
        /// Name of the item to display.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Icon for the item
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Whether or not this item can be collapsed to remove redundant folders.
        /// </summary>
        public bool Collapsable { get; set; }
    }

    public class ModelTreeItemInfoLookup
    {
        private readonly Dictionary<System.Type, ModelTreeItemInfo> _dict = new Dictionary<System.Type, ModelTreeItemInfo>();

        public ModelTreeItemInfoLookup()
            :base()
        {
            Init();
        }

        /// <summary>
        /// Given a ModelTreeItemInfo (consisting of a string and an icon)
        /// and an ordered list of types, adds them a lookup where for each element of the list
        /// adds the new item to the lookup only if it doesn't already contain it.
        /// 
        /// In particular, ensures that only the first instance of a ModelTreeItemInfo
        /// and type pairing is added, and ignore all other iterations.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="applicableTypes"></param>
        public void Add(ModelTreeItemInfo value, params System.Type[] applicableTypes)
        {
            // Each type is added only if it is not already stored; existing entries are kept.
            foreach( Type t in applicableTypes)
            {
                if(!_dict.ContainsKey(t))
                {
                    _dict.Add(t, value);
                }
            }
        }

        /// <summary>
        /// Given a type, returns all other types with the same corresponding display name.
        /// </summary>
        /// <returns></returns>
        public List<System.Type> GetSameTypes(System.Type type)
        {
            // An unknown type gives an empty list, not null.
            if(!_dict.ContainsKey(type))
            {
                return new List<Type>();
            }
            ModelTreeItemInfo info = _dict[type];
            List<System.Type> types = new List<Type>();
            foreach (System.Type key in _dict.Keys)
            {
                // Types are grouped by display name alone, so infos with different icons but the
                // same name still group together.
                if(_dict[key].DisplayName == info.DisplayName)
                {
                    types.Add(key);
                }
            }
            return types;
        }

     
        private void Init()
        {
            _dict.Clear();
        }

        public Dictionary<Type, ModelTreeItemInfo> ModelInfoByType
        {
            get { return _dict; }
        }

        /// <summary>
        /// Returns the tree folder for a type, creating it under groupParent on first use. With no
        /// info for the type, the folder is named after the type's full name, has no icon and can
        /// be collapsed.
        /// </summary>
        public static ModelTreeItem GetOrAddParentInfoItemFromLookup(ModelTreeItem groupParent, Type type, ModelTreeItemInfoLookup infoLookup, Dictionary<Type, ModelTreeItem> typeLookup, out bool createdParent)
        {
            ModelTreeItem parentItem;
            createdParent = false;
            if (!typeLookup.TryGetValue(type, out parentItem))
            {
                createdParent = true; // true if it's not in the lookup, and thus we have to create it
                string icon = "";
                bool collapsable = true;
                string displayName = type.ToString();
                if (infoLookup.ModelInfoByType.ContainsKey(type))
                {
                    icon = infoLookup.ModelInfoByType[type].Icon;
                    collapsable = infoLookup.ModelInfoByType[type].Collapsable;
                    displayName = infoLookup.ModelInfoByType[type].DisplayName;
                }
                parentItem = new ModelTreeItem(displayName, icon);
                parentItem.Collapsable = collapsable;
                groupParent.AddItem(parentItem);
                // Every type that shares the display name is mapped to this same folder, so later
                // lookups for them reuse it and createdParent stays false.
                typeLookup.Add(type, parentItem);
                // we have to also add all the other items that share a common display name to make sure they share the same parent.
                foreach(Type other in infoLookup.GetSameTypes(type))
                {
                    if(other!=type)
                    {
                        if (typeLookup.ContainsKey(other))
                        {
                            // Overwrites any earlier folder for a same-named type, so that folder
                            // is no longer found here, though it stays in the tree.
                            typeLookup[other] = parentItem;
                        }
                        else
                        {
                            typeLookup.Add(other, parentItem);
                        }
                    } 
                }
            }
            return parentItem;
        }

        /// <summary>
        /// Retrieves, through the out parameter createdParent, whether or not the item was created,
        /// and through return value what the parent is.
        /// This corresponds to the item being in the group lookup or not within infoLookup.
        /// Since GroupModel is the type of the key, if it is null, it will store in the root node
        /// or get that for you.
        /// </summary>
        /// <param name="groupParent"></param>
        /// <param name="groupModel"></param>
        /// <param name="groupLookup"></param>
        /// <param name="createdParent"></param>
        /// <returns></returns>
        public static ModelTreeItem GetOrAddParentInfoItemFromLookup(ModelTreeItem groupParent, GroupModel groupModel, Dictionary<string, ModelTreeItem> groupLookup, out bool createdParent)
        {
            ModelTreeItem groupTreeItem;
            if(groupModel == null)
            {
                createdParent = false;
                groupTreeItem = groupLookup[System.String.Empty];
            }
            else
            {
                // Groups are keyed by GUID, so two groups with the same name still get separate
                // folders.
                createdParent = !groupLookup.TryGetValue(groupModel.GUID, out groupTreeItem);
            }

            if (createdParent) // true if it's not in the lookup, and thus we have to create it
            {
                bool collapsable = true;
                string displayName = groupModel.GroupName;
                // The icon is a 16 pixel colour square in the group colour.
                var icon = ColorSquareHelper.StaticGetColorSquareImageSource(groupModel.GroupColour, 16);
                groupTreeItem = new GroupedModelTreeItem(displayName, icon); 
                groupTreeItem.Collapsable = collapsable;
                groupParent.AddItem(groupTreeItem);
                groupLookup.Add(groupModel.GUID, groupTreeItem);

            }
            
            return groupTreeItem;
        }
    }

}
