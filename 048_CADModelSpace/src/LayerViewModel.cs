/*
 * Presents one Eyeshot Layer as a node in a layer tree, with one LayerEntityViewModel child per
 * entity added to it. Name, colour, line weight and visibility are read from and written to the
 * Layer object. Visibility changes also switch the layer on or off in the CADControl and push the
 * same value to every child. AddEntities builds numbered child rows and records them in an
 * entity-to-row map, which RemoveEntities, GetLayerItem and GetEntities then query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace CADModelSpace
{
    public class LayerViewModel : PropertyChangedRaiser, ILayerItem
    {
        #region Constructors

        public LayerViewModel(Layer layer, CADControl cadMV)
        {
            _CADMV = cadMV;
            _NameUtil = new Dictionary<string, int>();
            // Layer must be set before the property assignments below, since each setter reads it.
            // Those setters compare against the layer's own values, so Name, LineWeight and
            // IsVisible change nothing here. In particular, IsVisible never reaches its loop over
            // Items, which is still null at this point.
            Layer = layer;
            Name = layer.Name;
            LineWeight = layer.LineWeight;
            Colour = System.Windows.Media.Color.FromArgb(layer.Color.A, layer.Color.R, layer.Color.G, layer.Color.B);
            IsVisible = layer.Visible;
            Items = new ObservableRangeCollection<LayerEntityViewModel>();
            _EntityToVM = new Dictionary<Entity, LayerEntityViewModel>();
        }

        #endregion Constructors

        #region Data Binding

        public Layer Layer { get; private set; }

        public string Name
        {
            get { return Layer.Name; }
            set
            {
                if (Layer.Name != value)
                {
                    Layer.Name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public Color Colour
        {
            get { return System.Windows.Media.Color.FromArgb(Layer.Color.A, Layer.Color.R, Layer.Color.G, Layer.Color.B); }
            set
            {
                if (Layer.Color.ToArgb() != value.ToDrawingColor().ToArgb())
                {
                    Layer.Color = value.ToDrawingColor();
                    RaisePropertyChanged(nameof(Colour));
                }
            }
        }

        public float LineWeight
        {
            get { return Layer.LineWeight; }
            set
            {
                if (Layer.LineWeight != value)
                {
                    Layer.LineWeight = value;
                    RaisePropertyChanged(nameof(LineWeight));
                }
            }
        }

        public bool IsVisible
        {
            get { return Layer.Visible; }
            set
            {
                if (Layer.Visible != value)
                {
                    Layer.Visible = value;

                    if (Layer.Visible)
                    {
                        _CADMV.Layers.TurnOn(Layer.Name);

                        foreach (var c in Items)
                        {
                            c.IsVisible = true;
                        }
                    }
                    else
                    {
                        _CADMV.Layers.TurnOff(Layer.Name);

                        foreach (var c in Items)
                        {
                            c.IsVisible = false;
                        }
                    }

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
                if(_Selected != value)
                {
                    _Selected = value;

                    foreach(var c in Items)
                    {
                        c.Selected = value;
                    }
                }
                // Unlike the per-entity row, this raises Selected even when the value is
                // unchanged.
                RaisePropertyChanged(nameof(Selected));
            }
        }

        public ObservableRangeCollection<LayerEntityViewModel> Items { get; set; }

        #endregion Data Binding

        #region Functions

        public void AddEntities(IEnumerable<Entity> entities)
        {
            var childVMs = new List<LayerEntityViewModel>(entities.Count());

            foreach (var e in entities)
            {
                var name = GetDefaultName(e);

                if (_NameUtil.ContainsKey(name))
                {
                    _NameUtil[name] += 1;
                }
                else
                {
                    _NameUtil[name] = 0;
                }

                name = name + " " + _NameUtil[name].ToString();

                var childVM = new LayerEntityViewModel(e, name, _CADMV);
                _EntityToVM[e] = childVM;

                childVMs.Add(childVM);
            }

            Items.AddRange(childVMs);
        }

        /// <summary>
        /// Rows are found through the map and removed from Items in one RemoveRange call, and only
        /// then are their map entries dropped. Entities without a row are skipped. The sequence is
        /// enumerated up to three times.
        /// </summary>
        public void RemoveEntities(IEnumerable<Entity> entities)
        {
            var childVMs = new List<LayerEntityViewModel>(entities.Count());

            foreach(var e in entities)
            {
                if(_EntityToVM.ContainsKey(e))
                {
                    childVMs.Add(_EntityToVM[e]);
                }
            }

            Items.RemoveRange(childVMs);

            foreach (var e in entities)
            {
                if (_EntityToVM.ContainsKey(e))
                {
                    _EntityToVM.Remove(e);
                }
            }
        }

        /// <summary>
        /// Returns the row for e through item, or null when e was never added or has since been
        /// removed.
        /// </summary>
        public void GetLayerItem(Entity e, out ILayerItem item)
        {
            item = _EntityToVM.ContainsKey(e) ? _EntityToVM[e] : null;
        }

        /// <summary>
        /// ToList returns a new list of the map's keys, so callers can change that list without
        /// affecting the map.
        /// </summary>
        public IList<Entity> GetEntities()
        {
            return _EntityToVM.Keys.ToList();
        }

        /// <summary>
        /// Takes the last dot-separated segment of the runtime type's full name, so a type A.B.Line
        /// gives Line. The fallback is used only when the name has no non-empty segment.
        /// </summary>
        private string GetDefaultName(Entity e)
        {
            var names = e.GetType().ToString().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            if (!names.Any())
            {
                return "DefaultName";
            }

            return names.Last();
        }

        #endregion Functions

        #region Private Data Members

        private CADControl _CADMV;
        private Dictionary<Entity, LayerEntityViewModel> _EntityToVM;
        private Dictionary<string, int> _NameUtil;

        #endregion Private Data Members
    }
}
