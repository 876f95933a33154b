// Stand-in for devDept.Eyeshot.TextStyleKeyedCollection (outside library not served by any registry): the text styles of a viewport control, keyed by name.
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{

    public class TextStyleKeyedCollection : KeyedCollection<string, TextStyle>
    {
        protected override string GetKeyForItem(TextStyle item)
        {
            return item.Name;
        }
    }
}
