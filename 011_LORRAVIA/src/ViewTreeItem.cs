using System.Collections.ObjectModel;

namespace LORRAVIA
{
  /// <summary>
  /// Class that represents the tree view items used by the view explorer. The
  /// class can have multiple nested levels.
  /// </summary>
  public class ViewTreeItem : PropertyChangedRaiser
    {
        /// <summary>
        /// A tree node of the print preview. Checking or unchecking a node cascades to every
        /// descendant.
        /// </summary>
        private string _name;
        public ObservableCollection<ViewTreeItem> children { get; set; } = new ObservableCollection<ViewTreeItem>();

        public ViewTreeItem(string name_)
        {
            // Nodes start checked, so every view is included in the preview by default.
            _selected = true;
            name = name_;
        }

        public ViewTreeItem(string name_, DocumentViewModel vm_)
        {
            _selected = true;
            name = name_;
            vm = vm_;
        }

    public DocumentViewModel vm { get; set; }

    public string name { get { return _name; } set { if (_name != value) { _name = value; RaisePropertyChanged("name"); } } }

    private bool _selected;
    // Obtains or assigns the selected status of the item.
    public bool selected
    {
      get { return _selected; }
      set
      {
        // The cascade only runs on a real change, and each child raises its own notification so
        // bound checkboxes update.
        if (_selected != value) { _selected = value; RaisePropertyChanged("selected"); if (children != null) {foreach (var item in children) {item.selected = value;} } }
      }
    }
  }
}
