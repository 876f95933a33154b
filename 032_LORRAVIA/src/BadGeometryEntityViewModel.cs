/*
 * View model for one geometry problem entry, wrapping an Eyeshot Entity with an id, role, label
 * and a collection of child problem entries. Each setter stores a new value and raises a change
 * notification carrying old and new values only when the value differs. IsVisible and IsSelected
 * go through the force methods, which notify and then copy the flag onto the entity. ID, Role and
 * Label are set only by the constructor through private setters.
 */
using System.Collections.ObjectModel;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{    
    public class BadGeometryEntityViewModel : PropertyChangedRaiser, IGeometryProblemViewModel 
    {
        private string _id;
        private string _role;
        private string _label;
        /// <summary>
        /// Starts true without being written to the entity; the entity's own Visible changes only
        /// once IsVisible or forceIsVisible runs.
        /// </summary>
        private bool _isVisible = true;
        private bool _isSelected;

        private Entity _viewedGeometry;

        private ObservableCollection<IGeometryProblemViewModel> _problemChildren;

        public BadGeometryEntityViewModel(string id, string role, string label, Entity viewedGeometry)
        {
            ID = id;
            Role = role;
            Label = label;
            // May be null; the force methods then only raise the notification.
            ViewedGeometry = viewedGeometry;
        }

        public string ID
        {
            get => _id;
            private set 
            {
                if(_id != value)
                {
                    var old = _id;
                    _id = value;
                    RaisePropertyChanged(nameof(ID), old, value);
                }
            }
        }

        public string Role
        {
            get => _role;
            private set
            {
                if (_role != value)
                {
                    var old = _role;
                    _role = value;
                    RaisePropertyChanged(nameof(Role), old, value);
                }
            }
        }

        /// <summary>
        /// The Geometry ID. ex: Crack 1,2,Joint 3,5
        /// </summary>
        public string Label
        {
            get => _label;
            private set
            {
                if (_label != value)
                {
                    var old = _label;
                    _label = value;
                    RaisePropertyChanged(nameof(this.Label), old, value);
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    // The setter filters out unchanged values, while calling forceIsVisible
                    // directly re-raises the notification and re-syncs the entity even when the
                    // value is the same.
                    forceIsVisible(value);
                }
            }
        }

        public void forceIsVisible(bool value)
        {
            _isVisible = value;
            // The old value is taken as the negation of the new one, so forceIsVisible(true)
            // always reports false to true.
            RaisePropertyChanged(nameof(IsVisible), !_isVisible, _isVisible);

            if (ViewedGeometry != null && ViewedGeometry.Visible != _isVisible)
                ViewedGeometry.Visible = _isVisible;
        }

        

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    forceIsSelected(value);
                }
            }
        }

        public void forceIsSelected(bool value)
        {
            _isSelected = value;
            RaisePropertyChanged(nameof(IsSelected), !_isSelected, _isSelected);

            // Same pattern as visibility: the entity's Selected flag is written only when it
            // differs and an entity is attached.
            if (ViewedGeometry != null && ViewedGeometry.Selected != _isSelected)
                ViewedGeometry.Selected = _isSelected;
        }


        public Entity ViewedGeometry
        {
            get => _viewedGeometry;
            set
            {
                // Replacing the entity does not copy the current IsVisible or IsSelected onto the
                // new one.
                if(_viewedGeometry != value)
                {
                    var old = _viewedGeometry;
                    _viewedGeometry = value;
                    RaisePropertyChanged(nameof(ViewedGeometry), old, value);
                }
            }
        }

        public ObservableCollection<IGeometryProblemViewModel> ProblemChildren
        {
            get => _problemChildren;
            set
            {
                // Fires only when the whole collection is swapped; adding or removing items is
                // reported by the collection itself.
                if(_problemChildren != value)
                {
                    var old = _problemChildren;
                    _problemChildren = value;
                    RaisePropertyChanged(nameof(ProblemChildren), old, value);
                }
            }
        }

    }
}
