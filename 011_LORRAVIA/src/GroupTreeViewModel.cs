/*
 * Holds the display data for one named, coloured group of CAD nodes: its name, its colour and an
 * observable list of its nodes. The name and colour setters raise a change notice only when the
 * new value differs from the stored one, so assigning the same value again does not notify
 * bindings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace LORRAVIA
{
    public class GroupTreeViewModel : PropertyChangedRaiser
    {
        private string _groupName;
        private Color _groupColour;

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    RaisePropertyChanged("GroupName");
                }
            }
        }
        public Color GroupColour
        {
            get { return _groupColour; }
            set
            {
                if (_groupColour != value)
                {
                    _groupColour = value;
                    RaisePropertyChanged("GroupColour");
                }
            }
        }

        public ObservableCollection<CADNode> GroupNodes { get; set; }

        /// <summary>
        /// The fields are set directly rather than through the properties, so constructing the
        /// object raises no change notices.
        /// </summary>
        public GroupTreeViewModel(string groupName, Color groupColour, IList<CADNode> nodes)
        {
            _groupName = groupName;
            _groupColour = groupColour;
            // The nodes are copied into a new observable collection, so later additions to or
            // removals from the passed list are not seen here.
            GroupNodes = new ObservableCollection<CADNode>(nodes);
        }
    }
}
