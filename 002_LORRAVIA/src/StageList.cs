/*
 * A keyed collection of stages looked up by UID, whose string indexer returns null for an unknown
 * key instead of throwing.
 */
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    public class StageList : KeyedCollection<string, Stage>
    {
        public new Stage this[string key]
        {
            get
            {
                if (!Contains(key))
                {
                    return null;
                }
                return base[key];
            }
        }

        protected override string GetKeyForItem(Stage item)
        {
            return item.UID;
        }
    }
}
