/*
 * A tree item for a MultiSectionData that cannot itself be selected and holds one child item per
 * generated single section. UpdateChildren discards the old children, asks the data to generate
 * its sections, and wraps each one in a child linked to this parent that starts with the parent's
 * current selection.
 */
using System.Collections.ObjectModel;
namespace LORRAVIA
{
    public class SectionToolMultiTreeItem : SectionToolTreeItem
    {

        public SectionToolMultiTreeItem(MultiSectionData multiSectionData) : base(multiSectionData)
        {
            
        }

        ObservableCollection<SectionToolSingleTreeItem> _children = new ObservableCollection<SectionToolSingleTreeItem>();
        public ObservableCollection<SectionToolSingleTreeItem> Children
        {
            get => _children;
            set
            {
                if (_children != value)
                {
                    _children = value;
                    RaisePropertyChanged(nameof(Children));
                }
            }
        }

        public override bool IsSelectable => false;

        public void UpdateChildren()
        {

            // Old children are detached first so they stop listening to this parent and to their
            // data before they are dropped.
            foreach (var c in _children)
                c.Detach();
            _children.Clear();

            // The cast holds because the constructor only accepts a MultiSectionData.
            var children = (_data as MultiSectionData).GenerateSectionChildrenAndUpdateReferences();

            foreach (var c in children)
            {
                var sectionTreeItem = new SectionToolSingleTreeItem(this, c);
                // Copies the current selection; after this, changes to the parent's Selected reach
                // the child through its own parent listener.
                sectionTreeItem.Selected = Selected;
                Children.Add(sectionTreeItem);
            }



        }
    }
}
