/*
 * A tree item for a single SingleSectionData, optionally linked to a multi-section parent.
 * Whenever that parent's Selected flag changes, this item copies it. Detach removes both the data
 * subscription and the parent subscription.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public class SectionToolSingleTreeItem : SectionToolTreeItem
    {

        SectionToolMultiTreeItem _parent;
        
        /// <summary>
        /// An item built without a parent has a null Parent and never mirrors selection.
        /// </summary>
        public SectionToolSingleTreeItem(SingleSectionData singleSectionData) : base(singleSectionData)
        {

        }


        public SectionToolSingleTreeItem(SectionToolMultiTreeItem parent, SingleSectionData singleSectionData) : base(singleSectionData)
        {
            _parent = parent;
            if (_parent != null)
                _parent.PropertyChanged += Parent_PropertyChanged;
        }


      
        public override void Detach()
        {
            base.Detach();
            if (_parent != null)
                _parent.PropertyChanged -= Parent_PropertyChanged;
        }
        public SectionToolMultiTreeItem Parent
        {
            get => _parent;
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var parent = sender as SectionToolTreeItem;

            // Only Selected is mirrored; the parent's active and invalid flags are ignored.
            if (e.PropertyName == "Selected")
            {
                this.Selected = parent.Selected;
            }
        }
    }

    
}
