// Stand-in for DevExpress.Xpf.Docking.DockController (outside library not served by any registry):
// moves the panels of a DockLayoutManager into a group or out into a floating group.
using System.Linq;

namespace DevExpress.Xpf.Docking
{
    public class DockController
    {
        private readonly DockLayoutManager _manager;

        public DockController(DockLayoutManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Moves the item into the target group; Fill and None add it as one more item of the
        /// group, Left/Top put it first, Right/Bottom last.
        /// </summary>
        public void Dock(BaseLayoutItem item, BaseLayoutItem target, DockType type)
        {
            var group = target as LayoutGroup ?? target?.Group;
            if (item == null || group == null || item == group)
                return;
            Remove(item);
            if (type == DockType.Left || type == DockType.Top)
                group.Items.Insert(0, item);
            else
                group.Items.Add(item);
        }

        /// <summary>Moves the item into a new floating group and returns that group.</summary>
        public FloatGroup Float(BaseLayoutItem item)
        {
            if (item == null)
                return null;
            Remove(item);
            var group = new FloatGroup();
            group.Items.Add(item);
            _manager.FloatGroups.Add(group);
            return group;
        }

        private void Remove(BaseLayoutItem item)
        {
            var old = item.Group;
            old?.Items.Remove(item);
            if (old is FloatGroup floating && !floating.Items.Any())
                _manager.FloatGroups.Remove(floating);
        }
    }
}
