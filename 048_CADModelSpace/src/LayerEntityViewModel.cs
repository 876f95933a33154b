/*
 * Wraps one Eyeshot Entity as a bindable row in a layer tree. Name is held locally, while colour,
 * visibility and layer name are read from the entity and written back to it. Setters raise
 * PropertyChanged only when the value actually differs. Visibility and selection changes also call
 * Invalidate on the shared CADControl so the view redraws. Selection cascades down to the child
 * rows in Items.
 */
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace CADModelSpace
{
    public class LayerEntityViewModel : PropertyChangedRaiser, ILayerItem
    {
        #region Constructors

        public LayerEntityViewModel(Entity e, string name, CADControl cadMV)
        {
            _CADMV = cadMV;
            _Entity = e;
            _Name = name;

            Items = new ObservableRangeCollection<LayerEntityViewModel>();
        }

        #endregion Constructors

        #region Data Binding

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// The colour lives only on the entity, as a System.Drawing colour. The getter rebuilds a
        /// WPF Color from its A, R, G and B, and the setter compares packed ARGB values, so
        /// assigning an equal colour raises no event.
        /// </summary>
        public Color Colour
        {
            get { return System.Windows.Media.Color.FromArgb(_Entity.Color.A, _Entity.Color.R, _Entity.Color.G, _Entity.Color.B); }
            set
            {
                if (_Entity.Color.ToArgb() != value.ToDrawingColor().ToArgb())
                {
                    _Entity.Color = value.ToDrawingColor();
                    RaisePropertyChanged(nameof(Colour));
                }
            }
        }

        public bool IsVisible
        {
            get { return _Entity.Visible; }
            set
            {
                if (_Entity.Visible != value)
                {
                    _Entity.Visible = value;
                    _CADMV.Invalidate();
                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }

        private bool _Selected;
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                // A non-selectable entity ignores selection entirely: the flag, the entity and the
                // children stay as they are, and no event is raised. Each child applies the same
                // check to itself.
                if (_Entity.Selectable && _Selected != value)
                {
                    _Selected = value;
                    _Entity.Selected = value;

                    foreach (var c in Items)
                    {
                        c.Selected = value;
                    }

                    _CADMV.Invalidate();
                    RaisePropertyChanged(nameof(Selected));
                }
            }
        }

        public string LayerName
        {
            get { return _Entity.LayerName; }
        }

        public ObservableRangeCollection<LayerEntityViewModel> Items { get; set; }

        #endregion Data Binding

        #region Private Data Members

        private CADControl _CADMV;
        private Entity _Entity;

        #endregion Private Data Members
    }
}
