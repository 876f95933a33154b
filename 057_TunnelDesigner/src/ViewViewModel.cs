using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using LORRAVIA;

using TDModelSpace2D;

namespace TunnelDesigner
{
    /// <summary>
    /// Common part of the 2D and 3D views of the tunnel designer: follows the selected tunnel
    /// design and sequence, routes the design's change notices to the handler of the sequence kind
    /// that raised them, and draws the support sequences through BCSToEntities.
    /// </summary>
    internal abstract class ViewViewModel
    {
        #region Protected Variables
        /// <summary>
        /// The tunnel design shown in the view.
        /// </summary>
        protected TunnelViewModel _TD;

        /// <summary>
        /// The sequence selected in the tree; null when the tunnel design itself is selected.
        /// </summary>
        protected SequenceViewModel _SelectedSQ;
        #endregion

        #region Public Properties
        public Font LabelFont { get; } = new Font("Tahoma", 8.25f);
        #endregion

        #region Public Methods
        /// <summary>
        /// Handler of the designer's selection change. Nothing is redrawn while the view updates are
        /// paused; a change of tunnel design redraws the whole view, a change of sequence within the
        /// shown design only changes the selection.
        /// </summary>
        public void OnSelectedTunnelDesignChanged(object sender, SelectedTunnelChangedEventArgs e)
        {
            if (e.PauseViewUpdates)
                return;

            if (e.TunnelNew != _TD || e.TunnelNew != e.TunnelOld)
                ChangeTunnelDesign(e);
            else
                ChangeSelectedSequence(e);
        }
        #endregion

        #region TDVM Events
        protected abstract void ChangeTunnelDesign(SelectedTunnelChangedEventArgs e);

        protected abstract void ChangeSelectedSequence(SelectedTunnelChangedEventArgs e);

        /// <summary>
        /// The tunnel design relays the notices of its sequences with the sequence that raised them
        /// under "VM" in the change context; the notice goes to the handler of that sequence's kind,
        /// and notices of the design itself (no sequence) to OnDesignPropertyChanged.
        /// </summary>
        protected void OnTunnelDesignPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            object vm = null;
            e.PropertyChangeContext?.TryGetValue(SequenceViewModel.VMPropertyName, out vm);

            if (vm is ProfileGeometryViewModel)
                OnProfileVMPropertyChanged(sender, e);
            else if (vm is PathGeometryViewModel)
                OnPathVMPropertyChanged(sender, e);
            else if (vm is TunnelGeometryViewModel)
                OnTunnelGeometryVMPropertyChanged(sender, e);
            else if (vm is MaterialCollectionViewModel || vm is MaterialSequenceViewModel || vm is MaterialViewModel)
                OnMaterialVMPropertyChanged(sender, e);
            else if (vm is BCSCollectionViewModel || vm is BCSSequenceViewModel)
                OnBCSupportVMPropertyChanged(sender, e);
            else
                OnDesignPropertyChanged(sender, e);
        }

        protected abstract void OnDesignPropertyChanged(object sender, PropertyChangedExtendedEventArgs e);

        protected abstract void OnProfileVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e);

        protected abstract void OnPathVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e);

        protected abstract void OnTunnelGeometryVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e);

        protected abstract void OnMaterialVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e);

        protected abstract void OnBCSupportVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e);
        #endregion

        #region Convert Methods
        /// <summary>
        /// The kind of view the model space shows for the whole tunnel design.
        /// </summary>
        protected VMType ToVMType(TunnelViewModel t)
        {
            return VMType.TUNNEL_DESIGN;
        }

        /// <summary>
        /// The kind of view the model space shows for a selected sequence: face supports and side
        /// supports differ, a support collection, the tunnel geometry and no selection show the
        /// tunnel design.
        /// </summary>
        protected VMType ToVMType(SequenceViewModel vm)
        {
            if (vm is ProfileGeometryViewModel)
                return VMType.PROFILE;
            if (vm is PathGeometryViewModel)
                return VMType.PATH;
            if (vm is MaterialCollectionViewModel || vm is MaterialSequenceViewModel || vm is MaterialViewModel)
                return VMType.MATERIALS;
            if (vm is BCSSequenceViewModel bcs)
                return bcs.application_mode == TunnelBCApplication.Front ? VMType.BCS_FACE : VMType.BCS_SIDE;

            switch (vm?.Type)
            {
                case SequenceType.GWBC:
                    return VMType.GWBC;
                case SequenceType.DYNAMIC:
                    return VMType.DYNAMIC;
                case SequenceType.DISPLACEMENTS:
                    return VMType.DISPLACEMENTS;
                default:
                    return VMType.TUNNEL_DESIGN;
            }
        }

        /// <summary>
        /// The entities of every support sequence of the design, with the layer name of each
        /// sequence.
        /// </summary>
        protected void GetBCSEntities(TunnelViewModel t, out IList<Entity> entities, out IList<string> layer_names)
        {
            entities = new List<Entity>();
            layer_names = new List<string>();
            if (t == null)
                return;

            foreach (var collection in t.Sequences.OfType<BCSCollectionViewModel>())
            {
                foreach (var vm in collection.Sequences.OfType<BCSSequenceViewModel>())
                {
                    entities.AddRange(BCSToEntities(vm, out string lyrname));
                    layer_names.Add(lyrname);
                }
            }
        }

        protected abstract IList<Entity> BCSToEntities(BCSSequenceViewModel vm, out string lyrname);
        #endregion

        #region Line Styles
        protected void SetOuterCurveLineStyle(Entity e)
        {
            SetLineStyle(e, Color.DarkRed, 2);
        }

        protected void SetTopHeadingLineStyle(Entity e)
        {
            SetLineStyle(e, Color.Blue, 2);
        }

        protected void SetInnerCurveLineStyle(Entity e)
        {
            SetLineStyle(e, Color.Black, 1);
        }

        /// <summary>
        /// The profile drawn as a grey dash-dot reference that cannot be selected.
        /// </summary>
        protected void SetReferenceLineStyle(Entity e)
        {
            if (e == null)
                return;

            e.ColorMethod = colorMethodType.byLayer;
            e.Color = Color.DarkGray;

            e.LineWeight = 2;
            e.LineWeightMethod = colorMethodType.byLayer;

            e.LineTypeMethod = colorMethodType.byLayer;
            e.LineTypeName = "DashDot";
            e.Selectable = false;
        }

        protected void SetLineRedBold(Entity e)
        {
            SetLineStyle(e, Color.Red, 3);
        }

        /// <summary>
        /// The entity drawn in its own colour and line weight.
        /// </summary>
        private static void SetLineStyle(Entity e, Color color, float lineWeight)
        {
            if (e == null)
                return;

            e.ColorMethod = colorMethodType.byEntity;
            e.Color = color;
            e.LineWeight = lineWeight;
            e.LineWeightMethod = colorMethodType.byEntity;
        }

        /// <summary>
        /// Curves of an error hint are drawn red and bold; other entities keep their style.
        /// </summary>
        protected void SetErrorStyle(Entity e)
        {
            if (e is ICurve)
                SetLineRedBold(e);
        }
        #endregion

        #region Nodal Views
        /// <summary>
        /// The entities that draw one support sequence. The constructor fills them from the model
        /// entities through FillEntities, then sets their selection data, colour and layer; views
        /// that need their own fields for FillEntities fill again once those are set.
        /// </summary>
        internal abstract class BCSView
        {
            protected BCSView(string id, BCSType type, string layer_name, List<Entity> model_entities)
                : this(id, type, layer_name, model_entities, Color.Transparent)
            {
            }

            protected BCSView(string id, BCSType type, string layer_name, List<Entity> model_entities, Color color)
            {
                host_id = id;
                Type = type;
                LayerName = layer_name;
                Color = color;
                entities = new List<Entity>();

                FillEntities(model_entities);
                Configure();
                ConfigureColor();
                ConfigureLayer(layer_name);
            }

            /// <summary>
            /// The ID of the support sequence the entities draw.
            /// </summary>
            public string host_id { get; }
            public BCSType Type { get; }
            public string LayerName { get; }
            /// <summary>
            /// Transparent keeps the entities' own colours.
            /// </summary>
            public Color Color { get; }
            public List<Entity> entities { get; }

            public virtual float LineWeight => 3;

            /// <summary>
            /// Derived views add their entities to the list first, then call this.
            /// </summary>
            protected virtual void FillEntities(List<Entity> model_entities)
            {
            }

            /// <summary>
            /// Every entity carries the sequence ID as its data, so a pick in the view maps back to
            /// the sequence.
            /// </summary>
            public virtual void Configure()
            {
                foreach (var e in entities)
                {
                    e.EntityData = host_id;
                    e.Selectable = true;
                    e.LineWeightMethod = colorMethodType.byEntity;
                    e.LineWeight = LineWeight;
                }
            }

            public void ConfigureColor()
            {
                if (Color == Color.Transparent)
                    return;

                foreach (var e in entities)
                {
                    e.ColorMethod = colorMethodType.byEntity;
                    e.Color = Color;
                }
            }

            public void ConfigureLayer(string layer_name)
            {
                foreach (var e in entities)
                {
                    e.LayerName = layer_name;
                }
            }
        }
        #endregion
    }
}
