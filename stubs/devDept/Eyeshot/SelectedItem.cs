// Stand-in for devDept.Eyeshot.SelectedItem (outside library not served by any registry): one item of a selection change: the entity (or other object) selected or deselected.

namespace devDept.Eyeshot
{
    public class SelectedItem
    {
        public SelectedItem(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
